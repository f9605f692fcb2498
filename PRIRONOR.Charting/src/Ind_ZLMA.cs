using System;
using System.Collections.Generic;
using System.Globalization;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting;

[System.Serializable]
public class Ind_ZLMA : Indicator
{
    public static IndFileHeader CurrentIndFileHeaderREF
    {
        get
        {
            IndFileHeader tmp = new IndFileHeader();
            tmp.ID = "ZLMA";
            tmp.Name = "ZLMA";
            tmp.ShortName = "ZLMA";
            tmp.CompiledType = typeof(Ind_ZLMA);
            tmp.Version = new System.Version(1, 0, 0, 0);
            tmp.Description = "Zero Lag Moving Average";
            tmp.MoreInfoURL = "http://user42.tuxfamily.org/chart/manual/Zero_002dLag-Exponential-Moving-Average.html";
            tmp.ValueNames = new List<string> { "Line" };
            return tmp;
        }
    }

    public const int ID_Period = 1;
    public const int ID_Shift = 2;
    public const int ID_BasedOn = 3;
    public const int ID_ColorThick = 100200;

    static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

    public Ind_ZLMA()
    {
        IndParamCollection theParams = new IndParamCollection();
        theParams.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
        theParams.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1));
        theParams.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
        theParams.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", (MTColor)System.Drawing.Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
        ParamDefinitions = theParams;

        SeriesTypeList.Add(IndSeriesTypes.Line);
        ValueToShow = new double[1];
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
            double shift = ParamValues[ID_Shift].FloatValue;
            if (shift == 0) return string.Format("^1ZLMA^1({0})",
                ParamsString()
                );
            else return string.Format("^1ZLMA({0})",
                ParamsString()
            );
        }
    }

    public override string ParamsString(CultureInfo culture=null)
    {
        double shift = ParamValues[ID_Shift].FloatValue;
        // A zero shift is left out of the label. A positive shift gets an explicit '+', and a
        // negative one already carries its '-' from formatting.
        if (shift == 0) return string.Empty +
            ParamValues[ID_Period].LongValue.ToString();
        else return string.Empty +
        ParamValues[ID_Period].LongValue.ToString() +
          (shift > 0 ? "+" : "") +
        shift.ToString("##0.###",culture);
    }

    // ------------------------------------------
    Steema.TeeChart.Styles.FastLine theSeries;

    // ------------------------------------------
    // debiame tuto funkciu len v tedy, ak niektory parameter je typu ktory by sa mohol menit cez kurzor
    // kazde volanie funkcie indicator.getValue() zabezpeci inicializaciu hodnot
    // aj cez kurzor
    // ------------------------------------------
    int period;
    double shift;
    int basedOn;
    double EmaMult = 0;
    protected override void SetValues()
    {
        period = ParamValues[ID_Period].IntValue;
        shift = ParamValues[ID_Shift].FloatValue;
        basedOn = ParamValues[ID_BasedOn].IntValue;

        // Standard EMA smoothing factor: period 20 gives 2/21, about 0.095. Period 1 gives 1, so
        // the line tracks 2*val minus that same value.
        EmaMult = 2.0 / (period + 1);

        theSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
        SetColorThicknessStyle(theSeries, ID_ColorThick, false);
    }

    // ------------------------------------------
    // recalculate internal state
    // ------------------------------------------
    public override void ClearState()
    {
        // Resets the EMA carry. The next full recalculation reseeds it from the first candle
        // anyway.
        CurrentState.lastEMA = 0;
        // Lag of the EMA rounded down, plus one slot for the current value. Period 20 gives 9+1 =
        // 10 entries, so First is the value 9 bars back.
        int p2 = (period - 1) / 2 + 1;
        Buffer = new FIFOQueue(p2);
        SavedBuffer = new FIFOQueue(p2);
    }

    FIFOQueue SavedBuffer;
    struct State
    {
        public double lastEMA;
    };
    State SavedState, CurrentState;

    FIFOQueue Buffer;

    // ------------------------------------------
    protected override void RestoreState()
    {
        // The EMA value and the lag queue have to be restored together, or the next step mixes old
        // and new history.
        CurrentState = SavedState;
        SavedBuffer.CopyTo(Buffer);
    }

    // ------------------------------------------
    protected override void SaveState()
    {
        SavedState = CurrentState;
        Buffer.CopyTo(SavedBuffer);
    }

    // ------------------------------------------
    // ak vieme zobrazit tento indikator iba v obmedzenej mieji histórie,
    // tak by mala funkcia vratit kolko historie potrebuje
    // ------------------------------------------
    public override int BarsNeededForAccurateValue()
    {
        // The recursive EMA still carries weight from older bars, so the history needed is widened
        // beyond Period by AdjustForEMA.
        return AdjustForEMA(ParamValues[ID_Period].IntValue);
    }

    // ------------------------------------------
    protected override void DoCalcAndPlaceValue(double xCoord, // x coord to place value
        ChartCandle candle, double interval, // actual candle;
        bool onCandle, // if this value is on a standard time candle
        bool FullRecalc
    )
    {
        double val = GetCandleValue(candle, basedOn);
        Buffer.Add(val);
        // calculate EMA for every timeframe candle
        if (FullRecalc && theSeries.XValues.Count == 0)
            CurrentState.lastEMA = val;
        else CurrentState.lastEMA
           += EmaMult * (2.0 * val - Buffer.First - CurrentState.lastEMA);
        // Shift is measured in bars: multiplying by interval turns it into x-axis units, so +2
        // draws each point two candles later.
        SetLinePoint(theSeries, xCoord + shift * interval, CurrentState.lastEMA);
    }

    // ------------------------------------------
    // ------------------------------------------
    public override void Recalculate(
        List<ChartCandle> candles     // source data
      , long interval    // candle length in ms
      , List<Steema.TeeChart.Styles.Series> series // iktory z nasich noveho party serii, kde chceme dostat nase vysledky
      , bool FullRecalc  // T: urob kompletny recalc, F: pripocitaj k existujucim
    )
    {
        BaseRecalculate (
          candles     // source data
        , interval    // candle length in ms
        , series      // iktory z nasich noveho party serii, kde chceme dostat nase vysledky
        , FullRecalc  // T: urob kompletny recalc, F: pripocitaj k existujucim
        );

        // doplni ValueToShow a ColorForValueToShow
        ValueToShow[0] = (series.Count > 0) && (series[0].Count > 0)
                                ? series[0].YValues[series[0].Count - 1]
                                : 0;
        ColorForValueToShow[0] = ID_ColorThick;
    }
}
