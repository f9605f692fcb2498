using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Globalization;
using Steema.TeeChart;
using Steema.TeeChart.Tools;

using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
	[Serializable] //this tells .NET to be able to serialize the class.
	public class Ind_DeMarker : Indicator
	{
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get {
				IndFileHeader inf = new IndFileHeader();
				inf.ID = "DeM";
				inf.Name = "DM";
				inf.ShortName = "DM";
				inf.Description = "DeMarker - an oscillator created by Tom Demarker. ";
				inf.CompiledType = typeof(Ind_DeMarker);
				inf.Version = new Version(1, 0, 0, 0);
				inf.MoreInfoURL = "http://www.forexindicators.net/demarker.html";
				inf.ValueNames = new List<string>() { "Line" };
				return inf;
			} //get
		}//static CurrentIndFileHeaderREF
		public static IndicatorShowType ShowTypeREF {
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		// The ID numbers specify individual parameters.
		public const int ID_Period = 1;
		public const int ID_Levels = 2;
		public const int ID_ColorThickMain = 100200;
		public const int ID_ColorPositive = 100202;
		public const int ID_ColorNegative = 100203;



		/// <summary>
		/// Only the previous bar's high and low are carried between bars; the averaging windows are
		/// saved and restored separately.
		/// </summary>
		struct State
		{
			public double prevHigh;
			public double prevLow;
		}; //struct State
		State SavedState;
		State CurrentState;
		//this is the buffer that stores older prices for the calculation
		HighLow Upper;
		HighLow Lower;
		/// <summary>
		/// Rolling windows of the last 'period' up-moves and down-moves; their averages form the
		/// ratio.
		/// </summary>
		FIFOQueue BuffHigh;
		FIFOQueue SavedBuffHigh;
		FIFOQueue BuffLow;
		FIFOQueue SavedBuffLow;

		private int period; //how many periods to look at
		private double HighLevel;
		private double LowLevel;


		public Ind_DeMarker() 
		{
			IndParamCollection inp = new IndParamCollection();

			inp.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20,1,"12345678"));
			IndComboItem[] comboItems = new IndComboItem[] {new IndComboItem(0,"None"),
														   	new IndComboItem(1,"0.5"),
															new IndComboItem(2,"0.6/0.4"),
															new IndComboItem(3,"0.7/0.3"),
															new IndComboItem(4,"0.8/0.2"),
															new IndComboItem(5,"0.9/0.1")};
			inp.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 3, comboItems,false));

			//The next set of parameters are for displaying lines and channels, usually for display only
			//place params that need to be calculated above this - mostly visual params go here at the end
			inp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", (MTColor)Color.Empty,0, DashStyle.Solid,false));
			inp.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(1), 100, true, false));
			inp.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(2), 100, true, false));

			ParamDefinitions = inp;
			SeriesTypeList.Add(IndSeriesTypes.Band); //colored band does shading between line1 and line2.
			SeriesTypeList.Add(IndSeriesTypes.Band); //colored band does shading between line1 and line2.
			HighlightFlag_DetectBand = true;
			SeriesNotToTrace = new List<int>(); SeriesNotToTrace.Add(1); //turns off tracing for one series in the line
			ValueToShow = new double[1] ;
			ColorForValueToShow = new int[1];
		}



		public override string LongNameWithParams
		{
			get 
			{
				string st = string.Format("{1}({0})",ParamsString(),CurrentIndFileHeaderREF.Name);
				return st;
			}
		}
		public override string ShortNameWithParams
		{
			get 
			{
				string st = string.Format("^1{1}({0})",ParamsString(),CurrentIndFileHeaderREF.ShortName);
				return st;
			}
		}
		public override string ParamsString(CultureInfo culture=null)
		{
			//there shouldn't be too many numbers here, so abbreviate the parameters
			//and leave off the names.
			string st = string.Format("{0}",ParamValues[ID_Period].IntValue.ToString());
			return st;
		}




		protected override void SetValues()
		{
			// Indexed by the Overbought/Oversold combo value 0..5; index 0 ("None") puts the
			// levels at 1.0 and 0.0, the edges of the fixed scale.
			double[] highlevelvalues = new double[6] {	   1.0,
														   0.5,
														   0.6,
														   0.7,
														   0.8,
														   0.9 };
			HighLevel = highlevelvalues[ParamValues[ID_Levels].IntValue];
			double[] lowlevelvalues = new double[6] {	   0.0,
														   0.5,
														   0.4,
														   0.3,
														   0.2,
														   0.1 };
			LowLevel = lowlevelvalues[ParamValues[ID_Levels].IntValue];
			period = ParamValues[ID_Period].IntValue;

			Upper = (HighLow)PassedSeries[0];
			Lower = (HighLow)PassedSeries[1];
			bool onMain = ParamValues.OnChart == IndicatorShowType.OnMain;
			SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean,
				ID_ColorThickMain,-1,ID_ColorPositive,-1,onMain);
			SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean,
				ID_ColorThickMain,-1,-1,ID_ColorNegative,onMain);
		}


		public override void ClearState()
		{
			//This is usually called when FullRecalc is true.
			CurrentState.prevHigh = 0;
			CurrentState.prevLow = 0;
            // Windows are sized from period, so SetValues must run first.
            BuffHigh = new FIFOQueue(period);
            SavedBuffHigh = new FIFOQueue(period);
            BuffLow = new FIFOQueue(period);
            SavedBuffLow = new FIFOQueue(period);
		}
	
		/// <summary>
		/// This class is used to restore the indicator state, which happens after so many ticks in a bar.
		/// </summary>
		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedBuffHigh.CopyTo(BuffHigh);
			SavedBuffLow.CopyTo(BuffLow);
		}
		/// <summary>
		/// This is called when a new bar is created, to save off the state of the indicator, so it
		/// can be reused and not start over.  The math for how much to change this can get a little 
		/// complicataed, because the indicator needs to be able to stop updating at any time, and then
		/// restart where it left off if it has been turned off.  Therefore, what you save here should
		/// stand for the final value of the bar.
		/// </summary>
		protected override void SaveState()
		{
			SavedState = CurrentState;
			BuffHigh.CopyTo(SavedBuffHigh);
			BuffLow.CopyTo(SavedBuffLow);
		}
		public override int BarsNeededForAccurateValue()
		{
			return ParamValues[ID_Period].IntValue;
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
            //get the range of True Range - Upper and Lower - according the paper, add the high - low in a day.
            double high = Math.Max(candle.High - CurrentState.prevHigh,0);
            double low = Math.Max(CurrentState.prevLow - candle.Low,0);
            // The previous values are updated before the first-bar check, so the next bar compares
            // against this bar.
            CurrentState.prevLow = candle.Low;
            CurrentState.prevHigh = candle.High;
            //The first one has no previous bar to compare against, so count it as 0.
            bool first10 = BuffHigh.Count == 0;
            // On the first bar prevHigh and prevLow are still 0 and would give a bogus move, so
            // both are zeroed.
            if(first10) { high = 0; low = 0; }
            //put it on the front of the buffer, and move the others down by one.
            //and pull off any more in line than the period.
            BuffHigh.Add(high);
            BuffLow.Add(low);

            //calculate the average of each
            double sum = BuffHigh.Average + BuffLow.Average;
            // DeMarker = average up / (average up + average down), always in 0..1; for example 0.3
            // and 0.1 give 0.75. With no movement at all the value is 0.5.
            sum = (sum == 0) ? 0.5 : BuffHigh.Average / (sum);

            //setting the Band will count for all parts of the Band at once, (high and low) so
            //don't try and call this once for each part of the Band
            SetBandPoint(Upper,xCoord,sum,HighLevel);
            SetBandPoint(Lower,xCoord,sum,LowLevel);
		} //DoCalcAndPlaceCalue

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin=-1, double xmax=-1)
		{
			//get the min and max from the plot, for autoscaling purposes
			min=0;
			max=1;
		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			//get the grid lines to plot on the axis.  These should be round numbers that have meaning
			//to the indicator - peaks in value, etc.
			double[] vals = new double[] { LowLevel,0.5,HighLevel };
			SpecialFormat = "######0.#";
			return vals;
		}


		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles,interval,series,FullRecalc);

			//update the values to show in the indicator window
			ValueToShow[0] = (Upper.Count>0) ? Upper.HighValues[Upper.Count-1] : 0;
			ColorForValueToShow[0] = ID_ColorThickMain;
		}
	} //class Ind_DeMarker
} //namespace PRIRONOR.Charting
