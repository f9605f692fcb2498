using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Shared
{
    public class ImbalancesRecord
    {
        public int Count
        {
            get
            {
                return Recs.Count;
            }
        }

        /// <summary>
        /// Stores rec under Exch and overwrites its Exchange field. An empty record is not stored;
        /// it removes any previous record for that exchange.
        /// </summary>
        public void AddExchangeRec(string Exch, ImbalanceRecordOneExchange rec)
        {
            rec.Exchange = Exch;
            if (rec.IsEmpty)
            {
                if (Recs.ContainsKey(Exch))
                    Recs.Remove(Exch);
                return;
            }
            Recs[Exch] = rec;
        }

        /// <summary>
        /// Returns the first non-empty record in dictionary order, or a default empty record if
        /// every one is empty.
        /// </summary>
        public ImbalanceRecordOneExchange GetNonEmptyRec()
        {
            foreach (KeyValuePair<string, ImbalanceRecordOneExchange> pair in Recs)
            {
                if (!pair.Value.IsEmpty)
                    return pair.Value;
            }
            return new ImbalanceRecordOneExchange();
        }

        public Dictionary<string, ImbalanceRecordOneExchange> Recs = new Dictionary<string, ImbalanceRecordOneExchange>();

        public string MainExch = null;

        /// <summary>
        /// Prefers the primary exchange's record. If it is missing, it returns the first stored
        /// record, and if there are none, a default record.
        /// </summary>
        public ImbalanceRecordOneExchange MainRec
        {
            get
            {
                ImbalanceRecordOneExchange rec = new ImbalanceRecordOneExchange();
                if (MainExch != null)
                    if (Recs.TryGetValue(MainExch, out rec))
                        return rec;
                // no main exchange or not found, return first record found
                var keys = Recs.Keys;
                if (keys.Count == 0)
                    return rec;
                return Recs[keys.First()];
            }
        }

        /// <summary>
        /// Returns a new list, but the elements are struct copies, so changes made by the caller do
        /// not affect the stored records.
        /// </summary>
        public List<ImbalanceRecordOneExchange> AllRecs
        {
            get
            {
                return Recs.Values.ToList();
            }
        }
        /// <summary>
        /// No exchange specified or exchange not found: return empty record
        /// Exchange found: return its record
        /// </summary>
        /// <param name="exch"></param>
        /// <returns></returns>
        public ImbalanceRecordOneExchange GetExchangeRecord(string exch)
        {
            ImbalanceRecordOneExchange rec = new ImbalanceRecordOneExchange();
            if (!string.IsNullOrEmpty(exch))
                if (Recs.TryGetValue(exch, out rec))
                    return rec;
            return rec;
        }
    }

/// <summary>
/// This will increase in the future. It is part of the Imbalances instance, which is recycled.
/// </summary>
public struct ImbalanceRecordOneExchange
{
    public string Exchange;                 // tag 40003 B/T/P/X
    public bool IsPrimaryExchange;          // If the exchange given == PRIMARY EXCHANGE, then = true
    public string Symbol;                   // tag 55

    /// <summary>
    /// utc time of the imbalance reported at tag 52 - THis is important for staying current in active symbol contract.
    /// </summary>
    public DateTime Timestamp;              // tag 52

    public string AuctionType;              // tag 25028 - closing or opening
    public bool IsClosingAuction;           // tag 25064 = Y if closing or N if opening

    public float ClosingClearingPrice;      // tag 25011

    public float ContBookClearingPrice; // tag 25012

    public float IndicationPrice;           // tag 25003 - not actual price, but theoretical price

    public Int32 MatchVolume;                // tag 25005 - probably cumulative volume, not imbalance volume

    public string Side;                     // tag 54 S = sell, B = buy

    public float FilingPrice;               // tag 25007 - clearing price

    public Int32 TotalImbalance;             // tag 25007 - imbalance

    /// <summary>
    /// Only a side of "B" or "S" counts as data. A record with prices but no side is treated as
    /// empty and is never used to create a new symbol entry.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            return !(Side == "B" || Side == "S");
        }
    }

    public bool IsValid
    {
        get
        {
            return Symbol != null;
        }
    }

    public override string ToString()
    {
        return $"sym={Symbol}, Exch={Exchange}, {(IsPrimaryExchange ? "PRIMARY, " : "")}{(IsEmpty ? "IS EMPTY, " : "")} AuctionType={AuctionType}, Side={Side}, TotalImbalance={TotalImbalance}, IsClosing={IsClosingAuction}, Side={Side}, ClosingClearingPrice={ClosingClearingPrice}, ContBookClearingPrice={ContBookClearingPrice}, IndicationPrice={IndicationPrice}, MatchVolume={MatchVolume}, TotalImbalance={TotalImbalance}";
    }
}

    public class ImbalanceReserveEventArgs : EventArgs
    {
        public ImbalanceRecordOneExchange Record { get; private set; }    // the shared instance
        public string Symbol { get; private set; }
        public ImbalanceReserveEventArgs(string _symbol, ImbalanceRecordOneExchange _rec)
        {
            Symbol = _symbol;
            Record = _rec;
        }

    }
}
