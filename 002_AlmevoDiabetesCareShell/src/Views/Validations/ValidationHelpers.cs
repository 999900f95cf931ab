using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Views.Validations
{
    public static class ValidationHelpers
    {
        /// <summary>
        /// True when no element in the logical tree under root, root included, has a validation
        /// error; the logical tree also holds the content of a collapsed expander.
        /// </summary>
        public static bool IsValid(DependencyObject root)
        {
            return !Validation.GetHasError(root)
                   && LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>().All(IsValid);
        }
    }
}
