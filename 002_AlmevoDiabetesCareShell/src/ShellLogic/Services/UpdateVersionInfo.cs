using System;

namespace Almevo.DiabetesCare.ShellLogic.Services
{
    /// <summary>
    /// What the update server offers.
    /// </summary>
    internal class UpdateVersionInfo
    {
        public Version LatestVersion { get; set; }
    }
}
