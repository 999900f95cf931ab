using System;

namespace Almevo.DiabetesCare.ShellLogic.Services
{
    /// <summary>
    /// What the update server offers.
    /// </summary>
    public class UpdateVersionInfo
    {
        public Version LatestVersion { get; set; }
    }
}
