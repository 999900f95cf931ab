using System.Linq;
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Globalization.ValidationsLocalization.PersonalIdentity
{
    /// <summary>
    /// Keeps the identity number box in the form of the selected nationality's number: "PL", the
    /// PESEL, is 11 digits; "CZ" and "SK", the birth number, are 6 digits, a slash and up to 4 more.
    /// </summary>
    public static class LocalizedPeselFormatHelper
    {
        /// <summary>
        /// e is not read, so null may be passed to reformat the text after a change of
        /// nationality.
        /// </summary>
        public static void ApplyFormattingOnTextChanged(object sender, TextChangedEventArgs e, string nationalityFormatKey)
        {
            var textBox = (TextBox)sender;
            var digits = new string(textBox.Text.Where(char.IsDigit).ToArray());
            string formatted;
            if (nationalityFormatKey == "PL")
            {
                formatted = digits.Length > 11 ? digits.Substring(0, 11) : digits;
            }
            else
            {
                formatted = digits.Length > 10 ? digits.Substring(0, 10) : digits;
                // The slash follows the sixth digit, whether it was typed or not.
                if (formatted.Length > 6 || (formatted.Length == 6 && textBox.Text.EndsWith("/")))
                    formatted = formatted.Insert(6, "/");
            }

            // Setting the text raises TextChanged again, which then finds nothing to change.
            if (formatted != textBox.Text)
            {
                textBox.Text = formatted;
                textBox.CaretIndex = formatted.Length;
            }
        }
    }
}
