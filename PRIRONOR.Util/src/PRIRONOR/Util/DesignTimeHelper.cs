/*
 * Reports whether code runs under a designer: the LicenseManager design-time mode is checked
 * first, then whether the process name contains "devenv", and the answer is cached for the process
 * lifetime.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Provides the ability to check for design mode
    /// </summary>
    public static class DesignTimeHelper
    {
        public static bool IsInDesignMode
        {
            get
            {
                if (!CheckedResult.HasValue)
                {
                    CheckedResult = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
                    if (!CheckedResult.GetValueOrDefault())
                    {
                        using (var process = Process.GetCurrentProcess())
                        {
                            CheckedResult =
                                process.ProcessName.ToLowerInvariant().Contains("devenv");
                        }
                    }
                }
                return CheckedResult.Value;
            }
        }

        /// <summary>
        /// Null until the first read of IsInDesignMode; afterwards holds the cached answer.
        /// </summary>
        static bool? CheckedResult;
    }
}
