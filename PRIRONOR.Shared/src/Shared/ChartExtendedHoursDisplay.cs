namespace PRIRONOR.Shared
{
    /// <summary>
    /// Which hours of a trading day a chart or calculation covers.
    /// </summary>
    public enum ChartExtendedHoursDisplay
    {
        /// <summary>
        /// Use the user's setting.
        /// </summary>
        Default = 0,
        NotSet = Default,
        /// <summary>
        /// Regular trading hours only.
        /// </summary>
        Never = 1,
        None = Never,
        /// <summary>
        /// Pre-market, regular and post-market hours (rollover to rollover).
        /// </summary>
        Always = 2,
        Show = Always,
        Include_Regular_and_Extended_Hours = Always,
        /// <summary>
        /// The whole day including the overnight session.
        /// </summary>
        Overnight = 3,
        All = Overnight,
        // Other spellings used by the program's files (aliases, after the members so those keep their names).
        Unspecified = Default,
        Automatic = Default,
        Display = Default,
        Contiguous = Never,
        ExtendedHoursAlways = Always,
        IncludePremarketPostMarket = Always,
        PREMARKET_AFTERMARKET = Always,
        Include_ExclseGaps = Always,
        Max = Overnight,
    }
}
