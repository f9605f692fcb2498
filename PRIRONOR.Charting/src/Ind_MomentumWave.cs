using PRIRONOR.Util;
using Newtonsoft.Json;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Momentum Wave histogram: two EMA spreads of a base EMA against a short and a long EMA, each
	/// minus its own EMA signal, drawn as two overlapping bar series.
	/// </summary>
	[Serializable]
	public class Ind_MomentumWave : Indicator
	{
		// Always keep all Indicator files and versions the same. The idea is that they can be ported in the future if there is an update.
		// ALSO - dont change the Indicator name to prevent it from getting updated.

		public const int ID_MABase = 1;
		public const int ID_MAShort = 2;
		public const int ID_MALong = 3;

		public const int ID_BasedOn = 5;

		public const int ID_ColorShort = 100200;
		public const int ID_ColorLong = 100201;

		Bar Bars1, Bars2;


		int MABase, MAShort, MALong;
		double EmaMultBase, EmaMultShort, EmaMultLong;
		int basedOn;

		/// <summary>
		/// Running EMA values carried from candle to candle; copied whole by SaveState and
		/// RestoreState so a recalculation can resume from a saved point.
		/// </summary>
		struct State
		{
			public double lastEMABase;
			public double lastEMAShort;
			public double lastEMASigShort;
			public double lastEMALong;
			public double lastEMASigLong;
		}
		private State SavedState;
		private State CurrentState;

		Color LongColor, ShortColor;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();
				ifh.ID = "MWAVE";
				ifh.Name = "Momentum Wave";
				ifh.ShortName = "MWave";
				ifh.CompiledType = typeof(Ind_MomentumWave);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "Momentum Wave - TTM Waves. For A Wave use 8/34/55 periods, for B Wave 8/89/144 and for C Wave 8/233/377";

				ifh.ValueNames = new List<string> { "Short", "Long" };

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMainLowerThird; }
		}


		// Indicators that can be precompiled must have a constructor taking no parameters, empty or otherwise.
		// This is essential for indicators needed for scans.
		// It is recommended to still follow the template for this constructor,
		// which doesn't call any other methods, since that is expected by the system.
		public Ind_MomentumWave()
		{
			// Initialize and configure the parameters
			IndParamCollection parms = new IndParamCollection();
			parms.Add(IndParamDef.NewIntegerSpinParam(ID_MABase, "Base MA", 1, 10000, 8, 1, "12345678"));
			parms.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
			parms.Add(IndParamDef.NewIntegerSpinParam(ID_MAShort, "Short MA", 1, 10000, 34, 1, "12345678"));
			parms.Add(IndParamDef.NewIntegerSpinParam(ID_MALong, "Long MA", 1, 10000, 55, 1, "12345678"));
			parms.Add(IndParamDef.NewColorParam(ID_ColorShort, "Short Hist.", Color.Empty, false));
			parms.Add(IndParamDef.NewColorParam(ID_ColorLong, "Long Hist.", Color.Empty, false));


			// Set this the parameters used in the indicator. Then update the params references above (IDs)
			ParamDefinitions = parms;


			// Here you define the series that were created in the ElementPasser with the CreateSeries method,
			// to be used to display information.
			// Have to specify the tpe ot thos series as they are created in the PlotterUtil. You must keep the exact same count.
			// If you don't want to use a series by default, since the user can add it anyway in settings,
			// you can specify that using the SeriesNotToTrace member, which is a list of series indices.

			SeriesTypeList.Add(IndSeriesTypes.Bar);
			SeriesTypeList.Add(IndSeriesTypes.Bar);


			// Highlight flags, a Yes/No in settings for each possible highlight flag, mean that the indicator can or cannot
			// react to the highlight and highlight band boolean methods below:
			HighlightFlag_DetectBand = false;

			// Special values that can be shows as data tracker small label description, where the raw value itself is not interesting,
			// For example "Up or Down" or "On or Off". These can have additional types of data, described in a CustomLabel type closed class.
			// You want one item in ValueToShow for each label you want drawn on the chart.
			// These are typically initialized in the constructor (can also be initialized in SetValues)

			ValueToShow = null;
			ColorForValueToShow = null;

			SeriesNotToTrace = new List<int>();
			SeriesNotToTrace.Add(0);
			SeriesNotToTrace.Add(1);
		}






		// Override sample. Good to always override it, so that there is info about the param values that were used to get the indicator, instead of just base.LongNameWithParams
		public override string LongNameWithParams
		{
			get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name) ; }
		}

		// The shortname is a compressed name like "MAx(O,9)" meaning maximum based on open (in the binded element) and 9 bars.
		// You should use this later to display in legends etc
		// Colors are given as ^ followed by a color index.
		// It always uses the current color set of the chart
		public override string ShortNameWithParams
		{
			get { return String.Format("MWave({0})", ParamsStringWithColors()); }
		}

		// Always override this, since the base doesnt support colors
		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			return String.Format("{0},{1},{2}", ParamValues[ID_MABase].LongValue.ToString(), ParamValues[ID_MAShort].LongValue.ToString(), ParamValues[ID_MALong].LongValue.ToString());
		}

		string ParamsStringWithColors(System.Globalization.CultureInfo culture = null)
		{
			return String.Format("{0},^1{1},^2{2}^0",
				ParamValues[ID_MABase].LongValue.ToString(),
				ParamValues[ID_MAShort].LongValue.ToString(),
				ParamValues[ID_MALong].LongValue.ToString());
		}

		// Here you should do any param reading and processing. Also you might want to setup the currently set percentage.
		// If you can, dont initialize anything here, do it in the constructor (but not needed to have a full size array for null parameters)
		// Very important to set the values of the legends - these can be gotten in many many ways, but are quite important for the visual part
		protected override void SetValues()
		{
			// Periods are clamped to at least 1 so the EMA multipliers below stay finite and no
			// larger than 1.
			MAShort = Math.Max(ParamValues[ID_MAShort].IntValue, 1);
			MALong = Math.Max(ParamValues[ID_MALong].IntValue, 1);
			MABase = Math.Max(ParamValues[ID_MABase].IntValue, 1);
			basedOn = ParamValues[ID_BasedOn].IntValue;

			// The PassedSeries correspond to the indices: 0, 1 etc in the series creation method.
			Bars1 = (Bar)PassedSeries[0];
			Bars2 = (Bar)PassedSeries[1];

			// EMA weight 2/(n+1), for example the default base period 8 gives 2/9, about 0.222; a
			// period of 1 gives 1.0, so the EMA simply follows the price.
			EmaMultBase = (2.0 / (MABase + 1.0));
			EmaMultLong = (2.0 / (MALong + 1.0));
			EmaMultShort = (2.0 / (MAShort + 1.0));

			// A highlight band color overrides both histogram colors; in scans, plain black is
			// used instead of the chart color set.
			LongColor = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorLong].ColorValue.GetColor(Parent.ColorSetID));
			ShortColor = UseColorHighlightBand ? SettingsSelectedColor : (IsForScan ? Color.Black : ParamValues[ID_ColorShort].ColorValue.GetColor(Parent.ColorSetID));

			Color acolor = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
			if (ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				// fade down the colors if on main
				LongColor = LongColor.Fade(ChartColors.Back1, 0.5);
				ShortColor = ShortColor.Fade(ChartColors.Back1, 0.5);
				acolor = acolor.Fade(ChartColors.Back1, 0.5);
			}
		}

		/// <summary>
		/// Left empty: the state is reseeded from the first candle in DoCalcAndPlaceValue when a
		/// full recalculation starts on an empty series.
		/// </summary>
		public override void ClearState()
		{
		}

		protected override void RestoreState()
		{
			CurrentState = SavedState;
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
		}

		// This important method has to be implemented, returning the number of BARS(candles) needed for a correct value.
		// If you have no idea, then just go with something like 3x max MA or similar.
		public override int BarsNeededForAccurateValue()
		{
			// NOTICE that you need to adjust for EMA since an EMA never gets correct because of infinite history
			return Math.Max(Math.Max(AdjustForEMA(ParamValues[ID_MAShort].IntValue), AdjustForEMA(ParamValues[ID_MALong].IntValue)), AdjustForEMA(ParamValues[ID_MABase].IntValue));
		}

		// Here should have same code as in recalc, but will be called for a candle by candle basis with new data
		// and can use the local variables, so no need to iterate the candles etc (that will be done already)
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double vall = GetCandleValue(candle, basedOn);

			// Seeds all EMAs with the first price so both spreads start at zero, and the signal
			// EMAs start at zero to match them.
			if (FullRecalc && Bars1.XValues.Count == 0)
			{
				CurrentState.lastEMABase = vall;
				CurrentState.lastEMAShort = vall;
				CurrentState.lastEMALong = vall;
				CurrentState.lastEMASigShort = 0;
				CurrentState.lastEMASigLong = 0;
			}
			else
			{
				CurrentState.lastEMABase += EmaMultBase * (vall - CurrentState.lastEMABase);
				CurrentState.lastEMAShort += EmaMultShort * (vall - CurrentState.lastEMAShort);
				CurrentState.lastEMALong += EmaMultLong * (vall - CurrentState.lastEMALong);
			}
			// The short signal is smoothed with the short multiplier and the long signal with the
			// long one, so each histogram lags like its own MA.
			double Spead1 = CurrentState.lastEMABase - CurrentState.lastEMAShort;
			double Spead2 = CurrentState.lastEMABase - CurrentState.lastEMALong;
			CurrentState.lastEMASigShort += (EmaMultShort * (Spead1 - CurrentState.lastEMASigShort));
			CurrentState.lastEMASigLong += (EmaMultLong * (Spead2 - CurrentState.lastEMASigLong));
			double val1 = Spead1 - CurrentState.lastEMASigShort;
			double val2 = Spead2 - CurrentState.lastEMASigLong;

			// When both values share a sign, the larger magnitude goes to Bars1 so the smaller
			// bar, in Bars2, is drawn over it and stays visible; with opposite signs the bars
			// never overlap and the order is fixed.
			if ((val1 >= 0 && val2 >= 0) || (val1 <= 0 && val2 <= 0))
			{
				if (Math.Abs(val1) < Math.Abs(val2))
				{
					SetBarPoint(Bars1, xCoord, val2, LongColor);
					SetBarPoint(Bars2, xCoord, val1, ShortColor);
				}
				else
				{
					SetBarPoint(Bars1, xCoord, val1, ShortColor);
					SetBarPoint(Bars2, xCoord, val2, LongColor);
				}
			}
			else
			{
				SetBarPoint(Bars1, xCoord, val2, LongColor);
				SetBarPoint(Bars2, xCoord, val1, ShortColor);
			}
		}

		// Here you can pass AT MOST two values per sample.
		// The "AddIndex" means that if there are overlapping values, you want to pass another value like the high/low, then you can fetch them specially:
		// Pass 1 as AddIndex and you will get the first value next to index 0. Pass 2 as addIndex, and you will get it next to that again.
		// The standard behavior of the data tracker desc window is to only "trace" (put value in the desc window) of the first and default up value.
		// In paintbars mode, all values are traced.
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			if (Bars1 == null || Bars1.Count == 0)
				return null;

			int c = 0;
			int c2 = 0;
			FindXPointInSeries(Bars1, XCoord, ref c, ref c2);
			// c2 of -1 means no neighbouring point was found, so there is nothing to report.
			if (c2 == -1) // null of "other" series
				return null;

			// Picks whichever of the two found points lies nearer the cursor.
			if (Math.Abs(XCoord - Bars1.XValues[c]) > Math.Abs(XCoord - Bars1.XValues[c2]))
				c = c2;

			int index = c;

			if (index < 0 || index >= Bars1.Count)
				return null;

			TraceValue[] atv = new TraceValue[2];

			// Bars1 holds the short value only when it was the larger one, so the color of Bars1
			// tells which series holds which value. Slot 0 then always reports the short value and
			// slot 1 the long value.
			if (Bars1.Colors[index] == ShortColor)
			{
				atv[0].value = Bars1.YValues[index];
				atv[0].color = ShortColor;
				atv[1].value = Bars2.YValues[index];
				atv[1].color = LongColor;
			}
			else
			{
				atv[1].value = Bars1.YValues[index];
				atv[1].color = LongColor;
				atv[0].value = Bars2.YValues[index];
				atv[0].color = ShortColor;
			}
			return atv;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles, interval, series, FullRecalc);
			// do the value to show code
			// none
		}	
	}
}
