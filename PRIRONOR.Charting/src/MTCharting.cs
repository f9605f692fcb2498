using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Xml;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using PRIRONOR.Util;
using Steema.TeeChart.Tools;

#pragma warning disable 1591
namespace PRIRONOR.Charting
{
//--------------------------------------------------------
//                IndParamValueCollection
//
// A collection to hold the parameter values for an
// indicator. Also see PRIRONOR.Shared.IndParamCollection
//--------------------------------------------------------

[Serializable]
public class IndParamValueCollection : IEnumerable<ParVal>, IXmlSerializable
	{
	public XmlSchema GetSchema()
		{
		return null;
		}

	private List<ParVal> _list=new List<ParVal>();

	public IndicatorShowType OnChart=IndicatorShowType.Any;

	// create from IndParamCollection thus all are initialized to the defaults
	//-------------------------
	public IndParamValueCollection() {}
	
	public IndParamValueCollection(IndParamCollection disp)			// create from ParamDisplaysCollection, initializing all to their defaults
		{
		// A null definition set leaves the collection empty instead of throwing.
		if (disp==null) return;

		foreach(IndParamDef d in disp)
			{
			// There is one value per definition, in definition order, each built from its default.
			ParVal pv=new ParVal(d.DefaultValue);
			_list.Add(pv);
			}
		}

	// update specified values only
	//--------------------------
	public void Update(IndParamValueCollection values)	// update with param values
		{
		if (values==null) return;
		foreach(ParVal val in values)
			{
			// Items are matched by ID. A matching entry is replaced by the incoming object itself
			// rather than having its fields copied. Entries with a new ID are appended, and
			// entries missing from values stay as they are.
			int index=_list.FindIndex(item=>item.ID==val.ID);
			if (index>-1)
				_list[index]=val;
			else _list.Add(val);
			}
		}

	public void Update(List<ParVal> values)	// update with param values
		{
		if (values==null) return;
		foreach(ParVal val in values)
			{
			// Same merge rule as the overload above: replace by ID, append when the ID is new.
			int index=_list.FindIndex(item=>item.ID==val.ID);
			if (index>-1)
				_list[index]=val;
			else _list.Add(val);
			}
		}

	public List<ParVal> Values
		{
		get {return _list;}
		}

	// convert to/from List<ParVal>
	//------------------------------
	public static implicit operator List<ParVal>(IndParamValueCollection o) { return o==null ? null : o.Values;}
	public static implicit operator IndParamValueCollection(List<ParVal> o)
		{
		if (o==null) return null;
		// The new collection starts empty and takes the list's items through Update. Items that
		// share an ID therefore collapse, and the later one wins.
		IndParamValueCollection v=new IndParamValueCollection();
		v.Update(o);
		return v;
		}

	// Get Values
	//---------------------------
	[XmlIgnore]						// these would cause recursion problems during XML conversion
	[JsonIgnore]
	public ParVal this[int ID]
		{
		get {
			int index=_list.FindIndex(item=>item.ID==ID);
			if (index>-1)
				return _list[index];
			// For this one ID, a lookup that misses adds an entry with an empty string value and
			// returns it, so the getter can grow the list. Every other missing ID returns null.
			if (ID==100006)
				{
				ParVal pv1=new ParVal(ID);
				pv1.StringValue="";
				_list.Add(pv1);
				index=_list.FindIndex(item=>item.ID==ID);
				return _list[index];
				}
			else
				return null;
			}
		}

	[XmlIgnore]						// these would cause recursion problems during XML conversion
	[JsonIgnore]
	public int Count { get{return _list.Count;} }

	public void Clear() {_list.Clear();}

	public void SetValue(int ID,long value)
		{
		// The setters change only entries that already exist. An unknown ID is ignored silently
		// and nothing is added.
		int index=_list.FindIndex(item=>item.ID==ID);
		if (index>-1)
			_list[index].LongValue=value;
		}

