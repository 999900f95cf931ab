using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// The toolbar buttons of one screen, in the order they were added. A button is known by its
    /// label, which is kept in its Tag.
    /// </summary>
    public class ToolbarElements : List<Button>
    {
        internal Button Add(string label, string iconPath, ICommand command, HorizontalAlignment alignment, bool hideWhenDisabled)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/" + iconPath)),
                Width = 24,
                Height = 24
            });
            content.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });

            var button = new Button { Content = content, Command = command, Tag = label, HorizontalAlignment = alignment };
            if (hideWhenDisabled)
            {
                // Collapsed whenever it is disabled, by its command or by DisableButton.
                button.SetBinding(UIElement.VisibilityProperty, new Binding("IsEnabled")
                {
                    RelativeSource = RelativeSource.Self,
                    Converter = new BooleanToVisibilityConverter()
                });
            }
            Add(button);
            return button;
        }

        internal IEnumerable<Button> Find(string label)
        {
            return this.Where(b => label.Equals(b.Tag)).ToList();
        }
    }
}
