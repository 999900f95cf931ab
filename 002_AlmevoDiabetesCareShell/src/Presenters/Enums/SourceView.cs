namespace Almevo.DiabetesCare.Shell.Presenters.Enums
{
    /// <summary>
    /// The screen a download wizard was started from.
    /// </summary>
    public enum SourceView
    {
        Patients,
        Home,
        PatientHomeActions
    }
}
