using PRIRONOR.Browser;
using PRIRONOR.Util;
using System;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Basic data set for an exposed symbols and known costs of their shares.
    /// This should be specified in API docs, so 3rd party tools can make use of it
    /// and know exactly what members are in what format.
    /// </summary>
    public interface IMTExposedSymbolData : ICostMult
    {
        string Symbol { get; }

        double Last { get; }
        double Change { get; }
        double ChangePercent { get; }
        double Gap { get; }
        double GapPercent { get; }
        double Bid { get; }
        double Ask { get; }
        float AskSize { get; }
        float BidSize { get; }
        double Volume24 { get; }
        DateTime ExDivDate { get; }
        double LULDHigh { get; }
        double LULDLow { get; }
        double Volume { get; }
        long PreviousVolume { get; }
        double High { get; }
        double Low { get; }
        double PrevClose { get; }
        double Open { get; }
        double AvgVol { get; }
        double VolumePercent { get; }
        double OpenInterest { get; }
        double OptionDaysToExpiration { get; }
        double Low52 { get; }
        double High52 { get; }
        double PE { get; }
        double Earnings { get; }
        double Dividend { get; }
        double Yield { get; }
        long MarketCap { get; }
        long SharesOutstanding { get; }
        string Description { get; }
        //Calculated
        double DayRange { get; }
        double DayRangePercent { get; }
        double ChangeHighPercent { get; }
        double ChangeLowPercent { get; }
        double Range52 { get; }
        double Range52Percent { get; }
        double ChangeFromOpen { get; }
        double ChangeFromOpenPercent { get; }
        double OpenToLow { get; }
        double OpenToHigh { get; }
        double Spread { get; }
        double Turnover { get; }
        double TurnoverPercent { get; }
        float MinTickSize { get; }
        DateTime LastTimestamp { get; }
        //Option Greeks
        double Delta { get; }
        double Theta { get; }
        double TimeValue { get; }
        double SpreadPT { get; }
        double Volatility { get; }
        double IntrinsicValue { get; }
    }

    /// <summary>
    /// General info about any paintbar definition
    /// </summary>
    public interface IPaintbarDef
    {
        /// <summary>
        /// A distinct unique ID for this paintbar definition. 
        /// A conmbination of Symbol and ShortName will not have a collision.
        /// </summary>
        string ID { get; set; }

        string Name { get; set; }

        string ShortName { get; set; }

        string Description { get; set; }

        bool HasCompileErrors { get; set; }
        bool HasInvalidRules { get; set; }
        bool HasUnauthorizedIndicators { get; }
        string AuthorizableIndicators { get; set; }
        bool HasScanResult { get; set; }
        bool HasAlerts { get; set; }
        bool HasCloud { get; set; }
        bool NeedsCandles { get; set; }
        bool HasNamedColors { get; set; }
        bool HasParameters { get; set; }

        string ScanStartedJSON { get; set; }
        string ScanNotifyJSON { get; set; }
        bool ShouldSendToAPI { get; set; }

        /// <summary>
        /// The flag selects encryption of the saved definition, and the returned definition may be
        /// used in place of the caller's instance.
        /// </summary>
        IPaintbarDef Save(bool userEncrypt);
    }

    /// <summary>
    /// General info about an instance of an IQuote børder
    /// </summary>
    public interface IQuoteItem
    {
        string ItemID { get; set; }

        string Symbol { get; set; }

        double QTY { get; set; }

        bool IsSeparator { get; }
        /// <summary>
        /// The cost is computed against an ICostMult source, so the same item can be priced with
        /// different multipliers.
        /// </summary>
        double GetCost(ICostMult data);
    }

    public interface IScanOne
    {
        /// <summary>
        /// Symbol we are scanning.
        /// </summary>
        string StrSymbol { get; }

        string GetLoggingDesc();
    }

    /// <summary>
    /// Web Login popup for a data streamer login.
    /// </summary>
    public interface ISiteWebLogin : IUIThreading
    {
        void CloseAsync();

        int DEBUG_LoginWinDelayClose { get; set; }

        /// <summary>
        /// The delay defaults to zero. IsPendingSetURL reports whether an earlier async call has
        /// not yet been applied.
        /// </summary>
        void SetURLAsync(string URL, int delay = 0);
        bool IsPendingSetURL { get; }

        IMTWebBrowser Browser { get; }

        /// <summary>
        /// A native-sized handle of the login window.
        /// </summary>
        nint SafeHandle { get; }

        void SetVisible(bool value, bool automated = false);

        bool IsVisible { get; }

        void SetHeight(int value);

        /// <summary>
        /// Returns whether the delegate was posted. The error action decides what happens if the
        /// posted code throws, and it does nothing by default.
        /// </summary>
        bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None);

        bool ShowWait { get; set; }

        event EventHandler TestClick;
    }

    public interface IStreamerSymbol
    {
        StreamerSymbolSubType Sub { get; }
        DateTime BackfillStartDate { get; set; }
    }
}
