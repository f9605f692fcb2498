/*
 * Holds the persistent per-symbol market record: quotes, sizes, daily range, fundamentals, option
 * greeks, backfill dates and a few fixed-length text fields, all kept in one value struct plus
 * four char arrays. Most properties read or write the struct directly. The price setters also keep
 * up/down tick flags in SymbolFlags, and MinTickSize and CostMultiplier derive a default from the
 * symbol contract when nothing is stored. ToStream and FromStream write and read, in the same
 * order, the base symbol data, the marshalled struct bytes and then the four char arrays. Clear
 * resets either the intraday fields or the whole record.
 */
using System;
using System.IO;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.Globalization;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.InteropServices;

namespace PRIRONOR.StoredData
{
    public class SymbolPersistentData : MTSymbol
    {
        /// <summary>
        /// All numeric state lives in this struct; ToStream copies it into a
        /// SymbolPersistentDataStruct before marshalling, and FromStream copies the marshalled
        /// struct back into it, so fields added here must also exist in that struct and its CopyTo.
        /// </summary>
        protected SymbolPersistentDataStructNoPack _data;

        private const string OPTIONS_PENNY_SYMBOLS_ALL = "|1AAL|1ACIW|1ADP|1AEO|1AGCO|1AGI|1AKBA|1ALSK|1AMZN|1ARI|1ARMK|1BABA|1BAC|1BBD3|1BCOV|1BHVN|1BKNG|1BMO|1BXMT|1C|1CALA|1CCOI|1CFX|1CHTR|1CLH|1CMI|1CNC|1CNHI|1CRM|1CRWD|1CTVA|1CVLT|1CVX1|1DBX|1DHR|1DIS|1DISH|1DKNG|1DOV|1DTEA|1EBAY|1EBC|1ECPG|1EEM|1EIGI|1EMB|1ENVA|1EQX|1EWZ|1FB|1FBC|1FNV|1FXI|1GDX|1GE|1GEO|1GILD|1HASI|1HAYN|1HCC|1HHC|1HMTV|1HST|1HTZGQ|1HWM|1IBM|1ICLN|1INSP|1IRWD|1IRWD1|1ISBC|1J|1JAZZ|1KIM|1KSS|1MA|1MAS|1MGNI|1MOS|1MRK|1MRNA|1MS|1MSFT|1MTZ|1MXIM|1NEE|1NRG|1NUS|1NWG|1OTIS|1OUT|1PAAS|1PBR|1PFE1|1PH|1PHX|1PMT|1PRAA|1PRO|1PSXP|1PVG|1PVH|1QDEL|1RCL|1RFP|1RLJ|1RTX|1RXN|1SABR|1SIX|1SLB|1SPX|1SPY|1STL|1STRL|1SYNA|1TEL|1TLND|1TRP|1TSQ|1TUFN|1TWLO|1UNIT|1V|1VMW|1VRRM|1VRT|1WEC|1WORK|1WSC|1XLE|1ZTS|1ZVZZT|2AAPL|2ABBV|2ABMD|2ABNB|2ABT|2ACN|2ACWI|2ADBE|2ADM|2ADP|2AEM|2AGG|2AGI|2AGIO|2AIG|2AJG|2AJRD|2ALGN|2ALL|2ALLK|2ALLY|2ALXN|2AMCR1|2AMD|2AMED|2AMGN|2AMH|2AMT|2AMWL|2AMX|2AMZN|2AON|2AOS|2APA|2APLE|2APLS|2APPS|2APTV|2ARI|2ARMK|2ARWR|2ATH|2AVB|2AVD|2AVGO|2AVLR|2AVTR|2AVYA|2AWK|2AXP|2AXTA|2AZN|2BA|2BABA|2BAC|2BBIO|2BBY|2BDX|2BEN|2BERY|2BG|2BHC|2BHP|2BKR|2BLK|2BLMN|2BMY|2BNS|2BP|2BPMP|2BRKB|2BTEST|2BTG|2BTI|2BX|2BYND|2BZH|2C|2CAG|2CAH|2CAKE|2CARR|2CAT|2CB|2CBO|2CBOE|2CBRE|2CBX|2CCL|2CCXI|2CDK|2CERN|2CF|2CFG|2CHD|2CHE|2CHRW|2CHTR|2CINF|2CL|2CM|2CMCSA|2CME|2CMS|2CNC|2CNST|2COG|2COP|2COST|2CPRT|2CREE|2CRM|2CRWD|2CSCO|2CSII|2CSX|2CTVA|2CUBE|2CUZ|2CVLT|2CVS|2CVX|2CXO|2CYRX|2D|2DCI|2DD|2DE|2DELL|2DGX|2DHR|2DIA|2DIS|2DJX|2DKNG|2DOCU|2DOW|2DUK|2DVA|2DVN|2DVY|2DXCM|2EA|2EBAY|2ECL|2ED|2EEM|2EFA|2EFG|2EIDX|2EIX|2EMR|2EOG|2EPD|2EQH|2ET|2ETN|2EW|2EWC|2EWY|2EWZ|2EXC|2FAF|2FANG|2FAST|2FATE|2FB|2FE|2FIS|2FISV|2FMC|2FNF|2FOX|2FSM|2FTV1|2FUBO|2FXB|2GDRX|2GDX|2GDXJ|2GE|2GIL|2GILD|2GIS|2GL|2GLD|2GM|2GMS|2GOLD|2GOOG|2GOOGL|2GPN|2GS|2GSK|2GSX|2GWW|2HAE|2HAL|2HD|2HES|2HFC|2HIG|2HLT|2HON|2HP|2HPP|2HSY|2HTA|2HYG|2HYLN|2IBB|2IBM|2IBO|2IBP|2ICLN|2IEFA|2IEMG|2IEX|2IGM|2IJH|2IJJ|2IJK|2IJR|2IJS|2IJT|2INDA|2INTC|2IP|2IPOC|2IR|2IRWD1|2ITW|2IVE|2IVW|2IWM|2IWP|2IYR|2JBHT|2JEF|2JETS|2JNJ|2JPM|2K|2KGC|2KL|2KLAC|2KMB|2KMI|2KO|2KR|2LAMR|2LDOS|2LHCG|2LHX|2LIN|2LLY|2LMND|2LMT|2LOW|2LULU|2LUV|2MA|2MCD|2MCK|2MDT|2MDY|2MET|2MGA|2MGNI|2MKC|2MMM|2MO|2MOH|2MOS|2MP|2MPC|2MPLX|2MPWR|2MRK|2MRO|2MS|2MSFT|2MSI|2MTCH|2MUR|2NBIX|2NCLH|2NDX|2NEE|2NEM|2NET|2NFLX|2NI|2NKE|2NKLA|2NMRK|2NOW|2NSC|2NTNX|2NTR|2NUE|2NVAX|2NVDA|2NVTA|2NWL|2O|2OKE|2OKTA|2ONB|2ORCL|2OTEX|2OTIS|2OUT|2OXY|2PANW|2PAYX|2PCAR|2PD|2PDD|2PEG|2PEN|2PEP|2PFE|2PFE1|2PFSI|2PG|2PGR|2PHG|2PKG|2PLNT|2PLTR|2PM|2PNC|2PPD|2PPG|2PPL|2PRU|2PSX|2PTCT|2PTON|2PWR|2PXD|2PYPL|2QCOM|2QQQ|2RCL|2RDN|2REGN|2REXR|2RF|2RFP|2RGLD|2RIO|2RJF|2RNG|2ROKU|2ROP|2RTX|2RUT|2SBE|2SBUX|2SCHW|2SCL|2SE|2SHW|2SILK|2SIX|2SLAB|2SLB|2SLV|2SNAP|2SNOW|2SNY|2SO|2SPG|2SPGI|2SPLK|2SPLV|2SPOT|2SPX|2SPY|2SRE|2SSRM|2STAG|2STOK|2STT|2SU|2SUI|2SUN|2SWCH|2SYF|2SYK|2SYY|2T|2TD|2TDOC|2TECH|2TFC|2TGT|2TLT|2TMUS|2TOT|2TRP|2TRU|2TSLA|2TSM|2TSN|2TSQ|2TT|2TTD|2TVTX|2TWLO|2TWST|2TWTR|2TXG|2TXN|2U|2UAA|2UAL|2UBER|2UDR|2UL|2UNH|2UNP|2UPS|2URI|2USB|2UTHR|2V|2VAC|2VALE|2VB|2VER1|2VEU|2VFF|2VIAC|2VICI|2VIX|2VLO|2VMW|2VNQ|2VO|2VOD|2VRM|2VTR|2VTRS|2VWO|2VZ|2WBA|2WDAY|2WELL|2WEX|2WFC|2WM|2WMB|2WMS|2WMT|2WPC|2WPM|2WSC|2WST|2WYNN|2XBI|2XEL|2XL|2XLE|2XLF|2XLK|2XLU|2XLV|2XLY|2XOM|2XOP|2XRX|2XSP|2YUM|2YUMC|2Z|2ZBH|2ZG|2ZI|2ZLAB|2ZM|2ZNGA|2ZTEST|2ZVV|2ZVZZT|2ZWZZT|2ZXZZT|3SPX|3XSP|4DJX|4MXEA|4MXEF|4NDX|4NDXP|4OEX|4RUT|4SPX|4XEO|4XSP|5DJX0|5DJX1|5DJX2|5DJX3|5DJX4|5DJX5|5DJX6|5DJX7|5DJX8|5DJX9|5DJXA|5DJXB|5DJXC|5DJXD|5DJXE|5DJXF|5DJXG|5DJXH|5DJXI|5DJXJ|5DJXK|5DJXL|5DJXM|5DJXN|5DJXO|5DJXP|5DJXQ|5DJXR|5DJXS|5DJXT|5DJXU|5SPX1|5SPX2|5SPX5|5SPX8|5SPX9|5SPXB|5SPXC|5SPXE|5SPXF|5SPXI|5SPXK|5SPXL|5SPXM|5SPXQ|5SPXR|5XSP1|5XSP8|5XSPE|5XSPL|6SBK11|6SBK12|6SBK13|6SBK14|6SBK80|6SBK88|6SBK89|6SBKEE|6SBKEF|6SBKEG|6SBKLL|6SBKLM|6SBKLN|6SBN11|6SBN12|6SBN88|6SBN89|6SBNEE|6SBNEF|6SBNFF|6SBNLL|6SBNLM|6SBP11|6SBP13|6SBP15|6SBP80|6SBP88|6SBPEE|6SBPEG|6SBPLL|6SBPLN|6SBQ11|6SBQ88|6SBQEE|6SCA89|6SCAEG|6SCD11|6SCD88|6SCDEE|6SCDLL|6XBK11|6XBK12|6XBK13|6XBK80|6XBK88|6XBK89|6XBKEE|6XBKEF|6XBKEG|6XBKLL|6XBKLM|6XBKLN|6XBKLP|6XBN11|6XBN12|6XBN88|6XBN89|6XBNEE|6XBNEF|6XBNLL|6XBNLM|6XBP11|6XBP13|6XBP15|6XBP80|6XBP88|6XBPEE|6XBPEG|6XBPLL|6XBPLN|6XBQ11|6XBQ88|6XBQEE|6XBQLL|6XCA13|6XCA89|6XCAEG|6XCALM|6XCD11|6XCD88|6XCDEE|6XCDLL|IWM|QQQ|SPY|VIXW|XSP|ZBZX|ZVZZT|";
        private const string OPTIONS_PENNY_SYMBOLS_SUB3 = "|AA|AAL|AAL1|AAPL|ABBV|ABBV1|ABT|ACB|ACB1|ADBE|ADSK|AEO|AFRM|AG|AGNC|AHT|AIG|ALLY|AMAT|AMC|AMD|AMGN|AMLP|AMLP1|AMRN|AMZN|APA|APHA|APPS|APT|ASHR|ASO|ATER|ATOS|ATVI|AUPH|AUY|AXP|AYX|AZN|BA|BABA|BAC|BB|BBBY|BBD|BBD1|BBD2|BBD3|BBY|BEKE|BHC|BIDU|BIGC|BILI|BKKT|BKLN|BLNK|BMY|BMY1|BP|BRK.B|BRKB|BRZU|BRZU1|BSX|BTBT|BTEST|BUD|BX|BYND|C|CAT|CBAT|CBO|CBX|CC|CCJ|CCL|CGC|CHK|CHKA1|CHKAQ|CHNG|CHWY|CI|CI1|CIEN|CL|CLDR|CLDR1|CLF|CLF1|CLNE|CLVS|CMCSA|CNC|COF|COIN|COP|COST|COTY|CPNG|CPRI|CRBP|CRC|CRM|CRM2|CRON|CRSR|CRWD|CSCO|CSX|CTL|CVNA|CVS|CVS1|CVX|CVX1|CZR|DAL|DB|DBX|DD|DD1|DD2|DDD|DDOG|DE|DELL|DELL1|DHI|DHR|DIA|DIS|DIS1|DIS2|DISCA|DISH|DJX|DKNG|DLTR|DNN|DOCU|DOW|DUST|DUST1|DVN|EA|EBAY|EDU|EEM|EFA|EMB|EMR|ENPH|EOG|EPD|ERI|ERIC|ET|ET2|ETSY|EWJ|EWW|EWY|EWZ|EXAS|EXPE|EXPR|F|FANG|FAS|FB|FCEL|FCX|FDX|FEYE|FFIE|FISV|FISV1|FIT|FL|FSLR|FSLY|FSR|FTCH|FUBO|FUTU|FXI|GDX|GDXJ|GE|GE1|GGPI|GILD|GIS|GLD|GLW|GM|GME|GNUS|GNW|GOEV|GOLD|GOOS|GPRO|GPS|GRPN|GRPN1|GRUB|GRWG|GS|GSAT|GSX|HAL|HD|HES|HEXO|HEXO1|HL|HON|HON1|HON2|HPQ|HSBC|HTZ|HTZGQ|HYG|HYLN|IBB|IBM|IBO|IDEX|IEF|IGT|IGZ|INDA|INO|INTC|INTEQ|IQ|IRBT|IRNT|ITCI|ITUB|ITUB1|IVR|IWM|IYR|JBLU|JCPNQ|JD|JETS|JKS|JMIA|JNJ|JNPR|JNUG|JNUG1|JNUG2|JPM|JWN|KGC|KHC|KMI|KNDI|KO|KODK|KR|KRE|KSS|KWEB|LAZR|LB|LI|LK|LKNCY|LLY|LOW|LQD|LRCX|LULU|LUMN|LUV|LVS|LYFT|LYV|M|MA|MAR|MARA|MCD|MCHP|MCK|MDLZ|MDRIQ|MDT|MET|META|MGM|MMAT|MMM|MNK|MNKKQ|MO|MOMO|MOS|MPC|MRK|MRNA|MRO|MRVL|MS|MS1|MSFT|MT|MTCH|MTCH1|MU|MVIS|MYL|NAK|NAT|NCLH|NEM|NEM1|NET|NFLX|NIO|NKE|NKLA|NLOK|NLOK1|NLY|NNDM|NOK|NRZ|NTAP|NTNX|NUE|NUGT|NUGT1|NVAX|NVDA|NVST|NXPI|OIH|OIH1|OKTA|OPEN|OPK|ORCL|OSTK|OSTK1|OXY|OXY1|OXY2|PAAS|PAAS1|PANW|PBR|PCG|PDD|PENN|PEP|PFE|PFE1|PG|PINS|PLAY|PLTR|PLUG|PM|PROG|PSTH|PTON|PYPL|QCOM|QQQ|QRTA1|QRTEA|RAD|RAD1|RCL|RIDE|RIG|RIOT|RIVN|RKT|ROKU|ROOT|RRC|RSX|RTX|RTX1|RTX2|RTX3|RUN|SABR|SAVA|SAVE|SBE|SBUX|SCHW|SCHW1|SDC|SDS|SE|SENS|SFIX|SHAK|SKLZ|SKT|SLB|SLV|SMH|SNAP|SO|SOLO|SONO|SOXL|SPCE|SPG|SPLK|SPWR|SPWR1|SPXL|SPXS|SPXU|SPY|SQ|SQQQ|SQQQ1|SQQQ2|SRNE|STX|SVXY|SVXY1|SWKS|SWN|SWN1|T|TAL|TBT|TCOM|TDOC|TDOC1|TECK|TEVA|TGT|TIF|TIGR|TJX|TLRY|TLT|TME|TMUS|TMUS1|TNA|TQQQ|TRIP|TSLA|TSM|TSN|TTD|TWLO|TWTR|TXN|TZA|TZA1|U|UAA|UAL|UBER|UCO|UCO1|UNG|UNH|UNP|UPS|UPST|URI|USB|USO|USO1|UUP|UVXY|UVXY2|UWMC|V|VALE|VIAC|VIAC2|VLO|VNQ|VOD|VTRS|VXRT|VXX|VZ|WBA|WDAY|WDC|WFC|WKHS|WLL|WMB|WMT|WORK|WPM|WYNN|X|XBI|XLB|XLE|XLF|XLI|XLK|XLNX|XLP|XLU|XLV|XLY|XME|XOM|XOP|XOP1|XPEV|XRT|YETI|Z|ZM|ZNGA|ZS|ZWZZT|ZXZZT|";

