using System.Resources;

namespace Almevo.DiabetesCare.Globalization
{
    /// <summary>
    /// Texts of the program in the language GlobalizationService has set.
    /// </summary>
    public static class LocalizedTechnicalTextsService
    {
        private static readonly ResourceManager _texts =
            new ResourceManager("Almevo.DiabetesCare.Globalization.Texts", typeof(LocalizedTechnicalTextsService).Assembly);

        public static string Loc(this ILocTechRes owner, string key)
        {
            return Loc(key);
        }

        /// <summary>
        /// A key with no text gives the key itself.
        /// </summary>
        public static string Loc(string key)
        {
            return _texts.GetString(key, GlobalizationService.CurrentCultureInfo) ?? key;
        }
    }
}
