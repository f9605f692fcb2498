/*
 * Draws the McGinley dynamic line: each candle's chosen price pulls the previous line value toward
 * it by a fraction, whose divisor is K·period·ratio^Exp clamped to the range 1 to period. The
 * running value lives in CurrentState. The base class drives SaveState/RestoreState around
 * recalculation, and ClearState zeroes the value so the next point restarts from the candle price.
 * Points are plotted shifted by shift candle intervals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using Steema.TeeChart.Drawing;
using System.Globalization;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_MDI : Indicator
	{
		/// <summary>
		/// Parameter IDs. ID_ColorThick doubles as the ColorForValueToShow entry.
		/// </summary>
		public const int ID_Period = 1;
		public const int ID_Shift = 2;
		public const int ID_BasedOn = 3;
		public const int ID_K = 4;
		public const int ID_Exp = 5;
		public const int ID_Misc = 6;


		public const int ID_ColorThick = 100200;

		private State SavedState, CurrentState;

		private Steema.TeeChart.Styles.FastLine theSeries;
		/// <summary>
		/// Parameter values cached by SetValues for use on every candle.
		/// </summary>
		private double period, shift, K, Exp;
		private int basedOn;
	
		#region Specs

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeaderTemp = new IndFileHeader();
				IndFileHeaderTemp.ID = "MDI";
				IndFileHeaderTemp.Name = "MDI";
				IndFileHeaderTemp.ShortName = "MDI";
				IndFileHeaderTemp.CompiledType = typeof(Ind_MDI);
				IndFileHeaderTemp.Version = new Version(1,0,0,0);
				IndFileHeaderTemp.Description = "McGinley Dynamic Indicator";
				IndFileHeaderTemp.MoreInfoURL = "https://www.investopedia.com/articles/forex/09/mcginley-dynamic-indicator.asp";
				IndFileHeaderTemp.ValueNames = new List<string>{"Line"};

				return IndFileHeaderTemp;
			}
		}


		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain;}}

		#endregion

		#region Init & params

		public Ind_MDI()
		{
			IndParamCollection NewParamDefinitions = new IndParamCollection();

			// Period ranges from 1 to 10000 with a default of 20. K and Exponent scale how fast
			// the line adapts.
			NewParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Period, "Period", 1, 10000, 20, 1, "12345678"));

			NewParamDefinitions.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			NewParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100.0, 0, 1, "12345678"));
			NewParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_K, "K", 0.1, 1, 0.6, 0.1, "12345678"));
			NewParamDefinitions.Add(IndParamDef.NewFloatSpinParam(ID_Exp, "Exponent", 1, 6.0, 4.0, 0.5, "12345678"));
			NewParamDefinitions.Add(IndParamDef.NewMiscParam(ID_Misc, 10));
			NewParamDefinitions.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", MTUtil.MTEmptyColor, 0, DashStyle.Solid, false));

			base.ParamDefinitions = NewParamDefinitions;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[1];
			ColorForValueToShow = new int[1];
		}		

		public override string LongNameWithParams
		{
			get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);}
		}

		public override string ShortNameWithParams
		{
			get { return string.Format("^1MDI^1({0})", ParamsString());}
		}

		/// <summary>
		/// With zero shift, the text is comma-separated, for example "20,0.6,4". With a shift, the
		/// parts are joined without separators and a sign is added for positive shifts: period 20,
		/// K 0.6, Exp 4 and shift 2 give "200.64+2".
		/// </summary>
		public override string ParamsString(CultureInfo culture = null)
		{
			double shift = ParamValues[ID_Shift].FloatValue;
			if (shift == 0)
				return string.Format("{0},{1},{2}", ParamValues[ID_Period].FloatValue.ToString("####.###", culture),
					ParamValues[ID_K].FloatValue.ToString("###0.###", culture),
					ParamValues[ID_Exp].FloatValue.ToString("###0.###", culture));
			else
				return string.Format("{0}{1}{2}{3}{4}", ParamValues[ID_Period].FloatValue.ToString("###0.###", culture),
					ParamValues[ID_K].FloatValue.ToString("###0.###", culture),
					ParamValues[ID_Exp].FloatValue.ToString("###0.###", culture),
					(shift > 0? "+" : ""),
					shift.ToString("####.###", culture));


		}


		#endregion

		#region Per symbol init

		protected override void SetValues()
		{
			period = ParamValues[ID_Period].FloatValue;
			shift = ParamValues[ID_Shift].FloatValue;
			K = ParamValues[ID_K].FloatValue;
			Exp = ParamValues[ID_Exp].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;

			theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			SetColorThicknessStyle(theSeries, ID_ColorThick, false);
		}

		public override void ClearState()
		{
			CurrentState.lastMDI = 0;
		}
		#endregion

		#region Recalc state

		protected override void RestoreState ()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState ()
		{
			SavedState = CurrentState;
		}

		/// <summary>
		/// Warm-up bars are what the base AdjustForEMA gives for the period rounded to an int.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return AdjustForEMA(Convert.ToInt32((ParamValues[ID_Period].FloatValue))); 
		}

		#endregion
		/// <summary>
		/// Runs the base pass, then exposes the line's last Y value, or 0 when the series is empty.
		/// </summary>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);
			if (series.Count > 0 && series[0].Count > 0)
				ValueToShow[0] = series[0].YValues[series[0].Count-1];
			else
				ValueToShow[0] = 0;

			ColorForValueToShow[0] = ID_ColorThick;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double candleValue = GetCandleValue(candle, basedOn);


			// The first point of a full recalc seeds the line with the candle value.
			if ((FullRecalc == true) && theSeries.XValues.Count == 0)
			{
				CurrentState.lastMDI = candleValue;
			}
			else
			{
				// ratio = value / last, or 1 when last is 0. Example: last 100, value 102, period
				// 20, K 0.6, Exp 4 gives 1.02^4 ≈ 1.0824 and a divisor of 0.6·20·1.0824 ≈ 12.99,
				// so the line moves to about 100.154.
				double ratio = (CurrentState.lastMDI == 0)? 1: candleValue / CurrentState.lastMDI;

				CurrentState.lastMDI = (CurrentState.lastMDI == 0)? candleValue:  CurrentState.lastMDI + (candleValue - CurrentState.lastMDI) /
					Math.Min(period, Math.Max(1, K * period * Math.Pow(ratio, Exp)) );
			}

	
			// The x position moves by shift candle intervals, left for negative shifts.
			SetLinePoint(theSeries, xCoord + shift * interval, CurrentState.lastMDI);		

		}
		#region State structure

		private struct	State
		{
			public double lastMDI;
		}

		#endregion
	}
}
