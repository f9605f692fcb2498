using System.ComponentModel;
using PRIRONOR.Config;

namespace PRIRONOR
{
    /// <summary>
    /// The saved layout of a portfolio window's index panel: its grid layout, the index symbols
    /// it shows, their streamer and refresh rate.
    /// </summary>
    [System.Serializable]
    public class MTIndexPanelLayout : MTLayoutQuoteGrid
    {
        public string Symbols;

        public string StreamerID;

        /// <summary>
        /// Seconds between refreshes; 0 is taken as 30 when applied.
        /// </summary>
        [DefaultValue(30)]
        public int RefreshRate = 30;

        public MTIndexPanelLayout()
        {
        }

        public MTIndexPanelLayout(MTLayoutBase baseParams) : base(baseParams)
        {
        }
    }
}