	public void SetValue(int ID,double value)
		{
		int index=_list.FindIndex(item=>item.ID==ID);
		if (index>-1)
			_list[index].FloatValue=value;
		}

	public void SetExtraValue(int ID,long value)
		{
		int index=_list.FindIndex(item=>item.ID==ID);
		if (index>-1)
			_list[index].ExtraValue=value;
		}

	public void SetExtraValue(int ID,double value)
		{
		int index=_list.FindIndex(item=>item.ID==ID);
		if (index>-1)
			_list[index].ExtraFloatValue=value;
		}

	public bool DeepEquals(IndParamValueCollection another)		// check if this one has the same data as the other one
		{
		return ObjectUtil.DeepEquals(this,another);
		}
		
	#region "IEnumerable Members"

	//----------------------------
	// IEnumerable Members
	//----------------------------
	public IEnumerator<ParVal> GetEnumerator()
		{
		return (IEnumerator<ParVal>) _list.GetEnumerator();
		}

	IEnumerator IEnumerable.GetEnumerator()
		{
		return (IEnumerator) _list.GetEnumerator();
		}

	#endregion "IEnumerable Members"

	// read/write XML
	//-------------------
	public void ReadXml(XmlReader reader)
		{
		XmlSerializer valueSerializer=new XmlSerializer(typeof(List<ParVal>));
		// The empty-element flag must be read before ReadSubtree and ReadStartElement move the
		// reader, because afterwards it no longer describes the wrapper element.
		bool wasEmpty=reader.IsEmptyElement;

		XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreWhitespace = true;
		XmlReader newReader=XmlReader.Create(reader.ReadSubtree(),settings);
		newReader.ReadStartElement();
		// An empty wrapper element keeps the current list unchanged.
		if (wasEmpty)
			{
			newReader.Close();
			reader.Read();
			return;
			}
		try
			{
			// On a deserialization error the exception is only traced, and _list keeps its earlier
			// contents.
			_list=(List<ParVal>)valueSerializer.Deserialize(newReader);
			}
		catch (InvalidOperationException e1)
			{
			Trace.WriteLine(string.Format("SerializableDictionary.ReadXml - ERROR InvalidOperationException:\n{0}",MiscUtil.CleanStackTrace(e1)),"~ERR~");
			}
		catch (XmlException e2)
			{
			Trace.WriteLine(string.Format("SerializableDictionary.ReadXml - ERROR XmlException:\n{0}",MiscUtil.CleanStackTrace(e2)),"~ERR~");
			}
		finally
			{
			newReader.Close();
			reader.Read();
			}
		}

	public void WriteXml(XmlWriter writer)
		{
		XmlSerializer valueSerializer=new XmlSerializer(typeof(List<ParVal>));

		XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
		ns.Add( "", "" );

		// The list is written as a child of the element the caller has already opened. ReadXml
		// expects this same wrapper plus list layout.
		valueSerializer.Serialize(writer,_list);
		}

	// custom serialize for Newtonsoft JSON converting
	public void Add(object obj)
		{
		// nothing to do here
		}
}

//--------------------------------------------------------
//                Ind_Bollinger
//--------------------------------------------------------
[Serializable]
public class Ind_BollingerBands : Indicator
	{
	public const int ID_Period=1;
	public const int ID_StDev=2;
	public const int ID_Shift=3;
	public const int ID_BasedOn=4;
	public const int ID_UseEMA=5;
	public const int ID_ShadeBand=6;
	public const int ID_ShowCenterLine=7;
	public const int ID_ColorThickTop=100200;
	public const int ID_ColorThickBot=100201;
	public const int ID_ColorThickCent=100203;

	private StateFIFOQueue Buffer;
	private StateFIFOQueue StDevBuffer;

	// default values for Parameters
	private int period;
	private double shift;
	private double stDevMult;
	private int basedOn;
	private bool showCenterLine;
	private bool useEMA;
	private bool showAsBand;

