/*
 * Maps index symbols, each starting with an asterisk, to readable descriptions grouped by exchange
 * or region. The static constructor fills one shared dictionary once, before the class is first
 * used. GetDesc then only reads that dictionary, so every caller sees the same table. Lookups are
 * exact and case-sensitive, and an unknown symbol gives null rather than an error.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR
{
    /// <summary>
    /// Static, so there is no instance state: every lookup goes through the single Items table
    /// built by the static constructor.
    /// </summary>
    public static class MTIndexGlobalList
    {
        #region Fields

        /// <summary>
        /// Keyed by symbol, including the leading asterisk; the value is the description. The field
        /// is readonly, so it can only be assigned in the static constructor. It is private, and
        /// nothing in this class removes or adds entries after construction.
        /// </summary>
        private static readonly Dictionary<string, string> Items = null; 
        #endregion

        #region Construction/ Destruction
        /// <summary>
        /// The runtime runs this once, before the first access to the class. It fills Items, so
        /// GetDesc never sees a partly built table through normal use. If any Add throws here, the
        /// class fails to initialize, and later calls raise TypeInitializationException.
        /// </summary>
        static MTIndexGlobalList()
        {
            // Built with the default comparer, which is ordinal and case-sensitive. "*SPX" and
            // "*spx" are therefore different keys, and only the first is present.
            Items = new Dictionary<string, string>();

// Dictionary.Add throws on a duplicate key, so every symbol below must appear exactly once. A
// repeated key would break the static constructor and make the whole class unusable.
Items.Add("*DJI", "DJ 30 Industrials");
Items.Add("*DJITR", "DJ 30 Industrials TR");
Items.Add("*DJA", "DJ 65 Composite");
Items.Add("*DJU", "DJ 15 Utilities");
Items.Add("*DJT", "DJ 20 Transportation");
Items.Add("*BXD", "DJIA Buy Write");
Items.Add("*VXD", "DJIA Volatility");
Items.Add("*DJUSSC", "Dow Jones U.S. Semiconductors");
Items.Add("*DWCF", "Dow Jones U.S. Total Stock Mark");
//NYSE
Items.Add("*NYA", "NYSE Composite");
Items.Add("*NYK", "NYSE Financial");
Items.Add("*NIN", "NYSE International 100");
Items.Add("*NWL", "NYSE World Leaders");
Items.Add("*NYP", "NYSE Healthcare");
Items.Add("*NYE", "NYSE Energy");
Items.Add("*XOI", "NYSE ARCA Oil & Gas");
Items.Add("*TICK.NYSE", "NYSE TICK");
Items.Add("*TRIN.NYSE", "NYSE TRIN");
Items.Add("*ISSU", "NYSE Advance-Decline");
Items.Add("*NHB", "NYSE Beta");
Items.Add("*NYITR", "NYSE Intnl 100 Index (TR)");
//Nasdaq
Items.Add("*COMPX", "NASDAQ Composite");
Items.Add("*IXQ", "NASDAQ Natl Market Composite");
Items.Add("*NDX", "NASDAQ 100");
Items.Add("*IXCOX", "NASDAQ High Tech");
Items.Add("*VXN", "NASDAQ 100 Volatility");
Items.Add("*TICK.NASD", "NASDAQ TICK");
Items.Add("*TRIN.NASD", "NASDAQ TRIN");
Items.Add("*XNDX", "NASDAQ 100 (TR) Index");

Items.Add("*DXY", "US Dollar");
//S&P
Items.Add("*SPX", "S&P 500 Index");
Items.Add("*OEX", "S&P 100 Index");
Items.Add("*MID", "S&P 400 MidCap");
Items.Add("*SML", "S&P 600 SmallCap");
Items.Add("*SP500-15", "S&P 500 Materials");
Items.Add("*SP500-25", "S&P 500 Consumer Discretionary");
Items.Add("*SP500-30", "S&P 500 Consumer Staples");
Items.Add("*SP500-35", "S&P 500 Health Care");
Items.Add("*SP500-40", "S&P 500 Financials");
Items.Add("*SP500-45", "S&P 500 Information Technology");
Items.Add("*SP500TR", "S&P 500 (TR)");
Items.Add("*XSP", "S&P 500 MINI SPX OPTIONS INDEX");

// AMEX
Items.Add("*XAU", "Philadelphia Gold & Silver");
Items.Add("*SOX", "Philadelphia Semiconductor");
Items.Add("*IUX", "S&P Insurance");
Items.Add("*VIX", "Market Volatility Index");
Items.Add("*XAX", "AMEX Composite");
Items.Add("*XNG", "AMEX Natural Gas");
Items.Add("*IIX", "AMEX Internet");
Items.Add("*NWX", "AMEX Networking");
Items.Add("*XAL", "AMEX Airline");
Items.Add("*BTK", "AMEX Biotech");
Items.Add("*XBD", "AMEX Brokers");
Items.Add("*XMI", "Major Market");
Items.Add("*PSE", "Pacific Exchange Index");
Items.Add("*RUI", "Russell 1000");
Items.Add("*RUT", "Russell 2000");
Items.Add("*RUA", "Russell 3000");
Items.Add("*RMCCTR", "Russell Midcap (TR)");
Items.Add("*RUATR", "Russell 3000 (TR)");
Items.Add("*RUITR", "Russell 1000 (TR)");
Items.Add("*RUTTR", "Russell 2000 (TR)");
Items.Add("*RVX", "Cboe Russell 2000 Volatility Index");

Items.Add("*DWC", "Wilshire 5000");
Items.Add("*W5000", "Wilshire 5000 Total Market Index");
Items.Add("*DOT", "TSC Internet");
Items.Add("*MSH", "MS Hi-Tech 35");
Items.Add("*MLO", "ML Tech 100");
Items.Add("*TYX", "30-Year Bond");
Items.Add("*TNX", "10-Year Note");
Items.Add("*FVX", "5-Year Note");
Items.Add("*IRX", "13-Week Bill");
Items.Add("*OIX", "CBOE Oil");
Items.Add("*GOX", "CBOE Gold");
Items.Add("*GVZ", "CBOE Gold Volatitity Index");
Items.Add("*VIX3M", "CBOE S&P 500 3-Month Volatility");
Items.Add("*VVIX", "CBOE VIX VOLATILITY INDEX");
Items.Add("*VXSLV", "CBOE SILVER ETF VOLATILITY INDEX");
Items.Add("*VXTLT", "CBOE 20+ Year Treasury Bond ETF");
Items.Add("*GSM", "GSTI Semiconductor");
Items.Add("*GSV", "GSTI Services");

// Canada Indices
Items.Add("*TI0000", "S&P/TSX Composite");
Items.Add("*TITX60", "S&P/TSX 60");
Items.Add("*TITTGD", "S&P/TSX Capped Gold");
Items.Add("*TITTEN", "S&P/TSX Capped Energy");
Items.Add("*TITX40", "S&P/TSX MidCap");
Items.Add("*TITX20", "S&P/TSX SmallCap");
Items.Add("*VIJX", "S&P/TSX Venture Composite");
Items.Add("*TIRTCM", "S&P/TSX Capped Income Trust");
Items.Add("*TIRTRE", "S&P/TSX Capped REIT");
Items.Add("*TITTFS", "S&P/TSX Capped Financials");
Items.Add("*TITTIN", "S&P/TSX Capped Industrials");
Items.Add("*TITTMN", "S&P/TSX Capped Diversified Metals & Mining");
Items.Add("*TITTMT", "S&P/TSX Capped Materials");

//Australia
Items.Add("*XAO", "ALL ORDINARIES");
Items.Add("*XJO", "S&P/ASX 200");
Items.Add("*XFL", "S&P/ASX 50");
Items.Add("*XTO", "S&P/ASX 100");
Items.Add("*XTL", "S&P/ASX 20");
Items.Add("*XDJ", "S&P/ASX 200 Cons Disc");
Items.Add("*XSJ", "S&P/ASX 200 Cons Staples");
Items.Add("*XEJ", "S&P/ASX 200 Energy");
Items.Add("*XFJ", "S&P/ASX 200 Financials");
Items.Add("*XXJ", "S&P/ASX 200 Fin-x-Prop");
Items.Add("*XHJ", "S&P/ASX 200 Health Care");
Items.Add("*XNJ", "S&P/ASX 200 Industrials");
Items.Add("*XIJ", "S&P/ASX 200 Info Tech");
Items.Add("*XMJ", "S&P/ASX 200 Materials");
Items.Add("*XPJ", "S&P/ASX 200 A-REIT");
Items.Add("*XTJ", "S&P/ASX 200 Telecomms");
Items.Add("*XUJ", "S&P/ASX 200 Utilities");
Items.Add("*XKO", "S&P/ASX 300");
Items.Add("*XMD", "S&P/ASX MIDCAP50");
Items.Add("*XSO", "S&P/ASX SMALL ORDINARIES");

// India
Items.Add("*NSEI", "Nifty 50");
Items.Add("*NIFTY100", "Nifty 100 Index");
Items.Add("*NIFTY200", "Nifty 200 Index");
Items.Add("*NIFTY500", "Nifty 500 Index");
Items.Add("*NIFTYPSU", "Nifty PSU Bank Index");
Items.Add("*NSEBANK", "Nifty Bank Index");
Items.Add("*BSESN", "S&P BSE Sensex");
        }


		/// <summary>
		/// Returns the description for an exact symbol, asterisk included. GetDesc("*SPX") gives
		/// "S&amp;P 500 Index". GetDesc("SPX") or GetDesc("*spx") gives null, because neither key
		/// is in the table.
		/// </summary>
		public static string GetDesc(string globalSymbol)
        {
            // Starts as null, which is also what TryGetValue leaves in the out value when the key
            // is absent.
            string desc = null;
            // The bool result is ignored: a missing symbol is reported only through the null in
            // desc. A null globalSymbol is not a missing key; Dictionary rejects it with
            // ArgumentNullException before any lookup.
            MTIndexGlobalList.Items.TryGetValue(globalSymbol, out desc);
            // Callers must check for null, because an unknown symbol is not an exception here.
            return desc; 
        }
        #endregion
    }
}
