// Stand-in for the Windows network share through which a host computer shares the folder of its
// database and other computers reach it with the share's password; no second computer and no
// Windows share can be had here. The network is played by the folder given as the shared drive
// (the program's setting SharedDriveLetter): a computer's share is the file "<computer name>.share"
// there, holding the share's password on its first line and the shared folder on its second.
using System;
using System.IO;

namespace NetworkShare
{
    public static class WindowsShare
    {
        /// <summary>
        /// Shares the folder under the computer's name, replacing its earlier share.
        /// </summary>
        public static void Add(string drive, string computerName, string password, string folder)
        {
            File.WriteAllLines(ShareFile(drive, computerName), new[] { password, folder });
        }

        /// <summary>
        /// The shared folder of that computer. Throws DirectoryNotFoundException when the computer
        /// shares nothing and UnauthorizedAccessException for a wrong password.
        /// </summary>
        public static string Connect(string drive, string computerName, string password)
        {
            var file = ShareFile(drive, computerName);
            if (!File.Exists(file))
                throw new DirectoryNotFoundException("The network path was not found: " + computerName);
            var share = File.ReadAllLines(file);
            if (share[0] != password)
                throw new UnauthorizedAccessException("The network password is not correct.");
            return share[1];
        }

        /// <summary>
        /// Stops the computer's share, if it has one.
        /// </summary>
        public static void Remove(string drive, string computerName)
        {
            var file = ShareFile(drive, computerName);
            if (File.Exists(file))
                File.Delete(file);
        }

        private static string ShareFile(string drive, string computerName)
        {
            return Path.Combine(drive, computerName + ".share");
        }
    }
}