	// internal variables
	private struct State			// structure for holding intra-loop variables when recalculating
		{
		public double lastEMA;
		}

	private State SavedState;
	private State CurrentState;
	private Steema.TeeChart.Styles.HighLow TheSeries;
	private Steema.TeeChart.Styles.FastLine CenterSeries;

// static functions to give info about the indicator. Note that there is no access to any instance variables
	public static IndFileHeader CurrentIndFileHeaderREF
		{
		get {
		return new IndFileHeader
			{
				ID="BollingerBands",
				Name="Bollinger Bands",
				ShortName="BB",
				CompiledType=typeof(Ind_BollingerBands),
				Version=new Version(1,0,0,2),
				Description="Bollinger Bands - developed by John Bollinger, this is an envelope plotted several standard deviations away from a moving average.",
				MoreInfoURL="http://www.bollingerbands.com/",
				ValueNames=new List<string>() {"Top","Bottom","Center"}
			};
			}
		}

	public static bool IsColorIDREF(int ID)
		{
		return ID==6;
		}
// -------------

	public static IndicatorShowType ShowTypeREF { get {return IndicatorShowType.OnMain;}}		// where is this indicator displayed?

	private double EmaMult;

	// constructor
	//------------------------
	public Ind_BollingerBands()
		{
		IndParamCollection defs=new IndParamCollection();

		defs.Add(IndParamDef.NewIntegerSpinParam(ID_Period,
												 "Period",
												 1,20000,
												 20,1));

		defs.Add(IndParamDef.NewFloatSpinParam(ID_Shift,
											   "Shift",
											   -100,100,
											   0,1));

		defs.Add(IndParamDef.NewFloatSpinParam(ID_StDev,
											   "St. Dev.",
											   0, 20,
											   2, 0.1));


		defs.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA,"Use EMA",0));

		defs.Add(IndParamDef.NewColorShadingParam(ID_ShadeBand,
												  "Fill Band",
												  Color.Empty,
												  30,
												  false,
												  false));

