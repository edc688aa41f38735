/*
 * Wraps host queries used during setup: whether Windows is a server edition, the host's DNS name,
 * free space on a path's drive, simple path shape tests, and a file's content hash. Most lookups
 * catch failures and return a fallback value instead of throwing. The hash method lets I/O errors
 * propagate.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace RPA.ManagedBA
{
    public static class ComputerUtility
    {
        /// <summary>
        /// This value is the argument IsWindowsServer passes to IsOS.
        /// </summary>
        private const int PRODUCT_SERVER_SYSTEM = 29;

        public static bool IsWindowsServer()
        {
            return IsOS(PRODUCT_SERVER_SYSTEM);
        }

        public static string GetFQDN()
        {
            try
            {
                // If DNS resolution fails, the NetBIOS machine name is returned instead.
                return Dns.GetHostEntry("localhost").HostName;
            }
            catch
            {
                return Environment.MachineName;
            }
        }

        public static double GetFreeDiskSpaceInGigabytes(string path)
        {
            try
            {
                // The first three characters are taken as the drive root, so "C:\Program Files"
                // gives "C:\". A path shorter than three characters throws and ends up as 0.0.
                var di = new DriveInfo(path.Substring(0, 3));
                // Converts bytes to gigabytes in steps of 1024, so 1073741824 free bytes give 1.0.
                return di.TotalFreeSpace / 1024.0 / 1024.0 / 1024.0;
            }
            catch
            {
            }

            return 0.0;
        }

        public static bool IsLogicalDrive(string path)
        {
            try
            {
                // True only when the path is its own root; "C:\" passes, while "C:\Temp" does not.
                return path == Path.GetPathRoot(path);
            }
            catch
            {
            }
            
            return false;
        }

        public static bool IsPathEndsWithDirectorySeparator(string path)
        {
            // Both the primary and the alternate separator count, so a trailing '\' or '/' both
            // match.
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString());
        }

        public static bool IsPathStartsWithDirectorySeparator(string path)
        {
            return path.StartsWith(Path.DirectorySeparatorChar.ToString()) || path.StartsWith(Path.AltDirectorySeparatorChar.ToString());
        }

        /// <summary>
        /// Returns the SHA-1 of the file's contents as 40 uppercase hex characters. A missing or
        /// unreadable file throws to the caller.
        /// </summary>
        public static string GetFileHash(FileInfo fileInfo)
        {
            byte[] data;
            using (var sha1 = new SHA1Managed())
            {
                using (var stream = fileInfo.OpenRead())
                {
                    data = sha1.ComputeHash(stream);
                }
            }

            var sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.AppendFormat("{0:X2}", data[i]);
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Imports the shlwapi export by ordinal 437, since it is bound here by number rather than
        /// by name.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);
    }
}
