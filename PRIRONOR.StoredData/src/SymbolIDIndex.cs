using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRONOR.Util;

namespace PRIRONOR.StoredData
{
    /// <summary>
    /// Holds two sorted views of the same symbol/id/timestamp records, one ordered by symbol and
    /// one by id. It also keeps a pipe-separated string "symbol|id|stamp|..." that is written back
    /// to storage.
    /// </summary>
    public class SymbolIDIndex
    {
        public struct SymbolIDItem : IComparable
        {
            public enum CompareType { Symbol, Index };
            /// <summary>
            /// Each item decides how it is compared, so symIDList has to hold Symbol items and
            /// indexlist Index items for their sorts and searches to work.
            /// </summary>
            CompareType HowToCompare;
            public string Symbol;
            public int index;
            public long timestamp;

            public int CompareTo(object obj)
            {
                return HowToCompare == CompareType.Symbol ? Symbol.CompareTo(((SymbolIDItem)obj).Symbol) : index.CompareTo(((SymbolIDItem)obj).index);
            }
            public SymbolIDItem(CompareType howtocompare, string symbol, int ind, long ts)
            {
                HowToCompare = howtocompare;
                Symbol = symbol;
                index = ind;
                timestamp = ts;
            }

            public override string ToString()
            {
                return String.Format("Symbol={0}, index={1}, timestamp={2}",Symbol,index,timestamp);
            }
        };
        public SymbolIDItem[] symIDList;
        public SymbolIDItem[] indexlist;
        private int _capacity; // the size of the arrays
        private int _totitems;   // the number of valid entries in the arrays
        private string _stringToStore = null;
        /// <summary>
        /// Stored stamps are padded to 11 digits by stampformat. UpdateTimestampInSymbolList relies
        /// on this fixed width to replace them in place.
        /// </summary>
        public static int stamplength = 11;


        public static long TickToStamp(long ticks)
        {
            // A stamp counts whole seconds, so anything below a second is lost. For example,
            // 25,000,000 ticks becomes a stamp of 2.
            return ticks / TimeSpan.TicksPerSecond;
        }
        public static long StampToTick(long stamp)
        {
            return stamp * TimeSpan.TicksPerSecond;
        }

        // return number of valid entries in the arrays
        public int Count
        {
            get
            {
                return _totitems;
            }
        }
        public string stampformat = "00000000000";

        private int _maxindex = 1;
        public bool Recreated = false;
        public SymbolIDIndex(string str)
        {
            this.Recreated = false;
            this._stringToStore = str;
            char [] seps = {'|'};
            // Every three fields make one record; empty fields are dropped, so an empty field
            // throws the triplets out of step.
            string[] arr = str.Split(seps,StringSplitOptions.RemoveEmptyEntries);

            // len it one and a half times as big as it needs to be to make adding items faster
            int len = (int)((arr.Length/3) * 1.5);
            symIDList = new SymbolIDItem[len];
            indexlist = new SymbolIDItem[len];
            _totitems = arr.Length/3;
            _capacity = len;
            int pos = 0;
            for(int i = 0; i < arr.Length-2; i+=3)
            {
                string sym = arr[i];
                int ind = 0;
                long tick = 0;
                try
                {
                    ind = Int32.Parse(arr[i+1]);
                    tick = Int64.Parse(arr[i+2]);
                }
                catch (Exception e)
                {
                    // Keeps only what was parsed up to the bad triplet, and then rebuilds the
                    // stored string from those records.
                    _totitems = pos;
                    Recreated = true;
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, String.Format("symbol ID index error - not reading more: {0}, {1}, {2} {3} {4}  ==={5}===",arr[i+1],arr[i+2],i+1,i+2,arr.Length, str.Substring(0,Math.Min(1500,str.Length))),null, e, null);
                    break;
                }
                symIDList[pos] = new SymbolIDItem(SymbolIDItem.CompareType.Symbol,sym,ind,tick);
                indexlist[pos] = new SymbolIDItem(SymbolIDItem.CompareType.Index,sym,ind,tick);
                // Tracks the highest id seen, so AddToSymList hands out ids above it.
                if (ind > _maxindex) _maxindex = ind;
                ++pos;
            }
            Array.Resize<SymbolIDItem> (ref symIDList,pos);
            Array.Resize<SymbolIDItem> (ref indexlist,pos);

            Sort();
            if (Recreated) RecreateStorageString();

        }
        public string StringToStore
        {
            get 
            {
                return _stringToStore;
            }
        }

