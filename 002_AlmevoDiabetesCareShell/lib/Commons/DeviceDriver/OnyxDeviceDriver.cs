using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using ContourDriver.Entities;
using ContourDriver.Onyx;

namespace Almevo.DiabetesCare.Commons.DeviceDriver
{
    /// <summary>
    /// The USB meter OnyxMeter has found; its settings are read once, when the driver is made.
    /// </summary>
    public class OnyxDeviceDriver : IDeviceDriver
    {
        private readonly OnyxMeter _meter;
        private IList<Reading> _readings;

        public OnyxDeviceDriver(OnyxMeter meter)
        {
            _meter = meter;
            Config = meter.ReadDeviceConfig();
        }

        public DeviceConfig Config { get; private set; }

        public string DeviceName
        {
            get { return "Onyx " + Config.Prefix; }
        }

        public string DeviceSerialNumber
        {
            get { return Config.Serial; }
        }

        public string UniqueIdentifier
        {
            get { return Config.Serial; }
        }

        /// <summary>
        /// Downloaded at the first call; each result record gives a reading, the other records
        /// nothing.
        /// </summary>
        public IList<Reading> GetAllReadings()
        {
            return _readings ?? (_readings = _meter.ReadAll().Where(r => r.StartsWith("R|")).Select(Parse).ToList());
        }

        /// <summary>
        /// R|number|^^^Glucose|value|unit^method|range|flags|nature|status|yyyyMMddHHmm. The flags,
        /// separated by '/', mark the meal: B before, A after it, F fasting. A value in mmol/L is
        /// taken to mg/dL.
        /// </summary>
        private Reading Parse(string record)
        {
            var fields = record.Split('|');
            var value = decimal.Parse(fields[3], CultureInfo.InvariantCulture);
            var flags = fields[6].Split('/');
            var reading = new Reading
                {
                    Timestamp = DateTime.ParseExact(fields[9], "yyyyMMddHHmm", CultureInfo.InvariantCulture),
                    Value = fields[4].StartsWith("mmol/L") ? Math.Round(value / 0.0555m) : value,
                    BeforeMeal = flags.Contains("B"),
                    AfterMeal = flags.Contains("A"),
                    Fasting = flags.Contains("F"),
                    DeviceType = DeviceType.Onyx,
                    DeviceSerialNumber = DeviceSerialNumber,
                    DeviceUniqueIdentifier = UniqueIdentifier
                };
            reading.NoMark = !(reading.BeforeMeal || reading.AfterMeal || reading.Fasting);
            return reading;
        }
    }
}
