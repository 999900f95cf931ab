namespace Almevo.DiabetesCare.Shell.Events
{
    /// <summary>
    /// Message published through the event aggregator when a patient's norms or intervals change.
    /// </summary>
    public class PatientSettingsUpdated
    {
    }
}
