using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Commons.DeviceDriver;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using Almevo.DiabetesCare.DomainModel.Repositories.Readings;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Enums;
using Almevo.DiabetesCare.ShellLogic.Views.Infrastructure;
using ContourDriver.Onyx;
using ContourDriver.Onyx.Services;
using StructureMap;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using TelvoNix.Fenlerio.ContourWirelessDriver.Services;

namespace Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure
{
    /// <summary>
    /// Wizard that reads a meter by cable or Bluetooth and hands the readings to the presenter
    /// the factory builds: from the patient list (SourceView.Patients) the quick preview, nothing
    /// stored; otherwise the patient's home, once the readings are stored for the patient given,
    /// or, given Guid.Empty (the quick preview's patient), for the one the user chooses or creates.
    /// The flag of GetInstance is not used.
    /// </summary>
    internal class DeviceDownloadWizardPresenter : AbstractWizardPrezenter
    {
        private readonly SourceView _source;
        private readonly Guid _patientId;
        private readonly IReadingsRepository _readingsRepository;
        private readonly IPatientHomeFactory _factory;
        private readonly IBluetoothService _bluetoothService;
        private IDeviceDriver _driver;

        /// <summary>
        /// By cable the meter is looked for once Next is pressed; by Bluetooth the meters nearby are
        /// listed, each once, from the start of the wizard until the download or Cancel.
        /// </summary>
        private DeviceDownloadWizardPresenter(IApplicationContext applicationContext, SourceView source, Guid patientId,
            IReadingsRepository readingsRepository, IPatientHomeFactory factory, bool bluetooth)
            : base(applicationContext)
        {
            _source = source;
            _patientId = patientId;
            _readingsRepository = readingsRepository;
            _factory = factory;
            if (!bluetooth)
            {
                ShowStep(new Label { Content = LocalizedTechnicalTextsService.Loc(this, "TxtConnectMeterByCable") }, DownloadByCable);
                return;
            }
            Meters = new ObservableCollection<IBleDevice>();
            _bluetoothService = new BluetoothPairingService();
            _bluetoothService.OnFoundDevicesUpdated += (sender, e) => applicationContext.UIDispatcher.BeginInvoke((Action)(() =>
                {
                    if (Meters.All(m => m.BluetoothAddress != e.Device.BluetoothAddress))
                        Meters.Add(e.Device);
                }));
            _bluetoothService.StartWatching();
            ShowStep(new ChooseBluetoothMeterView(), DownloadByBluetooth);
        }

        /// <summary>
        /// Raised once the downloaded readings are stored for the patient.
        /// </summary>
        public event EventHandler ReadingsStored;

        public ObservableCollection<IBleDevice> Meters { get; private set; }

        public IBleDevice SelectedMeter { get; set; }

        public IList<PatientSummary> Patients { get; private set; }

        public PatientSummary SelectedPatient { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            return GetInstance(applicationContext, source, Guid.Empty, null, factory, flag, bluetooth);
        }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            Guid patientId, IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            return GetInstance(applicationContext, source, patientId, null, factory, flag, bluetooth);
        }

        public static DeviceDownloadWizardPresenter GetInstance(IApplicationContext applicationContext, SourceView source,
            Guid patientId, IReadingsRepository readingsRepository, IPatientHomeFactory factory, bool flag, bool bluetooth)
        {
            return new DeviceDownloadWizardPresenter(applicationContext, source, patientId, readingsRepository, factory, bluetooth);
        }

        private void DownloadByCable()
        {
            RunInThread(() =>
                {
                    if (!DiscoverOnyxMeter.IsOnyxConnected())
                        return false;
                    var driver = new OnyxDeviceDriver(OnyxMeter.Instance);
                    return driver.Config != null && Download(driver);
                }, Downloaded, "TxtMeterNotFound");
        }

        private void DownloadByBluetooth()
        {
            var meter = SelectedMeter;
            if (meter != null)
                RunInThread(() => _bluetoothService.PairDeviceByBluetoothAddress(meter.BluetoothAddress)
                                  && Download(new ContourWirelessDeviceDriver(meter)),
                            Downloaded, "TxtMeterNotPaired");
        }

        /// <summary>
        /// Runs on the worker thread; the driver keeps the readings.
        /// </summary>
        private bool Download(IDeviceDriver driver)
        {
            driver.GetAllReadings();
            _driver = driver;
            return true;
        }

        private void Downloaded()
        {
            StopScanning();
            if (_source == SourceView.Patients)
                OpenPreview();
            else if (_patientId == Guid.Empty)
                ChoosePatient();
            else
                Store(_patientId);
        }

        /// <summary>
        /// With the norms the meter holds; a Bluetooth meter holds none, so the default norms.
        /// </summary>
        private void OpenPreview()
        {
            var config = (_driver as OnyxDeviceDriver)?.Config;
            var norm = config == null
                ? ObjectFactory.GetInstance<INormRepository>().GetNorm(Guid.Empty)
                : new ValuesNorm
                    {
                        Low = config.LowNorm, High = config.HighNorm, PreMealLow = config.PreMealLowNorm,
                        PreMealHigh = config.PreMealHighNorm, PostMealLow = config.PostMealLowNorm, PostMealHigh = config.PostMealHighNorm
                    };
            ApplicationContext.Open(_factory.CreateQuickDownloadTarget(ApplicationContext, _driver, norm.Low, norm.High,
                norm.PreMealLow, norm.PreMealHigh, norm.PostMealLow, norm.PostMealHigh));
        }

        /// <summary>
        /// The step is the new patient wizard's: a patient chosen from the list, or else the one
        /// named below it, made as the new patient screen makes one.
        /// </summary>
        private void ChoosePatient()
        {
            Patients = new PatientSummaryQuery().GetPatients(string.Empty).ToList();
            var wizard = new NiewPatientWizardPresenter(ApplicationContext);
            wizard.ShowStep(new ChoosePatientView { DataContext = this }, () =>
                {
                    if (SelectedPatient != null)
                    {
                        Store(SelectedPatient.Id);
                        return;
                    }
                    var patient = new Patient
                        {
                            FirstName = FirstName, LastName = LastName, BirthDate = DateTime.MinValue,
                            CreatedAt = DateTime.Now, CreatedAtUtcOffset = GlobalizationService.UtcOffset
                        };
                    ObjectFactory.GetInstance<IPatientRepository>().Save(patient);
                    Store(patient.Id);
                });
            ApplicationContext.Open(wizard);
        }

        /// <summary>
        /// A network repository holds the readings it loaded before the download, so the target
        /// gets one loaded anew.
        /// </summary>
        private void Store(Guid patientId)
        {
            MeterDownload.Store(patientId, _driver, ObjectFactory.GetInstance<IReadingsRepository>(),
                                ObjectFactory.GetInstance<IReadingsImportSetsRepository>(), ObjectFactory.GetInstance<ICommentsRepository>());
            if (ReadingsStored != null)
                ReadingsStored(this, EventArgs.Empty);
            ApplicationContext.Open(_readingsRepository is NetworkReadingsRepository
                ? _factory.CreateDownloadTarget(ApplicationContext, patientId,
                                                new NetworkReadingsRepository(patientId, ObjectFactory.GetInstance<INHibernateFactory>()))
                : _factory.CreateDownloadTarget(ApplicationContext, patientId));
        }

        protected override void Leave()
        {
            StopScanning();
            base.Leave();
        }

        private void StopScanning()
        {
            if (_bluetoothService == null)
                return;
            _bluetoothService.StopWatching();
            _bluetoothService.StopSearchingNearbyDevices();
        }
    }
}
