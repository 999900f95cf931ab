/*
 * Backs the patient home action bar with commands that open the device download wizard (cable or
 * Bluetooth), export readings to Excel or CSV, print reports or save them as PDF, and print visit
 * reports. It keeps HasReadings and HasVisits current by listening to PropertyChanged on the
 * readings and visits presenters and re-raising its own notifications. Both report commands read
 * the "PrintTemplate" setting: "custom" or an unrecognised value opens the custom report
 * presenter, while "column", "economic" and "pie" pick a built-in report generated from the
 * readings presenter's data and the chart tab currently selected. ReadingsUpdated is raised when a
 * download wizard opened here stores readings.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Almevo.DiabetesCare.Commons;
using Almevo.DiabetesCare.Commons.Repositories;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Reports;
using Almevo.DiabetesCare.Reports.DomainModel.Assemblers;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;
using Almevo.DiabetesCare.ShellLogic.Presenters;
using Almevo.DiabetesCare.ShellLogic.Presenters.Infrastructure;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters.Enums;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Views;
using Almevo.DiabetesCare.Shell.Presenters.Infrastructure;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using StructureMap;
using Convert = System.Convert;
using Environment = System.Environment;
using MessageBox = System.Windows.MessageBox;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WinFormsSaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    internal class PatientHomeActionsPresenter : AbstractPartialPresenter, ILocTechRes
    {
        private readonly IApplicationContext _appContext;
        /// <summary>
        /// Assigned only by the six-argument constructor; the other constructor leaves it null, and
        /// it is handed to the download wizard as is.
        /// </summary>
        private readonly IReadingsRepository _networkRepository;
        /// <summary>
        /// Source of the raw readings, intervals, norms, date range and visits filter used by the
        /// export and report commands.
        /// </summary>
        private readonly PatientReadingsPresenter _readings;
        /// <summary>
        /// Read only by GetMainChartType to learn which chart tab is selected when a report is
        /// built.
        /// </summary>
        private readonly IChartsPresenterHolder _chartsHolder;

        /// <summary>
        /// Chains to the main constructor with the visits presenter moved to its optional last
        /// parameter, then stores the network repository, which only the download commands read
        /// when they run.
        /// </summary>
        public PatientHomeActionsPresenter(IApplicationContext applicationContext, Patient patient, PatientReadingsPresenter readingsPresenter, PatientVisitsPresenter visitsPresenter, IChartsPresenterHolder chartsHolder, IReadingsRepository networkRepository)
            : this(applicationContext, patient, readingsPresenter, chartsHolder, visitsPresenter)
        {
            _networkRepository = networkRepository;
        }

        /// <summary>
        /// Passing no visits presenter hides the visit buttons and keeps HasVisits false;
        /// readingsPresenter must not be null because its RawReadings are read immediately.
        /// </summary>
        public PatientHomeActionsPresenter(IApplicationContext applicationContext, Patient patient, PatientReadingsPresenter readingsPresenter, IChartsPresenterHolder chartsHolder, PatientVisitsPresenter visitsPresenter = null)
            : base(applicationContext)
        {
            _patient = patient;
            _appContext = applicationContext;
            _readings = readingsPresenter;
            _chartsHolder = chartsHolder;
            // Initial state only; the handler below keeps it in step afterwards.
            HasReadings = _readings.RawReadings.Count != 0;

            if (visitsPresenter != null)
            {
                HasVisits = visitsPresenter.Comments.Count != 0;
                // Any property change on the visits presenter recomputes HasVisits from its
                // Comments count and raises the notification, whichever property actually changed.
                visitsPresenter.PropertyChanged += delegate
                                                       	{
                                                       		HasVisits = visitsPresenter.Comments.Count != 0;
                                                       		this.OnPropertyChanged(p => p.HasVisits);
                                                       	};
                ShowVisitsButtons = true;
            }
            else
            {
                ShowVisitsButtons = false;
                HasVisits = false;
            }
            // Same pattern for readings: any change on the readings presenter re-evaluates whether
            // RawReadings is empty and notifies HasReadings.
            _readings.PropertyChanged += delegate
                                             	{
                                             		HasReadings =
                                             			_readings.RawReadings.Count != 0;
                                             		this.OnPropertyChanged(p => p.HasReadings);
                                             	};

            // The view is created last, after HasReadings, HasVisits and ShowVisitsButtons hold
            // their initial values.
            SetView(new PatientHomeActionsView());
        }

        /// <summary>
        /// Raised from OpenDownloadWizard with the wizard's own event args when it stores readings.
        /// </summary>
        public event EventHandler ReadingsUpdated;

        /// <summary>
        /// True only when a visits presenter was supplied to the constructor.
        /// </summary>
        public bool ShowVisitsButtons { get; set; }

        public bool HasReadings { get; private set; }

        public bool HasVisits { get; private set; }

        /// <summary>
        /// Each read builds a fresh command; it differs from DownloadReadingsBluetooth only in its
        /// final argument being false and in having no can-execute check.
        /// </summary>
        public ICommand DownloadReadings
        {
            get
            {
                // The patient id and network repository are captured when the command runs, so the
                // wizard targets this presenter's patient.
                return new DelegateCommand(() => OpenDownloadWizard(
                                                     DeviceDownloadWizardPresenter.GetInstance(ApplicationContext,
                                                                                               SourceView.PatientHomeActions, _patient.Id,
                                                                                               _networkRepository, new PatientHomeFactory(),
                                                                                               false, false)));

            }
        }

        /// <summary>
        /// Can execute only while ContourWirelessDriverLoader.BluetoothAllowed returns true.
        /// </summary>
        public ICommand DownloadReadingsBluetooth
        {
            get
            {
                return new DelegateCommand(() => OpenDownloadWizard(
                                                    DeviceDownloadWizardPresenter.GetInstance(ApplicationContext,
                                                                                              SourceView.PatientHomeActions, _patient.Id,
                                                                                              _networkRepository, new PatientHomeFactory(),
                                                                                              false, true)),
                                           () => ContourWirelessDriverLoader.BluetoothAllowed());
            }
        }

        /// <summary>
        /// The readings have changed once the wizard has stored a download.
        /// </summary>
        private void OpenDownloadWizard(DeviceDownloadWizardPresenter wizard)
        {
            // Subscribed before the wizard is opened so a store during the wizard's run is
            // forwarded; with no ReadingsUpdated subscribers nothing is raised.
            wizard.ReadingsStored += (sender, e) =>
                {
                    if (ReadingsUpdated != null)
                        ReadingsUpdated(this, e);
                };
            _appContext.Open(wizard);
        }

        public ICommand ExportDataCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // With no readings a warning box is shown over the main window and no save
                    // dialog appears.
                    if (_readings == null || _readings.RawReadings.Count == 0)
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                        LocalizedTechnicalTextsService.Loc(this, "TxtNoResultsForReport"),LocalizedTechnicalTextsService.Loc(this, "TxtNoResults"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    IReadingsFileExporter exporter;
                    // Two filters share the *.csv extension, so the separator is decided by the
                    // chosen filter index, not by the file name.
                    var sfd = new WinFormsSaveFileDialog
                              {
                                  AddExtension = true,
                                  CheckPathExists = true,
                                  OverwritePrompt = true,
                                  DefaultExt = ".csv",
                                  Filter = "Microsoft Excel|*.xls|CSV (Comma)|*.csv|CSV (Semicolon)|*.csv"
                              };

                    if (sfd.ShowDialog() == WinFormsDialogResult.OK)
                    {
                        // FilterIndex is 1-based and follows the filter list order; for example
                        // picking "CSV (Semicolon)" gives 3 and a "; " separator.
                        switch (sfd.FilterIndex)
                        {
                            case 1:
                                exporter = new ExcelReadingsFileExporter();
                                break;
                            case 2:
                                exporter = new CSVReadingsFileExporter(", ");
                                break;
                            case 3:
                                exporter = new CSVReadingsFileExporter("; ");
                                break;
                            // Any other index ends the command without writing a file.
                            default:
                                return;
                        }

                        // The exporter receives the full raw readings and the path confirmed in
                        // the dialog.
                        exporter.Export(_readings.RawReadings, sfd.FileName);
                    }
                });
            }
        }

        public ICommand PrintPdfCommand
        {
            get
            {
                return new DelegateCommand(() =>
                                               {
                                                   var settingsRepository = ObjectFactory.GetInstance<ISettingsRepository>();
                                                   // The template name is read fresh on each execution,
                                                   // so a settings change applies to the next print
                                                   // without recreating the command.
                                                   var type = settingsRepository.GetKey("PrintTemplate", "custom");
                
                                                   // Placeholder only: every switch case that continues
                                                   // overwrites it, and the others return.
                                                   var reportType = ReportType.Economic;

                    // "custom" opens the custom report presenter in Save mode and returns before
                    // any dialog is shown.
                    if (type == "custom")
                                                           {
                                                               ApplicationContext.Open<CustomReportPresenter>(new CustomReportPresenter(ApplicationContext, _patient, _readings, PrintMode.Save));
                                                               return;
                    }

                    switch (type)
                                                   {
                                                       case "column":
                                                           reportType = ReportType.Column;
                                                           break;
                                                       case "economic":
                                                           reportType = ReportType.Economic;
                                                           break;
                                                       case "pie":
                                                           reportType = ReportType.Pie;
                                                           break;
                                                       // Unrecognised template names fall back to the same
                                                       // custom report in Save mode.
                                                       default:
                                                               ApplicationContext.Open<CustomReportPresenter>(new CustomReportPresenter(ApplicationContext, _patient, _readings, PrintMode.Save));
                                                           return;
                }


                                                   // The filter text comes from the localized
                                                   // TxtPdfFile string and the dialog starts in the
                                                   // user's Personal (Documents) folder.
                                                   var sfd = new WinFormsSaveFileDialog
                                                   {
                                                       AddExtension = true,
                                                       CheckPathExists = true,
                                                       OverwritePrompt = true,
                                                       DefaultExt = ".csv",
                                                       Filter = LocalizedTechnicalTextsService.Loc(this, "TxtPdfFile"),
                                                       InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                       FilterIndex = 1
                                                   };
                
                                                   if (sfd.ShowDialog() == WinFormsDialogResult.OK)
                                                   {
                                                       // The generator is resolved only after the user
                                                       // confirms a path; cancelling writes nothing and
                                                       // shows no message.
                                                       var generator = ObjectFactory.GetInstance<IReportGenerator>();
                                                       
                                                       // The report data combines readings, intervals,
                                                       // patient, norms and the date range with the chart
                                                       // type from the selected tab; an unknown tab makes
                                                       // GetMainChartType throw before any file is written.
                                                       generator.GenerateReportPdf(ReportDtoAssembler.Translate(_readings.RawReadings, _readings.Intervals, _patient, _readings.Norms, _readings.FromDate, _readings.ToDate, GetMainChartType()), reportType, sfd.FileName);

                                                       // The confirmation appears only after
                                                       // GenerateReportPdf returns.
                                                       MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                                                       LocalizedTechnicalTextsService.Loc(this, "TxtPdfFileSaved"), "GlucoContro",
                                                                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                   }
                                               });
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                // Mirrors PrintPdfCommand but uses PrintMode.Print for the custom report and sends
                // built-in reports to GenerateReport with no save dialog or file path.
                return new DelegateCommand(() =>
                                               {
                                                   var settingsRepository = ObjectFactory.GetInstance<ISettingsRepository>();
                                                   var type = settingsRepository.GetKey("PrintTemplate", "custom");

                                                   var reportType = ReportType.Economic;
                                                   // "custom" opens the custom report presenter in
                                                   // Print mode and returns.
                                                   if (type == "custom")
                                                   {
                                                       ApplicationContext.Open<CustomReportPresenter>(new CustomReportPresenter( ApplicationContext, _patient, _readings, PrintMode.Print));
                                                       return;
                                                   }
                    
                                                   switch (type)
                                                   {
                                                       case "column":
                                                           reportType = ReportType.Column;
                                                           break;
                                                       case "economic":
                                                           reportType = ReportType.Economic;
                                                           break;
                                                       case "pie":
                                                           reportType = ReportType.Pie;
                                                           break;
                                                       // Unrecognised template names also open the custom
                                                       // report in Print mode.
                                                       default:
                                                           ApplicationContext.Open<CustomReportPresenter>(new CustomReportPresenter( ApplicationContext, _patient, _readings, PrintMode.Print));
                                                           return;
                    }
                    
                                                   // Reached only for "column", "economic" or "pie",
                                                   // with reportType set accordingly.
                                                   var generator = ObjectFactory.GetInstance<IReportGenerator>();
                                                   generator.GenerateReport(ReportDtoAssembler.Translate(_readings.RawReadings, _readings.Intervals, _patient, _readings.Norms, _readings.FromDate, _readings.ToDate, GetMainChartType()), reportType);
                                               });
            }
        }

        public ICommand PrintVisitsCommand
        {

            get
            {
                return new DelegateCommand(() =>
                                               {
                                                   // Visit comments are filtered by the readings
                                                   // presenter's SelectedVisitsFilter, and the report's
                                                   // date range also comes from the readings presenter.
                                                   var comments =
                                                       ObjectFactory.GetInstance<ICommentsRepository>().GetPatientComments(
                                                           _patient.Id, _readings.SelectedVisitsFilter);
                                                   
                                                   var generator = ObjectFactory.GetInstance<IReportGenerator>();
                                                   generator.GenerateReport(VisitsReportDtoAssembler.Translate(comments, _patient, _readings.FromDate, _readings.ToDate), ReportType.Comments);
                                               });
            }
        }

        public ICommand PrintRedingsByVisitsCommand
        {
            get
            {
                // Combines visit comments and readings into one CommentsReadings report, both
                // loaded with the same SelectedVisitsFilter.
                return new DelegateCommand(() =>
                {
                    var commentsCollection = ObjectFactory.GetInstance<ICommentsRepository>().GetPatientComments(
                        _patient.Id, _readings.SelectedVisitsFilter);

                    // Readings come from the container-resolved IReadingsRepository, not from
                    // _readings or _networkRepository, so they reflect what that repository
                    // returns for the filter.
                    var readingsCollection = ObjectFactory.GetInstance<IReadingsRepository>().Load(
                        _readings.SelectedVisitsFilter, _patient.Id);

                    var generator = ObjectFactory.GetInstance<IReportGenerator>();
                    // The readings presenter's intervals are passed alongside both collections.
                    generator.GenerateReport(VisitsReportDtoAssembler.Translate(commentsCollection, _patient,
                            _readings.FromDate, _readings.ToDate, readingsCollection, _readings.Intervals), ReportType.CommentsReadings);
                });
            }
        }

        /// <summary>
        /// Maps the selected chart tab to the report's main chart type, for example HypoHyperChart
        /// becomes ClustersChart; any other tab throws, which aborts the PDF and print commands.
        /// </summary>
        private MainChartType GetMainChartType()
        {
            switch (_chartsHolder.ChartsPresenter.SelectedTab)
            {
                case SelectedTab.TimeChart:
                    return MainChartType.TimeSeriesChart;

                case SelectedTab.DaysChart:
                    return MainChartType.DaysChart;

                case SelectedTab.HypoHyperChart:
                    return MainChartType.ClustersChart;

                default:
                    throw new Exception("Unknown SelectedTab Type");
            }
        }

        /// <summary>
        /// Set once in the main constructor; supplies the id for downloads and repository queries
        /// and the patient data for every report.
        /// </summary>
        private Patient _patient;
    }
}
