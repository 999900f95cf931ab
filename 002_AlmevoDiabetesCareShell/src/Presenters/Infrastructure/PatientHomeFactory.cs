/*
 * Builds presenters for download targets behind IPatientHomeFactory, returning them as
 * AbstractPresenter. A patient's home presenter is built with or without a readings repository,
 * and a quick preview presenter is built for a device driver and its glucose norm bounds.
 */
using System;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure;

namespace Almevo.DiabetesCare.Shell.Presenters.Infrastructure
{
    internal class PatientHomeFactory : IPatientHomeFactory
    {
        #region IPatientHomeFactory Members

        public AbstractPresenter CreateDownloadTarget(IApplicationContext applicationContext,
            Guid patientId, IReadingsRepository readingsRepository)
        {
            return new PatientHomePresenter(applicationContext, patientId, readingsRepository);
        }

        public AbstractPresenter CreateDownloadTarget(IApplicationContext applicationContext, Guid patientId)
        {
            return new PatientHomePresenter(applicationContext, patientId);

        }

        /// <summary>
        /// All six bounds are ints passed positionally in the same order, so swapping arguments
        /// here or at a call site would silently mix up the ranges.
        /// </summary>
        public AbstractPresenter CreateQuickDownloadTarget(IApplicationContext applicationContext,
            IDeviceDriver driver, int lowNorm, int highNorm, int preMealLowNorm, int preMealHighNorm, int postMealLowNorm, int postMealHighNorm)
        {
            return new DeviceQuickPreviewPresenter(applicationContext, driver,
                lowNorm, highNorm, preMealLowNorm, preMealHighNorm, postMealLowNorm, postMealHighNorm);
        }

        #endregion
    }
}
