/*
 * Tests BluetoothPairingService against a temporary device list whose path is published through
 * the BLUETOOTH_DEVICES_FILE environment variable. Each list line gives a meter's name, address,
 * signal, pairing state and characteristic list, as the assertions read them back. Every test
 * writes the list through Devices first, then drives the service and checks its reports, its
 * return value, or that pairing rewrote the file with " paired ".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using TelvoNix.Fenlerio.ContourWirelessDriver.Services;
using Xunit;

// BLUETOOTH_DEVICES_FILE is set per test for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContourWirelessDriver.Tests
{
    public class BluetoothPairingServiceTests : IDisposable
    {
        /// <summary>
        /// The four characteristics a pairing needs; the theory row that drops 2A52 expects
        /// PairDeviceByBluetoothAddress to return false.
        /// </summary>
        private const string Full = "2A18,2A51,2A34,2A52";
        /// <summary>
        /// xUnit builds a fresh instance per test, so each test gets its own file, which Dispose
        /// deletes.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        /// <summary>
        /// Overwrites the list and repoints the variable, returning the path so a test can read the
        /// rewritten file.
        /// </summary>
        private string Devices(params string[] lines)
        {
            File.WriteAllLines(_file, lines);
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES_FILE", _file);
            return _file;
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void Scanning_ReportsEachMeterAtMostOnceASecond()
        {
            Devices("Contour1 00:00:00:00:00:01 -60 paired " + Full, "Contour2 00:00:00:00:00:02 -75 unpaired " + Full);
            var reports = new List<IBleDevice>();
            var service = new BluetoothPairingService();
            service.OnFoundDevicesUpdated += (s, e) => { lock (reports) reports.Add(e.Device); };
            service.StartWatching();
            // Reports at about one, two and three seconds give the allowed range of two or three.
            Thread.Sleep(3500);
            service.StopWatching();
            service.StopSearchingNearbyDevices();

            // The meters are heard every 200 ms; at most one report a second gets through, the first after a second.
            Assert.InRange(reports.Count, 2, 3);
            Assert.All(reports, d =>
            {
                // Contour1 must read as address 1, signal -60 and paired; the other meter must
                // read as address 2, signal -75 and unpaired.
                Assert.Equal(d.Name == "Contour1" ? (1UL, (short)-60, true) : (2UL, (short)-75, false), (d.BluetoothAddress, d.Signal, d.IsPaired));
                Assert.True(d.PairingMode);
                Assert.NotNull(d.Id);
            });
        }

        [Theory]
        [InlineData("unpaired", Full, 1UL, true)]
        [InlineData("paired", Full, 1UL, true)]
        [InlineData("unpaired", Full, 9UL, false)]
        [InlineData("unpaired", "2A18,2A51,2A34", 1UL, false)]
        public void PairDeviceByBluetoothAddress_PairsTheMeterAndFindsItsGlucoseCharacteristics(string paired, string characteristics, ulong address, bool expected)
        {
            var file = Devices($"Contour1 00:00:00:00:00:01 -60 {paired} {characteristics}");

            Assert.Equal(expected, new BluetoothPairingService().PairDeviceByBluetoothAddress(address));
            // The leading space keeps " unpaired " from matching. Address 1 lacking 2A52 still
            // expects " paired " in the file, though the call returns false.
            Assert.Equal(paired == "paired" || address == 1, File.ReadAllText(file).Contains(" paired "));
        }

        [Fact]
        public void PairDevice_PairsAWatchedMeterByName()
        {
            var file = Devices("Contour1 00:00:00:00:00:01 -60 unpaired " + Full);
            var service = new BluetoothPairingService();
            // Watching once lets the service know Contour1 by name; a name it never saw throws
            // KeyNotFoundException.
            service.StartWatching();
            service.StopWatching();
            service.StopSearchingNearbyDevices();

            Assert.Throws<KeyNotFoundException>(() => service.PairDevice("Contour9"));
            Assert.True(service.PairDevice("Contour1"));
            Assert.Contains(" paired ", File.ReadAllText(file));
        }
    }
}
