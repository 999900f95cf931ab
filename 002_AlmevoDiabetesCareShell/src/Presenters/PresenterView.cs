using System.Windows.Controls;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// What a presenter shows: the body control and the toolbar buttons the shell puts above it.
    /// </summary>
    public class PresenterView
    {
        public Control Body { get; internal set; }

        /// <summary>
        /// Null when the screen has no toolbar.
        /// </summary>
        public ToolbarElements ToolbarElements { get; internal set; }
    }
}
