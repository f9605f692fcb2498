/*
 * Carries a clicked quote price and its OrderUpdateType to event handlers.
 */
using System;
using System.Windows.Forms;
using PRIRONOR.Trading;
using DevComponents.DotNetBar;

namespace PRIRONOR.Trading
{
    public class QuotePriceClickedEventArgs : EventArgs
    {
        public QuotePriceClickedEventArgs(double price, OrderUpdateType priceType)
        {
            this.Price = price;
            this.PriceType = priceType;
        }
        /// <summary>
        /// Private setters mean only the constructor assigns these, so handlers can read the price
        /// and type but never change them.
        /// </summary>
        public double Price { get; private set; }
        public OrderUpdateType PriceType { get; private set; }
    }



}
