/*
 * Drives REngine end to end against an RApiServer with four listeners, a sample users file and a
 * sample prices file. BrokerFixture starts the server and logs one engine in once for the whole
 * class. RecordingCallbacks gathers every callback into one list, and tests wait on that list for
 * an object of a given type that passes a filter. Because the fixture is shared, objects from
 * earlier tests stay in the list, so tests filter on a symbol or on a context object they passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.rapi;
using Xunit;

namespace PRIRONOR.Tests.RApi
{
    /// <summary>Records what the engine hands its caller.</summary>
    public class RecordingCallbacks : RCallbacks
    {
        /// <summary>
        /// The engine's threads append here, and every read or write happens under lock(Got).
        /// </summary>
        public readonly List<object> Got = new List<object>();
        public override void Alert(AlertInfo o) { Add(o); }
        public override void AccountList(AccountListInfo o) { Add(o); }
        /// <summary>
        /// Only the ask of a bid/ask pair is kept, so WaitFor&lt;AskInfo&gt; finds asks from either
        /// quote callback.
        /// </summary>
        public override void BestBidAskQuote(BidInfo b, AskInfo a) { Add(a); }
        public override void BestAskQuote(AskInfo o) { Add(o); }
        public override void FillReport(OrderFillReport o) { Add(o); }
        public override void Bar(BarInfo o) { Add(o); }
        public override void BarReplay(BarReplayInfo o) { Add(o); }
        /// <summary>
        /// PulseAll wakes every WaitFor blocked in Monitor.Wait so it rescans the list.
        /// </summary>
        void Add(object o) { lock (Got) { Got.Add(o); Monitor.PulseAll(Got); } }

        /// <summary>
        /// Scans the whole list each time, so an object received before the call is found at once.
        /// Returns the first match in arrival order, or null after 20 seconds.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> fOk = null) where T : class
        {
            DateTime dEnd = DateTime.Now.AddSeconds(20);
            lock (Got)
                while (true)
                {
                    foreach (object o in Got)
                        if (o is T && (fOk == null || fOk((T)o))) return (T)o;
                    TimeSpan t = dEnd - DateTime.Now;
                    // Monitor.Wait releases the lock while blocked and returns false on timeout.
                    // The remaining time is recomputed on each pass, so repeated wakeups cannot
                    // stretch the 20 second limit.
                    if (t <= TimeSpan.Zero || !Monitor.Wait(Got, t)) return null;
                }
        }
    }

    /// <summary>The stand-in broker on free 127.0.0.1 ports, with its sample users and prices.</summary>
    public class BrokerFixture : IDisposable
    {
        public readonly RApiServer.Server Server;
        public readonly string Md, Ts, Pnl, Ih;
        public REngine Engine;
        public RecordingCallbacks Cb = new RecordingCallbacks();

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int i = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return i;
        }

        public BrokerFixture()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sDir, "stubs", "RApiServer", "sample"))) sDir = Path.GetDirectoryName(sDir);
            string sSample = Path.Combine(sDir, "stubs", "RApiServer", "sample");
            int[] ai = { FreePort(), FreePort(), FreePort(), FreePort() };
            Server = RApiServer.Program.Create(new[] { "md=" + ai[0], "ts=" + ai[1], "pnl=" + ai[2], "ih=" + ai[3], "tick_ms=200",
                "users=" + Path.Combine(sSample, "users.txt"), "prices=" + Path.Combine(sSample, "prices.csv") });
            Server.Start();
            Md = "127.0.0.1:" + ai[0]; Ts = "127.0.0.1:" + ai[1]; Pnl = "127.0.0.1:" + ai[2]; Ih = "127.0.0.1:" + ai[3];
            Engine = NewEngine();
            // login only starts the process. Tests learn of completion through the alerts and
            // account list that arrive on Cb.
            Engine.login(Cb, null, "demo", "demo123", Md, null, "demo", "demo123", Ts, Pnl, null, "demo", "demo123", Ih);
        }

        public static REngine NewEngine()
        {
            // Real broker addresses are passed to login, not here.
            return new REngine(new REngineParams { AppName = "tests", AppVersion = "1", AdmCallbacks = new RecordingCallbacks(),
                DmnSrvrAddr = "local", LicSrvrAddr = "local", LocBrokAddr = "local", LoggerAddr = "local", DomainName = "local" });
        }

        public void Dispose()
        {
            // Logout exceptions are swallowed so shutdown and Server.Stop still run.
            try { Engine.logout(); } catch (OMException) { }
            Engine.shutdown();
            Server.Stop();
        }
    }

    public class REngineTests : IClassFixture<BrokerFixture>
    {
        readonly BrokerFixture F;
        public REngineTests(BrokerFixture f) { F = f; }

        /// <summary>
        /// Also serves as a wait for login in later tests, since they do not proceed until the
        /// account list is in. Returns its first account.
        /// </summary>
        AccountInfo Account()
        {
            AccountListInfo o = F.Cb.WaitFor<AccountListInfo>();
            Assert.NotNull(o);
            return o.Accounts[0];
        }

        [Fact]
        public void LoginRightCompletesAndWrongPasswordFails()
        {
            Assert.NotNull(F.Cb.WaitFor<AlertInfo>(a => a.AlertType == AlertType.LoginComplete && a.ConnectionId == ConnectionId.TradingSystem));
            Assert.Equal("ACC1", Account().AccountId);

            REngine oEngine = BrokerFixture.NewEngine();
            RecordingCallbacks oCb = new RecordingCallbacks();
            try
            {
                // A second engine with a wrong password and only the market-data address reports
                // to its own callbacks, so the fixture's alerts cannot match. The filter accepts
                // either outcome, so a wrong success fails at once instead of waiting out the
                // timeout.
                oEngine.login(oCb, null, "demo", "wrong", F.Md, null, null, null, null, null, null, null, null, null);
                AlertInfo oAlert = oCb.WaitFor<AlertInfo>(a => a.AlertType == AlertType.LoginFailed || a.AlertType == AlertType.LoginComplete);
                Assert.Equal(AlertType.LoginFailed, oAlert.AlertType);
            }
            finally
            {
                oEngine.shutdown();
            }
        }

        [Fact]
        public void SubscriptionReceivesQuotes()
        {
            F.Engine.subscribe("CME", "NQZ3", SubscriptionFlags.Best, null);
            AskInfo oAsk = F.Cb.WaitFor<AskInfo>(a => a.Symbol == "NQZ3");
            Assert.NotNull(oAsk);
            Assert.True(oAsk.Price > 15000);
        }

        [Fact]
        public void LimitOrderIsFilledAndReported()
        {
            AccountInfo oAcct = Account();
            F.Engine.subscribeOrder(oAcct);
            object oCtx = new object();
            // The context object comes back on the fill report, which is how WaitFor picks this
            // fill out of the shared list.
            F.Engine.sendOrder(new LimitOrderParams { Account = oAcct, Exchange = "CME", Symbol = "ESZ3", Qty = 2, Price = 9999,
                BuySellType = "B", Duration = "DAY", EntryType = "MANUAL", TradeRoute = "simulator", Context = oCtx });
            OrderFillReport oFill = F.Cb.WaitFor<OrderFillReport>(r => r.Context == oCtx);
            Assert.NotNull(oFill);
            Assert.Equal(2, oFill.FillSize);
            Assert.True(oFill.FillPrice > 4000 && oFill.FillPrice < 9999);
        }

        [Fact]
        public void OrderWithoutAccountIsRefused()
        {
            Account();
            // With no Account set, sendOrder throws error 101 directly instead of reporting
            // through a callback.
            OMException e = Assert.Throws<OMException>(() => F.Engine.sendOrder(new MarketOrderParams { Exchange = "CME", Symbol = "ESZ3",
                Qty = 1, BuySellType = "B", Duration = "DAY", EntryType = "MANUAL" }));
            Assert.Equal(101, e.OMgetFirstError());
        }

        [Fact]
        public void BarReplayGivesBarsFromThePrices()
        {
            Account();
            object oCtx = new object();
            F.Engine.replayBars(new ReplayBarParams { Exchange = "CME", Symbol = "ESZ3", Type = BarType.Minute, SpecifiedMinutes = 1, Context = oCtx });
            // The end report is awaited before the bars. Because WaitFor rescans the whole list,
            // bars carrying oCtx that arrived earlier are still found.
            BarReplayInfo oEnd = F.Cb.WaitFor<BarReplayInfo>(r => r.Context == oCtx);
            Assert.NotNull(oEnd);
            Assert.Equal(0, oEnd.RpCode);
            BarInfo oBar = F.Cb.WaitFor<BarInfo>(b => b.Context == oCtx);
            Assert.True(oBar.HighPrice >= oBar.LowPrice && oBar.Volume > 0);
        }
    }
}
