using PRIRONOR.Trading;
using Newtonsoft.Json.Linq;
using System;
using System.Timers;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// Represents the result a single column in a query
    /// </summary>
    public class ScanResultRec
    {
        /// <summary>
        /// Timestamp, Symbol, ScanID, ColumnNumber and the colour are not compared by IsSameAs,
        /// which looks only at Str, Num and IsTriggered. A NaN Num never equals itself, so such a
        /// record never matches.
        /// </summary>
        public long Timestamp;
        
        /// <summary>
        /// if this result record passed the threshold test to become "trigger"
        /// </summary>
        public bool IsTriggered { get; set; }

        /// <summary>
        /// Numeric Result if the IScanner returned a double
        /// </summary>
        public double Num { get; set; }
        string _str;
        /// <summary>
        /// String result if the IScanner returned a string
        /// </summary>
        public string Str {
            // Blank or whitespace strings read as null, so IsSameAs and ToJSON treat them as no
            // string result.
            get { if (string.IsNullOrWhiteSpace(_str)) return null; else return _str; }
            set { _str = value; }
        }

        /// <summary>
        /// Support coloring scan cells
        /// </summary>
        public MTColor resultColor = new MTColor(System.Drawing.Color.Empty);
        /// <summary>
        /// ID of the scanner
        /// </summary>
        public string ScanID;
        /// <summary>
        /// Column of the scanner this record represents
        /// </summary>
        public int ColumnNumber;
        /// <summary>
        /// What Symbol did this scanner process to produce this result
        /// </summary>
        public string Symbol;
        /// <summary>
        /// Check to see if the given result matches this
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsSameAs(ScanResultRec other) { return Str == other.Str && Num == other.Num && IsTriggered == other.IsTriggered; }

        public JObject ToJSON()
        {
            JObject ret = new JObject();
            ret["ID"] = ScanID;
            ret["ColNum"] = ColumnNumber;
            ret["Timestamp"] = Timestamp;
            ret["Sym"] = Symbol;
            // Exactly one value key is written, tried in the order String, Numeric, Boolean. A Num
            // of 0 with no string falls through, so a zero numeric result is exported as
            // IsTriggered.
            if (Str != null) ret["String"] = Str;
            else if (Num != 0) ret["Numeric"] = Num;
            else ret["Boolean"] = IsTriggered;
            // Color is written only when set, as an ARGB integer.
            if (!resultColor.IsEmpty)
                ret["Color"] = resultColor.ToArgb();

            return ret;
        }
    }
}
