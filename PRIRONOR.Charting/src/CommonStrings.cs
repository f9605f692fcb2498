/*
 * Gathers fixed label text as const strings so every indicator that uses one shows the same
 * wording; because these are constants, each value is compiled into every assembly that references
 * it, and changing one means rebuilding those assemblies.
 */
namespace PRIRONOR.Charting
{
    /// <summary>Labels shared by the parameter definitions of several indicators.</summary>
    public static class CommonStrings
    {
        /// <summary>The width sample of a number box offered on every chart kind.</summary>
        public const string AllCharts = "12345678";
        public const string BasedOn = "Based On";
        public const string BearishBand = "Bearish Band";
        public const string BullishBand = "Bullish Band";
        /// <summary>
        /// The four line labels pair Top and Btm with Bear and Bull, and editing one changes every
        /// label that uses it.
        /// </summary>
        public const string TopBearLine = "Top Bear Line";
        public const string BtmBearLine = "Btm Bear Line";
        public const string TopBullLine = "Top Bull Line";
        public const string BtmBullLine = "Btm Bull Line";
        public const string UpperN = "Upper Neutral";
        public const string LowerN = "Lower Neutral";
        public const string MA1 = "MA 1";
        public const string MA2 = "MA 2";
        public const string MAType = "MA Type";
        public const string Overbought = "Overbought";
        public const string Oversold = "Oversold";
        public const string Period = "Period";
        public const string PrevMACD = "Prev. MACD";
        public const string Signal = "Signal";
        public const string Smooth = "Smooth";
        public const string Smoothing = "Smoothing";
        public const string UseWildersEMA = "Use Wilder's EMA";
        public const string ZeroMACD = "Zero MACD";
    }
}
