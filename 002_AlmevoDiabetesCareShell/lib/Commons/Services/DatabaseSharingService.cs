using System;
using Almevo.DiabetesCare.Commons.Entities;
using Almevo.DiabetesCare.Commons.Enums;

namespace Almevo.DiabetesCare.Commons.Services
{
    public class DatabaseSharingService : IDatabaseSharingService
    {
        public void SetSharedDriveLetter(string driveLetter)
        {
            throw new NotImplementedException();
        }

        public JoiningDatabaseResult ClearSharingSettings()
        {
            throw new NotImplementedException();
        }

        public SharingDatabaseResult ShareDatabase()
        {
            throw new NotImplementedException();
        }

        public JoiningDatabaseResult JoinDatabase(string password, string computerName)
        {
            throw new NotImplementedException();
        }
    }
}
