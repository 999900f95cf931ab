using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ShellLogic.Controls
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Writes the text of every bound TextBox under sender back to its source once, so the
        /// validation rules judge the values the form was loaded with; meant for a Loaded handler.
        /// </summary>
        public static void ReupdateSourceOnWindowLoad(this object sender, RoutedEventArgs e)
        {
            UpdateTextSources((DependencyObject)sender);
        }

        private static void UpdateTextSources(DependencyObject element)
        {
            var binding = BindingOperations.GetBindingExpression(element, TextBox.TextProperty);
            if (binding != null)
                binding.UpdateSource();
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
                UpdateTextSources(child);
        }
    }
}
