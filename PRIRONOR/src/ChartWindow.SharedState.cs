/*
 * Holds the static state that every ChartWindow shares, along with small data types and helpers
 * for trade capsules, trade beads, fills and text clicks. The shared state includes a lock object,
 * a string-keyed map of capsule positions and a string-keyed map of trade bead arrays. It also
 * includes cursors built from resources and a map of shown charts. Instance helpers test capsules
 * against the order being dragged and give confirmed order IDs to capsules that stand in for
 * market order children. Other helpers decide whether a click starts fixed-font text and write
 * display-formatted prices into JSON.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using PRIRONOR.RScriptBase;

using PRIRONOR.Config;

using Newtonsoft.Json.Linq;

using RegWin;

using Microsoft.Win32;
using WebSocketMT = WebSocketSharp;
using Newtonsoft.Json;


namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region capsulePositioning
        /// <summary>
        /// Static, so one lock object exists for the whole process and is shared by every
        /// ChartWindow instance.
        /// </summary>
        static public object gCapPositionLock = new object();
        public struct CapPositionRecord
        {
            public double X;
            public DateTime DT;

            public CapPositionRecord(double x, DateTime dt)
            {
                X = x;
                DT = dt;
            }
        }

        /// <summary>
        /// Static and string-keyed, so each stored X/time pair is visible to every window; the lock
        /// above is only effective where callers take it.
        /// </summary>
        static public SerializableDictionary<string, CapPositionRecord> gCapPosition = new SerializableDictionary<string, CapPositionRecord>();
        #endregion

        #region clipboard JSONstring for pasting into Slack or whereoever
        // deciding on how many digits and how to format are open questions,
        // and depend on who is listening. So there is client configuration here.
        private static int JSONPasteClientOrderID = 137548276;
        #endregion

        /// <summary>
        /// These cursors are created once, when the class is first used, by passing resource bytes
        /// to WinAPI.GetCursorANI; every window reuses the same Cursor objects.
        /// </summary>
        public static Cursor BuyCursor = WinAPI.GetCursorANI(Properties.Resources.buycursor);
        public static Cursor SellCursor = WinAPI.GetCursorANI(Properties.Resources.sellcursor);
        public static Cursor EmptyCursor = WinAPI.GetCursorANI(Properties.Resources.empty);

        [Serializable]
        public struct TradeBead
        {
            /// <summary>
            /// Price is compared by exact equality with CurrentTradeBeadDragY to find the bead
            /// being dragged.
            /// </summary>
            public double Price;
            public Rectangle Touch;
        }

        /// <summary>
        /// Holds one array of beads per string key, shared by all windows.
        /// </summary>
        public static SafeSerializableDictionary<string, TradeBead[]> SharedTradeBeads = new SafeSerializableDictionary<string, TradeBead[]>();
        /// <summary>
        /// -1 means no item has been recorded as removed yet.
        /// </summary>
        private static int LastRemovedItem = -1;
        private static DateTime LastRemovedItemDT = DateTime.Now;

        private static BandwidthQueue _gdiErrorQueue = new BandwidthQueue(60, false);
        private static int CGCount = 0;
        private static int CGMany = 1000;

        public class ChartShown
        {
            public int InstanceID;
            public string Symbol;
        }
        private static Dictionary<int, ChartShown> ShowingCharts = new Dictionary<int, ChartShown>();

        internal static ChartFillImage TradeFilledImage = ChartFillImage.Arrow;

        /// <summary>
        /// Makes sure that the market order (clientorderidnegative) tradecapsule has the correct orderid once the market order arrives.
        /// </summary>
        private void MatchFakeChildOrderIDs(List<PRIRONOR.Trading.MTTradeTransaction> TList)
        {
            // Visits each confirmed order against each capsule, so the work grows with orders ×
            // capsules × child pairs.
            foreach (var responseOrder in TList)
            {
                foreach (TradeCapsule capsule in VTR.TradeCapsuleList)
                {
                    if (capsule.FakeTransaction == null)
                        continue;
                    var fakeTransaction = (PRIRONOR.Trading.MTTradeTransaction)capsule.FakeTransaction;
                    // Parents with no children on either side cannot be paired, so they are
                    // skipped.
                    if (fakeTransaction.ChildTransactions == null || fakeTransaction.ChildTransactions.Count == 0)
                        continue;
                    if (responseOrder.ChildTransactions == null || responseOrder.ChildTransactions.Count == 0)
                        continue;

                    foreach (var fakechild in fakeTransaction.AllChildTransactions)
                    {
                        foreach (var responseChild in responseOrder.AllChildTransactions)
                        {
                            // A pair matches on equal order type plus any equality between a set
                            // (non-zero) limit or stop price and either price of the confirmed
                            // child, including crossed limit/stop comparisons; unset prices never
                            // match.
                            if (fakechild.OrderType == responseChild.OrderType &&
                                ((fakechild.LimitPrice != 0 && (fakechild.LimitPrice == responseChild.LimitPrice || fakechild.LimitPrice == responseChild.StopPrice)) ||
                                 (fakechild.StopPrice != 0 && (fakechild.StopPrice == responseChild.StopPrice || fakechild.StopPrice == responseChild.LimitPrice))))
                            {
                                var child = fakechild;
                                // The capsule that gets updated is the one whose FakeTransaction
                                // is this same child object, found by reference, not the outer
                                // capsule being scanned. If no such capsule exists, nothing
                                // changes. Example: a fake child with limit 1.2345 and stop 0
                                // matches a confirmed child of the same type with limit 0 and stop
                                // 1.2345, and that confirmed child's OrderID is copied.
                                int index = VTR.TradeCapsuleList.FindIndex(a => a.FakeTransaction != null && (object)a.FakeTransaction == (object)child);
                                if (index > -1)
                                    VTR.TradeCapsuleList[index].OrderID = responseChild.OrderID;
                            }
                        }
                    }
                }
            }
        }


        protected enum SyncType
        {
            All,
            Period,
            PeriodChartType,
            Frequency,
            Indicators,
            ChartType,
            ColorSets,
            WindowSize
        }

        private bool IsAlertDrawItem(ChartDrawItem item)
        {
            // An item counts here only when its type can be an alert and its IsAlert flag is set.
            return TypeCanBeAnAlert(item) && (item.Flags & PRIRONOR.StoredData.DrawItemFlags.IsAlert) != 0;
        }

        /// <summary>
        /// Uses exact double equality, so a bead only counts as dragged when its price is the very
        /// value stored for the drag.
        /// </summary>
        private bool IsDraggedTradeBead(TradeBead bead)
        {
            return bead.Price == CurrentTradeBeadDragY;
        }

        private void CaptureMainChartMouse(object state)
        {
            // The unused state parameter lets this be passed wherever a callback taking an object
            // is expected.
            mainChart.Capture = true;
        }
        private void RecaptureMainChartMouse(object state)
        {
            mainChart.Capture = true;
        }
        private bool IsClientOldCopyOfDraggedOrder(TradeCapsule cap)
        {
            // True only when the capsule has the dragged order's ID and is both an old copy and
            // client-only.
            return cap.OrderID == PlacingOrderDragID && cap.IsOldCopy && cap.IsClientOnly;
        }
        private bool MatchesClientOldCopyOfDraggedOrder(TradeCapsule cap)
        {
            return cap.OrderID == PlacingOrderDragID && cap.IsOldCopy && cap.IsClientOnly;
        }
        private bool IsClientModifyOfDraggedOrder(TradeCapsule cap)
        {
            return cap.OrderID == PlacingOrderDragID && cap.IsModify && cap.IsClientOnly;
        }
        private bool IsOldCopyOfDraggedOrder(TradeCapsule cap)
        {
            // Unlike the client variants, this does not require IsClientOnly.
            return cap.OrderID == PlacingOrderDragID && cap.IsOldCopy;
        }
        private bool IsModifyOfDraggedOrder(TradeCapsule cap)
        {
            return cap.OrderID == PlacingOrderDragID && cap.IsModify;
        }
        private void StartFixedFontTextOnClick()
        {
            DateTime donow = DateTime.Now;
            // LastMouseDown holds tick counts. DoubleClickTime is in milliseconds, and ×10000
            // converts it to ticks, so the window is twice the double-click time. For example, 500
            // ms gives 10,000,000 ticks (1 s). If the last two presses fall inside that window,
            // the click counts as part of a double-click.
            if ((LastMouseDown[1] - LastMouseDown[0]) < SystemInformation.DoubleClickTime * 2 * 10000L)
            {
                Trace.WriteLine("Failed: CHECK for doubletime");
                // too close to a double-click, then ignore it.
            }
            else if (donow.Ticks - LastMouseDown[0] < SystemInformation.DoubleClickTime * 2 * 10000L || donow.Ticks - LastMouseDown[1] < SystemInformation.DoubleClickTime * 2 * 10000L)
            {
                StartFixedFontText(null);
            }
            else
                Trace.WriteLine("Failed: CHECK for fast click");
        }
        protected class LineDrawn
        {
            /// <summary>
            /// The constructor does not set ExtraLength or candleNum, so they keep 0 and -1 until
            /// assigned.
            /// </summary>
            public LineDrawn(DateTime DT, int _x, int _textx, string _str1 = null, string _str2 = null)
            {
                date = DT;
                x = _x;
                textx = _textx;
                str1 = _str1;
                str2 = _str2;
            }
            public DateTime date;
            public int x = 0;
            public int textx = 0;
            public string str1 = null;
            public string str2 = null;
            public int ExtraLength = 0;
            public int candleNum = -1;
        }

        private struct ShownFill
        {
            public double Qty;
            public double Price;
            public DateTime DT;
            public bool Buy;
            public char OpenClose;
            public RectangleF Bot;
            public RectangleF Top;
            /// <summary>
            /// Bot and Top start empty; Rectangle.Empty converts implicitly to RectangleF.
            /// </summary>
            public ShownFill(double _qty, double _price, DateTime _DT, bool _buy,char _openClose)
            {
                Qty = _qty;
                Price = _price;
                DT = _DT;
                Buy = _buy;
                OpenClose = _openClose;
                Bot = Rectangle.Empty;
                Top = Rectangle.Empty;
            }
        }
        private struct RiskRewardValues
        {
            /// <summary>
            /// Plain value carrier: quantity, entry, profit and loss prices, plus an ID.
            /// </summary>
            public RiskRewardValues(double qty, double entry, double profit,double loss,long id)
            {
                Qty = qty;
                Entry = entry;
                Profit = profit;
                Loss = loss;
                ID = id;
            }
            public double Qty;
            public double Entry;
            public double Profit;
            public double Loss;
            public long ID;
        }

        private class CandleTimestampComparer : IComparer<ChartCandle>
        {
            /// <summary>
            /// Sorts candles by ascending Timestamp, which suits List.Sort and BinarySearch over
            /// candle lists.
            /// </summary>
            public int Compare(ChartCandle left, ChartCandle right)
            {
                return left.Timestamp.CompareTo(right.Timestamp);
            }
        }

        // InterestTreeRect stands in ChartWindow.cs.

        private void FocusMainChart(object state)
        {
            // Takes an unused state object so it fits delegate signatures that pass one.
            ActiveControl = mainChart;
        }

        private void SetFormattedPrice(JObject obj, string key, double value)
        {
            // The value goes through the same FormatLabel call used for labels, with the first
            // chart's format string. It is then parsed back with Convert.ToDecimal, which uses the
            // current culture. The JSON therefore holds a number rounded as displayed rather than
            // a string.
            obj[key] = Convert.ToDecimal(FormatLabel(false, false, value, 1, Charts[0].ChartValueFormatString, true, false));
        }
    }
}
