namespace PRIRONOR
{
    /// <summary>
    /// What the caption of an intraday chart shows (the user setting CHART_IntradayCaptionStyle):
    /// the symbol with its last price, quote type, bid and ask, or the trading account with the
    /// symbol (used only where the chart trades and has an account).
    /// </summary>
    public enum ChartIntradayCaptionStyle
    {
        [System.ComponentModel.Description("<SYMBOL>  <LAST>  (<PERIOD>/<FREQ>)  Bid <BID>  Ask <ASK>")]
        SymbolLastTypeBidAsk,
        [System.ComponentModel.Description("<ACCOUNT> - <SYMBOL>")]
        AccountSymbol
    }
}
