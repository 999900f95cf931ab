/*
 * Exposes which chart tab the charts panel currently shows.
 */
using Almevo.DiabetesCare.Shell.Presenters.Enums;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    internal interface IPatientChartsPresenter
    {
        SelectedTab SelectedTab { get; }
    }
}
