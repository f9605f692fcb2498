/*
 * Represents a chart colour in one of two forms: a literal System.Drawing.Color when ColorCode is
 * 0, or a nonzero code naming a role in a colour set (up/down, bid, ask, indicator slots) that is
 * resolved at draw time through the static GetSettingsColor delegate with a colour set ID. The
 * same pair is packed into one long (code in the high 32 bits, ARGB in the low 32) for XML text,
 * copying and implicit conversion, and into a short JSON string, either an HTML colour or the
 * NameForPaintbar name. ForPrinting and GetSettingsColor are static and shared by every instance,
 * so GetSettingsColor must be assigned before any code-based colour is drawn.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Shared {
    [Serializable]
    public class MTColor {

        public const string COLORSET_ID_DEFAULT = "DEFAULT";

        /// <summary>
        /// Codes 1 to 13 are fixed roles; Name and ShortName give no text for the trade-fill codes
        /// 12 and 13, only NameForPaintbar does.
        /// </summary>
        public const int ID_NONE = 0;
        public const int ID_Positive = 1, ID_Negative = 2, ID_VolumeUp = 3, ID_VolumeDown = 4;
        public const int ID_Bid = 5, ID_Ask = 6, ID_Last = 7, ID_Text = 8, ID_Annotations = 9, ID_Background = 10;
        public const int ID_Selected = 11;
        public const int ID_TradeFillBuy = 12, ID_TradeFillSell = 13;
        /// <summary>
        /// Each indicator range spans 1000 codes and the text forms use a 1-based index, so code
        /// 2004 reads as Separate Chart Indicator 5, SepIndicator5 and SI5.
        /// </summary>
        public const int ID_MainIndicatorStart = 1000, ID_MainIndicatorEnd = 1999, ID_SepIndicatorStart = 2000, ID_SepIndicatorEnd = 2999;

        /// <summary>
        /// Used only when ColorCode is 0; the constructors and SetLongValue keep it at Color.Empty
        /// for code-based colours.
        /// </summary>
        private Color ColorValue;
        private int _colorCode = 0;
        /// <summary>
        /// Colour set passed to GetSettingsColor; set by the (int, string) constructor,
        /// SetColorSetID or any GetColor call with a non-null ID, and not part of Equals,
        /// GetHashCode or the packed long.
        /// </summary>
        private string _colorSetID = null;
        /// <summary>
        /// When true, GetColor returns black for every instance whatever its code or value.
        /// </summary>
        public static bool ForPrinting = false;
        public static GetColorFromCode GetSettingsColor;

        /// <summary>
        /// Leaves code 0 and the default Color, which compares equal to Color.Empty, so the result
        /// is IsEmpty.
        /// </summary>
        public MTColor() { }
        public MTColor(Color newColorValue) {
            ColorCode = ID_NONE;
            ColorValue = newColorValue;
        }
        public MTColor(int newColorCode, string setid) {
            ColorCode = newColorCode;
            ColorValue = Color.Empty;
            _colorSetID = setid;
        }
        public MTColor(int newColorCode) {
            ColorCode = newColorCode;
            ColorValue = Color.Empty;
        }
        public MTColor(long newMTColorLongValue) {
            SetLongValue(newMTColorLongValue);
        }

        /// <summary>
        /// Colours given by name: a fixed colour (LightGreen), or a place in the colour set's
        /// main chart palette (UserColor, UserColor + 1, ...).
        /// </summary>
        public enum BuiltIn {
            LightGreen = -1,
            UserColor = ID_MainIndicatorStart,
        }
        /// <summary>
        /// LightGreen becomes a literal colour; any other member, such as BuiltIn.UserColor + 2
        /// (value 1002), is kept as the code for main chart indicator 3.
        /// </summary>
        public MTColor(BuiltIn builtIn) {
            if (builtIn == BuiltIn.LightGreen) {
                ColorCode = ID_NONE;
                ColorValue = Color.LightGreen;
            } else {
                ColorCode = (int)builtIn;
                ColorValue = Color.Empty;
            }
        }
        /// <summary>
        /// Builds a new instance on each call, so a caller may change it without affecting others.
        /// </summary>
        public static MTColor Empty { get { return new MTColor(0); } }
        public bool IsEmpty { get { return ColorCode == 0 && ColorValue == Color.Empty; } }

        public bool IsSameForAll { get { return ColorCode == 0 && ColorValue == Color.FromArgb(0, 0, 1); } }   // Color.FromArgb(0, 0, 1); is an artificial color used to indicate that a color is same for al the colorsets.

        /// <summary>
        /// Rejects null, empty or whitespace IDs, whereas GetColor simply ignores a null ID.
        /// </summary>
        public void SetColorSetID(string newColorSetID) {
            if (String.IsNullOrWhiteSpace(newColorSetID)) throw new ArgumentNullException("ColorSetID");
            _colorSetID = newColorSetID;
        }
        /// <summary>
        /// Display text for the role; empty for code 0, the trade-fill codes and any code outside
        /// the listed roles and ranges.
        /// </summary>
        public string Name {
            get {
                switch (ColorCode) {
                    case ID_Positive: return "Positive";
                    case ID_Negative: return "Negative";
                    case ID_VolumeUp: return "Volume Up";
                    case ID_VolumeDown: return "Volume Down";
                    case ID_Bid: return "Bid";
                    case ID_Ask: return "Ask";
                    case ID_Last: return "Last";
                    case ID_Text: return "Chart Text";
                    case ID_Annotations: return "Annotations";
                    case ID_Background: return "Background";
                    case ID_Selected: return "Selected Indicator";
                    default:
                        if (ColorCode >= ID_MainIndicatorStart && ColorCode <= ID_MainIndicatorEnd) {
                            int n = ColorCode - ID_MainIndicatorStart;
                            return String.Format("Main Chart Indicator {0}", n + 1);
                        } else if (ColorCode >= ID_SepIndicatorStart && ColorCode <= ID_SepIndicatorEnd) {
                            int n = ColorCode - ID_SepIndicatorStart;
                            return String.Format("Separate Chart Indicator {0}", n + 1);
                        } else return "";
                }
            }
        }
        /// <summary>
        /// Parses the names written by NameForPaintbar; null, empty, "None" and unknown names all
        /// end as code 0 with an empty colour.
        /// </summary>
        public static MTColor FromNameForPaintbar(string S) {
            if (String.IsNullOrEmpty(S)) return new MTColor();
            switch (S) {
                case "Positive": return new MTColor(ID_Positive);
                case "Negative": return new MTColor(ID_Negative);
                case "VolumeUp": return new MTColor(ID_VolumeUp);
                case "VolumeDown": return new MTColor(ID_VolumeDown);
                case "Bid": return new MTColor(ID_Bid);
                case "Ask": return new MTColor(ID_Ask);
                case "Last": return new MTColor(ID_Last);
                case "ChartText": return new MTColor(ID_Text);
                case "Annotations": return new MTColor(ID_Annotations);
                case "Background": return new MTColor(ID_Background);
                case "Selected": return new MTColor(ID_Selected);
                case "TradeFillBuy": return new MTColor(ID_TradeFillBuy);
                case "TradeFillSell": return new MTColor(ID_TradeFillSell);
                case "None": return new MTColor(ID_NONE);
            }
            // Only a single digit is accepted: "MainIndicator3" has length 14, Substring(13) gives
            // "3" and the code is 1000 + 3 - 1 = 1002, while "MainIndicator12" falls through, so
            // only slots 1 to 8 survive a round trip through NameForPaintbar.
            if (S.StartsWith("MainIndicator") && S.Length == 14) {
                S = S.Substring(13);
                int n;
                if (Int32.TryParse(S, out n) && n >= 1 && n <= 8) return new MTColor(ID_MainIndicatorStart + n - 1);
            }
            // Same rule for separate-chart slots: "SepIndicator8" gives 2000 + 8 - 1 = 2007.
            if (S.StartsWith("SepIndicator") && S.Length == 13) {
                S = S.Substring(12);
                int n;
                if (Int32.TryParse(S, out n) && n >= 1 && n <= 8) return new MTColor(ID_SepIndicatorStart + n - 1);
            }
            return new MTColor(Color.Empty);
        }
        /// <summary>
        /// Space-free names read back by FromNameForPaintbar; unlike Name it covers the trade-fill
        /// codes and returns "None" for code 0.
        /// </summary>
        public string NameForPaintbar {
            get {
                switch (ColorCode) {
                    case ID_Positive: return "Positive";
                    case ID_Negative: return "Negative";
                    case ID_VolumeUp: return "VolumeUp";
                    case ID_VolumeDown: return "VolumeDown";
                    case ID_Bid: return "Bid";
                    case ID_Ask: return "Ask";
                    case ID_Last: return "Last";
                    case ID_Text: return "ChartText";
                    case ID_Annotations: return "Annotations";
                    case ID_Background: return "Background";
                    case ID_Selected: return "Selected";
                    case ID_TradeFillBuy: return "TradeFillBuy";
                    case ID_TradeFillSell: return "TradeFillSell";
                    case ID_NONE: return "None";
                    default:
                        if (ColorCode >= ID_MainIndicatorStart && ColorCode <= ID_MainIndicatorEnd) {
                            int n = ColorCode - ID_MainIndicatorStart;
                            return String.Format("MainIndicator{0}", n + 1);
                        } else if (ColorCode >= ID_SepIndicatorStart && ColorCode <= ID_SepIndicatorEnd) {
                            int n = ColorCode - ID_SepIndicatorStart;
                            return String.Format("SepIndicator{0}", n + 1);
                        } else return "";
                }
            }
        }
        public string ShortName {
            get {
                switch (ColorCode) {
                    case ID_Positive: return "Up";
                    case ID_Negative: return "Down";
                    case ID_VolumeUp: return "V.Up";
                    case ID_VolumeDown: return "V.Down";
                    case ID_Bid: return "Bid";
                    case ID_Ask: return "Ask";
                    case ID_Last: return "Last";
                    case ID_Text: return "Text";
                    case ID_Annotations: return "Antn";
                    case ID_Background: return "BkGrnd";
                    case ID_Selected: return "Select.Ind";
                    default:
                        if (ColorCode >= ID_MainIndicatorStart && ColorCode <= ID_MainIndicatorEnd) {
                            int n = ColorCode - ID_MainIndicatorStart;
                            return String.Format("MI{0}", n + 1);
                        } else if (ColorCode >= ID_SepIndicatorStart && ColorCode <= ID_SepIndicatorEnd) {
                            int n = ColorCode - ID_SepIndicatorStart;
                            return String.Format("SI{0}", n + 1);
                        } else return "";
                }
            }
        }
        /// <summary>
        /// Literal colours go through ColorTranslator.ToHtml, which does not carry the alpha
        /// channel, and an empty literal gives null; a code is written by name only when
        /// GetSettingsColor is assigned, otherwise as "Invalid".
        /// </summary>
        public string ToJSONValue() {
            if (ColorCode == 0) {
                if (ColorValue.IsEmpty) return null;
                return System.Drawing.ColorTranslator.ToHtml(ColorValue);
            } else if (GetSettingsColor == null) {
                return "Invalid";
            } else
                return NameForPaintbar;
        }
        /// <summary>
        /// Returns only the literal ARGB, so a code-based colour yields Color.Empty's value rather
        /// than the resolved colour.
        /// </summary>
        public int ToArgb() {
            return ColorValue.ToArgb();
        }
        /// <summary>
        /// Role names are tried first; if that leaves code 0 the text is read as an HTML colour,
        /// and any exception from FromHtml leaves Color.Empty.
        /// </summary>
        public static MTColor FromJSONValue(string value) {
            var R = FromNameForPaintbar(value);
            if (R.ColorCode == 0) {
                try {
                    R.ColorValue = System.Drawing.ColorTranslator.FromHtml(value);
                } catch (Exception) {
                    R.ColorValue = System.Drawing.Color.Empty;
                }
            }
            return R;
        }
        /// <summary>
        /// A non-null ColorSetID is stored and stays in effect for later calls made without one; a
        /// code-based colour throws ArgumentNullException while GetSettingsColor is unassigned,
        /// which also reaches the implicit Color conversion.
        /// </summary>
        public Color GetColor(string ColorSetID = null) {
            if (ForPrinting) {
                return Color.Black;
            } else {
                if (ColorSetID != null) _colorSetID = ColorSetID;
                if (ColorCode == 0) {
                    return ColorValue;
                } else {
                    if (GetSettingsColor == null) {
                        throw new ArgumentNullException("GetSettingsColor");
                    }
                    return GetSettingsColor(ColorCode, _colorSetID);
                }
            }
        }
        /// <summary>
        /// Packs either the code or the ARGB, never both: code 1001 gives 1001 &lt;&lt; 32 =
        /// 4299262263296, and ARGB 0xFFFF0000 gives 4294901760 because the uint cast stops sign
        /// extension.
        /// </summary>
        public long GetLongValue() {
            if (ColorCode == 0) {
                return 0L | (uint)ColorValue.ToArgb();
            } else {
                return ((0L | (uint)ColorCode) << 32);
            }
        }
        /// <summary>
        /// Reverses GetLongValue: a nonzero high half becomes the code with an empty colour,
        /// otherwise the low half is the ARGB and 0 maps to Color.Empty; a colour rebuilt by
        /// Color.FromArgb is unnamed, so under Color equality it differs from a named colour such
        /// as Color.LightGreen with the same ARGB.
        /// </summary>
        public void SetLongValue(long longValue) {
            ColorCode = (int)(uint)((longValue & unchecked((long)0xFFFFFFFF00000000)) >> 32);
            if (ColorCode == 0) {
                int c = (int)(uint)(longValue & 0xFFFFFFFF);
                ColorValue = c == 0 ? Color.Empty : Color.FromArgb(c);
            } else {
                ColorValue = Color.Empty;
            }
        }
        /// <summary>
        /// Copies through the packed long, so the colour set ID is dropped and a named literal
        /// comes back unnamed.
        /// </summary>
        public MTColor Copy() {
            return new MTColor(GetLongValue());
        }
        public delegate Color GetColorFromCode(int ColorCode, string ColorSetID);

        /// <summary>
        /// XmlSerializer writes the packed long as the element text, so the whole colour is stored
        /// as one number.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute]
        public string Default {
            get => GetLongValue().ToString();
            set => SetLongValue(value.TryParse(0L));
        }

        public static implicit operator Color(MTColor o) {
            return o == null ? Color.Empty : o.GetColor();
        }
        public static implicit operator MTColor(Color o) {
            return new MTColor(o);
        }
        /// <summary>
        /// Null becomes 0, which converts back to an empty colour.
        /// </summary>
        public static implicit operator long(MTColor o) {
            return o == null ? 0 : o.GetLongValue();
        }
        public static implicit operator MTColor(long o) {
            return new MTColor(o);
        }

        /// <summary>
        /// Compares code and Color only, ignoring the colour set ID; Color equality also tells
        /// named from unnamed colours.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (GetType() != obj.GetType()) return false;
            MTColor other = (MTColor)obj;
            if (this.ColorCode != other.ColorCode || this.ColorValue != other.ColorValue) return false;
            return true;
        }

        public override int GetHashCode() {
            unchecked {
                int hash = 17;
                hash = hash * 23 + ColorCode.GetHashCode();
                hash = hash * 23 + ColorValue.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Casting to object keeps the null test from calling this operator recursively.
        /// </summary>
        public static bool operator ==(MTColor V1, MTColor V2) {
            if ((object)V1 == null) return (object)V2 == null;
            return V1.Equals(V2);
        }
        public static bool operator !=(MTColor V1, MTColor V2) {
            return !(V1 == V2);
        }

        public override string ToString() {
            return Default;
        }

        public int ColorCode {
            get => _colorCode;
            set {
                Debug.Assert(_colorCode >= ID_NONE);
                _colorCode = value;
            }
        }
    }
}
