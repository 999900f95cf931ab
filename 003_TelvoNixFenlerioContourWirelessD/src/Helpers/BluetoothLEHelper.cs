/*
 * Looks up a Bluetooth LE device's information by its address, blocking the calling thread until
 * the lookup finishes.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Helpers
{
    public static class BluetoothLEHelper
    {
        public static DeviceInformation GetDeviceInformationByBluetoothAddress(ulong bluetoothAddress)
        {
            var result = BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);
            // Polls every millisecond; an error, a cancellation, or no device at that address
            // gives null.
            while (result.Status == AsyncStatus.Started)
                System.Threading.Thread.Sleep(1);
            return result.Status == AsyncStatus.Completed ? result.GetResults()?.DeviceInformation : null;
        }
    }
}
