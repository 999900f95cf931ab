// The update server can't be had here: a folder on this machine plays it, the one named by the
// program's setting UpdateFolder. Its version.txt holds the latest version offered (e.g. 1.1.0.0)
// and its setup.exe installs that version.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Almevo.DiabetesCare.Commons.Repositories;

namespace Almevo.DiabetesCare.ShellLogic.Services
{
    /// <summary>
    /// Finds, downloads and installs the program's updates, or postpones them.
    /// </summary>
    public class UpdateManager
    {
        private readonly string _folder;
        private readonly Version _currentVersion;
        private readonly ISettingsRepository _settings;
        private readonly string _installer = Path.Combine(Path.GetTempPath(), "AlmevoDiabetesCareSetup.exe");

        /// <summary>
        /// Asks the server for its offer; a postponement is kept in the settings.
        /// </summary>
        public UpdateManager(string folder, Version currentVersion, ISettingsRepository settings)
        {
            _folder = folder;
            _currentVersion = currentVersion;
            _settings = settings;
            VersionInfo = ReadVersionInfo();
        }

        /// <summary>
        /// Made by the start, which knows the update folder and the program's version.
        /// </summary>
        public static UpdateManager Instance { get; set; }

        /// <summary>
        /// Told the progress of ApplyUpdated in percent.
        /// </summary>
        public Action<int> Progress { get; set; }

        /// <summary>
        /// A version newer than the running one is offered and not postponed.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                DateTime postponedUntil;
                return VersionInfo != null && VersionInfo.LatestVersion > _currentVersion &&
                       !(DateTime.TryParse(_settings.GetKey("UpdatePostponedUntil"), CultureInfo.InvariantCulture,
                                           DateTimeStyles.None, out postponedUntil) && postponedUntil > DateTime.Now);
            }
        }

        /// <summary>
        /// Null while the server offers nothing.
        /// </summary>
        public UpdateVersionInfo VersionInfo { get; private set; }

        /// <summary>
        /// Asks the server again and, while an update is available, copies its installer here; an
        /// installer that can't be copied leaves no update available.
        /// </summary>
        public void ApplyUpdated()
        {
            VersionInfo = ReadVersionInfo();
            if (!UpdateAvailable)
                return;
            try
            {
                CopyInstaller();
            }
            catch (IOException)
            {
                VersionInfo = null;
            }
        }

        private void CopyInstaller()
        {
            using (var source = File.OpenRead(Path.Combine(_folder, "setup.exe")))
            using (var target = File.Create(_installer))
            {
                var buffer = new byte[65536];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    Progress?.Invoke((int)(target.Length * 100 / source.Length));
                }
            }
        }

        /// <summary>
        /// Starts the installer ApplyUpdated copied.
        /// </summary>
        public void UpdateAction()
        {
            Process.Start(_installer);
        }

        public void PosponeUpdate(TimeSpan postpone)
        {
            _settings.SetKey("UpdatePostponedUntil", DateTime.Now.Add(postpone).ToString(CultureInfo.InvariantCulture));
        }

        private UpdateVersionInfo ReadVersionInfo()
        {
            var file = Path.Combine(_folder, "version.txt");
            return File.Exists(file) ? new UpdateVersionInfo { LatestVersion = new Version(File.ReadAllText(file).Trim()) } : null;
        }
    }
}
