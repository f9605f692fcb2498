/*
 * Computes, for each candle, an EMA of the change in close multiplied by volume.
 * DoCalcAndPlaceValue keeps the previous close and the running EMA in CurrentState. SaveState and
 * RestoreState copy that state so a candle can be recomputed from the state before it, and
 * SetValues and ClearState both zero it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_ForceIndex : Indicator
	{
		/// <summary>
		/// Period parameter ID and line colour ID; the colour ID is also the readout's colour key.
		/// </summary>
		public const int
			ID_Signal = 1,
			ID_ColorThickMain = 100200;

		static public IndFileHeader CurrentIndFileHeaderREF => new IndFileHeader()
		{
			ID = "FIND",
			Name = "Force Index",
			ShortName = "FIND",
			CompiledType = typeof(Ind_ForceIndex),
			Version = new Version(1, 0, 0, 1),
			Description = "Force Index - An oscillator that measures the force, or power, of bulls behind particular market rallies and of bears behind every decline.\r\nThe three key components of the force index are the direction of price change, the extent of the price change, and the trading volume. When the force index is used in conjunction with a moving average, the resulting figure can accurately measure significant changes in the power of bulls and bears. In this way, Elder has taken an extremely useful solitary indicator, the moving average, and combined it with his force index for even greater predictive success.",
			MoreInfoURL = "https://www.investopedia.com/articles/trading/03/031203.asp",
			ValueNames = new List<string> { "Line"}
		};

		static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

		private FastLine Main;
		State CurrentState;
		State SavedState;
		private struct State
		{
			public double lastEMA;       // Last EMA, stored in the newest
			public double PrevClose;
		}

		private double EmaMult = 0;       // EMA multiplier

		public Ind_ForceIndex() : base()
		{
			IndParamCollection pc = new IndParamCollection();

			// Period is limited to 1..5000 with default 9, which keeps EmaMult in (0, 1].
			pc.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Period", 1, 5000, 9, 1, "12345678", true));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0,System.Drawing.Drawing2D.DashStyle.Solid));

			ParamDefinitions = pc;

			SeriesTypeList.Add(IndSeriesTypes.Line);

			ValueToShow = new double[1];
			ColorForValueToShow = new int[1];
		}
		public override string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})",
					ParamsString(),
					CurrentIndFileHeaderREF.Name);
			}
		}
		public override string ShortNameWithParams
		{
			get
			{
				return String.Format("^1{1}({0})", 
					ParamsString(), 
					CurrentIndFileHeaderREF.ShortName);
			}
		}
		public override string ParamsString(CultureInfo culture = null)
		{
			return String.Format("{0}", ParamValues[ID_Signal].IntValue);
		}
		protected override void SetValues()
		{
			Main = (FastLine)PassedSeries[0];

			// Period 9 gives 0.2; period 1 gives 1, so the line follows the raw force value.
			EmaMult = 2.0 / (ParamValues[ID_Signal].IntValue + 1);

			bool on_main_chart = ParamValues.OnChart == IndicatorShowType.OnMain;

			SetColorThicknessStyle(Main, ID_ColorThickMain, on_main_chart);

			CurrentState.lastEMA = 0;
			CurrentState.PrevClose = 0;
		}
		public override void ClearState()
		{
			CurrentState.lastEMA = 0;
			CurrentState.PrevClose = 0;
		}
		
		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		/// <summary>
		/// Warm-up comes from the EMA period through AdjustForEMA.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return AdjustForEMA(ParamValues[ID_Signal].IntValue);
		}

		
		/// <summary>
		/// One grid line at 0, the value of the fresh array element, where positive and negative
		/// force meet.
		/// </summary>
		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			double[] grids = new double[1];
			SpecialFormat = "0";
			return grids;
		}
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			//	FullRecalc is false if the indicator is being updated with a new tick. If it is true
			//	this function is being run to compute the entire indicator (because the interval
			//	selectecd has been changed, for instance).
			double _FI = 0;
			// A PrevClose of 0 means no earlier candle, so the first candle after a reset
			// contributes 0. Example: a close of 101 after 100 with volume 5000 gives 5000.
			if (CurrentState.PrevClose != 0)
			{
				_FI = (candle.Close - CurrentState.PrevClose) * candle.Volume;
			}

			// Stored after use so the next candle measures against this close; RestoreState rolls
			// it back when the same candle is computed again.
			CurrentState.PrevClose = candle.Close;

			// With multiplier 0.2, lastEMA 0 and force 5000, the line becomes 1000; starting from
			// 0, the EMA needs the warm-up bars to settle.
			CurrentState.lastEMA += EmaMult * (_FI - CurrentState.lastEMA);

			SetLinePoint(Main, xCoord, CurrentState.lastEMA);

		}

		/// <summary>
		/// After the base calculation, the readout takes the series' last Y, or 0 when the series
		/// is missing or empty.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);

			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickMain;
		}
	} // public class Ind_ForceIndex
} // namespace PRIRONOR.Charting
