using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting {
	/// <summary>
	/// This is a simple moving average ribbon, with several moving averages (of differing periods) graphed together
	/// </summary>
	[Serializable]
	public class Ind_MARibbon : Indicator {
		/// <summary>
		/// The ID of the param that represents the first period in the ribbon
		/// </summary>
		public const int ID_Period1 = 1;
		/// <summary>
		/// The ID of the param that represents the last period in the ribbon
		/// </summary>
		public const int ID_Period2 = 2;
		/// <summary>
		/// The ID of the param that represents the number of MAs to plot, includes the first and last
		/// </summary>
		public const int ID_NumLines = 3;
		/// <summary>
		/// The ID of the param that represents what price to use in the calculation, open high low close
		/// </summary>
		public const int ID_BasedOn = 4;
		/// <summary>
		/// The ID of the param that represents which type of MA to calculate
		/// </summary>
		public const int ID_WhichMA = 5;
		/// <summary>
		/// The ID of the param that represents the color/thickness/style of the first MA line
		/// </summary>
		public const int ID_ColorThick1 = 100200;
		/// <summary>
		/// The ID of the param that represents the color/thickness/style of the last MA line
		/// </summary>
		public const int ID_ColorThick2 = 100201;
		
		/// <summary>
		/// The buffers, one for each ma in the ribbon
		/// </summary>
		private FIFOQueue[] Buffer, SavedBuffer, Buffer2, SavedBuffer2, Buffer3, SavedBuffer3, Buffer4, SavedBuffer4;
		/// <summary>
		/// The lines of the ribbon
		/// </summary>
		private FastLine[] theSeries;
        /// <summary>
        /// Holds the last EMA value for each MA line in the ribbon, for EMA, ZLMA, and TMA calculations. If the calculation is an EMA, then this value holds the last EMA value for use in the next EMA calculation
        /// </summary>
        private double[] LastEMA, SavedLastEMA;
        private double[] LastEMA2, SavedLastEMA2;
        private double[] LastEMA3, SavedLastEMA3;
        /// <summary>
        /// The number of lines in the ribbon
        /// </summary>
        private int numlines;
		/// <summary>
		/// The period difference between one of the ribbon lines and the one after it, essentially (Period2-Period1)/(numlines-1)
		/// </summary>
		private double finc;
		/// <summary>
		/// First period of the MA Ribbon
		/// </summary>
		private int period1;
		/// <summary>
		/// Last period of the MA Ribbon
		/// </summary>
		private int period2;
		/// <summary>
		/// What type of MA should be used in calculating the ribbon. Acceptable values: SMA, EMA, WMA, ZLMA, SmMA, DEMA, TEMA, HMA, LSMA, FrAMA
		/// </summary>
		private MAType WhichMA;
		/// <summary>
		/// Based on, O, H, L or C of the candle.
		/// </summary>
		private int basedOn;

		/// <summary>
		/// All param default definitions.
		/// </summary>
		public new static IndFileHeader CurrentIndFileHeaderREF {
			get {
				IndFileHeader retVal = new IndFileHeader();
				retVal.ID = "MARibbon";
				retVal.Name = "MA Ribbon";
				retVal.ShortName = "MARib";
				retVal.CompiledType = typeof(Ind_MARibbon);
				retVal.Version = new Version(1,0,0,0);
				retVal.Description = "Moving Average Ribbon - several moving average of differing periods put together in a ribbon.";
				retVal.MoreInfoURL = "http://www.investopedia.com/terms/m/movingaverageribbon.asp";
				retVal.CanBeUsedInPaintbar = false;

				return retVal;
			}
		}
		
		/// <summary>
		/// Shows on main.
		/// </summary>
		public new static IndicatorShowType ShowTypeREF {
			get {
				return IndicatorShowType.OnMain;
			}
		}
		
		/// <summary>
		/// Contains the param definitions of the indicator.
		/// </summary>
		public Ind_MARibbon() {
			var param = new IndParamCollection();
			
			// Periods range from 1 to 5000, with defaults of 10 and 100.
			param.Add (IndParamDef.NewIntegerSpinParam(ID_Period1, "First Period", 1, 5000, 10, 1, "12345678", null));
			param.Add (IndParamDef.NewIntegerSpinParam(ID_Period2, "Last Period", 1, 5000, 100, 1, "12345678", null));
			IndComboItem[] maItems = {new IndComboItem((int)MAType.EMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.EMA)),
				new IndComboItem((int)MAType.SMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.SMA)),
                new IndComboItem((int)MAType.DEMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.DEMA)),
                new IndComboItem((int)MAType.TEMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.TEMA)),
                new IndComboItem((int)MAType.HMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.HMA)),
				new IndComboItem((int)MAType.WMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.WMA)),
				new IndComboItem((int)MAType.SmMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.SmMA)),
				new IndComboItem((int)MAType.LSMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.LSMA)),
				new IndComboItem((int)MAType.FrAMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.FrAMA)),
				new IndComboItem((int)MAType.ZLMA, PRIRONOR.Util.EnumUtil.GetEnumString (MAType.ZLMA))};
			param.Add (IndParamDef.NewComboBoxParam(ID_WhichMA, "MA Type", 0, maItems, null));
			param.Add (IndParamDef.NewIntegerSpinParam(ID_NumLines, "# Lines", 2, 20, 10, 1, "12345678", null));
			
			param.Add (IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems, null));
			param.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick1, "First Color", Color.Empty, 0, (System.Drawing.Drawing2D.DashStyle)0, false));
			param.Add(IndParamDef.NewColorParam(ID_ColorThick2, "Last Color", Color.Empty, false));
			
			this.ParamDefinitions = param;
			
			SeriesNotToTrace = new List<int>();
			// Twenty series are created to match the "# Lines" maximum. All of them are excluded
			// from standard tracing because GetTraceValues reports only the ribbon's high and low.
			for(int i = 0; i < 20; i++) {
				SeriesTypeList.Add (IndSeriesTypes.Line);
				SeriesNotToTrace.Add (i);
			}
		}
		/// <summary>
		/// The name of the indicator with parameters
		/// </summary>
		public override string LongNameWithParams {
			get {
				return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
			}
		}
		
		/// <summary>
		/// The short name of the indicator with parameters
		/// </summary>
		public override string ShortNameWithParams {
			get {
				return string.Format("^0{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName);
			}
		}
		
		/// <summary>
		/// String to continue display after indicator name accordingly in chart listing and right click
		/// menu of that particular indicator. Shows something like: "EMA,10-100,10"
		/// </summary>
		/// <returns>The parameters of the indicator as a string</returns>
		public override string ParamsString(System.Globalization.CultureInfo culture = null) {
			// For example, this produces "EMA,10-100,10": the type, the first and last period,
			// then the line count.
			return string.Format ("{3},{0}-{1},{2}", ParamValues[1].IntValue, ParamValues[2].IntValue, ParamValues[3].IntValue, PRIRONOR.Util.EnumUtil.GetEnumString((MAType)ParamValues[ID_WhichMA].IntValue));
		}
		/// <summary>
		/// Gets the values of the params
		/// </summary>
		protected override void SetValues() {
			// PassedSeries must hold 20 FastLine series, matching the 20 created in the
			// constructor.
			theSeries = new FastLine[20];
			for (int i = 0; i < 20; i++)
				theSeries[i] = (FastLine) PassedSeries[i];
			period1 = ParamValues[ID_Period1].IntValue;
			period2 = ParamValues[ID_Period2].IntValue;
			WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;
			numlines = ParamValues[ID_NumLines].IntValue;
			// Spacing between successive line periods, kept fractional. For example, periods 10 to
			// 100 with 10 lines give 90/9 = 10. "# Lines" is at least 2, so the divisor is never
			// zero.
			finc = ((double)period2-period1)/(numlines-1);
			basedOn = ParamValues[ID_BasedOn].IntValue;

			ParVal lineColorParam = ParamValues[ID_ColorThick1];
			// Scans always draw in black, whatever colour set is chosen.
			Color lineColor = (IsForScan) ? Color.Black : lineColorParam.ColorValue.GetColor(Parent.ColorSetID);
			int width = lineColorParam.ExtraIntValue;
			System.Drawing.Drawing2D.DashStyle dashStyle = (System.Drawing.Drawing2D.DashStyle)lineColorParam.Values[2].Int;
			lineColorParam = ParamValues[ID_ColorThick2];
			Color lineColorEnd = (IsForScan) ? Color.Black : lineColorParam.ColorValue.GetColor(Parent.ColorSetID);

			for(int i = 0; i < 20; i++) {
				// Series beyond the chosen number of lines stay allocated but are hidden.
				if (i >= numlines)
					theSeries[i].HiddenByIndividualIndicator = true;
				else {
					// The colour fades from the first colour to the last colour by i/(numlines-1),
					// so line 0 is pure first colour and the last line is pure last colour.
					theSeries[i].LinePen.Color = (UseColorHighlight) ? SettingsSelectedColor : lineColor.Fade(lineColorEnd, (double)i / (numlines-1));
					theSeries[i].LinePen.Width = highlightwidth (width);
					// A temporary pen is used only so that MTUtil.SetLineStyle can produce the
					// dash style and dash pattern, which are then copied onto the series pen.
					using (Pen pen = new Pen(theSeries[i].LinePen.Color)) {
						MTUtil.SetLineStyle(pen, dashStyle);
						theSeries[i].LinePen.Style = pen.DashStyle;
						if (pen.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
							theSeries[i].LinePen.DashPattern = pen.DashPattern;
					}
					// Visible lines are hidden when either of these two boolean params is set.
					theSeries[i].HiddenByIndividualIndicator = ParamValues[100001].BooleanValue || ParamValues [100006].BooleanValue;
				}
			}
		}
		/// <summary>
		/// Clears the calculation state
		/// </summary>
		public override void ClearState() {
            // Only the buffers needed by the chosen MA type are allocated. SaveState and
            // RestoreState use the same switch, so WhichMA must not change without calling this
            // again.
            double per;
			int i;

			switch(WhichMA) {
				case MAType.SMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						// The last line takes period2 exactly instead of the value accumulated
						// through finc.
						if (i == numlines-1)
							per = period2; //This fixes a strange issue that occurs when you use the here calculated period throughout the indicator, where the last value doesn't get calculated to an integer correctly
						// The queue length is the line's period rounded to a whole number of
						// candles.
						Buffer[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(per)));
						SavedBuffer[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(per)));
						per += finc;
					}
					break;
				case MAType.ZLMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (i == numlines - 1)
							per = period2;
						// The ZLMA lag buffer holds about half the line's period. Math.Round
						// rounds halves to even, so period 10 gives 5.5, which becomes 6, and
						// period 20 gives 10.5, which becomes 10.
						Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((per - 1) / 2 + 1)));
						SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((per - 1) / 2 + 1)));
						per += finc;
					}
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					break;
				case MAType.WMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (i == numlines-1)
							per = period2; //This fixes a strange issue that occurs when you use the here calculated period throughout the indicator, where the last value doesn't get calculated to an integer correctly
						Buffer[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(per)));
						SavedBuffer[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(per)));
						per += finc;
					}
					break;
				case MAType.EMA:
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					break;
				case MAType.SmMA:
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					break;
				case MAType.DEMA:
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					LastEMA2 = new double[numlines];
					SavedLastEMA2 = new double[numlines];
					break;
				case MAType.TEMA:
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					LastEMA2 = new double[numlines];
					SavedLastEMA2 = new double[numlines];
					LastEMA3 = new double[numlines];
					SavedLastEMA3 = new double[numlines];
					break;
				case MAType.HMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					Buffer2 = new FIFOQueue[20];
					SavedBuffer2 = new FIFOQueue[20];
					Buffer3 = new FIFOQueue[20];
					SavedBuffer3 = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (i == numlines-1)
							per = period2; //This fixes a strange issue that occurs when you use the here calculated period throughout the indicator, where the last value doesn't get calculated to an integer correctly
						int p = Convert.ToInt32 (Math.Round(per));
						Buffer[i] = new FIFOQueue(p);
						SavedBuffer[i] = new FIFOQueue(p);
						// The half period uses integer division and the final window is the
						// rounded square root. For example, p = 25 gives 12 and 5.
						Buffer2[i] = new FIFOQueue(p/2);
						SavedBuffer2[i] = new FIFOQueue(p/2);
						Buffer3[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(Math.Sqrt(p))));
						SavedBuffer3[i] = new FIFOQueue(Convert.ToInt32 (Math.Round(Math.Sqrt(p))));
						per += finc;
					}
					break;
				case MAType.LSMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					Buffer2 = new FIFOQueue[20];
					SavedBuffer2 = new FIFOQueue[20];
					Buffer3 = new FIFOQueue[20];
					SavedBuffer3 = new FIFOQueue[20];
					Buffer4 = new FIFOQueue[20];
					SavedBuffer4 = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (i == numlines-1)
							per = period2; //This fixes a strange issue that occurs when you use the here calculated period throughout the indicator, where the last value doesn't get calculated to an integer correctly
						int p = Convert.ToInt32 (Math.Round(per));
						Buffer[i] = new FIFOQueue(p);
						SavedBuffer[i] = new FIFOQueue(p);
						Buffer2[i] = new FIFOQueue(p);
						SavedBuffer2[i] = new FIFOQueue(p);
						Buffer3[i] = new FIFOQueue(p);
						SavedBuffer3[i] = new FIFOQueue(p);
						Buffer4[i] = new FIFOQueue(p);
						SavedBuffer4[i] = new FIFOQueue(p);
						per += finc;
					}
					break;
				case MAType.FrAMA:
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					Buffer2 = new FIFOQueue[20];
					SavedBuffer2 = new FIFOQueue[20];
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (i == numlines-1)
							per = period2; //This fixes a strange issue that occurs when you use the here calculated period throughout the indicator, where the last value doesn't get calculated to an integer correctly
						int p = Convert.ToInt32 (Math.Round(per));
						// The period is bumped to an even number because DoCalcAndPlaceValue adds
						// a high and a low per candle. A queue of capacity p therefore spans p/2
						// candles. For example, 13 becomes 14, which is 7 candles.
						if (p%2 != 0)
							p++;
						Buffer[i] = new FIFOQueue(p);
						SavedBuffer[i] = new FIFOQueue(p);
						Buffer2[i] = new FIFOQueue(p);
						SavedBuffer2[i] = new FIFOQueue(p);
						per += finc;
					}
					break;
			}
		}
		/// <summary>
		/// Restores the state of the indicator calculation from last
		/// </summary>
		protected override void RestoreState() {
			int i;

			switch(WhichMA) {
				case MAType.SMA:
					for (i = 0; i < numlines; i++) {
						// The saved state is copied back into the live buffers. The live buffers
						// are not replaced.
						SavedBuffer[i].CopyTo (Buffer[i]);
					}
					break;
				case MAType.ZLMA:
					for (i = 0; i < numlines; i++) {
						SavedBuffer[i].CopyTo (Buffer[i]);
					}
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					break;
				case MAType.WMA:
					for (i = 0; i < numlines; i++) {
						SavedBuffer[i].CopyTo (Buffer[i]);
					}
					break;
				case MAType.EMA:
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					break;
				case MAType.SmMA:
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					break;
				case MAType.DEMA:
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					Array.Copy(SavedLastEMA2, LastEMA2, numlines);
					break;
				case MAType.TEMA:
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					Array.Copy(SavedLastEMA2, LastEMA2, numlines);
					Array.Copy(SavedLastEMA3, LastEMA3, numlines);
					break;
				case MAType.HMA:
					for (i = 0; i < numlines; i++) {
						SavedBuffer[i].CopyTo (Buffer[i]);
						SavedBuffer2[i].CopyTo (Buffer2[i]);
						SavedBuffer3[i].CopyTo (Buffer3[i]);
					}
					break;
				case MAType.LSMA:
					for (i = 0; i < numlines; i++) {
						SavedBuffer[i].CopyTo (Buffer[i]);
						SavedBuffer2[i].CopyTo (Buffer2[i]);
						SavedBuffer3[i].CopyTo (Buffer3[i]);
						SavedBuffer4[i].CopyTo (Buffer4[i]);
					}
					break;
				case MAType.FrAMA:
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					for (i = 0; i < numlines; i++) {
						SavedBuffer[i].CopyTo (Buffer[i]);
						SavedBuffer2[i].CopyTo (Buffer2[i]);
					}
					break;
			}
		}
		/// <summary>
		/// Saves the state of the indicator calculation
		/// </summary>
		protected override void SaveState() {
			int i;

			switch(WhichMA) {
				case MAType.SMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
					}
					break;
				case MAType.ZLMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
					}
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					break;
				case MAType.WMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
					}
					break;
				case MAType.EMA:
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					break;
				case MAType.SmMA:
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					break;
				case MAType.DEMA:
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					Array.Copy(LastEMA2, SavedLastEMA2, numlines);
					break;
				case MAType.TEMA:
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					Array.Copy(LastEMA2, SavedLastEMA2, numlines);
					Array.Copy(LastEMA3, SavedLastEMA3, numlines);
					break;
				case MAType.HMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
						Buffer2[i].CopyTo(SavedBuffer2[i]);
						Buffer3[i].CopyTo(SavedBuffer3[i]);
					}
					break;
				case MAType.LSMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
						Buffer2[i].CopyTo(SavedBuffer2[i]);
						Buffer3[i].CopyTo(SavedBuffer3[i]);
						Buffer4[i].CopyTo(SavedBuffer4[i]);
					}
					break;
				case MAType.FrAMA:
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					for (i = 0; i < numlines; i++) {
						Buffer[i].CopyTo(SavedBuffer[i]);
						Buffer2[i].CopyTo(SavedBuffer2[i]);
					}
					break;
			}
		}
		/// <summary>
        /// Gets the trace values.
        /// </summary>
        /// <returns>The trace values.</returns>
        /// <param name="XCoord">X coordinate.</param>
        /// <param name="AddIndex">Add index.</param>
        /// <param name="ForPaintbar">If set to <c>true</c> for paintbar.</param>
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false) {
			if (theSeries == null || theSeries.Length == 0 || theSeries[0] == null)
				return null;

            int Value = 0, Value2 = 0;
            Indicator.FindXPointInSeries(theSeries[0], XCoord, ref Value, ref Value2);
            // A Value2 of -1 means no point is near XCoord, so nothing is traced.
            if (Value2 == -1)
                return null;
            // The nearer of the two neighbouring points is used.
            if (Math.Abs(XCoord - theSeries[0].XValues[Value]) > Math.Abs(XCoord - theSeries[0].XValues[Value2]))
                Value = Value2;

			int i = Value;
            TraceValue[] values = new TraceValue[2];
			double lowest = double.MaxValue;
			double highest = double.MinValue;
			Color lowestColor = Color.Empty;
			Color highestColor = Color.Empty;
			// Only the visible lines are compared. Their highest and lowest values are returned
			// with the colour of the line that holds each.
			for (int z = 0; z < numlines; z++) {
				double v = theSeries[z].YValues[i];
				if (v < lowest) {
					lowest = v;
					lowestColor = theSeries[z].LinePen.Color;
				}
				if (v > highest) {
					highest = v;
					highestColor = theSeries[z].LinePen.Color;
				}
			}
			values[0] = new TraceValue(highest, highestColor);
			values[1] = new TraceValue(lowest, lowestColor);
			return values;
		}
		/// <summary>
		/// Bars needed for accurate value.
		/// </summary>
		public override int BarsNeededForAccurateValue() {
			// The longer of the two periods decides the bars needed. AdjustForEMA is applied to
			// both.
			return Math.Max(AdjustForEMA(ParamValues[ID_Period1].IntValue),AdjustForEMA(ParamValues[ID_Period2].IntValue));
		}

		/// <summary>
		/// Calculate the values of the tool for a given candle.
		/// </summary>
		/// <param name="xCoord">Date time of the candle for which to calculate.</param>
		/// <param name="candle">Candle at the x coordinate</param>
		/// <param name="interval">Candle interval, in seconds</param>
		/// <param name="onCandle">If set to <c>true</c> on candle.</param>
		/// <param name="FullRecalc">If set to <c>true</c> full recalc.</param>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
			// initx marks the first calculated candle and is the origin for the LSMA x values.
			if (initx == 0)
				initx = xCoord;
			double p = GetCandleValue (candle, basedOn);
			int i;
            double per, double2;
            switch (WhichMA) {
				case MAType.SMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].Add(p);
						SetLinePoint(theSeries[i], xCoord, Buffer[i].Average);
					}
					break;
				case MAType.WMA:
					for (i = 0; i < numlines; i++) {
						Buffer[i].Add(p);
						SetLinePoint(theSeries[i], xCoord, Buffer[i].WeightedAverage);
					}
					break;
				case MAType.EMA:
					per = period1;
					for (i=0; i < numlines; i++) {
						// This is the EMA weight for this line's possibly fractional period. For
						// example, period 10 gives 2/11 ≈ 0.18.
						double2 = 2/(per+1);
						per += finc;
						// On a full recalc, a line with no points yet is seeded with the first
						// price rather than with 0, so it doesn't ramp up from zero.
						if (FullRecalc && theSeries[i].XValues.Count == 0)
							LastEMA[i] = p;
						else
							LastEMA[i] += double2*(p - LastEMA[i]);
						SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
					}
					break;
				case MAType.ZLMA:
					double per2 = period1;
					for (i=0; i < numlines; i++) {
						Buffer[i].Add(p);
						double2 = 2/(per2+1);
						per2 += finc;
						if (FullRecalc && theSeries[i].XValues.Count == 0)
							LastEMA[i] = p;
						else
							LastEMA[i] += double2*(2.0*p - Buffer[i].First - LastEMA[i]);
						SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
					}
					break;
				case MAType.SmMA:
					per = period1;
					for (i = 0; i < numlines; i++) {
						if (FullRecalc && theSeries[i].XValues.Count == 0)
							LastEMA[i] = p;
						else
							LastEMA[i] = (LastEMA[i]*(per-1) + p)/(per);
						SetLinePoint(theSeries[i], xCoord, LastEMA[i]);
						per += finc;
					}
					break;
				case MAType.DEMA:
					per = period1;
					for (i=0; i < numlines; i++) {
						double2 = 2/(per+1);
						per += finc;
						if (FullRecalc && theSeries[i].XValues.Count == 0) {
							LastEMA[i] = p;
							LastEMA2[i] = p;
						}
						else {
							LastEMA[i] += double2*(p - LastEMA[i]);
							LastEMA2[i] += double2*(LastEMA[i] - LastEMA2[i]);
						}
						SetLinePoint(theSeries[i], xCoord, 2*LastEMA[i] - LastEMA2[i]);
					}
					break;
				case MAType.TEMA:
					per = period1;
					for (i=0; i < numlines; i++) {
						double2 = 2/(per+1);
						per += finc;
						if (FullRecalc && theSeries[i].XValues.Count == 0) {
							LastEMA[i] = p;
							LastEMA2[i] = p;
							LastEMA3[i] = p;
						}
						else {
							LastEMA[i] += double2*(p - LastEMA[i]);
							LastEMA2[i] += double2*(LastEMA[i] - LastEMA2[i]);
							LastEMA3[i] += double2*(LastEMA2[i] - LastEMA3[i]);
						}
						SetLinePoint(theSeries[i], xCoord, 3*LastEMA[i] - 3*LastEMA2[i] + LastEMA3[i]);
					}
					break;
				case MAType.HMA:
					for (i = 0; i < numlines; i++) {
						FIFOQueue queue1 = Buffer[i];
						FIFOQueue queue2 = Buffer2[i];
						FIFOQueue queue3 = Buffer3[i];
						queue1.Add(p);
						queue2.Add(p);
						// This is the raw Hull series, which is smoothed again over the
						// sqrt-period queue.
						double2 = 2.0*queue2.WeightedAverage - queue1.WeightedAverage;
						queue3.Add (double2);
						SetLinePoint(theSeries[i], xCoord, queue3.WeightedAverage);
					}
					break;
				case MAType.LSMA:
					for (i = 0; i < numlines; i++) {
						// x counts candles since the first calculated candle. For example, with a
						// 60 second interval and xCoord 300 seconds after initx, x is 5.
						double x = (xCoord - initx)/interval;
						//Buffer contains x       : x
						//Buffer2 contains y      : y
						//Buffer3 contains x*x    : x*x
						//Buffer4 contains x*y    : x*y
						FIFOQueue queue1 = Buffer[i];
						FIFOQueue queue2 = Buffer2[i];
						FIFOQueue queue3 = Buffer3[i];
						FIFOQueue queue4 = Buffer4[i];
						queue1.Add (x);
						queue2.Add (p);
						queue3.Add (x*x);
						queue4.Add (x*p);
						// The divisor is zero when all x in the window are equal, for instance
						// with a single point. The slope then stays 0 and b is the mean price.
						double divisor = queue1.Count*queue3.Sum - queue1.Sum*queue1.Sum;
						double m = 0.0;
						if (divisor != 0)
							m = (queue1.Count*queue4.Sum - queue1.Sum*queue2.Sum)/divisor; //Slope
						double b = (queue2.Sum - m*queue1.Sum)/queue1.Count; //Y value at vertical line where x = 0
						double y = x*m + b;
						SetLinePoint(theSeries[i], xCoord, y);
					}
					break;
				case MAType.FrAMA:
					for (i = 0; i < numlines; i++) {
						FIFOQueue queue1 = Buffer2[i];
                        FIFOQueue queue2 = Buffer[i];
						// Once Buffer2 is full, the pair at index 0 and 1 is moved into Buffer
						// before the new pair is added. Buffer then holds the window of candles
						// just before Buffer2's.
						if (queue1.Count == queue1.Capacity) {
							queue2.Add (queue1[0]);
							queue2.Add (queue1[1]);
						}
						queue1.Add (candle.High);
						queue1.Add (candle.Low);
						double value = p;
						// Until the older window has filled, the line just follows the price and
						// LastEMA is seeded with it.
						if (queue2.Count == queue2.Capacity) {
							double hh;
							double ll;
							queue1.GetHighLow(out hh, out ll);
							double hh2;
							double ll2;
							queue2.GetHighLow(out hh2, out ll2);

							// The ranges are divided by the number of candles in each half window,
							// which is capacity/2. n3 covers both windows, so it is divided by the
							// full capacity.
							double n1 = (hh - ll)/(queue1.Capacity/2);
							double n2 = (hh2 - ll2)/(queue1.Capacity/2);
							double n3 = (Math.Max(hh, hh2) - Math.Min(ll, ll2))/(queue1.Capacity);
							double d;
							
							// This avoids taking the logarithm of zero on flat price data. A
							// dimension of 1 gives the fastest weight after the clamp below.
							if (n1+n2 == 0.0 || n3 == 0.0)
								d = 1.0;
							else {
								// Dividing by Log10(2) turns the ratio of base-10 logarithms into
								// a base-2 logarithm.
								d = ((Math.Log10(n1+n2) - Math.Log10(n3))/Log2);
								d = Math.Exp(-4.6*(d-1));
							}
							// The smoothing weight is kept within 0.01 to 1, so the line never
							// freezes and never overshoots the price.
							d = Math.Max(Math.Min(d, 1.0), 0.01);

							value = LastEMA[i] + d*(value - LastEMA[i]);
						}
						LastEMA[i] = value;
						SetLinePoint(theSeries[i], xCoord, value);
					}
					break;
			}
		}

		/// <summary>
		/// Recalculate Indicator.
		/// </summary>
		/// <param name="candles">Candles.</param>
		/// <param name="interval">Interval.</param>
		/// <param name="series">Series.</param>
		/// <param name="FullRecalc">If set to <c>true</c> full recalc.</param>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
			// A full recalc resets the LSMA origin so that x restarts from the first candle.
			if (FullRecalc)
				initx = 0;
			BaseRecalculate(candles, interval, series, FullRecalc);
		}
		
		/// <summary>
		/// Log10(2), used to turn base-10 logarithms into base-2 in the FrAMA dimension.
		/// </summary>
		private double Log2 = Math.Log10(2);
		private double initx = 0;
	}
}