        // take the data contained in the sorted lists and reorganise some bits to recreate the string
        public int RecreateStorageString()
        {
            StringBuilder b = new StringBuilder();
            for(int i = 0; i < _totitems; ++i)
            {
                if (symIDList[i].timestamp == 0)
                    b.Append((String)Convert.ChangeType(symIDList[i].Symbol,typeof(String))).Append('|').Append(symIDList[i].index).Append('|').Append(0L.ToString(stampformat)).Append('|');
                else
                    b.Append((String)Convert.ChangeType(symIDList[i].Symbol,typeof(String))).Append('|').Append(symIDList[i].index).Append('|').Append(symIDList[i].timestamp.ToString(stampformat)).Append('|');
            }
            _stringToStore = b.ToString();
            return _stringToStore.Length;
        }


        // change the size of the arrays in _capacity
        public void Resize(int newlength)
        {
            Array.Resize<SymbolIDItem> (ref symIDList,newlength);
            Array.Resize<SymbolIDItem> (ref indexlist,newlength);
            _capacity = newlength;
        }

        // sort the index
        public void Sort()
        {
            Array.Sort<SymbolIDItem>(symIDList,0,_totitems);
            Array.Sort<SymbolIDItem>(indexlist,0,_totitems);
        }

        // find the position of the first occurence of the specified 'val' in the arrays
        public int FindSymbolPosition(string val)
        {
            try
            {
                // Compares with string.CompareTo, which uses the current culture; the Sort calls
                // use the same comparison, so the order and the search agree.
                return Array.BinarySearch<SymbolIDItem>(symIDList,0,_totitems,new SymbolIDItem(SymbolIDItem.CompareType.Symbol,val,0,0));
            }
            catch (Exception)
            {
                return Array.BinarySearch<SymbolIDItem>(symIDList,0,_totitems,new SymbolIDItem(SymbolIDItem.CompareType.Symbol,val,0,0));
            }

        }

        // find the position of the first occurence of the specified 'ind' in the arrays
        public int FindIndexPosition(int ind)
        {
            return Array.BinarySearch(indexlist,0,_totitems,new SymbolIDItem(SymbolIDItem.CompareType.Index,null,ind,0));
        }

        // associated to the specified 'ind'
        public string GetSymbolFromIndex(int ind)
        {
            int i = FindIndexPosition(ind);
            if (i >= 0) return indexlist[i].Symbol;
            else return null;
        }
        
        // return all the symbols in the list
        public List<string> GetAllSymbols()
        {
            // Walks the whole array, including unused slots past Count, and filters out empty
            // symbols.
            var symList = symIDList.Where(indexRec => !String.IsNullOrWhiteSpace(indexRec.Symbol)).Select(indexRec => indexRec.Symbol).ToList();
            return symList;
        }
        
        // return the positions of all the symbols in the list
        public List<int> GetAllSymbolPos()
        {
            List<int> symList = new List<int>();
            for (int i = 0; i < symIDList.Length; ++i)
            {
                if (!String.IsNullOrWhiteSpace(symIDList[i].Symbol))
                    symList.Add(i);
            }

            return symList;
        }

        // associated to the specified 'symbol'
        public int GetIndexFromSymbol(string val)
        {
            int i = FindSymbolPosition(val);
            if (i < 0) return -1;
            return symIDList[i].index;
        }

        // associated to the specified symbol position
        public int GetIndexForSymbolIndexPos(int pos)
        {
            if (pos < 0 || pos > _totitems-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to GetIndexForSymbolIndexPos",String.Format("_totitems={0}, ind={1}",_totitems,pos));
                excep.Source = "NewsSymbolIndex";
                throw excep;
            }
            return symIDList[pos].index;
        }

        // associated to the specified symbol position
        public DateTime GetTimestampForSymbolIndexPos(int pos)
        {
            if (pos < 0 || pos > _totitems-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to GetTimestampForSymbolIndexPos",String.Format("_totitems={0}, ind={1}",_totitems,pos));
                excep.Source = "NewsSymbolIndex";
                throw excep;
            }
            return new DateTime(StampToTick(symIDList[pos].timestamp));
        }

