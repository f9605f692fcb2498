using System;
using System.Collections.Generic;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// The symbol lists offered by symbol lookup, one list per lookup source. LookupList is
    /// indexed by (int)Source and is also the lock for changing the lists.
    /// </summary>
    public static class LookupSymbols
    {
        public enum Source
        {
            None,
            Default,
            QuoteMedia,
            IQFeed,
            DXFeed,
            Torreren,
            Coinbase,
            Binance,
            BinanceUS,
            AngelOne,
            TCLookup,
            Unknown,
            Any,
            All,
        }

        [Serializable]
        public class SymbolItem
        {
            public SymbolItem() { }

            public SymbolItem(string symbol, string exchange, string name)
            {
                Symbol = symbol;
                Exchange = exchange;
                Name = name;
            }

            public string Symbol { get; set; }
            public string Exchange { get; set; }
            public string Name { get; set; }
        }

        private static readonly int NumSources = Enum.GetValues(typeof(Source)).Length;

        public static readonly List<SymbolItem>[] LookupList = CreateLists();

        /// <summary>
        /// When each source's list was last received.
        /// </summary>
        public static readonly DateTime[] LookupLastReceived = new DateTime[NumSources];

        private static List<SymbolItem>[] CreateLists()
        {
            var lists = new List<SymbolItem>[NumSources];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<SymbolItem>();
            return lists;
        }

        /// <summary>
        /// The lookup source of a streamer: the source whose name the streamer ID contains
        /// (ignoring case), else Default; a blank ID gives None.
        /// </summary>
        public static Source LookupSourceFromStreamerID(string streamerID)
        {
            if (string.IsNullOrWhiteSpace(streamerID)) return Source.None;
            Source found = Source.Default;
            int foundLength = 0;
            foreach (Source s in Enum.GetValues(typeof(Source)))
            {
                if (s <= Source.Default || s >= Source.Unknown) continue;
                string name = s.ToString();
                if (name.Length > foundLength && streamerID.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found = s;
                    foundLength = name.Length;
                }
            }
            return found;
        }

        /// <summary>
        /// The part of a saved lookup list's file name that names the source.
        /// </summary>
        public static string FileNamePrefix(Source which)
        {
            return "_Lookup" + which;
        }
    }
}
