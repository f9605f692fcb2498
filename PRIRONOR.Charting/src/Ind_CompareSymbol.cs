/*
 * Declares the parameters and output series for plotting another symbol against the main chart:
 * the symbol text, a hidden index flag, the price it is based on, a scaling mode, a shift and line
 * styling. An Ind_PriceRelative instance also gets an SMA period, a second line series and its
 * styling. SetValues copies the parameters into fields and styles the passed series. The state
 * hooks, DoCalcAndPlaceValue and Recalculate are empty here, so this class computes no values
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Resources;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RegWin;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Compare with another Symbol
	/// Sub Indicator of Indicator Class
	/// </summary>
	[Serializable]
	public class Ind_CompareSymbol : Indicator
	{
		public const String StaticID = "CompareSymbol";

		public const Int32 ID_Symbol = 1;
		public const Int32 ID_IsIndex = 2;
		public const Int32 ID_BasedOn = 3;
		public static Int32 ID_Scaling = 4;
		public const Int32 ID_Skip = 5;
		public const Int32 ID_Shift = 6;
		public const Int32 ID_SMAPeriod = 7;
		public const Int32 ID_ColorThick = 100200, ID_SMAColorThick = 100201;
		/// <summary>
		/// These match the values of the Scale combo items and therefore the values the Scaling
		/// field can take.
		/// </summary>
		public const Int32 Scaling_Anchor = 0, Scaling_Overlap = 1, Scaling_ShareScale = 2;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				var H = new IndFileHeader
				{
					ID = StaticID,
					Name = "Compare Symbol",
					ShortName = "Cmp",
					CompiledType = typeof(Ind_CompareSymbol),
					Version = new Version(1, 0, 0, 0),
					Description = "Plots another symbol's data on the chart, to compare. If the <b>No Anchor</b> option is selected, the data is best-fit into the current chart."
					+ "<BR><BR>"
					+ "With anchor enabled, its location specifies where the data should 'touch' the underlying price data. You can move the anchor by dragging it."
				};

				H.ValueNames = new List<String> { "Line" };

				return H;
			}
		}
		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMain; }
		}

		public override Type GetParamEditorType()
		{
			return typeof(Editor_CompareSymbol);
		}
		public override Int32 GetParamEditorNumColumns() { return 1; }

		public Ind_CompareSymbol()
		{
			var Params = new IndParamCollection();
			Params[100002].DefaultValue.BooleanValue = true;

			Params.Add(IndParamDef.NewStringParam(ID_Symbol, "Symbol", null, "ABCDEFGHIJ-ABCDEFGHIJAVCDEE"));
			var IsIndexParam = IndParamDef.NewMiscParam(ID_IsIndex, 0);
			IsIndexParam.HideParam = true;
			Params.Add(IsIndexParam);

			Params.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			var ComboItems = new IndComboItem[]
			{
				new IndComboItem(0, "Anchor and fit scale"),
				new IndComboItem(1, "Fit scale to overlap"),
				new IndComboItem(2, "Share scale, no fit")
			};
			Params.Add(IndParamDef.NewComboBoxParam(ID_Scaling, "Scale", 0, ComboItems));

			Params.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, +100, 0.00, 1, "12345678"));

			// A type test on this: only Ind_PriceRelative instances get the SMA parameter, the
			// second series and two value slots. This keeps ValueToShow and ColorForValueToShow
			// sized to the series count, two or one.
			if (this is Ind_PriceRelative)
				Params.Add(IndParamDef.NewFloatSpinParam(ID_SMAPeriod, "SMA period", 1, 99999, 1, 1, "12345678"));

			Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line"));
			if (this is Ind_PriceRelative)
				Params.Add(IndParamDef.NewColorStyleThicknessParam(ID_SMAColorThick, "SMA"));

			ParamDefinitions = Params;

			SeriesAxes = new List<Int32> { 1, 0, 0 };

			SeriesTypeList.Add(IndSeriesTypes.Line);
			if (this is Ind_PriceRelative)
			{
				SeriesTypeList.Add(IndSeriesTypes.Line);
				ValueToShow = new Double[] { 0.0, 0.0 };
				ColorForValueToShow = new Int32[] { 0, 0 };
			}
			else
			{
				ValueToShow = new Double[] { 0.0 };
				ColorForValueToShow = new Int32[] { 0 };
			}
		}

		public override String LongNameWithParams { get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
		public override String ShortNameWithParams { get { return String.Format("^1({0})", ParamsString()); } }

		public override String ParamsString(CultureInfo culture = null)
		{
			// Shows the upper-cased symbol, or a dash when none is set.
			return String.IsNullOrEmpty(Symbol) ? "-" : Symbol;
		}

		protected String Symbol
		{
			// Upper-cased on every read; a null value stays null through the ?. operator.
			get { return ParamValues[ID_Symbol].StringValue?.ToUpper(); }
		}

		private Boolean isIndex;
		public Int32 basedOn;
		public Int32 Scaling;
		public Int32 Shift;

		private FastLine theSeries, theSMASeries;

		protected override void SetValues()
		{
			// The upper-cased symbol is written back so the stored parameter matches what is
			// displayed.
			ParamValues[ID_Symbol].StringValue = Symbol;
			isIndex = ParamValues[ID_IsIndex].Values[0].Boolean;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			Scaling = ParamValues[ID_Scaling].IntValue;
			Shift = ParamValues[ID_Shift].IntValue;

			// PassedSeries must hold a FastLine at index 0, and also at index 1 for
			// Ind_PriceRelative, or these casts throw.
			theSeries = (FastLine)PassedSeries[0];
			if (this is Ind_PriceRelative)
				theSMASeries = (FastLine)PassedSeries[1];

			theSeries.ShowZeros = false;
			if (this is Ind_PriceRelative)
				theSMASeries.ShowZeros = false;

			// Applies each line's colour, thickness and style parameters to its series.
			SetColorThicknessStyle(theSeries, ID_ColorThick, false);
			if (this is Ind_PriceRelative)
				SetColorThicknessStyle(theSMASeries, ID_SMAColorThick, false);
		}

		public override void ClearState()
		{
		}

		protected override void RestoreState()
		{
		}

		protected override void SaveState()
		{
		}

		protected override void DoCalcAndPlaceValue(Double xCoord, ChartCandle candle, Double interval, Boolean onCandle, Boolean FullRecalc)
		{
		}

		public override void Recalculate(List<ChartCandle> candles, Int64 interval, List<Series> series, Boolean FullRecalc)
		{
		}
	}

}
