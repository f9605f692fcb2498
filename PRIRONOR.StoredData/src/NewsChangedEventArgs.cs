namespace PRIRONOR.StoredData
{
    using System.Collections.Generic;
    using PRIRONOR.Shared;

    /// <summary>
    /// News changed event Arguments class.
    /// </summary>
    public class NewsChangedEventArgs : System.EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="NewsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="Symbol">The symbol of the news item that changed.</param>
        /// <param name="ChangeType">The type of change to news.</param>
        /// <param name="NewsDate">The date.</param>
        /// <param name="NewsItemID">The ID of the news item that changed.</param>
        public NewsChangedEventArgs(string symbol, ValueChangeType changeType, System.DateTime newsDate, int newsItemID)
        {
            // SymbolList is not set here, so it stays null until something in the same assembly
            // assigns it.
            this.Symbol = symbol;
            this.ChangeType = changeType;
            this.NewsDate = newsDate;
            this.NewsItemID = newsItemID;
        }

        /// <summary>
        ///     Gets the Symbol.
        /// </summary>
        public string Symbol { get; private set; }

        /// <summary>
        /// Gets the symbol list.
        /// </summary>
        public List<string> SymbolList { get; internal set; }

        /// <summary>
        ///     Gets the ChangeType.
        /// </summary>
        public ValueChangeType ChangeType { get; private set; }

        /// <summary>
        ///     Gets the NewsDate.
        /// </summary>
        public System.DateTime NewsDate { get; private set; }

        /// <summary>
        ///     Gets the NewsItemID.
        /// </summary>
        public int NewsItemID { get; private set; }
    }
}
