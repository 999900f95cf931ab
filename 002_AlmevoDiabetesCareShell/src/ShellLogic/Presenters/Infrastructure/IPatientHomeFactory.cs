using System;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Shell.Presenters;

namespace Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure
{
    /// <summary>
    /// Builds the presenter a meter download ends on.
    /// </summary>
    internal interface IPatientHomeFactory
    {
        AbstractPresenter CreateDownloadTarget(IApplicationContext applicationContext, Guid patientId, IReadingsRepository readingsRepository);

        AbstractPresenter CreateDownloadTarget(IApplicationContext applicationContext, Guid patientId);

        AbstractPresenter CreateQuickDownloadTarget(IApplicationContext applicationContext, IDeviceDriver driver,
            int lowNorm, int highNorm, int preMealLowNorm, int preMealHighNorm, int postMealLowNorm, int postMealHighNorm);
    }
}
