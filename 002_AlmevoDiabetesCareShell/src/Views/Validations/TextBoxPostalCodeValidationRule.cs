using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Views.Validations
{
    /// <summary>
    /// A postal code is either left empty or written as two digits, a dash and three digits, as in
    /// 00-950.
    /// </summary>
    public class TextBoxPostalCodeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            return string.IsNullOrEmpty(text) || Regex.IsMatch(text, @"^\d{2}-\d{3}$")
                       ? ValidationResult.ValidResult
                       : new ValidationResult(false, null);
        }
    }
}