		defs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,
												  "Based On",
												  0,
												  StandardBasedOnItems));

		defs.Add(IndParamDef.NewCheckBoxParam(ID_ShowCenterLine,"Show Center Line",0,false));

		defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickTop,
														 "Top Line",
														 Color.Empty,
														 0,
														 System.Drawing.Drawing2D.DashStyle.Solid,
														 false));
			
		defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickBot,
														 "Btm Line",
														 Color.Empty,
														 0,
														 System.Drawing.Drawing2D.DashStyle.Solid,
														 false));

		defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickCent,
														 "Center",
														  Color.Empty,
														 0,
														 System.Drawing.Drawing2D.DashStyle.Solid,
														 false));

		ParamDefinitions=defs;
		SeriesTypeList.Add(IndSeriesTypes.Band);
		SeriesTypeList.Add(IndSeriesTypes.Line);

		// There are three shown values, in ValueNames order: top, bottom, center.
		ValueToShow=new double[3];
		ColorForValueToShow=new int[3];
		}

	public override string LongNameWithParams
		{
		get { return string.Format("{1}({0})", ParamsString(),CurrentIndFileHeaderREF.Name);}
		}

	public override string ShortNameWithParams
		{
		get { return string.Format("^^BB({0})", ParamsString());}	// NOTE: display in the Window Area
		}

	public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
		culture=culture??System.Globalization.CultureInfo.CurrentCulture;
		double shift=ParamValues[ID_Shift].FloatValue;
		long period=ParamValues[ID_Period].LongValue;
		double stdev=ParamValues[ID_StDev].FloatValue;

		// A zero shift leaves the shift out, so "20,2" is shown; a non-zero one is appended with
		// its sign, as in "20,2,+3".
		if (shift==0)
			return string.Format("{0},{1}",period,stdev.ToString("##0.###",culture));
		else return string.Format("{0},{1},{2}{3}",period,
													stdev.ToString("##0.###",culture),
													shift>0 ? "+" : "",
													shift.ToString("##0.###",culture));
		}

	// Set Values from Params. Can get these values inside DoCalcAndPlaceValue() but results in slightly slower processing thus do it once
	// Also better not to get series references in this function so that chart property modification doesn't crash
	//------------------
	protected override void SetValues()
		{
		// The series order must match SeriesTypeList: the band first, then the center line.
		TheSeries=(Steema.TeeChart.Styles.HighLow)PassedSeries[0];
		CenterSeries=(Steema.TeeChart.Styles.FastLine)PassedSeries[1];

		period=ParamValues[ID_Period].IntValue;
		// The smoothing factor is 2/(period+1). Period 20 gives about 0.0952 and period 1 gives
		// 1.0, which makes the average equal to the latest value. Period is at least 1 by its
		// parameter range, so the divisor is never zero.
		EmaMult=2.0/(period+1);
		shift=ParamValues[ID_Shift].FloatValue;
		stDevMult=ParamValues[ID_StDev].FloatValue;
		basedOn=ParamValues[ID_BasedOn].IntValue;
		useEMA=ParamValues[ID_UseEMA].IntValue!=0;
		// Index 2 of the shading parameter is its on/off flag. Index 0 is the colour and index 1
		// the percentage used for fading in the legend.
		showAsBand=ParamValues[ID_ShadeBand].Values[2].Boolean;
		showCenterLine=ParamValues[ID_ShowCenterLine].IntValue!=0;

// Load into chart series
		TheSeries.XValues.Order=Steema.TeeChart.Styles.ValueListOrder.Ascending;
		SetHighLowColors(TheSeries,showAsBand,ID_ColorThickTop,ID_ColorThickBot,ID_ShadeBand,false);

		SetColorThicknessStyle(CenterSeries,ID_ColorThickCent,false);
		// The center series is still calculated when hidden. Only its display follows the
		// checkbox.
		CenterSeries.HiddenByIndividualIndicator=!showCenterLine;

		// The buffers are created only on the first call, so later parameter changes keep their
		// current size until ClearState builds new ones with the new period.
		if (Buffer==null)
			{
			Buffer=new StateFIFOQueue(period);
			StDevBuffer=new StateFIFOQueue(period);
			}
		}

	// to avoid reallocating memory
	//-------------------
	public override void ClearState()
		{
		CurrentState.lastEMA=0;
		// New queues are allocated at the current period, which picks up a changed period.
		// CurrentState is zeroed, but SavedState is kept until the next SaveState.
		Buffer=new StateFIFOQueue(period);
		StDevBuffer=new StateFIFOQueue(period);
		}

	protected override void RestoreState()
		{
		// SavedState is a struct, so plain assignment copies it by value. Later changes to
		// CurrentState don't touch the saved copy.
		CurrentState=SavedState;
		Buffer.RestoreState();
		StDevBuffer.RestoreState();
		}

	protected override void SaveState()
		{
		// The struct is copied by value, and both queues save their own state at the same point.
		// Keep all three in step, or a restore will mix a saved average with current windows.
		SavedState=CurrentState;
		Buffer.SaveState();
		StDevBuffer.SaveState();
		}

	public override int BarsNeededForAccurateValue()
		{
		return AdjustForEMA(ParamValues[ID_Period].IntValue);
		}

	// calculate and place a value
	//------------------
	protected override void DoCalcAndPlaceValue(double xCoord,ChartCandle candle,double interval,bool onCandle,bool FullRecalc)
		{
		double candleVal=GetCandleValue(candle,basedOn);
		// Every call feeds the averaging buffer, including values that won't be placed as candles.
		// The deviation buffer below only takes values when onCandle is set, so the two buffers
		// can hold different samples.
		Buffer.Add(candleVal);			// first, add to the buffer holding the basedOn values and calc an average
		if (onCandle)		// onCandle indicates whether the data included (or shouldn't be included) in the TeeChart Data
			StDevBuffer.Add(candleVal);		// second, add to the StDevBuffer

		if (useEMA)
			{
			// When the center series is still empty on a full recalculation, the average is seeded
			// with the first value instead of being blended from zero, so the line starts at the
			// price rather than rising from zero.
			if (FullRecalc && CenterSeries.XValues.Count==0)
				CurrentState.lastEMA=candleVal;
			else
				CurrentState.lastEMA=CurrentState.lastEMA+EmaMult*(candleVal-CurrentState.lastEMA);
			candleVal=CurrentState.lastEMA;
			}
		else
			{
			candleVal=Buffer.Average;
			}

		// The deviation is taken only over the onCandle samples held in StDevBuffer.
		double stdDev=StDevBuffer.GetStDev(true);
		if (stdDev==0 && StDevBuffer.Count>5)
			stdDev=StDevBuffer.GetStDev(true);
		// The band point moves right by shift whole intervals. Top and bottom are the center plus
		// and minus stDevMult deviations. With center 100, deviation 1.5 and multiplier 2, that
		// gives 103 and 97.
		SetBandPoint(TheSeries,xCoord+shift*interval,candleVal+stdDev*stDevMult,candleVal-stdDev*stDevMult);
		// The center point uses the same shifted x as the band so that the two series stay
		// aligned.
		SetLinePoint(CenterSeries,xCoord+shift*interval,candleVal);

		return;
		}

