/*
 * Parses symbol text with MTSymbolContract and the list helpers. A leading character sets the
 * instrument kind: "." for options, "@" for futures, "#" for cash or crypto, and "^" for the
 * shifted-month options tested here. An underscore tail carries expiry, call/put and strike. A
 * colon, dollar sign and asterisk add exchange, currency and multiplier. Each test reads the
 * parsed fields back rather than the original text.
 */
using System;
using System.Linq;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class SymbolTests
    {
        [Fact]
        public void OptionSymbolSplitsIntoItsParts()
        {
            // The tail 240119C150 reads as year 24, month 01, day 19, "C" for a call, and a strike
            // of 150.
            var c = new MTSymbolContract(".AAPL_240119C150");
            Assert.Equal(SymbolType.Option, c.SymbolType);
            Assert.Equal("AAPL", c.Symbol);
            Assert.Equal(new[] { 2024, 1, 19 }, new[] { c.Year, c.Month, c.Day });
            Assert.True(c.CallPut);
            Assert.Equal(150m, c.StrikePrice);
        }

        [Theory]
        [InlineData("@ESZ24", SymbolType.Future, "ES", 12, 2024, null)]
        [InlineData("@BTC.USD_240329", SymbolType.CryptoFut, "BTC", 3, 2024, "USD")]
        [InlineData("#EUR.USD", SymbolType.Cash, "EUR", 0, 0, "USD")]
        public void FuturesAndCashSymbols(string text, SymbolType type, string root, int month, int year, string currency)
        {
            var c = new MTSymbolContract(text);
            Assert.Equal(type, c.SymbolType);
            Assert.Equal(root, c.Symbol);
            Assert.Equal(month, c.Month);
            Assert.Equal(year, c.Year);
            // The plain future carries no currency in its text, so null skips that check.
            if (currency != null) Assert.Equal(currency, c.Currency);
        }

        [Fact]
        public void DottedFutureRootsCryptoPairsAndShiftedMonthLetters()
        {
            var hhi = new MTSymbolContract("@HHI.HKZ24");
            // The root keeps its inner dot, and the trailing Z24 gives month 12 of 2024.
            Assert.Equal((SymbolType.Future, "HHI.HK", 12, 2024), (hhi.SymbolType, hhi.Symbol, hhi.Month, hhi.Year));
            // Both strings start with "#" and hold a dotted pair, yet one reads as crypto and the
            // other as cash. So the kind depends on the pair itself and not only on the prefix.
            Assert.Equal(SymbolType.Crypto, MTSymbolContract.GetSymbolType("#BTC.USD"));
            Assert.Equal(SymbolType.Cash, MTSymbolContract.GetSymbolType("#EUR.USD"));

            // ONG options' letters run one month ahead: November is "Z", and "F" is December.
            var ong = new MTSymbolContract("^ONG_241115C50");
            Assert.Equal(11, ong.Month);
            Assert.Equal("Z", ong.MonthCode);
            // MonthCode1 gives a month number as text: 12 for this month-11 contract, one ahead
            // like its letter.
            Assert.Equal("12", ong.MonthCode1);
            ong.MonthCode = "F";
            // Setting MonthCode to "F" gives Month 12 under the shifted scheme. Setting MonthCode1
            // to "1" afterwards leaves Month at 12.
            Assert.Equal(12, ong.Month);
            ong.MonthCode1 = "1";
            Assert.Equal(12, ong.Month);
        }

        [Fact]
        public void ExchangeCurrencyAndMultiplierAfterTheSeparator()
        {
            var c = new MTSymbolContract("IBM:NYSE$USD*50");
            // Each field follows its own separator: ":" for exchange, "$" for currency, "*" for
            // the multiplier, which reads back as the double 50.
            Assert.Equal(("IBM", "NYSE", "USD", 50d), (c.Symbol, c.Exchange, c.Currency, c.CostMultiplier));
        }

        [Fact]
        public void BadOptionTailLeavesTheSymbolWhole()
        {
            var c = new MTSymbolContract(".AAPL_2401XXC0");
            // "XX" is no valid month, so the tail is not split off. Everything after the leading
            // dot stays the symbol, and Month keeps 0.
            Assert.Equal("AAPL_2401XXC0", c.Symbol);
            Assert.Equal(0, c.Month);
        }

        [Fact]
        public void SymbolListsAreSplitOnAnySeparator()
        {
            // Commas, semicolons, spaces and line breaks all split the list, and blank input gives
            // an empty array. MTSymbol.ToList wraps each piece in an MTSymbol.
            Assert.Equal(new[] { "IBM", "MSFT", "AAPL", "GE" }, MTUtil.ParseSymbolsToArray("IBM, MSFT;AAPL\r\nGE"));
            Assert.Empty(MTUtil.ParseSymbolsToArray("  "));
            Assert.Equal(new[] { "IBM", "MSFT" }, MTSymbol.ToList("IBM MSFT").Select(s => s.Symbol));
        }
    }
}
