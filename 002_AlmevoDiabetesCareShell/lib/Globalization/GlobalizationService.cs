using System;
using System.Globalization;
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.Globalization.MetricsLocalization.Configurations;

namespace Almevo.DiabetesCare.Globalization
{
    /// <summary>
    /// The program's language and units, kept in the settings. The texts exist in "en-US" (the
    /// default) and "pl-PL".
    /// </summary>
    public static class GlobalizationService
    {
        private static CultureInfo _currentCulture;

        public static MetricsConfiguration MetricsConfig
        {
            get { return new MetricsConfiguration(Settings); }
        }

        /// <summary>
        /// The culture last set here; until one is set, the UI culture the program started with.
        /// Kept apart from the threads' cultures: a thread that set its own culture does not follow
        /// a change made on another one.
        /// </summary>
        public static CultureInfo CurrentCultureInfo
        {
            get { return _currentCulture ?? CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Setting it switches the culture of every thread that has not set its own, the UI thread
        /// too, and keeps the choice in the settings, where the start reads it.
        /// </summary>
        public static string CurrentCultureName
        {
            get { return CurrentCultureInfo.Name; }
            set
            {
                var culture = CultureInfo.GetCultureInfo(value);
                _currentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Settings.SetKey("Language", value);
            }
        }

        public static TimeSpan UtcOffset
        {
            get { return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now); }
        }

        public static void ResetMetricsConfiguration()
        {
            MetricsConfig.Reset();
        }

        private static ISettingsRepository Settings
        {
            get { return new SettingsRepository(new NHibernateFactory()); }
        }
    }
}
