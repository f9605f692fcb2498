using System;
using System.Drawing;
using C1.Win.C1Tile;

namespace PRIRONOR
{
    /// <summary>
    /// A tile of a quote grid shown as tiles. It keeps the quote values last put on it (the
    /// handler's Set* methods compare against them to skip needless repaints) and the inline
    /// chart image drawn on it. Tag holds the row's QuoteRowManager.
    /// </summary>
    public class QuoteTile : Tile
    {
        public string qSymbol;
        public string qName;
        public DateTime qTimestamp;
        public double qLast;
        public float qLastSize;
        public double qBid;
        public float qBidSize;
        public double qAsk;
        public float qAskSize;
        public double qChange;
        public double qChangePT;
        public long qVolume;
        public double qHigh;
        public double qLow;
        public bool? qTick;

        /// <summary>
        /// The inline chart image drawn by the handler's DrawChart.
        /// </summary>
        public Image Chart;
    }
}
