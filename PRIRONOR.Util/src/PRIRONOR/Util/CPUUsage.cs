/*
 * Tracks the current process's CPU use as a fraction of the wall-clock time of all logical
 * processors, and caches processor details read from WMI Win32_Processor. OnStartup records a
 * processor-time baseline. Each CallCPU then updates CPUUsageCurrent over the interval since the
 * previous update and CPUUsageTotal over the time since StartTime, both under _lock.
 * GetInfoCurrent and GetInfoTotal format those fractions as percentages. NumCores and
 * GetProcessorInfo each query WMI on first use, keep the result in static state and share
 * _numCores.
 */
using System;
using System.Management;
using System.Linq;
using System.Text;
using System.Diagnostics;


namespace PRIRONOR.Util
{
    public class CPUUsage
    {
        #region Private Properties
        /// <summary>
        /// Processor-time baseline set by OnStartup; until it is called it stays zero, so measured
        /// process time counts from process start.
        /// </summary>
        private static TimeSpan start;
        /// <summary>
        /// Process time and wall-clock time at the last CallCPU that updated CPUUsageCurrent;
        /// together they mark the start of the next measured interval.
        /// </summary>
        private static TimeSpan oldCPUTime = new TimeSpan(0);
        private static DateTime lastMonitorTime = DateTime.UtcNow;
        /// <summary>
        /// Set when the type is initialised and used as the reference point for CPUUsageTotal.
        /// </summary>
        public static DateTime StartTime = DateTime.UtcNow;
        public static long lastCPUPeriod = 0;
        private static object _lock = new object();
        #endregion

        #region Public Properties = CPUUsageTotal, CPUUsageCurrent
        public static double CPUUsageTotal { get; private set; }
        public static double CPUUsageCurrent { get; private set; }
        #endregion


        #region Functions  =  OnStartup(), CallCPU(), GetCurrentUsage()
        /// <summary>
        /// Records the processor time used by the current process at startup
        /// </summary>
        public static void OnStartup()
        {
            start = Process.GetCurrentProcess().TotalProcessorTime;
        }

        /// <summary>
        /// Calculates the using cpu percentage for the current process (Works for mono and .net)
        /// </summary>
        public static void CallCPU()
        {
            lock (_lock)
            {
                TimeSpan CurProcessTime = Process.GetCurrentProcess().TotalProcessorTime - start;

                // Available processor time is elapsed milliseconds times the logical processor
                // count, so the result is a share of the whole machine: 400 ms of process time
                // over 1000 ms on 4 processors gives 400 / 4000 = 0.1, which GetInfoCurrent shows
                // as 10.00.
                double periodSinceSystemStart = Environment.ProcessorCount * DateTime.UtcNow.Subtract(lastMonitorTime).TotalMilliseconds;

                // Two calls within one clock tick give zero elapsed time; the update is then
                // skipped, leaving the previous value and both baselines untouched so the next
                // call covers the whole interval.
                if (periodSinceSystemStart > 0) // Divide by Zero error check
                {
                    CPUUsageCurrent = (CurProcessTime - oldCPUTime).TotalMilliseconds / periodSinceSystemStart;
                    lastMonitorTime = DateTime.UtcNow;
                    oldCPUTime = CurProcessTime;
                }

                // The total average uses the same formula over the time since StartTime, with
                // process time counted from the OnStartup baseline.
                periodSinceSystemStart = Environment.ProcessorCount * DateTime.UtcNow.Subtract(StartTime).TotalMilliseconds;
                if (periodSinceSystemStart > 0) CPUUsageTotal = CurProcessTime.TotalMilliseconds / periodSinceSystemStart;
            }
        }

        /// <summary>
        /// /// Return the the current CPU usage percentage
        /// </summary>
        public void GetCurrentUsage(out long Period, out double usagePT)
        {
            // Reads under the same lock as CallCPU, so the values match a finished update.
            lock (_lock)
            {
                Period = lastCPUPeriod;
                usagePT = CPUUsageCurrent;
            }
        }

        /// <summary>
        /// Return the the current usage % in string format formatted for format=0.00
        /// </summary>
        public static string GetInfoCurrent()
        {
            return string.Format("{0:0.00}", CPUUsageCurrent * 100.0);
        }

        /// <summary>
        /// Return the the total averate usage % in string format formatted for format=0.00
        /// </summary>
        public static string GetInfoTotal()
        {
            return string.Format("{0:0.00}", CPUUsageTotal * 100.0);
        }

        #endregion

