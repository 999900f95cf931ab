/*
 * One Bluetooth LE device as a scan reports it, with its signal strength and pairing state.
 */
namespace TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces
{
    public interface IBleDevice
    {
        string Name { get; set; }
        short Signal { get; set; }
        ulong BluetoothAddress { get; set; }
        bool IsPaired { get; set; }
        string Id { get; set; }
        bool PairingMode { get; set; }
    }
}
