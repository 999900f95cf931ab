/*
 * Declares a new-patient wizard presenter that adds nothing and just forwards the application
 * context.
 */
using Almevo.DiabetesCare.ShellLogic.Presenters;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    class NiewPatientWizardPresenter : AbstractWizardPrezenter
    {
        public NiewPatientWizardPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }
    }
}
