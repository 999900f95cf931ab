using System;
using System.Linq;

namespace Almevo.DiabetesCare.Globalization.MetricsLocalization
{
    /// <summary>
    /// Glucose values, stored in mg/dL, in the unit chosen in the global settings when this was
    /// made: mmol/L (mg/dL × 0.0555, as the meters count) or mg/dL, to one decimal.
    /// </summary>
    public class GlucoseUnit
    {
        private const decimal MmolPerMgDl = 0.0555m;
        private readonly bool _mmol;

        public GlucoseUnit()
        {
            _mmol = GlobalizationService.MetricsConfig.GetCurrentMetricsConfiguration()
                                        .First(m => m.MetricNameResourceKey == "TxtMetricGlucose").SelectedUnit == "mmol";
        }

        public string Text
        {
            get { return LocalizedTechnicalTextsService.Loc(_mmol ? "TxtUnitMmolL" : "TxtUnitMgDl"); }
        }

        /// <summary>
        /// The text of a key with the mg/dL it names written in the chosen unit.
        /// </summary>
        public string Label(string key)
        {
            return LocalizedTechnicalTextsService.Loc(key).Replace(LocalizedTechnicalTextsService.Loc("TxtUnitMgDl"), Text);
        }

        public decimal Show(decimal mgDl)
        {
            return Math.Round(_mmol ? mgDl * MmolPerMgDl : mgDl, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A value shown or typed in the chosen unit, in whole mg/dL.
        /// </summary>
        public int ToMgDl(decimal shown)
        {
            return (int)Math.Round(_mmol ? shown / MmolPerMgDl : shown, MidpointRounding.AwayFromZero);
        }
    }
}
