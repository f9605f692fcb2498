using PRIRONOR.Trading;
using System.Collections.Generic;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// A streamer as the trading code sees it: its state and the trade requests it serves for
    /// an account.
    /// </summary>
    public interface IBaseStreamer
    {
        StreamerStates State { get; }
        StreamerStatus Status { get; }
        TradeScriptFlags TradeFlags { get; }

        /// <summary>
        /// Text the broker requires to be shown on every trade ticket (empty when none).
        /// </summary>
        string TradeMandetoryNotice { get; }

        void Start(bool noLoginRequired);

        void TradeAccountStart(string accountID);
        void TradeAccountStop(string accountID);

        void TradeSendCommand(TradeCommand command);

        void TradeReqBalances(string accountID, bool manualRefresh);
        void TradeReqPositions(string accountID, bool manualRefresh);
        void TradeReqTransactions(string accountID, bool manualRefresh);
        void TradeReqTransactions(string accountID, int numDays, bool manualRefresh);

        List<MTBalancesDisplayColumn> TradeGetBalanceTemplate(string accountID);
        MTTradeTicketSettings GetTradeTicketSettings(string accountID, SymbolType symbolType);
        OrderType GetTradeEditOrderTypes(string accountID, SymbolType symbolType, OrderType initialOrderType, string initialRoute);
        OrderTimeInForce GetTradeEditOrderTIFs(string accountID, SymbolType symbolType, OrderType initialOrderType, OrderTimeInForce initialTIF, string initialRoute);
    }
}
