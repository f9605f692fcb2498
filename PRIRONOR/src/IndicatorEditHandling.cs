namespace PRIRONOR
{
    /// <summary>
    /// The click on a chart indicator that opens its editor (the user setting CHART_IndEditAction).
    /// </summary>
    public enum IndicatorEditHandling
    {
        DoubleClick,
        SingleClick
    }
}
