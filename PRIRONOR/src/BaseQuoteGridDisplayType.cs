namespace PRIRONOR
{
    /// <summary>
    /// How a quote grid shows its rows: as the grid itself, or as one of the tile layouts
    /// (QuoteTileHandlerBase.GetHandler gives each tile kind its handler). Grid comes first and
    /// TileTest last: the tile template picker walks the values in this order.
    /// </summary>
    public enum BaseQuoteGridDisplayType
    {
        Grid,
        TileSimple,
        TileSimple2,
        TileIndex,
        TileLastBidAsk,
        TileSimpleChart,
        TileSimpleChart2,
        TileSimpleChartLarge,
        TileTest
    }
}
