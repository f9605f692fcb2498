/*
 * Keeps the ordered list of MTColumn objects a grid kind can offer, built from a static definition
 * table. BuildDefinitions runs once per MTColumnListType, and its Def rows are cached in
 * _definitions. Each Reset makes fresh MTColumn objects from those rows, while the copy
 * constructor shares the source's objects. Every access to the instance list goes through _lock,
 * and enumeration returns a snapshot. AddScanColumn creates scan result and scan time columns on
 * demand from IDs built by idScanResult and idScanResultDate, which GetScanNum and
 * GetScanResultNum parse back. SetDefaultView fills a ColumnView from the same rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR
{
    /// <summary>
    /// The catalog of the columns a kind of grid (MTColumnListType) can show, in their default
    /// order, looked up by ID or position. Scan result columns are added while a scan runs.
    /// SetDefaultView gives a grid the view it starts with.
    /// </summary>
    public class MTColumns : IEnumerable<MTColumn>
    {
        /// <summary>
        /// Digits a price column is aligned to when the symbol gives none.
        /// </summary>
        public static int ALIGN_DefaultPriceDigits = 4;

        /// <summary>
        /// SCANRESULTDATE begins with SCANRESULT, so every date ID also passes a
        /// StartsWith(SCANRESULT) test. Code that tells the two apart checks the date prefix first.
        /// </summary>
        private const string SCANRESULT = "SCANRESULT";
        private const string SCANRESULTDATE = "SCANRESULTDATE";

        /// <summary>
        /// Definition columns come in table order, followed by scan columns in the order they were
        /// added.
        /// </summary>
        private readonly List<MTColumn> _columns = new List<MTColumn>();
        /// <summary>
        /// Taken for every read and write of _columns, and held only for the single list operation.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Set only in the constructors. It selects the definition table used by Reset and
        /// SetDefaultView, and AddScanColumn passes it to each new column.
        /// </summary>
        public MTColumnListType ListType { get; private set; }

        /// <summary>
        /// Fills the catalog with new columns for every definition of the type.
        /// </summary>
        public MTColumns(MTColumnListType listType)
        {
            ListType = listType;
            Reset();
        }

        /// <summary>
        /// A copy of another catalog (its scan columns included); the columns are shared.
        /// </summary>
        public MTColumns(MTColumns source)
        {
            // Copies under the source's lock so the snapshot is not taken in the middle of a
            // change. The new object's own lock is not needed yet, because no other code can reach
            // it.
            ListType = source.ListType;
            lock (source._lock) _columns.AddRange(source._columns);
        }

        #region Lookup
        /// <summary>
        /// Reads under the lock. A count taken here can be stale by the time a caller indexes with
        /// it.
        /// </summary>
        public int Count { get { lock (_lock) return _columns.Count; } }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException, as for a List.
        /// </summary>
        public MTColumn this[int index] { get { lock (_lock) return _columns[index]; } }

        /// <summary>
        /// The column with the ID, or null.
        /// </summary>
        public MTColumn this[string id]
        {
            get
            {
                // A null ID returns null without searching. IDs compare by exact, case-sensitive
                // string equality, so "POSCurrent" does not match "POSCURRENT".
                if (id == null) return null;
                lock (_lock) return _columns.FirstOrDefault(X => X.ColumnID == id);
            }
        }

        /// <summary>
        /// Returns -1 when the column is not in this catalog. The comparison uses List.IndexOf
        /// equality on the column objects.
        /// </summary>
        public int IndexOf(MTColumn col)
        {
            lock (_lock) return _columns.IndexOf(col);
        }

        /// <summary>
        /// With no filter, every ID is returned in order. With a filter such as X =&gt;
        /// X.StartsWith("SCANRESULT"), only scan columns are returned, dates included.
        /// </summary>
        public List<string> GetColIDList(Func<string, bool> match = null)
        {
            lock (_lock) return _columns.Select(X => X.ColumnID).Where(X => match == null || match(X)).ToList();
        }

        /// <summary>
        /// Copies the list under the lock and enumerates the copy. A foreach can run while another
        /// thread adds or removes columns, and it sees the list as it was when the loop began.
        /// </summary>
        public IEnumerator<MTColumn> GetEnumerator()
        {
            List<MTColumn> copy;
            lock (_lock) copy = _columns.ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Changing
        /// <summary>
        /// Back to the list type's own columns (scan columns dropped, none marked shown).
        /// </summary>
        public void Reset()
        {
            // Clears and refills under one lock, so readers never see a half-built list. New
            // MTColumn objects are created each time, so references taken before no longer belong
            // to the catalog.
            lock (_lock)
            {
                _columns.Clear();
                foreach (var def in GetDefinitions(ListType))
                    _columns.Add(def.Create(ListType));
            }
        }

        /// <summary>
        /// Removes every column with the ID. Returns true when at least one was removed.
        /// </summary>
        public bool Remove(string id)
        {
            lock (_lock) return _columns.RemoveAll(X => X.ColumnID == id) > 0;
        }

        /// <summary>
        /// Swaps two columns in the order (Level II shows its ask side mirrored).
        /// </summary>
        public void ReverseColumns(string id1, string id2)
        {
            // If either ID is missing, nothing changes. Passing the same ID twice swaps a column
            // with itself and leaves the order as it is.
            lock (_lock)
            {
                int i1 = _columns.FindIndex(X => X.ColumnID == id1);
                int i2 = _columns.FindIndex(X => X.ColumnID == id2);
                if (i1 < 0 || i2 < 0) return;
                MTColumn c = _columns[i1];
                _columns[i1] = _columns[i2];
                _columns[i2] = c;
            }
        }

        /// <summary>
        /// Adds a scan result ("SCANRESULT{scan}_{result}") or result date ("SCANRESULTDATE{scan}")
        /// column unless it is there.
        /// </summary>
        public MTColumn AddScanColumn(string id)
        {
            // Lookup and add happen under one lock, so two callers adding the same ID get the same
            // column object. An existing column is returned unchanged.
            lock (_lock)
            {
                MTColumn col = _columns.FirstOrDefault(X => X.ColumnID == id);
                if (col != null) return col;
                // The date prefix is tested first because date IDs also start with SCANRESULT.
                // Display numbers are one-based: "SCANRESULTDATE1" is named "Scan 2 Time" and
                // "SCANRESULT0_2" is named "Scan Result 3". Any other ID parses to -1 and shows as
                // 0.
                if (id.StartsWith(SCANRESULTDATE))
                    col = new MTColumn(ListType, id, $"Scan {GetScanNum(id) + 1} Time", "Scan Time", "Time", typeof(DateTime));
                else
                    col = new MTColumn(ListType, id, $"Scan Result {GetScanResultNum(id) + 1}", $"Result {GetScanResultNum(id) + 1}", "Res", typeof(string));
                // Appended after the definition columns. A later Reset drops it again.
                _columns.Add(col);
                return col;
            }
        }

        /// <summary>
        /// A new view holding the list type's default columns.
        /// </summary>
        public ColumnView SetDefaultView()
        {
            // Creates a view and fills it through the overload below.
            ColumnView view = new ColumnView();
            SetDefaultView(view);
            return view;
        }

        /// <summary>
        /// Fills the view with the list type's default columns (visible at their default widths),
        /// sorted by none.
        /// </summary>
        public void SetDefaultView(ColumnView view)
        {
            // A null view is ignored.
            if (view == null) return;
            // Existing entries are dropped, so any layout already in the view is replaced.
            view.Columns.Clear();
            // Reads the static definitions rather than this catalog. Scan columns and changes made
            // by Remove or ReverseColumns therefore never reach the default view.
            foreach (var def in GetDefinitions(ListType))
            {
                if (def.InDefaultView)
                    view.Columns.Add(new ColParams(def.ID, def.Width, true));
            }
            // With no sort column and SortFlags.None, the grid starts unsorted.
            view.SortColumn = null;
            view.SortOrder = C1.Win.C1FlexGrid.SortFlags.None;
        }
        #endregion

        #region Scan column IDs
        /// <summary>
        /// idScanResult(0, 2) gives "SCANRESULT0_2", and GetScanNum and GetScanResultNum return 0
        /// and 2 for it.
        /// </summary>
        public static string idScanResult(int scanNum, int resultNum)
        {
            return $"{SCANRESULT}{scanNum}_{resultNum}";
        }

        /// <summary>
        /// idScanResultDate(3) gives "SCANRESULTDATE3". It has no underscore, which
        /// GetScanResultNum relies on to return -1.
        /// </summary>
        public static string idScanResultDate(int scanNum)
        {
            return $"{SCANRESULTDATE}{scanNum}";
        }

        /// <summary>
        /// The scan number in a scan column ID; -1 for other columns.
        /// </summary>
        public static int GetScanNum(string id)
        {
            // Strips whichever prefix applies, then keeps the text before the first underscore.
            // "SCANRESULT4_1" gives 4, "SCANRESULTDATE4" gives 4, and "SCANRESULTX" gives -1
            // because the parse fails.
            if (string.IsNullOrEmpty(id) || !id.StartsWith(SCANRESULT)) return -1;
            string rest = id.StartsWith(SCANRESULTDATE) ? id.Substring(SCANRESULTDATE.Length) : id.Substring(SCANRESULT.Length);
            int us = rest.IndexOf('_');
            if (us >= 0) rest = rest.Substring(0, us);
            int num;
            return int.TryParse(rest, out num) ? num : -1;
        }

        /// <summary>
        /// The result number in a scan result column ID; -1 for other columns (and dates).
        /// </summary>
        public static int GetScanResultNum(string id)
        {
            // Date IDs carry no result number and return -1 at once.
            if (string.IsNullOrEmpty(id) || !id.StartsWith(SCANRESULT) || id.StartsWith(SCANRESULTDATE)) return -1;
            // Parses what follows the first underscore. "SCANRESULT4_12" gives 12, and an ID with
            // no underscore or a non-numeric tail gives -1.
            int us = id.IndexOf('_');
            int num;
            return (us >= 0 && int.TryParse(id.Substring(us + 1), out num)) ? num : -1;
        }
        #endregion

        #region Definitions
        /// <summary>
        /// One row of the static table. ID, the three names, DataType, AlignDigits and ForceSign go
        /// to each MTColumn. Width and InDefaultView are read only by SetDefaultView.
        /// </summary>
        private class Def
        {
            public string ID, Full, Short, Shortest;
            public Type DataType;
            public int? AlignDigits;
            public bool ForceSign;
            public int Width;
            public bool InDefaultView;

            /// <summary>
            /// Makes a new MTColumn on every call, so catalogs built from the same row never share
            /// column objects.
            /// </summary>
            public MTColumn Create(MTColumnListType listType)
            {
                return new MTColumn(listType, ID, Full, Short, Shortest, DataType, AlignDigits, ForceSign);
            }
        }

        /// <summary>
        /// Cache of built tables per list type. It is filled lazily and never cleared, and the
        /// lists are shared by every catalog of a type, so they must not be changed once built.
        /// </summary>
        private static readonly Dictionary<MTColumnListType, List<Def>> _definitions = new Dictionary<MTColumnListType, List<Def>>();

        /// <summary>
        /// Builds and stores under the dictionary lock, so each table is built once even when
        /// several grids start at the same moment.
        /// </summary>
        private static List<Def> GetDefinitions(MTColumnListType listType)
        {
            lock (_definitions)
            {
                List<Def> list;
                if (!_definitions.TryGetValue(listType, out list))
                {
                    list = BuildDefinitions(listType);
                    _definitions[listType] = list;
                }
                return list;
            }
        }

        /// <summary>
        /// Appends without checking for a duplicate ID. By default a column is 60 wide, outside the
        /// default view, with no alignment digits and no forced sign.
        /// </summary>
        private static void D(List<Def> list, string id, string full, string shortName, string shortest, Type type, int width = 60, bool inDefault = false, int? alignDigits = null, bool forceSign = false)
        {
            list.Add(new Def { ID = id, Full = full, Short = shortName, Shortest = shortest, DataType = type, Width = width, InDefaultView = inDefault, AlignDigits = alignDigits, ForceSign = forceSign });
        }

        /// <summary>
        /// Columns given only by ID take the ID as their name.
        /// </summary>
        private static void Ids(List<Def> list, Type type, params string[] ids)
        {
            // Skips IDs already in the list, so an Ids call after the D calls never adds a second
            // entry. New entries are 60 wide and outside the default view.
            foreach (string id in ids)
                if (!list.Exists(X => X.ID == id)) D(list, id, id, id, id, type);
        }

        /// <summary>
        /// Returns a new list per call, so list types that share a case label get equal but
        /// separate tables. A type with no case gets an empty catalog and an empty default view.
        /// </summary>
        private static List<Def> BuildDefinitions(MTColumnListType listType)
        {
            var l = new List<Def>();
            Type dbl = typeof(double), str = typeof(string), lng = typeof(long), dt = typeof(DateTime), img = typeof(System.Drawing.Image);
            switch (listType)
            {
                // Quotes, IndexPanel and Imbalances share one table. Its default view holds
                // SYMBOL, LAST, CHANGE, CHANGEPT, BID, ASK, VOLUME, HIGH, LOW and QUOTETIME.
                case MTColumnListType.Quotes:
                case MTColumnListType.IndexPanel:
                case MTColumnListType.Imbalances:
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 80, true);
                    D(l, "NAME", "Company Name", "Name", "Name", str, 140);
                    // The value of ALIGN_DefaultPriceDigits is copied into the Def when the table
                    // is built. Changing it later does not alter tables already cached.
                    D(l, "LAST", "Last", "Last", "Last", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    // CHANGE aligns to the price digits and forces a sign, so gains and losses
                    // both show a sign.
                    D(l, "CHANGE", "Change", "Chg", "Chg", dbl, 55, true, ALIGN_DefaultPriceDigits, true);
                    // Percent columns align to 2 digits and force a sign.
                    D(l, "CHANGEPT", "Change %", "Chg %", "%", dbl, 50, true, 2, true);
                    D(l, "BID", "Bid", "Bid", "Bid", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "ASK", "Ask", "Ask", "Ask", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "BIDSIZE", "Bid Size", "B Size", "BSz", dbl);
                    D(l, "ASKSIZE", "Ask Size", "A Size", "ASz", dbl);
                    D(l, "MIDPOINT", "Midpoint", "Mid", "Mid", dbl, 60, false, ALIGN_DefaultPriceDigits);
                    D(l, "SPREAD", "Spread", "Sprd", "Sprd", dbl);
                    D(l, "SPREADPT", "Spread %", "Sprd %", "Sp%", dbl);
                    D(l, "LASTVOL", "Last Size", "L Size", "LSz", dbl);
                    D(l, "VOLUME", "Volume", "Volume", "Vol", lng, 70, true);
                    D(l, "VOLUME24", "Volume 24 Hour", "Vol 24h", "V24", lng);
                    D(l, "AVGVOL", "Average Volume", "Avg Vol", "AVol", lng);
                    D(l, "PREVVOL", "Previous Volume", "Prev Vol", "PVol", lng);
                    D(l, "VOLPT", "Volume % of Average", "Vol %", "V%", dbl);
                    D(l, "AVGTRADE", "Average Trade", "Avg Trd", "ATrd", dbl);
                    D(l, "NUMTRADES", "Number of Trades", "# Trades", "#T", lng);
                    D(l, "OPEN", "Open", "Open", "Open", dbl, 60, false, ALIGN_DefaultPriceDigits);
                    D(l, "HIGH", "High", "High", "High", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "LOW", "Low", "Low", "Low", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "PREVCLOSE", "Previous Close", "Prev Cl", "PCl", dbl, 60, false, ALIGN_DefaultPriceDigits);
                    D(l, "PREVDAYHIGH", "Previous Day High", "Prev Hi", "PHi", dbl);
                    D(l, "PREVDAYLOW", "Previous Day Low", "Prev Lo", "PLo", dbl);
                    D(l, "CHANGEOP", "Change from Open", "Chg Op", "ChO", dbl, 55, false, ALIGN_DefaultPriceDigits, true);
                    D(l, "CHANGEOPPT", "Change from Open %", "Chg Op %", "ChO%", dbl, 50, false, 2, true);
                    D(l, "OPENTOHIGH", "Open to High", "Op-Hi", "O-H", dbl);
                    D(l, "OPENTOLOW", "Open to Low", "Op-Lo", "O-L", dbl);
                    D(l, "GAP", "Gap", "Gap", "Gap", dbl, 55, false, ALIGN_DefaultPriceDigits, true);
                    D(l, "GAPPT", "Gap %", "Gap %", "G%", dbl, 50, false, 2, true);
                    D(l, "CHANGEHIGHPT", "Change from High %", "Chg Hi %", "CH%", dbl);
                    D(l, "CHANGELOWPT", "Change from Low %", "Chg Lo %", "CL%", dbl);
                    D(l, "DAYRANGE", "Day Range", "Range", "Rng", dbl);
                    D(l, "DAYRANGEPT", "Day Range Position %", "Range %", "Rg%", dbl);
                    D(l, "PREVDAYRANGE", "Previous Day Range", "Prev Rng", "PRg", dbl);
                    D(l, "HIGH52W", "52 Week High", "52W Hi", "52H", dbl);
                    D(l, "LOW52W", "52 Week Low", "52W Lo", "52L", dbl);
                    D(l, "RANGE52", "52 Week Range", "52W Rng", "52R", dbl);
                    D(l, "RANGE52PT", "52 Week Range Position %", "52W Rng %", "52%", dbl);
                    D(l, "CHANGEHIGH52PT", "Change from 52 Week High %", "Chg 52H %", "C52H", dbl);
                    D(l, "CHANGELOW52PT", "Change from 52 Week Low %", "Chg 52L %", "C52L", dbl);
                    D(l, "HIGHLOWCOUNT", "New High/Low Count", "Hi/Lo Cnt", "HL#", lng);
                    D(l, "HIGHLOWCOUNTREPEAT", "New High/Low Count (Repeats)", "Hi/Lo Rpt", "HLR", lng);
                    D(l, "HIGHTOTALCOUNT", "New High Count", "Hi Cnt", "H#", lng);
                    D(l, "HIGHTOTALCOUNTREPEAT", "New High Count (Repeats)", "Hi Rpt", "HR", lng);
                    D(l, "LOWTOTALCOUNT", "New Low Count", "Lo Cnt", "L#", lng);
                    D(l, "LOWTOTALCOUNTREPEAT", "New Low Count (Repeats)", "Lo Rpt", "LR", lng);
                    D(l, "VWAP", "VWAP", "VWAP", "VWAP", dbl);
                    D(l, "QUOTETIME", "Quote Time", "Time", "Time", dt, 70, true);
                    D(l, "QUOTEDATE", "Quote Date", "Date", "Date", dt);
                    D(l, "TICK", "Tick", "Tick", "T", str, 20);
                    D(l, "EXCHANGE", "Exchange", "Exch", "Ex", str, 40);
                    D(l, "MKTCAP", "Market Cap", "Mkt Cap", "MCap", dbl);
                    D(l, "OUTSTANDING", "Shares Outstanding", "Outstanding", "Out", dbl);
                    D(l, "FLOAT", "Float", "Float", "Flt", dbl);
                    D(l, "TURNOVER", "Turnover", "Turnover", "TO", dbl);
                    D(l, "TURNOVERPT", "Turnover %", "TO %", "TO%", dbl);
                    D(l, "PE", "P/E Ratio", "P/E", "PE", dbl);
                    D(l, "EARN", "Earnings", "Earn", "Ern", dbl);
                    D(l, "DIVIDEND", "Dividend", "Div", "Div", dbl);
                    D(l, "YIELD", "Yield %", "Yield", "Yld", dbl);
                    D(l, "YIELDCOST", "Yield on Cost %", "Yld Cost", "YC", dbl);
                    D(l, "EXDIVDATE", "Ex-Dividend Date", "Ex-Div", "ExD", dt);
                    D(l, "OPENINTEREST", "Open Interest", "Open Int", "OI", lng);
                    D(l, "VOLATILITY", "Volatility", "Vola", "IV", dbl);
                    D(l, "TIMEVALUE", "Time Value", "Time Val", "TV", dbl);
                    D(l, "TIMEVALUEPT", "Time Value %", "TV %", "TV%", dbl);
                    D(l, "DELTA", "Delta", "Delta", "D", dbl);
                    D(l, "GAMMA", "Gamma", "Gamma", "G", dbl);
                    D(l, "THETA", "Theta", "Theta", "T", dbl);
                    D(l, "VEGA", "Vega", "Vega", "V", dbl);
                    D(l, "RHO", "Rho", "Rho", "R", dbl);
                    D(l, "LULDHIGH", "LULD High", "LULD Hi", "LUH", dbl);
                    D(l, "LULDLOW", "LULD Low", "LULD Lo", "LUL", dbl);
                    D(l, "CHLULDHIGH", "Change to LULD High", "Chg LULD Hi", "CLH", dbl);
                    D(l, "CHLULDLOW", "Change to LULD Low", "Chg LULD Lo", "CLL", dbl);
                    D(l, "QUANTITY", "Quantity", "Qty", "Qty", dbl);
                    D(l, "PAID", "Price Paid", "Paid", "Pd", dbl);
                    D(l, "PURCHASEDATE", "Purchase Date", "Purchased", "PDt", dt);
                    D(l, "TOTALCOST", "Total Cost", "Cost", "Cst", dbl);
                    D(l, "VALUE", "Value", "Value", "Val", dbl);
                    // These dollar columns force a sign but set no alignment digits.
                    D(l, "CHANGEDLR", "Change $", "Chg $", "C$", dbl, 60, false, null, true);
                    D(l, "GAINDLR", "Gain $", "Gain $", "G$", dbl, 60, false, null, true);
                    D(l, "GAINPT", "Gain %", "Gain %", "G%", dbl, 50, false, 2, true);
                    D(l, "PORTpt", "Portfolio %", "Port %", "P%", dbl);
                    D(l, "NOTE", "Note", "Note", "Note", str, 120);
                    // PRESSURE, QUOTETREND and CHART are typed as images.
                    D(l, "PRESSURE", "Buy/Sell Pressure", "Pressure", "Prs", img, 60);
                    D(l, "QUOTETREND", "Quote Trend", "Trend", "Trd", img, 60);
                    D(l, "CHART", "Inline Chart", "Chart", "Cht", img, 120);
                    D(l, "ZVR", "Relative Volume (ZVR)", "ZVR", "ZVR", dbl);
                    D(l, "SHORTABLE", "Shortable", "Short", "Sh", str, 40);
                    D(l, "STATUS", "Status", "Status", "St", str, 50);
                    D(l, "ROWNUM", "Row Number", "#", "#", lng, 30);
                    D(l, "SEPARATOR", "Separator", "|", "|", str, 6);
                    D(l, "IMB_SIDE", "Imbalance Side", "Imb Side", "IS", str, 30);
                    D(l, "IMB_EXCHANGE", "Imbalance Exchange", "Imb Exch", "IE", str, 40);
                    // IMB_TOTIMB is typed double?, unlike the other numeric imbalance columns.
                    D(l, "IMB_TOTIMB", "Total Imbalance", "Tot Imb", "TI", typeof(double?));
                    D(l, "IMB_MATCHVOL", "Matched Volume", "Match Vol", "MV", lng);
                    D(l, "IMB_INDPRICE", "Indicative Price", "Ind Price", "IP", dbl);
                    D(l, "IMB_INDCHANGE", "Indicative Change", "Ind Chg", "IC", dbl);
                    D(l, "IMB_CLOSCLR", "Closing Clearing Price", "Close Clr", "CC", dbl);
                    D(l, "IMB_BOOKCLR", "Book Clearing Price", "Book Clr", "BC", dbl);
                    D(l, "IMB_FILINGPR", "Far Indicative Price", "Far Price", "FP", dbl);
                    D(l, "IMB_TIMESTAMP", "Imbalance Time", "Imb Time", "IT", dt);
                    break;

                // Every raw data column is in the default view, with date before time.
                case MTColumnListType.RawData:
                    D(l, "QUOTEDATE", "Date", "Date", "Date", dt, 70, true);
                    D(l, "QUOTETIME", "Time", "Time", "Time", dt, 80, true);
                    D(l, "LAST", "Price", "Price", "Prc", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "VOLUME", "Volume", "Volume", "Vol", lng, 60, true);
                    D(l, "BID", "Bid", "Bid", "Bid", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "ASK", "Ask", "Ask", "Ask", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "EXCHANGE", "Exchange", "Exch", "Ex", str, 40, true);
                    break;

                // Every column is in the default view. The LAST ID is named "Close" here, so the
                // same ID means different labels in different list types.
                case MTColumnListType.HistData:
                    D(l, "QUOTEDATE", "Date", "Date", "Date", dt, 80, true);
                    D(l, "OPEN", "Open", "Open", "Open", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "HIGH", "High", "High", "High", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "LOW", "Low", "Low", "Low", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "LAST", "Close", "Close", "Cl", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "VOLUME", "Volume", "Volume", "Vol", lng, 70, true);
                    D(l, "EVENTS", "Events", "Events", "Ev", str, 120, true);
                    break;

                // Bid columns, then the separator, then ask columns in the same order, so
                // ReverseColumns can swap matching pairs. The default view shows MMID, price and
                // size on each side with the separator between.
                case MTColumnListType.LevelII:
                    D(l, "BIDMMID", "Bid Market Maker", "MMID", "MM", str, 50, true);
                    D(l, "BID", "Bid", "Bid", "Bid", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "BIDSIZE", "Bid Size", "Size", "Sz", dbl, 50, true);
                    D(l, "BIDNUM", "Bid Orders", "#", "#", lng, 30);
                    D(l, "BIDTIME", "Bid Time", "Time", "Tm", dt, 60);
                    D(l, "BIDVOLDLR", "Bid Volume $", "Vol $", "V$", dbl, 60);
                    D(l, "BIDTICK", "Bid Tick", "Tick", "T", str, 20);
                    D(l, "SEPARATOR", "Separator", "|", "|", str, 6, true);
                    D(l, "ASKMMID", "Ask Market Maker", "MMID", "MM", str, 50, true);
                    D(l, "ASK", "Ask", "Ask", "Ask", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "ASKSIZE", "Ask Size", "Size", "Sz", dbl, 50, true);
                    D(l, "ASKNUM", "Ask Orders", "#", "#", lng, 30);
                    D(l, "ASKTIME", "Ask Time", "Time", "Tm", dt, 60);
                    D(l, "ASKVOLDLR", "Ask Volume $", "Vol $", "V$", dbl, 60);
                    D(l, "ASKTICK", "Ask Tick", "Tick", "T", str, 20);
                    break;

                // The default view holds NEWSAGE, TIMESTAMP, SYMBOLS, HEADLINE and SOURCE. SYMBOL,
                // READ, RECEIVED and URL are listed but hidden.
                case MTColumnListType.News:
                    D(l, "NEWSAGE", "Age", "Age", "Age", str, 20, true);
                    D(l, "READ", "Read", "Read", "Rd", typeof(bool), 20);
                    D(l, "TIMESTAMP", "Date/Time", "Time", "Tm", dt, 110, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 60);
                    D(l, "SYMBOLS", "Symbols", "Symbols", "Syms", str, 80, true);
                    D(l, "HEADLINE", "Headline", "Headline", "Hdl", str, 400, true);
                    D(l, "SOURCE", "Source", "Source", "Src", str, 60, true);
                    D(l, "RECEIVED", "Received", "Recv", "Rcv", dt, 110);
                    D(l, "URL", "Link", "Link", "URL", str, 80);
                    break;

                // TREEBASE has empty short names and sits in the default view next to SYMBOL. The
                // Greek columns are listed but hidden.
                case MTColumnListType.OptionChain:
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 120, true);
                    D(l, "TREEBASE", "Tree", "", "", str, 20, true);
                    D(l, "LAST", "Last", "Last", "Last", dbl, 55, true, ALIGN_DefaultPriceDigits);
                    D(l, "CHANGE", "Change", "Chg", "Chg", dbl, 50, true, ALIGN_DefaultPriceDigits, true);
                    D(l, "BID", "Bid", "Bid", "Bid", dbl, 55, true, ALIGN_DefaultPriceDigits);
                    D(l, "ASK", "Ask", "Ask", "Ask", dbl, 55, true, ALIGN_DefaultPriceDigits);
                    D(l, "VOLUME", "Volume", "Volume", "Vol", lng, 55, true);
                    D(l, "OPENINTEREST", "Open Interest", "Open Int", "OI", lng, 55, true);
                    D(l, "VOLATILITY", "Volatility", "Vola", "IV", dbl);
                    D(l, "TIMEVALUE", "Time Value", "Time Val", "TV", dbl);
                    D(l, "DELTA", "Delta", "Delta", "D", dbl);
                    D(l, "GAMMA", "Gamma", "Gamma", "G", dbl);
                    D(l, "THETA", "Theta", "Theta", "T", dbl);
                    D(l, "VEGA", "Vega", "Vega", "V", dbl);
                    D(l, "RHO", "Rho", "Rho", "R", dbl);
                    D(l, "INOUTOFMONEY", "In/Out of the Money", "ITM/OTM", "M", dbl);
                    break;

                // The ten columns defined here are all in the default view.
                case MTColumnListType.OptionRisk:
                    D(l, "RowChecked", "Include", "", "", typeof(bool), 20, true);
                    D(l, "COMMAND", "Command", "", "", str, 20, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 55, true);
                    D(l, "BUYSELL", "Buy/Sell", "B/S", "B/S", str, 80, true);
                    D(l, "CALLPUT", "Call/Put", "C/P", "C/P", str, 80, true);
                    D(l, "STRIKEPRICE", "Strike", "Strike", "Str", dbl, 70, true);
                    D(l, "EXPDATE", "Expiration", "Exp", "Exp", dt, 110, true);
                    D(l, "QUANTITY", "Quantity", "Qty", "Qty", dbl, 80, true);
                    D(l, "PRICE", "Price", "Price", "Prc", dbl, 70, true);
                    D(l, "TRD_COMMAND", "Trade", "", "", str, 20, true);
                    // Quote columns added this way take their ID as every name, so DELTA shows
                    // "DELTA" rather than "Delta".
                    Ids(l, dbl, "LAST", "BID", "ASK", "CHANGE", "VOLATILITY", "DELTA", "GAMMA", "THETA", "VEGA", "RHO");
                    Ids(l, img, "CHART", "PRESSURE", "QUOTETREND");
                    break;

                // The three transaction lists share one table. The order columns come first, and
                // the quote columns added by Ids follow, outside the default view.
                case MTColumnListType.TradeTransactions:
                case MTColumnListType.TradeTransEdit:
                case MTColumnListType.TradeAdminTransactions:
                    D(l, "TREEBASE", "Tree", "", "", str, 20, true);
                    D(l, "COMMAND", "Command", "", "", str, 20, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 70, true);
                    D(l, "ACTION", "Action", "Action", "Act", str, 50, true);
                    D(l, "QUANTITY", "Quantity", "Qty", "Qty", dbl, 60, true);
                    D(l, "ORDERTYPE", "Order Type", "Type", "Typ", str, 60, true);
                    D(l, "LIMITPRICE", "Limit Price", "Limit", "Lmt", dbl, 60, true);
                    D(l, "STOPPRICE", "Stop Price", "Stop", "Stp", dbl, 60, true);
                    D(l, "TIF", "Time in Force", "TIF", "TIF", str, 40, true);
                    D(l, "STATUS", "Status", "Status", "St", str, 70, true);
                    D(l, "FILLS", "Fills", "Fills", "Fl", str, 80, true);
                    D(l, "REMAININGQTY", "Remaining Quantity", "Remain", "Rem", dbl, 60);
                    D(l, "VALUE", "Value", "Value", "Val", dbl, 70);
                    D(l, "ORDERDATE", "Order Date", "Ordered", "Ord", dt, 110, true);
                    D(l, "FILLDATE", "Fill Date", "Filled", "Fil", dt, 110);
                    D(l, "CANCELDATE", "Cancel Date", "Canceled", "Cxl", dt, 110);
                    D(l, "TIFDATE", "TIF Date", "TIF Date", "TD", dt, 80);
                    D(l, "ORDERID", "Order ID", "Order", "ID", str, 80);
                    D(l, "ROUTING", "Routing", "Route", "Rt", str, 60);
                    D(l, "CONDITION", "Condition", "Cond", "Cnd", str, 60);
                    D(l, "SPINSTRUCTIONS", "Special Instructions", "Sp Inst", "SI", str, 60);
                    D(l, "POSQTY", "Position Quantity", "Pos Qty", "PQ", dbl, 60, true);
                    D(l, "POSPAID", "Position Paid", "Pos Paid", "PP", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "ROWNUM", "Row Number", "#", "#", lng, 30);
                    Ids(l, dbl, "BID", "ASK", "LAST", "MIDPOINT", "CHANGE", "CHANGEPT", "HIGH", "LOW");
                    Ids(l, lng, "VOLUME");
                    break;

                // Mixed-case IDs such as "POSCurrent" and "POSDaySTartQTY" are matched exactly as
                // written, because the indexer is case-sensitive.
                case MTColumnListType.TradePositions:
                case MTColumnListType.TradeAdminPositions:
                    D(l, "TREEBASE", "Tree", "", "", str, 20, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 70, true);
                    D(l, "POSCurrent", "Position", "Pos", "Pos", dbl, 60, true);
                    D(l, "POSPending", "Pending", "Pend", "Pnd", dbl, 60);
                    D(l, "POSBought", "Bought", "Bought", "B", dbl, 60);
                    D(l, "POSSold", "Sold", "Sold", "S", dbl, 60);
                    D(l, "POSDaySTartQTY", "Day Start Quantity", "Start Qty", "SQ", dbl, 60);
                    D(l, "PAID", "Price Paid", "Paid", "Pd", dbl, 60, true);
                    D(l, "LAST", "Last", "Last", "Last", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "VALUE", "Value", "Value", "Val", dbl, 70, true);
                    D(l, "POSRealizedPL", "Realized P/L", "Real P/L", "RPL", dbl, 70, true, null, true);
                    D(l, "POSUnrealizedPL", "Unrealized P/L", "Unreal P/L", "UPL", dbl, 70, true, null, true);
                    D(l, "POSUnrealizedPLShare", "Unrealized P/L per Share", "UPL/Sh", "UPS", dbl, 60);
                    D(l, "POSTotalPL", "Total P/L", "Tot P/L", "TPL", dbl, 70, true, null, true);
                    D(l, "RealizedGAINDLR", "Realized Gain $", "R Gain $", "RG$", dbl, 70);
                    D(l, "UnrealizedGAINDLR", "Unrealized Gain $", "U Gain $", "UG$", dbl, 70);
                    D(l, "UnrealizedGAINPT", "Unrealized Gain %", "U Gain %", "UG%", dbl, 60);
                    Ids(l, dbl, "BID", "ASK", "CHANGE", "CHANGEPT", "HIGH", "LOW");
                    break;

                // Every name of a TA_ column is the ID without its first three characters, so
                // "TA_TotalBP" shows "TotalBP" at all three lengths.
                case MTColumnListType.TradeAdminAccounts:
                    D(l, "BROKER", "Broker", "Broker", "Brk", str, 70, true);
                    D(l, "ACCOUNTID", "Account ID", "Account", "Acct", str, 80, true);
                    D(l, "ACCOUNTNAME", "Account Name", "Name", "Name", str, 100, true);
                    foreach (string id in new[] { "TA_TotalBP", "TA_AvailBP", "TA_UsedBP", "TA_Equity", "TA_EquityRPNL", "TA_RPNL", "TA_PosExp", "TA_PosExpLong", "TA_PosExpShort", "TA_OrdExp", "TA_CombExp" })
                        D(l, id, id.Substring(3), id.Substring(3), id.Substring(3), dbl, 70, true);
                    // Same naming as above, at width 60 instead of 70.
                    foreach (string id in new[] { "TA_OpenShLong", "TA_OpenShShort", "TA_OpenShTotal" })
                        D(l, id, id.Substring(3), id.Substring(3), id.Substring(3), dbl, 60, true);
                    D(l, "MAINTREQUIREMENT", "Maintenance Requirement", "Maint Req", "MR", dbl, 60);
                    break;

                // TradeLog, AlertLog and HLScroller share one log table. The default view holds
                // time, symbol, description and price.
                case MTColumnListType.TradeLog:
                case MTColumnListType.AlertLog:
                case MTColumnListType.HLScroller:
                    D(l, "LOGDATE", "Date/Time", "Time", "Tm", dt, 110, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 60, true);
                    D(l, "TRADEDESC", "Description", "Desc", "Dsc", str, 250, true);
                    D(l, "PRICE", "Price", "Price", "Prc", dbl, 60, true);
                    D(l, "TRIGGERVALUE", "Trigger Value", "Trigger", "Trg", dbl, 60);
                    D(l, "ACTIVITY", "Activity", "Activity", "Act", str, 80);
                    break;

                // All seven columns are in the default view. IQXPON is a 24-wide bool column whose
                // names, other than the full name, are empty.
                case MTColumnListType.IQXP:
                    D(l, "IQXPON", "On", "", "", typeof(bool), 24, true);
                    D(l, "IQXPSYM", "Symbol", "Symbol", "Sym", str, 60, true);
                    D(l, "IQXPVOL", "Volume", "Volume", "Vol", lng, 70, true);
                    D(l, "IQXPBID", "Bid Volume", "Bid Vol", "BV", lng, 70, true);
                    D(l, "IQXPASK", "Ask Volume", "Ask Vol", "AV", lng, 70, true);
                    D(l, "IQXPMID", "Mid Volume", "Mid Vol", "MV", lng, 70, true);
                    D(l, "IQXPTOT", "Total", "Total", "Tot", lng, 70, true);
                    break;

                // The five defined columns are in the default view, and the quote columns added by
                // Ids are hidden.
                case MTColumnListType.IQXPTicks:
                    D(l, "TIMESTAMPDT", "Time", "Time", "Tm", dt, 80, true);
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 60, true);
                    D(l, "LAST", "Last", "Last", "Last", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "LASTVOL", "Size", "Size", "Sz", dbl, 50, true);
                    D(l, "IQXPTICKDIR", "Tick", "Tick", "T", str, 20, true);
                    Ids(l, dbl, "BID", "ASK", "CHANGE", "CHANGEPT", "HIGH", "LOW");
                    Ids(l, lng, "VOLUME");
                    break;

                // All six columns come from Ids, so each is named by its ID and is 60 wide.
                case MTColumnListType.DOM:
                    Ids(l, dbl, "BIDORDERS", "BIDS", "PRICES", "ASKS", "ASKORDERS", "VOLUME");
                    // Ids leaves InDefaultView false, so this loop turns it on for every DOM
                    // column.
                    foreach (var d in l) d.InDefaultView = true;
                    break;

                // All five columns are in the default view.
                case MTColumnListType.PortEditSimple:
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 80, true);
                    D(l, "QUANTITY", "Quantity", "Qty", "Qty", dbl, 60, true);
                    D(l, "PAID", "Price Paid", "Paid", "Pd", dbl, 60, true);
                    D(l, "PURCHASEDATE", "Purchase Date", "Purchased", "PDt", dt, 80, true);
                    D(l, "NOTE", "Note", "Note", "Note", str, 150, true);
                    break;

                // Only the base columns are listed here. Scan result and scan time columns are
                // added to each catalog by AddScanColumn while a scan runs.
                case MTColumnListType.Scan:
                    D(l, "SYMBOL", "Symbol", "Symbol", "Sym", str, 70, true);
                    D(l, "LAST", "Last", "Last", "Last", dbl, 60, true, ALIGN_DefaultPriceDigits);
                    D(l, "CHANGEPT", "Change %", "Chg %", "%", dbl, 50, true, 2, true);
                    break;

                // List types without a case get no columns.
                default:
                    break;
            }
            // The list is stored by GetDefinitions and reused for every later Reset and
            // SetDefaultView of this type.
            return l;
        }
        #endregion
    }
}
