using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Almevo.DiabetesCare.Commons.DeviceDriver;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using ContourDriver.Onyx;
using ContourDriver.Onyx.Services;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using TelvoNix.Fenlerio.ContourWirelessDriver.Services;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    /// <summary>
    /// The meters of the stand-ins' sample files, read as the download wizard reads them. OnyxMeter
    /// is one for the process, so each test's meter has a path of its own.
    /// </summary>
    public class MeterDriversTests : DatabaseTest
    {
        /// <summary>
        /// The path climbs five folders from the test's output folder to the stubs folder next to
        /// the tests. The variable is process-wide, so a later call replaces it.
        /// </summary>
        private string Sample(string name, string variable)
        {
            var copy = TempFile(Path.GetFileName(name));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs", name), copy, true);
            Environment.SetEnvironmentVariable(variable, copy);
            return copy;
        }

        /// <summary>
        /// Rewrites the copy's path= line to the copy's own path, giving each test's meter a path
        /// of its own. It appends each record line given, then checks that discovery sees the meter
        /// before a driver is built on the process-wide OnyxMeter.
        /// </summary>
        private OnyxDeviceDriver PlugSampleMeter(params string[] records)
        {
            var file = Sample("HidLibrary/sample-meter.txt", "ONYX_METER_FILE");
            File.WriteAllLines(file, File.ReadAllLines(file).Select(l => l.StartsWith("path=") ? "path=" + file : l).Concat(records));
            Assert.True(DiscoverOnyxMeter.IsOnyxConnected());
            return new OnyxDeviceDriver(OnyxMeter.Instance);
        }

        private static string Marks(IEnumerable<Reading> readings)
        {
            // Writes one token per reading, joined by spaces. Each token concatenates B, A, F and
            // - for the marks the reading has: a reading both before a meal and fasting gives
            // "BF", and one with no mark gives "-".
            return string.Join(" ", readings.Select(r => (r.BeforeMeal ? "B" : "") + (r.AfterMeal ? "A" : "") + (r.Fasting ? "F" : "") + (r.NoMark ? "-" : "")));
        }

        [Fact]
        public void UsbDriverTurnsTheMetersResultRecordsIntoReadings()
        {
            // This appended record of 5.4 mmol/L, marked B/F and taken at 2025-03-15 12:30,
            // becomes the eighth reading. It is asserted as 97 (5.4 mmol/L is about 97 mg/dL) and
            // marked "BF", after the sample file's seven readings.
            var driver = PlugSampleMeter("record=R|8|^^^Glucose|5.4|mmol/L^P||B/F||F|202503151230");
            var readings = driver.GetAllReadings();

            Assert.Equal(("Onyx 7803H", "7803H1234567"), (driver.DeviceName, driver.DeviceSerialNumber));
            Assert.Equal(new decimal[] { 98, 143, 121, 87, 165, 110, 92, 97 }, readings.Select(r => r.Value));
            Assert.Equal(new DateTime(2025, 3, 13, 7, 12, 0), readings[0].Timestamp);
            Assert.Equal(new DateTime(2025, 3, 15, 12, 30, 0), readings[7].Timestamp);
            Assert.Equal("B A - F A B - BF", Marks(readings));
            Assert.All(readings, r => Assert.Equal((DeviceType.Onyx, "7803H1234567"), (r.DeviceType, r.DeviceUniqueIdentifier)));
        }

        [Fact]
        public void BluetoothDriverReadsTheStoredRecordsOfTheMeterFoundAndPaired()
        {
            // Pairing writes "paired" back to the meter's line, which is why the test works on a
            // copy. WaitOne gives the service up to 5 s to report the meter, whether it reports on
            // this thread or another.
            Sample("Windows.Devices/sample-devices.txt", "BLUETOOTH_DEVICES_FILE");
            IBleDevice meter = null;
            var found = new ManualResetEvent(false);
            var service = new BluetoothPairingService();
            service.OnFoundDevicesUpdated += (sender, e) =>
                {
                    if (e.Device.Name == "Contour7830H6543210")
                    {
                        meter = e.Device;
                        found.Set();
                    }
                };
            service.StartWatching();
            Assert.True(found.WaitOne(5000));
            service.StopWatching();
            service.StopSearchingNearbyDevices();
            Assert.True(service.PairDeviceByBluetoothAddress(meter.BluetoothAddress));

            var readings = new ContourWirelessDeviceDriver(meter).GetAllReadings();

            // The four values and times come from the records stored on the sample's meter line.
            // The marks show the meal codes reaching the driver through the context values.
            Assert.Equal(new decimal[] { 98, 143, 87, 110 }, readings.Select(r => r.Value));
            Assert.Equal(new[] { new DateTime(2025, 3, 13, 7, 12, 0), new DateTime(2025, 3, 13, 12, 45, 0), new DateTime(2025, 3, 14, 7, 5, 0),
                                 new DateTime(2025, 3, 14, 19, 20, 0) }, readings.Select(r => r.Timestamp));
            Assert.Equal("B A F -", Marks(readings));
            // The identifier is the meter's address as 12 uppercase hex digits without colons:
            // C8:FD:19:4A:B2:01 gives C8FD194AB201.
            Assert.All(readings, r => Assert.Equal("C8FD194AB201", r.DeviceUniqueIdentifier));
        }

        [Fact]
        public void DownloadStoresOnlyTheReadingsNotStoredBeforeFromThatMeterInTheVisitOfTheDay()
        {
            var patient = AddPatient("Anna", "Nowak");
            var readings = new ReadingsRepository(Factory);
            var sets = new ReadingsImportSetsRepository(Factory);
            var comments = new CommentsRepository(Factory);
            // The first download stores the sample's seven readings while the patient has no visit
            // yet. The visit is then added with today's date, and the second download's meter
            // holds the same seven readings plus one new record of 100 mg/dL.
            MeterDownload.Store(patient.Id, PlugSampleMeter(), readings, sets, comments);
            var visit = new PatientComment { Timestamp = DateTime.Now };
            comments.AddPatientComment(patient.Id, visit);
            MeterDownload.Store(patient.Id, PlugSampleMeter("record=R|8|^^^Glucose|100|mg/dL^P||||F|202503151200"), readings, sets, comments);

            // 7 + 1 = 8 readings in all, so the seven repeated readings were skipped. Each
            // download still made an import set of its own.
            Assert.Equal(8, readings.Load(null, patient.Id).Count);
            Assert.Equal(2, sets.FindPatientReadingsImportSets(patient.Id).Count);
            // Only the new reading and its set are filed under the visit of the day.
            Assert.Equal(new decimal[] { 100 }, readings.Load(new[] { visit.Id }, patient.Id).Select(r => r.Value));
            Assert.Single(sets.FindReadingsImportSets(visit.Id));
        }
    }
}
