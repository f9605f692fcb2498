// Stand-in for the broker's server: its users, accounts, instruments, prices, orders, positions and history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace RApiServer
{
    /// <summary>
    /// Settings: users=FILE (lines "user password fcm ib account,account"), prices=FILE (lines
    /// "exchange,symbol,ssboe,bid,ask,trade,size"), tick_ms=N (the next price line of each
    /// instrument every N ms, default 500).
    /// </summary>
    public static partial class Broker
    {
        class User { public string Name, Password, Fcm, Ib; public List<string> Accounts = new List<string>(); }
        class Row { public int Ssboe; public double Bid, Ask, Trade; public int Size; }
        class Instrument { public string Exch, Sym; public List<Row> Rows = new List<Row>(); public int Pos; public Row Now { get { return Rows[Pos]; } } }
        class Order
        {
            public string Num, Fcm, Ib, Acct, Exch, Sym, Side, Type, Duration, Entry, Tag, Status;
            public int Qty; public double Price, Trigger; public bool Triggered;
            public bool Buy { get { return Side.StartsWith("B", StringComparison.OrdinalIgnoreCase); } }
        }
        class Position { public int Net; public double Avg, Closed; }

        static readonly Dictionary<string, User> s_oUsers = new Dictionary<string, User>();
        static readonly Dictionary<string, Instrument> s_oInstr = new Dictionary<string, Instrument>();
        static readonly List<Order> s_oOpen = new List<Order>();
        static readonly Dictionary<string, Position> s_oPos = new Dictionary<string, Position>();
        static readonly object s_oLock = new object();
        static int s_iNextOrder, s_iNextFill;
        static Server s_oServer;
        static Timer s_oTimer;

        static string F(double d) { return d.ToString("0.########", CultureInfo.InvariantCulture); }
        static string I(int i) { return i.ToString(CultureInfo.InvariantCulture); }
        static string Key(string a, string b) { return a + "|" + b; }

        static partial void Setup(Server oServer)
        {
            s_oServer = oServer;
            string sFile;
            if (oServer.Settings.TryGetValue("users", out sFile))
                foreach (string s in File.ReadAllLines(sFile))
                {
                    string[] a = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (a.Length < 5 || a[0].StartsWith("#")) continue;
                    s_oUsers[a[0]] = new User { Name = a[0], Password = a[1], Fcm = a[2], Ib = a[3], Accounts = a[4].Split(',').ToList() };
                }
            if (oServer.Settings.TryGetValue("prices", out sFile))
                foreach (string s in File.ReadAllLines(sFile))
                {
                    string[] a = s.Split(',');
                    if (a.Length < 7 || a[0].StartsWith("#")) continue;
                    Instrument o;
                    if (!s_oInstr.TryGetValue(Key(a[0], a[1]), out o)) s_oInstr[Key(a[0], a[1])] = o = new Instrument { Exch = a[0], Sym = a[1] };
                    o.Rows.Add(new Row { Ssboe = int.Parse(a[2]), Bid = D(a[3]), Ask = D(a[4]), Trade = D(a[5]), Size = int.Parse(a[6]) });
                }
            foreach (string sName in new[] { "md", "ts", "pnl", "ih" })
            {
                Listener oL = oServer.Listener(sName);
                if (oL == null) continue;
                oL.On("LOGIN_RQ", Login);
                oL.On("PRICE_REF_DATA_RQ", PriceRefData);
                oL.On("TICK_SIZE_TABLE_RQ", (s, rq) => { foreach (string t in rq.All(54167)) s.Item(rq, new Nm().Add(54167, t)); s.Final(rq); });
                oL.On("LOAD_REF_DATA_RQ", (s, rq) => { });
                oL.On("image", Image);
            }
            Listener oTs = oServer.Listener("ts");
            if (oTs != null)
            {
                oTs.On("LOGIN_INFO_RQ", LoginInfo);
                oTs.On("LIST_ACCTS_USER_RQ", ListAccounts);
                oTs.On("SUBMIT_ORDER_RQ", SubmitOrder);
            }
            Listener oPnl = oServer.Listener("pnl");
            if (oPnl != null) oPnl.On("RMS_CALC_PNL_RQ", CalcPnl);
            Listener oIh = oServer.Listener("ih");
            if (oIh != null)
            {
                oIh.On("REPLAY_BARS_RQ", ReplayBars);
                oIh.On("REPLAY_TRADES_RQ", ReplayTrades);
            }
            string sTick;
            int iTick = oServer.Settings.TryGetValue("tick_ms", out sTick) ? int.Parse(sTick) : 500;
            // Prices advance only on this fixed timer, all instruments in the same step, where the
            // broker's server pushes each quote as the market moves.
            s_oTimer = new Timer(o => Tick(), null, iTick, iTick);
        }

        static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        static string Md5(string s)
        {
            using (MD5 o = MD5.Create())
                return string.Join("-", o.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }

        /// <summary>A user of the users file with the right password; anything else is refused (code 13).</summary>
        static void Login(Session s, Nm rq)
        {
            User u;
            if (s_oUsers.TryGetValue(rq.Get(31003) ?? "", out u) && Md5(u.Password) == rq.Get(30004))
            {
                s.User = u.Name;
                s.Final(rq, 0);
            }
            else
                s.Final(rq, 13);
        }

        static User UserOf(Session s) { User u; return s.User != null && s_oUsers.TryGetValue(s.User, out u) ? u : null; }

        static void LoginInfo(Session s, Nm rq)
        {
            User u = UserOf(s);
            if (u == null) { s.Final(rq, 13); return; }
            s.Item(rq, new Nm().Add(31003, u.Name).Add(59091, "USER_TYPE_TRADER").Add(54013, u.Fcm).Add(54014, u.Ib));
            s.Final(rq);
        }

        static void ListAccounts(Session s, Nm rq)
        {
            User u = UserOf(s);
            if (u == null) { s.Final(rq, 13); return; }
            foreach (string a in u.Accounts)
                s.Item(rq, new Nm().Add(54013, u.Fcm).Add(54014, u.Ib).Add(54008, a));
            s.Final(rq);
        }

        static Nm RefData(Instrument o)
        {
            // The same fixed values are sent for every instrument here, including the two 0.01
            // fields and the type Future, whatever its exchange or symbol, where the broker's
            // server sends each instrument's own reference data.
            return new Nm().Add(10101, o.Exch).Add(10100, o.Sym).Add(54384, "1").Add(54385, "1")
                .Add(54386, "0.01").Add(54387, "0.01").Add(10116, "Future");
        }

        static void PriceRefData(Session s, Nm rq)
        {
            for (int i = 0; i < rq.Count(10101); i++)
            {
                Instrument o;
                if (s_oInstr.TryGetValue(Key(rq.Get(10101, i), rq.Get(10100, i)), out o))
                    s.Item(rq, RefData(o));
                else
                    s.Item(rq, new Nm().Add(10101, rq.Get(10101, i)).Add(10100, rq.Get(10100, i)), 1);
            }
            s.Final(rq);
        }

        static Nm Quote(Instrument o, Nm nm)
        {
            Row r = o.Now;
            // The two fields set to 10 are constants in this stub and are the same in every quote,
            // where the broker's server sends current market values.
            return nm.Add(10101, o.Exch).Add(10100, o.Sym).Add(22, F(r.Bid)).Add(30, "10").Add(25, F(r.Ask)).Add(31, "10")
                .Add(6, F(r.Trade)).Add(178, I(r.Size)).Add(50100, I(r.Ssboe)).Add(50101, "0");
        }

        /// <summary>Images of watches: an instrument's reference data and current quote; other watches start empty.</summary>
        static void Image(Session s, Nm rq)
        {
            if (s.Listener.Name == "md" && rq.Count(10100) > 0)
            {
                Instrument o;
                if (!s_oInstr.TryGetValue(Key(rq.Get(10101), rq.Get(10100)), out o)) { s.Final(rq, 1); return; }
                lock (s_oLock) s.Item(rq, Quote(o, RefData(o)));
            }
            s.Final(rq);
        }

        /// <summary>Next price line of each instrument: quote pushed, resting orders checked.</summary>
        static void Tick()
        {
            lock (s_oLock)
            {
                foreach (Instrument o in s_oInstr.Values)
                {
                    if (o.Rows.Count < 2) continue;
                    // After its last price line an instrument starts again at its first, so the
                    // file replays in a loop; live market data does not repeat this way.
                    o.Pos = (o.Pos + 1) % o.Rows.Count;
                    Listener oMd = s_oServer.Listener("md");
                    if (oMd != null) oMd.Push(Quote(o, new Nm()));
                }
                foreach (Order r in s_oOpen.ToList()) TryFill(r);
            }
        }

        static Nm OrderNm(Order r, string sReportType)
        {
            Nm nm = new Nm().Add(54013, r.Fcm).Add(54014, r.Ib).Add(54008, r.Acct).Add(10101, r.Exch).Add(10100, r.Sym)
                .Add(10300, r.Num).Add(12003, r.Side).Add(12008, r.Type).Add(12004, I(r.Qty)).Add(10306, F(r.Price))
                .Add(12005, r.Duration).Add(54710, r.Entry).Add(10303, r.Status).Add(59087, r.Tag);
            if (sReportType != null) nm.Add(20001, sReportType);
            return nm;
        }

        static void Report(Order r, string sReportType, Nm extra)
        {
            Listener oTs = s_oServer.Listener("ts");
            Nm nm = OrderNm(r, sReportType);
            if (extra != null) foreach (KeyValuePair<int, string> f in extra.Fields) nm.Add(f.Key, f.Value);
            oTs.Push(nm);
            oTs.Push(OrderNm(r, null));
        }

        /// <summary>Orders (market, limit, stop market, stop limit) of the user's own accounts on known instruments.</summary>
        static void SubmitOrder(Session s, Nm rq)
        {
            User u = UserOf(s);
            Instrument o;
            if (u == null || !u.Accounts.Contains(rq.Get(54008))) { s.Final(rq, 13); return; }
            if (!s_oInstr.TryGetValue(Key(rq.Get(10101), rq.Get(10100)), out o)) { s.Final(rq, 1); return; }
            double dPrice, dTrigger;
            double.TryParse(rq.Get(10306), NumberStyles.Float, CultureInfo.InvariantCulture, out dPrice);
            double.TryParse(rq.Get(59085), NumberStyles.Float, CultureInfo.InvariantCulture, out dTrigger);
            Order r = new Order
            {
                Num = I(Interlocked.Increment(ref s_iNextOrder)), Fcm = rq.Get(54013), Ib = rq.Get(54014), Acct = rq.Get(54008),
                Exch = o.Exch, Sym = o.Sym, Side = rq.Get(12003) ?? "B", Type = rq.Get(12008), Duration = rq.Get(12005),
                Entry = rq.Get(54710), Tag = rq.Get(59087) ?? "", Qty = int.Parse(rq.Get(12004) ?? "0", CultureInfo.InvariantCulture),
                Price = dPrice, Trigger = dTrigger, Status = "open"
            };
            s.Final(rq);
            lock (s_oLock)
            {
                Report(r, "REPORT_TYPE_STATUS", null);
                s_oOpen.Add(r);
                TryFill(r);
            }
        }

        /// <summary>Fills an order when the current prices allow it (buys at the ask, sells at the bid).</summary>
        static void TryFill(Order r)
        {
            Row p = s_oInstr[Key(r.Exch, r.Sym)].Now;
            bool bStop = r.Type == "ORDER_TYPE_STOP_MARKET" || r.Type == "ORDER_TYPE_STOP_LIMIT";
            if (bStop && !r.Triggered)
            {
                if (r.Buy ? p.Trade < r.Trigger : p.Trade > r.Trigger) return;
                r.Triggered = true;
                Report(r, "REPORT_TYPE_TRIGGER", null);
            }
            bool bLimit = r.Type == "ORDER_TYPE_LIMIT" || r.Type == "ORDER_TYPE_STOP_LIMIT";
            double dFill = r.Buy ? p.Ask : p.Bid;
            if (bLimit && (r.Buy ? dFill > r.Price : dFill < r.Price)) return;
            s_oOpen.Remove(r);
            r.Status = "complete";
            // Every fill here takes the whole quantity at one price and at once, with no partial
            // fills, which a real broker can report when the market lacks enough size.
            Report(r, "REPORT_TYPE_FILL", new Nm().Add(10307, F(dFill)).Add(10308, I(r.Qty)).Add(10311, I(Interlocked.Increment(ref s_iNextFill)))
                .Add(10304, "0").Add(54054, "FILL_TYPE_FULL"));
            Book(r, dFill);
        }

        /// <summary>Books a fill into the position of the account and instrument, and pushes its PnL.</summary>
        static void Book(Order r, double dFill)
        {
            string sKey = Key(Key(r.Fcm, r.Ib), Key(r.Acct, Key(r.Exch, r.Sym)));
            Position pos;
            if (!s_oPos.TryGetValue(sKey, out pos)) s_oPos[sKey] = pos = new Position();
            int iQty = r.Buy ? r.Qty : -r.Qty;
            if (pos.Net == 0 || Math.Sign(pos.Net) == Math.Sign(iQty))
                pos.Avg = (pos.Avg * Math.Abs(pos.Net) + dFill * Math.Abs(iQty)) / (Math.Abs(pos.Net) + Math.Abs(iQty));
            else
            {
                int iClose = Math.Min(Math.Abs(pos.Net), Math.Abs(iQty));
                pos.Closed += iClose * (dFill - pos.Avg) * Math.Sign(pos.Net);
                if (Math.Abs(iQty) > Math.Abs(pos.Net)) pos.Avg = dFill;
            }
            pos.Net += iQty;
            Listener oPnl = s_oServer.Listener("pnl");
            if (oPnl != null) oPnl.Push(PnlNm(r.Fcm, r.Ib, r.Acct, r.Exch, r.Sym, pos));
        }

        static Nm PnlNm(string sFcm, string sIb, string sAcct, string sExch, string sSym, Position pos)
        {
            double dLast = s_oInstr[Key(sExch, sSym)].Now.Trade;
            double dOpen = pos.Net * (dLast - pos.Avg);
            return new Nm().Add(54013, sFcm).Add(54014, sIb).Add(54008, sAcct).Add(10101, sExch).Add(10100, sSym)
                .Add(54041, I(Math.Max(pos.Net, 0))).Add(54042, I(Math.Max(-pos.Net, 0))).Add(54434, F(pos.Avg))
                .Add(56961, F(dOpen)).Add(56963, F(pos.Closed));
        }

        /// <summary>An account's positions and profit/loss, one item per instrument it holds.</summary>
        static void CalcPnl(Session s, Nm rq)
        {
            User u = UserOf(s);
            if (u == null || !u.Accounts.Contains(rq.Get(54008))) { s.Final(rq, 13); return; }
            string sPrefix = Key(Key(rq.Get(54013), rq.Get(54014)), rq.Get(54008)) + "|";
            lock (s_oLock)
                foreach (KeyValuePair<string, Position> kv in s_oPos.Where(kv => kv.Key.StartsWith(sPrefix)))
                {
                    string[] a = kv.Key.Substring(sPrefix.Length).Split('|');
                    s.Item(rq, PnlNm(rq.Get(54013), rq.Get(54014), rq.Get(54008), a[0], a[1], kv.Value));
                }
            s.Final(rq);
        }

        static IEnumerable<Row> Between(Nm rq, Instrument o)
        {
            int iStart, iEnd;
            int.TryParse(rq.Get(44002), out iStart);
            if (!int.TryParse(rq.Get(44003), out iEnd) || iEnd == 0) iEnd = int.MaxValue;
            return o.Rows.Where(r => r.Ssboe >= iStart && r.Ssboe <= iEnd);
        }

        /// <summary>Minute bars (open, close, high, low, trades, volume) made from the price file's trades.</summary>
        static void ReplayBars(Session s, Nm rq)
        {
            Instrument o;
            if (!s_oInstr.TryGetValue(Key(rq.Get(10101), rq.Get(10100)), out o)) { s.Final(rq, 1); return; }
            int iSecs;
            if (!int.TryParse(rq.Get(19215), out iSecs) || iSecs <= 0) iSecs = 60;
            foreach (IGrouping<int, Row> g in Between(rq, o).GroupBy(r => r.Ssboe / iSecs))
            {
                List<Row> l = g.ToList();
                s.Item(rq, new Nm().Add(10101, o.Exch).Add(10100, o.Sym).Add(19200, "BAR_TYPE_MINUTE")
                    .Add(19100, I((g.Key + 1) * iSecs)).Add(19112, I(iSecs))
                    .Add(19101, F(l.First().Trade)).Add(19101, F(l.Last().Trade)).Add(19101, F(l.Max(r => r.Trade))).Add(19101, F(l.Min(r => r.Trade)))
                    .Add(19109, I(l.Count)).Add(19110, I(l.Sum(r => r.Size))));
            }
            s.Final(rq);
        }

        static void ReplayTrades(Session s, Nm rq)
        {
            Instrument o;
            if (!s_oInstr.TryGetValue(Key(rq.Get(10101), rq.Get(10100)), out o)) { s.Final(rq, 1); return; }
            foreach (Row r in Between(rq, o))
                s.Item(rq, new Nm().Add(10101, o.Exch).Add(10100, o.Sym).Add(6, F(r.Trade)).Add(178, I(r.Size)).Add(50100, I(r.Ssboe)).Add(50101, "0"));
            s.Final(rq);
        }
    }
}
