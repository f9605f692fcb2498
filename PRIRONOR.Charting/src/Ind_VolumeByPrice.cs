/*
 * Declares the historical and intraday variants of the Volume by Price indicator. Each variant
 * supplies only its header and its parameter set, while the calculation and drawing are inherited
 * from Ind_VolumeByPriceDetailed. Both constructors set IsDetailed to false, build an
 * IndParamCollection and assign it to ParamDefinitions. Only after that do they adjust individual
 * parameters by key, because those lookups go through the assigned collection. Both size the
 * display arrays to four slots to line up with the four ValueNames, and both ask for tick data.
 * The historical variant offers calendar periods and a Based On selector, while the intraday
 * variant offers a period list, session coloring and different defaults.
 */
namespace PRIRONOR.Charting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Drawing2D;
    using PRIRONOR.Shared;
    using PRIRONOR.StoredData;
    using PRIRONOR.Util;
    using Steema.TeeChart.Drawing;
    using Steema.TeeChart.Styles;

    /// <summary>
    /// The historical variant offers periods from yearly down to the visible range, and its header
    /// marks it as usable in a paintbar.
    /// </summary>
    [Serializable]
    public class Ind_VolumeByPriceHist : Ind_VolumeByPriceDetailed
    {
        /// <summary>
        /// Both variants share Name and ShortName, so only ID and CompiledType tell them apart.
        /// </summary>
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // The four value names line up with the four-slot ValueToShow and
                // ColorForValueToShow arrays sized in the constructor.
                return new IndFileHeader
                {
                    ID = "VolumeByPriceHist",
                    Name = "Volume by Price",
                    ShortName = "VbP",
                    CompiledType = typeof(Ind_VolumeByPriceHist),
                    Version = new Version(1, 0, 0, 0),
                    Description = "Volume by Price - shows the amount of volume for every price range in the day or some historical period.",
                    MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:volume_by_price&gclid=CJbbloXawcUCFQsvaQoduw0AFA",
                    CanBeUsedInPaintbar = true,
                    ValueNames = new List<string>
                    {
                        "TopRange",
                        "BotRange",
                        "Mid",
                        "POC"
                    }
                };
            }
        }

        /// <summary>
        /// The System.ComponentModel attributes hide this property from property browsers and from
        /// designer serialization. Returning HistOnly marks this variant as historical-only.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new static IndicatorHistOrIntraday HistOrIntraREF
        {
            [System.Diagnostics.DebuggerStepThrough]            
            get
            {
                return IndicatorHistOrIntraday.HistOnly;
            }
        }

        public Ind_VolumeByPriceHist()
        {
            IsDetailed = false;
            IndParamCollection temp = new IndParamCollection();
            // These integer keys and labels match the ones in the intraday variant, though some
            // defaults differ. For example, key 9 defaults to 0 here and to 1 there.
            temp.Add(IndParamDef.NewCheckBoxParam(9, "", 0, null));
            // Price increment runs from 0.00000001 to 1000 with a default of 0.1 and a step of
            // 0.01. The bar count runs from 2 to 200 with a default of 30.
            temp.Add(IndParamDef.NewFloatSpinParam(2, "Price Increment", 0.00000001, 1000, 0.1, 0.01, "1000.00"));
            temp.Add(IndParamDef.NewIntegerSpinParam(1, "# of Bars", 2, 200, 30, 1, "300"));

            // Show on the right side defaults to off here and in the intraday variant.
            temp.Add(IndParamDef.NewCheckBoxParam(17,"Show on the right side", 0,null));            
            temp.Add(IndParamDef.NewMiscParam(15, 0d));

            // Each period item's value is its VbPPeriodType number, and its text comes from
            // EnumUtil.GetEnumString, so the labels follow the enum. Visible is the default
            // choice.
            IndComboItem[] periodvalues = 
            { 
                new IndComboItem((int)VbPPeriodType.Yearly, EnumUtil.GetEnumString(VbPPeriodType.Yearly)),
                new IndComboItem((int)VbPPeriodType.Quarterly, EnumUtil.GetEnumString(VbPPeriodType.Quarterly)),
                new IndComboItem((int)VbPPeriodType.OptExp, EnumUtil.GetEnumString(VbPPeriodType.OptExp)),
                new IndComboItem((int)VbPPeriodType.Monthly, EnumUtil.GetEnumString(VbPPeriodType.Monthly)),                    
                new IndComboItem((int)VbPPeriodType.Weekly, EnumUtil.GetEnumString(VbPPeriodType.Weekly)),                                    
                new IndComboItem((int)VbPPeriodType.Visible, EnumUtil.GetEnumString(VbPPeriodType.Visible))                    
            };                    
            temp.Add(IndParamDef.NewComboBoxParam(10,"Period", (int)VbPPeriodType.Visible,periodvalues, null));
            // Based On uses the inherited StandardBasedOnItems list, with item 0 as the default.
            // The intraday variant has no such selector.
            temp.Add(IndParamDef.NewComboBoxParam(11, "Based On", 0, StandardBasedOnItems,null));    
            temp.Add(IndParamDef.NewCheckBoxParam(7, "Extend Range", 0, null));
            // Range Point % and Width % each run from 1 to 100 and default to 70.
            temp.Add(IndParamDef.NewIntegerSpinParam(3, "Range Point %", 1, 100, 70, 1, "100"));                                        
            // Extend Mid defaults to on in both variants, while Extend Range and Extend POC
            // default to off.
            temp.Add(IndParamDef.NewCheckBoxParam(6, "Extend Mid", 1, null));                                    
            temp.Add(IndParamDef.NewCheckBoxParam(12, "Extend POC", 0, null));            
            temp.Add(IndParamDef.NewCheckBoxParam(4, "Last Period Only", 0, null));                        
            temp.Add(IndParamDef.NewCheckBoxParam(8, "Extend to Next Period", 0, null));                                    
            // Translucent defaults to on here but to off in the intraday variant.
            temp.Add(IndParamDef.NewCheckBoxParam(13, "Translucent", 1, null));                                                
            temp.Add(IndParamDef.NewIntegerSpinParam(20, "Width %", 1, 100, 70, 1, "100"));

            // Four color-shading entries for the bar, mid, range and POC highlights, defaulting to
            // gray, blue, yellow and blue. Their keys are inherited constants.
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_NonBidAskColor, "Bar", new MTColor(System.Drawing.Color.Gray), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_HighlightColor, "Mid", new MTColor(System.Drawing.Color.Blue), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_RangeHighlightColor, "Range", new MTColor(System.Drawing.Color.Yellow), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_POCHighlightColor, "POC", new MTColor(System.Drawing.Color.Blue), 45.0, true, false));
            
            this.ParamDefinitions = temp;

            // This lookup goes through the collection just assigned, so it has to come after that
            // assignment.
            this.ParamDefinitions[100002].HideParam = false;
            
            // Four display slots, one for each value name in the header.
            ValueToShow = new double[4];
            ColorForValueToShow = new int[4];

            // Tick data is requested in both variants.
            NeedsTickData = true;
        }
    }
    
    /// <summary>
    /// The intraday variant's header uses the ID "VolumeByPrice". It declares no HistOrIntraREF of
    /// its own, so it keeps the inherited one.
    /// </summary>
    [Serializable]
    public class Ind_VolumeByPriceIntraday : Ind_VolumeByPriceDetailed
    {
        public new static IndFileHeader CurrentIndFileHeaderREF
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return new IndFileHeader
                {
                    ID = "VolumeByPrice",
                    Name = "Volume by Price",
                    ShortName = "VbP",
                    CompiledType = typeof(Ind_VolumeByPriceIntraday),
                    Version = new Version(1, 0, 0, 0),
                    Description = "Volume by Price - shows the amount of volume for every price range in the day or some historical period.",
                    MoreInfoURL = "http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:volume_by_price&gclid=CJbbloXawcUCFQsvaQoduw0AFA",
                    CanBeUsedInPaintbar = true,
                    ValueNames = new List<string>
                    {
                        "TopRange",
                        "BotRange",
                        "Mid",
                        "POC"
                    }
                };
            }
        }

        public Ind_VolumeByPriceIntraday()
        {            
            IsDetailed = false;
            IndParamCollection temp = new IndParamCollection();
            
            temp.Add(IndParamDef.NewCheckBoxParam(17, "Show on the right side", 0, false));                        
            temp.Add(IndParamDef.NewMiscParam(15, 0d));            
            // Last Period Only defaults to on here but to off in the historical variant. Period
            // uses key 18 with the inherited PeriodValues list and default item 1, in place of the
            // historical key 10.
            temp.Add(IndParamDef.NewCheckBoxParam(4, "Last Period Only", 1, false));                                    
            temp.Add(IndParamDef.NewComboBoxParam(18, "Period", 1,PeriodValues, null));
            temp.Add(IndParamDef.NewMiscParam(15, 0d));
            temp.Add(IndParamDef.NewMiscParam(15, 0d));            

            // Key 9 has an empty label and defaults to 1 here, against 0 in the historical
            // variant.
            temp.Add(IndParamDef.NewCheckBoxParam(9, "", 1, null)); 
            temp.Add(IndParamDef.NewFloatSpinParam(2, "Price Increment", 0.00000001, 1000, 0.1, 0.01, "1000.00"));
            temp.Add(IndParamDef.NewIntegerSpinParam(1, "# of Bars", 2, 200, 30, 1, "300"));
            temp.Add(IndParamDef.NewCheckBoxParam(7, "Extend Range", 0, false));                        
            temp.Add(IndParamDef.NewIntegerSpinParam(3, "Range Point %", 1, 100, 70, 1, "100"));
            temp.Add(IndParamDef.NewCheckBoxParam(6, "Extend Mid", 1, false));            
            // Translucent defaults to off here, the reverse of the historical variant.
            temp.Add(IndParamDef.NewCheckBoxParam(13, "Translucent", 0, false));
            temp.Add(IndParamDef.NewCheckBoxParam(12, "Extend POC", 0, false));                        
            temp.Add(IndParamDef.NewIntegerSpinParam(20, "Width %", 1, 100, 70, 1, "100"));
            temp.Add(IndParamDef.NewCheckBoxParam(8, "Extend to Next Period", 0, false));            
            temp.Add(IndParamDef.NewMiscParam(15, 0d));

            // Each session-coloring item uses its period length in minutes as its value, with 0
            // meaning All. For example, choosing "1 hour" stores 60.
            IndComboItem[] sessionvalues = 
            { 
                new IndComboItem(0, "All"),
                new IndComboItem(15, "15 min"),
                new IndComboItem(30, "30 min"),
                new IndComboItem(60, "1 hour"),                    
                new IndComboItem(120, "2 hours"),
                new IndComboItem(180, "3 hours"),
                new IndComboItem(240, "4 hours")
            };           
            temp.Add(IndParamDef.NewMiscParam(15, 0d));
            temp.Add(IndParamDef.NewMiscParam(15, 0d));                            
            // The default of 0 selects All.
            temp.Add(IndParamDef.NewComboBoxParam(16, "Colored by session time period", 0, sessionvalues, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_NonBidAskColor, "Bar", new MTColor(System.Drawing.Color.Gray), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_HighlightColor, "Mid", new MTColor(System.Drawing.Color.Blue), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_RangeHighlightColor, "Range", new MTColor(System.Drawing.Color.Yellow), 45.0, true, false));
            temp.Add(IndParamDef.NewColorShadingParamNoCB(ID_POCHighlightColor, "POC", new MTColor(System.Drawing.Color.Blue), 45.0, true, false));            
            
            this.ParamDefinitions = temp;
            
            // Both lookups go through the assigned collection, so they must follow the assignment.
            // NoAlign is set only on the session-coloring combo.
            this.ParamDefinitions[100002].HideParam = false;
            this.ParamDefinitions[16].NoAlign = true;
            // Four slots, one for each value name in the header.
            ValueToShow = new double[4];
            ColorForValueToShow = new int[4];

            NeedsTickData = true;
        }
    }
}
