/*
 * Reads Windows version facts, taking most of them from the CurrentVersion registry key and
 * falling back to Environment values or an empty string when a key or value is absent.
 */
using System;
using Microsoft.Win32;

namespace PRIRONOR.Util
{
    /// <summary>
    /// What the operating system says of itself, for the about box and the version checks.
    /// </summary>
    public static class OSInfo
    {
        private const string KEY_CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static string CurrentVersion(string name)
        {
            // Returns null when the key or value is missing or when opening or reading throws, so
            // callers can fall back with ??.
            try { return Registry.LocalMachine.OpenSubKey(KEY_CurrentVersion)?.GetValue(name)?.ToString(); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Windows 10 and 11 keep reporting 6.x through Environment.OSVersion, so the registry is
        /// asked first.
        /// </summary>
        public static int MajorVersion
        {
            get
            {
                int major;
                // If the registry value is missing or not an integer, the major version from
                // Environment.OSVersion is used.
                return int.TryParse(CurrentVersion("CurrentMajorVersionNumber"), out major) ? major : Environment.OSVersion.Version.Major;
            }
        }

        public static string Name { get { return CurrentVersion("ProductName") ?? Environment.OSVersion.Platform.ToString(); } }

        public static string Edition { get { return CurrentVersion("EditionID") ?? ""; } }

        public static string DisplayVersion { get { return CurrentVersion("DisplayVersion") ?? ""; } }

        public static string ServicePack { get { return Environment.OSVersion.ServicePack; } }

        public static string VersionString { get { return Environment.OSVersion.Version.ToString(); } }

        public static int Bits { get { return Environment.Is64BitOperatingSystem ? 64 : 32; } }

        public static string WebView2Version
        {
            get
            {
                // Empty when that EdgeUpdate client key or its pv value is absent, or when reading
                // fails.
                try { return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}")?.GetValue("pv")?.ToString() ?? ""; }
                catch (Exception) { return ""; }
            }
        }
    }
}
