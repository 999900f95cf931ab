/*
 * Contract for watching for Bluetooth LE devices, each reported through OnFoundDevicesUpdated, and
 * for pairing one by name or by address with a success flag.
 */
using System;
using TelvoNix.Fenlerio.ContourWirelessDriver.Entities;

namespace TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces
{
    public interface IBluetoothService
    {
        event EventHandler<DevicesUpdatedEventArgs> OnFoundDevicesUpdated;
        void StartWatching();
        void StopWatching();
        void StopSearchingNearbyDevices();
        bool PairDevice(string name);
        bool PairDeviceByBluetoothAddress(ulong bluetoothAddress);
    }
}
