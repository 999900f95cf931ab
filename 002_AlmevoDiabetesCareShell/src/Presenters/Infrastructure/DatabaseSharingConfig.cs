/*
 * Holds the database-sharing options, loading every value from the application settings when
 * constructed and writing them all back in SaveSettings. Between those two points the properties
 * are plain in-memory values that callers may change freely. CurrentModeName and IsInClientMode
 * are derived from IsSharing and IsHost rather than stored.
 */
using System;
using Almevo.DiabetesCare.Globalization;
using Almevo.DiabetesCare.Shell.Properties;

namespace Almevo.DiabetesCare.Shell.Presenters.Infrastructure
{
    public class DatabaseSharingConfig:IDatabaseSharingConfig,ILocTechRes
    {
        #region IDatabaseSharingConfig Members

        public string NetworkPassword
        {
            get;
            set;
        }

        public bool IsSharing
        {
            get;
            set;
        }

        public bool IsCacheEnabled
        {
            get;
            set;
        }

        public string RemoteComputerName
        {
            get;
            set;
        }

        public bool IsHost
        {
            get;
            set;
        }

        public Guid StationUid
        {
            get;
            set;
        }

        public string SharedDriveLetter
        {
            get;
            set;
        }
        /// <summary>
        /// Picks one of three localized texts. When not sharing, it returns the local-base text.
        /// When sharing as host, it returns the shares-base text. When sharing as a non-host,
        /// RemoteComputerName is substituted into the uses-shared-base format string, e.g.
        /// IsSharing=true, IsHost=false, RemoteComputerName="WARD2" yields that text containing
        /// "WARD2".
        /// </summary>
        public string CurrentModeName
        {
            get
            {
                return !IsSharing ? LocalizedTechnicalTextsService.Loc(this, "TxtProgramLocalBase") : IsHost ? LocalizedTechnicalTextsService.Loc(this, "TxtProgramSharesBase") : string.Format(LocalizedTechnicalTextsService.Loc(this, "TxtProgramUsesSharedBase"), RemoteComputerName);
            }
        }

        /// <summary>
        /// True exactly in the case where CurrentModeName takes its remote-computer branch.
        /// </summary>
        public bool IsInClientMode
        {
            get { return IsSharing && !IsHost; }
        }

        #endregion

        /// <summary>
        /// Seeds each property from Settings.Default, so a new instance reflects the last saved or
        /// default values.
        /// </summary>
        public DatabaseSharingConfig()
        {
            SharedDriveLetter = Settings.Default.SharedDriveLetter;
            IsCacheEnabled = Settings.Default.IsCacheEnabled;
            RemoteComputerName = Settings.Default.RemoteComputerName;
            NetworkPassword = Settings.Default.NetworkPassword;
            IsSharing = Settings.Default.IsSharing;
            IsHost = Settings.Default.IsHost;
            StationUid = Settings.Default.StationUid;
        }

        public void SaveSettings()
        {
            Settings.Default.SharedDriveLetter = SharedDriveLetter;
            Settings.Default.IsCacheEnabled = IsCacheEnabled;
            Settings.Default.RemoteComputerName = RemoteComputerName;
            Settings.Default.NetworkPassword = NetworkPassword;
            Settings.Default.IsSharing = IsSharing;
            Settings.Default.IsHost = IsHost;
            Settings.Default.StationUid = StationUid;
            // Without this call the copied values stay only in memory in Settings.Default and are
            // lost when the application ends.
            Settings.Default.Save();
        }
    }
}
