// Stands in for Windows.Devices.Enumeration: the system's device entries for the meters in
// BluetoothStack (each meter has a device entry and a glucose service entry), finding them, watching
// them, and custom pairing, which the handler of PairingRequested must accept.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// The stub builds entries from BluetoothStack and reports them synchronously. Windows builds
    /// them from the system's device store and reports them asynchronously.
    /// </summary>
    public class DeviceInformation
    {
        private DeviceInformation(Meter meter, string id)
        {
            Address = meter.Address;
            Id = id;
            Name = meter.Name;
            Pairing = new DeviceInformationPairing(this, meter.Paired);
        }

        internal ulong Address { get; }
        public string Id { get; }
        public string Name { get; private set; }
        public DeviceInformationPairing Pairing { get; }

        // aqsFilter: null for every entry, BluetoothLEDevice.GetDeviceSelector() for the device entries, or Name:="<name>".
        internal static List<DeviceInformation> Find(string aqsFilter)
        {
            var found = new List<DeviceInformation>();
            foreach (var meter in BluetoothStack.Meters())
            {
                var byName = aqsFilter == null || aqsFilter == $"Name:=\"{meter.Name}\"";
                if (byName || aqsFilter == BluetoothLEDevice.GetDeviceSelector())
                    found.Add(new DeviceInformation(meter, meter.DeviceId));
                if (byName)
                    found.Add(new DeviceInformation(meter, meter.ServiceId));
            }
            return found;
        }

        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync() => FindAllAsync(null);

        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter) =>
            new AsyncOperation<IReadOnlyList<DeviceInformation>>(() => Find(aqsFilter));

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher(aqsFilter);

        // Takes the entry's current name and pairing state from the system.
        public void Update(DeviceInformationUpdate update)
        {
            // Reads the entry again from the stack by the update's Id instead of using the
            // properties the update carries, as Windows does. First throws when no entry with that
            // Id is left.
            var current = Find(null).First(d => d.Id == update.Id);
            Name = current.Name;
            Pairing.IsPaired = current.Pairing.IsPaired;
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    // Start reports every entry the filter picks, then the end of the enumeration.
    public class DeviceWatcher
    {
        private readonly string _aqsFilter;

        internal DeviceWatcher(string aqsFilter)
        {
            _aqsFilter = aqsFilter;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>
        /// Raises Added for each entry and then EnumerationCompleted on the caller's thread before
        /// Start returns. It never raises Updated or Removed. The Windows watcher raises its events
        /// later on other threads and keeps reporting changes.
        /// </summary>
        public void Start()
        {
            foreach (var device in DeviceInformation.Find(_aqsFilter))
                Added?.Invoke(this, device);
            EnumerationCompleted?.Invoke(this, null);
        }

        public void Stop() => Stopped?.Invoke(this, null);
    }

    public class DeviceInformationPairing
    {
        internal DeviceInformationPairing(DeviceInformation device, bool isPaired)
        {
            IsPaired = isPaired;
            Custom = new DeviceInformationCustomPairing(device);
        }

        public bool IsPaired { get; internal set; }
        public DeviceInformationCustomPairing Custom { get; }
    }

    public class DeviceInformationCustomPairing
    {
        private readonly DeviceInformation _device;

        internal DeviceInformationCustomPairing(DeviceInformation device)
        {
            _device = device;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public IAsyncOperation<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported, DevicePairingProtectionLevel minProtectionLevel) =>
            new AsyncOperation<DevicePairingResult>(() =>
            {
                if (_device.Pairing.IsPaired)
                    return new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired, minProtectionLevel);
                var request = new DevicePairingRequestedEventArgs();
                PairingRequested?.Invoke(this, request);
                // A request that no handler accepts throws here, so the operation ends in Error.
                // The Windows call instead completes with a failing status such as
                // RejectedByHandler.
                if (!request.Accepted)
                    throw new InvalidOperationException("Pairing with " + _device.Name + " was not accepted");
                BluetoothStack.SavePaired(_device.Address);
                _device.Pairing.IsPaired = true;
                return new DevicePairingResult(DevicePairingResultStatus.Paired, minProtectionLevel);
            });
    }

    public class DevicePairingRequestedEventArgs
    {
        internal bool Accepted { get; private set; }

        public void Accept() => Accepted = true;
    }

    public class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status, DevicePairingProtectionLevel protectionLevelUsed)
        {
            Status = status;
            ProtectionLevelUsed = protectionLevelUsed;
        }

        public DevicePairingResultStatus Status { get; }
        public DevicePairingProtectionLevel ProtectionLevelUsed { get; }
    }

    public enum DevicePairingResultStatus
    {
        Paired,
        AlreadyPaired
    }

    [Flags]
    public enum DevicePairingKinds
    {
        ConfirmOnly = 1,
        DisplayPin = 2,
        ProvidePin = 4
    }

    public enum DevicePairingProtectionLevel
    {
        None,
        Encryption
    }
}
