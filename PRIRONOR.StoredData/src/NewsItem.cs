using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{

    /// <summary>
    /// A news item stored as a fixed-size record: header, timestamps, 20 symbol ids, flags, id, and
    /// a 332-byte UTF-8 block holding title, source and URL.
    /// </summary>
    public class NewsItem : NewsFileItem
    {
        private string _SymbolsStr; // string array of the symbols the news referse to
        private string _title; // the news headline
        private string _source; // the source is the provider
        private string _url; // a further url reference to the news story
        private long _fetched; // timestamp of newsfetch
        private long _timeStamp; // the timestamp of the news item
        private long _hash; // just creates a long from the title, source & date combination.  used for quick uniqueness comparisons
        /// <summary>
        /// The BEL character separates title, source and URL in FullString. A field that contains
        /// it splits wrongly when read back.
        /// </summary>
        private const string ComboSeparator = "\x07";  

        public NewsFlags Flags;
        public int NewsItemID;  // unique 32 bit identification for each newsitem stored

        /// <summary>
        /// The same as SymbolsStr but with commas instead of | for viewing on grids
        /// </summary>
        public string SymbolsStrForDisplay
        {
            get
            {
                return SymbolsStr.Replace("|", ",");
            }
        }
        /// <summary>
        /// String containing a list of symbols this news item is concerned with.
        /// </summary>
        public string SymbolsStr
        {
            get 
            {
                if (String.IsNullOrEmpty(_SymbolsStr))
                {
                    return "";
                }
                return _SymbolsStr;
            }
            set
            {
                _SymbolsStr = value;
            }
        }

        /// <summary>
        ///  A comma delimited list of symbols, used for display
        /// </summary>
        /// <returns></returns>
        public string SymbolsDisplay
        {
            get { return this._SymbolsStr?.Replace("|", ",") ?? ""; }
        }

        /// <summary>
        ///  Converts the SymbolsStr SymbolsStr and presents it as a list of strings
        /// </summary>
        /// <returns>List of Symbols</returns>
        public List<string> SymbolsList
        {
            get { return SymbolsStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
        }


        /// <summary>
        ///  Converts the SymbolsStr SymbolsStr and presents it as a list of MTSymbols
        /// </summary>
        /// <returns>List of MTSymbols</returns>
        public List<MTSymbol> MTSymbolList
        {
            get
            {
                List<string> list = this.SymbolsList;
                
                List<MTSymbol> ret  = new List<MTSymbol>(this.SymbolsList.Count);

                foreach (var symbol in list)
                    if (!string.IsNullOrWhiteSpace(symbol))
                        ret.Add(new MTSymbol(symbol));

                return ret;
            }
        }
        /// <summary>
        /// <para>the news headline</para>
        /// </summary>
        public string Title
        {
            get { return _title; }
            // Setting -1 marks the hash as stale; Hash recomputes it on every read in any case.
            set { _title = value; _hash = -1; }
        }

        /// <summary>
        /// <para>the source is the provider</para>
        /// </summary>
        public string Source
        {
            get { return _source; }
            set { _source = value; _hash = -1; }
        }

        /// <summary>
        /// <para>a further url reference to the news story</para>
        /// </summary>
        public string URL
        {
            get { return _url; }
            set { _url = value; _hash = -1; }
        }

        /// <summary>
        /// <para>timestamp of newsfetch</para>
        /// </summary>
        public System.DateTime Fetched
        {
            get
            {
                return new System.DateTime(_fetched);
            }
            set
            {
                _fetched = value.Ticks;
            }
        }

        /// <summary>
        /// <para>the timestamp of the news item</para>
        /// </summary>
        public System.DateTime TimeStamp
        {
            get { return new System.DateTime(_timeStamp); }
            set { _timeStamp = value.Ticks; _hash = -1; }
        }

        public long Ticks
        {
            get { return this._timeStamp; }
            set { _timeStamp = value; _hash = -1; }
        }

        public bool IsRead 
        { 
            get
            {
                return (this.Flags & NewsFlags.Read) != 0;
            }
            set 
            {
                NewsFlags oldFlags = this.Flags;
                if (!value)
                    this.Flags &= ~NewsFlags.Read;
                else 
                    this.Flags |= NewsFlags.Read;

                // Only items that already have an id are stored again and reported, and only when
                // the Read flag actually changed.
                if (this.NewsItemID != 0 && this.Flags != oldFlags)
                {
                    SNews.Current.StoreNewsItem(this, null, true, true, true);
                    SNews.Current.OnNewsChanged(this);
                }
            }
        }


        /// <summary>
        /// <para>just creates a long from the title, source & date combination.  used for quick uniqueness comparisons</para>
        /// </summary>
        public long Hash
        {
            get
            {
                CalcHash();
                return this._hash;
            }
        }
        /// <summary>
        /// Returns the part of the URL after SELF::xyz::, which is the contents of the News Header; otherwise the title
        /// </summary>
        /// <returns></returns>
        public string SelfSummary
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.URL))
                {
                    if (this.URL.Contains("SELF::"))
                    {
                        var afterSelf = this.URL.SubstringAfter("SELF::", StringComparison.CurrentCulture);
                        if (afterSelf.Contains("::"))
                            return afterSelf.SubstringAfter("::", StringComparison.CurrentCulture);
                    }
                }
                return this.Title;
            }
        }

        private void CalcHash()
        {
            // For that source, items in different minutes hash apart; for others, only different
            // days do. Equal text within the same day gives the same hash.
            if (string.Compare(this.Source,"Stockwatch") == 0)
                this._hash = MTUtil.MyStringHash(this.Title,(long)0) + MTUtil.MyStringHash(this.Source,(long)0) * 2 + (_timeStamp/TimeSpan.TicksPerMinute * 3);
            else
                this._hash = MTUtil.MyStringHash(this.Title,(long)0) + MTUtil.MyStringHash(this.Source,(long)0) * 2 + (_timeStamp/TimeSpan.TicksPerDay * 3);
        }
        public int[] Symbols = new int[20];
        /// <summary>
        /// The text block is fixed at 332 bytes. Longer UTF-8 text is cut off, possibly in the
        /// middle of a multi-byte character.
        /// </summary>
        private byte[] _ComboString = new byte[332];
        public NewsItem()
        {
            _hash = -1;
            // New items are marked FirstRecord; the base default is SymbolIndex.
            ItemType = NewsItemType.FirstRecord;
        }
        public NewsItem(System.DateTime timestamp, System.DateTime received, string title, string source, string theURL, NewsFlags flags = NewsFlags.None) : this()
        {
            _timeStamp = timestamp.Ticks;
            _fetched = received.Ticks;
            Title = title;
            Source = source;
            URL = theURL;
            Flags = flags;
            NewsItemID = 0;
            CalcHash();
           
        }
        public string FullString
        {
            get
            {
                StringBuilder b = new StringBuilder();
                b.Append(Title).Append(ComboSeparator).Append(Source).Append(ComboSeparator).Append(URL);
                return b.ToString();
            }
            set
            {
                _hash = -1;
                var spl = value.Split(new string[] {ComboSeparator},  StringSplitOptions.None);
                if (spl.Length >= 1)
                    Title = spl[0];
                else
                    Title = "";
                if (spl.Length >= 2)
                    Source = spl[1];
                else
                    Source = "";
                if (spl.Length >= 3)
                    URL = spl[2];
                else
                    URL = "";
                return;
            }
        }
        // create and immediately write thos item out to a stream
        public override void ToStream(BinaryWriter writer)
        {
            _hash = -1;
            writer.Write((byte)ItemType);
            writer.Write(ExtensionItem);
            writer.Write(_timeStamp);
            writer.Write(_fetched);
            // Always writes all 20 symbol ids, using zeros where none are set.
            foreach (int v in Symbols) writer.Write(v);
            writer.Write((Int32)Flags);
            writer.Write(NewsItemID);
            // On every write the text block is rebuilt from the current properties.
            StringToUTF8Bytes(FullString, ref _ComboString);
            writer.Write(_ComboString);
        }
        // called only after we have read the type (byte) and extension item (int) off the stream
        public override void FromStreamTheRest(BinaryReader reader)
        {
            _hash = -1;
            _timeStamp = reader.ReadInt64();
            _fetched = reader.ReadInt64();
            for (int i = 0; i < Symbols.Length; ++i) Symbols[i] = reader.ReadInt32();
            Flags = (NewsFlags)reader.ReadInt32();
            NewsItemID = reader.ReadInt32();
            // Read may return fewer bytes than asked for near the end of the stream, leaving the
            // rest of the block as it was before.
            reader.Read(_ComboString,0,_ComboString.Length);
            // Skips padding. The fields add up to 1 + 4 + 8 + 8 + 80 + 4 + 4 + 332 = 441 bytes, so
            // this is not the same as Size (600).
            reader.ReadBytes(31);
        }
        public string ComboString
        {
            get
            {
                // Trims spaces and NULs, which removes the zero padding left by StringToUTF8Bytes.
                return Encoding.UTF8.GetString(_ComboString).Trim(trimchars);
            }
        }
    } // end NewsItem

} // PRIRONOR.StoredData namespace
