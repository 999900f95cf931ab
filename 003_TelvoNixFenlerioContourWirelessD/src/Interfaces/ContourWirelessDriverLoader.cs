/*
 * Tells whether the computer has a default Bluetooth adapter, waiting synchronously for the
 * answer.
 */
using Windows.Devices.Bluetooth;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces
{
    public static class ContourWirelessDriverLoader
    {
        public static bool BluetoothAllowed()
        {
            return BluetoothAdapter.GetDefaultAsync().GetAwaiter().GetResult() != null;
        }
    }
}
