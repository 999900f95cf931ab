// Stands in for Windows.Devices.Bluetooth.Advertisement: between Start and Stop the watcher hears each
// meter in BluetoothStack in turn, one every 200 ms; active scanning brings the scan responses.
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive,
        Active
    }

    public enum BluetoothLEAdvertisementType
    {
        ConnectableUndirected,
        ScanResponse
    }

    public class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public BluetoothLEAdvertisementType AdvertisementType { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; internal set; }
        public ulong BluetoothAddress { get; internal set; }
        public short RawSignalStrengthInDBm { get; internal set; }
    }

    public class BluetoothLEAdvertisementWatcher
    {
        private volatile bool _running;

        public BluetoothLEScanningMode ScanningMode { get; set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public void Start()
        {
            _running = true;
            Task.Run(() =>
            {
                for (var turn = 0; _running; turn++)
                {
                    var meters = BluetoothStack.Meters();
                    if (meters.Count > 0)
                    {
                        var meter = meters[turn % meters.Count];
                        // In active mode this stub raises only scan responses, one per meter per
                        // turn; a real watcher in active mode also reports each advertisement
                        // before its scan response.
                        Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs()
                        {
                            AdvertisementType = ScanningMode == BluetoothLEScanningMode.Active ? BluetoothLEAdvertisementType.ScanResponse : BluetoothLEAdvertisementType.ConnectableUndirected,
                            Advertisement = new BluetoothLEAdvertisement() { LocalName = meter.Name },
                            BluetoothAddress = meter.Address,
                            RawSignalStrengthInDBm = meter.Signal
                        });
                    }
                    Thread.Sleep(200);
                }
            });
        }

        public void Stop() => _running = false;
    }
}
