#define VERSION2
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PRIRONOR;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using C1.Win.C1Command;
using PRIRONOR.Properties;
using PRIRONOR.Shared;
using C1.Win.C1List;
using SuperSocket.SocketBase;
using System.Runtime.InteropServices;
using PRIRONOR.StoredData;
using C1.Win.C1Ribbon;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        /// <summary>
        /// Caches the comparison anchor's position from CompareAnchor in AnchorXCoord, AnchorYCoord
        /// and AnchorNoDays, which other code reads later.
        /// </summary>
        public void RecalcAnchorDT()
        {
            if (CompareAnchor.PeriodType == ChartPeriod.PeriodCategory.YTD)
            {
                // Year-to-date anchors store -1 instead of a computed coordinate, and AnchorYCoord
                // keeps whatever value it held before.
                AnchorXCoord = -1;
                AnchorNoDays = true;
            }
            else
            {
                // GetAnchorXCoord fills AnchorYCoord through its out parameter. AnchorNoDays is
                // true only for a Custom period whose DaysValue is 0; a Custom period of 5 days,
                // or any other category, gives false.
                AnchorXCoord = GetAnchorXCoord(CompareAnchor, out AnchorYCoord);
                AnchorNoDays = CompareAnchor.PeriodType == ChartPeriod.PeriodCategory.Custom && CompareAnchor.DaysValue == 0;
            }
        }

        #region Drawing

        /// <summary>
        /// Returns the pair of alert keys for a symbol; Item1 is the main key and Item2 is a second
        /// key or an empty string. OldStyle selects the older key layout, which has only one key.
        /// </summary>
        public static Tuple<String, String> GetDrawingSymbolForAlert(string Symbol, Boolean Intraday,
            MTChartType ChartType, int ExtendedHours, string TFID, bool OldStyle)
        {
            // A blank symbol yields a pair of nulls, not empty strings.
            if (string.IsNullOrWhiteSpace(Symbol))
            { return Tuple.Create(default(String), default(String)); }
            if (!OldStyle)
            {
                // ss[0] gets a letter that depends on the chart type, while ss[1] always gets "P",
                // so one call gives both the type-specific key and the "P" key.
                String[] ss = new String[2];
                for (int n = 0; n < 2; n++)
                {
                    StringBuilder s = new StringBuilder();
                    s.AppendFormat("{0}~{1}~", Symbol, Intraday ? "I" : "H");
                    if (n == 1)
                    { s.Append("P"); }
                    else
                    {
                        switch (ChartType)
                        {
                            case MTChartType.CandleStick:
                            case MTChartType.HLC:
                            case MTChartType.HLCO:
                            case MTChartType.HL:
                            case MTChartType.Intraday:
                                {
                                    s.Append("T");

                                    // A 0 extended-hours value is replaced by the global
                                    // CHART_ShowExtendedHours setting. The EXT and TF parts are
                                    // appended only for intraday charts, so daily time-based keys
                                    // carry neither.
                                    if (ExtendedHours == 0)
                                    { ExtendedHours = (int)MTSettings.CHART_ShowExtendedHours; }

                                    if (Intraday)
                                    {
                                        s.Append("~EXT").Append(ExtendedHours);
                                        s.Append("~TF").Append(TFID);
                                    }
                                }
                                break;
                            default:
                                s.Append("P");
                                break;
                        }
                    }
                    s.Append("!A");
                    ss[n] = s.ToString();
                }
                // For example, symbol "ABC", intraday, CandleStick, ExtendedHours 2, TFID "5"
                // gives ("ABC~I~T~EXT2~TF5!A", "ABC~I~P!A"). A Kagi chart would build "ABC~I~P!A"
                // twice, so Item2 becomes "".
                if (ss[0] == ss[1])
                { ss[1] = ""; }

                return Tuple.Create(ss[0], ss[1]);
            }
            else
            {
                // Old layout: one key holding a type letter plus EXT and TF parts, which are added
                // here even for non-intraday charts.
                StringBuilder s = new StringBuilder();
                s.AppendFormat("{0}~{1}~", Symbol, Intraday ? "I" : "H");
                switch (ChartType)
                {
                    case MTChartType.CandleStick:
                    case MTChartType.HL:
                    case MTChartType.HLC:
                    case MTChartType.HLCO:
                    case MTChartType.Intraday:
                        // Time-based types have no old-style key. The empty result lets callers
                        // such as GetDrawItems skip the lookup, since they test Item1 with
                        // IsNullOrEmpty.
                        return Tuple.Create("", "");
                    case MTChartType.PercentDelta:
                        s.Append("P");
                        break;
                    case MTChartType.RPInverted:
                    case MTChartType.RPNoninverted:
                        s.Append("R");
                        break;
                    case MTChartType.PriceRange:
                    case MTChartType.PriceRangeAbsolute:
                        s.Append("A");
                        break;
                    case MTChartType.Kagi:
                    case MTChartType.KagiPercent:
                        s.Append("K");
                        break;
                    case MTChartType.VolCandleStick:
                    case MTChartType.VolHLC:
                        s.Append("V");
                        break;
                    case MTChartType.ClosingLine:
                        s.Append("O");
                        break;
                }

                // A chart type not listed above adds no letter. For example, "ABC", daily, Kagi,
                // ExtendedHours 1, TFID "5" gives "ABC~H~K~EXT1~TF5!A".
                if (ExtendedHours == 0)
                { ExtendedHours = (int)MTSettings.CHART_ShowExtendedHours; }

                s.Append("~EXT").Append(ExtendedHours);
                s.Append("~TF").Append(TFID);

                s.Append("!A");

                return Tuple.Create(s.ToString(), "");
            }
        }

        /// <summary>
        /// Builds this window's drawing key from ChartData or from ForTradeBeads. Ext -1 means "use
        /// ChartData's setting", ForceNonTimeBased makes alert keys treat the chart as Kagi, and
        /// GetNonUnique leaves out the instance suffix. It returns ("", "") when there is no symbol
        /// and null after a logged exception.
        /// </summary>
        public Tuple<String, String> GetDrawingSymbol(bool IsAlert = false, Int32 Ext = -1, bool ForceNonTimeBased = false, bool OldStyle = false, bool GetNonUnique = false, bool ForHorizontal = false, string ForTradeBeads = null)
        {
            try
            {
                // A trade-beads symbol replaces ChartData.Symbol, so ChartData may be missing in
                // that case.
                if ((ForTradeBeads == null && (ChartData == null || ChartData.Symbol == null)))
                {
                    return Tuple.Create("", "");
                }
                //Trendlines drawn from an Alert need to appear on any alert with the same Symbol base so they are matched with Alert ID
                if (ForTradeBeads == null && IsAlert)
                {
                    if (Ext == -1) //it should never equal -1 when sent as an Alert.  But just in case.  When it is passed from a shown alert data, the ExtendedHours part is probably set to -1 so the alert can be selected based on the underlying EXT used in the alert and not what is on the screen currently.
                    {
                        Ext = (int)ChartData.ShowExtendedHours;
                    }

                    // A zero, whether passed in or read from ChartData, falls back to the global
                    // CHART_ShowExtendedHours setting.
                    if (Ext == 0)
                    {
                        Ext = (int)MTSettings.CHART_ShowExtendedHours;
                    }

                    // An explicit ChartTimeframeID on the window takes precedence over the
                    // symbol's own TimeFrameID.
                    string TFID = (string.IsNullOrEmpty(ChartTimeframeID) ? ChartData.Symbol.TimeFrameID : ChartTimeframeID);
                    // With the new layout, Kagi falls into the default branch of
                    // GetDrawingSymbolForAlert, so both keys come out as the same "P" key and
                    // Item2 is "".
                    if (ForceNonTimeBased)
                    { return GetDrawingSymbolForAlert(ChartData.Symbol.Symbol, Intraday, MTChartType.Kagi, Ext, TFID, OldStyle); }
                    return GetDrawingSymbolForAlert(ChartData.Symbol.Symbol, Intraday, ChartType, Ext, TFID, OldStyle);
                }

                // Reached for every non-alert request, and for alert requests that name a
                // trade-beads symbol.
                StringBuilder s = new StringBuilder();
                // ForHorizontal puts "_" in both the intraday slot and the chart-type slot, e.g.
                // "ABC~_~_", so the key does not depend on intraday or chart type.
                s.AppendFormat("{0}~{1}~", ForTradeBeads != null ? ForTradeBeads : ChartData.Symbol.Symbol, ForHorizontal ? "_" : (Intraday ? "I" : "H"));
                if (ForHorizontal)
                {
                    s.Append("_");
                }
                else
                {
                    // Same letter mapping as the old-style alert keys; chart types not listed add
                    // no letter.
                    switch (ChartType)
                    {
                        case MTChartType.CandleStick:
                        case MTChartType.HL:
                        case MTChartType.HLC:
                        case MTChartType.HLCO:
                        case MTChartType.Intraday:
                            s.Append("T"); break;
                        case MTChartType.PercentDelta:
                            s.Append("P"); break;
                        case MTChartType.RPInverted:
                        case MTChartType.RPNoninverted:
                            s.Append("R"); break;
                        case MTChartType.PriceRange:
                        case MTChartType.PriceRangeAbsolute:
                            s.Append("A"); break;
                        case MTChartType.Kagi:
                        case MTChartType.KagiPercent:
                            s.Append("K"); break;
                        case MTChartType.VolCandleStick:
                        case MTChartType.VolHLC:
                            s.Append("V"); break;
                        case MTChartType.ClosingLine:
                            s.Append("O"); break;
                    }
                }
                // Because plain alert requests returned above, this branch runs only when
                // ForTradeBeads is set together with IsAlert.
                if (IsAlert)
                {
                    if (Ext != -1)
                    {
                        if (Ext == 0)
                        {
                            Ext = (int)MTSettings.CHART_ShowExtendedHours;
                        }

                        if (Intraday)
                        { s.Append("~EXT").Append(Ext); }
                    }
                    else
                    {
                        int e = (int)ChartData.ShowExtendedHours;

                        if (e == 0)
                        {
                            e = (int)MTSettings.CHART_ShowExtendedHours;
                        }

                        if (Intraday)
                        { s.Append("~EXT").Append(e); }
                    }

                    string TFID = (string.IsNullOrEmpty(ChartTimeframeID) ? ChartData.Symbol.TimeFrameID : ChartTimeframeID);
                    if (Intraday)
                    {
                        s.Append("~TF").Append(TFID);
                    }
                }
                else
                {
                    // In unique mode, a non-beads key gets this window's InstanceID, plus the link
                    // color when one is set. For example, "ABC~I~T" becomes "ABC~I~T~UID7"
                    // followed by "~" and the color's name.
                    if (ForTradeBeads == null && MTSettings.CHART_TrendlinesUnique && !GetNonUnique)
                    {
                        s.Append("~UID").Append(InstanceID);
                        if (SymbolLinkColor != MTLinkColor.None)
                        { s.AppendFormat("~{0}", SymbolLinkColor); }
                    }
                }

                // The "!A" suffix is what separates alert keys from plain drawing keys that
                // otherwise share the same text.
                if (IsAlert)
                { s.Append("!A"); }

                if (MTLogging.Level(20))
                {
                    Trace.WriteLine("Drawing Symbol Gotten: " + s.ToString());
                }

                return Tuple.Create(s.ToString(), "");
            }
            catch (Exception ex)
            {
                // Errors are always logged, and are also shown to the user unless
                // IgnoreUpdateErrors is set; the method then falls through and returns null.
                MTErrorObj.Actions a = MTErrorObj.Actions.Log;
                if (!IgnoreUpdateErrors)
                { a |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser; }
                var e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, a, null, null, ex, "GetDrawItems");
                MTError.AddError(e);
            }

            return null;
        }
        /// <summary>
        /// Rewrites every chart's drawing items in the store under the current key when that key
        /// differs from DrawListSymbol. Keys starting with "SymbolLink" are never persisted.
        /// </summary>
        public void ResaveAnnotations()
        {
            string DrawSymbol = GetDrawingSymbol().Item1;
            if (DrawSymbol.StartsWith("SymbolLink"))
            { return; }
            if (DrawSymbol != this.DrawListSymbol)
            {
                // DrawListSymbol is updated before the store and Charts checks, so a missing store
                // or chart list still records the new key.
                this.DrawListSymbol = DrawSymbol;
                lock (MTSettings.SDRAWLock)
                {
                    var SDRAW = MTSettings.SDRAW;
                    if (SDRAW == null)
                    { return; }
                    if (this.Charts == null)
                    { return; }

                    // Items already under the new key are deleted first, then each chart's items
                    // are added again with page 0. The loop stops at the first null chart in the
                    // LowChartNum to HighChartNum range.
                    SDRAW.DeleteAllDrawItemsForSymbol(DrawListSymbol);
                    for (int n = this.Charts.LowChartNum; n < this.Charts.HighChartNum; n++)
                    {
                        ChartInfo c = this.Charts[n];
                        if (c == null)
                        { break; }

                        c.ChartDrawItems.ForEach(delegate(ChartDrawItem item)
                        {
                            SDRAW.AddDrawItem(DrawListSymbol, item, 0);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Alert key pair used for the last subscription, kept so the next forced reload can
        /// unsubscribe exactly those keys.
        /// </summary>
        private Tuple<String, String> subscribedAlertDrawSymbol = null;

        /// <summary>
        /// Reloads drawing items from the store into every chart when the key, the chart set or
        /// ForceIt asks for it. It always recomputes each chart's precalculated draw data and
        /// returns true, or false when there is no symbol, the key is a SymbolLink key, or an
        /// exception occurs.
        /// </summary>
        private bool GetDrawItems(bool ForceIt = false)
        {
            if (ChartData == null || ChartData.Symbol == null)
            { return false; }

            try
            {
                // The three lookups are: the current key, the key without the unique-instance
                // suffix, and the alert key pair. When unique mode is off, the first two are
                // equal, so OldDrawSymbol is cleared and no move is attempted.
                string DrawSymbol = GetDrawingSymbol().Item1;
                string OldDrawSymbol = GetDrawingSymbol(false, -1, false, false, true).Item1;
                if (OldDrawSymbol == DrawSymbol) OldDrawSymbol = "";
                Tuple<String, String> alertDrawSymbol = GetDrawingSymbol(true);
                if (DrawSymbol.StartsWith("SymbolLink"))
                { return false; }

                //Did something substantial change?
                string prevDrawListSymbol = this.DrawListSymbol;
                // A reload is forced by ForceIt, by a new key, by a change in chart count, or by
                // any chart whose DrawingID differs from the one recorded at the last load.
                bool forceRefresh = ForceIt;
                if (DrawSymbol != this.DrawListSymbol)
                {
                    forceRefresh = true;
                    ClearSelectedDrawItem(false);
                    this.DrawListSymbol = DrawSymbol;
                }

                if (this.DrawingIDs.Count != this.Charts.Count)
                {
                    forceRefresh = true;
                }

                int i = 0;
                // Starts true only when no drawing is selected. On a forced reload the check loop
                // is skipped, so any existing selection is cleared below.
                Boolean foundDrawingItemSelectedDrawingID = (this.DrawingItemSelectedDrawingID == -1);
                if (!forceRefresh)
                {
                    try
                    {
                        for (int n = this.Charts.LowChartNum; n < this.Charts.HighChartNum; n++)
                        {
                            ChartInfo c = this.Charts[n];
                            if (c == null)
                            { break; }

                            if (this.DrawingItemSelectedDrawingID == c.DrawingID) foundDrawingItemSelectedDrawingID = true;
                            // DrawingIDs holds the charts' DrawingIDs in loop order from the last
                            // load, so the comparison goes by position.
                            if (this.DrawingIDs[i++] != c.DrawingID)
                            {
                                forceRefresh = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, string.Format("DrawDrawItems: Index i={0}, DrawingID.Count={1}, Charts.Length={2}",
                            i, this.DrawingIDs.Count, this.Charts.Count));
                        MTError.AddError(e);
                    }
                }

                if (!foundDrawingItemSelectedDrawingID)
                    ClearSelectedDrawItem(false);
                

                if (forceRefresh)
                {
                    // Removes the subscriptions made on the previous load, under the keys that
                    // were current then, before subscribing again.
                    if (this.subscribedAlertDrawSymbol != null)
                        SubAndNotify.Current.Unsubscribe(DRAW_SENDER, this.subscribedAlertDrawSymbol, DrawItemNotifyCallback);
                    if (!string.IsNullOrEmpty(prevDrawListSymbol))
                    {
                        SubAndNotify.Current.Unsubscribe(DRAW_SENDER, prevDrawListSymbol, DrawItemNotifyCallback);
                        
                    }
                    // prevDrawListSymbol and the old alert pair were unsubscribed above before
                    // these fields are overwritten; in the other order the old subscriptions would
                    // stay in place.
                    this.subscribedAlertDrawSymbol = alertDrawSymbol;
                    this.DrawListSymbol = DrawSymbol;
                    // In unique mode only the alert pair is subscribed. Otherwise the shared
                    // DrawListSymbol is subscribed as well, which matches the keys
                    // NotifyDrawItemChanges posts to.
                    if (MTSettings.CHART_TrendlinesUnique)
                        SubAndNotify.Current.Subscribe(DRAW_SENDER, alertDrawSymbol, DrawItemNotifyCallback);
                    else
                    {
                        SubAndNotify.Current.Subscribe(DRAW_SENDER, alertDrawSymbol, DrawItemNotifyCallback);
                        SubAndNotify.Current.Subscribe(DRAW_SENDER, this.DrawListSymbol, DrawItemNotifyCallback);
                    }
                    this.DrawingIDs.Clear();
                    List<DrawItem> DrawItems = null;
                    List<DrawItem> DrawItems2 = null;
                    List<DrawItem> DrawItemsAlertH = null;
                    List<DrawItem> DrawItems3 = null;
                    List<DrawItem> DrawItems4 = null;
                    List<DrawItem> DrawItemsOldStyle = null;
                    // All store reads, moves and the nested reload below run under SDRAWLock. The
                    // nested call takes the same lock again on the same thread, which C# lock
                    // allows.
                    lock (MTSettings.SDRAWLock)
                    {
                        PRIRONOR.StoredData.SDraw SDRAW = MTSettings.SDRAW;
                        if (SDRAW != null)
                        {
                            DrawItems = SDRAW.GetDrawItemsForSymbol(this.DrawListSymbol);
                            
                            if (!string.IsNullOrEmpty(OldDrawSymbol))
                            {
                                try
                                {
                                    // Copies items from the key without the instance suffix to the
                                    // unique key once per key. SetAlreadyLoadedChartSymbol records
                                    // this, so later loads skip the copy.
                                    if (SDRAW.DidNotAlreadyLoadNonUnique(DrawListSymbol))
                                    {
                                        if (MTLogging.Level(10))
                                            Trace.WriteLine(String.Format("DidNotAlreadyLoadNonUnique for " + DrawListSymbol + " happened!"));
                                        DrawItems2 = SDRAW.GetDrawItemsForSymbol(OldDrawSymbol);
                                        if (DrawItems2 != null)
                                        {
                                            foreach (DrawItem dwi in DrawItems2)
                                            {
                                                // Each copied item is added under the current key
                                                // with FilePage reset to 0. The list is then re-read
                                                // from the store so it includes the copies.
                                                dwi.FilePage = 0;
                                                SDRAW.AddDrawItem(this.DrawListSymbol, dwi, dwi.FilePage);
                                            }
                                            DrawItems2 = null;
                                            DrawItems = SDRAW.GetDrawItemsForSymbol(this.DrawListSymbol);
                                        }
                                        if (MTLogging.Level(10))
                                            Trace.WriteLine(String.Format("Calling SetAlreadyLoadedChartSymbol for " + DrawListSymbol));
                                        SDRAW.SetAlreadyLoadedChartSymbol(DrawListSymbol);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    var AA = MTErrorObj.Actions.Log;
                                    if (!IgnoreUpdateErrors)
                                        AA |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;
                                    var ee = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, AA, null, null, ex, "Moving non-uniques to uniques: Symbol=" + DrawListSymbol);
                                    MTError.AddError(ee);
                                }
                            }

                            DrawItemsAlertH = null;
                            // Item2 is read only when it is non-empty and differs from Item1,
                            // which avoids loading the same items twice.
                            DrawItems3 = SDRAW.GetDrawItemsForSymbol(alertDrawSymbol.Item1);
                            if (!string.IsNullOrEmpty(alertDrawSymbol.Item2) && alertDrawSymbol.Item1 != alertDrawSymbol.Item2)
                                DrawItems4 = SDRAW.GetDrawItemsForSymbol(alertDrawSymbol.Item2);

                            // Replaces the single character after "~EXT" with "_" and searches
                            // with GetDrawItemsForSymbolLike. For example, "ABC~I~T~EXT2~TF5!A"
                            // becomes "ABC~I~T~EXT_~TF5!A".
                            if (alertDrawSymbol.Item1.Contains("~EXT"))
                            {
                                string alertDrawSymbolNEW = alertDrawSymbol.Item1;
                                int index = alertDrawSymbolNEW.IndexOf("~EXT");
                                alertDrawSymbolNEW = alertDrawSymbolNEW.Substring(0, index + 4) + "_" + alertDrawSymbolNEW.Substring(index + 5);
                                DrawItemsAlertH = SDRAW.GetDrawItemsForSymbolLike(alertDrawSymbolNEW);
                                if (DrawItemsAlertH != null && DrawItems3 != null)
                                {
                                    // Walks backwards so RemoveAt does not shift entries that have
                                    // not been visited yet. It keeps horizontal lines whose
                                    // DrawItemIDFromDB is not already in DrawItems3. When
                                    // DrawItems3 is null this filter is skipped and every match is
                                    // kept.
                                    for (int i2 = DrawItemsAlertH.Count - 1; i2 >= 0; i2--)
                                    {
                                        if (DrawItemsAlertH[i2].DrawType == DrawType.HorizontalLine && DrawItemsAlertH[i2].Coords[0].Y == DrawItemsAlertH[i2].Coords[0].Y)
                                        { }
                                        else
                                        {
                                            DrawItemsAlertH.RemoveAt(i2);
                                            continue;
                                        }

                                        if (DrawItems3.Find(a => a.DrawItemIDFromDB == DrawItemsAlertH[i2].DrawItemIDFromDB) != null)
                                            DrawItemsAlertH.RemoveAt(i2);
                                    }
                                }
                            }
                            if (DrawItems3 == null)
                                DrawItems3 = DrawItemsAlertH;
                            else if (DrawItemsAlertH != null)
                                DrawItems3.AddRange(DrawItemsAlertH);
                            
                            // The old-style key is empty for time-based charts, so items stored
                            // under it are fetched only for the other chart types.
                            var alertDrawSymbol3 = GetDrawingSymbol(true, -1, false, true);
                            if (!string.IsNullOrEmpty(alertDrawSymbol3.Item1))
                                DrawItemsOldStyle = SDRAW.GetDrawItemsForSymbol(alertDrawSymbol3.Item1);

                            // Runs once per symbol for historical charts. Trendline alerts on this
                            // symbol whose stored window ID does not contain "Intraday" have their
                            // draw items switched to the current alert key, and then the load
                            // starts over.
                            if (Historical && this.HistTrendlinesFixed != this.Symbol.Symbol)
                            {
                                this.HistTrendlinesFixed = this.Symbol.Symbol;
                                List<MTAlertBase> l = MTSettings.Alerts.ToList().Cast<MTAlertBase>().Where(alert => alert is MTAlertTrendline && alert.AlertCategory == MTAlertCategory.Trendline && (alert.AlertType & MTAlertType.TrendlineAll) != 0 &&
                                    alert.internalSymbols == this.Symbol.Symbol && !((MTAlertTrendline)alert).ChartWindowStoredID.Contains("Intraday")).ToList();
                                if (l != null)
                                {
                                    // Alerts whose AlertID already appears among the items for
                                    // Item1 or Item2 are removed from the list, so only the rest
                                    // are switched.
                                    for (int j = l.Count - 1; j >= 0; j--)
                                    {
                                        MTAlertTrendline alert = l[j] as MTAlertTrendline;
                                        if ((DrawItems3 != null && DrawItems3.Find(x => x.AlertID == alert.ID) != null) ||
                                            (DrawItems4 != null && DrawItems4.Find(x => x.AlertID == alert.ID) != null))
                                        {
                                            l.RemoveAt(j);
                                            continue; //it already exists on the current version of Symbol.  skip it
                                        }
                                    }
                                }
                                for (int j = l.Count - 1; j >= 0; j--)
                                {
                                    MTAlertTrendline alert = l[j] as MTAlertTrendline;
                                    ChartDrawItem_Line CL = new ChartDrawItem_Line();
                                    SDRAW.SwitchDrawItemAlertIDToNewSymbol(alert.ID, (alertDrawSymbol.Item1 != null ? alertDrawSymbol.Item1 : alertDrawSymbol.Item2));
                                }
                                // HistTrendlinesFixed was set first, so the nested call skips this
                                // block for the same symbol. DrawingIDs was cleared above, so the
                                // nested call reloads whenever Charts is not empty.
                                return GetDrawItems(ForceIt);
                            }

                            // Each old-style item is removed by its FilePage and added again under
                            // Item1 with page 0. Item1's list is then re-read from the store.
                            if (DrawItemsOldStyle != null)
                            {
                                foreach (DrawItem DIDel in DrawItemsOldStyle)
                                {
                                    SDRAW.RemoveDrawItem(DIDel.FilePage);
                                    DIDel.FilePage = 0;
                                    SDRAW.AddDrawItem(alertDrawSymbol.Item1, DIDel, DIDel.FilePage);
                                }
                                DrawItems3 = SDRAW.GetDrawItemsForSymbol(alertDrawSymbol.Item1);
                            }

                            // Plain items, alert items and Item2 items are merged into one list,
                            // which may stay null if every lookup returned null.
                            if (DrawItems == null)
                                DrawItems = DrawItems3;
                            else if (DrawItems3 != null)
                                DrawItems.AddRange(DrawItems3);
                            if (DrawItems == null)
                                DrawItems = DrawItems4;
                            else if (DrawItems4 != null)
                                DrawItems.AddRange(DrawItems4);
                        }
                    }
                    // Each chart takes its items from the merged list and records its DrawingID,
                    // which the next call compares against. The loop stops at the first null
                    // chart.
                    for (int n = this.Charts.LowChartNum; n < this.Charts.HighChartNum; n++)
                    {
                        ChartInfo c = this.Charts[n];
                        if (c == null)
                        { break; }

                        if (c != null)
                        {
                            c.GetDrawItems(DrawItems);
                            this.DrawingIDs.Add(c.DrawingID);
                        }
                    }
                }

                // Precalculation runs on every call, forced or not, so it also covers charts whose
                // items did not change.
                for (int n = this.Charts.LowChartNum; n < this.Charts.HighChartNum; n++)
                {
                    ChartInfo c = this.Charts[n];
                    if (c == null)
                    { break; }

                    if (c != null)
                    {
                        c.PrecalcDrawItems();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged with the symbol and instance, and shown to the user unless
                // IgnoreUpdateErrors is set.
                MTErrorObj.Actions a = MTErrorObj.Actions.Log;
                if (!IgnoreUpdateErrors)
                    a |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;
                var e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, a, null, null, ex, string.Format("GetDrawItems: Symbol={0}, Instance={1}", ChartData?.Symbol, InstanceID));
                MTError.AddError(e);
            }

            return false;
        }

        /// <summary>
        /// Writes one trace entry listing this window's identifying fields and the text of every
        /// Text-type stored item; other draw types are skipped. A null list writes nothing.
        /// </summary>
        public void LogDrawingText(List<PRIRONOR.StoredData.DrawItem> DrawItems, string whenCalled)
        {

            if (DrawItems == null)
                return;
            StringBuilder stringBuilder = new StringBuilder("CHART TEXT ITEMS for ");
            stringBuilder.AppendFormat("DrawSymbol={0}, Symbol: {1}, InstanceID={2}, chartFreq={3}, chartPeriod={4}, linkColor={5}, linkSymbol={6}, WinID={7}, whenCalled={8}, Window Text: {9}",
                GetDrawingSymbol(), Symbol, InstanceID, ChartFreq.CustToString(), ChartPeriod, SymbolLinkColor, this.LinkedSymbol, this.WinID, whenCalled, this.Text);
            stringBuilder.AppendLine();
            foreach (var item in DrawItems)
            {
                if (item.DrawType != DrawType.Text)
                {
                    continue;
                }

                stringBuilder.AppendFormat(" - - - DRAW.Text: {0}",
                                            item.Text);
                stringBuilder.AppendLine();
            }
            Trace.WriteLine(stringBuilder.ToString());
        }

        /// <summary>
        /// Same trace output as the stored-item overload, but for the chart's own ChartDrawItem
        /// list.
        /// </summary>
        public void LogDrawingText(List<ChartDrawItem> DrawItems, string whenCalled)
        {

            if (DrawItems == null)
                return;
            StringBuilder stringBuilder = new StringBuilder("CHART TEXT ITEMS for ");
            stringBuilder.AppendFormat("CHART TEXT ITEMS for DrawSymbol={0}, Symbol: {1}, InstanceID={2}, chartFreq={3}, chartPeriod={4}, linkColor={5}, linkSymbol={6}, WinID={7}, whenCalled={8}, Window Text: {9}",
                GetDrawingSymbol(), Symbol, InstanceID, ChartFreq.CustToString(), ChartPeriod, SymbolLinkColor, this.LinkedSymbol, this.WinID, whenCalled, this.Text);
            stringBuilder.AppendLine();
            foreach (var item in DrawItems)
            {
                if (item.DrawType != DrawType.Text)
                {
                    continue;
                }

                stringBuilder.AppendFormat(" - - - DRAW.Text: {0}",
                                            item.Text);
                stringBuilder.AppendLine();
            }
            Trace.WriteLine(stringBuilder.ToString());
        }

        /// <summary>
        /// Receives drawing-change notifications. Data carries the sender's linked instance ID, so
        /// notifications from this window's own link group do not reload it.
        /// </summary>
        public void DrawItemNotifyCallback(string sender, SubNotifyEventArgs args)
        {
            if (MTLogging.Level(100))
                Trace.WriteLine(string.Format("DrawItemNotifyCallback called for {0}.  Key={1}, Data={2}", StoredID, args.Key, args.Data));
            // In non-unique mode, a change posted under the shared DrawListSymbol reloads this
            // window on the UI thread. Any other key falls through to the alert-key check below.
            if (!MTSettings.CHART_TrendlinesUnique && args.Key == this.DrawListSymbol && args.Data is long && ((long)args.Data) != LinkedInstanceID())
            {
                UIPost(delegate (object a)
                {
                    GetDrawItems(true);
                    RefreshAllCharts(null);
                }
                    , null);
            }
            else
            {
                // A match on either alert key, Item1 or a non-empty Item2, from another instance
                // forces a reload and a repaint through UIPost.
                Tuple<String, String> alertDrawSymbol = GetDrawingSymbol(true);
                if ((args.Key == alertDrawSymbol.Item1 || (!string.IsNullOrEmpty(alertDrawSymbol.Item2) && args.Key == alertDrawSymbol.Item2)) &&
                    args.Data is long && ((long)args.Data) != LinkedInstanceID())
                {
                    UIPost(delegate (object a)
                    {
                        GetDrawItems(true);
                        RefreshAllCharts(null);
                    }
                        , null);
                }
            }
        }

        /// <summary>
        /// Skipped when trade beads are not shown, trading is disabled, or Data equals this
        /// window's WinID. ResetTradeBeads runs on the calling thread, and only the repaint is
        /// posted to the UI thread.
        /// </summary>
        public void BeadsNotifyCallback(string sender, SubNotifyEventArgs args)
        {
            if (!(ShowTradeBeads && TradingEnabled) || this.WinID.Equals(args.Data))
                return;
            ResetTradeBeads(4, null, StrSymbol, false, false);
            UIPost((a) =>
            {
                RefreshAllCharts(null);
            }
            , null);
        }

        /// <summary>
        /// Repaints every chart; any exception is only logged, at medium severity, and never shown
        /// to the user.
        /// </summary>
        private void RefreshAllCharts(object State)
        {
            try
            {
                if (Charts != null)
                    Charts.RefreshAll(true);
            }
            catch (Exception ex)
            {
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("RefreshAllCharts in {0}", StoredID));
                MTError.AddError(e);
            }
        }

        /// <summary>
        /// Announces this window's drawing changes under the alert key and under the alert key
        /// built as if the chart were Kagi. In non-unique mode it also posts under DrawListSymbol.
        /// LinkedInstanceID is sent so DrawItemNotifyCallback in the same group ignores it.
        /// </summary>
        public void NotifyDrawItemChanges()
        {
            if (MTSettings.CHART_TrendlinesUnique)
            {
                SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(true), LinkedInstanceID());
                SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(true, -1, true), LinkedInstanceID());
            }
            else
            {
                SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(true), LinkedInstanceID());
                SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(true, -1, true), LinkedInstanceID());
                SubAndNotify.Current.OnSubNotify(DRAW_SENDER, this.DrawListSymbol, LinkedInstanceID());
            }
        }

        /// <summary>
        /// Returns the y of the line through (X1,Y1)-(X2,Y2) at XRight, or int.MaxValue as a "no
        /// value" marker.
        /// </summary>
        private double FindIntersection(double X1, double Y1, double X2, double Y2, double XRight, bool extend)
        {
            if (X1 == X2)
            {
                // A vertical segment has no slope, so the marker is returned instead of dividing
                // by zero.
                return int.MaxValue; 
            }
            // Puts the points in left-to-right order, so X2 is the right end for the extend test.
            if (X1 > X2)
            {
                double XX = X1;
                X1 = X2;
                X2 = XX;
                double YY = Y1;
                Y1 = Y2;
                Y2 = YY;
            }
            // Without extension, an XRight past the right end gets no value. Points left of X1 are
            // still computed.
            if (!extend && XRight > X2)
            {
                return int.MaxValue; 
            }
            // For example, (0,10) to (10,20) with XRight 15 and extend gives slope 1 and y = 10 +
            // 15 × 1 = 25; without extend it gives int.MaxValue.
            double m = (Y2 - Y1) / (X2 - X1);
            return (Y1 + ((XRight - X1) * m));
        }

        /// <summary>
        /// Sets a trendline's value and label where it crosses the pixel x of the main series' last
        /// point, and stores that pixel y in YRight. The main series must be non-empty, because its
        /// last X value is read.
        /// </summary>
        private void SetDrawItemIntersectValue(ChartDrawItem_Line Line)
        {
            Steema.TeeChart.Chart theChart = Charts[0].TheChart.Chart;
            double curAxisRight = theChart.Axes.Bottom.CalcPosValue(Charts.MainSeries.XValues[Charts.MainSeries.Count - 1]);
            double y = FindIntersection(Line.anchorX1, Line.anchorY1, Line.anchorX2, Line.anchorY2, curAxisRight, Line.ExtendRight());
            Line.IntersectValue = double.MinValue;
            Line.IntersectLabel = "";
            // Values below int.MaxValue are real intersections. On the marker, IntersectValue
            // stays double.MinValue and the label stays empty.
            if (y < int.MaxValue)
            {
                int YY = Convert.ToInt32(y);
                // Convert.ToInt32 rounds the pixel y. Horizontal lines use their stored first Y
                // instead of converting the pixel back through the vertical axis.
                double YV = Line.IsHorizontal ? Line.Coords[0].Y : Line.VAxis.CalcPosPoint(YY);
                Line.IntersectValue = YV;
                // On inverted charts the value is negated before labelling, so the label uses -YV.
                Line.IntersectLabel = (IsInverted ? Charts[0].GetLabel(-YV, double.MinValue) : Charts[0].GetLabel(YV, double.MinValue));
                Line.YRight = YY;
            }
        }

        /// <summary>
        /// Horizontal-line version: it uses anchorY1 directly as the pixel y, with no intersection
        /// to compute.
        /// </summary>
        private void SetDrawItemIntersectValue(ChartDrawItem_HLine Line)
        {
            Steema.TeeChart.Chart theChart = Charts[0].TheChart.Chart;
            double curAxisRight = theChart.Axes.Bottom.CalcPosValue(Charts.MainSeries.XValues[Charts.MainSeries.Count - 1]);
            // The marker test below applies only when anchorY1 itself is int.MaxValue or larger.
            double y = Line.anchorY1;
            Line.IntersectValue = double.MinValue;
            Line.IntersectLabel = "";
            if (y < int.MaxValue)
            {
                int YY = Convert.ToInt32(y);
                double YV = Line.IsHorizontal ? Line.Coords[0].Y : Line.VAxis.CalcPosPoint(YY);
                Line.IntersectValue = YV;
                Line.IntersectLabel = (IsInverted ? Charts[0].GetLabel(-YV, double.MinValue) : Charts[0].GetLabel(YV, double.MinValue));
                Line.YRight = YY;
            }
        }

        #endregion
    }
}
