using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.rapi
{
    internal class IhConn : BaseConn
    {
        public override string Description() { return "Ih connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.History; } }
        public IhConn(REngine oEngine, string sName) : base(oEngine, sName) { }
        
        public string CnnctPt { get; set; }
        public void getBars(ReplayBarParams oParams)
        {
        }
        public void logout()
        {
        }
        public void rothTrade(string sExchange, string sSymbol, int iStartSsboe, int iEndSsboe, object oContext)
        {
        }
        public void subscribeBar(BarParams oParams)
        {
        }
        public void unsubscribeBar(BarParams oParams)
        {
        }
    }

    internal class MdConn : BaseConn
    {
        public override string Description() { return "Md connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.MarketData; } }
        public MdConn(REngine oEngine, string sName) : base(oEngine, sName) { }
        /// <summary>Key fields of a subscription by underlying: underlying symbol, exchange and product reference.</summary>
        protected internal static readonly int[] PRO_aiOuxsKeyFlds = { 1026, 10101, 67 };
        
        protected internal static string PRO_sClearOrderBook;
        public void auxRefData(string sExchange, string sSymbol, object oContext)
        {
        }
        public void getVolumeAtPrice(string sExchange, string sSymbol, object oContext)
        {
        }
        public void isThereAnAggregator()
        {
        }
        public void mrvBinaryContract(string sExchange, string sProductCode, object oContext)
        {
        }
        public void mrvEquityOptionStrategy(string sExchange, string sUnderlying, string sStrategyType, string sExpiration, object oContext)
        {
        }
        public void mrvOption(string sExchange, string sProduct, string sExpirationCCYYMM, object oContext)
        {
        }
        public void mrvRefData(string sExchange, string sSymbol, object oContext)
        {
        }
        public void mrvStrategy(string sExchange, string sSymbol, object oContext)
        {
        }
        public void mrvStrategyEx(string sExchange, string sProduct, string sStrategyType, string sExpirationCCYYMM, object oContext)
        {
        }
        public void mrvUnderlying(string sUnderlying, string sExchange, string sExpiration, object oContext)
        {
        }
        public void rebuildBook(string sExchange, string sSymbol, object oContext)
        {
        }
        public void rebuildDboBook(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
        public void selectOncni(string sExchange, ReadOnlyCollection<SearchTerm> oTerms, object oContext)
        {
        }
        public void subscribe(string sExchange, string sSymbol, SubscriptionFlags eFlags, object oContext)
        {
        }
        public void subscribeByUnderlying(string sUnderlying, string sExchange, string sExpiration, SubscriptionFlags eFlags, object oContext)
        {
        }
        public void subscribeDbo(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
        public void unsubscribe(string sExchange, string sSymbol)
        {
        }
        public void unsubscribeByUnderlying(string sUnderlying, string sExchange, string sExpiration)
        {
        }
        public void unsubscribeDbo(string sExchange, string sSymbol, double dPrice, object oContext)
        {
        }
    }

    internal class PnlConn : BaseConn
    {
        public override string Description() { return "Pnl connection"; }
        public override ConnectionId ConnectionId { get { return ConnectionId.PnL; } }
        public PnlConn(REngine oEngine, string sName) : base(oEngine, sName) { }
        
        public string CnnctPt { get; set; }
        public void logout()
        {
        }
        public void rmsCalcPnl(AccountInfo oAccount, object oContext)
        {
        }
        public void subscribePnl(AccountInfo oAccount)
        {
        }
        public void unsubscribePnl(AccountInfo oTmpAcctInfo)
        {
        }
    }

    internal class Stethoscope
    {
        public Stethoscope(BaseConn oConn)
        {
        }
        public Stethoscope()
        {
        }
    }
}
