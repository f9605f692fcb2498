/*
 * Plots a trailing stop that sits a multiple of the average true range below price while long and
 * above price while short, and switches sides when a close crosses it. SetValues reads the
 * parameters and binds the two line series. It must run before ClearState, because the queue
 * capacity comes from period. DoCalcAndPlaceValue advances CurrentState and the SMA queue one
 * candle at a time, and SaveState and RestoreState copy both into and back from the Saved fields
 * together. Recalculate reports the last value of each line for display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Globalization;
using System.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_ATRTrailingStop : Indicator
    {
        public const int ID_Period = 1;
        public const int ID_Multiplier = 2;
        public const int ID_BasedOn = 3;
        public const int ID_MA = 4;

        public const int ID_ColorTop = 100200;
        public const int ID_ColorBot = 100201;

        /// <summary>
        /// Running values carried from one candle to the next, kept in a struct so SaveState and
        /// RestoreState can copy them whole with a single assignment.
        /// </summary>
        private struct State
        {
            public double prevClose;
            public double prevEMA;
            public double prevATR;
            /// <summary>
            /// Stop level from the previous candle; -1 means there is none yet, which turns off the
            /// ratchet on the next candle.
            /// </summary>
            public double prevStop;
            public bool GoingLong;
        }

        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Holds recent true ranges for the SMA option; Buffer is the live queue and SavedBuffer
        /// its snapshot.
        /// </summary>
        private FIFOQueue SavedBuffer;
        private FIFOQueue Buffer;

        private FastLine ShortSeries;
        private FastLine LongSeries;

        private int period;
        private int whichMA;
        private double fMult;
        private double fATR;
        private int basedOn;

        public static new IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader ifh = new IndFileHeader();
                ifh.ID = "ATRTrailingStop";
                ifh.Name = "ATR Trailing Stop";
                ifh.ShortName = "AtrTrStp";
                ifh.CompiledType = typeof(Ind_ATRTrailingStop);
                ifh.Version = new Version(1, 0, 0, 0);
                ifh.Description = "ATR Trailing Stop - originally by Welles Wilder, sets a trailing stop based on a multiple of Average True Range.";
                ifh.MoreInfoURL = "";

                ifh.ValueNames = new List<string> { "Short", "Long"};

                return ifh;
            }
        }

        public static new IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnMain; }
        }

        public Ind_ATRTrailingStop()
        {
            IndComboItem[] BasedOnItems = { new IndComboItem(0, "Close"), new IndComboItem(1, "High/Low") };
            IndComboItem[] MATypes = { new IndComboItem(0, "EMA"), new IndComboItem(1, "SMA") };
            
            IndParamCollection ipc = new IndParamCollection();
            // TR period is 1 to 5000 (default 21) and the multiplier 0.1 to 100 (default 2.5); the
            // combo values 0 and 1 are what basedOn and whichMA are tested against in
            // DoCalcAndPlaceValue.
            ipc.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "TR Period", 1, 5000, 21, 1, "12345678"));
            ipc.Add(IndParamDef.NewFloatSpinParam(ID_Multiplier, "Multiplier", 0.1, 100.0, 2.5, 0.1, "12345678"));
            ipc.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, BasedOnItems));
            ipc.Add(IndParamDef.NewComboBoxParam(ID_MA, "MA Type", 0, MATypes));
            
            ipc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorBot, "Long", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
            ipc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorTop, "Short", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid));
             
            ParamDefinitions = ipc;

            SeriesTypeList.Add(IndSeriesTypes.Line);
            SeriesTypeList.Add(IndSeriesTypes.Line);

            ValueToShow = new double[2];
            ColorForValueToShow = new int[2];
        }

        public override string LongNameWithParams
        {
            get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return String.Format("^^{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); }
        }

        /// <summary>
        /// Joins period and multiplier with a comma, the multiplier with at most three decimals in
        /// the given culture or the current one; period 21 and multiplier 2.5 give "21,2.5".
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            long p1 = ParamValues[ID_Period].LongValue;
            double p2 = ParamValues[ID_Multiplier].FloatValue;
            
            return String.Format("{0},{1}", p1, p2.ToString("##0.###", culture));
        }

        protected override void SetValues()
        {
            period = ParamValues[ID_Period].IntValue;
            whichMA = ParamValues[ID_MA].IntValue;
            // The cast to double avoids integer division; period 21 gives 2 / 22 ≈ 0.0909, so each
            // new true range pulls the EMA about 9% of the way toward it.
            fATR = (double)2 / (period + 1);
            fMult = ParamValues[ID_Multiplier].FloatValue;
            basedOn = ParamValues[ID_BasedOn].IntValue;

            ShortSeries = (FastLine)PassedSeries[0];
            LongSeries = (FastLine)PassedSeries[1];

            // Zeros are hidden on both lines, which pairs with DoCalcAndPlaceValue writing 0 to
            // the side that is not active.
            ShortSeries.ShowZeros = false;
            LongSeries.ShowZeros = false;

            SetColorThicknessStyle(ShortSeries, ID_ColorTop);
            SetColorThicknessStyle(LongSeries, ID_ColorBot);
        }

        /// <summary>
        /// Fresh queues sized by period, the long direction and the prevClose sentinel send the
        /// next candle into the first-candle branch, which overwrites prevEMA, prevATR and
        /// prevStop, so they are not reset here.
        /// </summary>
        public override void ClearState()
        {
            Buffer = new FIFOQueue(period);
            SavedBuffer = new FIFOQueue(period);

            CurrentState.GoingLong = true;
            CurrentState.prevClose = -9999;
        }
        protected override void RestoreState()
        {
            // Rolls back the struct and the queue together so the two stay in step.
            CurrentState = SavedState;
            SavedBuffer.CopyTo(Buffer);
        }
        protected override void SaveState()
        {
            SavedState = CurrentState;
            Buffer.CopyTo(SavedBuffer);
        }

        public override int BarsNeededForAccurateValue()
        {
            return -1;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
            double TR;
            double ATR = 0;
            
            // -9999 marks that no candle has been processed since ClearState.
            if (CurrentState.prevClose != -9999)
            {
                // True range against the previous close, then smoothed by the chosen MA type; a
                // whichMA other than 0 or 1 leaves ATR at 0.
                TR = GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);

                switch (whichMA)
                {
                    case 0:
                        // EMA step: previous 2.0, TR 3.1 and factor 0.0909 give 2.0 + 0.0909 × 1.1
                        // ≈ 2.1.
                        CurrentState.prevEMA = CurrentState.prevEMA + fATR * (TR - CurrentState.prevEMA);
                        ATR = CurrentState.prevEMA;
                        break;
                    case 1:
                        Buffer.Add(TR);
                        ATR = Buffer.Average;
                        break;
                }
            }
            else
            {
                // The first candle has no previous close, so its high-low span seeds the EMA, the
                // queue and prevATR, and prevStop is cleared to -1.
                TR = candle.High - candle.Low;
                CurrentState.prevEMA = TR;
                CurrentState.prevATR = TR;
                CurrentState.prevStop = -1;
                Buffer.Add(TR);
                ATR = TR;
            }

            // Stored only after the true range above has used the old close.
            CurrentState.prevClose = candle.Close;

            double TS1 = 0;
            double TS2 = 0;
            
            if (CurrentState.GoingLong)
            {
                // The stop uses prevATR, the average from the previous candle, because ATR is
                // written to prevATR only at the end. Example on Close: close 100, prevATR 2 and
                // multiplier 2.5 give 100 - 5 = 95.
                if (basedOn == 0)
                    TS1 = candle.Close - fMult * CurrentState.prevATR; // regular trailing stop
                else
                    TS1 = candle.Low - fMult * CurrentState.prevATR;

                // Ratchet: while long the stop may only rise, so a previous stop of 96 replaces
                // the 95 above.
                if (CurrentState.prevStop != -1 && TS1 < CurrentState.prevStop)
                    TS1 = CurrentState.prevStop;
                CurrentState.prevStop = TS1;
                // A close below the stop switches to short: the long line gets 0 for this candle,
                // and a short stop above price becomes prevStop, so the next short candle ratchets
                // down from it.
                if (candle.Close < TS1) // reverse
                {
                    CurrentState.GoingLong = !CurrentState.GoingLong;
                    TS1 = 0;
                    if (basedOn == 0)
                        TS2 = candle.Close + fMult * CurrentState.prevATR;
                    else
                        TS2 = candle.High + fMult * CurrentState.prevATR;
                    CurrentState.prevStop = TS2;
                }
            }
            else //going short
            {
                // Mirror of the long case: the stop sits above price and may only fall.
                if (basedOn == 0)
                    TS2 = candle.Close + fMult * CurrentState.prevATR; // regular trailing stop
                else
                    TS2 = candle.High + fMult * CurrentState.prevATR;

                if (CurrentState.prevStop != -1 && TS2 > CurrentState.prevStop)
                    TS2 = CurrentState.prevStop;
                CurrentState.prevStop = TS2;
                // A close above the stop switches back to long with a new stop below price.
                if (candle.Close > TS2) // reverse
                {
                    CurrentState.GoingLong = !CurrentState.GoingLong;
                    TS2 = 0;
                    if (basedOn == 0)
                        TS1 = candle.Close - fMult * CurrentState.prevATR;
                    else
                        TS1 = candle.Low - fMult * CurrentState.prevATR;
                    CurrentState.prevStop = TS1;
                }
            }

            // Saved last, so the next candle's stop uses this candle's ATR, one bar behind.
            CurrentState.prevATR = ATR;

            // At most one side gets a non-zero stop per candle; the other gets 0.
            SetLinePoint(LongSeries, xCoord, TS1);
            SetLinePoint(ShortSeries, xCoord, TS2);
        }

        /// <summary>
        /// Legend sample: a thin strip in the Short color along the top of R and one in the Long
        /// color along the bottom, filled by the brush alone because the pen is hidden.
        /// </summary>
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            g.Pen.Visible = false;

            ParVal p = ParamValues[ID_ColorTop];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + 1, R.Right, R.Top + 3);

            p = ParamValues[ID_ColorBot];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - 3, R.Right, R.Bottom-1);
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            BaseRecalculate(candles, interval, series, FullRecalc);

            // After the base pass, the last Y of each series is shown, or 0 when the series is
            // missing or empty; ColorForValueToShow holds parameter IDs, not colors.
            ValueToShow[0] = series.Count <= 0 || series[0].Count <= 0 ? 0 : series[0].YValues[series[0].Count - 1];
            ColorForValueToShow[0] = ID_ColorTop;

            ValueToShow[1] = series.Count <= 1 || series[1].Count <= 0 ? 0 : series[1].YValues[series[1].Count - 1];
            ColorForValueToShow[1] = ID_ColorBot;

        }
    }
}
