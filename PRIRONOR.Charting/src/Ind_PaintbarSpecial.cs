/*
 * ImbalanceAccess exposes auction-imbalance data for one symbol by looking up the symbol's record
 * through Imbalances.GetSymbolRec on every property read, so each value comes from the record as
 * it is at that moment and nothing is cached here. The SymbolData passed in is used only by Change
 * to pick a reference price. ExposedPaintbarProperties builds, once, a sorted list of
 * "Imbalance."-prefixed public property names. Ind_PaintbarSpecial is a paintbar that hides two of
 * its inherited parameters.
 */
using System;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;


namespace PRIRONOR.Charting
{
    [MTNoAutoComplete]
    public class ImbalanceAccess
    {
        string Sym;
        SymbolData SymbolData;

        [MTNoAutoComplete]
        public ImbalanceAccess(string _sym, SymbolData _data)
        {
            Sym = _sym;
            SymbolData = _data;
        }

        /// <summary>
        /// Each property does its own lookup, so reading several properties means several separate
        /// calls to GetSymbolRec.
        /// </summary>
        public int Shares { get { return Imbalances.GetSymbolRec(Sym).TotalImbalance; } }
        public int MatchedShares { get { return Imbalances.GetSymbolRec(Sym).MatchVolume; } }
        public double NearPrice { get { return Imbalances.GetSymbolRec(Sym).ContBookClearingPrice; } }
        public double IndicationPrice { get { return Imbalances.GetSymbolRec(Sym).IndicationPrice; } }
        public DateTime TimeStamp { get { return Imbalances.GetSymbolRec(Sym).Timestamp; } }
        public string Side { get { return Imbalances.GetSymbolRec(Sym).Side; } }

        public double Change
        {
            get
            {
                var rec = Imbalances.GetSymbolRec(Sym);
                double benchmark;
                // A closing auction compares against Last, which needs SymbolData to be a
                // SymbolPersistentData; any other type makes this cast throw InvalidCastException.
                if (rec.IsClosingAuction)
                    benchmark = ((SymbolPersistentData)SymbolData).Last;
                else
                    benchmark = SymbolData.PrevClose;
                // A zero benchmark returns 0 instead of the bare clearing price; otherwise a
                // clearing price of 50.25 against a benchmark of 50.00 gives 0.25.
                if (benchmark == 0) return 0;
                return rec.ContBookClearingPrice - benchmark;
            }
        }

        static List<string> _exposedPaintbarProperties = new List<string>();
        public static List<string> ExposedPaintbarProperties
        {
            get
            {
                lock (_exposedPaintbarProperties)
                {
                    // An empty list means not built yet; the lock makes the first callers build it
                    // only once. Only instance properties are reflected, so this static property
                    // is not listed.
                    if (_exposedPaintbarProperties.Count == 0)
                    {
                        var props = typeof(ImbalanceAccess).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
                        var exposedProps = new List<System.Reflection.PropertyInfo>();
                        foreach (var prop in props)
                        {
                            _exposedPaintbarProperties.Add("Imbalance." + prop.Name);
                        }
                        _exposedPaintbarProperties.Sort();
                    }
                }
                return _exposedPaintbarProperties;
            }
        }

    }




    public class Ind_PaintbarSpecial : Ind_Paintbar
    {
        public Ind_PaintbarSpecial()
        {
            // Indexes 1 and 16 must exist in the base ParamDefinitions, or construction throws.
            this.ParamDefinitions[1].HideParam = true;
            this.ParamDefinitions[16].HideParam = true;
        }
    }

}
