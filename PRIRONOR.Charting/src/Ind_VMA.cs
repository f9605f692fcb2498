using PRIRONOR.Shared;
using Steema.TeeChart;
using Steema.TeeChart.Functions;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
	/// <summary>
    ///Variable Moving Average (VMA) or Vidya is an exponential moving average that automatically adjusts the smoothing constant of its coefficient based on market volatility.
    ///It can be used as an improved moving average or trend following indicator.It was developed by Tushar Chande in 1992 
    /// </summary>
    [Serializable]
    public class Ind_VMA : Indicator
	{
		#region Parameters related constants

		public const Int32 ID_Period = 1;
        public const Int32 ID_VolPeriod = 2;
        public const Int32 ID_BasedOn = 3;

		public const Int32 ID_ColorMain = 100200;

		#endregion

		#region Private fields

		private State SavedState;

		private State CurrentState;

		private FIFOQueue AbsBuff;

		private FIFOQueue SavedAbsBuff;

        private FIFOQueue ValBuff;

		private FIFOQueue SavedValBuff;

		private FastLine MainSeries;

		private Int32 period;
        private Int32 volperiod;
        private Int32 basedOn;
        private Double Mult;

		#endregion

		#region Own constructor

		public Ind_VMA()
		{
			// Vidya-style average: an EMA whose multiplier is scaled each candle by the volatility
			// index VI.
			IndParamCollection Params = new IndParamCollection();

			// Period sets both the base EMA multiplier and the length of the absolute-change
			// buffer.
			Params.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period",
													   1, 20000, 20, 1, "12345678"));
            // Volatility Period sets only how many recent values the VI numerator spans.
            Params.Add(IndParamDef.NewIntegerSpinParam(ID_VolPeriod, "Volatility Period",
                                                       1, 20000, 5, 1, "12345678"));
            Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On",
                                                    0, StandardBasedOnItems));
            Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", Color.Empty));
            ParamDefinitions = Params;

			#region Series Types

			SeriesTypeList.Add(IndSeriesTypes.Line);	//Main line

			#endregion
            ValueToShow = new Double[1]; // Value that will be shown in legend - one value array per indicator
            ColorForValueToShow = new int[1]; // Index of the color to use when indicator is in legend - one array per indicator
		}

		#endregion

		#region Overriden methods

		/// <summary>
        /// Description of this indicator (read-only).
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader H = new IndFileHeader();

                H.ID = "VMA";
                H.Name = "VMA";
                H.ShortName = "VMA";

                H.CompiledType = typeof(Ind_VMA);
                H.Version = new Version(1, 0, 0, 0);
                H.Description = "Variable Moving Average - created by Tushar S. Chande in 1992. An EMA that is modified by volatility.";
                H.MoreInfoURL = "http://etfhq.com/blog/2011/02/22/variable-moving-average-vma-volatility-index-dynamic-average-vidya/";

                H.ValueNames = new List<string>{"Line"};
                
                return H;
            }
        }

		/// <summary>
        /// Long name of indicator with its values of parameters added, e.g. SMA(12).
        /// </summary>
        public override String LongNameWithParams
        {
            get
            {
                return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        /// <summary>
        /// ShowType of this indicator (read only)
        /// </summary>
        public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

		/// <summary>
        /// Short name of indicator with its values of parameters added, e.g. SMA(12).
        /// Using "^c" for data series identification in legend.
        /// DON'T USE "^:" sequence in this string
        /// </summary>
        public override String ShortNameWithParams
		{
			get
			{
                // "^1" is the legend marker that ties this text to the data series.
                return String.Format("^1{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
            }
		}

		/// <summary>
        /// Returns string with values of indicator parameters only, e.g. "14" for SMA.
        /// </summary>
        public override String ParamsString(CultureInfo culture = null)
        {
            return String.Format("{0},{1}", ParamValues[ID_Period].IntValue.ToString(), ParamValues[ID_VolPeriod].IntValue.ToString());
        }

        protected override void SetValues()
        {
            volperiod = ParamValues[ID_VolPeriod].IntValue;
            period = ParamValues[ID_Period].IntValue;
            // For the default period 20, Mult = 2/21 ≈ 0.095, which is the multiplier when VI = 1.
            Mult = 2.0 / (period + 1);
            basedOn = ParamValues[ID_BasedOn].IntValue;
            MainSeries = (FastLine) PassedSeries[0];
            SetColorThicknessStyle(MainSeries, ID_ColorMain);
        }

        public override void ClearState()
		{
			CurrentState.PrevVal = 0.0;
			CurrentState.PrevVMA = 0.0;

			// Buffers are re-created with the periods last read by SetValues, so SetValues must
			// run before this for new sizes to take effect.
			AbsBuff = new FIFOQueue(period);
			SavedAbsBuff = new FIFOQueue(period);
            ValBuff = new FIFOQueue(volperiod);
            SavedValBuff = new FIFOQueue(volperiod);
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;

			// Buffers are reference objects, so their contents are copied into the saved copies.
			// Plain assignment would let later candles change the saved state.
			SavedAbsBuff.CopyTo(AbsBuff);
            SavedValBuff.CopyTo(ValBuff);
        }

		protected override void SaveState()
		{
			SavedState = CurrentState;

			AbsBuff.CopyTo(SavedAbsBuff);
            ValBuff.CopyTo(SavedValBuff);
        }

        public override int BarsNeededForAccurateValue()
        {
            return ParamValues[ID_Period].IntValue;
        }

        protected override void DoCalcAndPlaceValue(Double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			Double Value = GetCandleValue(candle, basedOn);

			// Calculate in the buffers first

			Boolean First = (AbsBuff.Count == 0);

			// The first value has no predecessor, so its change is 0. Later entries are |value -
			// previous value| over the last Period candles.
			AbsBuff.Add((First == true) ? 0.0 : Math.Abs(Value - CurrentState.PrevVal));
            ValBuff.Add(Value);

			// PrevVal is updated only after its use above, so the next candle measures its change
			// against this one.
			CurrentState.PrevVal = Value;

			Double Denom = AbsBuff.Sum;

            // VI is the net move across the ValBuff window divided by the total of the absolute
            // changes. For example, values 10, 11, 10, 12 give |10 - 12| / (1 + 1 + 2) = 0.5.
            Double VI = Math.Abs((ValBuff.First - ValBuff.Last) / Denom);
            // A flat window gives a zero sum, which makes the division above NaN or infinite. VI
            // becomes 0 instead, so the average holds its previous value.
            VI = (Denom == 0.0) ? 0.0 : VI;
			Double Res;	// The result

            // The first candle seeds the average with the price itself.
            if (First)
				Res = Value;
			else
                Res = Mult*VI*Value + (1.0-Mult*VI)*CurrentState.PrevVMA;

            CurrentState.PrevVMA = Res;

			SetLinePoint(MainSeries, xCoord, Res);
		}

		/// <summary>
		/// Recalculate with array of candles without need for chart
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
            // Legend shows the last plotted value, or 0 when there is no series or point yet.
            ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? (Double)series[0].YValues[series[0].Count - 1] : 0.0;
            ColorForValueToShow[0] = ID_ColorMain;
        }
        #endregion

        /// <summary>
		/// State of the indicator
		/// </summary>
		private struct State
		{
			public Double PrevVal;
			public Double PrevVMA;
		}

		#region Obsolete members

		#endregion
	}
}
