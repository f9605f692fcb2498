/*
 * Supplies the DeMark form of the historical pivot indicator. The constructor builds the parameter
 * set for three pivot lines, and CalcPivot turns one period's open, high, low and close into the
 * high, low or center line. The pivot base class supplies the periods data and the line to fill.
 * The header and show type describe the indicator to the host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using Steema.TeeChart;
using Steema.TeeChart.Tools;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
	[Serializable] //this tells .NET to be able to serialize the class.
	public class Ind_DeMarkPivotsHist : Ind_PivotPointsHist,IIndicator
	{


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get 
			{
				IndFileHeader inf = new IndFileHeader();
				inf.ID = "DeMarkPivotsHist";
				inf.Name = "DM Pivots";
				inf.ShortName = "DM Pivots";
				inf.Description = "DM Pivots - another pivot calculation, created by Thomas DeMark";
				inf.CompiledType = typeof(Ind_DeMarkPivotsHist);
				inf.Version = new Version(1,0,0,0);
				inf.ValueNames = new List<string>() {"High","Low"};
				return inf;
			}
		}
		public static IndicatorShowType ShowTypeREF {get {return IndicatorShowType.OnlyOnMain;}}
		public override Type GetParamEditorType() {
			return typeof(Editor_PivotPoints);
		}



		public Ind_DeMarkPivotsHist() 
		{
			// Three lines, matching the pivnum cases 0, 1 and 2 handled in CalcPivot.
			NumberOfPivotLines = 3;

			IndParamCollection inp = new IndParamCollection();
			inp[100002].HideParam = true;
			inp[100003].HideParam = true;
			inp.Add(IndParamDef.NewIntegerParam(100005,null,0,2,2,"12345678"));
			inp[100005].HideParam = true;
			inp.Add(IndParamDef.NewCheckBoxParam(ID_ShowLastDayOnly,"Show Only Last Set",0,true));
			inp.Add(IndParamDef.NewCheckBoxParam(ID_ShowLineLabels,"Show Line Labels",1,false));
			inp.Add(IndParamDef.NewCheckBoxParam(ID_ShowLinePrices,"Show Line Prices",0,false));
			IndComboItem[] combo = new IndComboItem[] {
				new IndComboItem((int)PivotPeriodType.Default,EnumUtil.GetEnumString(PivotPeriodType.Default)),
				new IndComboItem((int)PivotPeriodType.Weekly,EnumUtil.GetEnumString(PivotPeriodType.Weekly)),
 				new IndComboItem((int)PivotPeriodType.Monthly,EnumUtil.GetEnumString(PivotPeriodType.Monthly)),
				new IndComboItem(6,"Opt. Expiration"),
				new IndComboItem((int)PivotPeriodType.Quarterly,EnumUtil.GetEnumString(PivotPeriodType.Quarterly)),
				new IndComboItem(7,"Semi-Yearly"),
				new IndComboItem((int)PivotPeriodType.Yearly,EnumUtil.GetEnumString(PivotPeriodType.Yearly))};
			inp.Add(IndParamDef.NewComboBoxParam(100010,"Period",0,combo,true));
			inp.Add(IndParamDef.NewCheckBoxParam(100011,"Show Period on Labels",0,false));
			inp.Add(IndParamDef.NewCheckBoxParam(100012,"Show In Future",0,false));
			// The pivot numbers passed here (2 center, 0 high, 1 low) are the same numbers
			// CalcPivot switches on to choose the formula and label.
			AddPivotParams(inp,2,"Center",false,false);
			AddPivotParams(inp,0,"High",true,false);
			AddPivotParams(inp,1,"Low",true,false);

			ParamDefinitions = inp;
			ValueToShow = null;
			ColorForValueToShow = null;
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
				string st = string.Format("^^DMP({0})",ParamsString());
				return st;
			}
		}


		/// <summary>
		/// Returns with pline untouched when per is 0; otherwise it reads the periods entry at
		/// index per-1, clamped at 0.
		/// </summary>
		protected override void CalcPivot(ref Ind_PivotPoints.PivotLine pline, int pivnum, int per)
		{
			if(per == 0) return;
			int period = Math.Max(per-1,0);
			double S = 0;
			// Close and open count as equal when they differ by less than a millionth of the
			// close, and then the close is doubled. A down period (close below open) doubles the
			// low, and an up period doubles the high.
			if(Math.Abs(periods[period].C - periods[period].O) < (periods[period].C / (1000000))) 
				S = periods[period].H + periods[period].L + periods[period].C*2;
			else if(periods[period].C < periods[period].O) S = periods[period].H + periods[period].L*2 + periods[period].C;
			else S = periods[period].H*2 + periods[period].L + periods[period].C;
			// Example with H=110, L=90, O=100, C=105: an up period, so S=220+90+105=415, giving
			// DMH=207.5-90=117.5, DML=207.5-110=97.5 and DMC=415/4=103.75.
			switch(pivnum)
			{
				case 0:  //Resistance
					pline.y = S/2 - periods[period].L;
					pline.label = "DMH";
					break;
				case 1:  //Support
					pline.y = S/2 - periods[period].H;
					pline.label = "DML";
					break;
				case 2:  //Pivot
					pline.y = S/4;
					pline.label = "DMC";
					break;
			}
		}
	} //class Ind_DeMarkPivotsHist
} //namespace PRIRONOR.Charting
