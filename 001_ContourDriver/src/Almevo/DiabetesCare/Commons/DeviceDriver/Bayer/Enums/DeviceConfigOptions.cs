/*
 * Bit flags naming switchable meter settings; each value is a distinct power of two, so they
 * combine.
 */
using System;

namespace Almevo.DiabetesCare.Commons.DeviceDriver.Bayer.Enums
{
    [Flags]
    public enum DeviceConfigOptions
    {
        Light = 2,
        Markers = 4,
        MeterSound = 8,
        TimeFormat = 16,
        DateFormat = 32,
    }
}