// Draw color bars in the Legend area to the left of the instrument name
// -------------
public override void DrawLegendLines(Steema.TeeChart.Drawing.Graphics3D g,Rectangle R)
		{
		g.Pen.Visible=false;
		ParVal pv;

		if (ParamValues[ID_ShadeBand].Values[2].Boolean)
			{
			pv=ParamValues[ID_ShadeBand];
			// The swatch colour is faded toward the chart background by 1 - percent/100. At 30
			// that fades by 0.7, so 30% of the colour shows.
			g.Brush.Color=pv.Values[0].Color.GetColor(Parent.ColorSetID).Fade(Parent.ChartBackgroundColor,1.0-(pv.Values[1].Double/100.0));
			g.Rectangle(R);
			}

		// The top and bottom bars sit 3 pixels in from the edges, or 2 pixels when a fill or a
		// center bar also has to fit.
		int offset=3;
		if (ParamValues[ID_ShadeBand].Values[2].Boolean || ParamValues[ID_ShowCenterLine].IntValue!=0)
			offset=2;			// shaded or center line

		pv=ParamValues[ID_ColorThickTop];
		g.Brush.Color=pv.ColorValue.GetColor(Parent.ColorSetID);
		g.Rectangle(R.Left,R.Top+offset,R.Right,R.Top+2+offset);

		pv=ParamValues[ID_ColorThickBot];
		g.Brush.Color=pv.ColorValue.GetColor(Parent.ColorSetID);
		g.Rectangle(R.Left,R.Bottom-2-offset,R.Right,R.Bottom-offset);

		if (ParamValues[ID_ShowCenterLine].IntValue!=0)
			{
			pv=ParamValues[ID_ColorThickCent];
			// Integer midpoint. The center bar is 2 pixels tall around it.
			int center=(R.Top+R.Bottom)/2;
			g.Brush.Color=pv.ColorValue.GetColor(Parent.ColorSetID);
			g.Rectangle(R.Left,center-1,R.Right,center+1);
			}
		}

	// recalculate the series passed to the indicator after setting passed in series
	//-------------------------------
	public override void Recalculate(List<ChartCandle> candles,long interval,List<Steema.TeeChart.Styles.Series> series,bool FullRecalc)
		{
		BaseRecalculate(candles,interval,series,FullRecalc);

		TheSeries=(Steema.TeeChart.Styles.HighLow)series[0];
		// If no points were placed, the shown value is 0.
		ValueToShow[0]=TheSeries.Count>0 ? TheSeries.HighValues[TheSeries.Count-1] : 0;
		ColorForValueToShow[0]=ID_ColorThickTop;
		ValueToShow[1]=TheSeries.Count>0 ? TheSeries.LowValues[TheSeries.Count-1] : 0;
		ColorForValueToShow[1]=ID_ColorThickBot;
		if (series.Count>1 && series[1].Count>0 && series[1].Visible)
			ValueToShow[2]=series[1].YValues[series[1].Count-1];
		else ValueToShow[2]=double.MinValue;
		ColorForValueToShow[2]=ID_ColorThickCent;
		}
	}

