/*
 * Holds the saved layout settings for the high/low scroller window: the column view, font size
 * increase, row colouring, the symbol, description, high/low and port filters, and the colour
 * scheme ID. Settings from a general layout can be copied in through the constructor that takes a
 * base layout.
 */
namespace PRIRONOR
{
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

	[Serializable]
    public class MTLayoutHiLoScroller : PRIRONOR.Config.MTLayoutBase, IColorSchemeLayout
	{
		public ColumnView CurrentView;
        public override string WindowDescription()
        {
            return "";
        }

	    /// <summary>
	    /// Defaults to the trade log colour scheme until one is assigned through ColorSchemeID.
	    /// </summary>
	    private string _colorSchemeID = "DEFTRADELOG";
        
	    public float FontSizeIncrease = 0;
		public bool ColorFullRow = false;
        public string FilterSymbol = null;
        public string FilterDesc = null;
        public bool FilterShowHigh = true;
        public bool FilterShowLow = true;
        public string FilterPortID = null;

		[DefaultValue(false)]
        public bool AutoFilterLinkedSymbol = false;
        public MTLayoutHiLoScroller() {}
        public MTLayoutHiLoScroller(MTLayoutBase baseParams)
        {
            baseParams.CopyTo(this);
        }

        public string ColorSchemeID
        {
	        get { return _colorSchemeID; }
	        set { _colorSchemeID = value; }
        }
    }
}
