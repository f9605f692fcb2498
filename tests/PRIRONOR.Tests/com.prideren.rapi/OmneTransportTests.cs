/*
 * Runs an OmneStreamEngine over TCP against a local RApiServer listener, checking request replies,
 * watch images and updates, and heartbeat echo end to end. One further WatchFinder check needs no
 * network. The server's handlers answer a named request with two items and a final reply, and
 * answer an image request by echoing the watched key fields. Pushes from the server then reach the
 * watch. The callbacks record on the engine's threads and set ManualResetEventSlim flags, and the
 * test thread waits on those with timeouts.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using com.prideren.rapi;
using RApiServer;
using Xunit;

namespace PRIRONOR.Tests.RApi
{
    /// <summary>
    /// The stream engine over TCP to the stand-in broker server on 127.0.0.1.
    /// </summary>
    public class OmneTransportTests
    {
        /// <summary>
        /// Collects field 54013 of each item. On the final reply it stores the code and sets Done,
        /// so Items is complete once Done is set.
        /// </summary>
        private class RqCb : BaseRqCb
        {
            public readonly List<string> Items = new List<string>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int RpCode = -1;
            protected internal override void processRqHndl(OMRequest oRq, OMNM oNM, object oContext) { Items.Add(oNM.OMgetDataString(54013, 0)); }
            protected internal override void processRp(OMRequest oRq, OMNM oNM, object oContext, int iRpCode) { RpCode = iRpCode; Done.Set(); }
        }

        private class WatchCb : BaseWatchCb
        {
            public readonly List<string> Seen = new List<string>();
            public readonly ManualResetEventSlim Update = new ManualResetEventSlim();
            /// <summary>
            /// A recap carries the image, which is read from the first reply of the watch's request
            /// object rather than from oNM. An update reads field 22 from the pushed NM. Seen is
            /// locked because the test thread reads its count in SpinUntil while the engine thread
            /// adds to it.
            /// </summary>
            protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, object oContext)
            {
                lock (Seen)
                {
                    if (iType == (int)CallbackType.Recap)
                        foreach (OMNM oItem in oWatch.getRqObj().OMgetRp(0).OMgetRpMsgs()) Seen.Add("image " + oItem.OMgetDataString(22, 0));
                    else
                        Seen.Add("update " + oNM.OMgetDataString(22, 0));
                }
                if (iType == (int)CallbackType.Update) Update.Set();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port, which is read back and released for
            // the server to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        [Fact]
        public void RequestAnsweredWatchGetsImageAndUpdateHeartbeatEchoed()
        {
            int iPort = FreePort();
            Server oServer = RApiServer.Program.Create(new[] { "md=" + iPort });
            Listener oMd = oServer.Listener("md");
            oMd.On("LIST_ACCTS_USER_RQ", (s, rq) =>
            {
                s.Item(rq, new Nm().Add(54013, "FCM1"));
                s.Item(rq, new Nm().Add(54013, "FCM2"));
                s.Final(rq);
            });
            oMd.On("image", (s, rq) =>
            {
                // Echoing 10101 and 10100 from the request makes the image carry the watch's own
                // exchange and symbol. Field 22 of 100 is what appears as "image 100".
                s.Item(rq, new Nm().Add(10101, rq.Get(10101)).Add(10100, rq.Get(10100)).Add(22, "100"));
                s.Final(rq);
            });
            oServer.Start();
            OmneStreamEngine oOse = new OmneStreamEngine(new OMNEVerse(), "md" + iPort, false, false, null, null, null, "127.0.0.1:" + iPort, "system", true, 2, Constants.BYTE_ENCODING_UTF8, 0, false);
            try
            {
                WatchCb oWatchCb = new WatchCb();
                // The watch and the heartbeat are both registered before start(). The keys pair
                // field 10101 with CME and field 10100 with ESZ6.
                oOse.addWatch(new[] { 10101, 10100 }, new[] { "CME", "ESZ6" }, oWatchCb, null, false, 0, true, false, true, false);
                oOse.enableHeartbeat(new Stethoscope(null), 200);
                oOse.start();

                RqCb oRqCb = new RqCb();
                OMNM oRq = new OMNM();
                oRq.OMaddData(0, Constants.LIST_ACCTS_USER_RQ);
                oOse.addRq(oRq, oRqCb, null);
                Assert.True(oRqCb.Done.Wait(5000));
                Assert.Equal(0, oRqCb.RpCode);
                Assert.Equal(new[] { "FCM1", "FCM2" }, oRqCb.Items);

                // A push for another symbol is not this watch's; the matching one is.
                SpinWait.SpinUntil(() => oMd.Sessions.GetEnumerator().MoveNext() && oWatchCb.Seen.Count > 0, 5000);
                oMd.Push(new Nm().Add(10101, "CME").Add(10100, "NQZ6").Add(22, "7"));
                oMd.Push(new Nm().Add(10101, "CME").Add(10100, "ESZ6").Add(22, "101"));
                Assert.True(oWatchCb.Update.Wait(5000));
                // The NQZ6 push does not match the ESZ6 key and adds nothing. Only the ESZ6 push
                // adds an entry and sets Update.
                Assert.Equal(new[] { "image 100", "update 101" }, oWatchCb.Seen);

                // A value above zero from timeOffsets is taken as proof that the heartbeat,
                // enabled at 200 ms, came back from the server.
                Assert.True(SpinWait.SpinUntil(() => oOse.getOmneChannel().timeOffsets() > 0, 5000));
            }
            finally
            {
                // The engine is stopped before the server, even when an assertion has failed.
                oOse.stop();
                oServer.Stop();
            }
        }

        [Fact]
        public void WatchFinderRefusesAFieldInTheReservedBand()
        {
            WatchFinder oFinder = new WatchFinder(OMNMIds.MNM_WATCHTYPE_IMAGE, null);
            oFinder.addSubscription(new[] { 10100 }, new[] { "ESZ6" });
            // Field 10100 is accepted, but 32100 lies in the band the test name calls reserved, so
            // this call throws error 6.
            OMException e = Assert.Throws<OMException>(() => oFinder.addSubscription(new[] { 32100 }, new[] { "x" }));
            Assert.Equal(6, e.OMgetFirstError());
        }
    }
}
