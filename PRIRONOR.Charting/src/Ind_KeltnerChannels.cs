/*
 * Draws Keltner Channels: a centre line with an upper and a lower band offset by Width times the
 * average range of the last Range Period candles. The centre is either an EMA of the chosen price
 * or, with Use SMA, the mean of a rolling buffer. The range is high minus low, or the true range
 * when Use True Range is on. SetValues binds a HighLow series for the bands and a FastLine for the
 * centre. DoCalcAndPlaceValue updates the centre, the range buffer and the stored previous close
 * for each candle. SaveState and RestoreState copy the queues and the State struct to and from
 * saved copies, and Recalculate publishes the last top, bottom and centre values.
 */
namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
	using System.Globalization;
	using Steema.TeeChart.Drawing;
	using Steema.TeeChart.Styles;
	using PRIRONOR.Shared;

	/// <summary>Keltner Channels</summary>
	[Serializable]
	public class Ind_KeltnerChannels : Indicator
	{
		static public IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader h = new IndFileHeader();
				h.ID = "KeltnerChannels";
				h.Name = "Keltner Channels";
				h.ShortName = "KC";
				h.CompiledType = typeof(Ind_KeltnerChannels);
				h.Version = new Version(1, 0, 0, 0);
				h.Description = "Keltner Channels/Bands - named after Chester W. Keltner. Sometimes modified by using EMA instead of SMA for the center line, and True Range instead of High-Low range for calculating the channel width.";
				h.MoreInfoURL = "http://en.wikipedia.org/wiki/Keltner_channel";
				h.ValueNames = new List<string> { "Top", "Bottom", "Center" };
				return h;
			}
		}

		/// <summary>
		/// Only the fill-band parameter is reported as a colour ID.
		/// </summary>
		static public bool IsColorIDREF(int ID)
		{
			return ID == ID_ShadeBand;
		}

		static public IndicatorShowType ShowTypeREF
		{
			get
			{
				return IndicatorShowType.OnMain;
			}
		}

        #region ParamIDs
		/// <summary>
		/// Parameter keys into ParamValues. The three line-style IDs are also stored in
		/// ColorForValueToShow, in the same order as the Top, Bottom and Center value names.
		/// </summary>
		public const int ID_Period = 1;
		public const int ID_ATRPeriod = 2;
		public const int ID_Mult = 3;
		public const int ID_BasedOn = 4;
		public const int ID_ShadeBand = 5;
		public const int ID_ShowCenterLine = 6;
		public const int ID_UseSMA = 7;
		public const int ID_UseTR = 8;
		public const int ID_ColorThickTop = 100200;
		public const int ID_ColorThickBot = 100201;
		public const int ID_ColorThickCent = 100202;
        #endregion

		/// <summary>
		/// Saved copies of the working queues. ClearState allocates each pair together and keeps
		/// the saved copy the same size, because SaveState and RestoreState copy between them with
		/// CopyTo.
		/// </summary>
		private FIFOQueue SavedTRBuffer = null;
		private FIFOQueue TRBuffer = null;
		private FIFOQueue SavedBuffer = null;
		private FIFOQueue Buffer = null;

		private int period;
		private int ATRperiod;
		private double Mult;
		private int basedOn;
		/// <summary>
		/// EMA factor 2/(period+1); with the default period 20 it is about 0.095.
		/// </summary>
		private double fEMA;
		private bool showCenterLine;
		private bool showAsBand;
		private bool UseSMA;
		private bool UseTR;

		// states
		private State SavedState = new State();
		/// <summary>
		/// lastEMA holds the centre value in both modes; prevClose is the close of the last
		/// processed candle, and 0 means there is none yet.
		/// </summary>
		private State CurrentState = new State();

		// graph series
		private Steema.TeeChart.Styles.HighLow TheSeries = null;
		private Steema.TeeChart.Styles.FastLine CenterSeries = null;

		/// <summary>
		/// Registers the parameters (Based On defaults to item 6, Width to 1 and Use True Range to
		/// on) and declares a band series plus a line series, with three display slots.
		/// </summary>
		public Ind_KeltnerChannels()
		{
			IndParamCollection pc = new IndParamCollection();
			pc.Add(PRIRONOR.Charting.IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1.0, 20000.0, 20.0, 1.0, "12345678"));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewIntegerSpinParam(ID_ATRPeriod, "Range Period", 1.0, 5000.0, 10.0, 1.0, "12345678"));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 6, StandardBasedOnItems));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewFloatSpinParam(ID_Mult, "Width", 0.0, 20.0, 1.0, 0.1, "12345678"));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_UseSMA, "Use SMA", 0));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_UseTR, "Use True Range", 1));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewColorShadingParam(ID_ShadeBand, "Fill Band", Color.Empty, 30, false, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewCheckBoxParam(ID_ShowCenterLine, "Show Center Line", 0, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop, "Top Line", Color.Empty, 0, DashStyle.Solid, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot, "Btm Line", Color.Empty, 0, DashStyle.Solid, false));
			pc.Add(PRIRONOR.Charting.IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent, "Center", Color.Empty, 0, DashStyle.Solid, false));
			ParamDefinitions = pc;

			SeriesTypeList.Add(IndSeriesTypes.Band);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			ValueToShow = new double[] { 0.0, 0.0, 0.0 };
			ColorForValueToShow = new int[] { 0, 0, 0 };
		}

		override public string LongNameWithParams
		{
			get
			{
				return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}

		override public string ShortNameWithParams
		{
			get
			{
				return String.Format("^^KC({0})", ParamsString());
			}
		}

		override public string ParamsString(CultureInfo culture = null)
		{
			if (culture == null) culture = CultureInfo.CurrentCulture;
			long per = ParamValues[ID_Period].LongValue;
			long aper = ParamValues[ID_ATRPeriod].LongValue;
            double width = ParamValues[ID_Mult].FloatValue;
			// For example, the defaults give "20,10,1".
			return String.Format("{0},{1},{2}", per, aper, width.ToString("##0.###", culture));
		}

		/// <summary>
		/// Casts PassedSeries[0] to HighLow and PassedSeries[1] to FastLine, so the series list
		/// must follow the band-then-line order declared in the constructor.
		/// </summary>
		protected override void SetValues()
		{
			TheSeries = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
			CenterSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
			period = ParamValues[ID_Period].IntValue;
			fEMA = 2.0 / (period + 1.0);
			ATRperiod = ParamValues[ID_ATRPeriod].IntValue;
			Mult = ParamValues[ID_Mult].FloatValue;
			basedOn = ParamValues[ID_BasedOn].IntValue;
			// Element 2 of the fill-band parameter is its on/off flag; DrawLegendLines reads the
			// same element.
			showAsBand = ParamValues[ID_ShadeBand].Values[2].Boolean;
			showCenterLine = ParamValues[ID_ShowCenterLine].IntValue != 0;
			UseSMA = ParamValues[ID_UseSMA].IntValue != 0;
			UseTR = ParamValues[ID_UseTR].IntValue != 0;

			// Ascending X order is set on the band series before its colours are applied.
			TheSeries.XValues.Order = ValueListOrder.Ascending;
			SetHighLowColors(TheSeries, showAsBand, ID_ColorThickTop, ID_ColorThickBot, ID_ShadeBand, false);

			SetColorThicknessStyle(CenterSeries, ID_ColorThickCent, false);
			// The centre series is still calculated when hidden; only its visibility depends on
			// the checkbox.
			CenterSeries.HiddenByIndividualIndicator = !showCenterLine;
		}

		/// <summary>
		/// The SMA buffers are allocated only when Use SMA is on, and every later use of them is
		/// guarded by the same flag. After Use SMA is switched on, ClearState has to run again
		/// before DoCalcAndPlaceValue reads Buffer.
		/// </summary>
		override public void ClearState()
		{
			CurrentState.lastEMA = 0.0;
			CurrentState.prevClose = 0.0;
			TRBuffer = new FIFOQueue(ATRperiod);
			SavedTRBuffer = new FIFOQueue(ATRperiod);
			if (UseSMA)
			{
				Buffer = new FIFOQueue(period);
				SavedBuffer = new FIFOQueue(period);
			}
		}

		/// <summary>
		/// Copies the saved queues back into the working ones and restores the struct by value,
		/// undoing everything done since SaveState.
		/// </summary>
		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedTRBuffer.CopyTo(TRBuffer);
			if (UseSMA)
				SavedBuffer.CopyTo(Buffer);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			TRBuffer.CopyTo(SavedTRBuffer);
			if (UseSMA)
				Buffer.CopyTo(SavedBuffer);
		}

		/// <summary>
		/// Takes the longer warm-up of the range average and the EMA-adjusted centre period.
		/// </summary>
		override public int BarsNeededForAccurateValue()
		{
			return Math.Max(ParamValues[ID_ATRPeriod].IntValue, AdjustForEMA(ParamValues[ID_Period].IntValue));
		}

		/// <summary>
		/// Updates the centre first, then the range, then stores this candle's close for the next
		/// call; the true range therefore always uses the previous candle's close.
		/// </summary>
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double newValue = GetCandleValue(candle, basedOn);
			if (!UseSMA)
			{
				// A full recalculation that starts with an empty band series seeds the EMA with
				// the first price.
				if (FullRecalc && TheSeries.XValues.Count == 0)
					CurrentState.lastEMA = newValue;
				else
					CurrentState.lastEMA += fEMA * (newValue - CurrentState.lastEMA);
			}
			else
			{
				Buffer.Add(newValue);
				// In SMA mode the buffer mean is written into lastEMA, so the code below reads one
				// field for either kind of centre.
				CurrentState.lastEMA = Buffer.Average;
			}

			// True Range 
			double newTR = candle.High - candle.Low;
			if (UseTR)
			{
				// prevClose of 0 stands for no previous candle, so the first candle after
				// ClearState uses plain high minus low.
				newTR = (CurrentState.prevClose == 0.0) 
					? newTR 
					: GetTrueRange(candle.High, candle.Low, CurrentState.prevClose);
			}
			TRBuffer.Add(newTR);
			CurrentState.prevClose = candle.Close;

			double range = TRBuffer.Average;
			double center = CurrentState.lastEMA;

			// For example, with centre 100, Width 1.5 and average range 2, the top is 103 and the
			// bottom is 97.
			SetBandPoint(TheSeries, xCoord, center + Mult * range, center - Mult * range);
						
			SetLinePoint(CenterSeries, xCoord, center);
		}

		// This procedure may be empty - but should still be declared to indicate that an
		// indicator contains more lines in its legend
		override public void DrawLegendLines(Graphics3D g, Rectangle R)
		{
			// shaded background:
			g.Pen.Visible = false;
			ParVal _pv;
			if (ParamValues[ID_ShadeBand].Values[2].Boolean)
			{
				_pv = ParamValues[ID_ShadeBand];
				g.Brush.Color = _pv.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor, (1.0 - _pv.Values[1].Double / 100.0));
				g.Rectangle(R);
			}

			// lines themselves:
			int pp = 3;
			if (ParamValues[ID_ShadeBand].Values[2].Boolean ||
				(ParamValues[ID_ShowCenterLine].IntValue != 0))
				pp = 2;

			// top lines
			_pv = ParamValues[ID_ColorThickTop];
			g.Brush.Color = _pv.ColorValue.GetColor(Parent.ColorSetID);
			// Each band line is drawn as a 2-pixel-high filled rectangle; the top line sits near
			// the top edge and the bottom line near the bottom edge.
			g.Rectangle(R.Left, R.Top + pp, R.Right, R.Top + 2 + pp);

			// bot lines
			_pv = ParamValues[ID_ColorThickBot];
			g.Brush.Color = _pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left, R.Bottom - 2 - pp, R.Right, R.Bottom - pp);

			// center lines
			if (ParamValues[ID_ShowCenterLine].IntValue != 0)
			{
				_pv = ParamValues[ID_ColorThickCent];
				// The centre line is a 2-pixel bar around the vertical middle of the legend box.
				int cy = (R.Top + R.Bottom) / 2;
				g.Brush.Color = _pv.ColorValue.GetColor(Parent.ColorSetID);
				g.Rectangle(R.Left, cy - 1, R.Right, cy + 1);
			}
		}

		override public void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc); // 1.4.1.22
			// The band series is taken again from the passed list rather than the one cached in
			// SetValues.
			TheSeries = (Steema.TeeChart.Styles.HighLow)series[0];
			ValueToShow[0] = (TheSeries.Count > 0) ? 
				TheSeries.HighValues[TheSeries.Count - 1] : 0.0;
			ColorForValueToShow[0] = ID_ColorThickTop;

			ValueToShow[1] = (TheSeries.Count > 0) ? 
				TheSeries.LowValues[TheSeries.Count - 1] : 0.0;
			ColorForValueToShow[1] = ID_ColorThickBot;

			// Double.MinValue is used when the centre series is absent, empty or hidden, instead
			// of 0, which could be a real price.
			ValueToShow[2] = (series.Count > 1 && series[1].Count > 0 && series[1].Visible) ? 
				series[1].YValues[series[1].Count - 1] : Double.MinValue;
			ColorForValueToShow[2] = ID_ColorThickCent;
		}
        #region restore state
        private struct State
		{
			public double lastEMA;
			public double prevClose;
		}
	#endregion
	} // keltner
}
