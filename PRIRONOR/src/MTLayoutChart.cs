using System;
using System.Collections.Generic;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The saved layout of a chart window (intraday or historical), read and written by
    /// ChartWindow.GetParams/SetParams and kept in layouts and chart templates.
    /// </summary>
    [Serializable]
    public class MTLayoutChart : MTLayoutTradeBase
    {
        public ChartLayoutFlags Flags = ChartLayoutFlags.None;
        /// <summary>Where the position capsule was put on the chart; null when it was never placed.</summary>
        public double? PositionXPixPos = null;

        public MTChartType ChartType;
        /// <summary>The candle frequency kept for each chart type.</summary>
        public List<ChartFrequency> ChartFreq = null;
        public int ChartRevSize = 0;
        public bool ChartPFCombine = false;
        public int ChartVbPLevels = 0;
        public CandlePatternSelection CandlePatterns = null;
        public ChartPeriod ChartPeriod = null;
        public ChartPeriod LastCustPeriod = null;
        public string ColorSetID = "DEFAULT";
        public string ChartTimeframeID = null;

        /// <summary>The indicators on the chart, with their parameters.</summary>
        public List<CIndXML> IndValues = null;
        public DateTime MaxPainDate;
        public List<DateTime> InterestTreeDates = null;
        public int PacePeriod = 0;
        public int PaceAvgPeriod = 0;

        /// <summary>The on-chart boxes (trace, countdown, quote, pace, ZVR, max pain, change) with their places and lines.</summary>
        public List<ChartBoxBase> DragBoxes = null;
        public ChartPeriod CompareAnchor = null;
        public ChartExtendedHoursDisplay ShowExtendedHours = ChartExtendedHoursDisplay.Default;
        public List<double> ChartHeightPercent = null;
        public int LabelAxisHeightAdjustment = 0;
        public int LabelAxisWidthAdjustment = 0;
        public MTLinkColor TraceLinkColor = MTLinkColor.None;
        public ChartAxisParams AxisParams = null;

        public MTLayoutChart()
        {
        }

        public MTLayoutChart(PRIRONOR.Config.MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        /// <summary>The trade quantity last in the chart's quantity box.</summary>
        public decimal TradeQuantity = 0;

        public Order SavedOrder = null;
        public OrderType SavedOrderType = OrderType.None;

        /// <summary>
        /// Removes what belongs to the chart's symbol (its stored ID, option dates and saved order) so the
        /// layout can be used for another symbol, as templates and new charts are.
        /// </summary>
        public void StripSymbolData(MTSymbol newSymbol = null)
        {
            NodeID = null;
            if (newSymbol == null || Symbol == null || newSymbol.Symbol != Symbol.Symbol)
            {
                MaxPainDate = default(DateTime);
                InterestTreeDates = null;
                SavedOrder = null;
            }
        }
    }
}
