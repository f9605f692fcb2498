/*
 * Tracks combined currency balances for the arbitrage accounts. One ribbon button asks the trade
 * streamer of one of three accounts to request balances again. Another, after confirmation,
 * records the current per-currency totals as a baseline in the current user's registry, keyed by
 * the first account's ID and each currency. loadBalancesTotals reads that baseline back, and
 * GetBalancesProfitTotal values the current totals, and their change from the baseline, in USD.
 * balanceCurrencyQTYTotal, savedCurrencyQTY and balanceCurrencies share the same index per
 * currency.
 */
using C1.Win.C1FlexGrid;
using Microsoft.Win32;
using PRIRONOR.HelpProvider;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PRIRONOR.Arbitrage
{
    public partial class ArbitrageWindow : MTContentWindow
    {
        private void ribBTAccountRefresh_Click(object sender, EventArgs e)
        {
            TradeAccount ta = null;
            // The sender is compared by reference against each of the three refresh buttons, so
            // button n maps to AccountControlList[n-1].
            if (sender as C1.Win.C1Ribbon.RibbonItem == (C1.Win.C1Ribbon.RibbonItem)ribBTAccountRefresh1) ta = AccountControlList[0].GetTradeAccount();
            else if (sender as C1.Win.C1Ribbon.RibbonItem == (C1.Win.C1Ribbon.RibbonItem)ribBTAccountRefresh2) ta = AccountControlList[1].GetTradeAccount();
            else if (sender as C1.Win.C1Ribbon.RibbonItem == (C1.Win.C1Ribbon.RibbonItem)ribBTAccountRefresh3) ta = AccountControlList[2].GetTradeAccount();
            // An unmatched sender, or a control with no trade account, sends no request.
            if (ta == null) return;

            Streamer.Streamer s = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(ta.AccountKey, false, false) as Streamer.Streamer;
            if (s != null) s.TradeReqBalances(ta.AccountID, false);
        }

        private void ribBTRecordTotalsQTY_Click(object sender, System.EventArgs e)
        {
            TaskDialog.TaskDialog.VerificationChecked = false;
            DialogResult r = TaskDialog.TaskDialog.MessageBox("Record ARB Account Totals for Change Tracking", "Do you want to store the current totals as the basis for future profit tracking, overwriting previous values?", null, null, null, null, TaskDialog.eTaskDialogButtons.YesNo, TaskDialog.eSysIcons.Question, TaskDialog.eSysIcons.Question);
            if (r == DialogResult.Yes) savedBalancesTotals();
        }

        private string RegBalTotalKeyBase
        {
            get
            {
                // Only the first account's ID forms the key, and a null or blank ID returns null,
                // which makes loading and saving skip the registry.
                string key = AccountControlList[0].GetTradeAccount()?.AccountID;
                if (string.IsNullOrWhiteSpace(key)) return null;
                key = "ARBTOTALS_" + key;
                return key;
            }
        }

        private void loadBalancesTotals()
        {
            string key = RegBalTotalKeyBase; if (string.IsNullOrWhiteSpace(key)) return;
            ModifyRegistry mReg = new() { BaseRegistryKey = Registry.CurrentUser };
            for (int i = 0; i < balanceCurrencyQTYTotal.Length; i++)
            {
                key = RegBalTotalKeyBase + "_" + balanceCurrencies[i];
                // The value already in memory is passed as the fallback, so a missing registry
                // entry leaves the baseline unchanged.
                savedCurrencyQTY[i] = mReg.ReadDouble(key, savedCurrencyQTY[i]);
            }
        }

        private void savedBalancesTotals()
        {
            // The copy runs before the key check, so the in-memory baseline is updated even when
            // there is no account ID and nothing is written.
            balanceCurrencyQTYTotal.CopyTo(savedCurrencyQTY, 0);
            string key = RegBalTotalKeyBase; if (string.IsNullOrWhiteSpace(key)) return;
            ModifyRegistry mReg = new() { BaseRegistryKey = Registry.CurrentUser };
            for (int i = 0; i < balanceCurrencyQTYTotal.Length; i++)
            {
                key = RegBalTotalKeyBase + "_" + balanceCurrencies[i];
                mReg.Write(key, savedCurrencyQTY[i]);
            }
        }

        void GetBalancesProfitTotal(out double Total, out double Profit)
        {
            Profit = Total = 0.0;
            Streamer.Streamer s = MTSettings.CurrentApp.StreamSys.GetStreamer("GDAX");
            MTSymbolContract msc = new() { SymbolType = SymbolType.Cash, Currency = "USD" };
            for (int i = 0; i < balanceCurrencyQTYTotal.Length; i++)
            {
                msc.Symbol = balanceCurrencies[i];
                double value = 0.0;
                // s is never reset, so once BNB is reached, every later currency in the loop is
                // also priced from BINANCE.
                if (balanceCurrencies[i] == "BNB") s = MTSettings.CurrentApp.StreamSys.GetStreamer("BINANCE");
                SymbolData? sd = s?.GetSymbolDataForL1(msc.GetSystemSymbol());
                if (sd != null) value = sd.Last;
                // When there is no L1 data or Last is zero, the CurrencyUSD table is used, and a
                // missing entry leaves value at 0.
                if (value == 0) CurrencyUSD.TryGetValue(balanceCurrencies[i], out value);
                // For example, a price of 100 with a total of 2.5 and a saved 2.0 adds 50 to
                // Profit and 250 to Total.
                Profit += value * (balanceCurrencyQTYTotal[i] - savedCurrencyQTY[i]);
                Total += value * balanceCurrencyQTYTotal[i];
            }
        }

        void textTriggerPercent_TextChanged(object sender, EventArgs e)
        {
            TriggerPercent = System.StringExtensions.TryParse(textTriggerPercent.Text, TriggerPercent, null);
        }
        
    }
}
