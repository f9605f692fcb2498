using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRIRONOR.Shared;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PRIRONOR
{
    /// <summary>
    /// MTSymbol - Encapsulation of a Symbol
    /// </summary>
    [Serializable]
    public class MTSymbol : IEquatable<MTSymbol>, IEqualityComparer<MTSymbol>, IComparer<MTSymbol>
    {
        //Max Length of a symbol
        public const int MAX_SYMBOL_LENGTH = 40;

        /// <summary>
        /// Only _symbol takes part in equality, hashing and ordering; _display is presentation
        /// only.
        /// </summary>
        private string _symbol = null;
        private string _display = null;

        int IComparer<MTSymbol>.Compare(MTSymbol a, MTSymbol b)
        {
            // Ordinal-insensitive culture compare via string.Compare; a null argument throws when
            // its Symbol is read.
            return string.Compare(a.Symbol, b.Symbol);
        }

        /// <summary>
        /// Symbol
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string Symbol { get { return _symbol; } protected set { _symbol = (value != null && value.Length > MAX_SYMBOL_LENGTH) ? value.Substring(0, MAX_SYMBOL_LENGTH) : value; } }

        /// <summary>
        /// DisplaySymbol used to display the normalized symbol to user
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string DisplaySymbol { get { return string.IsNullOrWhiteSpace(_display) ? _symbol : _display; } set { _display = value; } }

        /// <summary>
        /// For Serialization
        /// </summary>
        public string xSym { get { return _symbol; } set { _symbol = value; } }
        /// <summary>
        /// For Serialization
        /// </summary>
        public string xDisp { get { return _display; } set { _display = value; } }

        /// <summary>
        /// For Serialization
        /// </summary>
        public MTSymbol()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="symbol">Symbol</param>
        [System.Diagnostics.DebuggerStepThrough]
        public MTSymbol(string symbol)
        {
            // Null, empty or whitespace symbols are rejected so that Equals and GetHashCode can
            // rely on _symbol being set.
            if (string.IsNullOrWhiteSpace(symbol))
            {
                System.Diagnostics.Debug.Assert(false, "MTSymbol - Symbol cannot be null");
                var ae = new ArgumentNullException("sym", "Symbol cannot be null or empty");
                ae.Source = "MTSymbol.MTSymbol (Constructor)";
                throw ae;
            }
            // Over-long symbols throw here, unlike the Symbol setter, which truncates to
            // MAX_SYMBOL_LENGTH instead.
            if (symbol.Length > MAX_SYMBOL_LENGTH)
            {
                System.Diagnostics.Debug.Assert(false, string.Format("MTSymbol - Symbol is too long: {0}",symbol));
                // Thrown as ArgumentNullException even for length, so catch blocks for
                // ArgumentException also see it.
                var ae = new ArgumentNullException("sym", string.Format("MTSymbol - Symbol is too long: {0}", symbol));
                ae.Source = "MTSymbol.MTSymbol (Constructor)";
                throw ae;
            }
            _symbol = symbol;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public MTSymbol(string symbol, string display)
            :this(symbol)
        {
            // A blank display is ignored, leaving _display null so DisplaySymbol falls back to the
            // symbol.
            if (!string.IsNullOrWhiteSpace(display))
            {
                _display = display;
            }
        }

        /// <summary>
        /// Copies DisplaySymbol, which already falls back to Symbol, so a copy without a display
        /// gets display equal to symbol.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public MTSymbol(MTSymbol existing)
            : this(existing.Symbol, existing.DisplaySymbol)
        {
        }

        /// <summary>
        /// String display
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public override string ToString()
        {
            // With a display the result is e.g. "ABC (Abc Corp)"; without one just "ABC".
            if (string.IsNullOrWhiteSpace(_display)) return _symbol;
            else return string.Format("{0} ({1})", _symbol, _display);

        }

        /// <summary>
        /// Check if equals
        /// </summary>
        /// <param name="obj">object</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as MTSymbol);
        }

        /// <summary>
        /// Check if equals
        /// </summary>
        /// <param name="other"></param>
        public bool Equals(MTSymbol other)
        {
            if ((object)other == null) return false;
            if ((object)this == (object)other) return true;
            // Case-sensitive ordinal compare of _symbol; an instance built by the parameterless
            // constructor has null _symbol and throws here.
            return this._symbol.Equals(other._symbol);
        }

        public bool Equals(MTSymbol S1, MTSymbol S2)
        {
            // Unlike operator ==, two nulls are not equal in this comparer overload.
            if ((object)S1 == null) return false;
            if ((object)S2 == null) return false;
            if ((object)S1 == (object)S2) return true;
            return S1._symbol.Equals(S2._symbol);
        }

        public static bool operator ==(MTSymbol S1, MTSymbol S2)
        {
            // Null-safe: null == null is true, null == value is false.
            if ((object)S1 == null)
                return ((object)S2 == null);
            return S1.Equals(S2);
        }

        public static bool operator !=(MTSymbol S1, MTSymbol S2)
        {
            return !(S1 == S2);
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(this);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <param name="S">MTHash</param>
        public int GetHashCode(MTSymbol S)
        {
            // Matches Equals, which only looks at _symbol, so equal symbols hash alike.
            var hCode = S._symbol == null ? 0 : S._symbol.GetHashCode();
            return hCode;
        }

        /// <summary>
        /// ToStream
        /// </summary>
        /// <param name="writer">Writer</param>
        public virtual void ToStream(BinaryWriter writer)
        {
            int len = 0;

            // Fixed 80-byte record: UTF-16 uses 2 bytes per char, so 80 bytes hold 40 chars,
            // matching MAX_SYMBOL_LENGTH.
            byte[] buf = Encoding.Unicode.GetBytes(_symbol);
            len = System.Math.Min(buf.Length, 80); //Use first 40 only
            writer.Write(buf, 0, len);
            //Fix it to 40
            buf = new byte[80 - len];
            // Zero padding keeps every record the same size; FromStream trims these zero chars
            // off.
            writer.Write(buf);

            //Display
            string display = "-";
            if (!string.IsNullOrWhiteSpace(_display)) display = _display;
            buf = Encoding.Unicode.GetBytes(display);
            len = System.Math.Min(buf.Length, 80); //Use first 40 only
            writer.Write(buf, 0, len);
            //Fix it to 40
            buf = new byte[80 - len];
            writer.Write(buf);
        }

        /// <summary>
        /// FromStream
        /// </summary>
        /// <param name="reader">Reader</param>
        public virtual void FromStream(BinaryReader reader)
        {
            // Must read exactly the 80-byte blocks written by ToStream, symbol first then display.
            byte[] buf = new byte[80];
            reader.Read(buf, 0, buf.Length);
            char[] ct = new char[1] { '\x00' };
            // Trailing zero chars are padding and are removed; a symbol containing a real zero
            // char would also lose it.
            _symbol = Encoding.Unicode.GetString(buf).Trim(ct);

            buf = new byte[80];
            reader.Read(buf, 0, buf.Length);
            String sz = Encoding.Unicode.GetString(buf).Trim(ct);
            // The "-" placeholder written by ToStream becomes null again.
            if (sz == "-") _display = null;
            else _display = sz;
        }

        /// <summary>
        /// Check if this is a Separator
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool IsSeparator
        {
            get
            {
                // Any symbol starting with "--", or a lone "-", is a list separator rather than a
                // tradeable symbol.
                return (Symbol.StartsWith("--") || Symbol == "-" || Symbol == "--");
            }
        }

        /// <summary>
        /// Check if symbol is a Separator
        /// </summary>
        /// <param name="symbol"></param>
        public static bool IsSymbolSeparator(string symbol)
        {
            if (symbol == null) return false;
            return (symbol.Equals("--") || symbol == "-" || symbol.StartsWith("--"));
        }

        /// <summary>
        /// Check if symbol is a Separator
        /// </summary>
        /// <param name="symbol"></param>
        public static bool IsSymbolDefaultSeparator(string symbol)
        {
            if (symbol == null) return false;
            // Only the exact "-" or "--" count here, unlike IsSymbolSeparator which also accepts
            // longer "--" prefixes.
            return (symbol.Equals("--") || symbol == "-" || symbol == "--");
        }


        /// <summary>
        /// Check if this is a Cash position
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool IsCash
        {
            get
            {
                // Case-sensitive prefix match on "$CASH".
                return (Symbol.StartsWith("$CASH"));
            }
        }


        /// <summary>
        /// Convert a string of symbols to a list of MTSymbol
        /// </summary>
        /// <param name="symbols):"></param>
        public static List<MTSymbol> ToList(string symbols)
        {
            return ToList(MTUtil.ParseSymbolsToArray(symbols));
        }

        /// <summary>
        /// Convert a string of symbols to a list of MTSymbol
        /// </summary>
        /// <param name="symbols"></param>
        public static List<MTSymbol> ToList(IEnumerable<string> symbols)
        {
            List<MTSymbol> list = new List<MTSymbol>();
            if (symbols != null)
            {
                foreach (var symbol in symbols)
                {
                    // Each entry goes through the validating constructor, so one blank or
                    // over-long entry throws for the whole list.
                    list.Add(new MTSymbol(symbol));
                }
            }
            return list;
        }

        /// <summary>
        /// String from stung list
        /// </summary>
        /// <param name="symbols"></param>
        public static string ToString(IEnumerable<string> symbols)
        {
            // Null input gives null, not an empty string.
            if (symbols == null) return null;
            return string.Join(", ", symbols);
        }

        /// <summary>
        /// Clone
        /// </summary>
        public MTSymbol Clone()
        {
            // Goes through the validating constructor, so cloning an instance with a null symbol
            // throws.
            MTSymbol newSym = new MTSymbol(_symbol, _display);

            return newSym;
        }
    }
}
