using System.Collections.Generic;
using Almevo.DiabetesCare.Commons.Repositories;

namespace Almevo.DiabetesCare.Globalization.MetricsLocalization.Configurations
{
    /// <summary>
    /// The metrics whose unit the user chooses, with the units kept in the settings: blood
    /// glucose, in mg/dL (the default) or mmol/L.
    /// </summary>
    public class MetricsConfiguration
    {
        private readonly ISettingsRepository _settings;

        public MetricsConfiguration(ISettingsRepository settings)
        {
            _settings = settings;
        }

        public List<LocalizableMetric> GetCurrentMetricsConfiguration()
        {
            return new List<LocalizableMetric>
                {
                    new LocalizableMetric(_settings, "GlucoseUnit", "mgdl")
                        {
                            MetricNameResourceKey = "TxtMetricGlucose",
                            AvailableUnits = new Dictionary<string, string> { { "mgdl", "TxtUnitMgDl" }, { "mmol", "TxtUnitMmolL" } }
                        }
                };
        }

        internal void Reset()
        {
            foreach (var metric in GetCurrentMetricsConfiguration())
                metric.Reset();
        }
    }
}
