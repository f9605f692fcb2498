/*
 * Defines four chart indicators on the shared Indicator base: an Ichimoku cloud drawn over prices,
 * an Inverse Fisher Transform of RSI, a least squares momentum line and a linear regression
 * forecast. Each indicator follows the same sequence. The constructor declares parameters keyed by
 * ID constants and lists its output series. SetValues copies parameter values into fields and
 * styles the passed series, and ClearState then builds FIFOQueue buffers sized from those fields.
 * DoCalcAndPlaceValue takes one candle per call and writes one point per series, while SaveState
 * and RestoreState copy the working queues and state struct to a saved set and back.
 */
namespace PRIRONOR.Charting
{
    using SysDraw2D = System.Drawing.Drawing2D;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using PRIRONOR.Util;
    using PRIRONOR.Shared;
    using C1.Win.C1Input;
    using Steema.TeeChart;
    using Steema.TeeChart.Drawing;
    using Steema.TeeChart.Styles;
    using Steema.TeeChart.Tools;

    // ------------------------------------------------------------------------------------
    #region Ind_IchimokuCloud

    [Serializable]
    public class Ind_IchimokuCloud : Indicator
    {
        /// <summary>
        /// Builds a fresh header on every read. ValueNames lists the five outputs in the order
        /// LeadingA, LeadingB, Base, Conversion, Lagging. LongNameWithParams reads Name through
        /// this getter.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader iFH = new IndFileHeader();

                iFH.ID = "IchimokuCloud"; // no spaces!
                iFH.Name = "Ichimoku Cloud";
                iFH.ShortName = "Ichi";
                iFH.CompiledType = typeof(Ind_IchimokuCloud);
                iFH.Version = new System.Version(1, 0, 0, 2);
                iFH.Description = "Ichimoku Cloud - a complex indicator that provides support and resistance, shows trends and momentum";
                iFH.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:ichimoku_cloud";
                iFH.ValueNames = new List<string> { "LeadingA", "LeadingB", "Base", "Conversion", "Lagging" };

                return iFH;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        // Indicator Parameter IDs
        public const int ID_ConversionPeriod = 1;
        public const int ID_BasePeriod = 2;
        public const int ID_LeadingPeriod = 3;
        public const int ID_Lead = 4;
        public const int ID_LaggingPeriod = 5;

        /// <summary>
        /// Appearance parameter IDs are kept in a block apart from the period IDs 1 to 5. Each is
        /// used as a key into ParamValues in SetValues and MakeColor.
        /// </summary>
        public const int ID_ColorThickConversion = 100200;
        public const int ID_ColorThickBase = 100201;
        public const int ID_ColorThickLeadingA = 100202;
        public const int ID_ColorThickLeadingB = 100203;
        public const int ID_ColorThickLagging = 100204;
        public const int ID_ColorPos = 100205;
        public const int ID_ColorNeg = 100206;


