using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Reports;
using Almevo.DiabetesCare.Reports.DomainModel.Assemblers;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;
using Almevo.DiabetesCare.Shell.Commands;
using Almevo.DiabetesCare.Shell.Presenters;
using Almevo.DiabetesCare.Shell.Presenters.Enums;
using Almevo.DiabetesCare.ShellLogic.Views;
using StructureMap;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using WinFormsSaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Almevo.DiabetesCare.ShellLogic.Presenters
{
    /// <summary>
    /// Screen that composes a custom report of the patient's readings, to save or to print. It is
    /// opened from the patient screen, which Back and a finished report return to; the report
    /// takes that screen's range, filters and chart tab.
    /// </summary>
    internal class CustomReportPresenter : AbstractPresenter, ILocTechRes
    {
        private readonly Patient _patient;
        private readonly PatientReadingsPresenter _readings;
        private readonly PrintMode _mode;
        private readonly AbstractPresenter _patientHome;

        public CustomReportPresenter(IApplicationContext applicationContext, Patient patient, PatientReadingsPresenter readingsPresenter, PrintMode mode)
            : base(applicationContext)
        {
            _patient = patient;
            _readings = readingsPresenter;
            _mode = mode;
            _patientHome = applicationContext.CurrentPresenter;
            AddButton(this.Loc("TxtBack"), "Media/back.png", Back);
            SetView(new CustomReportView());
        }

        public ICommand Back
        {
            get { return new DelegateCommand(() => ApplicationContext.Open(_patientHome)); }
        }

        public IList<KeyValuePair<ReportType, string>> ReportTypes
        {
            get
            {
                return new[]
                    {
                        new KeyValuePair<ReportType, string>(ReportType.Economic, this.Loc("TxtTemplateEconomic")),
                        new KeyValuePair<ReportType, string>(ReportType.Column, this.Loc("TxtTemplateColumn")),
                        new KeyValuePair<ReportType, string>(ReportType.Pie, this.Loc("TxtTemplatePie"))
                    };
            }
        }

        public ReportType ReportType { get; set; }

        public string GenerateLabel
        {
            get { return this.Loc(_mode == PrintMode.Save ? "TxtSavePdf" : "TxtPrint"); }
        }

        public ICommand Generate
        {
            get
            {
                return new DelegateCommand(() =>
                    {
                        var tab = ((IChartsPresenterHolder)_patientHome).ChartsPresenter.SelectedTab;
                        var report = ReportDtoAssembler.Translate(_readings.RawReadings, _readings.Intervals, _patient, _readings.Norms, _readings.FromDate, _readings.ToDate,
                                                                  tab == SelectedTab.DaysChart ? MainChartType.DaysChart
                                                                  : tab == SelectedTab.HypoHyperChart ? MainChartType.ClustersChart : MainChartType.TimeSeriesChart);
                        var generator = ObjectFactory.GetInstance<IReportGenerator>();
                        if (_mode == PrintMode.Print)
                            generator.GenerateReport(report, ReportType);
                        else
                        {
                            var sfd = new WinFormsSaveFileDialog
                                {
                                    AddExtension = true,
                                    CheckPathExists = true,
                                    OverwritePrompt = true,
                                    DefaultExt = ".pdf",
                                    Filter = this.Loc("TxtPdfFile")
                                };
                            if (sfd.ShowDialog() != WinFormsDialogResult.OK)
                                return;
                            generator.GenerateReportPdf(report, ReportType, sfd.FileName);
                            MessageBox.Show(Application.Current.MainWindow, this.Loc("TxtPdfFileSaved"), "GlucoContro",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        ApplicationContext.Open(_patientHome);
                    });
            }
        }
    }
}
