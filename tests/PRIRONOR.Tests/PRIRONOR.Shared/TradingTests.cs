/*
 * Checks the trading model: the text and sameness rules of CancelOrder and FlattenReverseOrder,
 * OrderBasket's account setting, and MTTradePositions adds, replacements and totals. It also
 * checks the order cost of MTTradeTransaction and MTTradeManager's counted account start and stop
 * and its order-filled notifications. FakeStreamer stands in for a streamer and records only
 * account starts and stops. The manager test calls StopNotifications in finally, so notification
 * delivery is stopped even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class TradingTests
    {
        [Fact]
        public void CancelOrderDescriptionAndSameness()
        {
            var two = new CancelOrder("ACC", new[] { "1", "2" });
            // One ID gives the singular label, and several IDs are joined with ", " under the
            // plural one.
            Assert.Equal("Cancel Orders: 1, 2", two.GetDescription());
            Assert.Equal("Cancel Order: 7", new CancelOrder("7").GetDescription());
            Assert.True(two.SameAs(new CancelOrder("ACC", new[] { "1", "2" })));
            // Sameness needs the same account and the IDs in the same order. Two cancels with a
            // null ID, or no IDs at all, still count as the same.
            Assert.False(two.SameAs(new CancelOrder("ACC", new[] { "2", "1" })));
            Assert.False(two.SameAs(new CancelOrder("OTHER", new[] { "1", "2" })));
            Assert.True(new CancelOrder((string)null).SameAs(new CancelOrder()));
        }

        [Fact]
        public void FlattenNeedsTheSameSymbol()
        {
            var a = new FlattenReverseOrder(TradeCommandType.Flatten, "ACC", "IBM");
            Assert.True(a.SameAs(new FlattenReverseOrder(TradeCommandType.Flatten, "ACC", "IBM")));
            Assert.False(a.SameAs(new FlattenReverseOrder(TradeCommandType.Reverse, "ACC", "IBM")));
            // Two flattens with an empty symbol do not match each other. A different command type,
            // or a different order class, does not match either.
            Assert.False(new FlattenReverseOrder(TradeCommandType.Flatten, "ACC", "").SameAs(new FlattenReverseOrder(TradeCommandType.Flatten, "ACC", "")));
            Assert.False(a.SameAs(new CancelOrder("ACC", "1")));
        }

        [Fact]
        public void BasketSetsTheAccountOfEveryOrder()
        {
            var basket = new OrderBasket { new Order(), new Order() };
            basket.SetAccountID("ACC9");
            Assert.All(basket, o => Assert.Equal("ACC9", o.TargetAccountID));
        }

        [Fact]
        public void PositionsAddReplaceRemoveAndSumGains()
        {
            var positions = new MTTradePositions();
            var p1 = new MTTradePosition("S", "A") { PositionID = "1", Symbol = "IBM", QTY = 10, RealizedGAIN = 5 };
            var p2 = new MTTradePosition("S", "A") { PositionID = "2", Symbol = "GE", QTY = -3, RealizedGAIN = -2 };
            // New IDs 1 and 2 are accepted, and AddItem returns true for each.
            Assert.True(positions.AddItem(p1, false, true));
            Assert.True(positions.AddItem(p2, false, true));
            // With true as the second argument, an existing ID is refused, so the stored gains
            // still add up to 5 + (−2) = 3.
            Assert.False(positions.AddItem(new MTTradePosition("S", "A") { PositionID = "1", Symbol = "IBM", QTY = 20 }, true, true));
            Assert.Equal(3, positions.GetRealizedPNLTotal(), 6);
            // The same ID with false as the second argument is accepted and replaces row 1, so its
            // quantity becomes 20.
            Assert.True(positions.AddItem(new MTTradePosition("S", "A") { PositionID = "1", Symbol = "IBM", QTY = 20, RealizedGAIN = 1 }, false, true));
            Assert.Equal(20, positions.GetItemBySymbol("IBM").QTY);
            // Removal of ID 2 succeeds once; the second call finds nothing, and the symbol lookup
            // no longer has that row.
            Assert.True(positions.RemoveItem("2", true));
            Assert.False(positions.RemoveItem("2", true));
            Assert.False(positions.HasSymbol("GE"));
        }

        [Fact]
        public void PositionsSetItemWithNewIDReplacesTheSymbolRow()
        {
            // MTTradeManager.Current is shared across tests, so the test creates one only when
            // none exists before calling SetItem.
            if (MTTradeManager.Current == null) MTTradeManager.Current = new MTTradeManager();
            var positions = new MTTradePositions();
            positions.SetItem(new MTTradePosition("S", "A") { Symbol = "IBM", QTY = 10 }, true);
            positions.SetItem(new MTTradePosition("S", "A") { Symbol = "IBM", QTY = 20 }, true);
            // Neither row has a PositionID, and the second replaces the first by symbol, leaving
            // one row with quantity 20.
            Assert.Single(positions.Items);
            Assert.Equal(20, positions.GetItemBySymbol("IBM").QTY);
        }

        [Fact]
        public void OrderCostUsesTheLimitPrice()
        {
            var t = new MTTradeTransaction("S", "A") { LimitPrice = 2.5, QTY = 4, CostMultiplier = 100 };
            // Cost is limit price × quantity × multiplier: 2.5 × 4 × 100 = 1000. With no limit
            // price set, the cost is 0.
            Assert.Equal(1000, t.Cost, 6);
            Assert.Equal(0, new MTTradeTransaction("S", "A") { QTY = 4, CostMultiplier = 1 }.Cost);
        }

        /// <summary>
        /// Reports itself started and idle-or-streaming, and hands back the initial order type and
        /// TIF unchanged. It logs only TradeAccountStart and TradeAccountStop, each with its
        /// account ID.
        /// </summary>
        private class FakeStreamer : IBaseStreamer
        {
            public List<string> Calls = new List<string>();
            public StreamerStates State => StreamerStates.IdleOrStreaming;
            public StreamerStatus Status => StreamerStatus.Started;
            public TradeScriptFlags TradeFlags => default(TradeScriptFlags);
            public string TradeMandetoryNotice => "";
            public void Start(bool noLoginRequired) { }
            public void TradeAccountStart(string accountID) => Calls.Add("start " + accountID);
            public void TradeAccountStop(string accountID) => Calls.Add("stop " + accountID);
            public void TradeSendCommand(TradeCommand command) { }
            public void TradeReqBalances(string accountID, bool manualRefresh) { }
            public void TradeReqPositions(string accountID, bool manualRefresh) { }
            public void TradeReqTransactions(string accountID, bool manualRefresh) { }
            public void TradeReqTransactions(string accountID, int numDays, bool manualRefresh) { }
            public List<MTBalancesDisplayColumn> TradeGetBalanceTemplate(string accountID) => null;
            public MTTradeTicketSettings GetTradeTicketSettings(string accountID, SymbolType symbolType) => null;
            public OrderType GetTradeEditOrderTypes(string accountID, SymbolType symbolType, OrderType initialOrderType, string initialRoute) => initialOrderType;
            public OrderTimeInForce GetTradeEditOrderTIFs(string accountID, SymbolType symbolType, OrderType initialOrderType, OrderTimeInForce initialTIF, string initialRoute) => initialTIF;
        }

        [Fact]
        public void ManagerCountsAccountStartsAndQueuesFills()
        {
            var manager = new MTTradeManager();
            try
            {
                var streamer = new FakeStreamer();
                // The key is built from "S" and "A", and the fake receives only "A".
                string key = MTTradeManager.GetAccountKey("S", "A");
                // Without GetTradeStreamer there is no streamer to start, so the call returns
                // false.
                Assert.False(manager.TradeAccountStart(key));
                manager.GetTradeStreamer = (k, onlyInit, temp) => streamer;
                // Two starts for the key reach the streamer once, and the first stop only lowers
                // the count to 1. The second stop reaches the streamer, and stopping an unknown
                // key returns false.
                Assert.True(manager.TradeAccountStart(key));
                Assert.True(manager.TradeAccountStart(key));
                Assert.True(manager.TradeAccountStop(key));
                Assert.Equal(1, manager.TradeAccountCount(key));
                Assert.True(manager.TradeAccountStop(key));
                Assert.False(manager.TradeAccountStop("S:other"));
                Assert.Equal(new[] { "start A", "stop A" }, streamer.Calls);

                var got = new List<string>();
                var done = new CountdownEvent(2);
                // One subscriber is for this account and one for all accounts, using a null key.
                // The countdown waits for both, and the lock guards the list in case callbacks run
                // on another thread.
                manager.OrderFilledSubscribe(key, (s, e) => { lock (got) got.Add("acct " + e.FilledQTY); done.Signal(); });
                manager.OrderFilledSubscribe(null, (s, e) => { lock (got) got.Add("global " + e.FilledQTY); done.Signal(); });
                manager.OnOrderFilled(new OrderFilledEventArgs(new MTTradeTransaction("S", "A"), 5, 1.5));
                Assert.True(done.Wait(5000));
                // The account subscriber runs before the global one, and each receives the filled
                // quantity 5.
                Assert.Equal(new[] { "acct 5", "global 5" }, got);
                // A null event argument throws at once instead of being queued.
                Assert.Throws<ArgumentNullException>(() => manager.OnOrderFilled(null));
            }
            finally
            {
                manager.StopNotifications();
            }
        }
    }
}
