using Almevo.DiabetesCare.Commons.Entities;
using Almevo.DiabetesCare.Commons.Enums;

namespace Almevo.DiabetesCare.Commons
{
    public interface IDatabaseSharingService
    {
        void SetSharedDriveLetter(string driveLetter);
        JoiningDatabaseResult ClearSharingSettings();
        SharingDatabaseResult ShareDatabase();
        /// <summary>
        /// Takes the Password and ComputerName that a SharingDatabaseResult carries.
        /// </summary>
        JoiningDatabaseResult JoinDatabase(string password, string computerName);
    }
}
