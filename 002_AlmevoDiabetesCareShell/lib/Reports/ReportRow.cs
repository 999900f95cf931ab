/*
 * Turns one reading into a report row: its time and value, the localized names of its set marks,
 * its meter and its day interval; FileHeader and FileCells give the matching header and cells of
 * an exported line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;

namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// One reading as the reports and the exported files show it.
    /// </summary>
    public class ReportRow
    {
        public ReportRow(Reading reading, IList<DayInterval> intervals)
        {
            Timestamp = reading.Timestamp;
            Value = reading.Value;
            // Only set flags give a text, each key localized and joined with " / "; no flag set
            // gives an empty string.
            Marks = string.Join(" / ", new[]
                {
                    reading.BeforeMeal ? "TxtBeforeMeal" : null, reading.AfterMeal ? "TxtAfterMeal" : null, reading.Fasting ? "TxtFasting" : null,
                    reading.Logbook ? "TxtLogbook" : null, reading.NoMark ? "TxtNoMark" : null
                }.Where(k => k != null).Select(LocalizedTechnicalTextsService.Loc));
            Meter = (reading.DeviceType + " " + reading.DeviceSerialNumber).Trim();
            var time = reading.Timestamp.TimeOfDay;
            // From counts and To does not, so a reading at 12:00 lands in the interval starting
            // then; no match or no intervals gives null.
            Interval = intervals == null ? null : intervals.Where(i => time >= i.From && time < i.To).Select(i => i.Name).FirstOrDefault();
        }

        public DateTime Timestamp { get; private set; }
        public decimal Value { get; private set; }
        public string Marks { get; private set; }
        public string Meter { get; private set; }

        /// <summary>
        /// The name of the part of the day the reading falls in.
        /// </summary>
        public string Interval { get; private set; }

        /// <summary>
        /// -1 below the norms, 0 within, 1 above; set by the readings report.
        /// </summary>
        public int Place { get; set; }

        internal static string[] FileHeader
        {
            get { return new[] { "TxtDateTime", "TxtMetricGlucose", "TxtUnits", "TxtMarks", "TxtMeter" }.Select(LocalizedTechnicalTextsService.Loc).ToArray(); }
        }

        internal string[] FileCells(GlucoseUnit glucose)
        {
            // Cells follow FileHeader's order; Show converts the value to the chosen unit, written
            // with a decimal point whatever the culture.
            return new[] { Timestamp.ToString("g"), glucose.Show(Value).ToString(CultureInfo.InvariantCulture), glucose.Text, Marks, Meter };
        }
    }
}
