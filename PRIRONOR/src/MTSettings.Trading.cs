using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        /// <summary>
        /// Sends an order (or part of one, as updateType says) to the trade ticket of the account:
        /// the given window, else the open ticket of that account (the top ticket when no account
        /// is given), else a new ticket opened for it, which takes the order once it is up. With
        /// resetFirst the ticket's order is cleared before.
        /// </summary>
        public static void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, string targetAccountKey = null, bool resetFirst = false, TradeTicketWindow targetWindow = null)
        {
            if (newOrder == null) return;
            Action<TradeTicketWindow> deliver = w => w.UIPost(a =>
            {
                if (w.IsClosed) return;
                if (resetFirst) w.CurrentOrder = null;
                w.SendToTradeTicket(newOrder, updateType, true);
                if (w.WindowState == System.Windows.Forms.FormWindowState.Minimized) w.WindowState = System.Windows.Forms.FormWindowState.Normal;
                w.BringToFront();
            });

            if (targetWindow != null && !targetWindow.IsClosed)
            {
                deliver(targetWindow);
                return;
            }

            string key = string.IsNullOrWhiteSpace(targetAccountKey) ? null : targetAccountKey;
            RegWindowRec existing = key == null
                ? MTManagedWindow.RegWinManager.GetRegWindowTop(typeof(TradeTicketWindow))
                : MTManagedWindow.RegWinManager.GetRegWindowExistingByAccountKey(typeof(TradeTicketWindow), key);
            if (existing?.Win is TradeTicketWindow open && !open.IsClosed)
            {
                deliver(open);
                return;
            }

            if (key == null) key = !string.IsNullOrWhiteSpace(DefaultTradeAccountKey) ? DefaultTradeAccountKey : GetFirstTradeAccount()?.AccountKey;
            if (string.IsNullOrWhiteSpace(key)) return;     // no trading account: no ticket to send to

            TradeWindowBase.CreateInThread(typeof(TradeTicketWindow), key);
            // The ticket opens on its own thread; the order follows once it is registered and loaded.
            Task.Run(async () =>
            {
                DateTime until = DateTime.UtcNow.AddSeconds(15);
                while (DateTime.UtcNow < until)
                {
                    RegWindowRec rec = MTManagedWindow.RegWinManager.GetRegWindowExistingByAccountKey(typeof(TradeTicketWindow), key);
                    if (rec?.Win is TradeTicketWindow w && w.IsLoaded)
                    {
                        deliver(w);
                        return;
                    }
                    await Task.Delay(100);
                }
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "SendToTradeTicket: the trade ticket for " + key + " did not open", null, null);
            }).LogExceptions("MTSettings.SendToTradeTicket");
        }

        /// <summary>Puts a symbol into the account's trade ticket (opening it when needed).</summary>
        public static void SendToTradeTicket(MTSymbol symbol, string accountKey = null, bool activate = true)
        {
            if (symbol == null || string.IsNullOrWhiteSpace(symbol.Symbol)) return;
            SendToTradeTicket(new MTSymbol[] { symbol }, accountKey, activate);
        }

        /// <summary>Puts the first of the symbols into the account's trade ticket (opening it when needed).</summary>
        public static void SendToTradeTicket(IEnumerable<MTSymbol> symbols, string accountKey = null, bool activate = true)
        {
            MTSymbol symbol = symbols?.FirstOrDefault(s => s != null && !string.IsNullOrWhiteSpace(s.Symbol));
            if (symbol == null)
            {
                // No symbol: the ticket is only opened or brought up.
                if (activate && !string.IsNullOrWhiteSpace(accountKey))
                    TradeWindowBase.CreateInThread(typeof(TradeTicketWindow), accountKey);
                return;
            }
            Order order = new Order();
            TradeLeg leg = order.AddLeg();
            leg.Symbol = symbol.Symbol;
            SendToTradeTicket(order, OrderUpdateType.Symbol, accountKey, false, null);
        }
    }
}
