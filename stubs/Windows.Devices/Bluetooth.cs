// Stands in for Windows.Devices.Bluetooth: the system's Bluetooth adapter (present when there is a
// radio) and the Bluetooth LE device found by its address, with its glucose service, all from BluetoothStack.
using System;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync() =>
            new AsyncOperation<BluetoothAdapter>(() => BluetoothStack.HasRadio ? new BluetoothAdapter() : null);
    }

    public class BluetoothLEDevice
    {
        private BluetoothLEDevice(DeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; }
        public string Name => DeviceInformation.Name;

        // The filter that picks the meters' device entries (see DeviceInformation.Find).
        public static string GetDeviceSelector() => "BluetoothLE";

        // The meter offers the glucose service only.
        public GattDeviceService GetGattService(Guid serviceUuid) =>
            serviceUuid == GattServiceUuids.Glucose ? new GattDeviceService(BluetoothStack.Meters().First(m => m.Address == DeviceInformation.Address)) : null;

        // Completes with null when no device answers at the address.
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) =>
            new AsyncOperation<BluetoothLEDevice>(() => DeviceInformation.Find(GetDeviceSelector())
                .Where(d => d.Address == bluetoothAddress).Select(d => new BluetoothLEDevice(d)).FirstOrDefault());
    }
}