        public Ind_IchimokuCloud()
        {
            // Every definition is keyed by one of the ID constants above. ParamsString, SetValues
            // and BarsNeededForAccurateValue look values up by the same IDs, so the two must stay
            // in step.
            IndParamCollection defs = new IndParamCollection();
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_ConversionPeriod, "Conversion", 1, 5000, 9, 1));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_BasePeriod, "Base", 1, 5000, 26, 1));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_LeadingPeriod, "Leading", 1, 5000, 52, 1));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_Lead, "Lead", 0, 1000, 26, 1));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_LaggingPeriod, "Lagging", 1, 5000, 26, 1));

            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickConversion, "Conversion", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBase, "Base", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickLeadingA, "Leading A", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickLeadingB, "Leading B", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickLagging, "Lagging", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));

            // The two cloud fills carry a color plus a shading amount, which MakeColor reads as
            // Values[0] and Values[1].
            defs.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorPos, "Pos. Cloud", new MTColor(1), 45, true, false));
            defs.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorNeg, "Neg. Cloud", new MTColor(2), 45, true, false));

            ParamDefinitions = defs;

            // The order matters. SetValues casts PassedSeries[0] to a HighLow band, then [1], [2]
            // and [3] to FastLine for Base, Conversion and Lagging, so this list and those casts
            // must change together.
            SeriesTypeList.Add(IndSeriesTypes.Band);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            HighlightFlag_DetectBand = true; // indicator on main highlighting
        }

        #region members
        /// <summary>
        /// There is one high queue and one low queue for each period. Every candle's high and low
        /// go into all three pairs, and the extremes of each pair give the midpoints for
        /// Conversion, Base and Leading B.
        /// </summary>
        private FIFOQueue BufConversionHigh, BufConversionLow, BufBaseHigh, BufBaseLow, BufLeadingHigh, BufLeadingLow;
        /// <summary>
        /// Mirror queues that SaveState fills and RestoreState copies back from.
        /// </summary>
        private FIFOQueue SavedBufConversionHigh, SavedBufConversionLow, SavedBufBaseHigh, SavedBufBaseLow, SavedBufLeadingHigh, SavedBufLeadingLow;
        /// <summary>
        /// These periods are copied from the parameters in SetValues, and ClearState sizes the
        /// queues from them, so SetValues has to run before ClearState.
        /// </summary>
        int Conversion, Base, Leading, Lead, Lagging;
        #endregion members

        #region State
        // a structure of our state (Ichimoku keeps its state in the buffers)
        struct State
        {
        }

        // a variable for saving/restoring our state
        private State SavedState;
        // a variable for saving calculated state
        private State CurrentState;
        #endregion State

        #region Indicator_Misc
        /// <summary>
        /// Produces, for example, "Ichimoku Cloud(9,26,52,26,26)" from the header Name and
        /// ParamsString.
        /// </summary>
        public override string LongNameWithParams
        { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }

        public override string ShortNameWithParams
        { get { return string.Format("Ichi({0})", ParamsString()); } }

        /// <summary>
        /// Lists the five integer parameters in a fixed order: conversion, base, leading, lead,
        /// lagging. The culture argument is not used.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1},{2},{3},{4}",
                        ParamValues[ID_ConversionPeriod].IntValue,
                        ParamValues[ID_BasePeriod].IntValue,
                        ParamValues[ID_LeadingPeriod].IntValue,
                        ParamValues[ID_Lead].IntValue,
                        ParamValues[ID_LaggingPeriod].IntValue);
        }
        #endregion Indicator_Misc

        #region SetValues
        Steema.TeeChart.Styles.HighLow Cloud;
        Steema.TeeChart.Styles.FastLine BaseLine, ConversionLine, LaggingLine;

        /// <summary>
        /// Returns a cloud fill color for a shading parameter. Values[0] is the color resolved for
        /// the parent's color set, and Values[1] is a percentage scaled to 0..255 and blended over
        /// the chart background. For 45 this gives Convert.ToInt32(45 * 255 / 100) =
        /// Convert.ToInt32(114.75) = 115. In scan mode both steps yield black.
        /// </summary>
        public Color MakeColor(int ID)
        {
            ParVal pv = ParamValues[ID];
            Color color = IsForScan ? Color.Black : pv.Values[0].Color.GetColor(this.Parent.ColorSetID);
            double percentage = pv.Values[1].Double;
            color = IsForScan ? Color.Black : ColorExtensions.Overlay(this.Parent.ChartBackgroundColor, color, Convert.ToInt32(percentage * 255 / 100));
            return color;
        }

        protected override void SetValues()
        {
            Cloud = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
            BaseLine = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
            ConversionLine = (Steema.TeeChart.Styles.FastLine)PassedSeries[2];
            LaggingLine = (Steema.TeeChart.Styles.FastLine)PassedSeries[3];

            // Copying these into fields lets ClearState size the queues and lets
            // DoCalcAndPlaceValue shift points by Lead and Lagging without reading parameters on
            // every bar.
            Conversion = ParamValues[ID_ConversionPeriod].IntValue;
            Base = ParamValues[ID_BasePeriod].IntValue;
            Leading = ParamValues[ID_LeadingPeriod].IntValue;
            Lead = ParamValues[ID_Lead].IntValue;
            Lagging = ParamValues[ID_LaggingPeriod].IntValue;

            SetColorThicknessStyle(BaseLine, ID_ColorThickBase, false);
            SetColorThicknessStyle(ConversionLine, ID_ColorThickConversion, false);
            SetColorThicknessStyle(LaggingLine, ID_ColorThickLagging, false);

            // The Leading A pen color is chosen in this order: the selected highlight color when
            // UseColorHighlight is set, black for scans, otherwise the parameter's own color.
            // Leading B follows the same rule with its own parameter.
            var posCol =UseColorHighlight ? this.SettingsSelectedColor :    IsForScan ? Color.Black : ParamValues[ID_ColorThickLeadingA].ColorValue.GetColor(this.Parent.ColorSetID);
            int   posWid = highlightwidth(ParamValues[ID_ColorThickLeadingA].ExtraIntValue);
            var negCol =UseColorHighlight ? this.SettingsSelectedColor :    IsForScan ? Color.Black : ParamValues[ID_ColorThickLeadingB].ColorValue.GetColor(this.Parent.ColorSetID);
            int   negWid = highlightwidth(ParamValues[ID_ColorThickLeadingB].ExtraIntValue);

            Color NegColor = MakeColor(ID_ColorNeg);
            Color PosColor = MakeColor(ID_ColorPos);

             // On the band only the high pen, the low pen and the two brushes are shown; the main
             // pen stays hidden.
             Cloud.Pen.Visible = false;

           // Lead Cloud.HighPen (posLeading - A) and 
           // Lag  Cloud.LowPen  (negLeading - B)
            Cloud.HighPen.Color = posCol;
            Cloud.HighPen.Width = highlightwidth(posWid);
            Cloud.HighPen.Visible = true;
            Cloud.LowPen.Color = negCol;
            Cloud.LowPen.Width = highlightwidth(negWid);
            Cloud.LowPen.Visible = true;

            // Band highlighting replaces both fills with the selected color; otherwise each fill
            // uses the blended color from MakeColor.
            Cloud.HighBrush.Color = UseColorHighlightBand ? SettingsSelectedColor : PosColor;
            Cloud.HighBrush.Visible = true;

            Cloud.LowBrush.Color =  UseColorHighlightBand ? SettingsSelectedColor : NegColor;
            Cloud.LowBrush.Visible = true;

            // Runs after the pens and brushes above have been assigned.
            SetBandStyle(Cloud, ID_ColorThickLeadingA, ID_ColorThickLeadingB);
        }
        #endregion SetValues

        #region State

        /// <summary>
        /// Rebuilds both the working and the saved queues, empty and created with the same period
        /// fields. Later CopyTo calls therefore move data between queues built from the same size.
        /// </summary>
        public override void ClearState()
        {
            BufConversionHigh = new FIFOQueue(Conversion);
            BufConversionLow = new FIFOQueue(Conversion);
            BufBaseHigh = new FIFOQueue(Base);
            BufBaseLow = new FIFOQueue(Base);
            BufLeadingHigh = new FIFOQueue(Leading);
            BufLeadingLow = new FIFOQueue(Leading);

            SavedBufConversionHigh = new FIFOQueue(Conversion);
            SavedBufConversionLow = new FIFOQueue(Conversion);
            SavedBufBaseHigh = new FIFOQueue(Base);
            SavedBufBaseLow = new FIFOQueue(Base);
            SavedBufLeadingHigh = new FIFOQueue(Leading);
            SavedBufLeadingLow = new FIFOQueue(Leading);
        }

        /// <summary>
        /// Copies the saved queues into the working ones, dropping whatever was added since the
        /// last SaveState. CurrentState is empty here, so the queues carry all of Ichimoku's
        /// per-bar history.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBufConversionHigh.CopyTo(BufConversionHigh);
            SavedBufConversionLow.CopyTo(BufConversionLow);
            SavedBufBaseHigh.CopyTo(BufBaseHigh);
            SavedBufBaseLow.CopyTo(BufBaseLow);
            SavedBufLeadingHigh.CopyTo(BufLeadingHigh);
            SavedBufLeadingLow.CopyTo(BufLeadingLow);
        }

        /// <summary>
        /// Works in the opposite direction to RestoreState, copying the working queues into the
        /// saved set.
        /// </summary>
        protected override void SaveState()
        {
            SavedState = CurrentState;
            BufConversionHigh.CopyTo(SavedBufConversionHigh);
            BufConversionLow.CopyTo(SavedBufConversionLow);
            BufBaseHigh.CopyTo(SavedBufBaseHigh);
            BufBaseLow.CopyTo(SavedBufBaseLow);
            BufLeadingHigh.CopyTo(SavedBufLeadingHigh);
            BufLeadingLow.CopyTo(SavedBufLeadingLow);
        }

        #endregion State

        /// <summary>
        /// Adds the longer of the conversion and base windows to the leading window, the lagging
        /// shift and the lead shift. With 9, 26, 52, a lead of 26 and a lagging of 26, that is 26 +
        /// 52 + 26 + 26 = 130 bars.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_ConversionPeriod].IntValue, ParamValues[ID_BasePeriod].IntValue) +
                    ParamValues[ID_LeadingPeriod].IntValue + ParamValues[ID_LaggingPeriod].IntValue + ParamValues[ID_Lead].IntValue;
        }

        #region CalcVal
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            // The candle is pushed to all six queues before any midpoint is read, so every window
            // includes the current bar.
            BufConversionHigh.Add(candle.High);
            BufConversionLow.Add(candle.Low);
            BufBaseHigh.Add(candle.High);
            BufBaseLow.Add(candle.Low);
            BufLeadingHigh.Add(candle.High);
            BufLeadingLow.Add(candle.Low);

            double high, low, dummy;

            // Only the high from the high queue and the low from the low queue are kept; the other
            // output goes to dummy. If the queues hold highs 10, 12, 11 and lows 8, 9, 7, the
            // midpoint is (12 + 7) / 2 = 9.5.
            BufConversionHigh.GetHighLow(out high, out dummy);
            BufConversionLow.GetHighLow(out dummy, out low);
            double ConversionVal = (high + low) / 2;
            SetLinePoint(ConversionLine, xCoord, ConversionVal);

            BufBaseHigh.GetHighLow(out high, out dummy);
            BufBaseLow.GetHighLow(out dummy, out low);
            double BaseVal = (high + low) / 2;
            SetLinePoint(BaseLine, xCoord, BaseVal);

            // Leading A averages the two lines just computed, so it has to come after both.
            double LeadingAVal = (ConversionVal + BaseVal) / 2;

            BufLeadingHigh.GetHighLow(out high, out dummy);
            BufLeadingLow.GetHighLow(out dummy, out low);
            double LeadingBVal = (high + low) / 2;

            // The cloud point is placed Lead bars ahead, with Leading A as its high value and
            // Leading B as its low. With Lead 26 and an interval of 60 it lands at xCoord + 1560.
            SetBandPoint(Cloud, xCoord + Lead * interval, LeadingAVal, LeadingBVal);

            // The close is plotted Lagging bars back, and SetXClipPoint is then set one interval
            // before that point.
            SetLinePoint(LaggingLine, xCoord - Lagging * interval, candle.Close);
            SetXClipPoint = xCoord - (Lagging + 1) * interval;
        }
        #endregion CalcVal

        #region Recalculate
        /// <summary>
        /// Only the shared base recalculation runs here; unlike the other three indicators, this
        /// one fills no ValueToShow.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
        #endregion Recalculate
    }
    #endregion Ind_IchimokuCloud

    // ------------------------------------------------------------------------------------
    #region Ind_InverseFisherTransformRSI

    [Serializable]
    public class Ind_InverseFisherTransformRSI : Indicator
    {
        /// <summary>
        /// The header declares a single output, named Line.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader iFH = new IndFileHeader();

                iFH.ID = "IFT"; // no spaces!
                iFH.Name = "Inverse Fisher Transform RSI";
                iFH.ShortName = "IFT";
                iFH.CompiledType = typeof(Ind_InverseFisherTransformRSI);
                iFH.Version = new System.Version(1, 0, 0, 0);
                iFH.Description = "Inverse Fisher Transform RSI - authored by John Ehlers. Creates an oscillator from weighted moving average the relative strength index (RSI) of the price.";
                iFH.MoreInfoURL = "http://www.mesasoftware.com/papers/TheInverseFisherTransform.pdf";
                iFH.ValueNames = new List<string> { "Line" };

                return iFH;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        // Indicator Parameter IDs
        public const int ID_Period = 1;
        public const int ID_IFTPeriod = 2;
        public const int ID_WildersEMA = 3;
        public const int ID_ColorMain = 100200;

        public Ind_InverseFisherTransformRSI()
        {
            IndParamCollection defs = new IndParamCollection();
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_IFTPeriod, "IFT Period", 1, 5000, 9, 1));
            // The checkbox is stored as an integer; SetValues treats any nonzero value as turning
            // Wilder's smoothing on.
            defs.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));

            ParamDefinitions = defs;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            // One slot holds the latest line value and the other the parameter ID whose color goes
            // with it. Recalculate fills both.
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        #region State
        // a structure of our state
        struct State
        {
            /// <summary>
            /// Smoothed upward and downward close-to-close moves, carried from bar to bar.
            /// </summary>
            public double lastEMAUp, lastEMADown;
            /// <summary>
            /// The close of the previous bar. It is 0 after ClearState.
            /// </summary>
            public double prevClose;
        }

        // a variable for saving/restoring our state
        private State SavedState;
        // a variable for saving calculated state
        private State CurrentState;
        #endregion State

        #region data

        /// <summary>
        /// Holds the scaled RSI values whose weighted average feeds the transform. It is sized by
        /// IFTPer.
        /// </summary>
        private FIFOQueue Buffer;
        private FIFOQueue SavedBuffer;
        private Steema.TeeChart.Styles.FastLine MainSeries;

        /// <summary>
        /// EMA factor 2 / (period + 1); for 14 that is 2 / 15 ≈ 0.1333. It is used only when
        /// Wilder's smoothing is off.
        /// </summary>
        private double EmaMultMain = 0;
        private int period;
        int IFTPer;
        bool wilders;
        #endregion data

        #region Indicator_Misc
        public override string LongNameWithParams
        { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }

        public override string ShortNameWithParams
        { get { return string.Format("^1IFT({0})", ParamsString()); } }

        /// <summary>
        /// Only the two periods appear in the names; the smoothing choice and the color are left
        /// out.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(),
                ParamValues[ID_IFTPeriod].IntValue.ToString());
        }
        #endregion Indicator_Misc

        #region SetValues
        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            IFTPer = ParamValues[ID_IFTPeriod].IntValue;
            wilders = ParamValues[ID_WildersEMA].IntValue != 0;
            // Computed once here rather than per bar, since it depends only on period.
            EmaMultMain = 2.0 / (period + 1);
            MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            // The flag passed is true only when the indicator is placed on the main chart.
            SetColorThicknessStyle(MainSeries, ID_ColorMain, (ParamValues.OnChart == IndicatorShowType.OnMain));
        }
        #endregion SetValues

        #region State

        /// <summary>
        /// Zeroes both averages and the previous close, so the next bar takes the seeding branch.
        /// It also builds fresh queues sized by IFTPer, which SetValues must already have set.
        /// </summary>
        public override void ClearState()
        {
            CurrentState.lastEMAUp = 0;
            CurrentState.lastEMADown = 0;
            CurrentState.prevClose = 0;
            Buffer = new FIFOQueue(IFTPer);

            SavedBuffer = new FIFOQueue(IFTPer);
        }

        /// <summary>
        /// The struct and the queue are restored together; restoring only one would mix values from
        /// different bars.
        /// </summary>
        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuffer.CopyTo(Buffer);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
        }
        #endregion State

        /// <summary>
        /// Asks for enough bars to cover both the IFT window and the RSI period as adjusted by
        /// AdjustForEMA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_IFTPeriod].IntValue, AdjustForEMA(ParamValues[ID_Period].IntValue));
        }

        #region CalcVal
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            // A prevClose of 0 means no bar has been seen yet, so both averages start at 0. A
            // real close of exactly 0 would also reseed them.
            if (CurrentState.prevClose == 0)
            {
                CurrentState.lastEMAUp = 0;
                CurrentState.lastEMADown = 0;
            }
            else
            {
                // Both differences start from the same change, and the branch below keeps only the
                // side that moved. A rise from 10 to 12 gives up 2 and down 0, and an unchanged
                // close gives 0 for both.
                double up = candle.Close - CurrentState.prevClose;
                double down = CurrentState.prevClose - candle.Close;
                if (candle.Close > CurrentState.prevClose)
                {
                    down = 0;
                }
                else if (candle.Close < CurrentState.prevClose)
                {
                    up = 0;
                }
                else
                {
                    up = 0;
                    down = 0;
                }

                if (wilders)
                {
                    // Wilder's smoothing: with period 14, a previous up average of 1 and a new up
                    // of 2, the result is (1 * 13 + 2) / 14 ≈ 1.0714.
                    CurrentState.lastEMAUp = ((CurrentState.lastEMAUp * (period - 1)) + up) / period;
                    CurrentState.lastEMADown = ((CurrentState.lastEMADown * (period - 1)) + down) / period;
                }
                else
                {
                    // EMA step toward the new move: with factor 0.1333, a previous value of 1 and
                    // a new up of 2, the result is 1 + 0.1333 * (2 - 1) ≈ 1.1333.
                    CurrentState.lastEMAUp = CurrentState.lastEMAUp + EmaMultMain * (up - CurrentState.lastEMAUp);
                    CurrentState.lastEMADown = CurrentState.lastEMADown + EmaMultMain * (down - CurrentState.lastEMADown);
                }
            }
            // Stored after the averages are updated, so the next bar measures its change from this
            // close.
            CurrentState.prevClose = candle.Close;

            double rsi = 100;
            // When the down average is 0, the RSI is 100, or 50 when the up average is 0 too,
            // rather than dividing by zero.
            double rs = CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
            // For an up average of 2 and a down average of 1, rs = 2 and rsi = 100 * 2 / 3 ≈
            // 66.67.
            rsi = (CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0) ? 100 : 100 * rs / (1 + rs);

            // Maps RSI 0..100 onto -5..5, so 66.67 becomes about 1.667.
            double v1 = 0.1 * (rsi - 50);
            Buffer.Add(v1);
            // The weighted average is passed through (e^2y - 1) / (e^2y + 1), which is the
            // hyperbolic tangent and keeps the line between -1 and 1. A y of 1.667 gives about
            // 0.931.
            double v2 = Buffer.WeightedAverage;
            double e2y = Math.Exp(2 * v2);
            double value = (e2y - 1) / (e2y + 1);
            SetLinePoint(MainSeries, xCoord, value);
        }
        #endregion CalcVal

        #region Recalculate
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last Y value of the first series, or 0 when there is no series or no point
            // yet.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorMain;
        }
        #endregion Recalculate
    }
    #endregion Ind_InverseFisherTransformRSI

    // ------------------------------------------------------------------------------------
    #region Ind_LeastSquaresMomentum
    [Serializable]
    public class Ind_LeastSquaresMomentum : Indicator
    {
        /// <summary>
        /// Unlike the other headers, this one sets no description or info link.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader iFH = new IndFileHeader();

                iFH.ID = "LSM"; // no spaces!
                iFH.Name = "Least Squares Momentum";
                iFH.ShortName = "LSM";
                iFH.CompiledType = typeof(Ind_LeastSquaresMomentum);
                iFH.Version = new System.Version(1, 0, 0, 0);
                iFH.ValueNames = new List<string> { "Line" };

                return iFH;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        // Indicator Parameter IDs
        public const int ID_Period = 1;
        public const int ID_BasedOn = 2;
        public const int ID_ColorThick = 100200;

        public Ind_LeastSquaresMomentum()
        {
            IndParamCollection defs = new IndParamCollection();
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
            defs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));

            ParamDefinitions = defs;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        #region data

        /// <summary>
        /// Queued terms for a least squares fit: the x position, the value, x squared and x times
        /// value. Their sums give the slope.
        /// </summary>
        protected FIFOQueue BufX, BufY, BufX2, BufXY;
        protected FIFOQueue SavedBufX, SavedBufY, SavedBufX2, SavedBufXY;
        protected Steema.TeeChart.Styles.FastLine theSeries;
        protected int period;
        protected int basedOn;
        /// <summary>
        /// The screen x of the first bar processed, which becomes bar 0. Recalculate zeroes it on a
        /// full recalc, so the next processed bar sets it again.
        /// </summary>
        protected double initx = 0;
        #endregion data

        #region Indicator_Misc
        public override string LongNameWithParams
        { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }

        public override string ShortNameWithParams
        { get { return string.Format("^1LSM({0})", ParamsString()); } }

        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return string.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
        }
        #endregion Indicator_Misc

        #region SetValues
        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            // Index into StandardBasedOnItems, passed to GetCandleValue to choose which candle
            // price is regressed.
            basedOn = ParamValues[ID_BasedOn].IntValue;

            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick, (ParamValues.OnChart == IndicatorShowType.OnMain));
        }
        #endregion SetValues

        #region State

        /// <summary>
        /// Queue sizes come from period, so SetValues has to run first.
        /// </summary>
        public override void ClearState()
        {
            BufX = new FIFOQueue(period);
            BufY = new FIFOQueue(period);
            BufX2 = new FIFOQueue(period);
            BufXY = new FIFOQueue(period);

            SavedBufX = new FIFOQueue(period);
            SavedBufY = new FIFOQueue(period);
            SavedBufX2 = new FIFOQueue(period);
            SavedBufXY = new FIFOQueue(period);
        }

        /// <summary>
        /// There is no state struct here, and initx is not among the values saved and restored.
        /// </summary>
        protected override void RestoreState()
        {
            SavedBufX.CopyTo(BufX);
            SavedBufY.CopyTo(BufY);
            SavedBufX2.CopyTo(BufX2);
            SavedBufXY.CopyTo(BufXY);
        }

        protected override void SaveState()
        {
            BufX.CopyTo(SavedBufX);
            BufY.CopyTo(SavedBufY);
            BufX2.CopyTo(SavedBufX2);
            BufXY.CopyTo(SavedBufXY);
        }
        #endregion State

        /// <summary>
        /// One full regression window.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        #region CalcVal
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            var val = GetCandleValue(candle, basedOn);
            if (initx == 0)
                initx = xCoord;

            // Turns the screen x into a bar count from the first bar: with an interval of 60, a
            // candle at initx + 180 gets x = 3.
            double x = (xCoord - initx) / interval; // 0 .. N-1
            BufX.Add(x);
            BufY.Add(val);
            BufX2.Add(x * x);
            BufXY.Add(x * val);

            // The slope is (n Σxy - Σx Σy) / (n Σx² - (Σx)²). For queued x 0, 1, 2 and values 10,
            // 12, 14: n = 3, Σx = 3, Σy = 36, Σx² = 5 and Σxy = 40, so (120 - 108) / (15 - 9) = 2.
            double denominator = BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum;
            double slope = 0.0;
            // With a single queued point at x the denominator is x² - x² = 0, so the slope stays 0
            // instead of dividing by zero.
            if (denominator != 0)
            {
                slope = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / denominator;
            }
            SetLinePoint(theSeries, xCoord, slope);
        }
        #endregion CalcVal

        #region Recalculate
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            // The reset happens before BaseRecalculate, so a full rebuild counts x from its first
            // bar again.
            if (FullRecalc)
                initx = 0;
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last Y value of the first series, or 0 when there is none.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
        #endregion Recalculate
    }
    #endregion Ind_LeastSquaresMomentum

    // ------------------------------------------------------------------------------------
    #region Ind_LinearRegressionForecast
    [Serializable]
    public class Ind_LinearRegressionForecast : Indicator
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader iFH = new IndFileHeader();

                iFH.ID = "LRF"; // no spaces!
                iFH.Name = "Linear Regression Forecast";
                iFH.ShortName = "LRF";
                iFH.CompiledType = typeof(Ind_LinearRegressionForecast);
                iFH.Version = new System.Version(1, 0, 0, 0);
                iFH.Description = "Linear Regression Forecast - does regression analysis on the data that may be pre-smoothed, projects the regression line.";
                iFH.ValueNames = new List<string> { "Line" };

                return iFH;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        // Indicator Parameter IDs
        public const int ID_MAType = 1;
        public const int ID_MAPeriod = 2;
        public const int ID_BasedOn = 3;
        public const int ID_Period = 4;
        public const int ID_Forecast = 5;
        public const int ID_ColorThick = 100200;

        public Ind_LinearRegressionForecast()
        {
            IndParamCollection defs = new IndParamCollection();
            // Only EMA and SMA are offered, matching the two cases in DoCalcAndPlaceValue's
            // switch. Any other value would leave the price unsmoothed.
            IndComboItem[] cbItms =
            {
                new IndComboItem((int)MAType.EMA, EnumUtil.GetEnumString(MAType.EMA)),
                new IndComboItem((int)MAType.SMA, EnumUtil.GetEnumString(MAType.SMA))
            };
            defs.Add(IndParamDef.NewComboBoxParam(ID_MAType, "MA Type", 0, cbItms));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_MAPeriod, "MA Period", 1, 5000, 9, 1));
            defs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Reg. Period", 1, 5000, 20, 1));
            // The number of bars ahead of the current bar at which the regression line is
            // evaluated.
            defs.Add(IndParamDef.NewIntegerSpinParam(ID_Forecast, "Forecast", 1, 20, 1, 1));
            defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)Color.Empty, 0, SysDraw2D.DashStyle.Solid, false));

            ParamDefinitions = defs;

            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        #region State
        // a structure of our state
        struct State
        {
            /// <summary>
            /// The running EMA of the smoothing stage, carried from bar to bar.
            /// </summary>
            public double lastEMA;
        }

        // a variable for saving/restoring our state
        private State SavedState;
        // a variable for saving calculated state
        private State CurrentState;
        #endregion State

        #region data

        /// <summary>
        /// Buf feeds the SMA and is sized by MAperiod. The four regression queues hold the x, y, x²
        /// and xy terms of the smoothed values and are sized by period.
        /// </summary>
        protected FIFOQueue Buf;
        protected FIFOQueue BufX, BufY, BufX2, BufXY;
        protected FIFOQueue SavedBuf;
        protected FIFOQueue SavedBufX, SavedBufY, SavedBufX2, SavedBufXY;
        protected Steema.TeeChart.Styles.FastLine theSeries;
        protected int MAperiod;
        protected MAType MAType;
        protected int period;
        protected int forecast;
        protected int basedOn;
        protected double initx = 0;
        /// <summary>
        /// 2 / (MAperiod + 1); an MA period of 9 gives 0.2.
        /// </summary>
        private double EMAMult;
        #endregion data

        #region Indicator_Misc
        public override string LongNameWithParams
        { get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }

        public override string ShortNameWithParams
        { get { return string.Format("^1LRF({0})", ParamsString()); } }

        /// <summary>
        /// Besides formatting, this also writes the MAType field from the parameter. The result
        /// looks like "EMA(9),20,1": smoothing type and period, then regression period and
        /// forecast.
        /// </summary>
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            MAType = (MAType)ParamValues[ID_MAType].IntValue;
            return string.Format("{2}({3}),{0},{1}",
                    ParamValues[ID_Period].LongValue.ToString(),ParamValues[ID_Forecast].LongValue.ToString(),
                    MAType==PRIRONOR.Charting.MAType.EMA?"EMA":"SMA", ParamValues[ID_MAPeriod].LongValue.ToString()
                    );
        }
        #endregion Indicator_Misc

        #region SetValues
        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            MAperiod = ParamValues[ID_MAPeriod].IntValue;
            MAType = (MAType)ParamValues[ID_MAType].IntValue;
            EMAMult = 2.0 / (MAperiod + 1);
            forecast = ParamValues[ID_Forecast].IntValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
            SetColorThicknessStyle(theSeries, ID_ColorThick, false);
        }
        #endregion SetValues

        #region State

        public override void ClearState()
        {
            CurrentState.lastEMA = 0;
            // Buf and the regression queues use different sizes, both set in SetValues.
            Buf = new FIFOQueue(MAperiod);
            BufX = new FIFOQueue(period);
            BufY = new FIFOQueue(period);
            BufX2 = new FIFOQueue(period);
            BufXY = new FIFOQueue(period);

            SavedBuf = new FIFOQueue(MAperiod);
            SavedBufX = new FIFOQueue(period);
            SavedBufY = new FIFOQueue(period);
            SavedBufX2 = new FIFOQueue(period);
            SavedBufXY = new FIFOQueue(period);
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
            SavedBuf.CopyTo(Buf);
            SavedBufX.CopyTo(BufX);
            SavedBufY.CopyTo(BufY);
            SavedBufX2.CopyTo(BufX2);
            SavedBufXY.CopyTo(BufXY);
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buf.CopyTo(SavedBuf);
            BufX.CopyTo(SavedBufX);
            BufY.CopyTo(SavedBufY);
            BufX2.CopyTo(SavedBufX2);
            BufXY.CopyTo(SavedBufXY);
        }
        #endregion State

        /// <summary>
        /// Asks for the larger of the regression window and the smoothing period as adjusted by
        /// AdjustForEMA.
        /// </summary>
        public override int BarsNeededForAccurateValue()
        {
            return Math.Max(ParamValues[ID_Period].IntValue, AdjustForEMA(ParamValues[ID_MAPeriod].IntValue));
        }

        #region CalcVal
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval,
            bool onCandle, bool FullRecalc)
        {
            var val = GetCandleValue(candle, basedOn);
            if (initx == 0)
                initx = xCoord;

            // Pre-smoothing replaces val, so the regression below runs on averaged values rather
            // than raw prices.
            switch (MAType)
            {
                case MAType.SMA:
                    Buf.Add(val);
                    val = Buf.Average;
                    break;
                case MAType.EMA:
                    // On a full recalc with no points plotted yet, the EMA is seeded with the
                    // first value. Otherwise it steps toward the new value: with a previous EMA of
                    // 10, a value of 15 and a factor of 0.2, it becomes 11.
                    if (FullRecalc && theSeries.XValues.Count == 0)
                        CurrentState.lastEMA = val;
                    else
                        CurrentState.lastEMA = CurrentState.lastEMA + EMAMult * (val - CurrentState.lastEMA); // standard EMA
                    val = CurrentState.lastEMA;
                    break;
            }

            double x = (xCoord - initx) / interval; // 0 .. N-1
            BufX.Add(x);
            BufY.Add(val);
            BufX2.Add(x * x);
            BufXY.Add(x * val);

            double denominator = BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum;
            double slope = 0.0;
            if (denominator != 0)
            {
                slope = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / denominator;
            }
            // The intercept of the fitted line at x = 0 is (Σy - slope Σx) / n. For x 0, 1, 2 and
            // values 10, 12, 14 the slope is 2, so this is (36 - 2 * 3) / 3 = 10.
            double original_regress_value = (BufY.Sum - slope * BufX.Sum) / BufX.Count;

            // Evaluates the line forecast bars past this bar but plots the result at the current
            // xCoord. With x = 2, forecast 1, slope 2 and intercept 10, that is 3 * 2 + 10 = 16.
            double forecast_value = (x+forecast) * slope + original_regress_value;
            SetLinePoint(theSeries, xCoord, forecast_value);
        }
        #endregion CalcVal

        #region Recalculate
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
        {
            if (FullRecalc)
                initx = 0;
            BaseRecalculate(candles, interval, series, FullRecalc);

            // Shows the last Y value of the first series, or 0 when there is none.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = ID_ColorThick;
        }
        #endregion Recalculate
    }
    #endregion Ind_LinearRegressionForecast
}
