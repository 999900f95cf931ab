using System;

namespace Almevo.DiabetesCare.ShellLogic.Services
{
    /// <summary>
    /// Finds, downloads and installs the program's updates, or postpones them.
    /// </summary>
    internal class UpdateManager
    {
        public static UpdateManager Instance
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Told the progress of ApplyUpdated in percent.
        /// </summary>
        public Action<int> Progress { get; set; }

        public bool UpdateAvailable
        {
            get { throw new NotImplementedException(); }
        }

        public UpdateVersionInfo VersionInfo
        {
            get { throw new NotImplementedException(); }
        }

        public void ApplyUpdated()
        {
            throw new NotImplementedException();
        }

        public void UpdateAction()
        {
            throw new NotImplementedException();
        }

        public void PosponeUpdate(TimeSpan postpone)
        {
            throw new NotImplementedException();
        }
    }
}
