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
	public class Ind_ConnorsRSI : Indicator
	{
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get {
				IndFileHeader inf = new IndFileHeader();
				inf.ID = "CRSI";
				inf.Name = "Connors RSI";
				inf.ShortName = "CRSI";
				inf.CompiledType = typeof(Ind_ConnorsRSI);
				inf.Version = new Version(1,0,0,0);
				inf.Description = "Connors Relative Strength Index - from Connors Research.";
				inf.MoreInfoURL = "http://www.qmatix.com/ConnorsRSI-Pullbacks-Guidebook.pdf";
				inf.ValueNames = new List<string>() { "Line" };
				return inf;
			} //get
		}//CurrentIndFileHeaderREF
		public static IndicatorShowType ShowTypeREF {
			get { return IndicatorShowType.OnMainLowerThird; }
		}

		// The ID numbers specify individual parameters.
		public const int ID_RSIPeriod = 1;
		public const int ID_StreakPeriod = 2;
		public const int ID_RankPeriod = 3;
		public const int ID_WildersEMA = 4;
		public const int ID_ColorThickMain = 100200;

		/// <summary>
		/// Per-bar running values for the three CRSI parts; copied whole by SaveState and
		/// RestoreState so a bar can be recomputed from its opening state on every tick.
		/// </summary>
		struct State
		{
			public double lastEMAUp;
			public double lastEMADown;
			public double lastStreakEMAUp;
			public double lastStreakEMADown;
			public double prevClose;
			public double prevVal;
			public int Streak;

		}; //struct State
		State SavedState;
		State CurrentState;

		//this is the buffer that stores older rates of change
		FIFOQueue RankBuff;
		/// <summary>
		/// Snapshot of RankBuff taken with SavedState; the queue is copied separately because the
		/// struct copy does not cover it.
		/// </summary>
		FIFOQueue SavedRankBuff;

		// these are the series for this indicator.

		private FastLine Series; //the main Line in the indicator


		private double RSIEmaMult = 0;
		private double StreakEmaMult = 0;

		private int RSIPeriod; //how many periods to cover in the EMA
		private int StreakPeriod;
		private int RankPeriod;
		private bool wilders; //use Wilder's method of smoothing, which is different from EMA


		public Ind_ConnorsRSI() 
		{
			IndParamCollection inp = new IndParamCollection();

			inp.Add(IndParamDef.NewIntegerSpinParam(ID_RSIPeriod, "RSI Period", 1, 5000, 3,1,"12345678"));
			inp.Add(IndParamDef.NewIntegerSpinParam(ID_StreakPeriod, "Streak RSI Period", 1, 5000, 2, 1, "12345678"));
			inp.Add(IndParamDef.NewIntegerSpinParam(ID_RankPeriod, "Change Rank Period", 1, 5000, 100, 1, "12345678"));
			inp.Add(IndParamDef.NewCheckBoxParam(ID_WildersEMA, "Use Wilder's Smoothing", 1));

			// The next set of parameters are for displaying lines and channels, usually for display only.
			// place params that need to be calculated above this - mostly visual params go here at the end
			inp.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", (MTColor)Color.Empty,0, DashStyle.Solid,false));

			ParamDefinitions = inp;
			SeriesTypeList.Add(IndSeriesTypes.Line);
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
			string st = string.Format("{0},{1},{2}",ParamValues[ID_RSIPeriod].IntValue.ToString(),
				ParamValues[ID_StreakPeriod].IntValue.ToString(),ParamValues[ID_RankPeriod].IntValue.ToString());
			return st;
		}


		protected override void SetValues()
		{
			//get the values of the parameters
			RSIPeriod = ParamValues[ID_RSIPeriod].IntValue;
			StreakPeriod = ParamValues[ID_StreakPeriod].IntValue;
			RankPeriod = ParamValues[ID_RankPeriod].IntValue;
			wilders = ParamValues[ID_WildersEMA].IntValue != 0;
			// Standard EMA factor 2/(n+1); with the default RSI period 3 this is 0.5, and with
			// streak period 2 it is about 0.667.
			RSIEmaMult = 2.0 / (RSIPeriod+1);
			StreakEmaMult = 2.0 / (StreakPeriod+1);

			Series = ((FastLine)PassedSeries[0]);
			bool onMain = ParamValues.OnChart == IndicatorShowType.OnMain;
			SetColorThicknessStyle(Series, ID_ColorThickMain, onMain);
		}


		public override void ClearState()
		{
			//This is usually called when FullRecalc is true.
			CurrentState.lastEMAUp = 0;
			CurrentState.lastEMADown = 0;
			CurrentState.lastStreakEMAUp = 0;
			CurrentState.lastStreakEMADown = 0;
			CurrentState.prevClose = 0;
			CurrentState.prevVal = 0;
			CurrentState.Streak = 0;
			// The rank window is sized from RankPeriod, so SetValues must have run before this or
			// the queue gets the old period.
			RankBuff = new FIFOQueue(RankPeriod); 
			SavedRankBuff = new FIFOQueue(RankPeriod);
		}
	
		/// <summary>
		/// This class is used to restore the indicator state, which happens after so many ticks in a bar.
		/// </summary>
		protected override void RestoreState()
		{
			// Rolls back to the state saved at the last bar close, so repeated ticks in one bar do
			// not advance the EMAs, streak or rank buffer more than once.
			CurrentState = SavedState;
			SavedRankBuff.CopyTo(RankBuff);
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
			RankBuff.CopyTo(SavedRankBuff);
		}

		public override int BarsNeededForAccurateValue()
		{
			// Warm-up is the longest of the rank window and the two EMA periods after the base
			// class stretches them for EMA settling.
			return System.Math.Max(ParamValues[ID_RankPeriod].IntValue,
				System.Math.Max(base.AdjustForEMA(ParamValues[ID_RSIPeriod].IntValue),
				base.AdjustForEMA(ParamValues[ID_StreakPeriod].IntValue)));
		}


		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double dblLastRS;
			double CurrentRSI;
			double CurrentStreakRSI;
			double CurrentRank;


			//set the current RSI (RELATIVE STRENGTH INDEX)
			if(CurrentState.prevClose == 0)
			{
				CurrentState.lastEMAUp = 0;
				CurrentState.lastEMADown = 0;
			} //if
			else
			{
				double dblUp = candle.Close - CurrentState.prevClose;
				double dblDown = CurrentState.prevClose - candle.Close;
				if(candle.Close > CurrentState.prevClose){dblDown = 0;}
				else if(candle.Close < CurrentState.prevClose){dblUp = 0;}
				else {dblUp = 0; dblDown = 0;}

				if(wilders)
				{	//"wilders" version of RSI uses (1/Period) instead of 2/(1+period).
					// Wilder smoothing weights the new change by 1/n; with n=3, an old average of
					// 2 and an up move of 5 gives (2*2+5)/3 = 3.
					CurrentState.lastEMAUp = ((CurrentState.lastEMAUp*(RSIPeriod - 1)) + dblUp) / RSIPeriod;
					CurrentState.lastEMADown = ((CurrentState.lastEMADown*(RSIPeriod - 1)) + dblDown) / RSIPeriod;
				} //if "wilders" - current standard
				else
				{
					CurrentState.lastEMAUp += RSIEmaMult * (dblUp - CurrentState.lastEMAUp);
					CurrentState.lastEMADown += RSIEmaMult * (dblDown - CurrentState.lastEMADown);
				} //else
			} //else
			// With no down average the ratio is forced to 1 rather than dividing by zero; the RSI
			// is then 100, or 50 when there is no up average either.
			dblLastRS = CurrentState.lastEMADown == 0 ? 1 : CurrentState.lastEMAUp / CurrentState.lastEMADown;
			CurrentRSI = CurrentState.lastEMADown == 0 && CurrentState.lastEMAUp > 0 ? 100 : (100 * dblLastRS) / (1 + dblLastRS);


			//RSI STREAK
			int prevStreak = CurrentState.Streak;
			if(candle.Close > CurrentState.prevClose)
			{
				if(CurrentState.Streak > 0) CurrentState.Streak++;
				else CurrentState.Streak = 1;
			}
			else
				if(candle.Close < CurrentState.prevClose)
			{
				if(CurrentState.Streak < 0) CurrentState.Streak--;
				else CurrentState.Streak = -1;
			}
			else CurrentState.Streak = 0;

			// This block updates the streak averages from the change in the Streak count
			// computed just above.
			if(CurrentState.prevClose == 0)
			{
				CurrentState.lastStreakEMAUp = 0;
				CurrentState.lastStreakEMADown = 0;
			} //if
			else
			{
				double dblUp = CurrentState.Streak - prevStreak;
				double dblDown = prevStreak - CurrentState.Streak;
				if(CurrentState.Streak > prevStreak){dblDown = 0;}
				else if(CurrentState.Streak < prevStreak){dblUp = 0;}
				else {dblUp = 0; dblDown = 0;}

				if(wilders)
				{	//"wilders" version of RSI uses (1/Period) instead of 2/(1+period).
					CurrentState.lastStreakEMAUp = ((CurrentState.lastStreakEMAUp * (StreakPeriod - 1)) + dblUp) / StreakPeriod;
					CurrentState.lastStreakEMADown = ((CurrentState.lastStreakEMADown * (StreakPeriod - 1)) + dblDown) / StreakPeriod;
				} //if "wilders" - current standard
				else
				{
					CurrentState.lastStreakEMAUp += StreakEmaMult * (dblUp - CurrentState.lastStreakEMAUp);
					CurrentState.lastStreakEMADown += StreakEmaMult * (dblDown - CurrentState.lastStreakEMADown);
				} //else

			} //else
			dblLastRS = CurrentState.lastStreakEMADown == 0 ? 1 : CurrentState.lastStreakEMAUp / CurrentState.lastStreakEMADown;
			CurrentStreakRSI = CurrentState.lastStreakEMADown == 0 && CurrentState.lastStreakEMAUp > 0 ? 100 : (100 * dblLastRS) / (1 + dblLastRS);


			//Percent RANK
			double rateOfChange = 0;
			// The first entry, and any bar after a zero close, records a change of 0 so no
			// division by zero occurs.
			if(RankBuff.Count != 0 && CurrentState.prevClose != 0)
				rateOfChange = (candle.Close - CurrentState.prevClose) / CurrentState.prevClose;
			RankBuff.Add(rateOfChange);
			// Rank is taken after the current change is added, so the current value is ranked
			// against itself and the window.
			rateOfChange = RankBuff.GetPercentRank(rateOfChange); //returns between 0 and 100
			// A single entry has nothing to compare against, so its rank is fixed at 100.
			if(RankBuff.Count == 1) {rateOfChange = 100;}


			//Put CRSI TOGETHER
			CurrentRank = (rateOfChange + CurrentRSI + CurrentStreakRSI)/3;


			//SET PREVIOUS CLOSE
			CurrentState.prevClose = candle.Close;

			SetLinePoint(Series,xCoord, CurrentRank);

        } //DoCalcAndPlaceValue

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin=-1, double xmax=-1)
		{
			// Fixed scale just outside the 0..100 range the formula can produce, so autoscale
			// never follows the data.
			min = -1; //allows a little space for the value of zero.
			max = 101; //allows a little space for the value of 100.
		}

		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			double[] vals = new double[3] { 30,50,70 }; //overbought and oversold areas
			SpecialFormat = "0";
			return vals;
		}
	
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			base.BaseRecalculate(candles,interval,series,FullRecalc);

			//update the values to show in the indicator window
			ValueToShow[0] = ((int)Series.Count>0) ? Series.YValues[Series.Count-1] : 0;
			ColorForValueToShow[0] = ID_ColorThickMain;
		}
	} //class Ind_ConnorsRSI
} //namespace PRIRONOR.Charting
