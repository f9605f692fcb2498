/*
 * Maps prices onto price-ladder cells and sums the displayed fills that fall in a cell. Each cell
 * runs from its bottom price up to one price increment (dblPriceInc) higher, and both tests shrink
 * the bounds by 0.999999 so float rounding does not push a price into the wrong cell. FindFill
 * reads ShowFills under a lock and relies on it being sorted by price. GetQTYforPL caches a
 * quantity per symbol, side and TheQty.
 */
using PRIRONOR.Config;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase, System.Windows.Forms.IMessageFilter, ISharableObject
    {
        /// <summary>
        /// The cell is half-open. With bottom 10 and increment 0.5, a price of 10.49 is inside, but
        /// 10.5 is not, because it fails 10.5 &lt; 10.4999895.
        /// </summary>
        private bool IsPriceInCell(double Price, decimal CellBottom)
        {
            double dblCellBottom = (double)CellBottom;

            return Price >= dblCellBottom * 0.999999 && Price < (dblCellBottom + dblPriceInc) * 0.999999;
        }

        /// <summary>
        /// Recomputed only when the symbol, the side or TheQty differs from the cached key.
        /// Otherwise PLQTYCached is returned as is.
        /// </summary>
        private double GetQTYforPL(bool IsBuy)
        {
            if (Symbol.Symbol != PLQTYSym || PLQTYSide != IsBuy || PLQTYTheQty != TheQty)
            {
                // Falls back to TheQty if no sample order or leg can be built.
                double dblQTY = TheQty;
                //try to get from a sample order
                var ord = CreateNewOrderForPlacement(100, IsBuy ? "BIDS" : "ASKS");
                if (ord != null)
                {
                    var leg = ord.GetLeg(-1);
                    if (leg != null)
                    {
                        var tc = CreateNewTradeCapsule(0, leg.IsBuy, leg.OrderType, false, false, PricePegMode.None, leg);
                        dblQTY = Convert.ToDouble(leg.Quantity);
                    }
                }
                PLQTYSym = Symbol.Symbol;
                PLQTYSide = IsBuy;
                PLQTYCached = dblQTY;
                PLQTYTheQty = TheQty;
            }
            return PLQTYCached;
        }

        private FoundFill FindFill(double val, double dblPriceInc, bool GetInfoBuy = false, bool GetInfoSell = false)
        {
            FoundFill FF = new FoundFill();

            // Holding the lock keeps the list stable during the binary search and the forward
            // scan.
            lock (ShowFills)
            {
                ShownFill sf = new ShownFill();
                // Searching just below val places the start index at the first fill priced at or
                // above that point, so fills exactly at the cell bottom are included.
                sf.Price = val - 0.000001;
                int SearchIndex = ShowFills.BinarySearch(sf, fillcomparer);
                if (SearchIndex < 0) SearchIndex = ~SearchIndex;
                // Because the list is sorted by price, the scan can stop at the first fill at or
                // above the scaled cell top.
                while (SearchIndex < ShowFills.Count && ShowFills[SearchIndex].Price < (val + dblPriceInc) * 0.999999) 
                {
                    if (ShowFills[SearchIndex].Buy)
                    {
                        FF.GotBuy = true;
                        switch (ShowFills[SearchIndex].OpenClose)
                        {
                            case 'O': FF.BuyToOpen = true; break;
                            case 'C': FF.BuyToClose = true; break;
                            // A fill marked 'B' sets both the open and the close flag.
                            case 'B': FF.BuyToOpen = true; FF.BuyToClose = true; break;
                        }
                        FF.BuyQty += ShowFills[SearchIndex].Qty;
                        if (GetInfoBuy)
                        {
                            var msg = ShowFills[SearchIndex].Qty.NiceFormat() + " @ " + ShowFills[SearchIndex].Price.NiceFormat() + " at " + ShowFills[SearchIndex].DT.ToString(MTSettings.ShortTimeFormat);
                            // The header is added only while sHTML is still null.
                            if (FF.sHTML == null) FF.sHTML = "Bought:<BR> " + msg; else FF.sHTML += "<BR> " + msg;
                        }
                    }
                    else
                    {
                        FF.GotSell = true;
                        switch (ShowFills[SearchIndex].OpenClose)
                        {
                            case 'O': FF.SellToOpen = true; break;
                            case 'C': FF.SellToClose = true; break;
                            case 'B': FF.SellToOpen = true; FF.SellToClose = true; break;
                        }
                        FF.SellQty += ShowFills[SearchIndex].Qty;
                        if (GetInfoSell)
                        {
                            var msg = ShowFills[SearchIndex].Qty.NiceFormat() + " @ " + ShowFills[SearchIndex].Price.NiceFormat() + " at " + ShowFills[SearchIndex].DT.ToString(MTSettings.ShortTimeFormat);
                            if (FF.sHTML == null) FF.sHTML = "Sold:<BR> " + msg; else FF.sHTML += "<BR> " + msg;
                        }
                    }
                    SearchIndex++;
                }

            }
            return FF;
        }
    }
}
