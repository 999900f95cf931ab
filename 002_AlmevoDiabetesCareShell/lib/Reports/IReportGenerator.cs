/*
 * Produces a report of a given type from its data, either into a named PDF file or through
 * GenerateReport, which takes no file name.
 */
using Almevo.DiabetesCare.Reports.DomainModel.Enums;

namespace Almevo.DiabetesCare.Reports
{
    public interface IReportGenerator
    {
        void GenerateReportPdf(ReportDto report, ReportType type, string fileName);
        void GenerateReport(ReportDto report, ReportType type);
    }
}
