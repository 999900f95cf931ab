/*
 * Drives the shared Onyx meter against a meter described by a text file that ONYX_METER_FILE
 * points to: Plug writes the file and Dispose deletes it. The tests cover discovery, reading every
 * record across frame-number wrap-around, reading and setting clock, norms and options, and the
 * connection-changed event raised when the file vanishes and returns. Each test plugs its meter
 * before calling it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Almevo.DiabetesCare.Commons.DeviceDriver.Bayer.Enums;
using ContourDriver.Enums;
using ContourDriver.Onyx;
using ContourDriver.Onyx.Services;
using Xunit;

namespace ContourDriver.Tests
{
    // OnyxMeter is one shared instance and ONYX_METER_FILE is process-wide, so every test using
    // them is in this class (run one at a time). Each meter has its own path and is unplugged
    // (its file deleted) after the test, so the next test connects to its own.
    public class OnyxMeterTests : IDisposable
    {
        /// <summary>
        /// A fresh path per test keeps one test's meter from being seen by the next.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        /// <summary>
        /// A single shared instance, so its state and event subscriptions carry across tests.
        /// </summary>
        private readonly OnyxMeter _meter = OnyxMeter.Instance;

        /// <summary>
        /// Each line is key=value: path gets a new unique value per plug, M is the reported result
        /// count, and each record gets its own record= line.
        /// </summary>
        private void Plug(string units = "0", string norms = "070080180140", string limits = "50250", string options = "5", params string[] records)
        {
            // D and T set the meter clock, read back as 2025-03-14 09:30; U picks the unit, X the
            // four norms, V the limits and C the option settings.
            File.WriteAllLines(_file, new[] { "path=test-" + Guid.NewGuid(), "vendor=1A79", "A=0", "a=0", "C=" + options, "D=250314",
                "T=0930", "S=07803H1234567", "U=" + units, "X=" + norms, "V=" + limits, "M=8" }.Concat(records.Select(r => "record=" + r)));
            Environment.SetEnvironmentVariable("ONYX_METER_FILE", _file);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DiscoverFindsPluggedMeterOnly(bool plugged)
        {
            // Without Plug the variable still points at this test's path, but no file exists there
            // yet.
            if (plugged)
                Plug();
            else
                Environment.SetEnvironmentVariable("ONYX_METER_FILE", _file);
            Assert.Equal(plugged, DiscoverOnyxMeter.IsOnyxConnected());
        }

        // With lostAck 7 the meter sends frame 7 again after the numbers have wrapped to 0.
        [Theory]
        [InlineData(0)]
        [InlineData(7)]
        public void ReadAllReturnsEveryRecordPastFrameNumberSeven(int lostAck)
        {
            // Nine records: a header padded with 60 characters and eight glucose results from 91
            // to 98 mg/dL.
            var records = new[] { "H|\\^&||||Onyx^7803H1234567^" + new string('x', 60) }
                .Concat(Enumerable.Range(1, 8).Select(i => "R|" + i + "|^^^Glucose|" + (90 + i) + "|mg/dL")).ToArray();
            Plug(records: records);
            // lostack is written after Plug, which has no parameter for it.
            File.AppendAllLines(_file, new[] { "lostack=" + lostAck });
            Assert.True(DiscoverOnyxMeter.IsOnyxConnected());
            // ReadAll returns the records in order, each exactly once, even when frame 7 is sent
            // again.
            Assert.Equal(records, _meter.ReadAll().ToArray());
        }

        [Theory]
        [InlineData("0", "070080180140", "50250", UnitsMode.MgDl, 70, 80, 180, 140, 50, 250)]
        [InlineData("1", "039044099077", "28139", UnitsMode.MmolL, 70, 79, 178, 138, 50, 250)]
        public void ReadDeviceConfigGivesNormsInMgDl(string units, string norms, string limits, UnitsMode mode,
            int low, int preMealLow, int high, int preMealHigh, int min, int max)
        {
            Plug(units, norms, limits);
            var config = _meter.ReadDeviceConfig();
            Assert.Equal(mode, config.UnitsMode);
            // Post-meal norms must equal Low and High; the limits give NormMinLimit and
            // NormMaxLimit.
            Assert.Equal(new[] { low, preMealLow, high, preMealHigh, low, high, min, max }, new[] { config.LowNorm, config.PreMealLowNorm,
                config.HighNorm, config.PreMealHighNorm, config.PostMealLowNorm, config.PostMealHighNorm, config.NormMinLimit, config.NormMaxLimit });
            Assert.Equal(new DateTime(2025, 3, 14, 9, 30, 0), config.DateTime);
            Assert.Equal("7803H1234567", config.Serial);
            Assert.Equal("7803H", config.Prefix);
            Assert.Equal(DeviceMode.OperatingMode, config.Mode);
            Assert.Equal(8, config.ResultsCount);
            // Option setting 5 reads as sound on, 12-hour time and light off.
            Assert.True(config.SoundOn && !config.TwentyFourHourTime && !config.LightOn);
        }

        [Fact]
        public void SetTimeAndDateIsReadBack()
        {
            Plug();
            // A leap day at a late-evening time is written and read back unchanged.
            _meter.SetTimeAndDate(new DateTime(2024, 2, 29, 23, 5, 0));
            Assert.Equal(new DateTime(2024, 2, 29, 23, 5, 0), _meter.ReadDeviceConfig().DateTime);
            // Once the T= line is removed, SetTimeAndDate throws.
            File.WriteAllLines(_file, File.ReadAllLines(_file).Where(l => !l.StartsWith("T=")));
            Assert.Throws<Exception>(() => _meter.SetTimeAndDate(new DateTime(2025, 1, 1)));
        }

        // In mmol/L the meter keeps truncated tenths, so the values read back drift down.
        [Theory]
        [InlineData("0", UnitsMode.MgDl, 80, 90, 170, 130)]
        [InlineData("1", UnitsMode.MmolL, 79, 88, 169, 129)]
        public void SetNormsIsReadBack(string units, UnitsMode mode, int low, int preMealLow, int high, int preMealHigh)
        {
            Plug(units);
            // The argument order is low, high, pre-meal low, pre-meal high, as the read-back
            // checks show.
            _meter.SetNorms(80, 170, 90, 130, mode);
            var config = _meter.ReadDeviceConfig();
            Assert.Equal(new[] { low, preMealLow, high, preMealHigh }, new[] { config.LowNorm, config.PreMealLowNorm, config.HighNorm, config.PreMealHighNorm });
        }

        [Theory]
        [InlineData("5", DeviceConfigOptions.Light, true, true, true, true, false)]
        [InlineData("5", DeviceConfigOptions.MeterSound, false, true, false, false, false)]
        [InlineData("2", DeviceConfigOptions.MeterSound, true, true, false, true, true)]
        [InlineData("5", DeviceConfigOptions.TimeFormat, true, true, false, true, true)]
        [InlineData("5", DeviceConfigOptions.DateFormat, true, false, false, true, false)]
        public void SetDeviceOptionChangesOneSetting(string options, DeviceConfigOptions option, bool state, bool done,
            bool light, bool sound, bool twentyFourHour)
        {
            Plug(options: options);
            Assert.True(DiscoverOnyxMeter.IsOnyxConnected());
            // Only MeterSound and TimeFormat are reported as supported.
            if (!done)
                Assert.Equal(DeviceConfigOptions.MeterSound | DeviceConfigOptions.TimeFormat, _meter.GetSupportConfigOptions());
            Assert.Equal(option == DeviceConfigOptions.MeterSound || option == DeviceConfigOptions.TimeFormat, _meter.GetSupportConfigOptions().HasFlag(option));
            // Light is not reported as supported, yet setting it returns true and turns the light
            // on; DateFormat is refused and leaves every setting as it was.
            Assert.Equal(done, _meter.SetDeviceOption(option, state));
            var config = _meter.ReadDeviceConfig();
            Assert.Equal(new[] { light, sound, twentyFourHour }, new[] { config.LightOn, config.SoundOn, config.TwentyFourHourTime });
        }

        [Fact]
        public void UnplugAndReplugRaiseIsConnectedChanged()
        {
            Plug();
            Assert.True(DiscoverOnyxMeter.IsOnyxConnected());
            Thread.Sleep(500); // lets the previous test's unplug notice pass
            // The handler records IsConnected at each change, so the test can wait for the values
            // in order.
            var seen = new BlockingCollection<bool>();
            EventHandler<EventArgs> handler = (s, e) => seen.Add(_meter.IsConnected);
            _meter.IsConnectedChanged += handler;
            try
            {
                var text = File.ReadAllText(_file);
                File.Delete(_file);
                // Deleting the file unplugs the meter; writing the same text back plugs it in
                // again.
                Assert.True(Saw(seen, false));
                File.WriteAllText(_file, text);
                Assert.True(Saw(seen, true));
            }
            finally
            {
                // Unsubscribed in finally, since the shared meter would otherwise keep calling
                // this handler in later tests.
                _meter.IsConnectedChanged -= handler;
            }
        }

        private static bool Saw(BlockingCollection<bool> seen, bool connected)
        {
            // Each wait lasts up to five seconds; values other than the awaited one are skipped,
            // and a timeout gives false.
            while (seen.TryTake(out var value, 5000))
                if (value == connected)
                    return true;
            return false;
        }
    }
}
