/*
 * Shared-database settings: host or client role, remote computer name, drive letter, station id,
 * network password, cache flag, current mode name, and a SaveSettings call.
 */
using System;

namespace Almevo.DiabetesCare.Shell.Presenters
{
    public interface IDatabaseSharingConfig
    {
        string NetworkPassword { get; set; }

        bool IsSharing { get; set; }

        bool IsCacheEnabled { get; set; }

        string RemoteComputerName { get; set; }

        bool IsHost { get; set; }

        Guid StationUid { get; set; }

        string SharedDriveLetter { get; set; }

        string CurrentModeName { get; }

        bool IsInClientMode { get; }

        void SaveSettings();
    }
}
