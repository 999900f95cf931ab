using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Almevo.DiabetesCare.Commons.Helpers;
using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.Shell.Views.Validations
{
    /// <summary>
    /// Checks the identity number by the rules of the nationality of the patient the form is bound
    /// to, so the rule changes with the nationality; an empty box is valid.
    /// </summary>
    public class DynamicPESELValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return Validate(value, cultureInfo, (BindingExpressionBase)null);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            var pesel = value as string;
            if (string.IsNullOrEmpty(pesel))
                return ValidationResult.ValidResult;

            // The form's DataContext: the patient whose number this is.
            var presenter = owner == null ? null : (AbstractEditPatientPresenter)((BindingExpression)owner).DataItem;
            return new PeselHelper(pesel, presenter == null ? null : presenter.Patient.Nationality).IsValid()
                       ? ValidationResult.ValidResult
                       : new ValidationResult(false, null);
        }
    }
}
