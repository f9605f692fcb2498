/*
 * Applies JSON hotkey and macro commands to a chart window and maintains the window's trade
 * capsules. JSONPasteCommand lets the base class act first. It then reads keys in a fixed order:
 * Axis, DrawType, TradeQty, RouteCycle, AddTrendline, SetChartVar, SetInterVar, ChartParameter,
 * and, when trading is enabled, Cancel, ChangeOrder and Order. Several branches return early, so a
 * key that ends the method keeps all later keys in the same object from running. JSONPaste and
 * ShowHotkeyResult report errors as tooltips anchored above the main chart area. The trade helpers
 * edit the shared VTR.TradeCapsuleList under a lock, and UpdateFromTransaction rebuilds an order
 * recursively from a transaction and its child transactions.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR
{
    /// <summary>
    /// The window of an chart, the type you see when the button is clicked in position panel, or when you first open it
    /// </summary>
    public partial class ChartWindow 
    {
        #region ReceiveJSON Commands

        /// <summary>
        /// Read JSON from a hotkey to change the chart
        /// </summary>
        /// <param name="Hotkey">The hotkey or macro being executed</param>
        /// <param name="change">JSON commands to change the chart</param>
        public override void JSONPasteCommand(PRIRONOR.Trading.HotkeyRun Hotkey, Newtonsoft.Json.Linq.JObject change, bool OnlyBaseStuff)
        {
            // Any exception from the steps below is logged as a low-severity warning and then
            // thrown again to the caller.
            try
            {
                // The base class handles the shared commands first; everything below adds
                // chart-specific behaviour on the same JSON object.
                base.JSONPasteCommand(Hotkey, change, OnlyBaseStuff);

                //Parse commands that set chart axis/centering
                string sAxis = PRIRONOR.Shared.JSONUtil.GetJPropertyString(change, "Axis", "").ToLower();
                // A nullable flag separates an absent "Centered" key (null, which leaves the
                // current centering as it is) from an explicit true or false.
                bool? bCentered = null;
                if (change.ContainsKey("Centered"))
                    bCentered = PRIRONOR.Shared.JSONUtil.GetJPropertyBoolean(change, "Centered", false);

                // An absent or empty Axis value skips the whole switch, and an unknown value
                // matches no case, so the axis stays unchanged.
                if (!string.IsNullOrEmpty(sAxis))
                {
                    switch (sAxis)
                    {
                        case "absolute":
                            // The current range is captured only when switching into absolute
                            // mode. If the chart is already absolute, the stored AbsFrom/AbsTo are
                            // kept, and SetAxisParams is still called.
                            if (AxisParams.AxisType != PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.AbsRange) //set absolute only if it changed

                            {
                                // The fixed range is copied from the first chart's first axis. For
                                // example, if that axis shows 101.5 to 104.2, those two values
                                // become the absolute bounds.
                                AxisParams.AbsFrom = Charts[0].ChartAxes[0].ChartYMin;//currently visible of left axis
                                AxisParams.AbsTo = Charts[0].ChartAxes[0].ChartYMax;

                                AxisParams.AxisType = PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.AbsRange;
                            }

                            SetAxisParams(AxisParams);
                            break;

                        case "dynamic":
                            // Dynamic modes always reapply the axis; Centered changes only when
                            // the JSON supplied it.
                            AxisParams.AxisType = PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.Dynamic;
                            if (bCentered.HasValue)
                                AxisParams.Centered = (bool)bCentered;

                            SetAxisParams(AxisParams);
                            break;

                        case "dynamicpadded":
                            AxisParams.AxisType = PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.DynamicPadded;
                            if (bCentered.HasValue)
                                AxisParams.Centered = (bool)bCentered;

                            SetAxisParams(AxisParams);
                            break;

                        case "window":
                            // Unlike the other modes, window mode calls SetAxisParams only when
                            // the type actually changes, so repeating the command does nothing.
                            if (AxisParams.AxisType != PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.Window)
                            {
                                AxisParams.AxisType = PRIRONOR.Shared.ChartAxisParams.AxisTypeEnum.Window; //don't act unless there is a change
                                SetAxisParams(AxisParams);
                            }

                            break;
                    }
                }

                //Parse commands that set the drawing tool to draw with
                string sDrawType = PRIRONOR.Shared.JSONUtil.GetJPropertyString(change, "DrawType", "").ToLower();
                // These names are matched after lower-casing, so "Box" and "BOX" both select the
                // box tool. Names that match no case are ignored.
                if (!string.IsNullOrEmpty(sDrawType))
                {
                    switch (sDrawType)
                    {
                        case "scroll":
                            // "scroll" maps to DrawType.None, which leaves the chart with no
                            // drawing tool selected.
                            SetDrawingType(DrawType.None);
                            break;
                        case "pitch":
                            SetDrawingType(DrawType.Pitchfork);
                            break;
                        case "box":
                            SetDrawingType(DrawType.BoxRectangle);
                            break;
                        case "channel":
                            SetDrawingType(DrawType.Channel);
                            break;
                        case "circle":
                            SetDrawingType(DrawType.Circle);
                            break;
                        case "fibexp":
                            SetDrawingType(DrawType.FibExpansion);
                            break;
                        case "fibfan":
                            SetDrawingType(DrawType.FibFan);
                            break;
                        case "fib":
                            SetDrawingType(DrawType.Retracement);
                            break;
                        case "fibtime":
                            SetDrawingType(DrawType.FibonacciTime);
                            break;
                        case "line":
                            SetDrawingType(DrawType.Line);
                            break;
                        case "linealert":
                            SetDrawingType(DrawType.LineAlert);
                            break;
                        case "oval":
                            SetDrawingType(DrawType.Oval);
                            break;
                        case "riskreward":
                            SetDrawingType(DrawType.RiskReward);
                            break;
                        case "spiral":
                            SetDrawingType(DrawType.Spiral);
                            break;
                        case "text":
                            SetDrawingType(DrawType.Text);
                            break;
                        case "triangle":
                            SetDrawingType(DrawType.Triangle);
                            break;
                    }
                }

                // decimal.MinValue is used as the "key absent" marker, so any supplied quantity,
                // including zero or a negative value, is written to the ribbon box.
                decimal dTradeQty = JSONUtil.GetJPropertyDecimal(change, "TradeQty", decimal.MinValue);
                if (dTradeQty != decimal.MinValue)
                {
                    // Returning here ends the whole command, so no later keys are processed once
                    // the window is closed or disposed.
                    if (IsClosed || IsDisposed) return;
                    ribTradeQty.Value = dTradeQty;
                }


                //routes like eSignal can cycle through a list of routers
                if (change.ContainsKey("RouteCycle"))
                {
                    // A RouteCycle value that is not an object is ignored, and processing
                    // continues.
                    if (change["RouteCycle"] is Newtonsoft.Json.Linq.JObject)
                    {
                        Newtonsoft.Json.Linq.JObject obj = (Newtonsoft.Json.Linq.JObject)change["RouteCycle"];
                        // The list is upper-cased before splitting, and the current route is then
                        // matched against it case-sensitively.
                        string sRouteList = JSONUtil.GetJPropertyString(obj, "RouteList", "").ToUpper(); ;
                        // An empty RouteList returns from the whole method, so any keys after
                        // RouteCycle are not processed.
                        if (string.IsNullOrEmpty(sRouteList) || IsClosed || IsDisposed) return;

                        if (ribTradeRoute.Visible)//only for visible systems
                        {
                            string sCurrentRouter = ribTradeRoute.Text;

                            // Commas and spaces both separate entries, and empty pieces are
                            // dropped. For example, "arca, nsdq,,edgx" becomes ARCA, NSDQ, EDGX.
                            string[] routes = sRouteList.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (routes.Length >= 1)
                            {
                                // Cycling walks forward and wraps around. With ARCA, NSDQ, EDGX:
                                // current NSDQ gives EDGX, current EDGX wraps to ARCA, and a
                                // current route not in the list starts at ARCA.
                                int index = Array.IndexOf(routes, sCurrentRouter);
                                if (index == -1)
                                    index = 0;
                                else
                                {
                                    if (index == routes.Length - 1)
                                        index = 0;
                                    else
                                        index = index + 1;
                                }
                                sCurrentRouter = routes[index];
                                ribTradeRoute.Text = sCurrentRouter;
                            }

                        }
                    }

                }


                // When the AddTrendline value is not an object the method stops here. When it is
                // an object, nothing else is done with it at this point and processing continues.
                if (change.ContainsKey("AddTrendline"))
                {
                    JToken tl = change["AddTrendline"];

                    if (IsClosed || IsDisposed) return;

                    if (!(tl is Newtonsoft.Json.Linq.JObject))
                        return;
                }



                // SetChartVar always ends the method once present, so keys after it in the same
                // JSON (ChartParameter, Cancel, Order) are not handled.
                if (change.ContainsKey("SetChartVar"))
                {
                    JToken tl = change["SetChartVar"];
                    if (IsClosed || IsDisposed) return;

                    if (!(tl is Newtonsoft.Json.Linq.JObject))
                        return;

                    string strName = JSONUtil.GetJPropertyString(tl as Newtonsoft.Json.Linq.JObject, "Name", "");
                    // double.MinValue marks a missing Value. A variable is set only when both a
                    // name and a value are supplied.
                    double dVal = JSONUtil.GetJPropertyDouble(tl as Newtonsoft.Json.Linq.JObject, "Value", double.MinValue);

                    if (dVal != double.MinValue && !string.IsNullOrEmpty(strName))
                    {
                        // The variable is scoped to this symbol and this window instance. For
                        // example, symbol IBM, instance 3 and name "len" give "IBM|3~len".
                        string strFullName =  Symbol.Symbol + "|" + InstanceID.ToString() + "~" + strName;
                        PRIRONOR.Charting.PaintbarBase.SetHotkeyVar(strFullName, dVal);
                        // The charts are reloaded so that paintbars read the new variable value.
                        LoadAndSetupCharts();
                    }

                    return;
                }

                // SetInterVar also ends the method when present. Unlike SetChartVar, it is keyed
                // only by symbol and name, without the window instance.
                if (change.ContainsKey("SetInterVar"))
                {
                    JToken tl = change["SetInterVar"];
                    if (IsClosed || IsDisposed) return;
                    if (!(tl is Newtonsoft.Json.Linq.JObject))
                        return;

                    string strName = JSONUtil.GetJPropertyString(tl as Newtonsoft.Json.Linq.JObject, "Name", "");
                    double dVal = JSONUtil.GetJPropertyDouble(tl as Newtonsoft.Json.Linq.JObject, "Value", double.MinValue);

                    if (dVal != double.MinValue && !string.IsNullOrEmpty(strName))
                    {
                        // Only symbol and name are passed, so windows on the same symbol see the
                        // same value.
                        PRIRONOR.Charting.PaintbarBase.SetInterVar(Symbol.Symbol, strName, dVal);
                        LoadAndSetupCharts();
                    }

                    return;
                }

                if (change.ContainsKey("ChartParameter"))
                {
                    JToken jt = change["ChartParameter"];
                    if (IsClosed || IsDisposed) return;

                    //Parse the type of chart (typically candlestick)
                    C1.Win.C1Ribbon.RibbonToggleButton matchChartType = null;
                    // The requested chart type is compared, lower-cased, against the ribbon toggle
                    // buttons in ribChartType; the first match wins.
                    string lookingChartType = JSONUtil.GetJPropertyString(jt as Newtonsoft.Json.Linq.JObject, "ChartType", "").ToLower();
                    foreach (object o in this.ribChartType.Items)
                    {
                        if (o is C1.Win.C1Ribbon.RibbonToggleButton)
                        {
                            C1.Win.C1Ribbon.RibbonToggleButton ext = o as C1.Win.C1Ribbon.RibbonToggleButton;

                            // A button matches if its Tag is a string equal to the request,
                            // ignoring case. Otherwise, if its Tag is an MTChartType value from 1
                            // to 15, it matches when the enum name equals the request.
                            if (ext.Tag != null)
                                if (ext.Tag is string && (ext.Tag as string).ToLower() == lookingChartType)
                                {
                                    matchChartType = ext;
                                    break;
                                }
                                else
                                    if (ext.Tag is PRIRONOR.Shared.MTChartType && (int)(PRIRONOR.Shared.MTChartType)ext.Tag > 0 && (int)(PRIRONOR.Shared.MTChartType)ext.Tag < 16)
                                    if (lookingChartType == ext.Tag.ToString().ToLower())
                                    {
                                        matchChartType = ext;
                                        break;
                                    }
                        }
                    }

                    // The window can close while the loop runs, so it is checked again before the
                    // click handler acts on it.
                    if (IsClosed || IsDisposed) return;

                    if (matchChartType != null)
                        RibChartType_Click(matchChartType, new EventArgs());

                    //Parse the type of colors for the chart (typically black)
                    matchChartType = null;
                    // Colour sets are matched by the button's visible Text, not its Tag, again
                    // ignoring case.
                    lookingChartType = JSONUtil.GetJPropertyString(jt as Newtonsoft.Json.Linq.JObject, "ColorSet", "").ToLower();
                    foreach (object o in this.ribColors.Items)
                    {
                        if (o is C1.Win.C1Ribbon.RibbonToggleButton)
                        {
                            C1.Win.C1Ribbon.RibbonToggleButton ext = o as C1.Win.C1Ribbon.RibbonToggleButton;

                            if (ext.Text != null)
                                if (ext.Text.ToLower() == lookingChartType)
                                {
                                    matchChartType = ext;
                                    break;
                                }
                        }
                    }

                    if (IsClosed || IsDisposed) return;

                    if (matchChartType != null)
                        RibColors_Click(matchChartType, new EventArgs());


                    //Parse the portion of the chart that is to be drawn upon 
                    string lookingDrawType = JSONUtil.GetJPropertyString(jt as Newtonsoft.Json.Linq.JObject, "Draw", "").ToLower();
                    C1.Win.C1Ribbon.RibbonToggleButton matchDrawType = null;
                    bool bDeleteInsteadOfDrawing = false;

                    // A "delete all " prefix turns the request into a deletion. For example,
                    // "delete all boxes" leaves "boxes", which selects the box type to clear.
                    if (lookingDrawType.StartsWith("delete all "))
                    {
                        bDeleteInsteadOfDrawing = true;
                        lookingDrawType = lookingDrawType.Replace("delete all ", "");
                    }

                    // t stays typeof(object) for "scroll" and for unmatched names; only drawing
                    // names set a concrete draw-item type.
                    System.Type t = typeof(object);
                    // Line alerts share ChartDrawItem_Line with plain lines, and this flag tells
                    // ClearDrawItems which of the two to remove.
                    bool bAlert = false;
                    switch (lookingDrawType)
                    {
                        case "scroll":
                            matchDrawType = ribDragScroll;
                            break;
                        case "pitchfork":
                        case "pitchforks":
                            matchDrawType = ribDrawAndrewsPitchfork;
                            t = typeof(ChartDrawItem_Pitchfork);
                            break;
                        case "box":
                        case "boxes":
                            matchDrawType = ribDrawBox;
                            t = typeof(ChartDrawItem_Box);
                            break;
                        case "channel":
                        case "channels":
                            matchDrawType = ribDrawChannel;
                            t = typeof(ChartDrawItem_Channel);
                            break;
                        case "circle":
                        case "circles":
                            matchDrawType = ribDrawCircle;
                            t = typeof(ChartDrawItem_Circle);
                            break;
                        case "fibexpansion":
                        case "fibexpansions":
                            matchDrawType = ribDrawFibExpansions;
                            t = typeof(ChartDrawItem_FibExpansion);
                            break;
                        case "fibfan":
                        case "fibfans":
                            matchDrawType = ribDrawFibFans;
                            t = typeof(ChartDrawItem_FibFan);
                            break;
                        case "fibretracement":
                        case "fibretracements":
                            matchDrawType = ribDrawFibRetracements;
                            t = typeof(ChartDrawItem_FibTrace);
                            break;
                        case "fibtime":
                        case "fibtimes":
                            matchDrawType = ribDrawFibTime;
                            t = typeof(ChartDrawItem_FibTime);
                            break;
                        case "line":
                        case "lines":
                            matchDrawType = ribDrawLine;
                            t = typeof(ChartDrawItem_Line);
                            break;
                        case "linealert":
                        case "linealerts":
                            matchDrawType = ribDrawLineAlert;
                            t = typeof(ChartDrawItem_Line);
                            bAlert = true;
                            break;
                        case "oval":
                        case "ovals":
                            matchDrawType = ribDrawOval;
                            t = typeof(ChartDrawItem_Oval);
                            break;
                        case "riskreward":
                        case "riskrewards":
                            matchDrawType = ribDrawRiskReward;
                            t = typeof(ChartDrawItem_RiskReward);
                            break;
                        case "spiral":
                        case "spirals":
                            matchDrawType = ribDrawSpiral;
                            t = typeof(ChartDrawItem_Spiral);
                            break;
                        case "text":
                            matchDrawType = ribDrawText;
                            t = typeof(ChartDrawItem_Text);
                            break;
                        case "triangle":
                        case "triangles":
                            matchDrawType = ribDrawTriangle;
                            t = typeof(ChartDrawItem_Triangle);
                            break;

                    }

                    // Three outcomes: a recognised name without delete selects that tool; an
                    // unrecognised or empty name with delete clears every drawing; a recognised
                    // name with delete clears only that type, provided the button has a Tag.
                    if ( matchDrawType != null && !bDeleteInsteadOfDrawing)
                    {
                        ribDrawType_Click(matchDrawType, EventArgs.Empty);
                    }
                    else if (matchDrawType == null)
                    {
                        // Any delete request whose remaining name is not in the switch, such as
                        // "delete all everything", falls through to clearing all drawings.
                        if ( bDeleteInsteadOfDrawing )
                            ClearAllDrawItems();
                    }
                    else if (matchDrawType.Tag != null && bDeleteInsteadOfDrawing)
                    {
                        ClearDrawItems(t, bAlert);//don't have to tell server it changed since it will change the tradelevels or the chart image anyway
                    }




                    //Parse the periodicity of the chart, MandatoryOnly
                    string strFromJSON = JSONUtil.GetJPropertyString(jt as Newtonsoft.Json.Linq.JObject, "Period", "NoChange").ToLower();
                    // The default "nochange" is passed to ChartPeriod as well; only a period that
                    // ChartPeriod does not flag as invalid replaces the current one.
                    ChartPeriod periodParm = new ChartPeriod(strFromJSON);
                    if (!periodParm.IsInvalid)
                    {
                        ChartPeriod = periodParm;
                    }



                    //Parse the frequency of the chart, like 1min, 5 min, monthly etc.
                    string strFreqFromJSON = JSONUtil.GetJPropertyString(jt as Newtonsoft.Json.Linq.JObject, "Frequency", "NoChange").ToLower();
                    ChartFrequency freqParm = new ChartFrequency(strFreqFromJSON);
                    if (!freqParm.IsInvalid)
                    {
                        ChartFrequency ChartFreq = GetChartFreq();
                        // On non-historical charts, the new frequency keeps the chart's current
                        // FreqType, so only the other parts of the parsed frequency change.
                        if (!Historical) freqParm.FreqType = ChartFreq.FreqType;//if not historical keep frequency if frequency was set to seconds, don't change EOD from being  something
                        SetFrequency(freqParm);
                    }


                } //if change has ChartParameter

                // cid is declared outside the two-phase loop, so an order ID found in the Unsent
                // phase is also passed to TRADE_CancelAll in the Open phase.
                string cid = null;


                if (TradingEnabled)
                {
                    bool cancelSpecificCapsuleUnderMouse = false;
                    bool cancelOrderUnderMouse = false;
                    if (change.ContainsKey("Cancel"))
                    {
                        JToken jt = change["Cancel"];
                        if (jt is Newtonsoft.Json.Linq.JObject)
                        {
                            // Example: {"Cancel":{"Unsent":"buys","Open":["all","undermouse"]}}
                            // first cancels unsent buy-side capsules, then all open orders, plus
                            // the server order under the mouse if there is one.
                            for (int phase = 0; phase < 2; phase++)//Do the Unsent array first, then the Open array on phase=1
                            {
                                string strArrayName = phase == 0 ? "Unsent" : "Open";

                                // The list for each phase is read from either a JSON array or a
                                // comma-separated string; a missing list leaves the action flags
                                // at None.
                                List<string> cfld = JSONUtil.GetJArrayOrCSV(jt as Newtonsoft.Json.Linq.JObject, strArrayName);
                                OrderAction cfa = OrderAction.None;
                                CapsuleType ct = CapsuleType.None;
                                bool getLastOpen = false;

                                if (cfld != null)
                                {
                                    foreach (string s in cfld)
                                    {
                                        // Entries are combined with bitwise OR, so "buys" and
                                        // "sells" together give the same flags as "all".
                                        switch (s.ToLower())
                                        {
                                            case "buys": cfa |= OrderAction.Buy | OrderAction.Cover | OrderAction.Buy | OrderAction.BuyOpen; break;
                                            case "sells": cfa |= OrderAction.Sell | OrderAction.Short | OrderAction.Sell | OrderAction.SellClose; break;
                                            case "all": cfa |= OrderAction.Buy | OrderAction.Cover | OrderAction.Buy | OrderAction.BuyOpen | OrderAction.Sell | OrderAction.Short | OrderAction.Sell | OrderAction.SellClose; break;
                                            case "lastopen": getLastOpen = true; break;
                                            // Under-mouse handling depends on the phase. In the
                                            // Open phase it targets a server order by ID; in the
                                            // Unsent phase it targets only a client-only capsule,
                                            // which is removed locally.
                                            case "undermouse":
                                                if (phase == 1)
                                                {
                                                    if (CapUnderMouse != null)
                                                    {
                                                        cancelOrderUnderMouse = !CapUnderMouse.IsClientOnly;
                                                    }
                                                    else
                                                        cancelOrderUnderMouse = false;
                                                }
                                                else
                                                    cancelSpecificCapsuleUnderMouse = ((CapUnderMouse != null) && CapUnderMouse.IsClientOnly);

                                                break; //Get the capsule order id under the mouse
                                        }
                                    }
                                }



                                // The capsule type is fixed by the phase, whatever entries were
                                // listed.
                                ct = phase == 0 ? CapsuleType.Unsent : CapsuleType.Open;

                                if (cancelOrderUnderMouse) cid = CapUnderMouse.OrderID;

                                // The latest order is found by scanning server-side, non-modify
                                // capsules for the greatest transaction OrderDT. The starting
                                // DateTime is the minimum value, so any real order date beats it;
                                // on equal dates, the first capsule found is kept.
                                if (getLastOpen)//Get the capsule order id of last order opened
                                {
                                    TradeCapsule cap = null;
                                    DateTime lastOpen = new DateTime();
                                    // The capsule list is shared and locked wherever it is read or
                                    // changed in this class.
                                    lock (VTR.TradeCapsuleList)
                                    {
                                        foreach (TradeCapsule ta in VTR.TradeCapsuleList)
                                        {
                                            if (ta.IsClientOnly == false && ta.IsModify == false)
                                            {
                                                if (ta.TheTransaction != null)
                                                {
                                                    if (ta.TheTransaction.OrderDT > lastOpen)
                                                    {
                                                        cap = ta;
                                                        lastOpen = ta.TheTransaction.OrderDT;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (cap != null) cid = cap.OrderID;
                                }

                                // The flag is cleared before use, and CapUnderMouse is nulled
                                // afterwards, so the same capsule is not cancelled twice.
                                if (cancelSpecificCapsuleUnderMouse)//or just the order under the mouse
                                {
                                    cancelSpecificCapsuleUnderMouse = false;
                                    TradeCap_CancelOne(CapUnderMouse);
                                    CapUnderMouse = null;
                                }


                                // Nothing is sent when no action flags were set and no single
                                // order ID was found.
                                if (cfa != OrderAction.None || cid != null) TRADE_CancelAll(cfa, ct, cid);//cancel all specified above or just one

                            } //for two passes

                        } //if jt  JObject
                    } //if change.ContainsKey("Cancel") 



                    // Overlays are refreshed whenever trading is enabled, even when the JSON held
                    // no Cancel key.
                    RefreshAllOverlays();


                }



                if (TradingEnabled)
                {
                    //
                    //Parse to change the price on an open order, use this to move an order on a specific account (cannot use JSONPaste as this
                    // a changing price instead of new order)
                    JToken jo = change["ChangeOrder"];
                    if (jo != null && jo is Newtonsoft.Json.Linq.JObject)
                    {
                        StopDraggingCapsule();//If dragging any order then stop or it could be picking another one

                        // The price change is delegated to JSONPasteChangeOrderPrice, along with
                        // the hotkey that triggered it.
                        this.JSONPasteChangeOrderPrice(Hotkey, jo as Newtonsoft.Json.Linq.JObject);
                    } //if order change is there





                    //
                    // Parse to send a non hotkey order
                    //
                    PRIRONOR.Trading.Order saveThisOrder = savedOrder;

                    JToken jox = change["Order"];
                    if (jox != null && jox is Newtonsoft.Json.Linq.JObject)
                    {
                        StopDraggingCapsule();//If dragging any order then stop or it could be picking another one

                       string sOrderKitID =  this.JSONPasteProcessOrder(jox as Newtonsoft.Json.Linq.JObject);

                    } //if order is there, 

                    // The temporary paste order is cleared and savedOrder restored even when no
                    // Order key was present.
                    this.JSONPasteTempSavedOrder = null;
                    savedOrder = saveThisOrder;

                } //if trading enabled







            }
            catch (Exception ex)
            {
                // The error is logged with Actions.None and then rethrown, so the caller still
                // sees the failure.
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, ex, "Error in ChartWindow.JSONPasteCommand");
                throw ex;
            }
        }

        /// <summary>
        /// Show an error message to the user after an attempt to add a new trade
        /// </summary>
        /// <param name="sError">Error message</param>
        /// <param name="sReqID">Request that this is after, it fails if this is more recent than the most recent request</param>
        /// <param name="duration">How long it will stay on the screen</param>
        public override void ShowHotkeyResult(string sHotkeyID, string sError, string sReqID, int duration, bool OK = false)
        {
            // Nothing is shown when the error text is null or empty, so successful results produce
            // no popup.
            if (!string.IsNullOrEmpty(sError))
            {
                HintControl = this.mainChart; //parent of tooltip
                // The tooltip is anchored at the left edge of the plotting area, TRADEBEADS_MAX
                // pixels above its top.
                System.Drawing.Point p = new System.Drawing.Point(mainChart.Chart.AdjustedChartRect.Left, mainChart.Chart.AdjustedChartRect.Top - TRADEBEADS_MAX);
                string text = sError;
                int style = 0;
                System.Drawing.Point p2 = p;
                // The display time comes from MTSettings.TRADE_ErrorTooltipDuration.
                this.ErrorTooltipShow(text, style, MTSettings.TRADE_ErrorTooltipDuration, p2);
                // Errors that IsToastNoteError accepts are also raised as a toast note, tagged
                // with the hotkey ID and symbol.
                if (this.IsToastNoteError(sError))
                    this.ShowToastNote(sHotkeyID, this.Symbol.Symbol, sError);
            }
        }

        /// <summary>
        /// Handles receiving hotkeys or saved/partial orders via the server, for sending the orders
        /// </summary>
        /// <param name="strPaste">Copied JSON</param>
        /// <param name="isPaste">If the paste is merely testing for paste ability (isPaste = false) or actually pasting (isPaste = true)</param>
        /// <returns></returns>
        public override string JSONPaste(string strPaste, bool isPaste = false, bool isSavedOrder = false, String hotkeyID = null)
        {
            //Do the base function first
            try
            {
                // The base class does the parsing and sending; a non-empty return is treated as
                // error text to display.
                string ret = base.JSONPaste(strPaste, isPaste, isSavedOrder, hotkeyID);
                if (!string.IsNullOrEmpty(ret))
                {
                    HintControl = this.mainChart;
                    System.Drawing.Point pt = new System.Drawing.Point(mainChart.Chart.AdjustedChartRect.Left, mainChart.Chart.AdjustedChartRect.Top - TRADEBEADS_MAX);
                    // The message uses the same anchor as ShowHotkeyResult, with a fixed duration
                    // value of 30000.
                    ErrorTooltipShow(ret, 0, 30000, pt);
                }
            }
            catch (Exception ex)
            {
                // Unlike JSONPasteCommand, exceptions here are logged together with the pasted
                // text and not rethrown.
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "JSONPASTE exception " + strPaste);
            }
            return null; //null means no errors
        }

       

        #endregion



        #region Trade Button Hotkey Events

        /// <summary>
        /// The branches are tested in order (filled, modify, client-only, otherwise a live order),
        /// so a capsule that is both filled and a modify takes the filled branch.
        /// </summary>
        private void TradeCap_CancelOne(TradeCapsule cap)
        {
            if(cap.IsFilled)
            {
                lock (VTR.TradeCapsuleList)
                {
                    // Every filled capsule sharing this OrderID is removed, not only the one
                    // passed in.
                    VTR.TradeCapsuleList.RemoveAll(Capsule => (Capsule.OrderID == cap.OrderID && Capsule.IsFilled));
                }
            }
            else if(cap.IsModify)
            {
                lock (VTR.TradeCapsuleList)
                {
                    // The modify capsules for the order are removed first; RemoveOldCopy is then
                    // called on the first capsule with the same OrderID that is flagged IsOldCopy.
                    VTR.TradeCapsuleList.RemoveAll(Capsule => (Capsule.OrderID == cap.OrderID && Capsule.IsModify));

                    int index = VTR.TradeCapsuleList.FindIndex(Capsule => (Capsule.OrderID == cap.OrderID && Capsule.IsOldCopy));
                    if (index > -1)
                        VTR.TradeCapsuleList[index].RemoveOldCopy();
                }                                            
            }
            else if( cap.IsClientOnly) //ClientOnly capsules aren't filled, instead they are client made hypothetical ones that aren't on the server
            {
                lock (VTR.TradeCapsuleList)
                {
                    // For fake transactions, the related set of capsules is removed before the
                    // capsule itself.
                    if( cap.IsFakeTransaction)
                        VTR.RemoveSetOfCapsules(cap);//removes appropriate target and stops capsules if they exist
                    
                    VTR.TradeCapsuleList.Remove(cap);
                }
            }
            else
            {
                // Only capsules that are not filled, modify or client-only are cancelled through
                // the trading call.
                TRADE_CancelOrder(cap);
            }
        }



        /// <summary>
        /// Halves the ribbon trade quantity. The quantity is kept to 8 decimal places for crypto,
        /// and for the symbol types this check flags, and cut to whole units otherwise.
        /// </summary>
        private void HalfTheQty()
        {
            // GetValue(0) is given 0 as its argument.
            decimal tradeQty = ribTradeQty.GetValue(0);
            bool bCrypto = IsCryptoCurrency || IsCryptoSite;
            if (!bCrypto)
            {
                SymbolType st = MTSymbolContract.GetSymbolType(StrSymbol);
                if (st == SymbolType.Bond || st == SymbolType.Bond)
                    bCrypto = true;
            }


            //crypto's keep fractional share qty, the others are whole numbers
            if (bCrypto)
                tradeQty = MTUtil.MTTruncate(tradeQty / 2, 8);
            else
                tradeQty = MTUtil.MTTruncate(tradeQty / 2, 0);//round to zero digits (whole shares)

            // A result of zero or less is not written back, so halving never sets the quantity to
            // zero.
            if (tradeQty > 0)
            {
                ribTradeQty.Value = tradeQty;
            }
        }
        /// <summary>
        /// Doubles the ribbon trade quantity; a zero or negative quantity stays unchanged because
        /// the result is written only when positive.
        /// </summary>
        private void DoubleTheQty()
        {
            decimal tradeQty = ribTradeQty.GetValue(0);
            tradeQty = tradeQty * 2;

            if (tradeQty > 0)
            {
                ribTradeQty.Value = tradeQty;
            }
        }



        /// <summary>
        /// Update the (possibly) submitted order with information from the received transaction
        /// </summary>
        /// <param name="SubmitOrder"></param>
        /// <param name="root">indicates recursion at some level</param>
        /// <param name="trans"></param>
        /// <returns></returns>
        private PRIRONOR.Trading.Order UpdateFromTransaction(PRIRONOR.Trading.Order SubmitOrder, bool root, MTTradeTransaction trans, bool Modifying = false)
        {
            // At the root, this is a fresh copy of the submitted order; in recursive calls, it is
            // the root's order, to which child legs are added.
            PRIRONOR.Trading.Order receivedOrder;

            if (root)//work on whole order if at root of recursion
            {
                // A new order is built so the caller's SubmitOrder is not changed; CopyDef fills
                // in its definition, and the legs are cleared below.
                receivedOrder = new PRIRONOR.Trading.Order();

                if (SubmitOrder != null)
                    SubmitOrder.CopyDef(receivedOrder);

                if (trans != null)
                    receivedOrder.ConditionalType = trans.ConditionalType;

                // Fake transactions do not supply an order ID, so the copied ID is kept for them.
                if (trans != null && !(trans is MTFakeTradeTransaction))
                    receivedOrder.OrderID = trans.OrderID; //should later have OrderKitID assigned too

                receivedOrder.ClearLegs(); //Alright, this is a copy, so we can clear the legs and create new ones based upon the newly submitted ones

            }
            else
                receivedOrder = SubmitOrder;//else work on the child orders instead while keeping the root's orderkitID

            // With no transaction the result is null, even at the root where a copy was already
            // made.
            if (trans == null) return null; //unexpected condition

            // A capsule whose modify flag matches the request is preferred; if none is found, any
            // capsule with the same transaction is used.
            int capIndex = VTR.TradeCapsuleList.FindIndex(a => (trans.SameAs(a.TheTransaction) && a.IsModify==Modifying));

            if ( capIndex==-1 ) //if it was for stop order modify, have to compare original transaction
                capIndex = VTR.TradeCapsuleList.FindIndex(a => trans.SameAs(a.TheTransaction));

            if (capIndex == -1)//nothing found
                return null;

            TradeCapsule c = VTR.TradeCapsuleList[capIndex];// find the capsule that this comes from

            // The matched capsule is added to VTR.Lingerers.
            VTR.Lingerers.Add(c);                           //add it to one of the lingerers

            // Only this transaction becomes a leg here; its children are added by the recursive
            // calls below.
            TradeLeg toaddleg = receivedOrder.ConvertTransToLeg(trans, Modifying, false);   // added below, its children by the recursion

            toaddleg.CapID = c.UniqueID;

            // The capsule's transaction order ID is used when it has one; otherwise the capsule's
            // own OrderID.
            toaddleg.CapOrderID = c.TheTransaction != null ? c.TheTransaction.OrderID : c.OrderID;

            toaddleg.ToModify = c.IsModify;

            // Time in force, special instructions, routing and display size come from the leg that
            // GetLeg(-1) returns on the capsule's submitted order.
            if (c.SubmitOrder != null)
            {
                toaddleg.TIF = c.SubmitOrder.GetLeg(-1).TIF;
                toaddleg.SpInstructions = c.SubmitOrder.GetLeg(-1).SpInstructions;
                toaddleg.Routing = c.SubmitOrder.GetLeg(-1).Routing;
                toaddleg.DisplaySize = c.SubmitOrder.GetLeg(-1).DisplaySize;
            }

            // The capsule's Price becomes the limit price for limit-type orders and the stop price
            // for stop, trailing and touched orders. The stop-limit variants also take Price2 as
            // their limit; market and OCO legs get no price.
            switch (toaddleg.OrderType)
            {
                case OrderType.Limit:
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.LOC:
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.LOO:
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.StopMarket:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.StopLimit:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price2);
                    break;
                case OrderType.TStopTick:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.TrailStopLim:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price2);
                    break;
                case OrderType.StopRev:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.MarketIfTouched:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    break;
                case OrderType.StopLimitRev:
                    toaddleg.StopPrice = Convert.ToDecimal(c.Price);
                    toaddleg.LimitPrice = Convert.ToDecimal(c.Price2);
                    break;
                case OrderType.Market:
                    break;
                case OrderType.Oco:
                    break;
                default:
                    break;
            }

            receivedOrder.AddLeg(toaddleg);

            // The children come from the capsule's transaction, and each recursive call adds its
            // leg to the same receivedOrder; their return values are not needed.
            if (c.TheTransaction.ChildTransactions != null)
            {
                var foo = new List<MTTradeTransaction>(c.TheTransaction.ChildTransactions); // copy so the collection can change while it is enumerated

                foreach (MTTradeTransaction mttt in foo)
                {
                    UpdateFromTransaction(receivedOrder, false, mttt, Modifying);
                }
            }

            // At the root, this is the rebuilt order holding one leg for this transaction plus one
            // for each child found in the capsule list.
            return receivedOrder;
        }


        #endregion

    }//class

}//namespace
