/*
 * Holds a meter's configuration and status as plain settable properties: mode, units, target
 * ranges, identity, clock, result count, USB path and on/off switches. There is no logic, so
 * nothing checks that low bounds stay below high ones or within NormMinLimit and NormMaxLimit.
 */
using System;
using ContourDriver.Enums;

namespace ContourDriver.Entities
{
    public class DeviceConfig
    {
        public DeviceConfig()
        {
        }

        public DeviceMode Mode { get; set; }
        public UnitsMode UnitsMode { get; set; }
        
        public int LowNorm { get; set; }
        public int HighNorm { get; set; }

        public int PreMealLowNorm { get; set; }
        public int PreMealHighNorm { get; set; }

        public int PostMealLowNorm { get; set; }
        public int PostMealHighNorm { get; set; }

        public string Prefix { get; set; }

        public string Serial { get; set; }

        public DateTime DateTime { get; set; }

        public int ResultsCount { get; set; }

        public int NormMinLimit { get; set; }

        public int NormMaxLimit { get; set; }

        public string UsbDevicePath { get; set; }

        public bool SoundOn { get; set; }

        public bool TwentyFourHourTime { get; set; }

        public bool LightOn { get; set; }
    }
}
