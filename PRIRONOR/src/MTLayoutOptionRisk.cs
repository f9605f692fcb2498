/*
 * Holds the serializable settings of an option risk view: streaming and display options, the
 * underlying symbol, option positions, price range, the volatility and date line sets, pricing
 * inputs and legend placement. An instance either starts empty or copies shared base settings, and
 * VersionUpdateLayout re-checks the streamer ID.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace PRIRONOR
{
    [Serializable]
    public class MTLayoutOptionRisk : MTLayoutTradeBase
    {
        /// <summary>
        /// The DefaultValue attributes mirror each initializer, so serializers that honor
        /// DefaultValueAttribute see these values as the defaults.
        /// </summary>
        [DefaultValue(30)]
        public int StreamRefreshInterval = 30;

        [DefaultValue(true)]
        public bool ShowLevelI = true;

        [DefaultValue(0)]
        public float FontSizeIncrease = 0;

        [DefaultValue("DEFAULT")]
        public string ColorSetID = "DEFAULT";

        public String UnderlyingSymbol = null;
        public int SplitPosition = 0;

        public List<OptionRiskInfo> Opt = null;
        public double PriceRadius = 0;
        public double SpotPrice = 0;

        public OptLineDefinition[] VolLines = null;       // Volatility adder lines
        public OptLineDefinition[] DateLines = null;      // Date lines

        public ColumnView CurrentView;

        public String StreamerID;
        public string StepBy;
        public double Volatility;
        public DateTime LineDate;

        public double ZeroRiskRate;
        public double Yield;
        public int SelectedLine;

        private bool _quotesActive = true;
        [DefaultValue(true)]
        public bool QuotesActive
        {
            get { return _quotesActive; }
            set { _quotesActive = value; }
        }

        public ChartBoxPos LegendPos;
        public OPTRISKViewEnum ViewOptions = OPTRISKViewEnum.All;


        public MTLayoutOptionRisk()
        {
        }


        /// <summary>
        /// Fields declared in this class already hold their initializers when CopyTo fills in the
        /// shared base settings.
        /// </summary>
        public MTLayoutOptionRisk(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        public override void VersionUpdateLayout()
        {
            StreamerID = StreamerSystem.ValidateStreamerID(StreamerID, false);

        }

    }
}
