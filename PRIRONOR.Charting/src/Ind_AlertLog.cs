/*
 * Declares an alert-log indicator that is placed only on the main price pane. It consists of a
 * descriptive header and one parameter collection that the constructor builds. The collection
 * holds a colour-source checkbox, a combo choosing one of four alert placements, three display
 * checkboxes, and a spacer–label–spacer group heading thirteen alert-type checkboxes. It ends with
 * a free-text description filter, whose help text documents its expression syntax, and a line
 * colour. The name properties return the header name and a fixed short tag, and the parameter
 * string is empty.
 */
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using System.Globalization;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
   /// <summary>
   /// Serializable indicator whose constants serve as keys into the parameter collection built by
   /// the constructor.
   /// </summary>
   [Serializable]
   public class Ind_AlertLog : Indicator
   {

        #region Misc
        //------------ Parameters
        public const int ID_TakeAlertColor = 1;
        public const int ID_ShowMethod = 2;
        public const int ID_ShowCapsule = 3;
        public const int ID_ShowLine = 4;
        public const int ID_ShowPricePoint = 5;
        /// <summary>
        /// ID_Filter and ID_Skip sit after the display ids, leaving 6 and 7 free; ID_Skip keys all
        /// three rows of the group header in the constructor.
        /// </summary>
        public const int ID_Filter = 8;
        public const int ID_Skip = 9;

        // The bool can be found in the JSON / Alerts
        public const int ID_AlertPriceCrossing = 11;
        /// <summary>
        /// Each of these ids keys one alert-type checkbox in the constructor, and each is added
        /// with the same default argument of 1.
        /// </summary>
        public const int ID_AlertPriceMoving = 12;
        public const int ID_AlertPricePoint = 13;
        public const int ID_AlertNewHighLow = 14;
        public const int ID_AlertTrailingStop = 15;
        public const int ID_AlertCrossDailyRangePoint = 16;
        public const int ID_AlertCrossPivotPoint = 17;
        public const int ID_AlertVolume = 18;
        public const int ID_AlertTradeSize = 19;
        public const int ID_AlertNews = 20;
        public const int ID_AlertTrendline = 21;
        public const int ID_AlertScanPaintbar = 22;
        public const int ID_AlertTradeFill = 23;

        // show at combobox
        public const int Method_Top = 0;
        /// <summary>
        /// These values are also the item keys of the placement combo; the combo is added with 1,
        /// which is Method_Bot.
        /// </summary>
        public const int Method_Bot = 1;
        public const int Method_AboveCandle = 2;
        public const int Method_BelowCandle = 3;

        //-----------Colors
        public const int ID_ColorLine = 100200;

   		private struct State
		{
		}
        #endregion


   		private State SavedState;
   		private State CurrentState;
        //
        private Steema.TeeChart.Styles.HighLow TheSeries;
        private Steema.TeeChart.Styles.FastLine CenterSeries;
        //
   		public static PRIRONOR.Charting.IndFileHeader CurrentIndFileHeaderREF
   		{
      		get
      		{
         		// A new header is built on every read, so callers never share one instance; its
         		// Name is also what LongNameWithParams returns.
         		PRIRONOR.Charting.IndFileHeader hdr = new  PRIRONOR.Charting.IndFileHeader();
            	hdr.ID  = "AlertLog";
            	//
            	hdr.Name = "Alert Log";		// also used as default value
            	hdr.ShortName = "ALog";					// also used as default value
            	hdr.CompiledType = typeof( Ind_AlertLog );		// also used as default value
            	hdr.Version = new Version(1, 0, 0, 2);
            	hdr.Description = "Alert Log - shows all triggered alerts for this symbol";
            	// Marks the indicator as not usable inside a paintbar.
            	hdr.CanBeUsedInPaintbar = false;

            	return hdr;
         	}
      	}
        public static IndicatorShowType ShowTypeREF
        {
            // Limits placement to the main price pane.
            get { return IndicatorShowType.OnlyOnMain; }
        }

        // Constructor ---------------------------------------------------------------------------
        public Ind_AlertLog() 
   		{
    		IndParamCollection pars = new  PRIRONOR.Charting.IndParamCollection();
            IndComboItem[] metodItems = new IndComboItem[]
            {
                new IndComboItem(Method_Top, "Top of Chart"),
                new IndComboItem(Method_Bot, "Bottom of Chart"),
                new IndComboItem(Method_AboveCandle, "Above Candle"),
                new IndComboItem(Method_BelowCandle, "Below Candle"),
            };
    		pars.Add( IndParamDef.NewCheckBoxParam( ID_TakeAlertColor, "Take Color From Alert Notify", 0) );
    		// metodItems supplies the four placement choices, keyed by the Method_ constants.
    		pars.Add( IndParamDef.NewComboBoxParam( ID_ShowMethod, "Show Alerts on", 1, metodItems ) );
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowCapsule, "Show capsule", 1));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowPricePoint, "Show price point", 1));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_ShowLine, "Show connecting line", 1));

            // A blank misc row, a left-aligned caption and another blank row form a visual heading
            // for the alert-type checkboxes; all three share ID_Skip.
            pars.Add(IndParamDef.NewMiscParam(ID_Skip));
            pars.Add(IndParamDef.NewLabel(ID_Skip, "Include the following alerts", ContentAlignment.MiddleLeft));
            pars.Add(IndParamDef.NewMiscParam(ID_Skip));

            // Each alert-type checkbox passes an explicitly typed null bool? as its fourth
            // argument, which fixes the overload that takes a nullable flag.
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertPricePoint, "Price Point", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertPriceCrossing, "Price Crossing", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertPriceMoving, "Price Moving", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertNewHighLow, "New High/Low", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertTrailingStop, "Trailing Stop", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertCrossDailyRangePoint, "Cross Range Point", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertCrossPivotPoint, "Cross Pivot Point", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertVolume, "Volume", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertTradeSize, "Trade Size", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertNews, "News", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertTrendline, "Trendline Cross", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertScanPaintbar, "Scan / Paintbar", 1, (bool?)null));
            pars.Add(IndParamDef.NewCheckBoxParam(ID_AlertTradeFill, "Trade Fill", 1, (bool?)null));

            pars.Add( IndParamDef.NewStringParam( ID_Filter, "Desc. Filter", "", "123456789012345" ) );
            // ExpressionHelpText is a field initialiser, so it already holds its text when the
            // constructor body reads it here.
            pars[ID_Filter].StretchAcross = true;
            pars[ID_Filter].HelpText = ExpressionHelpText;
            // Color.Empty is the starting value of the line colour.
            pars.Add(IndParamDef.NewColorParam( ID_ColorLine, "Color", Color.Empty, false));

            // These two standard entries are looked up by id rather than added here and are hidden
            // from the parameter editor.
            pars[IndParamDef.ID_AdjustScale].HideParam = true;
            pars[IndParamDef.ID_ShowCurrentValue].HideParam = true;

    		this.ParamDefinitions = pars;

            // this is for the text line under the parameters row
            ValueToShow = new double[0];
            // Zero-length arrays leave the value line under the parameters row with nothing to
            // show.
            ColorForValueToShow = new int[0];
   		}
      	
        public override string LongNameWithParams
      	{
            // Only the header name is formatted, and each read builds a new header through
            // CurrentIndFileHeaderREF.
            get { return string.Format("{0}", CurrentIndFileHeaderREF.Name); }
      	}
      	public override string ShortNameWithParams
      	{
            get { return string.Format( "^^ALog"); }
      	}
      	public override string ParamsString(CultureInfo culture = null)
      	{
        	// Returns an empty string, so the indicator has no parameter text to display.
        	return "";
      	}



        //-------------------------------
        protected override void SetValues()
      	{
   		}

   		// clear the state so the indicator will rebuid the whole thing off new Recalculate in cases of errors, etc.
   		public override void ClearState()
        {
   		}
        protected override void RestoreState()
        {
        }
        protected override void SaveState()
        {
        }
        public override int BarsNeededForAccurateValue()
        {
            // Asks for ten bars of history before values count as accurate.
            return 10;   // extra for variability
        }

        /// <summary>
        /// HTML-formatted help shown for the description filter; inside this verbatim string,
        /// doubled quotes produce literal quote marks.
        /// </summary>
        private string ExpressionHelpText = @"
The filter expression can use <b>and</b>, <b>or</b> and <b>not</b> logical operators, 
as well as wildcards and parentheses.<BR>
<center><table><tr><td>
<b>*</b> - means zero or more letters<br>
<b>+</b> - means one or more letters<br>
<b>?</b> - means exactly one letter
<td></tr></table></center>
<br>
<b>Example:</b> volume <b>and</b> (up <b>or</b> down*)<BR><BR>
To match a phrase it should be put in quotes: ""like this"".
";
   		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
  		{
  		}



        public bool NeedReset = true;
        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
        }


        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // nothing
        }
  	}   //---
}
