namespace PRIRONOR
{
    /// <summary>
    /// How a trade fill is marked on a chart and a depth window (the user setting CHART_TradeFillsImage).
    /// </summary>
    public enum ChartFillImage
    {
        None,
        Arrow,
        Dot,
        Circle,
        Diamond
    }
}
