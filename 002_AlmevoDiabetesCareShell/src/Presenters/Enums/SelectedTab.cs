namespace Almevo.DiabetesCare.Shell.Presenters.Enums
{
    /// <summary>
    /// The chart tab shown in the charts panel.
    /// </summary>
    public enum SelectedTab
    {
        All,
        TimeChart,
        DaysChart,
        HypoHyperChart
    }
}
