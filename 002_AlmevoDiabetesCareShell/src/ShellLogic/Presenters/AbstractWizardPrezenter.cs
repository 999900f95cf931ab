using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.ShellLogic.Presenters
{
    /// <summary>
    /// Base of the wizards, the screens that lead through a sequence of steps.
    /// </summary>
    internal abstract class AbstractWizardPrezenter : AbstractPresenter
    {
        protected AbstractWizardPrezenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }
    }
}
