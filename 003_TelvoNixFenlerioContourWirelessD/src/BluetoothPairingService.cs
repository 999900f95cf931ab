/*
 * Discovers Bluetooth LE devices on Windows and pairs with them. StartWatching runs two watchers:
 * a DeviceWatcher that keeps a name-keyed dictionary of DeviceInformation current through its
 * added, updated and removed events, and an active-scan advertisement watcher that raises
 * OnFoundDevicesUpdated with a BleDevice built from each scan response it accepts. PairDevice
 * reads that dictionary, so StartWatching must have run and reported the device first.
 * PairDeviceByBluetoothAddress resolves the device from its address, pairs with encryption, and
 * then polls until a GATT service exposing the glucose characteristics can be opened. Both pairing
 * methods block the calling thread while they wait, and both accept the pairing request through
 * CustomPairing_PairingRequested.
 */
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using TelvoNix.Fenlerio.ContourWirelessDriver.Entities;
using System.Linq;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using TelvoNix.Fenlerio.ContourWirelessDriver.Helpers;
using log4net;
using System.Diagnostics;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Services
{
    public class BluetoothPairingService : IBluetoothService
    {
        /// <summary>
        /// One logger, static, so it is shared by every instance.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(BluetoothPairingService));
        private static System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// Started in StartWatching and stopped when the first enumeration completes, so the
        /// elapsed time covers only that initial pass.
        /// </summary>
        private Stopwatch _sw;
        public event EventHandler<DevicesUpdatedEventArgs> OnFoundDevicesUpdated;
        public void StartWatching()
        {
            _sw = Stopwatch.StartNew();
            // Entries are keyed by display name, so a second device with the same name replaces
            // the first.
            handlerAdded = (watcher, di) => _customPairingHandles[di.Name] = di;
            // Updates are matched by Id, and the stored DeviceInformation is updated in place.
            handlerUpdated = (watcher, update) => { foreach (var di in _customPairingHandles.Values.Where(d => d.Id == update.Id)) di.Update(update); };
            // ToList copies the matching keys first, because removing from the dictionary while
            // enumerating it would throw.
            handlerRemoved = (watcher, update) => { foreach (var name in _customPairingHandles.Where(p => p.Value.Id == update.Id).Select(p => p.Key).ToList()) _customPairingHandles.Remove(name); };
            handlerEnumCompleted = DeviceWatcher_EnumerationCompleted;
            // The selector limits the watcher to Bluetooth LE devices.
            deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelector());
            deviceWatcher.Added += handlerAdded;
            deviceWatcher.Updated += handlerUpdated;
            deviceWatcher.Removed += handlerRemoved;
            deviceWatcher.EnumerationCompleted += handlerEnumCompleted;
            deviceWatcher.Start();
            // Active scanning asks devices for scan responses, which are the only advertisements
            // the Received handler accepts.
            bluetoothLEAdvertisementWatcher = new BluetoothLEAdvertisementWatcher() { ScanningMode = BluetoothLEScanningMode.Active };
            bluetoothLEAdvertisementWatcher.Received += BluetoothLEAdvertisementWatcher_Received;
            bluetoothLEAdvertisementWatcher.Start();
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            _sw.Stop();
            _log.Info("Discovery Completed in: " + _sw.Elapsed.ToString());
        }

        private DeviceWatcher deviceWatcher = null;

        //Event handlers
        private TypedEventHandler<DeviceWatcher, DeviceInformation> handlerAdded = null;
        private TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handlerUpdated = null;
        private TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handlerRemoved = null;
        private TypedEventHandler<DeviceWatcher, object> handlerEnumCompleted = null;
        private TypedEventHandler<DeviceWatcher, object> handlerStopped = null;

        private List<IBleDevice> _devices = new List<IBleDevice>();
        private Dictionary<string, IBleDevice> _devicesList = new Dictionary<string, IBleDevice>();

        public void StopWatching()
        {
            // Stops only the device watcher; StopSearchingNearbyDevices stops the advertisement
            // watcher. deviceWatcher is null until StartWatching has run.
            deviceWatcher.Stop();
        }

        private Dictionary<string, DeviceInformation> _customPairingHandles = new Dictionary<string, DeviceInformation>();
        public bool PairDevice(string name)
        {
            // The indexer throws KeyNotFoundException if the device watcher has not reported a
            // device with this name.
            var di = _customPairingHandles[name];
            var customPairing = di.Pairing.Custom;
            // The handler is attached before PairAsync so the request is not missed. It detaches
            // itself after accepting.
            customPairing.PairingRequested += CustomPairing_PairingRequested;
            // The returned operation is not observed. Success is judged only by polling IsPaired
            // below.
            var pairing = customPairing.PairAsync(DevicePairingKinds.ConfirmOnly | DevicePairingKinds.DisplayPin | DevicePairingKinds.ProvidePin, DevicePairingProtectionLevel.None);
            var count = 0;
            // Polls once a second for up to 30 tries, so a device that never pairs returns false
            // after about 30 seconds.
            while (count < 30)
            {
                count++;
                System.Threading.Thread.Sleep(1000);
                if (di.Pairing.IsPaired)
                    return true;
            }
            return false;
        }

        private void CustomPairing_PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Accepts without supplying a PIN.
            args.Accept();
            // Detaching keeps later pairings on the same object from attaching the handler a
            // second time.
            sender.PairingRequested -= CustomPairing_PairingRequested;
        }

        BluetoothLEAdvertisementWatcher bluetoothLEAdvertisementWatcher = null;
        /// <summary>
        /// Starts at construction time, so advertisements in the first second after construction
        /// are dropped.
        /// </summary>
        DateTime _lastAdvertisement = DateTime.UtcNow;
        private bool first = true;
        private void BluetoothLEAdvertisementWatcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            // Only scan responses that carry a local name are reported.
            if (args.AdvertisementType == BluetoothLEAdvertisementType.ScanResponse && !string.IsNullOrEmpty(args.Advertisement.LocalName))
            {
                // A single timestamp is shared by all devices, so at most one event is raised per
                // second. For example, if two devices respond 0.3 s apart, the second is dropped.
                if (DateTime.UtcNow.Subtract(_lastAdvertisement).TotalSeconds >= 1)
                {
                    _lastAdvertisement = DateTime.UtcNow;
                    // May return null when the system has no DeviceInformation for the address.
                    // The event then reports IsPaired false, Id null and PairingMode false.
                    var di = BluetoothLEHelper.GetDeviceInformationByBluetoothAddress(args.BluetoothAddress);
                    if (OnFoundDevicesUpdated != null)
                        OnFoundDevicesUpdated(this, new DevicesUpdatedEventArgs() { Device = new BleDevice() { Name = args.Advertisement.LocalName, Signal = args.RawSignalStrengthInDBm, BluetoothAddress = args.BluetoothAddress, IsPaired = di != null ? di.Pairing.IsPaired : false, Id = di?.Id, PairingMode = di != null } });
                }
            }
        }

        /// <summary>
        /// Takes pairing state, name and id from the connected device and the signal strength from
        /// the advertisement.
        /// </summary>
        private void Update(IBleDevice bleDevice, BluetoothLEDevice device, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            bleDevice.IsPaired = device.DeviceInformation.Pairing.IsPaired;
            bleDevice.Name = device.Name;
            bleDevice.Signal = args.RawSignalStrengthInDBm;
            bleDevice.Id = device.DeviceInformation.Id;
        }

        public void StopSearchingNearbyDevices()
        {
            bluetoothLEAdvertisementWatcher.Stop();
            // StartWatching creates a fresh watcher, so searching can be started again after this.
            bluetoothLEAdvertisementWatcher = null;
        }

        public bool PairDeviceByBluetoothAddress(ulong bluetoothAddress)
        {
            // The async operation is not awaited. Its status is polled on this thread instead.
            var result = BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);

            // Spins with 1 ms sleeps until the lookup either completes or fails.
            while (result.Status != Windows.Foundation.AsyncStatus.Completed
                && result.Status != Windows.Foundation.AsyncStatus.Error)
                System.Threading.Thread.Sleep(1);

            if (result.Status == Windows.Foundation.AsyncStatus.Error)
            {
                _log.Info("Pairing failed: " + result.ErrorCode);
                first = false;
                return false;
            }
            else
            {
                var bthLeDevice = result.GetResults();
                // Completes with null when no device answers at the address.
                if (bthLeDevice == null)
                {
                    _log.Info("Pairing failed: no device at the address");
                    return false;
                }

                var customPairing = bthLeDevice.DeviceInformation.Pairing.Custom;
                customPairing.PairingRequested += CustomPairing_PairingRequested;


                // Requests Encryption protection, unlike PairDevice, which asks for None.
                var pairing = customPairing.PairAsync(DevicePairingKinds.ConfirmOnly | DevicePairingKinds.DisplayPin | DevicePairingKinds.ProvidePin, DevicePairingProtectionLevel.Encryption);

                // Polls every 100 ms while pairing is in progress. A Canceled or Error status goes
                // to the final else branch.
                while (pairing.Status == Windows.Foundation.AsyncStatus.Started)
                    System.Threading.Thread.Sleep(100);

                if (pairing.Status == Windows.Foundation.AsyncStatus.Completed)
                {
                    _log.Info("Paired: " + pairing.GetResults().ProtectionLevelUsed + " " + pairing.GetResults().Status);

                    // A fresh pairing is not reported as success until the glucose GATT service
                    // can be opened.
                    if (pairing.GetResults().Status == DevicePairingResultStatus.Paired)
                    {
                        var count = 0;
                        // Up to 30 one-second tries. Each try blocks on the async check through
                        // Result.
                        while (count < 30)
                        {
                            count++;
                            System.Threading.Thread.Sleep(1000);
                            var check = IsGattRegistered(bthLeDevice.Name).Result;
                            if (check)
                                return true;
                        }
                        return false;
                    }
                    else if (pairing.GetResults().Status == DevicePairingResultStatus.AlreadyPaired)
                    {
                        // An already-paired device returns true without the GATT check.
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    _log.Info($"Pairing failed: {pairing.Status}, {pairing.ErrorCode}");

                    return false;
                }
            }
        }

        /// <summary>
        /// Tries an AQS query for the exact name first. If that finds devices but none binds, it
        /// falls back to scanning every device.
        /// </summary>
        private async Task<bool> IsGattRegistered(string deviceName)
        {
            try
            {

                // The AQS filter Name:="..." matches devices whose Name equals deviceName.
                var result = await DeviceInformation.FindAllAsync($"Name:=\"{deviceName}\"");
                if (result.Count == 0)
                    return false;

                foreach (var r in result)
                {
                    var found = await FindAndBindDeviceGattServices(r);
                    if (found)
                        return true;
                }

            }
            catch (Exception)
            {
                // Any exception in the first pass returns false without trying the fallback.
                return false;
            }

            // Reached only when the query found devices and none of them had a usable glucose
            // service.
            var allDevices = await DeviceInformation.FindAllAsync();
            if (allDevices.Count == 0)
                return false;

            foreach (var s in allDevices)
            {
                // Equals is ordinal and case-sensitive, so "Meter" does not match "meter".
                if (!s.Name.Equals(deviceName))
                    continue;

                var result = await FindAndBindDeviceGattServices(s);
                if (result)
                    return true;
            }

            return false;
        }

        private async Task<bool> FindAndBindDeviceGattServices(DeviceInformation device)
        {
            _log.Info("Device Name: " + device.Name);
            // Only ids containing "BTHLE" are tried. All other devices return false.
            if (device.Id.Contains("BTHLE"))
            {
                _log.Info(device.Name);
                _log.Info(device.Id);
                _log.Info(GattServiceUuids.Glucose);

                try
                {
                    // Returns null when the id cannot be opened as a GATT service, which falls
                    // through to false.
                    GattDeviceService service = await GattDeviceService.FromIdAsync(device.Id);

                    // Closed on every way out, the connection with it.
                    using (service)
                    if (service != null)
                    {
                        var includedServices = service.GetIncludedServices(service.Uuid);

                        // Indexing [0] throws when the service lacks a characteristic, and the
                        // catch turns that into false. So all four glucose characteristics must be
                        // present for the method to return true.
                        var glucoseMeasurement = service.GetCharacteristics(GattCharacteristic.ConvertShortIdToUuid(0x2A18))[0];
                        var glucoseFeature = service.GetCharacteristics(GattCharacteristic.ConvertShortIdToUuid(0x2A51))[0];
                        var glucoseMeasurementContext = service.GetCharacteristics(GattCharacteristic.ConvertShortIdToUuid(0x2A34))[0];
                        var recordAccessControlPoint = service.GetCharacteristics(GattCharacteristic.ConvertShortIdToUuid(0x2A52))[0];
                        if (glucoseMeasurement != null && glucoseFeature != null && glucoseMeasurementContext != null && recordAccessControlPoint != null)
                        {
                            _log.Info("Device is discoverable");
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
