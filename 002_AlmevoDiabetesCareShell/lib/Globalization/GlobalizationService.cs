using System;
using System.Globalization;
using System.Threading;
using Almevo.DiabetesCare.Globalization.MetricsLocalization.Configurations;

namespace Almevo.DiabetesCare.Globalization
{
    /// <summary>
    /// The program's language. The texts exist in "en-US" (the default) and "pl-PL".
    /// </summary>
    public static class GlobalizationService
    {
        private static CultureInfo _currentCulture;

        public static MetricsConfiguration MetricsConfig
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The culture last set here; until one is set, the UI culture the program started with.
        /// Kept apart from the threads' cultures: a thread that set its own culture (the UI
        /// thread, when the culture is set on it) does not follow a change made on another one.
        /// </summary>
        public static CultureInfo CurrentCultureInfo
        {
            get { return _currentCulture ?? CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Setting it switches the default culture of new threads and the culture of the
        /// calling thread.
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
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        public static TimeSpan UtcOffset
        {
            get { return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now); }
        }

        public static void ResetMetricsConfiguration()
        {
            throw new NotImplementedException();
        }
    }
}
