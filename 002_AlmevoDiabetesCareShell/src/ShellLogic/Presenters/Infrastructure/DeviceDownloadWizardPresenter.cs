using System;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Enums;

namespace Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure
{
    /// <summary>
    /// Wizard that reads a meter by cable or Bluetooth and hands the readings to the presenter
    /// the factory builds.
    /// </summary>
    internal class DeviceDownloadWizardPresenter : AbstractWizardPrezenter
    {
        private DeviceDownloadWizardPresenter(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            throw new NotImplementedException();
        }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            Guid patientId, IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            throw new NotImplementedException();
        }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            Guid patientId, IReadingsRepository readingsRepository, IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            throw new NotImplementedException();
        }
    }
}
