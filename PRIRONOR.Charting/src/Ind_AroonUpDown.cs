/*
 * Computes two Aroon-style lines that place the window's highest and lowest values on a 0..100
 * scale, drawn in a lower pane. Based On selects a single buffer of closes, which supplies both
 * positions, or separate high and low buffers. SetValues binds the two line series and their
 * styles, and ClearState sizes the buffers from period. DoCalcAndPlaceValue adds each candle and
 * plots both percentages. SaveState and RestoreState mirror both buffers into snapshots, and
 * DrawLegendLines paints a two-color legend mark.
 */
using PRIRONOR.Shared;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
	#region INDICATOR HEADER
	[Serializable]
	public class Ind_AroonUpDown : Indicator
	{
		public const int ID_Period = 1;
		public const int ID_UseValue = 2;
		public const int Use_Close = 0;
		public const int Use_HighLow = 1;
		public const int ID_ColorUp = 100200;
		public const int ID_ColorDown = 100201;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeader = new IndFileHeader();

				IndFileHeader.ID = "AroonUD";
				IndFileHeader.Name = "Aroon Up/Down";
				IndFileHeader.ShortName = "ArnUD";
				IndFileHeader.CompiledType = typeof(Ind_AroonUpDown);
				IndFileHeader.Version = new System.Version(1, 0, 0, 0);
				IndFileHeader.Description = "Aroon Up/Down - created by Tushar Chande.";
				IndFileHeader.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:aroon";
				IndFileHeader.ValueNames = new List<string>() { "Up", "Down" };

				return IndFileHeader;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMainLowerThird;
			}
		}
		#endregion

		#region CONSTRUCTOR
		public Ind_AroonUpDown()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AroonUpDown.ID_Period, "Period", 1, 20000, 20, 1));
			IndComboItem[] items = new IndComboItem[] { new IndComboItem(Ind_AroonUpDown.Use_Close, "Close"), new IndComboItem(Ind_AroonUpDown.Use_HighLow, "High/Low") };
			// Item values 0 and 1 are the Use_Close and Use_HighLow constants that
			// DoCalcAndPlaceValue compares against; high/low is the default.
			pc.Add(IndParamDef.NewComboBoxParam(ID_UseValue, "Based On", 1, items));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AroonUpDown.ID_ColorUp, "Up", new MTColor(1)));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AroonUpDown.ID_ColorDown, "Down", new MTColor(2)));
			this.ParamDefinitions = pc;

			this.SeriesTypeList.Add(IndSeriesTypes.Line);
			this.SeriesTypeList.Add(IndSeriesTypes.Line);

			this.ValueToShow = new double[2];
			this.ColorForValueToShow = new int[2];
		}
		#endregion

		#region PROPERTIES
		public override string LongNameWithParams
		{
			get
			{
				return string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return string.Format("^^ArnUD({0})", this.ParamsString());
			}
		}
		#endregion

		#region OVERRIDEN EVENTS
		/// <summary>
		/// Fills two 2-pixel-high strips inset 3 pixels from the legend rectangle's top and bottom,
		/// Up color above and Down color below, with the pen hidden so only fills show.
		/// </summary>
		public override void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			g.Pen.Visible = false;
			int margin = 3;
			ParVal pv;
			pv = this.ParamValues[ID_ColorUp];
			g.Brush.Color = pv.ColorValue.GetColor(this.Parent.ColorSetID); ;
			g.Rectangle(R.Left, R.Top + margin, R.Right, R.Top + 2 + margin);
			pv = this.ParamValues[ID_ColorDown];
			g.Brush.Color = pv.ColorValue.GetColor(this.Parent.ColorSetID); ;
			g.Rectangle(R.Left, R.Bottom - 2 - margin, R.Right, R.Bottom - margin);
		}
		#endregion

		#region PUBLICS
		public override string ParamsString(CultureInfo culture = null)
		{
			string sRet = string.Format("{0}",
				this.ParamValues[Ind_AroonUpDown.ID_Period].LongValue.ToString());

			return sRet;
		}
		#endregion

		#region PRIVATES
		FIFOQueue SavedHiBuffer;
		FIFOQueue HiBuffer;
		FIFOQueue SavedLoBuffer;
		FIFOQueue LoBuffer;

		FastLine UpSeries = null;
		FastLine DownSeries = null;
		int period;
		int basedOn;
		#endregion

		#region CORE
		protected override void SetValues()
		{
			this.period = this.ParamValues[Ind_AroonUpDown.ID_Period].IntValue;
			this.basedOn = this.ParamValues[Ind_AroonUpDown.ID_UseValue].IntValue;
			this.UpSeries = (FastLine)this.PassedSeries[0];
			this.DownSeries = (FastLine)this.PassedSeries[1];
			// The third argument is true when the indicator sits on the main chart.
			this.SetColorThicknessStyle(this.UpSeries, ID_ColorUp, this.ParamValues.OnChart == IndicatorShowType.OnMain);
			this.SetColorThicknessStyle(this.DownSeries, ID_ColorDown, this.ParamValues.OnChart == IndicatorShowType.OnMain);
		}

		public override void ClearState()
		{
			// Each buffer holds at most period values, so positions from GetHighLow run from 0 to
			// Count-1 and scale to 0..100.
			HiBuffer = new FIFOQueue(period);
			SavedHiBuffer = new FIFOQueue(period);

			LoBuffer = new FIFOQueue(period);
			SavedLoBuffer = new FIFOQueue(period);
		}

		protected override void RestoreState()
		{
			SavedHiBuffer.CopyTo(HiBuffer);
			SavedLoBuffer.CopyTo(LoBuffer);
		}

		protected override void SaveState()
		{
			HiBuffer.CopyTo(SavedHiBuffer);
			LoBuffer.CopyTo(SavedLoBuffer);
		}

		public override int BarsNeededForAccurateValue()
		{
			return this.ParamValues[Ind_AroonUpDown.ID_Period].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (this.basedOn == Ind_AroonUpDown.Use_Close)
			{
				// In close mode only HiBuffer is filled, and both the high and low positions come
				// from it; LoBuffer stays empty.
				HiBuffer.Add(candle.Close);

				int hiPos, loPos;
				HiBuffer.GetHighLow(out hiPos, out loPos);
				// A single value leaves Count-1 at 0, so both lines are plotted at 100 instead of
				// dividing by zero.
				if (HiBuffer.Count == 1)
				{
					SetLinePoint(this.UpSeries, xCoord, 100);
					SetLinePoint(this.DownSeries, xCoord, 100);
				}
				else
				{
					// With 20 closes, a high at position 19 gives 19*100/19 = 100 and a low at
					// position 0 gives 0.
					SetLinePoint(this.UpSeries, xCoord, ((double)hiPos * 100.0 / (HiBuffer.Count - 1)));
					SetLinePoint(this.DownSeries, xCoord, ((double)loPos * 100.0 / (HiBuffer.Count - 1)));
				}
			}
			else
			{
				HiBuffer.Add(candle.High);
				LoBuffer.Add(candle.Low);

				int hipos, lopos, dump;
				// Each buffer supplies only its own extreme; the other result goes to dump.
				HiBuffer.GetHighLow(out hipos, out dump);
				LoBuffer.GetHighLow(out dump, out lopos);

				if (HiBuffer.Count == 1)
				{
					SetLinePoint(this.UpSeries, xCoord, 100);
					SetLinePoint(this.DownSeries, xCoord, 100);
				}
				else
				{
					SetLinePoint(this.UpSeries, xCoord, ((double)hipos * 100.0 / (HiBuffer.Count - 1)));
					// Both buffers get one value per candle, so LoBuffer.Count equals
					// HiBuffer.Count here.
					SetLinePoint(this.DownSeries, xCoord, ((double)lopos * 100.0 / (LoBuffer.Count - 1)));
				}
			}
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// The axis is pinned to 0..100, the full range both lines can take.
			min = 0;
			max = 100;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			//Assign first values to show on screen
			this.ValueToShow[0] = ((series.Count > 0) && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
			this.ValueToShow[1] = ((series.Count > 1) && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : 0;
			this.ColorForValueToShow[0] = Ind_AroonUpDown.ID_ColorUp;
			this.ColorForValueToShow[1] = Ind_AroonUpDown.ID_ColorDown;
		}
		#endregion
	}
}
