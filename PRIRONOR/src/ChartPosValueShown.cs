using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>The figure a chart's position capsule shows above it (the user's choice, kept in the trading settings).</summary>
    public enum ChartPosValueShown
    {
        [Description("Unrealized P/L")]
        UnrealizedPL = 0,
        [Description("Unrealized P/L per share")]
        UnrealizedPLPerShare,
        [Description("Unrealized P/L %")]
        UnrealizedPLPercent,
        [Description("Realized P/L today")]
        RealizedPL,
        [Description("Market value")]
        MarketValue,
        [Description("Cost basis")]
        CostBasis,
    }
}
