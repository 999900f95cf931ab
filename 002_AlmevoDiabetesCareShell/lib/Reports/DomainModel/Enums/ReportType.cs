/*
 * Kinds of report: readings without charts, with column or pie shares, or visits with or without
 * readings.
 */
namespace Almevo.DiabetesCare.Reports.DomainModel.Enums
{
    public enum ReportType
    {
        Economic,
        Column,
        Pie,
        Comments,
        CommentsReadings
    }
}
