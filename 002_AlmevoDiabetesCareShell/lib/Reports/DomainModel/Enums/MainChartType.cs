/*
 * The main charts of a readings report; ReportDocument indexes its chart titles by these values,
 * so their order matters.
 */
namespace Almevo.DiabetesCare.Reports.DomainModel.Enums
{
    public enum MainChartType
    {
        TimeSeriesChart,
        DaysChart,
        ClustersChart
    }
}
