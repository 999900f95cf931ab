using System.Collections.Generic;

namespace Almevo.DiabetesCare.Globalization.MetricsLocalization
{
    /// <summary>
    /// A measurement whose unit the user can choose.
    /// </summary>
    public class LocalizableMetric
    {
        public string MetricNameResourceKey { get; set; }
        public IDictionary<string, string> AvailableUnits { get; set; }
        public bool HasCustomUnit { get; set; }
    }
}
