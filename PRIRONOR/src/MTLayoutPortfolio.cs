using System.ComponentModel;
using System.Drawing;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The saved layout of a portfolio window: the quote grid's layout plus the window's status
    /// bar, flip timer, totals row, index panel, scanner settings and the selection and scroll
    /// position to restore. Symbol is the portfolio's ID.
    /// </summary>
    [System.Serializable]
    public class MTLayoutPortfolio : MTLayoutQuoteGrid
    {
        [DefaultValue(true)]
        public bool ShowStatusBar = true;

        /// <summary>
        /// Seconds each symbol stays linked while the flip timer runs.
        /// </summary>
        [DefaultValue(15)]
        public int FlipSeconds = 15;

        public MTLinkColor FlipColor = MTLinkColor.None;

        [DefaultValue(true)]
        public bool ShowTotalRow = true;

        [DefaultValue(false)]
        public bool ShowIndexPanel = false;

        public MTIndexPanelLayout IndexPanelLayout;

        [DefaultValue(0f)]
        public float IndexFontSizeIncrease = 0f;

        public MTLayoutScan ScanInfo;

        [DefaultValue(-1)]
        public int InitSelTopIndex = -1;
        [DefaultValue(-1)]
        public int InitSelBottomIndex = -1;
        public string InitSelTopItemID;
        public string InitSelBottomItemID;
        public Point InitScrollPosition;

        /// <summary>
        /// A display type to give the portfolio once when the layout is applied (a reset layout
        /// carries it, since the display type is kept per portfolio).
        /// </summary>
        public BaseQuoteGridDisplayType? layoutResetPortDisplayType;

        public MTLayoutPortfolio()
        {
        }

        public MTLayoutPortfolio(MTLayoutBase baseParams) : base(baseParams)
        {
        }
    }
}
