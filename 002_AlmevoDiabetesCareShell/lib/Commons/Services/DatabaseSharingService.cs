using System;
using System.IO;
using Almevo.DiabetesCare.Commons.Entities;
using Almevo.DiabetesCare.Commons.Enums;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;
using NetworkShare;

namespace Almevo.DiabetesCare.Commons.Services
{
    /// <summary>
    /// The host shares the folder of its database under this computer's name with a new password;
    /// a client giving that name and password opens the database in the shared folder. Both reach
    /// the shares through the drive set by SetSharedDriveLetter.
    /// </summary>
    public class DatabaseSharingService : IDatabaseSharingService
    {
        private string _sharedDrive;

        public void SetSharedDriveLetter(string driveLetter)
        {
            _sharedDrive = driveLetter;
        }

        /// <summary>
        /// Stops this computer's share; a client has none. The database in use stays until the
        /// program starts again.
        /// </summary>
        public JoiningDatabaseResult ClearSharingSettings()
        {
            try
            {
                WindowsShare.Remove(_sharedDrive, Environment.MachineName);
                return JoiningDatabaseResult.OKfinished;
            }
            catch (UnauthorizedAccessException)
            {
                return JoiningDatabaseResult.FileAccessDenied;
            }
        }

        public SharingDatabaseResult ShareDatabase()
        {
            var result = new SharingDatabaseResult { ComputerName = Environment.MachineName,
                                                     Password = Guid.NewGuid().ToString("N").Substring(0, 8) };
            try
            {
                WindowsShare.Add(_sharedDrive, result.ComputerName, result.Password,
                                 Path.GetDirectoryName(Path.GetFullPath(NHibernateHelper.DatabasePath)));
                result.OperationResult = JoiningDatabaseResult.OKfinished;
            }
            catch (UnauthorizedAccessException)
            {
                result.OperationResult = JoiningDatabaseResult.FileAccessDenied;
            }
            catch (IOException)
            {
                result.OperationResult = JoiningDatabaseResult.FailedForUnknownReasonToConnect;
            }
            return result;
        }

        /// <summary>
        /// From then on the database is the file of the same name in the host's shared folder.
        /// </summary>
        public JoiningDatabaseResult JoinDatabase(string password, string computerName)
        {
            try
            {
                var folder = WindowsShare.Connect(_sharedDrive, computerName, password);
                NHibernateHelper.DatabasePath = Path.Combine(folder, Path.GetFileName(NHibernateHelper.DatabasePath));
                return JoiningDatabaseResult.OKfinished;
            }
            catch (UnauthorizedAccessException)
            {
                return JoiningDatabaseResult.FileAccessDenied;
            }
            catch (IOException)
            {
                return JoiningDatabaseResult.RemoteComputerNotFound;
            }
        }
    }
}
