using PRIRONOR.Threaded;
using PRIRONOR.SocketHandler;
using System;
using System.Net;
using System.Text;
using PRIRONOR.Util;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRONOR.Util
{
    /// <summary>
    /// NTP Time overload
    /// </summary>
    public class NTPServerTime
    {
        /// <summary>
        /// Set elsewhere. While it is null, RequestSyncTime does nothing.
        /// </summary>
        public static Action<bool> _requestSyncTime = null;
        public static void RequestSyncTime(bool Syncronous = false)
        {
            if (_requestSyncTime != null) _requestSyncTime(Syncronous);
         }


        /// <summary>
        /// List of international ntp servers
        /// </summary>
        private static string[] _servers = null;
        public static string[] Servers
        {
            get
            {
                // Only a null list is replaced by the defaults; an array set by a caller is kept
                // as it is.
                if (_servers == null)
                { //Do this just incase we accidentily clear the _servers list 
                    _servers = GetDefaultServers();
                }

                return _servers;
            }
            set { _servers = value; }
        }

        /// <summary>
        /// Get list of default servers (hardcoded)
        /// </summary>
        private static string[] GetDefaultServers()
        {
            return new string[]
            {
                "time.nist.gov",
                "0.pool.ntp.org",
                "1.pool.ntp.org",
                "2.pool.ntp.org",
                "3.pool.ntp.org",
                "pool.ntp.org",
                "time-a.nist.gov",
                "time-b.nist.gov",
                "time-c.nist.gov",
                "time-d.nist.gov",
                "time-a.timefreq.bldrdoc.gov",
                "time-b.timefreq.bldrdoc.gov",
                "time-c.timefreq.bldrdoc.gov",
                "nist.netservicesgroup.com",
                "utcnist.colorado.edu",
                "utcnist2.colorado.edu",
                "wwv.nist.gov",
                "time.windows.com"
            };
        }

        private static int lastRandomIndex = 0;
        public static string RandomServer
        {
            get
            {
                // A new Random is seeded from the clock on each read, so reads made close together
                // can return the same server.
                Random rnd = new Random();
                int newRandomIndex = rnd.Next(0, Servers.Length);

                lastRandomIndex = newRandomIndex;
                return Servers[newRandomIndex];
            }
        }

        private static string _server = null;
        public static string Server
        {
            // With no fixed server, each read picks a new random one.
            get { return _server ?? RandomServer; }
            set { _server = value; }
        }

        const int NUM_RETRIES = 5;//Retries to get a good time from the ntp server


        /// <summary>
        /// Get Error Compensated NTP Time (Static)
        /// </summary>
        public static DateTime GetTime()
        {
            DateTime d = DateTime.UtcNow.AddMilliseconds(GetTimeOffset());
            return d;
        }



        public static DateTime GetTime(string timeServer)
        {
            DateTime d = DateTime.UtcNow.AddMilliseconds(GetTimeOffset(timeServer));
            return d;
        }

        public static double GetTimeOffset()
        {
            double offset = GetTimeOffset(null);
            // An offset over 30 s is checked again, up to twice, against newly picked servers. The
            // third result is returned whatever its size.
            if (Math.Abs(offset) > 30000) //30seconds
            {
                offset = GetTimeOffset(null);
                if (Math.Abs(offset) > 30000) //30seconds
                {
                    offset = GetTimeOffset(null); //Another go!
                }
            }
            return offset;
        }
        /// <summary>
        /// Get Error Compensated NTP Time (Static)
        /// </summary>
        public static double GetTimeOffset(string timeServer)
        {
            // An explicit server gets one attempt. With null, up to 5 attempts are made, each on a
            // randomly picked server, with a 500 ms pause after each failure.
            int retryCount = timeServer == null ? NUM_RETRIES : 1;
            string no = timeServer ?? RandomServer;
            int retries = 0;
            InternetTime.SNTPClient client;
            double current = 0;
            do
            {
                //Loop getting time, if first one fails try a random one
                try
                {
                    LastServer = no;
                    client = new InternetTime.SNTPClient(no);
                    client.Connect(5000, false);
                    // GetTime adds this value as milliseconds.
                    current = client.LocalClockOffset;
                    // Breaking out skips retries++, so the throw below happens only when every
                    // attempt failed.
                    break; //.. we connected correctly so break out
                }
                catch (Exception serr)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, string.Format("SNTP Server connection failed. Server: {0} Error: {1} \r\n", no, serr.Message), null, serr, "TimeSync");
                }
                no = RandomServer;//Something wrong so try another server at random
                retries++;
                Thread.Sleep(500);
            }
            while (retries < retryCount);
            if (retries >= retryCount) throw new ApplicationException(string.Format("Unable to syncronize time with server at {0}", no));

            return current;

        }

        /// <summary>
        /// Test all NTP Servers (trace output)
        /// </summary>
        public static string TestAllServers()
        {
            string[] tim = NTPServerTime.Servers;
            StringBuilder sb = new StringBuilder();
            string l = null;
            foreach (string s in tim)
            {
                try
                {
                    // Each server gets a single attempt with no fallback, so each failure is
                    // reported against that server.
                    double x = GetTimeOffset(s);
                    l = string.Format("SERVER OK: {0}  Offset: {1}", s,x);
                }
                catch (Exception err)
                {
                    l="Server ERROR: " + s + "  : " + err.Message;
                }
                sb.AppendLine(l);
                Trace.WriteLine(l);
            }
            if (sb.Length == 0) return null; else return sb.ToString();
        }

        public static string LastServer { get; protected set; }


        /// <summary>
        /// Makes one SNTP request with no correction for round-trip delay. The result is the
        /// server's transmit time in UTC.
        /// </summary>
        public static DateTime QuickGetTime()
        {
            byte[] c = new byte[48];
            c[0] = 0x1B; //LeapIndicator = 0 (no warning), VersionNum = 3 (IPv4 only), Mode = 3 (Client Mode)

            var addresses = Dns.GetHostEntry(Server).AddressList;
            // Port 123 is NTP. Only the first resolved IPv4 address is tried.
            IPEndPoint ep = new IPEndPoint(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork), 123);
            ProxySocket socket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp); //Changed for Proxy 
            socket.ReceiveTimeout = 5000; // a lost reply throws instead of waiting forever
            socket.Connect(ep);
            socket.Send(c);
            socket.Receive(c);
            socket.Close();

            // get the seconds part
            ulong intPart = BitConverter.ToUInt32(c, 40);
            // get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(c, 44);
            // Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The transmit timestamp is in bytes 40–47: seconds since 1900 plus a 32-bit fraction.
            // Example: a fraction of 0x80000000 adds 500 ms.
            ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            DateTime networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

            // Kind is Unspecified even though the value is UTC.
            return networkDateTime;
        }
        /// <summary>
        /// Reverses the four low bytes, e.g. 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
