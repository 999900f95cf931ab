/*
 * Exports two readings to CSV and Excel and checks that their columns agree, then writes each PDF
 * report type for one patient and reads its text and drawn paths back with PdfPig. Each test
 * instance gets its own temporary folder, deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using Almevo.DiabetesCare.Entities;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Reports;
using Almevo.DiabetesCare.Reports.DomainModel.Assemblers;
using Almevo.DiabetesCare.Reports.DomainModel.Enums;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class ReportsTests : IDisposable
    {
        /// <summary>
        /// Both readings and the single visit share this id.
        /// </summary>
        private static readonly Guid VisitId = Guid.NewGuid();
        /// <summary>
        /// One fasting Onyx reading with a serial number and one after-meal ContourPlus reading
        /// without one, which shows in the CSV device column.
        /// </summary>
        private static readonly Reading[] Readings =
            {
                new Reading { Timestamp = new DateTime(2024, 3, 1, 7, 30, 0), Value = 98.5m, Fasting = true, DeviceType = DeviceType.Onyx, DeviceSerialNumber = "S1", VisitId = VisitId },
                new Reading { Timestamp = new DateTime(2024, 3, 2, 19, 0, 0), Value = 250, AfterMeal = true, DeviceType = DeviceType.ContourPlus, VisitId = VisitId }
            };
        /// <summary>
        /// xUnit creates the class anew for each test, so each test writes into a fresh folder that
        /// Dispose removes.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        [Fact]
        public void CsvAndExcelFilesHoldTheReadings()
        {
            string csv = Path.Combine(_folder, "r.csv"), xls = Path.Combine(_folder, "r.xls");
            new CSVReadingsFileExporter("; ").Export(Readings, csv);
            new ExcelReadingsFileExporter().Export(Readings, xls);

            // Skip(1) drops the header line; fields are split on the same "; " separator the
            // exporter was given.
            var lines = File.ReadAllLines(csv).Skip(1).Select(l => l.Split("; ")).ToList();
            // Values use a dot as decimal separator; the device column joins type and serial with
            // a space, or shows the type alone when there is no serial.
            Assert.Equal(new[] { "98.5", "250" }, lines.Select(l => l[1]));
            Assert.Equal(new[] { "Onyx S1", "ContourPlus" }, lines.Select(l => l[4]));
            using (var file = File.OpenRead(xls))
            {
                var sheet = new HSSFWorkbook(file).GetSheetAt(0);
                // Row 0 holds the headers; values are numeric cells, while columns 0 and 3 must
                // hold the same text as the CSV.
                Assert.Equal(new[] { 98.5, 250 }, new[] { 1, 2 }.Select(i => sheet.GetRow(i).GetCell(1).NumericCellValue));
                Assert.Equal(lines.Select(l => l[0] + l[3]), new[] { 1, 2 }.Select(i => sheet.GetRow(i).GetCell(0).StringCellValue + sheet.GetRow(i).GetCell(3).StringCellValue));
            }
        }

        [Theory]
        [InlineData(ReportType.Economic, MainChartType.TimeSeriesChart, null)]
        [InlineData(ReportType.Column, MainChartType.DaysChart, "TxtDaysChart")]
        [InlineData(ReportType.Pie, MainChartType.ClustersChart, "TxtHypoHyperChart")]
        [InlineData(ReportType.Comments, MainChartType.TimeSeriesChart, null)]
        [InlineData(ReportType.CommentsReadings, MainChartType.TimeSeriesChart, null)]
        public void PdfShowsThePatientInEveryReportType(ReportType type, MainChartType chart, string chartTitle)
        {
            var patient = new Patient { FirstName = "Łucja", LastName = "Kowalska", PESEL = "70010212345" };
            var intervals = new[] { new DayInterval { Name = "Morning", From = TimeSpan.Zero, To = TimeSpan.FromHours(12) },
                                    new DayInterval { Name = "Evening", From = TimeSpan.FromHours(12), To = TimeSpan.FromHours(24) } };
            var visits = new[] { new PatientComment { Id = VisitId, Timestamp = new DateTime(2024, 3, 3), Text = "Zażółć gęślą jaźń" } };
            // Relies on Comments and CommentsReadings coming after the chart report types in
            // ReportType; only those two go through the visits assembler.
            var report = type >= ReportType.Comments
                             ? VisitsReportDtoAssembler.Translate(visits, patient, null, null, Readings, intervals)
                             : ReportDtoAssembler.Translate(Readings, intervals, patient, new ValuesNorm { Low = 70, High = 180 }, null, null, chart);
            var fileName = Path.Combine(_folder, "report.pdf");

            PdfReportWriter.Write(report, type, fileName);

            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(fileName))
            {
                var text = string.Concat(pdf.GetPages().Select(p => p.Text));
                Assert.Contains("ŁucjaKowalska", text.Replace(" ", ""));
                // Interval names appear in every type except the plain Comments report.
                Assert.Equal(type != ReportType.Comments, text.Contains("Evening"));
                // Column and Pie add the shares' legend and the chosen main chart; only the pie draws curves.
                var legend = LocalizedTechnicalTextsService.Loc("TxtWithinNorm").Replace(" ", "") + "50";
                // 98.5 is within 70 to 180 and 250 is above, so the within-norm share reads 50;
                // spaces are removed before comparing.
                Assert.Equal(chartTitle != null, text.Replace(" ", "").Contains(legend));
                Assert.Equal(chartTitle != null, chartTitle != null && text.Contains(LocalizedTechnicalTextsService.Loc(chartTitle)));
                // Bezier curves in any page's paths mark the pie chart.
                Assert.Equal(type == ReportType.Pie, pdf.GetPages().Any(p => p.Paths
                    .Any(path => path.Any(subpath => subpath.Commands.OfType<UglyToad.PdfPig.Core.PdfSubpath.BezierCurve>().Any()))));
            }
        }

        public void Dispose()
        {
            // The recursive delete removes the exported files along with the folder.
            Directory.Delete(_folder, true);
        }
    }
}
