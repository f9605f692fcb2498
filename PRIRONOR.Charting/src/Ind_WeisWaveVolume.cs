/*
 * Builds a Weis-wave style volume histogram. Each candle's volume is added to a running total, and
 * that total restarts whenever the close reverses past a threshold measured from the last pivot.
 * SetValues turns the parameters into mode flags, the sensitivity and the colors, and ClearState
 * reads ATRPeriod to size the ATR queues, so it depends on SetValues having run first.
 * DoCalcAndPlaceValue advances the wave state for each candle and plots the total as a bar colored
 * by wave direction. SaveState and RestoreState move that state and the ATR queue to and from a
 * snapshot. GetTraceValues reads the volume and the direction back from the plotted bars.
 */
using Steema.TeeChart;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Globalization;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Per-candle state lives in the State struct plus one ATR queue, and each has a saved
    /// counterpart for the snapshot and rollback methods.
    /// </summary>
    [Serializable]
    public class Ind_WeisWaveVolume : Indicator
    {
        public const int ID_Value = 1;
        public const int ID_PointPercent = 2;
        public const int ID_BasedOn = 3;
        public const int ID_ATRPeriod = 4;
        public const int ID_Misc = 5;
        public const int ID_ColorUp = 100200;
        public const int ID_ColorDn = 100201;

        /// <summary>
        /// Because State is a struct, assigning it to or from this field copies all four values.
        /// </summary>
        private State SavedState;
        private State CurrentState;
        /// <summary>
        /// Rolling window of ranges, ATRPeriod long, used only in ATR mode; its average times Value
        /// gives the swing threshold.
        /// </summary>
        private FIFOQueue ATRBuf;
        private FIFOQueue SavedATRBuf;
        /// <summary>
        /// One of percent, points and UseATR is true when the combo value is 0, 1 or 2; if none is,
        /// the threshold keeps its default of 0.1.
        /// </summary>
        private bool percent;
        private bool points;
        private bool UseATR;
        private int ATRPeriod;
        private double Value;
        Bar theSeries;

        PaintbarBase.ValueSource ValSource;
        private Color ColorUp;
        private Color ColorDown;


        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader hdr = new IndFileHeader();
                hdr.ID = "WeissWaveVolume";
                hdr.Name = "Weis Wave Volume";
                hdr.ShortName = "WWV";
                hdr.CompiledType = typeof(Ind_WeisWaveVolume);
                hdr.Version = new Version(1, 0, 0, 0);
                hdr.Description = "Weis Wave Volume - accumulates trend volume";
                hdr.MoreInfoURL = "";
                hdr.CanBeUsedInPaintbar = true;
                hdr.ValueNames = new List<string> { "Value", "Direction" };
                return hdr;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static IndicatorHistOrIntraday HistOrIntraREF
        {
            get { return IndicatorHistOrIntraday.Both; }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMainLowerThird; }
        }

        /// <summary>
        /// Interval from the last Recalculate, which GetTraceValues passes when reading bar colors;
        /// it is 1 until the first recalculation.
        /// </summary>
        long PassedInterval = 1;

        public Ind_WeisWaveVolume()
        {
            // Combo values map 0 to percent of close, 1 to fixed points and 2 to ATR multiples,
            // matching the checks in SetValues and ParamsString.
            IndComboItem[] PointOrPercentItems = new IndComboItem[] { new IndComboItem(0, "Percent"), new IndComboItem(1, "Points"), new IndComboItem(2, "ATR") };
            IndComboItem[] BasedOnItems = new IndComboItem[] { new IndComboItem(0, "Close"), new IndComboItem(1, "Open"), new IndComboItem(2, "High/Low"), new IndComboItem(4, "(H+L)/2"), new IndComboItem(5, "(O+C)/2"), new IndComboItem(6, "(H+L+C)/3"), new IndComboItem(7, "(H+L+C+O)/4") };
            IndParamCollection pdef = new IndParamCollection();
            pdef.Add(IndParamDef.NewFloatSpinParam(ID_Value, "Sensitivity", 0, int.MaxValue, 1, 0.2, "1234567"));
            pdef.Add(IndParamDef.NewComboBoxParam(ID_PointPercent, "", 0, PointOrPercentItems));
            pdef.Add(IndParamDef.NewLabel(ID_Misc, "If ATR - Period", ContentAlignment.TopRight));
            pdef.Add(IndParamDef.NewIntegerSpinParam(ID_ATRPeriod, "", 1, int.MaxValue, 10, 1, "1234567"));
            pdef.Add(IndParamDef.NewColorParam(ID_ColorUp, "Up", new MTColor(3), false));
            pdef.Add(IndParamDef.NewColorParam(ID_ColorDn, "Down", new MTColor(4), false));
            pdef[100002].HideParam = true;
            ParamDefinitions = pdef;
            SeriesTypeList.Add(IndSeriesTypes.Bar);
            ValueToShow = new double[1];
            ColorForValueToShow = new int[1];
        }

        public override string LongNameWithParams
        {
            get
            {
                string s = ParamsString();
                return string.Format("{1}({0})", s, CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                string s = ParamsString();
                return string.Format("WWV({0})", s);
            }
        }

        /// <summary>
        /// Formats the sensitivity with up to four decimals in the given or current culture, then a
        /// unit suffix: 1.5 gives "1.5%" in percent mode, "1.5" in points mode and "1.5ATR(10)" in
        /// ATR mode with period 10.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            string str = "";
            switch (ParamValues[ID_PointPercent].IntValue)
            {
                case 0: str = "%"; break;
                case 1: str = ""; break;
                case 2: str = $"ATR({ParamValues[ID_ATRPeriod].IntValue})"; break;
            }
            return $"{ParamValues[ID_Value].FloatValue.ToString("##0.####", culture)}{str}";
        }
        protected override void SetValues()
        {
            Value = ParamValues[ID_Value].FloatValue;
            points = ParamValues[ID_PointPercent].IntValue == 1;
            percent = ParamValues[ID_PointPercent].IntValue == 0;
            UseATR = ParamValues[ID_PointPercent].IntValue == 2;
            ATRPeriod = ParamValues[ID_ATRPeriod].IntValue;

            string csID = "DEFAULT";
            theSeries = (Bar)PassedSeries[0];

            Highlight(ref theSeries);
            // Colors are resolved only when a parent supplies a color set; otherwise ColorUp and
            // ColorDown keep their previous values.
            if (Parent != null)
            {
                csID = Parent.ColorSetID;
                ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor(csID);
                ColorDown = ParamValues[ID_ColorDn].ColorValue.GetColor(csID);
            }

            // On the main chart both colors are blended halfway toward the background, and
            // GetTraceValues compares against this blended ColorUp.
            if (ParamValues.OnChart == IndicatorShowType.OnMain)
            {
                ColorUp = ColorUp.Fade(ChartColors.Back1, 0.5);
                ColorDown = ColorDown.Fade(ChartColors.Back1, 0.5);
            }
        }

        /// <summary>
        /// Dropping ValSource makes GetTraceValues rebuild it against the series bound by the
        /// latest SetValues.
        /// </summary>
        public override void ClearState()
        {
            ValSource = null;
            CurrentState = new State();
            ATRBuf = new FIFOQueue(ATRPeriod);
            SavedATRBuf = new FIFOQueue(ATRPeriod);
        }

        protected override void RestoreState()
        {
            // The ATR queue is restored with CopyTo into the live queue rather than by reassigning
            // the field.
            CurrentState = SavedState;
            SavedATRBuf.CopyTo(ATRBuf);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            ATRBuf.CopyTo(SavedATRBuf);
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            // Calls without onCandle leave both the state and the series untouched.
            if (!onCandle) return;
            double diff = 0.1;
            double ATR = 0;
            double close = candle.Close;

            // In percent mode a close of 200 with Value 1 gives diff 2; points mode uses Value
            // directly as diff.
            if (percent)
                diff = close * Value / 100.0;
            else if (points)
                diff = Value;
            else if (UseATR)
            {
                // The first entry uses the plain high-low range because no previous close exists
                // yet; later entries use the true range against CurrentState.prevClose.
                if (ATRBuf.Count != 0)
                {
                    ATR = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
                }
                else
                {
                    ATR = candle.High - candle.Low;
                }
                ATRBuf.Add(ATR);
                // With ranges 2, 4 and 3 in the window and Value 1.5, diff is 3 × 1.5 = 4.5.
                diff = ATRBuf.Average * Value;
            }


            // Zero marks an unset pivot, so the first candle's close becomes the starting pivot.
            if (CurrentState.lastPivot == 0)
            {
                CurrentState.lastPivot = close;
            }

            // there is a newswing
            if (Math.Abs(close - CurrentState.lastPivot) > diff)
            {
                // A reversal needs the close to lie more than diff beyond the pivot against the
                // wave, and the total then restarts at this candle's volume. In points mode with
                // Value 1, pivot 100 in an up wave and a close of 98.5 (below 99) turn the wave
                // down.
                if (CurrentState.prevUp && close < CurrentState.lastPivot - diff)
                {
                    CurrentState.prevUp = false;
                    CurrentState.CumulativeVolume = candle.Volume;
                }
                else if (!CurrentState.prevUp && close > CurrentState.lastPivot + diff)
                {
                    CurrentState.prevUp = true;
                    CurrentState.CumulativeVolume = candle.Volume;
                }
                else
                    CurrentState.CumulativeVolume += candle.Volume;

                // After any move larger than diff the pivot jumps to this close, whichever branch
                // ran.
                CurrentState.lastPivot = close;
            }
            else
            {
                // no newswing: continue making new high or new low
                if (close > CurrentState.lastPivot && CurrentState.prevUp)
                    CurrentState.lastPivot = close;
                else if (close < CurrentState.lastPivot && !CurrentState.prevUp)
                    CurrentState.lastPivot = close;

                CurrentState.CumulativeVolume += candle.Volume;
            }

            Color col = CurrentState.prevUp ? ColorUp : ColorDown;
            SetBarPoint(theSeries, xCoord, CurrentState.CumulativeVolume, col);

            // Kept for the next candle's true range.
            CurrentState.prevClose = candle.Close;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            PassedInterval = interval;
            BaseRecalculate(candles, interval, series, FullRecalc);
            // Shows the last value of the first series, or 0 when there is none.
            ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
            ColorForValueToShow[0] = -1;
        }

        public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            TraceValue[] res = new TraceValue[2];
            // Created lazily because theSeries is bound in SetValues and ClearState clears this
            // source.
            if (ValSource == null) ValSource = new PaintbarBase.ValueSource(theSeries, 0);
            res[0].value = ValSource.GetDoubleValue(XCoord, 0);
            // Direction comes back from the bar color: 1 when it equals ColorUp, otherwise -1.
            res[1].value = ValSource.GetColorValue(XCoord, PassedInterval) == ColorUp ? 1 : -1;
            return res;
        }

        /// <summary>
        /// prevClose feeds the true range, prevUp is the wave direction, lastPivot is the reference
        /// close, and CumulativeVolume is the running wave total.
        /// </summary>
        private struct State
        {
            public double prevClose;
            public bool prevUp;
            public double lastPivot;
            public double CumulativeVolume;
        }
    }
}
