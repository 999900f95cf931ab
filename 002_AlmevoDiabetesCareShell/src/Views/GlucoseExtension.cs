using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Almevo.DiabetesCare.Globalization.MetricsLocalization;

namespace Almevo.DiabetesCare.Shell.Views
{
    /// <summary>
    /// A glucose value stored in mg/dL shown and edited in the unit chosen when the view was made:
    /// {Binding Value, Converter={views:Glucose}}; {views:Glucose Label=TxtKey} gives the text of
    /// the key in that unit.
    /// </summary>
    public class GlucoseExtension : MarkupExtension, IValueConverter
    {
        private readonly GlucoseUnit _unit = new GlucoseUnit();

        public string Label { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Label == null ? (object)this : _unit.Label(Label);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : _unit.Show(System.Convert.ToDecimal(value)).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal shown;
            return decimal.TryParse((string)value, NumberStyles.Number, culture, out shown) ? _unit.ToMgDl(shown) : DependencyProperty.UnsetValue;
        }
    }
}
