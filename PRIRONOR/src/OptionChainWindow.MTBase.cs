/*
 * Exposes the option chain window's symbol-link and streaming settings. Each setter forwards the
 * value to both side grids and, where relevant, the quote panel. The getters read from the left
 * grid alone. LinkOptionSymbol also rebuilds the symbol-link selector's choices.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.ComponentModel;


namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {
        private bool _linkOptionSymbol = false;
        [Browsable(true)]
        [DisplayName("LinkOptionSymbol")]
        [Category(CATEGORYNAME_BEHAVIOUR)]
        public bool LinkOptionSymbol
        {
            get { return _linkOptionSymbol; }
            // Updates both grids, then rebuilds the link selector. The selector is cleared first,
            // keeps option choices, and offers the active-window choice only while option linking
            // is off. The earlier link color is then restored.
            set
            {
                if (_linkOptionSymbol == value)
                    return;
                _linkOptionSymbol = value;
                LeftGridUC.SymbolLinkOnAnyColumn = _linkOptionSymbol;
                RightGridUC.SymbolLinkOnAnyColumn = _linkOptionSymbol;

                // Saved before the selector is cleared, so it can be re-applied after Populate.
                MTLinkColor saveCol = SymbolLinkColor;
                if (SymbolLinkObject != null)
                {
                    //set off first, then update other properties
                    SymbolLinkObject.SetValue(MTLinkColor.None);
                    SymbolLinkObject.IncludeOptionChoices = true;
                    SymbolLinkObject.IncludeActiveWindow = !_linkOptionSymbol;
                    SymbolLinkObject.Populate();
                    // When linking is being turned on and SymbolLinkColor reads OptionSymbol, the
                    // saved color is not re-applied.
                    if (value && SymbolLinkColor == MTLinkColor.OptionSymbol)
                        return;
                    //set previous link value
                    SymbolLinkObject.SetValue(saveCol);
                }

            }
        }

        /// <summary>
        /// Ignores both arguments. It always includes option choices and passes the current
        /// LinkOptionSymbol.
        /// </summary>
        protected override void InitSymbolLinking(bool includeOptionChoices = false, bool linkOptionSymbol = false)
        {
            base.InitSymbolLinking(true, LinkOptionSymbol);
        }

        public BaseGrid LeftGrid
        {
            get { return LeftGridUC.Grid; }
        }

        public BaseGrid CenterGrid
        {
            get { return CenterGridUC.Grid; }
        }

        public BaseGrid RightGrid
        {
            get { return RightGridUC.Grid; }
        }
        public Streamer.Streamer CurrentStreamer { get { return LeftGridUC.CurrentStreamer; } }
        public string StreamerID
        {
            get { return LeftGridUC?.StreamerID; }
            // LookupSource is derived from the new ID, both grids switch streamer, and then the
            // quote panel takes the left grid's resulting streamer.
            set
            {
                LookupSource = LookupSymbols.LookupSourceFromStreamerID(value);
                LeftGridUC.StreamerID = value;
                RightGridUC.StreamerID = value;
                quotePanel.CurrentStreamer = CurrentStreamer;
            }
        }
        public StreamerSymbolSubType L1SubType
        { get { return LeftGridUC.L1SubType; } }
        public int StreamRefreshInterval
        {
            get { return LeftGridUC.StreamRefreshInterval; }
            set
            {
                LeftGridUC.StreamRefreshInterval = value;
                RightGridUC.StreamRefreshInterval = value;
                quotePanel.StreamRefreshInterval = value;
            }
        }

        public bool QuotesActive
        {
            get { return LeftGridUC.QuotesActive; }
            set
            {
                LeftGridUC.QuotesActive = value;
                RightGridUC.QuotesActive = value;
                quotePanel.SetQuotesActive(value, true);
                quotePanel.CurrentStreamer = CurrentStreamer;
                // Records that QuotesActive has been assigned at least once. After switching
                // quotes, the quote panel gets the left grid's streamer again.
                quotesActiveSet = true;
            }
        }

        public MTColumns AllColumns
        {
            get { return LeftGridUC.AllColumns; }
        }
    }
}
