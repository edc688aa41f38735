/*
 * Answers setup questions for the bot machine: how many CPU cores and how much RAM to recommend
 * for a bot count, where an earlier install put its files, and whether any running process was
 * started from a given folder. The sizing formulas grow linearly with the bot count. The install
 * lookup reads the local machine registry. The process check reads each running process's
 * executable path through a native call and compares it with the folder as a prefix.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace RPA.ManagedBA
{
    public class AppUtility
    {
        /// <summary>
        /// The result is one core plus one per bot, so 3 bots give 4 cores. Negative counts are
        /// treated like zero and give 1.
        /// </summary>
        public static int GetRecommendedCPUCores(int botNumber)
        {
            if (botNumber < 0)
            {
                return 1;
            }

            return 1 + botNumber;
        }

        /// <summary>
        /// The result is 2 GB plus 2 GB per bot, so 3 bots give 8 GB. Negative counts give the 2 GB
        /// base.
        /// </summary>
        public static int GetRecommendedRAMinGB(int botNumber)
        {
            if (botNumber < 0)
            {
                return 2;
            }

            return 2 + (botNumber * 2);
        }

        /// <summary>
        /// The 32-bit registry view is read first. Any registry failure is swallowed, and an empty
        /// or whitespace value is reported as null, so callers only need a null check.
        /// </summary>
        public static string GetPrevInstallDirectory()
        {
            string prevInstallDir = null;

            try
            {
                using (var view32RegKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(@"Software\FenvalioRPA"))
                {
                    if (view32RegKey != null)
                    {
                        prevInstallDir = view32RegKey.GetValue("InstallDir", "").ToString();
                    }
                }

                // The 64-bit view is consulted only on a 64-bit OS, and only when the 32-bit view
                // produced nothing usable.
                if (Environment.Is64BitOperatingSystem && string.IsNullOrWhiteSpace(prevInstallDir))
                {
                    using (var view64RegKey = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine, RegistryView.Registry64)
                        .OpenSubKey(@"Software\FenvalioRPA"))
                    {
                        if (view64RegKey != null)
                        {
                            prevInstallDir = view64RegKey.GetValue("InstallDir", "").ToString();
                        }
                    }
                }
            }
            catch
            {
            }

            if (!string.IsNullOrWhiteSpace(prevInstallDir))
            {
                return prevInstallDir;
            }

            return null;
        }

        public static bool DetectProcessInPath(string path)
        {
            bool found;
            try
            {
                // Processes whose path cannot be read give an empty string, so they never match a
                // non-empty prefix. Any enumeration failure reports false. Each process checked is
                // disposed, closing the handle that reading its path opened.
                found = System.Diagnostics.Process.GetProcesses().Any(p =>
                {
                    using (p)
                    {
                        return GetExecutablePath(p).StartsWith(path, StringComparison.OrdinalIgnoreCase);
                    }
                });
            }
            catch
            {
                found = false;
            }

            return found;
        }

        /// <summary>
        /// On success the native call writes the full image path into the buffer. A failed call, or
        /// an exception from reading the handle (for example, for a process that has exited or
        /// denies access), yields an empty string instead.
        /// </summary>
        private static string GetExecutablePath(System.Diagnostics.Process process)
        {
            var buffer = new StringBuilder(1024);
            int size = buffer.Capacity + 1;
            try
            {
                if (QueryFullProcessImageName(process.Handle, 0, buffer, ref size))
                {
                    return buffer.ToString();
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        [DllImport("kernel32.dll")]
        private static extern bool QueryFullProcessImageName([In] IntPtr hprocess, [In] int dwFlags, [Out] StringBuilder lpExeName, ref int size);
    }
}
