using Almevo.DiabetesCare.Commons.Enums;

namespace Almevo.DiabetesCare.Commons.Entities
{
    /// <summary>
    /// What ShareDatabase returns: the outcome, and the password and computer name JoinDatabase
    /// takes.
    /// </summary>
    public class SharingDatabaseResult
    {
        public JoiningDatabaseResult OperationResult { get; set; }
        public string Password { get; set; }
        public string ComputerName { get; set; }
    }
}
