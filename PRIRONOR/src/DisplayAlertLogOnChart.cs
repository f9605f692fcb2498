/*
 * Builds and hit-tests a list of alert log entries for one symbol, to be drawn on a chart.
 * Initialize reads display options and alert-type switches from the indicator's parameters. It
 * then takes the symbol's log records for the given tick value, drops those failing the type mask
 * or the optional text filter, and appends one display record per remaining entry to DispList.
 * Detect later searches that same list by point. Every read or write of DispList here locks on the
 * list itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Charting;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// One log entry prepared for drawing: the source record plus the colour, candle index and
    /// price that Initialize fills in. Detect1 and Detect2 are the two hit areas that Detect
    /// checks.
    /// </summary>
    public class MTAlertLogDisplayedOnChart
    {
        public long RecID;
        public MTAlertLogRec Alert;
        public Color LineCol;
        public int LineWidth;
        public DashStyle LineStyle;
        public int DisplayMethod;
        public int CandleNumber;
        public double Price;
        public RectangleF Detect1;
        public RectangleF Detect2;
    }

    public class DisplayAlertLogOnChart
    {
        /// <summary>
        /// The Alert Log Indicator this class is powering
        /// </summary>
        public Ind_AlertLog Indicator;
        /// <summary>
        /// The symbol we're processing this class for. The class only supports one symbol at a time.
        /// </summary>
        private string _Symbol;
        /// <summary>
        /// If we've processed changes made recently to the Alert Log, this will hold the MTDateTime.Value that
        /// indicates the last log we check for recent entries.
        /// </summary>
        public long LastUpdatedTicks;

        /// <summary>
        /// Returns the first record in list order whose first or second rectangle contains the
        /// point, or null when none does. The stored object itself is returned, so changes made by
        /// the caller affect the list.
        /// </summary>
        public MTAlertLogDisplayedOnChart Detect(int x, int y)
        {
            lock (DispList)
            {
                foreach (MTAlertLogDisplayedOnChart dt in DispList)
                {
                    if (dt.Detect1.Contains(x, y)) return dt;
                    if (dt.Detect2.Contains(x, y)) return dt;
                }
            }
            return null;
        }

        public List<MTAlertLogDisplayedOnChart> DispList = new List<MTAlertLogDisplayedOnChart>();

        private int LastDirty = 0;

        public bool Initialized = false;

        /// <summary>
        /// Display Method, 1 = In Candle, 2 = At Price, 3 = At Candle
        /// </summary>
        public int DisplayMethod = 0;
        public bool ShowCap = true;
        public bool ShowPricePoint = true;
        public bool ShowConnectingLine = true;
        public MTAlertType IncludeAlerts = MTAlertType.None;

        public int Count => DispList.Count;

        /// <summary>
        /// Returns true only when at least one record was added by this call. A zero
        /// LastUpdatedTicks clears the list before loading. A non-zero value keeps existing records
        /// and appends whatever GetItems returns for that value.
        /// </summary>
        public bool Initialize(string Symbol, ChartWindow chartwindow, Ind_AlertLog ind, string ColorSetID, long LastUpdatedTicks, bool Force = false)
        {
            bool ret = false;
            // Without Force, a repeat call for the same symbol does nothing and returns false, so
            // changed parameters are only picked up through Force or a symbol change.
            if (!Force && Initialized && Symbol == _Symbol)
                return ret;

            _Symbol = Symbol;
            if (LastUpdatedTicks == 0)
            {
                lock (DispList)
                {
                    DispList.Clear();
                }
            }

            Initialized = true;
            Indicator = ind;
            Indicator.NeedReset = false;

            List<MTAlertLogRec> list = MTSettings.Alerts.AlertLog.GetItems(Symbol, LastUpdatedTicks);

            this.DisplayMethod = ind.ParamValues[2].IntValue;
            this.ShowCap = ind.ParamValues[3].IntValue != 0;
            this.ShowPricePoint = ind.ParamValues[5].IntValue != 0;
            this.ShowConnectingLine = ind.ParamValues[4].IntValue != 0;
            // The mask is rebuilt from zero on each load, and every enabled switch ORs in its
            // group; for example, parameter 14 on adds all four new-high and new-low types. An
            // alert is kept when its type shares any bit with the mask, so with every switch off
            // nothing is added.
            this.IncludeAlerts = MTAlertType.None;
            if (ind.ParamValues[12].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.MovingUp | MTAlertType.MovingDown | MTAlertType.MovingUpPT | MTAlertType.MovingDownPT;
            if (ind.ParamValues[13].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.PriceUpDown;
            if (ind.ParamValues[11].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.CrossingUpDown;
            if (ind.ParamValues[14].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.NewHigh | MTAlertType.NewLow | MTAlertType.NewHigh52 | MTAlertType.NewLow52;
            if (ind.ParamValues[15].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.TrailingStopUpDown;
            if (ind.ParamValues[16].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.CrossingUpDownRangePercent;
            if (ind.ParamValues[17].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.PivotPointUpDown;
            if (ind.ParamValues[18].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.Volume | MTAlertType.VolumeInc;
            if (ind.ParamValues[19].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.TradeSize;
            if (ind.ParamValues[20].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.News;
            if (ind.ParamValues[23].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.TradeFill;
            if (ind.ParamValues[21].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.TrendlineAll;
            if (ind.ParamValues[22].IntValue != 0)
                this.IncludeAlerts |= MTAlertType.Paintbar | MTAlertType.Scan;

            string filter = ind.ParamValues[8].StringValue;

            //If this is not a regex filter then split string on comma for 'or'toks...
            List<Tuple<int, int>> cachedToks = null;
            bool glExprError = false;

            foreach (MTAlertLogRec Alert in list)
            {
                LastUpdatedTicks = Alert.LastUpdatedTicks;
                if ((Alert.AlertType & IncludeAlerts) == 0)
                    continue;

                // The filter runs on the description and reuses cached tokens across alerts. If
                // evaluating it throws, filtering stops for the rest of the loop, and that alert
                // and all later ones are kept.
                if(!glExprError && !string.IsNullOrEmpty(filter))
                {
                    string desc = Alert.Desc;
                    try
                    {
                        if(!TextExpressionEval.CheckFilter(filter, desc, ref cachedToks, null, "\\W"))
                        {
                            //desc does not pass filter...
                            continue;
                        }
                    }
                    catch(Exception)
                    {
                        glExprError = true;
                    }
                }

                MTAlertLogDisplayedOnChart A = new MTAlertLogDisplayedOnChart();
                A.RecID = Alert.RecID;
                A.Alert = Alert;

                // With parameter 1 on, the alert's own highlight colour is used, falling back to
                // the indicator colour when the alert has none; otherwise every entry gets the
                // indicator colour.
                if (ind.ParamValues[1] != null && ind.ParamValues[1].IntValue != 0)
                {
                    A.LineCol = Alert.HighlightColor;
                    if (A.LineCol == Color.Empty)
                        A.LineCol = ind.ParamValues[100200].ColorValue.GetColor(ColorSetID);
                }
                else
                    A.LineCol = ind.ParamValues[100200].ColorValue.GetColor(ColorSetID);

                // A candle index is looked up from the log time only for display methods 2 and 3;
                // otherwise CandleNumber stays 0.
                if ((DisplayMethod == 2) || (DisplayMethod == 3))
                {
                    A.CandleNumber = chartwindow.GetCandleFromDT(A.Alert.LogDT, false);
                }

                A.Price = Alert.TriggerValue;

                ret = true;

                lock (DispList)
                {
                    DispList.Add(A);
                }
            }
            return ret;
        }
    }
}