        #region NumCores, CPU_NumProcessors, CPU_ID, CPU_Socket, CPU_Name, CPU_Description, CPU_AddressWidth, CPU_DataWidth, CPU_Architecture, CPU_SpeedMHz, CPU_BusSpeedMHz, CPU_L2Cache
        /// <summary>
        /// Zero means not yet computed; both NumCores and GetProcessorInfo fill it.
        /// </summary>
        private static int _numCores = 0;
        public static int NumCores
        {
            get
            {
                if (_numCores == 0)
                {
                    try
                    {
                        // Sums NumberOfCores over every processor object WMI returns; a value that
                        // fails to parse counts as one core, and if the query throws or finds
                        // nothing the count falls back to one, so the result is at least 1.
                        foreach (ManagementObject mo in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
                        {
                            try
                            {
                                _numCores += int.Parse(mo["NumberOfCores"].ToString());
                            }
                            catch (Exception)
                            {
                                _numCores += 1;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (_numCores == 0) _numCores = 1;
                }
                return _numCores;
            }
        }
        public static int CPU_NumProcessors { get; private set; }
        public static string CPU_ID { get; private set; }
        public static string CPU_Socket { get; private set; }
        public static string CPU_Name { get; private set; }
        public static string CPU_Description { get; private set; }
        public static ushort CPU_AddressWidth { get; private set; }
        public static ushort CPU_DataWidth { get; private set; }
        public static ushort CPU_Architecture { get; private set; }
        public static uint CPU_SpeedMHz { get; private set; }
        public static uint CPU_BusSpeedMHz { get; private set; }
        public static ulong CPU_L2Cache { get; private set; }
        public static ulong CPU_L3Cache { get; private set; }
        public static uint CPU_Threads { get; private set; }
        public static string CPU_Info { get; private set; }

        private static bool cpuProcessorInfoSet = false;

        public static string GetProcessorInfo()
        {
            // The flag is set before the query runs, so a failing query is not retried and later
            // calls return the CPU_Info built on the first call.
            if (!cpuProcessorInfoSet) // we only need to do this ONCE.  No need to keep checking for CPU info if we have it.
            {
                cpuProcessorInfoSet = true;
                try
                {
                    var cpus = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>();
                    // CPU_NumProcessors counts every processor object, but the detail fields below
                    // are read from the first one only.
                    CPU_NumProcessors = cpus.Count();
                    ManagementObject cpu = cpus.First();

                    // Each helper casts one WMI property to the type its field needs and returns
                    // null or 0 when the read or cast throws, so one missing property does not
                    // stop the others.
                    Func<string, string> GetMGMT_ELE = key =>
                    {
                        try
                        {
                            return (string)cpu[key];
                        }
                        catch (Exception) { }
                        return null;
                    };

                    Func<string, ushort> GetMGMT_ELE2 = key =>
                    {
                        try
                        {
                            return (ushort)cpu[key];
                        }
                        catch (Exception) { }
                        return 0;
                    };

                    Func<string, uint> GetMGMT_ELE3 = key =>
                    {
                        try
                        {
                            return (uint)cpu[key];
                        }
                        catch (Exception) { }
                        return 0;
                    };


                    CPU_ID = GetMGMT_ELE("ProcessorId");
                    CPU_Socket = GetMGMT_ELE("SocketDesignation");
                    CPU_Name = GetMGMT_ELE("Name");
                    CPU_Description = GetMGMT_ELE("Caption");
                    CPU_AddressWidth = GetMGMT_ELE2("AddressWidth");
                    CPU_DataWidth = GetMGMT_ELE2("DataWidth");
                    CPU_Architecture = GetMGMT_ELE2("Architecture");
                    CPU_SpeedMHz = GetMGMT_ELE3("MaxClockSpeed");
                    CPU_BusSpeedMHz = GetMGMT_ELE3("ExtClock");
                    // Multiplying by 1024UL widens to ulong before the multiply, so large sizes
                    // cannot wrap as uint: 8192 KB becomes 8,388,608 bytes.
                    CPU_L2Cache = GetMGMT_ELE3("L2CacheSize") * 1024UL; // (provided in KB)
                    CPU_L3Cache = GetMGMT_ELE3("L3CacheSize") * 1024UL; // (provided in KB)

                    // Taken only when NumCores has not already filled the count.
                    if (_numCores == 0) _numCores = int.Parse(cpu["NumberOfCores"].ToString());
                    CPU_Threads = GetMGMT_ELE3("NumberOfLogicalProcessors");

                    // CPU Name has some extra spaces and inserted characters.  This should get rid of them...
                    CPU_Name = CPU_Name.Replace("(TM)", "™").Replace("(tm)", "™").Replace("(R)", "®").Replace("(r)", "®")
                        .Replace("(C)", "©").Replace("(c)", "©").Replace("    ", " ").Replace("  ", " ");
                }
                catch (Exception err)
                {
                    MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, err, "SYSTEM GetProcessorInfo error");
                    MTError.AddError(error);
                }

                // Built even when the query failed, in which case fields left unset show as empty
                // or 0; each value is written as a name=value pair followed by " | ".
                StringBuilder cpuInfo = new StringBuilder();
                cpuInfo.Append("cpuName=" + CPU_Name + " | ");
                cpuInfo.Append("cpuDescription=" + CPU_Description + " | ");
                cpuInfo.Append(string.Format("cpuAddressWidth={0} | ", CPU_AddressWidth));
                cpuInfo.Append(string.Format("cpuDataWidth={0} | ", CPU_DataWidth));
                cpuInfo.Append(string.Format("cpuArchitecture={0} | ", CPU_Architecture));
                cpuInfo.Append(string.Format("cpuSpeedMHz={0} | ", CPU_SpeedMHz));
                cpuInfo.Append(string.Format("cpuBusSpeedMHz={0} | ", CPU_BusSpeedMHz));
                cpuInfo.Append(string.Format("cpuL2Cache={0:N0} | ", CPU_L2Cache));
                cpuInfo.Append(string.Format("cpuL3Cache={0:N0} | ", CPU_L3Cache));
                cpuInfo.Append(string.Format("cpuCores={0} | ", _numCores));
                cpuInfo.Append(string.Format("cpuThreads={0} | ", CPU_Threads));
                CPU_Info = cpuInfo.ToString();
            }
            return CPU_Info;
        }
        #endregion
    }
}
