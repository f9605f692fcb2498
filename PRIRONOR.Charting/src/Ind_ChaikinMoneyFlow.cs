/*
 * Computes a volume-weighted money-flow oscillator: each candle's close position within its
 * high-low range is multiplied by volume, summed over a rolling window, and divided by that
 * window's volume sum. The result is plotted as an area series filled with the positive and
 * negative colors. SetValues reads the period and styles the passed HighLow series, and ClearState
 * sizes the four queues to that period. SaveState and RestoreState copy the live queues into the
 * saved pair and back. DoCalcAndPlaceValue adds one candle, and Recalculate runs the base loop,
 * then publishes the last value and its color parameter ID.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting;

[System.Serializable]
public class Ind_ChaikinMoneyFlow : Indicator
{
    public static IndFileHeader CurrentIndFileHeaderREF
    {
        get
        {
            IndFileHeader tmp = new IndFileHeader();
            tmp.ID = "CMF";
            tmp.Name = "Chaikin Money Flow";
            tmp.ShortName = "CMF";
            tmp.CompiledType = typeof(Ind_ChaikinMoneyFlow);
            tmp.Version = new System.Version(1, 0, 0, 0);
            tmp.Description = "Chaikin Money Flow - developed by Mark Chaikin. ";
            tmp.MoreInfoURL = "http://www.chaikinpowertools.com/education_chaikin-money-flow-technical-indicator.shtml";
            tmp.ValueNames = new List<string> { "Line" };
            return tmp;
        }
    }

    // 1=Period
    public const int ID_Period = 1;
    public const int ID_ColorPositive = 100200;
    public const int ID_ColorNegative = 100201;

    static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

    public Ind_ChaikinMoneyFlow()
	{
	    IndParamCollection theParams = new IndParamCollection();
    	// The period, from 1 to 20000, sets the size of every FIFO queue in ClearState and is also
    	// the bar count reported by BarsNeededForAccurateValue.
    	theParams.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
    	theParams.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive", new MTColor(MTColor.ID_Positive), false));
    	theParams.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative", new MTColor(MTColor.ID_Negative), false));
    	ParamDefinitions = theParams;

		SeriesTypeList.Add(IndSeriesTypes.Area);
        ValueToShow    = new double[1];
        ColorForValueToShow = new int[1];
	}

	public override string LongNameWithParams
	{
	    get 
	    { 
	    	return string.Format("{1}({0})",
		        ParamsString(),
		        CurrentIndFileHeaderREF.Name
		        );
		}
	}
	public override string ShortNameWithParams
	{
	    get 
	    { 
		    return string.Format("^0{1}({0})",
		        ParamsString(),
		        CurrentIndFileHeaderREF.ShortName
		        );
		}
	}

    public override string ParamsString(CultureInfo culture=null)
    {
    	return string.Empty+
    	    ParamValues[ID_Period].LongValue.ToString();
    }

    // ------------------------------------------
    Steema.TeeChart.Styles.HighLow BandLine;

    // ------------------------------------------
	// debiame tuto funkciu len v tedy, ak niektory parameter je typu ktory by sa mohol menit cez kurzor
	// kazde volanie funkcie indicator.getValue() zabezpeci inicializaciu hodnot
	// aj cez kurzor
    // ------------------------------------------
    int	Period;

    protected override void SetValues()
    {
    	Period = ParamValues[ID_Period].IntValue;
    	
		// The cast throws InvalidCastException if the first passed series is not a HighLow.
		BandLine = (Steema.TeeChart.Styles.HighLow)PassedSeries[0];
    	// set colors
		System.Drawing.Color colorNegative = UseColorHighlightBand
		    ? SettingsSelectedColor
		    : IsForScan
		    	? System.Drawing.Color.Black
		        : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
		System.Drawing.Color colorPositive = UseColorHighlightBand
		    ? SettingsSelectedColor
		    : IsForScan
		    	? System.Drawing.Color.Black
		        : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
		System.Drawing.Color colorText = UseColorHighlight
			? SettingsSelectedColor
		    : ChartColors.Text;

		// ak je to na hlavnom charte, fade-ni farby o 50%
		if (ParamValues.OnChart == IndicatorShowType.OnMain) {
			// On the main chart, all three colors are faded halfway toward the background color.
			colorNegative = colorNegative.Fade(ChartColors.Back1, 0.5);
			colorPositive = colorPositive.Fade(ChartColors.Back1, 0.5);
			colorText     = colorText.Fade(ChartColors.Back1, 0.5);
		}
        // Styling is applied only when both the series and the parent exist.
        if ( (BandLine != null) && (Parent != null) ) {
	        BandLine.Pen.Visible = false;
			BandLine.HighBrush.Visible = true;
			BandLine.HighPen.Color = colorText;
			BandLine.HighPen.Width = highlightwidth(1);
			BandLine.LowPen.Color = colorText;
			BandLine.LowPen.Width = highlightwidth(1);
			BandLine.LowPen.Visible = false;
            {ParVal val = ParamValues[ID_ColorPositive];
			 BandLine.HighBrush.Color   = colorPositive;
			 BandLine.HighBrush.Visible = true;
            }
            {ParVal val = ParamValues[ID_ColorNegative];
			 BandLine.LowBrush.Color    = colorNegative;
			 BandLine.LowBrush.Visible  = true;
            }
        }
    }

    // ------------------------------------------
    // recalculate internal state
    // ------------------------------------------
    public override void ClearState()
    {
    	// All four queues are sized from the Period field, so SetValues must run before ClearState
    	// for a changed period to take effect.
    	Buffer1      = new FIFOQueue(Period);
    	Buffer2      = new FIFOQueue(Period);
    	SavedBuffer1 = new FIFOQueue(Period);
    	SavedBuffer2 = new FIFOQueue(Period);
    }

    FIFOQueue SavedBuffer1, SavedBuffer2;
    struct  State {};
    State   SavedState, CurrentState;
    
    FIFOQueue   Buffer1, Buffer2;

    // ------------------------------------------
	protected override void RestoreState()
	{
	   // The saved queues are copied back into the live ones, so later candles continue from the
	   // saved window contents.
	   SavedBuffer1.CopyTo(Buffer1);
	   SavedBuffer2.CopyTo(Buffer2);
	   CurrentState = SavedState;
	}

    // ------------------------------------------
	protected override void SaveState()
	{
	   // The live queues are copied into the saved pair, which must already exist through
	   // ClearState.
	   Buffer1.CopyTo(SavedBuffer1);
	   Buffer2.CopyTo(SavedBuffer2);
	   SavedState = CurrentState;
	}

    // ------------------------------------------
    // ak vieme zobrazit tento indikator iba v obmedzenej mieji histórie,
    // tak by mala funkcia vratit kolko historie potrebuje
    // ------------------------------------------
	public override int BarsNeededForAccurateValue()
	{
		// This reads the parameter directly, so it does not depend on SetValues having run.
		return ParamValues[ID_Period].IntValue;
	}

    // ------------------------------------------
	protected override void DoCalcAndPlaceValue(double xCoord, // x coord to place value
    	ChartCandle candle, double interval, // actual candle;
	    bool onCandle, // if this value is on a standard time candle
	    bool  FullRecalc
	)
	{
		// The multiplier ranges from -1 at the low to +1 at the high. For example, with High 12,
		// Low 10 and Close 11.5, the result is (1.5 - 0.5) / 2 = 0.5. A zero range gives 0 instead
		// of dividing by zero.
		double val = (candle.High == candle.Low)
		    ? 0
		    : (candle.Close - candle.Low - (candle.High - candle.Close)) /
		      (candle.High - candle.Low);
		// A zero or negative volume still pushes zeros into both queues, so every candle takes one
		// window slot and the two queues stay aligned.
		if (candle.Volume > 0.0) {
			val = val * candle.Volume;
			Buffer1.Add(val);
			Buffer2.Add(candle.Volume);
		}
		else {
			Buffer1.Add(0);
			Buffer2.Add(0);
		}
		// Example: flows 0.5×100 = 50 and -1×300 = -300 with volumes 100 and 300 give -250 / 400 =
		// -0.625. A window whose volume sums to zero gives 0.
		val = (Buffer2.Sum == 0) ? 0 : (Buffer1.Sum / Buffer2.Sum);
		SetAreaPoint(BandLine, xCoord, val);
	}

    // ------------------------------------------
    // ------------------------------------------
	public override void Recalculate (
	    List<ChartCandle>   candles     // source data
	  , long                interval    // candle length in ms
	  , List<Steema.TeeChart.Styles.Series> series // iktory z nasich noveho party serii, kde chceme dostat nase vysledky
	  , bool  FullRecalc  // T: urob kompletny recalc, F: pripocitaj k existujucim
	){
        BaseRecalculate (
          candles     // source data
	      , interval    // candle length in ms
	      , series      // iktory z nasich noveho party serii, kde chceme dostat nase vysledky
	      , FullRecalc  // T: urob kompletny recalc, F: pripocitaj k existujucim
	    );


        // doplni ValueToShow a ColorForValueToShow
        ValueToShow[0]        = (series.Count > 0) && (series[0].Count > 0) 
                                ? series[0].YValues[series[0].Count-1]
                                : 0;
        // A value of exactly zero counts as positive. The stored value is the color parameter's
        // ID, not a color.
        ColorForValueToShow[0] = (ValueToShow[0] >= 0)
                                 ? ID_ColorPositive
                                 : ID_ColorNegative;
    }
}
