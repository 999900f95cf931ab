// Pairs Contour meters over Bluetooth LE; the meters come from the file named by BLUETOOTH_DEVICES_FILE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using TelvoNix.Fenlerio.ContourWirelessDriver.Services;

Console.WriteLine("Bluetooth allowed: " + ContourWirelessDriverLoader.BluetoothAllowed());
var service = new BluetoothPairingService();
// Keyed by name and sorted, so a device heard again replaces its entry, and First and Last below
// are the alphabetically first and last names.
var found = new SortedDictionary<string, IBleDevice>();
service.OnFoundDevicesUpdated += (sender, e) =>
{
    // The handler can be raised while another call is still running, so writes to the shared
    // dictionary are serialized.
    lock (found)
        found[e.Device.Name] = e.Device;
    Console.WriteLine($"Found {e.Device.Name} at {e.Device.BluetoothAddress:X12}, {e.Device.Signal} dBm, paired: {e.Device.IsPaired}");
};
service.StartWatching();
// The scan lasts about four seconds; only devices reported in that window are used.
Thread.Sleep(4000);
service.StopWatching();
service.StopSearchingNearbyDevices();
if (found.Count == 0)
{
    Console.WriteLine("No meter found (set BLUETOOTH_DEVICES_FILE to a devices file).");
    return 1;
}

// With a single device found, First and Last are the same entry, so that device is paired twice,
// first by address, then by name.
var byAddress = found.Values.First();
Console.WriteLine($"Pair {byAddress.Name} by address {byAddress.BluetoothAddress:X12}: " + service.PairDeviceByBluetoothAddress(byAddress.BluetoothAddress));
var byName = found.Values.Last();
Console.WriteLine($"Pair {byName.Name} by name: " + service.PairDevice(byName.Name));
return 0;
