using System;
using System.Collections.Generic;

namespace Almevo.DiabetesCare.Globalization.MetricsLocalization.Configurations
{
    public class MetricsConfiguration
    {
        public List<LocalizableMetric> GetCurrentMetricsConfiguration()
        {
            throw new NotImplementedException();
        }
    }
}
