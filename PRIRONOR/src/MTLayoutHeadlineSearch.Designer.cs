using System;
using System.Collections.Generic;
using System.ComponentModel;
using PRIRONOR.Config;

namespace PRIRONOR
{
    [Serializable()]
    public class MTLayoutHeadlineSearch : MTLayoutBase
    {
        [DefaultValue(0)]
        public int SelectedTab = 0;

        [DefaultValue(30)]
        public int SearchMaxPages1 {get;set;} = 30;

        [DefaultValue(30)]
        public int SearchMaxPages2 { get; set; } = 30;

        [DefaultValue(30)]
        public int SearchMaxPages4 { get; set; } = 30;

        public bool ParamNASDAQ { get; set; } = true;
        public bool ParamNYSE { get; set; } = true;
        public bool ParamAMEX { get; set; } = true;

        public int ParamMaxSymbols { get; set; } = 1200;
        public decimal ParamMinPrice { get; set; } = 0.01M;
        public decimal ParamMaxPrice { get; set; } = 100000;

        public MTLayoutHeadlineSearch() : base()
        { }

        public MTLayoutHeadlineSearch(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        public float FontSizeIncrease {get;set;}

        public string SearchURL1 { get; set; }
        public string SearchText1 { get; set; }
        public string SearchURLHistory1 { get; set; }

        public string SearchURL2 { get; set; }
        public string SearchURLHistory2 { get; set; }

        public string SearchURL4 { get; set; }
        public string SearchURLHistory4 { get; set; }

        public DateTime ParamDate {get;set;}
        public string ParamTargetPortID { get; set; }

        public string LoginID2 { get; set; }
        public string LoginID4 { get; set; }
        public string LoginID3 { get; set; }
        public string LoginPassword2 { get; set; }
        public string LoginPassword4 { get; set; }
        public string LoginPassword3 { get; set; }

        public double filingsSplitRatio1 { get; set; }
        public double filingsSplitRatio2 { get; set; }
        public double filingsSplitRatio3 { get; set; }

        public bool filingsSplitResultsOnRight { get; set; }

        [ DefaultValue(150)]
        public int BrowserAutoScrollUnits
        {
            get; set;
        } = 150;

    }
}
