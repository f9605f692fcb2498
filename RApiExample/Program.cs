using System;
using System.Collections.Generic;
using System.Threading;
using com.prideren.rapi;

namespace RApiExample
{
    /// <summary>
    /// Logs in (market data, trading, PnL, history on host:port connect points), lists the
    /// accounts, prints quotes of an instrument, sends a limit order and prints its fill, prints
    /// the PnL and logs out.
    /// Args: md=HOST:PORT ts=HOST:PORT pnl=HOST:PORT ih=HOST:PORT user=U password=P
    ///       [exchange=CME] [symbol=ESZ3]
    /// </summary>
    public static class Program
    {
        class Callbacks : RCallbacks
        {
            public readonly AutoResetEvent Event = new AutoResetEvent(false);
            public volatile bool LoggedIn, LoginFailed;
            public AccountListInfo Accounts;
            public double LastAsk;
            public int Quotes;
            public OrderFillReport Fill;
            public PnlReplayInfo Pnl;

            public override void Alert(AlertInfo oInfo)
            {
                Console.WriteLine("alert    : " + oInfo.ConnectionId + " " + oInfo.AlertType + " " + oInfo.Message);
                if (oInfo.AlertType == AlertType.LoginFailed) { LoginFailed = true; Event.Set(); }
                if (oInfo.AlertType == AlertType.LoginComplete && oInfo.ConnectionId == ConnectionId.TradingSystem) { LoggedIn = true; Event.Set(); }
            }
            public override void AccountList(AccountListInfo oInfo) { Accounts = oInfo; Event.Set(); }
            public override void BestBidAskQuote(BidInfo oBid, AskInfo oAsk)
            {
                Console.WriteLine("quote    : {0} {1} bid {2}x{3} ask {4}x{5}", oBid.Exchange, oBid.Symbol, oBid.Price, oBid.Size, oAsk.Price, oAsk.Size);
                LastAsk = oAsk.Price; Quotes++; Event.Set();
            }
            public override void BestBidQuote(BidInfo oInfo) { Console.WriteLine("bid      : {0} {1} {2}x{3}", oInfo.Exchange, oInfo.Symbol, oInfo.Price, oInfo.Size); }
            public override void BestAskQuote(AskInfo oInfo)
            {
                Console.WriteLine("ask      : {0} {1} {2}x{3}", oInfo.Exchange, oInfo.Symbol, oInfo.Price, oInfo.Size);
                LastAsk = oInfo.Price; Quotes++; Event.Set();
            }
            public override void StatusReport(OrderStatusReport oReport) { Console.WriteLine("status   : order {0} {1}", oReport.OrderNum, oReport.Text); }
            public override void FillReport(OrderFillReport oReport)
            {
                Console.WriteLine("fill     : order {0} {1} {2} {3} {4} at {5}", oReport.OrderNum, oReport.BuySellType, oReport.FillSize, oReport.Exchange, oReport.Symbol, oReport.FillPrice);
                Fill = oReport; Event.Set();
            }
            public override void PnlReplay(PnlReplayInfo oInfo) { Pnl = oInfo; Event.Set(); }
        }

        static bool Wait(Callbacks oCb, Func<bool> fDone)
        {
            DateTime dEnd = DateTime.Now.AddSeconds(20);
            while (!fDone())
                if (!oCb.Event.WaitOne(dEnd - DateTime.Now > TimeSpan.Zero ? dEnd - DateTime.Now : TimeSpan.Zero)) return fDone();
            return true;
        }

        public static int Main(string[] args)
        {
            Dictionary<string, string> a = new Dictionary<string, string> { { "exchange", "CME" }, { "symbol", "ESZ3" } };
            foreach (string s in args) { int i = s.IndexOf('='); if (i > 0) a[s.Substring(0, i)] = s.Substring(i + 1); }

            REngineParams oParams = new REngineParams
            {
                AppName = "RApiExample", AppVersion = "1.0", AdmCallbacks = new Callbacks(),
                LogFilePath = a.ContainsKey("log") ? a["log"] : null,
                DmnSrvrAddr = "local", LicSrvrAddr = "local", LocBrokAddr = "local", LoggerAddr = "local", DomainName = "local"
            };
            REngine oEngine = new REngine(oParams);
            Callbacks oCb = new Callbacks();
            try
            {
                oEngine.login(oCb, null, a["user"], a["password"], a["md"], null, a["user"], a["password"], a["ts"], a["pnl"],
                              null, a["user"], a["password"], a["ih"]);
                if (!Wait(oCb, () => oCb.LoggedIn || oCb.LoginFailed) || oCb.LoginFailed) { Console.WriteLine("login failed"); return 1; }

                if (!Wait(oCb, () => oCb.Accounts != null)) { Console.WriteLine("no account list"); return 1; }
                foreach (AccountInfo oAcct in oCb.Accounts.Accounts)
                    Console.WriteLine("account  : {0} (FCM {1}, IB {2})", oAcct.AccountId, oAcct.FcmId, oAcct.IbId);
                AccountInfo oAccount = oCb.Accounts.Accounts[0];

                oEngine.subscribe(a["exchange"], a["symbol"], SubscriptionFlags.Best, null);
                Wait(oCb, () => oCb.Quotes >= 3);

                oEngine.subscribeOrder(oAccount);
                LimitOrderParams oOrder = new LimitOrderParams
                {
                    Account = oAccount, Exchange = a["exchange"], Symbol = a["symbol"], Qty = 1, Price = oCb.LastAsk,
                    BuySellType = "B", Duration = "DAY", EntryType = "MANUAL", TradeRoute = "simulator"
                };
                Console.WriteLine("order    : buy 1 {0} {1} limit {2}", oOrder.Exchange, oOrder.Symbol, oOrder.Price);
                oEngine.sendOrder(oOrder);
                if (!Wait(oCb, () => oCb.Fill != null)) Console.WriteLine("no fill");

                oEngine.replayPnl(oAccount, null);
                if (Wait(oCb, () => oCb.Pnl != null))
                    foreach (PnlInfo oPnl in oCb.Pnl.PnlInfoList)
                        Console.WriteLine("pnl      : {0} {1} {2} position {3} avg {4} open {5} closed {6}", oPnl.Account.AccountId,
                                          oPnl.Exchange, oPnl.Symbol, oPnl.Position, oPnl.AvgOpenFillPrice, oPnl.OpenPositionPnl, oPnl.ClosedPositionPnl);
                oEngine.unsubscribe(a["exchange"], a["symbol"]);
                return 0;
            }
            finally
            {
                oEngine.logout();
                oEngine.shutdown();
                Console.WriteLine("logged out");
            }
        }
    }
}
