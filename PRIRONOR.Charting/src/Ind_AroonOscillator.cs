/*
 * Computes an oscillator from where the highest and lowest values fall inside a rolling window and
 * plots it as a line. The same value can also be drawn as a filled area band or as a colored
 * histogram, in a lower pane. Based On chooses whether both extremes come from one buffer of
 * closes or from separate high and low buffers. SetValues binds the three series and their colors.
 * ClearState sizes the buffers, and DoCalcAndPlaceValue adds each candle and scales the difference
 * between the two reported positions to -100..100. Recalculate then sets the legend value and
 * picks its color from the display mode.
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
	public class Ind_AroonOscillator : Indicator
	{
		public const int ID_Period = 1;
		/// <summary>
		/// Use_Close and Use_HighLow are the two item values of this combo, and the high/low choice
		/// is the default.
		/// </summary>
		public const int ID_UseValue = 2;
		public const int Use_Close = 0;
		public const int Use_HighLow = 1;
		public const int ID_WhichSeries = 3;
		public const int ID_ColorUp = 100200;
		public const int ID_Positive = 100201;
		public const int ID_Negative = 100202;

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader IndFileHeader = new IndFileHeader();

				IndFileHeader.ID = "AroonOsc";
				IndFileHeader.Name = "Aroon Oscillator";
				IndFileHeader.ShortName = "ArnOsc";
				IndFileHeader.CompiledType = typeof(Ind_AroonOscillator);
				IndFileHeader.Version = new System.Version(1, 0, 0, 0);
				IndFileHeader.Description = "Aroon Oscillator - created by Tushar Chande.";
				IndFileHeader.MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:aroon_oscillator";
				IndFileHeader.ValueNames = new List<string>() { "Line" };
				IndFileHeader.ValueSeries = new List<int>() { 0 };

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
		public Ind_AroonOscillator()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(IndParamDef.NewIntegerSpinParam(Ind_AroonOscillator.ID_Period, "Period", 1, 20000, 20, 1));
			IndComboItem[] items = new IndComboItem[] { new IndComboItem(Ind_AroonOscillator.Use_Close, "Close"), new IndComboItem(Ind_AroonOscillator.Use_HighLow, "High/Low") };
			pc.Add(IndParamDef.NewComboBoxParam(ID_UseValue, "Based On", 1, items));
			// Item values 0, 1 and 2 match whichSeries and select which extra series, if any,
			// DoCalcAndPlaceValue fills besides the line.
			IndComboItem[] showitems = new IndComboItem[] { new IndComboItem(0, "Line"), new IndComboItem(1, "Area"), new IndComboItem(2, "Histogram") };
			pc.Add(IndParamDef.NewComboBoxParam(ID_WhichSeries, "Show As", 0, showitems));
			pc.Add(IndParamDef.NewColorStyleThicknessParam(Ind_AroonOscillator.ID_ColorUp, "Line", Color.Empty));
			pc.Add(IndParamDef.NewColorParam(Ind_AroonOscillator.ID_Positive, "Positive", new MTColor(1)));
			pc.Add(IndParamDef.NewColorParam(Ind_AroonOscillator.ID_Negative, "Negative", new MTColor(2)));
			this.ParamDefinitions = pc;

			this.SeriesTypeList.Add(IndSeriesTypes.Line);
			this.SeriesTypeList.Add(IndSeriesTypes.Area);
			this.SeriesTypeList.Add(IndSeriesTypes.Bar);

			this.ValueToShow = new double[1];
			this.ColorForValueToShow = new int[1];

			// Series 1 and 2 are excluded from tracing, so tracing follows only the line series.
			this.SeriesNotToTrace = new List<int>() { 1, 2 }; //these are only for the highlight histogram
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
				return string.Format("^1ArnOsc({0})", this.ParamsString());
			}
		}
		#endregion

		#region PUBLICS
		public override string ParamsString(CultureInfo culture = null)
		{
			string sRet = string.Format("{0}",
				this.ParamValues[Ind_AroonOscillator.ID_Period].LongValue.ToString());

			return sRet;
		}
		#endregion

		#region PRIVATES
		FIFOQueue SavedHiBuffer;
		FIFOQueue HiBuffer;
		FIFOQueue SavedLoBuffer;
		FIFOQueue LoBuffer;

		FastLine UpSeries = null;
		HighLow BandLine = null;
		Bar BarSeries = null;
		int period;
		int basedOn;
		int whichSeries;
		Color PColor, NColor;
		#endregion

		#region CORE
		protected override void SetValues()
		{
			this.period = this.ParamValues[Ind_AroonOscillator.ID_Period].IntValue;
			this.basedOn = this.ParamValues[Ind_AroonOscillator.ID_UseValue].IntValue;
			this.whichSeries = this.ParamValues[Ind_AroonOscillator.ID_WhichSeries].IntValue;
			this.UpSeries = (FastLine)this.PassedSeries[0];
			this.SetColorThicknessStyle(this.UpSeries, ID_ColorUp, this.ParamValues.OnChart == IndicatorShowType.OnMain);
			this.BandLine = (HighLow)this.PassedSeries[1];
			// Band colors come from the highlight color when band highlighting is on, black for
			// scans, and otherwise the Negative/Positive parameters; NColor and PColor keep these
			// unfaded values for histogram bars.
			Color c1 = UseColorHighlightBand ? this.SettingsSelectedColor : IsForScan ? Color.Black : this.ParamValues[Ind_AroonOscillator.ID_Negative].ColorValue.GetColor(this.Parent.ColorSetID); NColor = c1;
			Color c2 = UseColorHighlightBand ? this.SettingsSelectedColor : IsForScan ? Color.Black : this.ParamValues[Ind_AroonOscillator.ID_Positive].ColorValue.GetColor(this.Parent.ColorSetID); PColor = c2;
			Color hl = UseColorHighlight ? this.SettingsSelectedColor : ChartColors.Text;

			// Only c1, c2 and hl are faded toward the background on the main chart, so the band
			// uses faded colors while the histogram uses NColor and PColor as set above.
			if (this.ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				c1 = c1.Fade(this.ChartColors.Back1, 0.5);
				c2 = c2.Fade(this.ChartColors.Back1, 0.5);
				hl = hl.Fade(this.ChartColors.Back1, 0.5);
			}

			if ((this.BandLine != null) && (this.Parent != null))
			{
				// The band draws only its high edge and its two fills: HighBrush carries the
				// positive color and LowBrush the negative one.
				this.BandLine.Pen.Visible = false;

				this.BandLine.HighBrush.Visible = true;
				this.BandLine.HighPen.Color = hl;
				this.BandLine.HighPen.Width = this.highlightwidth(1);
				this.BandLine.LowPen.Color = hl;
				this.BandLine.LowPen.Width = this.highlightwidth(1);
				this.BandLine.LowPen.Visible = false;

				ParVal pv;
				pv = this.ParamValues[Ind_AroonOscillator.ID_Positive];
				this.BandLine.HighBrush.Color = c2;
				this.BandLine.HighBrush.Visible = true;

				pv = this.ParamValues[Ind_AroonOscillator.ID_Negative];
				this.BandLine.LowBrush.Color = c1;
				this.BandLine.LowBrush.Visible = true;
				// The histogram series is set up only inside this branch, so it is bound only when
				// BandLine and Parent are present.
				this.BarSeries = (Bar)this.PassedSeries[2];
				this.BarSeries.BackgroundSeries = true;
				this.BarSeries.WideBars = true;
				this.Highlight(ref BarSeries);
			}
		}

		public override void ClearState()
		{
			// Each buffer holds at most period values, so the positions from GetHighLow range from
			// 0 to Count-1.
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
			return this.ParamValues[Ind_AroonOscillator.ID_Period].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (this.basedOn == Ind_AroonOscillator.Use_Close)
			{
				HiBuffer.Add(candle.Close);

				int hiPos, loPos;
				HiBuffer.GetHighLow(out hiPos, out loPos);
				// With one value there is no span to divide by (Count-1 would be 0), so a flat 0
				// is plotted.
				if (HiBuffer.Count == 1)
				{
					SetLinePoint(this.UpSeries, xCoord, 0);
					if (this.whichSeries == 1)
						SetAreaPoint(this.BandLine, xCoord, 0);
					else if (this.whichSeries == 2)
						SetBarPoint(this.BarSeries, xCoord, 0, PColor);
				}
				else
				{
					// Dividing by Count-1 turns the position gap into a percentage: with 20
					// values, hiPos 19 and loPos 9 give (19-9)*100/19 ≈ 52.6, and the result
					// always lies between -100 and 100.
					double r = (((double)hiPos - (double)loPos) * 100.0 / (HiBuffer.Count - 1));
					SetLinePoint(this.UpSeries, xCoord, r);
					if (this.whichSeries == 1)
						SetAreaPoint(this.BandLine, xCoord, r);
					else if (this.whichSeries == 2)
						SetBarPoint(this.BarSeries, xCoord, r, r > 0 ? PColor : NColor);
				}
			}
			else
			{
				// Highs and lows go into separate buffers, so each extreme's position is taken
				// from its own series; the unused result of each call is written to dump.
				HiBuffer.Add(candle.High);
				LoBuffer.Add(candle.Low);

				int hiPos, loPos, dump;
				HiBuffer.GetHighLow(out hiPos, out dump);
				LoBuffer.GetHighLow(out dump, out loPos);

				// The first high/low candle plots 100, unlike the 0 used in close mode.
				if (HiBuffer.Count == 1)
				{
					SetLinePoint(this.UpSeries, xCoord, 100);
					if (this.whichSeries == 1)
						SetAreaPoint(this.BandLine, xCoord, 100);
					else if (this.whichSeries == 2)
						SetBarPoint(this.BarSeries, xCoord, 100, PColor);
				}
				else
				{
					double r = (((double)hiPos - (double)loPos) * 100.0 / (HiBuffer.Count - 1));
					SetLinePoint(this.UpSeries, xCoord, r);
					if (this.whichSeries == 1)
						SetAreaPoint(this.BandLine, xCoord, r);
					else if (this.whichSeries == 2)
						SetBarPoint(this.BarSeries, xCoord, r, r > 0 ? PColor : NColor);
				}
			}
		}

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// The axis is fixed at ±100 with 3 units of margin, so extreme values are not drawn on
			// the frame.
			min = -100 - 3;
			max = 100 + 3;
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			//Assign first values to show on screen
			this.ValueToShow[0] = ((series.Count > 0) && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
			// The line mode shows the line's own color, while the area and histogram modes show
			// the Positive color for values of 0 or more and the Negative color below 0.
			if (whichSeries == 0)
				this.ColorForValueToShow[0] = Ind_AroonOscillator.ID_ColorUp;
			else
				if (this.ValueToShow[0] >= 0)
					this.ColorForValueToShow[0] = Ind_AroonOscillator.ID_Positive;
				else
					this.ColorForValueToShow[0] = Ind_AroonOscillator.ID_Negative;
		}
		#endregion
	}
}
