/*
 * Rebuilds and serves the list of price-related alert lines shown on one chart. Update empties the
 * list and refills it when the global alert settings report a new LastDirty value, or when forced.
 * The refill walks each price-alerts indicator on the chart and uses three type switches to pick
 * single-symbol alerts for the given symbol. Each chosen alert becomes one display record carrying
 * its price, colour, pen, label texts and activation flag. Detect and SetPrice work on that list
 * under a lock, and Detect hands out copies rather than the stored records.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PRIRONOR.Charting;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// One alert line as drawn: price and its formatted label, pen settings, optional note text,
    /// and whether a triggered instance exists; Detect holds the hit rectangle.
    /// </summary>
    public class MTAlertDisplayedOnChart
    {
        public string ID;
        public double Price;
        public MTAlertType AlertType;
        public Color LineCol;
        public int LineWidth;
        public DashStyle LineStyle;
        public int DisplayMethod;
        public string sPrice;
        public string sText;
        public bool ShowType;

        public bool Activated;
        public bool IsDragged;

        public Rectangle Detect;

        /// <summary>
        /// Field-by-field copy of the display data; IsDragged and Detect are not carried over and
        /// stay at their defaults in the copy.
        /// </summary>
        public MTAlertDisplayedOnChart Copy()
        {
            MTAlertDisplayedOnChart A = new MTAlertDisplayedOnChart();
            A.ID = ID;
            A.Price = Price;
            A.AlertType = AlertType;
            A.LineCol = LineCol;
            A.LineWidth = LineWidth;
            A.LineStyle = LineStyle;
            A.DisplayMethod = DisplayMethod;
            A.sPrice = sPrice;
            A.sText = sText;
            A.ShowType = ShowType;
            A.Activated = Activated;
            return A;
        }
    }

    public class DisplayAlertsOnChart
    {
        /// <summary>
        /// Returns a copy of the first record whose rectangle contains the point, or null, so
        /// callers can change the result without altering the listed record.
        /// </summary>
        public MTAlertDisplayedOnChart Detect(int x, int y)
        {
            lock (DispList)
            {
                foreach (MTAlertDisplayedOnChart dt in DispList)
                {
                    if (dt.Detect.Contains(x, y)) return dt.Copy();
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the price of the first record with a matching ID in place and does nothing if no
        /// ID matches. The label text in sPrice is left as it was.
        /// </summary>
        public void SetPrice(string ID, double Price)
        {
            lock (DispList)
            {
                foreach (MTAlertDisplayedOnChart dt in DispList)
                {
                    if (dt.ID == ID) { dt.Price = Price; return; }
                }
            }
        }

        public List<MTAlertDisplayedOnChart> DispList = new List<MTAlertDisplayedOnChart>();

        private int LastDirty = 0;

        /// <summary>
        /// Returns true when any price-alerts indicator has at least one of its three switches at
        /// 1, 2 or 3, even if no alert matches. Returns false without touching the list when not
        /// forced and the settings' LastDirty equals the stored one.
        /// </summary>
        public bool Update(string Symbol, ChartInfo chart, string ColorSetID, bool Force = false)
        {
            bool ret = false;
            if (!Force)
                if (MTSettings.Alerts.LastDirty == LastDirty)
                    return false;

            ret = false;
            // The stamp is stored before the rebuild. The list is emptied even when the chart has
            // no price-alerts indicator, and then it stays empty.
            LastDirty = MTSettings.Alerts.LastDirty;
            lock (DispList)
            {
                DispList.Clear();
            }
            foreach (ChartIndicator ind in chart.Indicators)
            {
                if (ind.Indicator is Ind_PriceAlerts)
                {
                    Ind_PriceAlerts pa = (Ind_PriceAlerts)ind.Indicator;
                    List<MTAlertBase> chosenAlerts = new List<MTAlertBase>();
                    List<MTAlertBase> newAlerts = null;
                    // Each indicator takes its own snapshot of all alerts and appends its own
                    // selection, so two such indicators on one chart can add the same alert twice.
                    List<MTAlertBase> AllAlerts = MTSettings.Alerts.ToList();
                    int i;
                    i = pa.ParamValues[1].IntValue;
                    // Parameter 1 chooses price alerts: 1 keeps PriceUp, 2 keeps PriceDown and 3
                    // keeps both. Any other value leaves newAlerts null and adds nothing. Every
                    // case also requires the single-symbol category and this symbol.
                    switch (i) // this is the type - 0 means off, 1 means notify when price is above, 2 means notify when price is below, 3 means notify when price is above or below
                    {
                        case 1:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && A.AlertType == MTAlertType.PriceUp).ToList();
                            break;
                        case 2:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && A.AlertType == MTAlertType.PriceDown).ToList();
                            break;
                        case 3:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.PriceUp || A.AlertType == MTAlertType.PriceDown)).ToList();
                            break;
                    }
                    if (newAlerts != null)
                    {
                        chosenAlerts.AddRange(newAlerts);
                        ret = true;
                    }
                    newAlerts = null;

                    i = pa.ParamValues[2].IntValue;
                    // Parameter 2 follows the same pattern for crossing alerts, and every non-zero
                    // choice also keeps CrossingUpDown; for example, 1 keeps CrossingUp and
                    // CrossingUpDown.
                    switch (i) // this is the type - 0 means off, 1 means notify when price is above, 2 means notify when price is below, 3 means notify when price is above or below
                    {
                        case 1:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.CrossingUp || A.AlertType == MTAlertType.CrossingUpDown)).ToList();
                            break;
                        case 2:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.CrossingDown || A.AlertType == MTAlertType.CrossingUpDown)).ToList();
                            break;
                        case 3:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.CrossingDown || A.AlertType == MTAlertType.CrossingUp || A.AlertType == MTAlertType.CrossingUpDown)).ToList();
                            break;
                    }
                    if (newAlerts != null)
                    {
                        chosenAlerts.AddRange(newAlerts);
                        ret = true;
                    }
                    newAlerts = null;

                    // Parameter 8 selects trailing stops; the note text below has its own checkbox.
                    i = pa.ParamValues[8].IntValue;
                    // The same pattern applies to trailing stops, with TrailingStopUpDown kept in
                    // each case.
                    switch (i) // this is the type - 0 means off, 1 means notify when price is above, 2 means notify when price is below, 3 means notify when price is above or below
                    {
                        case 1:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.TrailingStopUp || A.AlertType == MTAlertType.TrailingStopUpDown)).ToList();
                            break;
                        case 2:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.TrailingStopDown || A.AlertType == MTAlertType.TrailingStopUpDown)).ToList();
                            break;
                        case 3:
                            newAlerts = AllAlerts.Where(A => A.AlertCategory == MTAlertCategory.SingleSymbol && A.HasSymbol(Symbol) && (A.AlertType == MTAlertType.TrailingStopUp || A.AlertType == MTAlertType.TrailingStopDown || A.AlertType == MTAlertType.TrailingStopUpDown)).ToList();
                            break;
                    }
                    if (newAlerts != null)
                    {
                        chosenAlerts.AddRange(newAlerts);
                        ret = true;
                    }

                    foreach (MTAlertBase A in chosenAlerts)
                    {
                        MTAlertDisplayedOnChart disp = new MTAlertDisplayedOnChart();
                        disp.ID = A.ID;
                        disp.AlertType = A.AlertType;
                        disp.DisplayMethod = pa.ParamValues[3].IntValue;

                        // Activated can only become true when parameter 6 is on and parameter 5
                        // equals exactly 1. In that case it reports whether a triggered alert
                        // exists for this symbol and ID; all other combinations leave it false.
                        if (pa.ParamValues[6].IntValue != 0)
                        {
                            if (pa.ParamValues[5].IntValue == 1)
                                disp.Activated = MTSettings.Alerts.TriggeredAlertExists(X => X.Symbol.Symbol == Symbol && X.AlertDef.ID == disp.ID);
                        }
                        else
                            disp.Activated = false;

                        // With parameter 7 on, only the exact CrossingDown type uses the alert's
                        // down colour. CrossingUpDown and all other types use its main notify
                        // colour.
                        if (pa.ParamValues[7] != null && pa.ParamValues[7].IntValue != 0)
                        {
                            if (disp.AlertType == MTAlertType.CrossingDown)
                                // DOWN
                                disp.LineCol = A.NotifyDownColor.GetColor(ColorSetID);
                            else
                                // everything else
                                disp.LineCol = A.NotifyColor.GetColor(ColorSetID);
                        }
                        else
                            disp.LineCol = pa.ParamValues[100200].ColorValue.GetColor(ColorSetID);

                        if ((pa.ParamValues[Ind_PriceAlerts.ID_ShowNote] != null) && (pa.ParamValues[Ind_PriceAlerts.ID_ShowNote].IntValue != 0))
                            disp.sText = A.Note;
                        else
                            disp.sText = null;

                        disp.LineWidth = pa.ParamValues[100200].ExtraIntValue;
                        disp.LineStyle = (DashStyle)pa.ParamValues[100200].Values[2].Int;

                        // Any type sharing a bit with TrailingStopUpDown is drawn at the stop
                        // price computed for this symbol rather than at the main price. With
                        // parameter 4 at 0, the price label is empty.
                        if ((A.AlertType & MTAlertType.TrailingStopUpDown) != 0)
                        {
                            disp.Price = MTSettings.Alerts.GetStopPrice(A, Symbol);
                            disp.sPrice = (pa.ParamValues[4].IntValue == 0 ? "" : disp.Price.NiceFormat());
                        }
                        else
                        {
                            disp.Price = A.MainPrice;
                            disp.sPrice = (pa.ParamValues[4].IntValue == 0 ? "" : A.MainPrice.NiceFormat());
                        }

                        // ShowType is on for any non-zero parameter 5, while the activation check
                        // above needs exactly 1.
                        disp.ShowType = (pa.ParamValues[5].IntValue != 0);

                        lock (DispList)
                        {
                            DispList.Add(disp);
                        }
                    }
                }
            }
            return ret;
        }
    }
}
