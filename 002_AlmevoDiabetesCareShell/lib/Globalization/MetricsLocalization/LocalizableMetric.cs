using System.Collections.Generic;
using Almevo.DiabetesCare.Commons.Repositories;

namespace Almevo.DiabetesCare.Globalization.MetricsLocalization
{
    /// <summary>
    /// A measurement whose unit the user can choose.
    /// </summary>
    public class LocalizableMetric
    {
        private readonly ISettingsRepository _settings;
        private readonly string _settingsKey;
        private readonly string _defaultUnit;
        private string _selectedUnit;

        /// <summary>
        /// Reads the unit kept under settingsKey; while none is kept, the default unit.
        /// </summary>
        public LocalizableMetric(ISettingsRepository settings, string settingsKey, string defaultUnit)
        {
            _settings = settings;
            _settingsKey = settingsKey;
            _defaultUnit = defaultUnit;
            _selectedUnit = settings.GetKey(settingsKey, defaultUnit);
            HasCustomUnit = _selectedUnit != defaultUnit;
        }

        public string MetricNameResourceKey { get; set; }

        /// <summary>
        /// The units' keys with the keys of their texts.
        /// </summary>
        public IDictionary<string, string> AvailableUnits { get; set; }

        /// <summary>
        /// Whether the unit differed from the default when the metric was read.
        /// </summary>
        public bool HasCustomUnit { get; private set; }

        /// <summary>
        /// The chosen unit's key; choosing one keeps it in the settings.
        /// </summary>
        public string SelectedUnit
        {
            get { return _selectedUnit; }
            set
            {
                _selectedUnit = value;
                _settings.SetKey(_settingsKey, value);
            }
        }

        internal void Reset()
        {
            SelectedUnit = _defaultUnit;
        }
    }
}
