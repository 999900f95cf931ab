/*
 * A plain settable implementation of IBleDevice holding a found device's name, signal in dBm,
 * address, pairing state and Id.
 */
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Entities
{
    public class BleDevice : IBleDevice
    {
        public string Name { get; set; }
        public short Signal { get; set; }
        public ulong BluetoothAddress { get; set; }
        public bool IsPaired { get; set; }
        public string Id { get; set; }
        public bool PairingMode { get; set; }
    }
}
