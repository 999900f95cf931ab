namespace Almevo.DiabetesCare.Commons.Enums
{
    /// <summary>
    /// Outcome of ShareDatabase, JoinDatabase and ClearSharingSettings alike.
    /// </summary>
    public enum JoiningDatabaseResult
    {
        OKfinished,
        FileAccessDenied,
        FailedForUnknownReasonToConnect,
        RemoteComputerNotFound
    }
}