        public void ZeroOutAllTimestamps()
        {
            for(int i = 0; i < symIDList.Length; ++i)
            {
                symIDList[i].timestamp = 0;
            }
            StringBuilder b = new StringBuilder(_stringToStore);
            int ndel = 0;
            for (int i = 0; i < b.Length; ++i)
            {
                // Counts separators modulo 3 and sets every character in the third field of each
                // triplet to '0', keeping its width.
                if (b[i] == '|')
                {
                    ++ndel;
                    if (ndel > 2) ndel = 0;
                }
                else
                    if (ndel == 2) b[i] = '0';
            }
            _stringToStore = b.ToString();

        }
        public int UpdateTimestampInSymbolList(int P, long stamp)
        {
            if (P < 0 || P > _totitems-1)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to UpdateTimestampInSymbolList",String.Format("_totitems={0}, ind={1}",_totitems,P));
                excep.Source = "NewsSymbolIndex";
                throw excep;
            }
            // A zero stamp paired with an already-zero stored stamp is ignored.
            if (stamp + symIDList[P].timestamp == 0)
            {
                return -1;
            }
            // An equal stamp, or one older than the stored stamp, is ignored; stamps of 0 and 1
            // can still replace a newer value.
            if (stamp == symIDList[P].timestamp || (stamp > 1 && stamp < symIDList[P].timestamp))
            {
                return -1;
            }
            symIDList[P].timestamp = stamp;
            StringBuilder b = new StringBuilder();
            // The search key starts with '|', so the string is searched with a leading separator
            // added, which lets the first record be found too.
            b.Append('|').Append(symIDList[P].Symbol).Append('|').Append(symIDList[P].index).Append('|');
            string val = b.ToString();
            b = new StringBuilder(_stringToStore);
            int pos = ("|" + _stringToStore).IndexOf(val);
            if (pos < 0) 
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Corrupted index string?",String.Format("Could not find {0}",val));
                excep.Source = "NewsSymbolIndex";
                throw excep;
            }

            string sval = stamp.ToString(stampformat);
            pos = pos + val.Length - 1;
            // Overwrites exactly stamplength characters after "id|". This only works if the old
            // stamp was written as 11 digits.
            b.Remove(pos,stamplength).Insert(pos,sval);
            _stringToStore = b.ToString();
            return pos;
        }

        public int AddToSymList(int place, string val, long stamp)
        {
            if (String.IsNullOrEmpty(val)) return -1;
            if (place < 0) place = ~place;
            if (!(_totitems < symIDList.Length))
            {
                Resize(_capacity + 500);
            }
            if (place < 0 || place > _totitems)
            {
                System.ArgumentOutOfRangeException excep = new System.ArgumentOutOfRangeException("Bad argument to index insert",String.Format("_totitems={0}, place={1}",_totitems,place));
                excep.Source = "NewsSymbolIndex";
                throw excep;
            }

            // A new id is always one above the highest so far, whatever place the symbol takes.
            _maxindex += 1;
            int idp = FindIndexPosition(_maxindex);
            // If that id is already in indexlist, the existing entry is kept and no new one is
            // added, even though _totitems still grows.
            if (idp < 0) // need to insert it, otherwise it was already inserted and comes out in place
            {
                idp = ~idp;
                if (idp < _totitems)
                {
                    // Shifts the tail up one slot to keep indexlist sorted by id.
                    for(int i = _totitems; i > idp; --i)
                        indexlist[i] = indexlist[i-1];
                }
                indexlist[idp] = new SymbolIDItem(SymbolIDItem.CompareType.Index,val,_maxindex,stamp);
            }

            // insert into the symbol list
            if (place < _totitems)
            {
                // move the "top" elements down to make space for the new data
                for(int i = _totitems; i > place; --i)
                    symIDList[i] = symIDList[i-1];
            }
            symIDList[place] = new SymbolIDItem(SymbolIDItem.CompareType.Symbol,val,_maxindex,stamp);

            // update the string to store
            int startpos = _stringToStore.Length;
            StringBuilder b = new StringBuilder(_stringToStore);
            if (b.Length != 0 && b[b.Length-1] != '|')
                b.Append('|');
            // The record goes at the end of the string, since the string does not follow the
            // sorted order.
            b.Append(val).Append('|').Append(_maxindex).Append('|').Append(stamp.ToString(stampformat)).Append('|');
            _stringToStore = b.ToString();
            ++_totitems;
            // Returns the string length before the new record was added.
            return startpos;
        }
        string DEBUGShowIndexString(SymbolIDItem[] list)
        {
            if (list == null) return null;
            StringBuilder b = new StringBuilder();
            foreach(var val in list)
            {
                b.AppendLine(val.ToString());
            }
            return b.ToString();
        }
        public string DEBUGShowSymbolList()
        {
            string str = DEBUGShowIndexString(symIDList);
            Trace.WriteLine(String.Format("SymbolIDIndex.symlist CONTENTS:\r\n{0}",str));
            return str;
        }
        public string DEBUGShowIndexList()
        {
            string str = DEBUGShowIndexString(indexlist);
            Trace.WriteLine(String.Format("SymbolIDIndex.indexlist CONTENTS:\r\n{0}",str));
            return str;
        }

    } // SymbolIDIndex

} // PRIRONOR.StoredData namespace
