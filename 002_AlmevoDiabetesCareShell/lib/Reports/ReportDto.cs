namespace Almevo.DiabetesCare.Reports
{
    /// <summary>
    /// The data of one report, ready to be laid out.
    /// </summary>
    public class ReportDto
    {
    }
}