        /// <summary>
        /// Fixed-size, NUL-padded text buffers sized by the constructors; their lengths also fix
        /// how many chars ToStream writes and FromStream reads, so resizing one changes the stream
        /// layout.
        /// </summary>
        private char[] _companyname;
        private char[] _exchange;
        private char[] _timeframeID;
        private char[] _defaultTimeframeID;

        /// <summary>
        /// Last also drives the bid and ask tick flags, but only on a side whose quote is zero, so
        /// a symbol with no quotes still shows up/down ticks from trades.
        /// </summary>
        public double Last {
            get { return _data.Last; }
            set {
                // The comparisons below need the old Last, so the flags are set before the new
                // value is stored at the end.
                if (_data.Last != value)
                {
                    if (_data.Bid == 0)
                    {
                        // Up is set only if the old price was non-zero and down only if the new
                        // price is non-zero. For example 0 to 5 and 5 to 0 both leave the flags
                        // unchanged, while 5 to 5.5 sets BidChange_Up and clears BidChange_Down.
                        if ((value > _data.Last) && (_data.Last != 0))
                            _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.BidChange_Down) | SymbolDataFlag.BidChange_Up;
                        else if ((value < _data.Last) && (value != 0))
                            _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.BidChange_Up) | SymbolDataFlag.BidChange_Down;
                    }
                    if (_data.Ask == 0)
                    {
                        if ((value > _data.Last) && (_data.Last != 0))
                            _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.AskChange_Down) | SymbolDataFlag.AskChange_Up;
                        else if ((value < _data.Last) && (value != 0))
                            _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.AskChange_Up) | SymbolDataFlag.AskChange_Down;
                    }
                }
                // Stored even when unchanged; only the flag updates are skipped for an equal
                // value.
                _data.Last = value;
            }
        }
        public double Bid
        {
            get { return _data.Bid; }
            set
            {
                // Same tick rule as Last: 10 to 10.5 sets BidChange_Up and clears BidChange_Down,
                // 10 to 9.9 does the reverse, and a change from or to 0 leaves the flags as they
                // were.
                if (_data.Bid != value)
                {
                    if ((value > _data.Bid) && (_data.Bid != 0))
                        _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.BidChange_Down) | SymbolDataFlag.BidChange_Up;
                    else if ((value < _data.Bid) && (value != 0))
                        _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.BidChange_Up) | SymbolDataFlag.BidChange_Down;
                    _data.Bid = value;
                }
            }
        }
        public double Ask
        {
            get { return _data.Ask; }
            set {
                // Mirrors the Bid setter using the AskChange flags.
                if (_data.Ask != value)
                {
                    if ((value > _data.Ask) && (_data.Ask != 0))
                        _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.AskChange_Down) | SymbolDataFlag.AskChange_Up;
                    else if ((value < _data.Ask) && (value != 0))
                        _data.SymbolFlags = (_data.SymbolFlags & ~SymbolDataFlag.AskChange_Up) | SymbolDataFlag.AskChange_Down;
                    _data.Ask = value;
                }
            }
        }
        public char BidExch
        {
            get { return _data.BidExch; }
            set { _data.BidExch = value; }
        }
        public char AskExch
        {
            get { return _data.AskExch; }
            set { _data.AskExch = value; }
        }

        /// <summary>
        /// Maps the stored exchange char to its code through MTUtil each time it is read.
        /// </summary>
        public string BidExchCode
        {
            get { return MTUtil.ExchangeGetCode(_data.BidExch); }
        }

        public string AskExchCode
        {
            get { return MTUtil.ExchangeGetCode(_data.AskExch); }
        }

        /// <summary>
        /// Stored as raw ticks. The DateTime constructor throws for ticks outside its range, so a
        /// corrupt stored value is logged and read back as DateTime(0) rather than thrown to the
        /// caller.
        /// </summary>
        public DateTime TimeStamp
        {
            
            get
            {
                try
                {
                    return new DateTime(_data.TimeStampTicks);
                }
                catch (Exception e)
                {
                    if (MTLogging.Level(0))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format("Bad Timestamp: {0}", _data.TimeStampTicks), null, e);
                }
                return new DateTime(0);
            }
            set
            {
                _data.TimeStampTicks = value.Ticks;
            }
        }
        public DateTime ExDivDate
        {
            get
            {
                try
                {
                    return new DateTime(_data.ExDivDateTicks);
                }
                catch (Exception e)
                {
                    if (MTLogging.Level(0))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format("Bad Timestamp: {0}", _data.ExDivDateTicks), null, e);
                }
                return new DateTime(0);
            }
            set
            {
                // Only the date part is kept, so a value at 14:30 is stored as midnight of the
                // same day.
                _data.ExDivDateTicks = value.Date.Ticks;
            }
        }
        /// <summary>
        /// Backed by VolumeDouble, not the struct's long Volume, which FromStream only uses to
        /// convert older records.
        /// </summary>
        public double Volume
        {
            get { return _data.VolumeDouble; }
            set { _data.VolumeDouble = value; }
        }
        public double High
        {
            get { return _data.High; }
            set { _data.High = value; }
        }
        public double Low
        {
            get { return _data.Low; }
            set { _data.Low = value; }
        }
        public float BidSize
        {
            get { return _data.BidSize; }
            set { _data.BidSize = value; }
        }
        public float AskSize
        {
            get { return _data.AskSize; }
            set { _data.AskSize = value; }
        }
        public float LastVol
        {
            get { return _data.LastVol; }
            set { _data.LastVol = value; }
        }
        public int NumTrades
        {
            get { return _data.NumTrades; }
            set { _data.NumTrades = value; }
        }
        public double Volatility
        {
            get { return _data.Volatility; }
            set { _data.Volatility = value; }
        }
        public char ExchangeChar
        {
            get { return _data.ExchangeChar; }
            set
            {
                _data.ExchangeChar = value;
            }
        }
        public bool Marginable
        {
            get { return _data.Marginable; }

            set
            {
                _data.Marginable = value;
            }
        }
        public ShortableEnum Shortable
        {
            get { return _data.Shortable; }

            set
            {
                _data.Shortable = value;
            }
        }

        /// <summary>
        /// Raw stored previous close, with no adjustment applied.
        /// </summary>
        public double PrevCloseRaw
        {
            get { return _data.PrevClose; }
            set { _data.PrevClose = value; }
        }
        public double Open
        {
            get { return _data.Open; }
            set { _data.Open = value; }
        }
        public double AvgVol
        {
            get { return _data.AvgVol; }
            set { _data.AvgVol = value; }
        }
        public double Low52
        {
            get { return _data.Low52; }
            set { _data.Low52 = value; }
        }
        public double High52
        {
            get { return _data.High52; }
            set { _data.High52 = value; }
        }
        public double PE
        {
            get { return _data.PE; }
            set { _data.PE = value; }
        }
        public double Earnings
        {
            get { return _data.Earnings; }
            set { _data.Earnings = value; }
        }
        public double NAV
        {
            get { return _data.NAV; }
            set { _data.NAV = value; }
        }
        public double Dividend
        {
            get { return _data.Dividend; }
            set { _data.Dividend = value; }
        }
        public double Yield
        {
            get { return _data.Yield; }
            set { _data.Yield = value; }
        }

        public long FloatShares
        {
            get { return _data.FloatShares; }
            set { _data.FloatShares = value; }
        }

        /// <summary>
        /// Down is checked first, so if both flags were ever set through SymbolFlags directly, 'D'
        /// is returned; ' ' means no change has been recorded.
        /// </summary>
        public char BidTick
        {
            get
            {
                if ((SymbolFlags & SymbolDataFlag.BidChange_Down) != 0) return 'D';
                else if ((SymbolFlags & SymbolDataFlag.BidChange_Up) != 0) return 'U';
                else return ' ';
            }
        }

        public char AskTick
        {
            get
            {
                if ((SymbolFlags & SymbolDataFlag.AskChange_Down) != 0) return 'D';
                else if ((SymbolFlags & SymbolDataFlag.AskChange_Up) != 0) return 'U';
                else return ' ';
            }
        }

        public long MarketCap
        {
            get { return _data.MarketCap; }
            set { _data.MarketCap = value; }
        }

        public long SharesOutstanding
        {
            get { return _data.SharesOutstanding; }
            set { _data.SharesOutstanding = value; }
        }

        /// <summary>
        /// A stored non-zero value always wins; otherwise a default is computed on every read from
        /// the symbol contract and the current Last, and it is not written back, so it follows
        /// price changes.
        /// </summary>
        public float MinTickSize
        {
            get
            {
                if (_data.MinTickSize == 0.0)
                {
                    // Default for normal shares below $1 is $0.0001
                    float MinTick = 0.01f;

                    // Parses the symbol on each call to get its type, exchange and root.
                    MTSymbolContract SymbolContract = new MTSymbolContract(Symbol);

                    switch (SymbolContract.SymbolType)
                    {
                        case SymbolType.Stock:
                        case SymbolType.Index:
                        case SymbolType.Bond:
                        {
                            // An empty exchange is treated the same as "US": for example Last 0.50
                            // gives 0.0001, while Last 0 or 1.20 keeps 0.01.
                            if (String.IsNullOrWhiteSpace(SymbolContract.Exchange) || (SymbolContract.Exchange == "US"))
                            {
                                if ((Last < 1) && (Last != 0))
                                    MinTick = 0.0001f;
                            }
                            else
                            {
                                // Exchanges not listed keep the 0.01 default.
                                switch (SymbolContract.Exchange)
                                {
                                    case "BIT":
                                    case "MI":
                                    case "MTA":
                                    case "ITA":
                                        {
                                            // A zero Last keeps 0.01; otherwise the bands are
                                            // inclusive upper bounds, so 3.00 gives 0.002 and
                                            // exactly 10 gives 0.005.
                                            if (Last == 0) { }
                                            else if (Last <= 0.5)
                                                MinTick = 0.0001f;
                                            else if (Last <= 1)
                                                MinTick = 0.0005f;
                                            else if (Last <= 2)
                                                MinTick = 0.001f;
                                            else if (Last <= 5)
                                                MinTick = 0.002f;
                                            else if (Last <= 10)
                                                MinTick = 0.005f;
                                            else if (Last <= 50)
                                                MinTick = 0.01f;
                                            else if (Last <= 100)
                                                MinTick = 0.05f;
                                            else
                                                MinTick = 0.1f;
                                        }
                                        break;
                                    case "ASX":
                                        {
                                            // For example 0.05 gives 0.001, 1.50 gives 0.005 and
                                            // 2.50 gives 0.01.
                                            if (Last == 0) { }
                                            else if (Last <= 0.1)
                                                MinTick = 0.001f;
                                            else if (Last <= 2)
                                                MinTick = 0.005f;
                                            else
                                                MinTick = 0.01f;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                        case SymbolType.Future:
                            {
                                // Matched on the contract's root symbol; any root not listed falls
                                // to 0.001.
                                switch (SymbolContract.Symbol)
                                {
                                    case "E7":
                                        MinTick = 0.0001f;
                                        break;
                                    case "TF":
                                        MinTick = 0.1f;
                                        break;
                                    case "ES":
                                    case "MES":
                                    case "NQ":
                                    case "MNQ":
                                        MinTick = 0.25f;
                                        break;
                                    case "DAX":
                                        MinTick = 0.5f;
                                        break;
                                    case "YM":
                                    case "MYM":
                                        MinTick = 1.0f;
                                        break;
                                    case "ZN":
                                        // 0.015625 is 1/64.
                                        MinTick = 0.015625f;
                                        break;
                                    case "ZS":
                                        MinTick = 0.25f;
                                        break;
                                    case "ZL":
                                        MinTick = 0.01f;
                                        break;
                                    default:
                                        MinTick = 0.001f;
                                        break;
                                }
                            }
                            break;
                        // Options keep the 0.01 default.
                        case SymbolType.Option:
                            break;
                        // Cash is the forex type.
                        case SymbolType.Crypto:
                        // Symbol types without a case here keep the 0.01 default.
                        case SymbolType.Cash:
                            MinTick = 0.00001f;
                            break;
                    }
                    return MinTick;
                }
                else
                    return _data.MinTickSize;
            }
            set { _data.MinTickSize = value; }
        }
        /// <summary>
        /// Number of decimals in the effective MinTickSize, which may be a computed default.
        /// </summary>
        public int NumDigits
        {
            get
            {
                // Invariant culture keeps '.' as the separator and the format drops trailing
                // zeros. For example 0.0001 gives "0.0001", so the result is 6 - 1 - 1 = 4, while
                // a tick of 1 gives "1" and returns 0.
                string mT = MinTickSize.ToString("0.##########", CultureInfo.InvariantCulture);
                int dec = mT.IndexOf('.');
                if (dec < 0)
                    return 0;
                else return mT.Length - dec - 1;
            }
        }

        /// <summary>
        /// Whole multipliers are stored as themselves. Fractions are stored as negative thousandths
        /// in the int field, for example 0.5 as -500, which reads back as -500 / -1000 = 0.5.
        /// </summary>
        public double CostMultiplier
        {
            get
            {
                // Zero means nothing is stored yet, so it is derived from the symbol. If the
                // contract also gives 0, the field stays 0 and the derivation repeats on the next
                // read.
                if (_data.CostMultiplier == 0)
                {
                    // Calculate the CM correctly now since we know the Symbol
                    double d_CM = 1.0;
                    // Only futures, options and cash ask the contract; every other type, or an
                    // empty symbol, gets 1.0.
                    switch (MTSymbolContract.GetSymbolType(Symbol))
                    {
                        case SymbolType.Future:
                        case SymbolType.Option:
                        case SymbolType.Cash:
                            if (!String.IsNullOrWhiteSpace(Symbol))
                            {
                                MTSymbolContract sym = new MTSymbolContract(Symbol);
                                d_CM = sym.CostMultiplier;
                            }
                            break;
                    }
                    // 0 or whole values of at least 1 are written as is. A fractional contract
                    // multiplier is written as negative thousandths, as the setter does.
                    // CompareExchange writes only if the field is still 0, so a value set
                    // by another thread in the meantime is not overwritten.
                    if (d_CM == 0 || d_CM >= 1.0)
                        Interlocked.CompareExchange(ref _data.CostMultiplier, (int)d_CM, 0);
                    else
                        Interlocked.CompareExchange(ref _data.CostMultiplier, (int)(d_CM * -1000.0), 0);
                }
                // A negative stored value marks the thousandths encoding; the cast to int in the
                // stores truncates, so only three decimals survive.
                if (_data.CostMultiplier < 0)
                {
                    // Second decimal place for small multipliers
                    return ((double)_data.CostMultiplier) / (-1000.0);
                }
                else
                    return _data.CostMultiplier;
            }
            // The setter sends 1.0 itself through the thousandths path as -1000, which the getter
            // still reads back as 1.
            set
            {
                double d_CM = (double)value;
                if (d_CM == 0 || d_CM > 1.0)
                    _data.CostMultiplier = (int)value;
                else
                    _data.CostMultiplier = (int)(value * -1000.0);
            }
        }
        public long PreviousVolume
        {
            get { return _data.PreviousVolume; }
            set { _data.PreviousVolume = value; }
        }

        public char UPC
        {
            get { return _data.UPC; }
            set { _data.UPC = value; }
        }

        public double OpenInterest
        {
            get { return _data.OpenInterest; }
            set { _data.OpenInterest = value; }
        }

        public double TimeValue
        {
            get { return _data.TimeValue; }
            set { _data.TimeValue = value; }
        }
        /// <summary>
        /// Not part of the struct, so it is not written by ToStream or restored by FromStream;
        /// Clear resets it.
        /// </summary>
        public double TimeValuePT
        {
            get;
            set;
        }
        public int DaysToExpiration
        {
            get { return _data.DaysToExpiration; }
            set { _data.DaysToExpiration = value; }
        }


        public double Delta
        {
            get { return _data.Delta; }
            set { _data.Delta = value; }
        }

        public double Gamma
        {
            get { return _data.Gamma; }
            set { _data.Gamma = value; }
        }
        public double Theta
        {
            get { return _data.Theta; }
            set { _data.Theta = value; }
        }
        public double Vega
        {
            get { return _data.Vega; }
            set { _data.Vega = value; }
        }
        public double Rho
        {
            get { return _data.Rho; }
            set { _data.Rho = value; }
        }

        public double IntrinsicValue
        {
            get { return _data.IntrinsicValue; }
            set { _data.IntrinsicValue = value; }
        }

        public float VWAP
        {
            get { return _data.VWAP; }
            set { _data.VWAP = value; }
        }

        /// <summary>
        /// Same ticks storage and fallback to DateTime(0) as TimeStamp.
        /// </summary>
        public DateTime LastBackfillDataDate
        {
            get
            {
                try
                {
                    return new DateTime(_data.LastBackfillDataDate);
                }
                catch (Exception e)
                {
                    if (MTLogging.Level(0))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format("Bad LastBackfillDataDate: {0}", _data.LastBackfillDataDate), null, e);
                }
                return new DateTime(0);
            }
            set { _data.LastBackfillDataDate = value.Ticks; }
        }

        public DateTime FirstBackfillDataDate
        {
            get
            {
                try
                {
                    return new DateTime(_data.FirstBackfillDataDate);
                }
                catch (Exception e)
                {
                    if (MTLogging.Level(0))
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, String.Format("Bad FirstBackfillDataDate: {0}", _data.FirstBackfillDataDate), null, e);
                }
                return new DateTime(0);
            }
            set { _data.FirstBackfillDataDate = value.Ticks; }
        }

        /// <summary>
        /// Kept as a plain int, not ticks, unlike the two DateTime backfill dates above.
        /// </summary>
        public int LastHistBackfillDataDate
        {
            get { return _data.LastHistBackfillDataDate; }
            set { _data.LastHistBackfillDataDate = value; }
        }

        public int FilterCriteriaHash
        {
            get {  return _data.FilterCriteriaHash; }
            set {  _data.FilterCriteriaHash = value; }
        }

        /// <summary>
        /// Holds the tick direction bits set by Last, Bid and Ask as well as the portfolio and
        /// no-volume bits read below.
        /// </summary>
        public SymbolDataFlag SymbolFlags
        {
            get { return _data.SymbolFlags; }
            set { _data.SymbolFlags = value; }
        }
        public virtual string TimeFrameID
        {
            get { return internalTimeFrameID; }
            set { internalTimeFrameID = value; }
        }
        /// <summary>
        /// TimeFrameID routes through this so derived classes can override the public property and
        /// still reach the stored buffer.
        /// </summary>
        protected string internalTimeFrameID
        {
            // Trailing NUL padding from the fixed buffer is trimmed off.
            get { char[] trimChars = new char[1] { '\0' }; return new string(_timeframeID).Trim(trimChars); }
            set { _setStringSync(value, _timeframeID); }
        }
        public virtual string DefaultTimeFrameID
        {
            get { char[] trimChars = new char[1] { '\0' }; return new string(_defaultTimeframeID).Trim(trimChars); }
            set { _setStringSync(value, _defaultTimeframeID); }
        }

        public string Description
        {
            get { return CompanyName; }
        }

        public string CompanyName
        {
            get
            {
                char[] trimChars = new char[1] { '\0' };
                string s = new string(_companyname).Trim(trimChars);
                // This exact text is reported as an empty name.
                if (s == "Symbol not found")
                    return "";
                else return s;
            }
            set { _setStringSync(value, _companyname); }
        }
        public string Exchange
        {
            get
            {
                char[] trimChars = new char[1] { '\0' };
                return new string(_exchange).Trim(trimChars);
            }
            set { _setStringSync(value, _exchange); }
        }

        [XmlIgnore]
        public bool IsPortfolio
        {
            get { return (SymbolFlags & SymbolDataFlag.PortfolioSymbol) != 0; }
        }

        [XmlIgnore]
        public bool HasVolume
        {
            // False when either the portfolio or the no-volume flag is set.
            get { return ((SymbolFlags & (SymbolDataFlag.PortfolioSymbol | SymbolDataFlag.NoVolume)) == 0); }
        }

        /// <summary>
        /// The write order here must match FromStream exactly: base data, struct bytes of the
        /// marshalled size, then the four buffers at their fixed lengths.
        /// </summary>
        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            SymbolPersistentDataStruct s;

            s = new SymbolPersistentDataStruct();
            // The working struct is copied into the separate stream struct, whose marshalled
            // layout defines the bytes written.
            _data.CopyTo(ref s);

            var size = Marshal.SizeOf<SymbolPersistentDataStruct>(s);
            var arr = new Byte[size];

            // Unmanaged memory is used only as a staging area to turn the struct into bytes and is
            // released before writing.
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(s, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);

            writer.Write(arr, 0, size);
            // BinaryWriter encodes chars with its encoding, so the byte count depends on the text;
            // FromStream reads back the same number of chars.
            writer.Write(_companyname, 0, _companyname.Length);
            writer.Write(_exchange, 0, _exchange.Length);
            writer.Write(_timeframeID, 0, _timeframeID.Length);
            writer.Write(_defaultTimeframeID, 0, _defaultTimeframeID.Length);
        }
        /// <summary>
        /// Reads what ToStream wrote, in the same order, into the already-allocated buffers, whose
        /// lengths decide how many chars are read.
        /// </summary>
        public override void FromStream(BinaryReader reader)
        {
            base.FromStream(reader);
            SymbolPersistentDataStruct s;

            s = new SymbolPersistentDataStruct();

            var size = Marshal.SizeOf<SymbolPersistentDataStruct>(s);
            byte[] arr = new byte[size];

            var ptr = Marshal.AllocHGlobal(size);

            // Fills the byte array with exactly the marshalled size of the stream struct before it
            // is turned back into a struct.
            reader.Read(arr, 0, size);

            Marshal.Copy(arr, 0, ptr, size);
            s = (SymbolPersistentDataStruct)Marshal.PtrToStructure(ptr, typeof(SymbolPersistentDataStruct));

            s.CopyTo(ref _data);
            // Converts a record that still has the long Volume and no VolumeDouble: the volume
            // moves to VolumeDouble, the long is zeroed, and the bid, ask and last sizes are
            // reset. A record that has both is left as read.
            if ((_data.Volume != 0) && (_data.VolumeDouble == 0.0))
            {
                _data.VolumeDouble = _data.Volume;
                _data.Volume = 0L;
                _data.BidSize = 0;
                _data.AskSize = 0;
                _data.LastVol = 0;
            }
            Marshal.FreeHGlobal(ptr);

            // The text buffers follow the struct bytes, so they must be read after it.
            reader.Read(_companyname, 0, _companyname.Length);
            reader.Read(_exchange, 0, _exchange.Length);
            reader.Read(_timeframeID, 0, _timeframeID.Length);
            reader.Read(_defaultTimeframeID, 0, _defaultTimeframeID.Length);
        }

        #region internal functions
        /// <summary>
        /// Copies a string into a fixed buffer, keeping at most Length - 1 chars and zero-filling
        /// the rest, so a buffer filled from a string always ends with a NUL. For example a 70-char
        /// name in the 60-char buffer keeps its first 59 chars, and null clears the whole buffer.
        /// </summary>
        private void _setStringSync (string S, char[] cArr)
        {
            if (S == null)
            {
                for (int i = 0; i < cArr.Length; i++)
                    cArr[i] = (char)0;
            }
            else
            {
                // size is the count of chars actually copied; the loop below writes NUL from there
                // to the end.
                int size = Math.Min(cArr.Length - 1, S.Length);
                cArr[size] = (char)0;
                char[] chars = S.ToCharArray();
                // Update stream. char[] and string should be exactly the same
                for (int i = 0; i < cArr.Length; i++)
                {
                    if (i < size)
                        cArr[i] = chars[i];
                    else
                        cArr[i] = (char)0;
                }
            }
        }
        #endregion // internal functions
        /// <summary>
        /// With CurrentDayClear only the intraday quote, size, range and volume fields are zeroed,
        /// keeping fundamentals, greeks, flags, tick size and multiplier. Otherwise the whole
        /// struct is replaced with a default one, which also clears SymbolFlags.
        /// </summary>
        public virtual void Clear(bool CurrentDayClear = false)
        {
            // Read before the reset because the full clear wipes the flags this depends on.
            bool isPortfolio = IsPortfolio && (Symbol.Length > 4); // Preserve portfolio status and big cash balances
            // The day clear leaves SymbolFlags alone, so the last up/down tick flags survive it.
            if (CurrentDayClear)
            {
                _data.Bid = (double)0;
                _data.BidSize = (float)0;
                _data.Ask = (double)0;
                _data.AskSize = (float)0;
                _data.Last = (double)0;
                _data.LastVol = (float)0;
                _data.Open = (double)0;
                _data.High = (double)0;
                _data.Low = (double)0;
                _data.PrevClose = (double)0;
                _data.Volume = (long)0;
                _data.VolumeDouble = (double)0;
                _data.PreviousVolume = (long)0;
                _data.BidExch = (char)0;
                _data.AskExch = (char)0;
                _data.NumTrades = (int)0;
            }
            else
                _data = new SymbolPersistentDataStructNoPack();
            // Restores the portfolio flag, along with NoVolume, after either kind of clear.
            if (isPortfolio)
                SymbolFlags |= SymbolDataFlag.PortfolioSymbol | SymbolDataFlag.NoVolume;
            // Text fields are emptied in both modes, but DefaultTimeFrameID is left unchanged.
            CompanyName = "";
            Exchange = "";
            TimeFrameID = "";
            TimeValuePT = 0;
        }

        /// <summary>
        /// Each buffer must be allocated before its setter runs, since _setStringSync writes into
        /// it. Capacities are 59, 29, 15 and 15 usable chars, and these sizes also fix the stream
        /// layout.
        /// </summary>
        public SymbolPersistentData(string sym) : base(sym)
        {
            _companyname = new char[60];
            CompanyName = "";
            _exchange = new char[30];
            Exchange = "";
            _timeframeID = new char[16];
            // TimeFrameID and DefaultTimeFrameID are virtual, so a derived override runs here
            // before the derived constructor body has run.
            TimeFrameID = "";
            _defaultTimeframeID = new char[16];
            DefaultTimeFrameID = "";
        }

        /// <summary>
        /// A record whose symbol is set later, when it is read with FromStream.
        /// </summary>
        protected SymbolPersistentData() : base()
        {
            _companyname = new char[60];
            CompanyName = "";
            _exchange = new char[30];
            Exchange = "";
            _timeframeID = new char[16];
            TimeFrameID = "";
            _defaultTimeframeID = new char[16];
            DefaultTimeFrameID = "";
        }

        /// <summary>
        /// Copies only the symbol string from the given MTSymbol; its stored data is not taken
        /// over.
        /// </summary>
        public SymbolPersistentData(MTSymbol symbol)
            : this(symbol.Symbol)
        {
        }
    }
}
