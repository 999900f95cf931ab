using System;
using Almevo.DiabetesCare.Commons.DeviceDriver.Bayer.Enums;
using ContourDriver.Entities;
using ContourDriver.Enums;
using ContourDriver.Onyx;
using ContourDriver.Onyx.Services;

namespace ContourDriver.Example
{
    /// <summary>
    /// Reads and sets up the USB meter that ONYX_METER_FILE describes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 when no meter is found and 0 once the meter has been read and set up.
        /// </summary>
        public static int Main()
        {
            if (!DiscoverOnyxMeter.IsOnyxConnected())
            {
                Console.WriteLine("No meter found (set ONYX_METER_FILE to a meter file).");
                return 1;
            }

            var meter = OnyxMeter.Instance;
            var config = meter.ReadDeviceConfig();
            Print(config);

            foreach (var record in meter.ReadAll())
                Console.WriteLine("Record: " + record);

            meter.SetTimeAndDate(DateTime.Now);
            // The norms are passed together with the units the meter itself reports.
            meter.SetNorms(80, 170, 90, 130, config.UnitsMode);
            meter.SetDeviceOption(DeviceConfigOptions.MeterSound, true);
            // The configuration is read again so the printout shows the settings just written.
            Print(meter.ReadDeviceConfig());
            return 0;
        }

        private static void Print(DeviceConfig config)
        {
            Console.WriteLine("Serial {0} (prefix {1}), {2}, {3}, {4:yyyy-MM-dd HH:mm}, {5} results",
                config.Serial, config.Prefix, config.Mode, config.UnitsMode, config.DateTime, config.ResultsCount);
            Console.WriteLine("Norms {0}-{1}, pre-meal {2}-{3}, limits {4}-{5}; sound {6}, 24-hour {7}, light {8}",
                config.LowNorm, config.HighNorm, config.PreMealLowNorm, config.PreMealHighNorm,
                config.NormMinLimit, config.NormMaxLimit, config.SoundOn, config.TwentyFourHourTime, config.LightOn);
        }
    }
}