//--------------------------------------------------------
//                Ind_EMA
// The EMA indicator class
//--------------------------------------------------------
[Serializable]
public class Ind_EMA : Indicator
	{
	public const int ID_Period=1;
	public const int ID_Shift=2;
	public const int ID_BasedOn=3;

	public const int ID_ColorThick=100200;

	// internal variables
	private struct State			// structure for holding intra-loop variables when recalculating
		{
		public double lastEMA;
		}

	private State SavedState;
	private State CurrentState;

	private Steema.TeeChart.Styles.FastLine theSeries;

	// default values for Parameters
	private double period;
	private double shift;
	private int basedOn;

// static functions to give info about the indicator. Note that there is no access to any instance variables
	public static IndFileHeader CurrentIndFileHeaderREF
		{
		get {
		return new IndFileHeader
			{
				ID="EMA",
				Name="EMA",
				ShortName="EMA",
				CompiledType=typeof(Ind_EMA),
				Version=new Version(1,0,0,0),
				Description="Exponential Moving Average",
				MoreInfoURL="http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:moving_averages",
				ValueNames=new List<string>() {"Line"}
			};
			}
		}

// -------------

	public static IndicatorShowType ShowTypeREF { get {return IndicatorShowType.OnMain;}}		// where is this indicator displayed?

	private double EmaMult;

	// constructor
	//------------------------
	public Ind_EMA()
		{
		IndParamCollection defs=new IndParamCollection();

		defs.Add(IndParamDef.NewFloatSpinParam(ID_Period,
											   "Period",
											   1,10000,
											   20,1));

		defs.Add(IndParamDef.NewFloatSpinParam(ID_Shift,
											   "Shift",
											   -100,100,
											   0,1));

		defs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,
												  "Based On",
												  0,
												  StandardBasedOnItems));

		defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick,
														 "Line",
														 Color.Empty,
														 0,
														 System.Drawing.Drawing2D.DashStyle.Solid,
														 false));

		ParamDefinitions=defs;						// for public access
		SeriesTypeList.Add(IndSeriesTypes.Line);

		ValueToShow=new double[1];
		ColorForValueToShow=new int[1];
		}

	public override string LongNameWithParams
		{
		get { return string.Format("{1}({0})", ParamsString(),CurrentIndFileHeaderREF.Name);}
		}

	public override string ShortNameWithParams
		{
		get
			{
			double shift=ParamValues[ID_Shift].FloatValue;
			if (shift==0)
				return string.Format("^1EMA^1({0})", ParamsString());
			else
				return string.Format("^1EMA({0})", ParamsString());
			}	// NOTE: display in the Window Area
		}

	public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
		double shift=ParamValues[ID_Shift].FloatValue;

		if (shift==0)
			return string.Format("{0}",(ParamValues[ID_Period].FloatValue).ToString("####.###",culture));
		else return string.Format("{0}{1}{2}",(ParamValues[ID_Period].FloatValue).ToString("####.###",culture),
																		 shift>0 ? "+" : "",
																		shift.ToString("####.###",culture));
		}

	// Set Values from Params. Can get these values inside DoCalcAndPlaceValue() but results in slightly slower processing thus do it once
	// Also better not to get series references in this function so that chart property modification doesn't crash
	//------------------
	protected override void SetValues()
		{
		period=ParamValues[ID_Period].FloatValue;
		shift=ParamValues[ID_Shift].FloatValue;
		basedOn=ParamValues[ID_BasedOn].IntValue;

		// Period is a floating value here, so fractional periods also give a smooth factor. For
		// example, period 9.5 gives 2/10.5 ≈ 0.190.
		EmaMult=2.0f/(period+1);
		theSeries=(Steema.TeeChart.Styles.FastLine)PassedSeries[0];
		SetColorThicknessStyle(theSeries,ID_ColorThick,false);
		}

	// to avoid reallocating memory
	//-------------------
	public override void ClearState()
		{
		CurrentState.lastEMA=0;
		}

	protected override void RestoreState()
		{
		CurrentState=SavedState;
		}

	protected override void SaveState()
		{
		SavedState=CurrentState;
		}

	public override int BarsNeededForAccurateValue()
		{
		// Convert.ToInt32 rounds the floating period to the nearest integer before it is adjusted
		// for the EMA warm-up.
		return AdjustForEMA(Convert.ToInt32(ParamValues[ID_Period].FloatValue));
		}

	// calculate and place a value
	//------------------
	protected override void DoCalcAndPlaceValue(double xCoord,ChartCandle candle,double interval,bool onCandle,bool FullRecalc)
		{
		double candleVal=GetCandleValue(candle,basedOn);
		// On a full recalculation with no points placed yet, the first value seeds the average.
		// Otherwise the standard update new = old + k*(value - old) applies. With period 20, k =
		// 2/21 ≈ 0.0952, so old 100 and value 110 give about 100.95.
		if (FullRecalc && theSeries.XValues.Count==0)
			CurrentState.lastEMA=candleVal;
		else
			CurrentState.lastEMA=CurrentState.lastEMA+EmaMult*(candleVal-CurrentState.lastEMA);

		SetLinePoint(theSeries,xCoord+shift*interval,CurrentState.lastEMA);
		}

	// recalculate the series passed to the indicator after setting passed in series
	//-------------------------------
	public override void Recalculate(List<ChartCandle> candles,long interval,List<Steema.TeeChart.Styles.Series> series,bool FullRecalc)
		{
		BaseRecalculate(candles,interval,series,FullRecalc);

		ValueToShow[0]=series.Count>0 && series[0].Count>0 ? series[0].YValues[series[0].Count-1] : 0;
		ColorForValueToShow[0]=ID_ColorThick;
		}
	}

