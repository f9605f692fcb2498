/*
 * Computes a rainbow oscillator: it builds a chain of numlines moving averages, where each line
 * smooths the line before it, and measures the spread and mean of that chain against the high-low
 * range of recent prices. The constructor registers the parameters and three series: two lines and
 * one bar. SetValues copies the parameters and series into fields, and ClearState then allocates
 * only the buffers that the chosen MA type needs. DoCalcAndPlaceValue takes one candle, advances
 * those buffers and plots one point on each series. SaveState and RestoreState copy the working
 * buffers to and from their Saved twins, so a live candle can be recalculated from the state
 * before it.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PRIRONOR.Charting
{

	/// <summary>
	/// Parameters are addressed by the ID_ constants; the colour entries start at 100200, apart
	/// from the numeric and combo ids below.
	/// </summary>
	[Serializable]
	public class Ind_RainbowOscillator : Indicator
	{
		// all params must be defined as members
		public const int ID_Period = 1; // integer param
		public const int ID_NumLines = 2; // integer param
		/// <summary>
		/// Selects which candle value GetCandleValue returns as the input price.
		/// </summary>
		public const int ID_BasedOn = 3;
		/// <summary>
		/// Holds the combo item id, which the code casts directly to MAType.
		/// </summary>
		public const int ID_WhichMA = 4;
		public const int ID_HLPeriod = 5;

		// starting index for extra param defs
		public const int ID_ColorUpper = 100200;
		/// <summary>
		/// Line colours are applied through SetColorThicknessStyle; the two bar colours are chosen
		/// per point by the sign of the bar value.
		/// </summary>
		public const int ID_ColorLower = 100201;
		public const int ID_ColorPos = 100202;
		public const int ID_ColorNeg = 100203;



		// -- INDICATOR FILE HEADER -- // 
		/// <summary>
		/// Must be overriden in every indicator class
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				// A new header is built on every read; the order of ValueNames (Upper, Lower, Bar)
				// matches the series order registered in the constructor.
				IndFileHeader h = new IndFileHeader();
				h.ID = "RainbowOsc";						// permanent ID (for multi-language support)
				h.Name = "Rainbow Oscillator";				// Indicator Name
				h.ShortName = "RnbwOsc";					// Indicator ShortName
				h.CompiledType = typeof(Ind_RainbowOscillator);		// Type of compiled indicator which implements IIndicator
				h.Version = new Version(1, 0, 0, 0);		// Version of this indicator
				h.Description = "Rainbow Oscillator - same principle as the MA Rainbow indicator";  // Indicator description  
				h.MoreInfoURL = "";							// for online version to provide additional information layer for indicator users
															// Can this indicator be used as lower indicator in Paintbar? (TRUE for most cases)
				h.CanBeUsedInPaintbar = true;
				// SAMPLE Multiple plots in MAIN window 

				h.ValueNames = new List<string>() { "Upper", "Lower", "Bar" };

				return h;
			}
		}
		/// <summary>
		/// Must be overriden in every indicator class, returns preferred way for plotting on chart
		/// </summary>
		public static IndicatorShowType ShowTypeREF { get; } = IndicatorShowType.OnMainLowerThird;
		// ---------------------------------------------------------------------- //
		private double Log2 = Math.Log10(2);
		/// <summary>
		/// HighLow holds the recent input prices, and its high and low set the scale for all three
		/// outputs.
		/// </summary>
		private FIFOQueue HighLow, SavedHighLow; // calculates max price differencies
		/// <summary>
		/// Buffer[i] holds the inputs of line i; each Saved twin is a snapshot used only by
		/// SaveState and RestoreState.
		/// </summary>
		private FIFOQueue[] SavedBuffer, Buffer; // for temporary storage of prices for MAs
		/// <summary>
		/// For HMA, Buffer uses the full period, Buffer2 half the period, and Buffer3 the
		/// square-root-length smoothing of 2*half minus full.
		/// </summary>
		private FIFOQueue[] SavedBuffer2, Buffer2;  // for HMA 
		private FIFOQueue[] SavedBuffer3, Buffer3;
		private Steema.TeeChart.Styles.FastLine Upper, Lower;
		private Steema.TeeChart.Styles.Bar Bar;
		/// <summary>
		/// LastEMA[i] is the running value of line i for EMA, SmMA, ZLMA, DEMA and TEMA; LastEMA2
		/// and LastEMA3 are the second and third passes for DEMA and TEMA.
		/// </summary>
		private double[] LastEMA, SavedLastEMA; // for EMA/SMMA based moving average
		private double[] LastEMA2, SavedLastEMA2;
		private double[] LastEMA3, SavedLastEMA3;
		/// <summary>
		/// ClearState sizes its buffers from these fields, so SetValues has to have run with the
		/// current parameters before it.
		/// </summary>
		private int period1, HLPeriod, numlines;
		private MAType WhichMA;
		private int basedOn; // quickref
		private Color PosBar, NegBar;
		/// <summary>
		/// Set to the x of the first candle after a full recalculation, because Recalculate zeroes
		/// it.
		/// </summary>
		private double initx = 0;

		/// <summary>
		/// Class Constructor, 
		/// </summary>
		public Ind_RainbowOscillator()
		{
			// create parameter defs
			IndParamCollection pdefs = new IndParamCollection();

			// first own inidividual ID_ params
			pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 5000, 2, 1, "12345678"));
			// HH/LL Period sets the capacity of HighLow, whose range divides every plotted value.
			pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_HLPeriod, "HH/LL Period", 1, 5000, 10, 1, "12345678"));
			// SetValues and ParamsString cast these item ids straight to MAType, so each id must
			// equal the numeric value of the enum member it names.
			IndComboItem[] PriceMethods = new IndComboItem[] {
				   new IndComboItem(0,EnumUtil.GetEnumString(MAType.EMA)),
				   new IndComboItem(1,EnumUtil.GetEnumString(MAType.SMA)),
				   new IndComboItem(2,EnumUtil.GetEnumString(MAType.DEMA)),
				   new IndComboItem(8,EnumUtil.GetEnumString(MAType.TEMA)),
				   new IndComboItem(4,EnumUtil.GetEnumString(MAType.WMA)),
				   new IndComboItem(7,EnumUtil.GetEnumString(MAType.SmMA))
			};
			pdefs.Add(IndParamDef.NewComboBoxParam(ID_WhichMA, "MA Type", 0, PriceMethods));

			// # Lines sets numlines, the number of chained averages.
			pdefs.Add(IndParamDef.NewIntegerSpinParam(ID_NumLines, "# Lines", 2, 20, 10, 1, "12345678"));

			pdefs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));

			pdefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorUpper, "Upper Line", new MTColor(1), 0, System.Drawing.Drawing2D.DashStyle.Solid));

			pdefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorLower, "Lower Line", new MTColor(2), 0, System.Drawing.Drawing2D.DashStyle.Solid));

			pdefs.Add(IndParamDef.NewColorParam(ID_ColorPos, "Pos. Bar", new MTColor(1)));

			pdefs.Add(IndParamDef.NewColorParam(ID_ColorNeg, "Neg. Bar", new MTColor(2)));

			ParamDefinitions = pdefs;

			// assign series styles for individual plots (for all needed plots, in case of multiple In,Out and Reference values)
			SeriesTypeList.Add(IndSeriesTypes.Line);
			// SetValues reads these back as PassedSeries[0] and [1] (FastLine) and [2] (Bar), so
			// this order must stay in step with those casts.
			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Bar);

		}


		public override string LongNameWithParams
		{
			// Example: Period 5, HH/LL 20 and 8 lines give the name followed by "(<MA
			// name>,5,20,8)".
			get { return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
		}
		public override string ShortNameWithParams
		{
			get { return string.Format("^0{1}({0})", ParamsString(), CurrentIndFileHeaderREF.ShortName); }
		}
		public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
			// Any failure while reading or formatting the parameters yields "-" instead of an
			// exception.
			try
			{
				return string.Format("{3},{0},{1},{2}",
					 (ParamValues[ID_Period].IntValue).ToString(),
								(ParamValues[ID_HLPeriod].IntValue).ToString(),
								(ParamValues[ID_NumLines].IntValue).ToString(),
								EnumUtil.GetEnumString((MAType)(ParamValues[ID_WhichMA].IntValue))
			 );
			}
			catch { return "-"; }
		}
		protected override void SetValues()
		{
			period1 = ParamValues[ID_Period].IntValue;
			HLPeriod = ParamValues[ID_HLPeriod].IntValue;
			numlines = ParamValues[ID_NumLines].IntValue;
			WhichMA = (MAType)ParamValues[ID_WhichMA].IntValue;
			basedOn = ParamValues[ID_BasedOn].IntValue; // 1 = Median ... 
			// These casts depend on the series types and order added in the constructor.
			Bar = (Steema.TeeChart.Styles.Bar)PassedSeries[2];
			Upper = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
			Lower = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];
			PosBar = ParamValues[ID_ColorPos].ColorValue.GetColor(Parent.ColorSetID);
			NegBar = ParamValues[ID_ColorNeg].ColorValue.GetColor(Parent.ColorSetID);

			// Set ColorThicknessStyle only when on main chart
			SetColorThicknessStyle(Upper, ID_ColorUpper, ParamValues.OnChart == IndicatorShowType.OnMain);
			// Line colour, thickness and style are passed the flag that is true only when the
			// indicator sits in the main price window.
			SetColorThicknessStyle(Lower, ID_ColorLower, ParamValues.OnChart == IndicatorShowType.OnMain);
			// Bars as background on chart

			if (ParamValues.OnChart == IndicatorShowType.OnMain)
			{
				// In the main window, both bar colours are faded halfway toward the chart
				// background so the bars sit behind price.
				PosBar = (PosBar.Fade(ChartColors.Back1, .5));
				NegBar = (NegBar.Fade(ChartColors.Back1, .5));
			}

		}
		/// <summary>
		/// Initial state
		/// </summary>
		public override void ClearState()
		{
			// Only the arrays for the current WhichMA are created here; the others keep whatever
			// they held, so the later switches must see the same WhichMA.
			HighLow = new FIFOQueue(HLPeriod);
			SavedHighLow = new FIFOQueue(HLPeriod);
			switch (WhichMA)
			{
				case MAType.SMA:
					// Only the first numlines slots get queues; every loop that reads them stops
					// at numlines.
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					int length = period1;
					for (int i = 0; i < numlines; i++)
					{ Buffer[i] = new FIFOQueue(length); SavedBuffer[i] = new FIFOQueue(length); };
					break;
				case MAType.ZLMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					double dlength = period1;
					for (int i = 0; i < numlines; i++)
					{
						// The lag length is round((period-1)/2+1); Math.Round rounds halves to
						// even, so period 10 gives 5.5 → 6 and period 4 gives 2.5 → 2.
						Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dlength - 1.0) / 2.0 + 1.0)));
						SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dlength - 1.0) / 2.0 + 1.0)));
					}
					LastEMA = new double[numlines];
					SavedLastEMA = new double[numlines];
					break;
				case MAType.WMA:
					Buffer = new FIFOQueue[20];
					SavedBuffer = new FIFOQueue[20];
					double dlength1 = period1;
					for (int i = 0; i < numlines; i++)
					{
						// The length is simply period1, since rounding an integer leaves it
						// unchanged.
						Buffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dlength1))));
						SavedBuffer[i] = new FIFOQueue(Convert.ToInt32(Math.Round((dlength1))));
					}
					break;
				case MAType.EMA:
					// EMA keeps no queues, only one running value per line.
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
					for (int i = 0; i < numlines; i++)
					{
						int num = period1;
						Buffer[i] = new FIFOQueue(num); SavedBuffer[i] = new FIFOQueue(num);
						// Integer division halves the period: period 9 gives a half-length of 4
						// and a square-root length of 3.
						Buffer2[i] = new FIFOQueue(num / 2); SavedBuffer2[i] = new FIFOQueue(num / 2);
						Buffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(num)))); SavedBuffer3[i] = new FIFOQueue(Convert.ToInt32(Math.Round(Math.Sqrt(num))));
					}
					break;
				default:
					break;
			}
		}
		// called any time user needs to recalculate
		/// <summary>
		/// Restores saved values before recalculate method is called, use only when supporting incremental calculation for live chart
		/// </summary>
		protected override void RestoreState()
		{
			// restore saved values - SLOW
			SavedHighLow.CopyTo(HighLow);
			// Mirrors SaveState case by case, so each MA type restores exactly the state it saved.
			switch (WhichMA)
			{
				case MAType.SMA:
					for (int i = 0; i < numlines; i++) { SavedBuffer[i].CopyTo(Buffer[i]); };
					break;
				case MAType.ZLMA:
					for (int i = 0; i < numlines; i++) { SavedBuffer[i].CopyTo(Buffer[i]); }
					Array.Copy(SavedLastEMA, LastEMA, numlines);
					break;
				case MAType.WMA:
					for (int i = 0; i < numlines; i++) { SavedBuffer[i].CopyTo(Buffer[i]); }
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
					for (int i = 0; i < numlines; i++)
					{
						SavedBuffer[i].CopyTo(Buffer[i]);
						SavedBuffer2[i].CopyTo(Buffer2[i]);
						SavedBuffer3[i].CopyTo(Buffer3[i]);
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Save calculated values, use only when supporting incremental calculation for live chart
		/// </summary>
		protected override void SaveState()
		{
			// save current values (must be SLOW method)
			HighLow.CopyTo(SavedHighLow);
			// Copies the live buffers into the Saved twins; RestoreState later copies them back.
			switch (WhichMA)
			{
				case MAType.SMA:
					for (int i = 0; i < numlines; i++) { Buffer[i].CopyTo(SavedBuffer[i]); };
					break;
				case MAType.ZLMA:
					for (int i = 0; i < numlines; i++) { Buffer[i].CopyTo(SavedBuffer[i]); }
					Array.Copy(LastEMA, SavedLastEMA, numlines);
					break;
				case MAType.WMA:
					for (int i = 0; i < numlines; i++) { Buffer[i].CopyTo(SavedBuffer[i]); }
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
					for (int i = 0; i < numlines; i++)
					{
						Buffer[i].CopyTo(SavedBuffer[i]);
						Buffer2[i].CopyTo(SavedBuffer2[i]);
						Buffer3[i].CopyTo(SavedBuffer3[i]);
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// The warm-up bar count comes from the base helper AdjustForEMA applied to Period.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{ return AdjustForEMA(ParamValues[ID_Period].IntValue); }

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if (initx == 0) initx = xCoord;
			// Variables
			double PriceToUse = GetCandleValue(candle, basedOn);
			// The raw price enters HighLow before any smoothing, so the range always reflects
			// prices, not averages.
			HighLow.Add(PriceToUse);
			double[] localArray = new double[numlines];
			// calculations here
			switch (WhichMA)
			{
				case MAType.SMA:
					for (int i = 0; i < numlines; i++)
					{
						if (i == 0) { Buffer[i].Add(PriceToUse); } else { Buffer[i].Add(Buffer[i - 1].Average); };
						localArray[i] = Buffer[i].Average;
					}
					break;
				case MAType.WMA:
					for (int i = 0; i < numlines; i++)
					{
						if (i == 0) { Buffer[i].Add(PriceToUse); } else { Buffer[i].Add(Buffer[i - 1].WeightedAverage); };
						localArray[i] = Buffer[i].WeightedAverage;
					}
					break;
				case MAType.EMA:
					double dlength = period1;
					for (int i = 0; i < numlines; i++)
					{
						// Example: period 9 gives kx = 0.2, and period 2 gives 2/3.
						double kx = 2.0 / (dlength + 1.0);
						// On a full recalculation, while the bar series is still empty, every line
						// is seeded with the price, so the first candle has zero spread.
						if (FullRecalc && (Bar.XValues.Count == 0)) { LastEMA[i] = PriceToUse; }
						else if (i == 0) { LastEMA[i] = LastEMA[i] + kx * (PriceToUse - LastEMA[i]); }
						else { LastEMA[i] = LastEMA[i] + kx * (LastEMA[i - 1] - LastEMA[i]); }
						localArray[i] = LastEMA[i];
					}
					break;
				case MAType.ZLMA:
					double dlength1 = period1;
					for (int i = 0; i < numlines; i++)
					// incremental buffering
					{
						// Line i buffers the already-updated value of line i-1, so the lag queue
						// holds this line's own input history.
						if (i == 0) Buffer[i].Add(PriceToUse); else Buffer[i].Add(LastEMA[i - 1]);
						double kx = 2.0 / (dlength1 + 1.0);
						if (FullRecalc && (Bar.XValues.Count == 0)) LastEMA[i] = PriceToUse;
						else if (i == 0) LastEMA[i] = LastEMA[i] + kx * (2.0 * PriceToUse - Buffer[i].First - LastEMA[i]);
						else LastEMA[i] = LastEMA[i] + kx * (2.0 * LastEMA[i - 1] - Buffer[i].First - LastEMA[i]);
						localArray[i] = LastEMA[i];
					}
					break;
				case MAType.SmMA:
					double dlength2 = period1;
					for (int i = 0; i < numlines; i++)
					{
						if (FullRecalc && (Bar.XValues.Count == 0)) { LastEMA[i] = PriceToUse; }
						else if (i == 0) { LastEMA[i] = (LastEMA[i] * (dlength2 - 1.0) + PriceToUse) / dlength2; }
						else { LastEMA[i] = (LastEMA[i] * (dlength2 - 1.0) + LastEMA[i - 1]) / dlength2; }
						localArray[i] = LastEMA[i];
					}
					break;
				case MAType.DEMA:
					double dlength3 = period1;
					for (int i = 0; i < numlines; i++)
					{
						double kx = 2.0 / (dlength3 + 1.0);
						if (FullRecalc && (Bar.XValues.Count == 0)) { LastEMA[i] = PriceToUse; LastEMA2[i] = PriceToUse; }
						else if (i == 0) { LastEMA[i] = LastEMA[i] + kx * (PriceToUse - LastEMA[i]); LastEMA2[i] = LastEMA2[i] + kx * (LastEMA[i] - LastEMA2[i]); }
						else { LastEMA[i] = LastEMA[i] + kx * (LastEMA[i - 1] - LastEMA[i]); LastEMA2[i] = LastEMA2[i] + kx * (LastEMA[i] - LastEMA2[i]); }
						// DEMA output is 2*E1 - E2, where E2 is the EMA of E1.
						localArray[i] = 2.0 * LastEMA[i] - LastEMA2[i];
					}
					break;
				case MAType.TEMA:
					double dlength4 = period1;
					for (int i = 0; i < numlines; i++)
					{
						double kx = 2.0 / (dlength4 + 1.0);
						if (FullRecalc && (Bar.XValues.Count == 0)) { LastEMA[i] = PriceToUse; LastEMA2[i] = PriceToUse; LastEMA3[i] = PriceToUse; }
						else if (i == 0) { LastEMA[i] = LastEMA[i] + kx * (PriceToUse - LastEMA[i]); LastEMA2[i] = LastEMA2[i] + kx * (LastEMA[i] - LastEMA2[i]); LastEMA3[i] = LastEMA3[i] + kx * (LastEMA2[i] - LastEMA3[i]); }
						else { LastEMA[i] = LastEMA[i] + kx * (LastEMA[i - 1] - LastEMA[i]); LastEMA2[i] = LastEMA2[i] + kx * (LastEMA[i] - LastEMA2[i]); LastEMA3[i] = LastEMA3[i] + kx * (LastEMA2[i] - LastEMA3[i]); }
						// TEMA output is 3*E1 - 3*E2 + E3, each pass being an EMA of the one
						// before.
						localArray[i] = 3.0 * LastEMA[i] - 3.0 * LastEMA2[i] + LastEMA3[i];
					}
					break;
				case MAType.HMA:
					for (int i = 0; i < numlines; i++)
					{
						// Lines after the first take the previous line's final HMA value as input,
						// reassigning PriceToUse.
						if (i != 0) PriceToUse = Buffer3[i - 1].WeightedAverage;
						Buffer[i].Add(PriceToUse);
						Buffer2[i].Add(PriceToUse);
						// 2*WMA(half) - WMA(full) is pushed into Buffer3, whose weighted average
						// is the HMA output of this line.
						double tx = 2.0 * Buffer2[i].WeightedAverage - Buffer[i].WeightedAverage;
						Buffer3[i].Add(tx);
						localArray[i] = Buffer3[i].WeightedAverage;
					}
					break;
				default:
					break;
			}
			// Rainbow start
			double min = localArray.Min();
			double max = localArray.Max();
			double avg = localArray.Average();
			// Rainbow end
			// Bands, Bar
			double Val, Val2, BarValue;
			// FMax and FMin are the highest and lowest values in HighLow.
			HighLow.GetHighLow(out double FMax, out double FMin);
			// Example: price 105, average 100, and range 110-90 give 100*5/20 = 25; a flat range
			// gives 0 instead of a division by zero.
			BarValue = (FMin == FMax) ? 0 : 100 * (PriceToUse - avg) / (FMax - FMin);
			// Example: line spread 104-100 over range 20 gives -20, and Upper becomes +20.
			Val = (FMin == FMax) ? 0 : -100 * (max - min) / ((FMax - FMin)); // negative, later need to add + 100 to get the right relative level
			Val2 = -Val;
			// fit to scales
			if (Val2 > 100) { Val2 = 100; Val = -100; }
			SetLinePoint(Upper, xCoord, Val2);
			SetLinePoint(Lower, xCoord, Val);
			// A value of exactly zero takes the negative colour.
			SetBarPoint(Bar, xCoord, BarValue, BarValue > 0 ? PosBar : NegBar);
		}

		/// <summary>
		/// The y-range is fixed at -100 to 100 regardless of the series data.
		/// </summary>
		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			min = -100;
			max = 100;
		}
		/// <summary>
		/// Perform calculations for passed candles
		/// </summary>
		/// <param name="candles">Candles to use for calculations</param>
		/// <param name="interval">Interval length</param>
		/// <param name="series">Series to place values to</param>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			// A full pass clears initx, so the first candle of the new pass sets it again, before
			// BaseRecalculate drives the per-candle calls.
			if (FullRecalc) initx = 0;
			BaseRecalculate(candles, interval, series, FullRecalc);
		}
	}
}
