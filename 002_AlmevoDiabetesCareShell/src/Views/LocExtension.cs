using System;
using System.Windows.Markup;
using Almevo.DiabetesCare.Globalization;

namespace Almevo.DiabetesCare.Shell.Views
{
    /// <summary>
    /// The text of a key in the current language, for labels in XAML: {views:Loc TxtKey}.
    /// </summary>
    public class LocExtension : MarkupExtension
    {
        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizedTechnicalTextsService.Loc(Key);
        }
    }
}
