using System;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Commands;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    /// <summary>
    /// Base of the screens one step away from the patient list: its toolbar starts with the
    /// button back to the list.
    /// </summary>
    public abstract class AbstractOneStepNavigationPresenter : AbstractPresenter, ILocTechRes
    {
        protected Guid _patientId;

        protected AbstractOneStepNavigationPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            AddButton(LocalizedTechnicalTextsService.Loc(this, "TxtBackToPatientsList"), "Media/back.png",
                      new DelegateCommand(() => ApplicationContext.NavigateHome(true)));
        }
    }
}
