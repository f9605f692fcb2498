// Stand-in for the broker's server (com.prideren.rapi's peer): start from name=value settings.
using System;
using System.Collections.Generic;

namespace RApiServer
{
    public static class Program
    {
        /// <summary>
        /// Settings are name=value: md, ts, pnl, ih give the ports of those listeners on 127.0.0.1;
        /// the others (files and the like) are for the broker part.
        /// </summary>
        public static int Main(string[] args)
        {
            Server oServer = Create(args);
            oServer.Start();
            Console.WriteLine("RApiServer ready");
            Console.Out.Flush();
            while (Console.In.ReadLine() != null) { }
            oServer.Stop();
            return 0;
        }

        public static Server Create(string[] args)
        {
            Dictionary<string, string> oSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sArg in args)
            {
                int i = sArg.IndexOf('=');
                if (i <= 0) throw new ArgumentException("setting is not name=value: " + sArg);
                oSettings[sArg.Substring(0, i).Trim()] = sArg.Substring(i + 1).Trim();
            }
            Server oServer = new Server(oSettings);
            foreach (string sName in new[] { "md", "ts", "pnl", "ih" })
            {
                string sPort;
                if (oSettings.TryGetValue(sName, out sPort)) oServer.Add(sName, int.Parse(sPort));
            }
            Broker.Start(oServer);
            return oServer;
        }
    }

    /// <summary>
    /// The broker's own part registers its handlers in Setup (Broker*.cs), before the listeners
    /// start.
    /// </summary>
    public static partial class Broker
    {
        static partial void Setup(Server oServer);

        internal static void Start(Server oServer)
        {
            Setup(oServer);
        }
    }
}
