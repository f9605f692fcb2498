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
	public class Ind_DarvasBoxes : Indicator
	{
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get {
				IndFileHeader inf = new IndFileHeader();
				inf.ID = "DarvasBoxes";
				inf.Name = "Darvas Boxes";
				inf.ShortName = "DBox";
				inf.CompiledType = typeof(Ind_DarvasBoxes);
				inf.Version = new Version(1,0,0,0);
				inf.Description = "Darvas Boxes - developed by Nicolas Darvas in 1956.";
				inf.MoreInfoURL = "http://www.boxcharts.com/darvas-box-theory-explained-1.html";
				inf.CanBeUsedInPaintbar = false;
				return inf;
			} //get
		}//CurrentIndFileHeaderREF
		public static IndicatorShowType ShowTypeREF {
			get { return IndicatorShowType.OnMain; }
		}

		// The ID numbers specify individual parameters.
		public const int ID_PeakSize = 1;
		public const int ID_BoxColor = 100200;

		/// <summary>
		/// statenum drives the box search: 0 starts a box, 1 up to PeakSize-1 waits for the top to
		/// hold, PeakSize up to 2*PeakSize-1 waits for the bottom to hold, and 2*PeakSize means a
		/// box is finished and being extended.
		/// </summary>
		struct State
		{
			public int statenum;
			public DBox CurrentBox;
		}; //struct State
		State SavedState;
		State CurrentState;

		/// <summary>
		/// Holds bar numbers and x positions for both edges; x positions are used for drawing and
		/// for the binary search.
		/// </summary>
		private struct DBox
		{
			public int BoxStart;
			public int BoxEnd;
			public double BoxStartX;
			public double BoxEndX;
			public double BoxTop;
			public double BoxBot;
			public DBox(double xmin) {BoxStartX = xmin; BoxStart = 0; BoxEnd = 0; BoxEndX=0; BoxTop=0; BoxBot=0;}
		} //class DBox
		/// <summary>
		/// Orders boxes by start x only; BinarySearch depends on Boxes being added in increasing
		/// start x, which the bar-by-bar processing gives.
		/// </summary>
		private class BoxComparer : IComparer<DBox>
		{
			public int Compare(DBox left, DBox right)
			{
				return left.BoxStartX.CompareTo(right.BoxStartX);
			}
		} //class BoxComparer

		private int PeakSize = 0; //how long to look back mor more and see if last new high is still the high.
		/// <summary>
		/// Completed boxes are not part of State, so RestoreState does not remove them; the BoxEndX
		/// checks in DoCalcAndPlaceValue keep a bar that is processed again from adding a
		/// duplicate.
		/// </summary>
		List<DBox> Boxes = new List<DBox>();

		public Ind_DarvasBoxes() 
		{
			IndParamCollection inp = new IndParamCollection();

			inp.Add(IndParamDef.NewIntegerSpinParam(ID_PeakSize, "Peak Size", 2, 100, 3,1,"00.000"));

			//The next set of parameters are for displaying lines and channels, usually for display only
			//place params that need to be calculated above this - mostly visual params go here at the end
			inp.Add(IndParamDef.NewColorThicknessParam(ID_BoxColor, "Box", (MTColor)Color.Empty,0,false));

			ParamDefinitions = inp;
			ValueToShow = new double[2] ;
			ColorForValueToShow = new int[2];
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
				string st = string.Format("^1DBox({0})",ParamsString());
				return st;
			}
		}
		public override string ParamsString(CultureInfo culture=null)
		{
			//there shouldn't be too many numbers here, so abbreviate the parameters
			//and leave off the names.
			string st = string.Format("{0}",ParamValues[ID_PeakSize].FloatValue);
			return st;
		}


		protected override void SetValues()
		{
			PeakSize = ParamValues[ID_PeakSize].IntValue;
		}


		public override void ClearState()
		{
			//This is usually called when FullRecalc is true.
			CurrentState = new State();
			Boxes.Clear();
		}
	
		/// <summary>
		/// This class is used to restore the indicator state, which happens after so many ticks in a bar.
		/// </summary>
		protected override void RestoreState()
		{
			CurrentState = SavedState;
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
		}

		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			if(!onCandle)
			{
				// Boundary bars that are not real candles must not use a series slot, so the index
				// advanced by the base loop is taken back.
				seriesIndex--; //don't increment artificial boundary bars
			} //if
			else if(CurrentState.statenum == 0)
			{	//start a new box, with this as the first high.
				CurrentState.CurrentBox.BoxTop = candle.High;
				CurrentState.CurrentBox.BoxStart = candle.candlenum;
				CurrentState.CurrentBox.BoxStartX = xCoord;
				CurrentState.statenum = 1;
			} //else if statenum == 0 new high keep waiting
			else if(CurrentState.statenum < PeakSize)
			{	//still looking for new high
				if(candle.High > CurrentState.CurrentBox.BoxTop)
				{	//new high set!  reset count
					CurrentState.CurrentBox.BoxTop = candle.High;
					CurrentState.CurrentBox.BoxStart = candle.candlenum;
					CurrentState.CurrentBox.BoxStartX = xCoord;
					CurrentState.statenum = 1;
				} //if found new high
				else
				{
					CurrentState.statenum ++;
					// Once the top has held for PeakSize bars, this bar's low becomes the first
					// bottom candidate.
					if(CurrentState.statenum == PeakSize)
					{ //first time candle is done and it's not higher... set new low so far
						CurrentState.CurrentBox.BoxBot = candle.Low;
						CurrentState.CurrentBox.BoxEnd = candle.candlenum;
						CurrentState.CurrentBox.BoxEndX = xCoord;
					} //if statenum == PeakSize set first new low
				} //else didn't find new high, increment count towards new low
			} //otherwise if waiting for new low
			else if(CurrentState.statenum < PeakSize * 2)
			{ //looking for new low
				if(candle.Low < CurrentState.CurrentBox.BoxBot)
				{ //new low set, need one more peak above low set to conclude box
					CurrentState.CurrentBox.BoxBot = candle.Low;
					CurrentState.CurrentBox.BoxEnd = candle.candlenum;
					CurrentState.CurrentBox.BoxEndX = xCoord;
					// A new low restarts the bottom wait by resetting the count to PeakSize, not
					// to 0, so the top is kept.
					CurrentState.statenum = PeakSize;
					//remove the previous set, since it is not done.
					if(Boxes.Count > 0 && Boxes[Boxes.Count-1].BoxEndX == xCoord)
					{
						Boxes.RemoveAt(Boxes.Count-1);
					}
				} //if found new low, reset waiting for high
				else
				{
					CurrentState.statenum++;
					if(CurrentState.statenum == PeakSize*2)
					{ //second time candle is done and it's not lower - box is set!
						CurrentState.CurrentBox.BoxEnd = candle.candlenum;
						CurrentState.CurrentBox.BoxEndX = xCoord;
						// The same bar processed again overwrites the stored box instead of
						// appending a second copy.
						if(Boxes.Count == 0 || Boxes[Boxes.Count-1].BoxEndX != xCoord) {Boxes.Add(CurrentState.CurrentBox);}
						else Boxes[Boxes.Count-1] = CurrentState.CurrentBox;
					} //if statenum == PeakSize * 2 second time waiting for new peak done, new low is not found
				} //else did not find new low, wait for next candle
			} //otherwise if looking for new low
			else if (CurrentState.statenum == PeakSize*2)
			{ //break out if this candle is outside the range (to allow for return of equalness error)
				// In this state at least one box has been added, so the last element exists.
				DBox temp = Boxes[Boxes.Count-1];
				// Bars inside the box, touching edges included, stretch it; any bar outside ends
				// it.
				if(candle.High <= temp.BoxTop && candle.Low >= temp.BoxBot)
				{
					temp.BoxEnd = candle.candlenum;
					temp.BoxEndX = xCoord;
					Boxes[Boxes.Count-1] = temp;
				} //if candle is inside the prev set
				else
				{
					CurrentState.statenum = 0;
					// The breaking bar is processed again from state 0 so it opens the next box in
					// the same call; the recursion is one level deep because state 0 always
					// returns.
					DoCalcAndPlaceValue(xCoord, candle, interval, onCandle, FullRecalc);
				} //else this candle is outside the prev set, close out the last, and restart state 0
			} //else statenum is PeakSize*2, must be beyond, because the last peak has been set.
        } //DoCalcAndPlaceValue

		private int FindNewFirstPoint(double xMin)
		{
			// An exact match is unlikely, so the complement gives the insertion point; past the
			// end it is clamped to the last box, and it is -1 when the list is empty.
			int findindex = Boxes.BinarySearch(new DBox(xMin),new BoxComparer());
			if(findindex<0) findindex = ~findindex;
			if(findindex >= Boxes.Count) findindex = Boxes.Count-1;
			return findindex;
		}
		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, System.Drawing.Rectangle CRect, bool align)
		{
			int findindex=0;
			int index=0;
			try{
				DetectRects.Clear();
				DetectRectLayer = Layer.Band;

				if(ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;
				if(Boxes==null) return false;
				if(Boxes.Count==0) return false;

				double axismin = XAxis.Minimum;
				double axismax = XAxis.Maximum;

				findindex = FindNewFirstPoint(axismin);
				// Steps back one box so a box that started left of the axis but reaches into view
				// is still drawn.
				findindex = Math.Max(findindex-1,0);

				// Box edges are widened by half a candle each side so they enclose the first and
				// last candle bodies.
				int hcandle = CandleWidth/2;

				Color drawColor = UseColorHighlight ? SettingsSelectedColor : ParamValues[ID_BoxColor].ColorValue.GetColor(Parent.ColorSetID);
				int thickness = ParamValues[ID_BoxColor].ExtraIntValue;
				//we are looking for the first box that hasn't ended.
				g.Pen.Width = highlightwidth(thickness);
				g.Pen.Color = drawColor;
				for(index=findindex;index<Boxes.Count && Boxes[index].BoxStartX <= axismax;index++)
				{
					int xleft = XAxis.CalcXPosValue(Boxes[index].BoxStartX)-hcandle;
					// With an inverted axis values are negated, so top and bottom swap roles to
					// keep ytop above ybottom.
					int ytop = YAxis.CalcYPosValue(ShouldInvert ? -Boxes[index].BoxBot : Boxes[index].BoxTop);
					int xright = XAxis.CalcXPosValue(Boxes[index].BoxEndX)+hcandle;
					int ybottom = YAxis.CalcYPosValue(ShouldInvert ? -Boxes[index].BoxTop : Boxes[index].BoxBot);
					g.MoveTo(xleft,ytop);
					g.LineTo(xright,ytop);
					g.LineTo(xright,ybottom);
					g.LineTo(xleft,ybottom);
					g.LineTo(xleft,ytop);
					// Hit rectangles are one pixel larger on every side than the drawn outline, so
					// clicks on the line select the indicator.
					DetectRects.Add(new Rectangle(xleft-1, ytop-1, xright-xleft+2, ybottom-ytop+2));
				} //for each tobe drawn
				g.Pen.Width = highlightwidth(1);
			}catch(Exception ex) {MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
											 MTErrorObj.Severities.High,MTErrorObj.Actions.Log,
											 string.Format("{0}",ex.Message),null,ex,
											 "DARVAS BOX Draw");MTError.AddError(errobj);}
			return false; //go ahead and draw the rest of the series
		} //DrawCustomAfterSeries

		public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin=-1, double xmax=-1)
		{
			if(ParamValues[100002].IntValue == 0) return;	//OnlyVisible = false, don't even autoscale on this indicator
			//get the same info again.
			int findindex=FindNewFirstPoint(xmin);
			findindex=Math.Max(findindex-1,0);
			// index>=0 guards the -1 that FindNewFirstPoint returns for an empty list.
			for(int index=findindex;index>=0 &&index<Boxes.Count&&Boxes[index].BoxStartX <= xmax;index++)
			{
				// Only boxes whose right edge lies past xmin affect the visible range.
				if(Boxes[index].BoxEndX > xmin)
				{
					min=Math.Min(min,ShouldInvert ? -Boxes[index].BoxTop : Boxes[index].BoxBot);
					max=Math.Max(max,ShouldInvert ? -Boxes[index].BoxBot : Boxes[index].BoxTop);
				} //if
			} //for
		}

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			if(FullRecalc) ClearState();
			// Clips the incremental recalculation to one interval before the last box start, so
			// that box is rebuilt from its start.
			if(Boxes.Count>0) SetXClipPoint = Boxes[Boxes.Count-1].BoxStartX - interval;
			base.BaseRecalculate(candles,interval,series,FullRecalc);
			// If the last box now starts later than the clip point, the clip point is moved up to
			// one interval before that start.
			if(Boxes.Count>0)
				if(SetXClipPoint!=0 && Boxes[Boxes.Count-1].BoxStartX > SetXClipPoint) SetXClipPoint = Boxes[Boxes.Count-1].BoxStartX - interval;
		} //Recalculate
	} //class Ind_DarvasBoxes
} //namespace PRIRONOR.Charting
