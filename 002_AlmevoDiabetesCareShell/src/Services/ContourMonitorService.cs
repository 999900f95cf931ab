namespace Almevo.DiabetesCare.Shell.Services
{
    /// <summary>
    /// The singleton service that signals the Contour meters' messages to its subscribers.
    /// </summary>
    public class ContourMonitorService
    {
    }
}
