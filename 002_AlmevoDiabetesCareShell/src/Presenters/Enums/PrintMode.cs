namespace Almevo.DiabetesCare.Shell.Presenters.Enums
{
    /// <summary>
    /// Whether a custom report is saved to a file or printed.
    /// </summary>
    public enum PrintMode
    {
        Save,
        Print
    }
}
