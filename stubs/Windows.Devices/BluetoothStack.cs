// Stands in for the system's Bluetooth stack and the meters near it. The file named by the
// environment variable BLUETOOTH_DEVICES_FILE holds one meter a line, fields separated by spaces:
//   <local name> <48-bit address in hex, colons optional> <signal in dBm> <paired|unpaired> <short ids of the glucose service's characteristics, hex, comma separated>
//   e.g. Contour7830H6543210 C8:FD:19:4A:B2:01 -58 paired 2A18,2A51,2A34,2A52
// and, last, the records the meter has stored: records=<sequence number>@<yyyyMMddHHmm>@<mg/dL>@<meal>;...
// with the meal as the glucose profile numbers it: 0 none, 1 before, 2 after a meal, 3 fasting, 4 casual, 5 bedtime.
// No variable or no file: no radio and no meters. Pairing a meter writes "paired" back to its line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    internal class Meter
    {
        private readonly string[] _fields;

        public Meter(string line)
        {
            _fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string Name => _fields[0];
        public ulong Address => Convert.ToUInt64(_fields[1].Replace(":", ""), 16);
        public short Signal => short.Parse(_fields[2]);
        public bool Paired { get => _fields[3] == "paired"; set => _fields[3] = value ? "paired" : "unpaired"; }
        public IEnumerable<ushort> Characteristics => _fields.Skip(4).Where(f => !f.StartsWith(RecordsField)).SelectMany(f => f.Split(',')).Select(id => Convert.ToUInt16(id, 16));
        public IEnumerable<string[]> Records => _fields.Where(f => f.StartsWith(RecordsField))
            .SelectMany(f => f.Substring(RecordsField.Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).Select(r => r.Split('@'));
        private const string RecordsField = "records=";

        // The meter's entry as a device, and the entry of its glucose service.
        public string DeviceId => "BluetoothLE#" + Address.ToString("x12");
        public string ServiceId => @"\\?\BTHLEDevice#{" + GattServiceUuids.Glucose + "}_" + Address.ToString("x12");

        public override string ToString() => string.Join(" ", _fields);
    }

    internal static class BluetoothStack
    {
        private static readonly object _fileLock = new object();
        private static string FilePath => Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES_FILE");

        public static bool HasRadio => File.Exists(FilePath);

        public static List<Meter> Meters()
        {
            lock (_fileLock)
                return HasRadio ? File.ReadAllLines(FilePath).Where(l => l.Trim() != "").Select(l => new Meter(l)).ToList() : new List<Meter>();
        }

        public static void SavePaired(ulong address)
        {
            lock (_fileLock)
            {
                var meters = Meters();
                foreach (var meter in meters.Where(m => m.Address == address))
                    meter.Paired = true;
                File.WriteAllLines(FilePath, meters.Select(m => m.ToString()));
            }
        }
    }
}
