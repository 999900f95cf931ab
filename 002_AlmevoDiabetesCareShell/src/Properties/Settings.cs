using System;
using System.Configuration;

namespace Almevo.DiabetesCare.Shell.Properties
{
    /// <summary>
    /// This station's database sharing settings and update folder, kept per user and written by
    /// Save(); Shell.exe.config gives them their first values.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is locked.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The one shared instance every caller reads and writes.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped settings are saved per user by Save; until then the DefaultSettingValue
        /// applies.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SharedDriveLetter
        {
            get { return (string)this["SharedDriveLetter"]; }
            set { this["SharedDriveLetter"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsCacheEnabled
        {
            // The string default "False" is converted to bool by the settings provider.
            get { return (bool)this["IsCacheEnabled"]; }
            set { this["IsCacheEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RemoteComputerName
        {
            get { return (string)this["RemoteComputerName"]; }
            set { this["RemoteComputerName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NetworkPassword
        {
            get { return (string)this["NetworkPassword"]; }
            set { this["NetworkPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSharing
        {
            get { return (bool)this["IsSharing"]; }
            set { this["IsSharing"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsHost
        {
            get { return (bool)this["IsHost"]; }
            set { this["IsHost"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid StationUid
        {
            get { return (Guid)this["StationUid"]; }
            set { this["StationUid"] = value; }
        }

        /// <summary>
        /// The folder that stands in for the update server.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UpdateFolder
        {
            get { return (string)this["UpdateFolder"]; }
            set { this["UpdateFolder"] = value; }
        }
    }
}