//--------------------------------------------------------
//                Ind_SMA
// The Simple Moving Average indicator class
//--------------------------------------------------------
[Serializable]
public class Ind_SMA : Indicator
	{
	public const int ID_Period=1;
	public const int ID_Shift=2;
	public const int ID_BasedOn=3;

	public const int ID_ColorThick=100200;

	private Steema.TeeChart.Styles.FastLine theSeries;
	private FIFOQueue SavedBuffer;
	private FIFOQueue Buffer;

	// default values for Parameters
	private int period;
	private double shift;
	private int basedOn;

// static functions to give info about the indicator. Note that there is no access to any instance variables
	public static IndFileHeader CurrentIndFileHeaderREF
		{
		get {
		return new IndFileHeader
			{
					ID="SMA",
					Name="SMA",
					ShortName="SMA",
					CompiledType=typeof(Ind_SMA),
					Version=new Version(1,0,0,0),
					Description="Simple Moving Average - an arithmetic average of the price for the last N periods.",
					ValueNames=new List<string>() {"Line"}
			};
			}
		}

// -------------
	public static IndicatorShowType ShowTypeREF { get {return IndicatorShowType.OnMain;}}		// where is this indicator displayed?

	// constructor
	//------------------------
	public Ind_SMA()
		{
		IndParamCollection defs=new IndParamCollection();

		defs.Add(IndParamDef.NewIntegerSpinParam(ID_Period,
												 "Period",
											   1,20000,
											   20,1));
		defs.Add(IndParamDef.NewFloatSpinParam(ID_Shift,
											   "Shift",
											   -100,100,
											   0,1));

		defs.Add(IndParamDef.NewComboBoxParam(ID_BasedOn,
												  "Based On",
												  0,
												  StandardBasedOnItems));

		defs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick,
														 "Line",
														  Color.Empty,
														 0,
														 System.Drawing.Drawing2D.DashStyle.Solid,
														 false));

		ParamDefinitions=defs;
		SeriesTypeList.Add(IndSeriesTypes.Line);

		ValueToShow=new double[1];
		ColorForValueToShow=new int[1];
		}

	public override string LongNameWithParams
		{
		get { return string.Format("{1}({0})", ParamsString(),CurrentIndFileHeaderREF.Name);}
		}

	public override string ShortNameWithParams
		{
		get { return string.Format("^1SMA({0})", ParamsString());}		// NOTE: display in the Window Area
		}

	public override string ParamsString(System.Globalization.CultureInfo culture = null)
		{
		double shift=ParamValues[ID_Shift].FloatValue;

		if (shift==0)
			return string.Format("{0}",ParamValues[ID_Period].LongValue.ToString());
		else return string.Format("{0}{1}{2}",ParamValues[ID_Period].LongValue.ToString(),
																		 shift>0 ? "+" : "",
																		shift.ToString("##0.###",culture));
		}

	// Set Values from Params. Can get these values inside DoCalcAndPlaceValue() but results in slightly slower processing thus do it once
	// Also better not to get series references in this function so that chart property modification doesn't crash
	//------------------
	protected override void SetValues()
		{
		period=ParamValues[ID_Period].IntValue;
		shift=ParamValues[ID_Shift].FloatValue;
		basedOn=ParamValues[ID_BasedOn].IntValue;
		theSeries=(Steema.TeeChart.Styles.FastLine)PassedSeries[0];
		SetColorThicknessStyle(theSeries,ID_ColorThick,false);

		// Both queues are created together at the first period. A changed period only takes effect
		// after ClearState.
		if (Buffer==null)
			{
			Buffer=new FIFOQueue(period);
			SavedBuffer=new FIFOQueue(period);
			}
		}

	// to avoid reallocating memory
	//-------------------
	public override void ClearState()
		{
		Buffer=new FIFOQueue(period);
		SavedBuffer=new FIFOQueue(period);
		}

	protected override void RestoreState()
		{
		// Copying into the existing Buffer object keeps references to it valid. Save copies in the
		// opposite direction.
		SavedBuffer.CopyTo(Buffer);
		}

	protected override void SaveState()
		{
		Buffer.CopyTo(SavedBuffer);
		}

	public override int BarsNeededForAccurateValue()
		{
		// A simple average is exact once a full window of period values has been seen.
		return ParamValues[ID_Period].IntValue;
		}

	// calculate and place a value
	//------------------
	protected override void DoCalcAndPlaceValue(double xCoord,ChartCandle candle,double interval,bool onCandle,bool FullRecalc)
		{
		double candleVal=GetCandleValue(candle,basedOn);
		Buffer.Add(candleVal);
		SetLinePoint(theSeries,xCoord+shift*interval,Buffer.Average);
		}

	// recalculate the series passed to the indicator after setting passed in series
	//-------------------------------
	public override void Recalculate(List<ChartCandle> candles,long interval,List<Steema.TeeChart.Styles.Series> series,bool FullRecalc)
		{
		BaseRecalculate(candles,interval,series,FullRecalc);

		ValueToShow[0]=series.Count>0 && series[0].Count>0 ? series[0].YValues[series[0].Count-1] : 0;
		ColorForValueToShow[0]=ID_ColorThick;
		}
	}
}
