// Stand-in for HidLibrary's HidDevices, DeviceMode and ShareMode: finds the meter described by the
// file that ONYX_METER_FILE names (see UsbMeter).
using System;
using System.Collections.Generic;
using System.IO;

namespace HidLibrary
{
    public static class HidDevices
    {
        /// <summary>
        /// The meter in ONYX_METER_FILE when its vendor ID matches; nothing when the variable is
        /// unset or the file is missing.
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate(int vendorId)
        {
            var file = Environment.GetEnvironmentVariable("ONYX_METER_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                yield break;

            var meter = new UsbMeter(file);
            if (Convert.ToInt32(meter.Value("vendor"), 16) == vendorId)
                yield return new HidDevice(meter.Value("path"), meter);
        }
    }

    public enum DeviceMode
    {
        NonOverlapped
    }

    public enum ShareMode
    {
        Exclusive
    }
}
