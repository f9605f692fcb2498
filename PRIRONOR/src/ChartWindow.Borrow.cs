using System;
using System.Drawing;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class ChartWindow
    {
        /// <summary>
        /// The locate/borrow icon drawn in the main chart's legend (ChartInfo.DrawLegends): the
        /// locate state of the chart's symbol for its trading account and the icon for it.
        /// </summary>
        internal ChartBorrowIcon Borrow;

        internal class ChartBorrowIcon
        {
            readonly ChartWindow _win;

            /// <summary>The locate code shown; None when nothing shows.</summary>
            public LocateReserve.HTBIcons Which = LocateReserve.HTBIcons.None;

            /// <summary>The icon drawn in the legend; null when nothing shows.</summary>
            public Image Pic;

            public ChartBorrowIcon(ChartWindow win)
            {
                _win = win;
                LocateReserve.Changed += LocateReserve_Changed;
            }

            /// <summary>Raised when the shown locate state changes (ChartWindow.Borrow_Changed repaints).</summary>
            public event EventHandler Changed;

            /// <summary>Reads the locate state of the chart's symbol for the account it trades with.</summary>
            public void Update()
            {
                string acctKey = null;
                if (_win.Account != null && _win.TradingEnabled) acctKey = _win.Account.AccountKey;
                string symbol = _win.StrSymbol;
                LocateReserve.HTBIcons code = string.IsNullOrWhiteSpace(symbol) || acctKey == null ? LocateReserve.HTBIcons.None : LocateReserve.GetSymbolDisplay(symbol, acctKey);
                Image newPic = null;
                if (code != LocateReserve.HTBIcons.None)
                    newPic = new MTCellImage().GetValueImage(MTCellImage.ImageClickType.Locate, (MTSymbolImageCode)code, Color.Transparent, Color.Black);
                bool changed = code != Which || (newPic == null) != (Pic == null);
                Which = code;
                Pic = newPic;
                if (changed) Changed?.Invoke(this, EventArgs.Empty);
            }

            void LocateReserve_Changed(object sender, EventArgs e)
            {
                if (_win.IsDisposed || _win.Borrow != this) return;
                Update();
            }

            public void DisposeIt()
            {
                LocateReserve.Changed -= LocateReserve_Changed;
                Changed = null;
                Pic = null;
            }
        }
    }
}
