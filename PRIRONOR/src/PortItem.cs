using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// One row of a portfolio: a symbol (or a separator "--name", or cash "$CASH...") with the
    /// holding's quantity, price paid, commission and note. ItemID identifies the row, so the
    /// same symbol may stand on several rows.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PortNodeItem))]
    public class PortItem : IQuoteItem
    {
        private string _itemID = null;

        public PortItem()
        {
        }

        public PortItem(string symbol)
        {
            Symbol = symbol;
        }

        public PortItem(string symbol, string itemID)
        {
            Symbol = symbol;
            _itemID = itemID;
        }

        public PortItem(MTSymbol symbol, string itemID)
            : this(symbol?.Symbol, itemID)
        {
        }

        /// <summary>
        /// Made once on first read and saved with the portfolio.
        /// </summary>
        public string ItemID
        {
            get
            {
                if (_itemID == null) _itemID = MTUtil.GenerateShortID();
                return _itemID;
            }
            set { _itemID = value; }
        }

        public string Symbol { get; set; }

        [DefaultValue(0D)]
        public double QTY { get; set; }

        /// <summary>
        /// Price paid for one unit.
        /// </summary>
        [DefaultValue(0D)]
        public double Paid { get; set; }

        [DefaultValue(0D)]
        public double Comm { get; set; }

        [DefaultValue(null)]
        public string Note { get; set; }

        public DateTime PurchaseDate { get; set; }

        /// <summary>
        /// Position in the portfolio's list; -1 marks an item that was just moved.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public int Pos { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsSeparator { get { return MTSymbol.IsSymbolSeparator(Symbol); } }

        [XmlIgnore, JsonIgnore]
        public bool IsDefaultSeparator { get { return MTSymbol.IsSymbolDefaultSeparator(Symbol); } }

        [XmlIgnore, JsonIgnore]
        public bool IsCash { get { return Symbol != null && Symbol.StartsWith("$CASH"); } }

        /// <summary>
        /// Cost of the holding: paid price times quantity times the symbol's multiplier, plus the
        /// commission.
        /// </summary>
        public virtual double GetCost(ICostMult data)
        {
            double mult = (data == null || data.CostMultiplier == 0) ? 1 : data.CostMultiplier;
            return Paid * QTY * mult + Comm;
        }

        public virtual double GetValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0 || symbolData == null) return 0;
            return symbolData.Last * QTY * _mult(symbolData);
        }

        public virtual double GetPrevCloseValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0 || symbolData == null) return 0;
            double price = symbolData.PrevClose == 0 ? symbolData.Last : symbolData.PrevClose;
            return price * QTY * _mult(symbolData);
        }

        public virtual double GetOpenValue(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0 || symbolData == null) return 0;
            return symbolData.Open * QTY * _mult(symbolData);
        }

        /// <summary>
        /// Gain in dollars: value now less the cost.
        /// </summary>
        public virtual double GetGainDLR(IMTExposedSymbolData symbolData)
        {
            if (QTY == 0 || symbolData == null) return 0;
            return GetValue(symbolData) - GetCost(symbolData);
        }

        private static double _mult(ICostMult data)
        {
            return data.CostMultiplier == 0 ? 1 : data.CostMultiplier;
        }

        /// <summary>
        /// A portfolio row holding a trade position: its symbol, quantity (negative when short)
        /// and price paid.
        /// </summary>
        /// <summary>Copy of an item pasted or dropped from another portfolio; the caller gives it a new ItemID.</summary>
        public static PortItem NewPortItem(PortItem source)
        {
            return source?.Clone();
        }

        public static PortItem NewPortItem(PRIRONOR.Trading.MTTradePosition position)
        {
            return new PortItem(position.Symbol)
            {
                QTY = position.IsShort ? -Math.Abs(position.QTY) : position.QTY,
                Paid = position.Paid,
            };
        }

        /// <summary>
        /// A portfolio row holding a transaction: its symbol, the filled quantity (else the
        /// ordered one) and the fill price (else the limit price), dated when ordered.
        /// </summary>
        public static PortItem NewPortItem(PRIRONOR.Trading.MTTradeTransaction transaction)
        {
            double filled = transaction.FilledQTY;
            return new PortItem(transaction.Symbol)
            {
                QTY = filled != 0 ? filled : transaction.QTY,
                Paid = filled != 0 ? transaction.FilledPrice : transaction.LimitPrice,
                PurchaseDate = transaction.OrderDT,
            };
        }

        /// <summary>
        /// Gives the row a new ItemID (a copy of a row becomes a row of its own).
        /// </summary>
        public void GenerateNewID()
        {
            _itemID = MTUtil.GenerateShortID();
        }

        public PortItem Clone()
        {
            // The ID is made on the row before copying, so every copy names the same row.
            string id = ItemID;
            PortItem item = (PortItem)MemberwiseClone();
            return item;
        }

        public override string ToString()
        {
            return $"ItemID={_itemID}, Symbol={Symbol}, QTY={QTY}, Paid={Paid}, Pos={Pos}";
        }
    }

    /// <summary>
    /// A group header row ("--Group name") of a portfolio shown as a tree. PortPT is the group's
    /// share of the portfolio's value; IsCollapsed keeps the node's state.
    /// </summary>
    [Serializable]
    public class PortNodeItem : PortItem
    {
        public PortNodeItem()
        {
        }

        public PortNodeItem(string symbol) : base(symbol)
        {
        }

        public PortNodeItem(string symbol, string itemID) : base(symbol, itemID)
        {
        }

        [DefaultValue(false)]
        public bool IsCollapsed { get; set; }

        [XmlIgnore, JsonIgnore]
        public double PortPT { get; set; }
    }
}
