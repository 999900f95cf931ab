namespace ContourDriver.Onyx
{
    /// <summary>
    /// One HID report from the meter: report ID, check byte, host ID, device ID, payload length and
    /// the payload.
    /// </summary>
    public struct OnyxBayerMeterReport
    {
        public byte ReportId;
        public byte CheckSum;
        public byte HostId;
        public byte DeviceId;
        public byte Length;
        public byte[] Data;
    }
}
