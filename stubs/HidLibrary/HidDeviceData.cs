// Stand-in for HidLibrary's HidDeviceData: one report read from the device and how the read went.
namespace HidLibrary
{
    public class HidDeviceData
    {
        public enum ReadStatus
        {
            Success,
            NoDataRead
        }

        public HidDeviceData(byte[] data, ReadStatus status)
        {
            Data = data;
            Status = status;
        }

        public byte[] Data { get; private set; }

        public ReadStatus Status { get; private set; }
    }
}
