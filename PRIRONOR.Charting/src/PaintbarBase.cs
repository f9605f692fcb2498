/*
 * Keeps the state of one paintbar or scan, draws its marks and lines on a TeeChart chart, and
 * gives paintbar code access to candle, indicator and account data. For each candle the
 * calculation sets CurrentXCoord, CurrentInterval and CurrentCandle, and the paintbar code then
 * writes colors, shapes and Y values into PaintbarValues, lines into PaintbarLines and column
 * values into ScanResults. DrawCustomAfterSeries later turns PaintbarValues into shapes through
 * DrawPBShape, or into candle colors, and PaintbarLine.Draw renders the lines. Indexed properties
 * such as Close[1] read through ValueSource, which searches candles, series, indicators or the
 * paintbar's own values at CurrentXCoord minus index times CurrentInterval. Static dictionaries
 * hold variables and trading account snapshots shared by every instance, and a full Recalculate
 * clears values and lines and resolves colors and parameters again before the base calculation
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System.Drawing;
using PRIRONOR.Util;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using PRIRONOR.Shared;
using System.Drawing.Imaging;
using System.ComponentModel;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Threaded;
using System.Runtime.ExceptionServices;
using System.Diagnostics;


namespace PRIRONOR.Charting
{
    /// <summary>
    /// Holds what one paintbar or scan produces while it runs over the candles: a dot per candle in
    /// PaintbarValues, lines in PaintbarLines, scan columns in ScanResults, and the resolved colors
    /// and parameters it reads. Every setter works on the candle at CurrentXCoord, so those Current
    /// fields have to be set before each candle's code runs.
    /// </summary>
    [Serializable]
    public class PaintbarBase : Indicator, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Static hooks shared by every instance. Each one is invoked with the null-conditional
        /// operator, so a hook that has not been assigned turns the call into a no-op: Dispose,
        /// ExecuteHotkey and SendScanResultToAPI then do nothing, and TriggerAlert returns false.
        /// </summary>
        [MTNoAutoComplete]
        public static PBAlertStopDelegate PBAlertStop;
        [MTNoAutoComplete]
        public static PBAlertTriggerDelegate PBAlertTrigger;
        [MTNoAutoComplete]
        public static PBExecuteHotkeyDelegate PBExecuteHotkey;
        [MTNoAutoComplete]
        public static PBAPITriggerDelegate PBAPITrigger;
        [MTNoAutoComplete]
        public string ChartStoredID;

        #region Hotkey Vars
        /// <summary>
        /// Process-wide numeric variables written by SetInterVar. A per-symbol value is keyed
        /// "symbol|name" and a global value is keyed by the bare name. GetInterVars tells the two
        /// kinds apart by whether the key contains "|".
        /// </summary>
        private static TDictionary<string, double> GlobalVar = new TDictionary<string, double>();
        /// <summary>
        /// String counterpart of GlobalVar, keyed the same way. In this file only the instance
        /// SetInterVar(string, string) and GetInterVarString use it.
        /// </summary>
        private static TDictionary<string, string> GlobalVarStr = new TDictionary<string, string>();
        /// <summary>
        /// Per-chart variables keyed "symbol|chartID~name". SetChartVar and GetChartVar build that
        /// key themselves. SetHotkeyVar stores the name exactly as passed, and RemoveChartVars
        /// drops every key of one chart by matching its prefix.
        /// </summary>
        private static TDictionary<string, double> HotkeyVar = new TDictionary<string, double>();
        [MTNoAutoComplete]
        public static void SetHotkeyVar(string name, double value)
        {
            // The name is stored as given. For GetChartVar to find the value, the caller has to
            // pass the full "symbol|ID~name" form that GetChartVar builds.
            HotkeyVar[name] = value;
        }
        #endregion

        #region Imbalance Interface
        private ImbalanceAccess _imbalance = null;
        public ImbalanceAccess Imbalance
        {
            get
            {
                // Built on first access from the current symbol, so PassedSym has to be set before
                // Imbalance is read. Later reads return the same object even if PassedSym changes
                // afterwards.
                if (_imbalance == null)
                    _imbalance = new ImbalanceAccess(((IMTExposedSymbolData)this.PassedSym).Symbol, this.PassedSym);
                return _imbalance;
            }
        }
        #endregion

        #region For multi-instance Paintbars
        /// <summary>
        /// Scan bookkeeping fields. In this file only ShouldSendToAPI and ScanID are read, by the
        /// SetScanResult overloads: when sending is enabled they stamp the result record with
        /// ScanID before passing it to PBAPITrigger.
        /// </summary>
        public string ScanStarted = null;
        public string ScanNotifyJSON = null;
        public bool ShouldSendToAPI = false;
        public string ScanID = null;

        /// <summary>
        /// Passed unchanged to PBExecuteHotkey as the window the hotkey applies to.
        /// </summary>
        public object PassedWindow = null;

        /// <summary>
        /// Candle series whose per-point Colors are rewritten by the CandleColor placement during
        /// drawing. While it is null, the CandleColor placement changes no candle colors.
        /// </summary>
        [MTNoAutoComplete]
        public Candle PassedCandleSeries = null;
        /// <summary>
        /// Parameter definitions whose values are stored in ParamValues at 100500 plus the list
        /// position. RecalculatePaintbarParameters validates them and copies them into
        /// PaintbarParametersResolved, keyed by each parameter's ID.
        /// </summary>
        [MTNoAutoComplete]
        public List<PaintbarParameter> PaintbarParameters = new List<PaintbarParameter>();
        [MTNoAutoComplete]
        public Dictionary<string, double> PaintbarParametersResolved = new Dictionary<string, double>();

        /// <summary>
        /// Exposed color names in parameter order. The color at position i is read from
        /// ParamValues[100300 + i], and RecalculateExposedColors fills ExposedColorsResolved by
        /// name.
        /// </summary>
        [MTNoAutoComplete]
        public List<string> ExposedColors = new List<string>();
        [MTNoAutoComplete]
        public Dictionary<string, Color> ExposedColorsResolved = new Dictionary<string, Color>();
        /// <summary>
        /// Alert names in order. TriggerAlert finds a name's position with a case-insensitive
        /// search and reads that alert's enable flag and text from ParamValues[100400 + position].
        /// </summary>
        [MTNoAutoComplete]
        public List<string> ExposedAlerts = new List<string>();

        [MTNoAutoComplete]
        public bool HasDefaultShape = true;
        /// <summary>
        /// When true, PaintbarValue.DrawValue returns an empty rectangle without drawing, so none
        /// of this paintbar's dots are painted.
        /// </summary>
        [MTNoAutoComplete]
        public bool HasCloud = false;

        /// <summary>
        /// Label fonts cached by their final point size, so PaintbarLine.Draw creates each size
        /// only once. Entries are not removed anywhere in this file.
        /// </summary>
        [MTNoAutoComplete]
        Dictionary<float, Font> LineFonts = new Dictionary<float, Font>();
        /// <summary>
        /// Lines keyed by their double ID. SetLineBase updates the line with a matching ID in
        /// place, so the list keeps one line per ID when it is filled that way. Every access in
        /// this file locks the list itself.
        /// </summary>
        [MTNoAutoComplete]
        public List<PaintbarLine> PaintbarLines = new List<PaintbarLine>();

        /// <summary>
        /// One entry per candle that received a color, shape or value. Setters append only when the
        /// last entry belongs to another X, so the list stays in XPos order as long as
        /// CurrentXCoord rises between appends. The BinarySearch calls in FindNewFirstPoint and
        /// ValueSource depend on that order, and every access locks the list.
        /// </summary>
        [MTNoAutoComplete]
        public List<PaintbarValue> PaintbarValues = new List<PaintbarValue>();

        [MTNoAutoComplete]
        public Color PresetColor = Color.Empty;

        /// <summary>
        /// Shape used when a setter receives PBShape.Default, and the shape of dots created by
        /// SetColor.
        /// </summary>
        [MTNoAutoComplete]
        public PBShape PresetShape = PBShape.Rectangle;

        /// <summary>
        /// Dot size stored in each new PaintbarValue. After this paintbar is drawn, it is also the
        /// step by which the placement offsets in PBOffsets grow.
        /// </summary>
        [MTNoAutoComplete]
        public int PresetSize = 6;

        /// <summary>
        /// Distinct for each instance in the process and assigned in the constructor. Dispose
        /// passes it to PBAlertStop.
        /// </summary>
        [MTNoAutoComplete]
        public long PaintbarInstanceID { get; }
        #endregion

        /// <summary>
        /// Colors of result columns 0, 1 and 2 as last set by SetColor or SetColorAndShape. Calls
        /// for other column numbers leave all three unchanged.
        /// </summary>
        [MTNoAutoComplete]
        public MTColor CloudColor1;
        [MTNoAutoComplete]
        public MTColor CloudColor2;
        [MTNoAutoComplete]
        public MTColor CloudColor3;
        /// <summary>
        /// Selects where DrawCustomAfterSeries puts each dot. The choices are recoloring the
        /// candles, stacking marks in bands or around the candles, or filling slices of the chart
        /// background.
        /// </summary>
        [MTNoAutoComplete]
        public PBPlacement PresetPlacement;
        public const int MaxScanResults = 30;
        /// <summary>
        /// While true, TriggerAlert returns false, so recomputing history raises no alerts.
        /// </summary>
        [MTNoAutoComplete]
        public bool IsFullRecalc;
        public DateTime JustDidFullRecalcDT;
        /// <summary>
        /// When true, DrawCustomAfterSeries draws no dots but still advances the placement offsets,
        /// so paintbars drawn after this one keep their positions.
        /// </summary>
        [MTNoAutoComplete]
        public bool DoNotDraw;
        /// <summary>
        /// X value of the candle being calculated. Setters compare it with the last PaintbarValue's
        /// XPos within 0.1, and indexed properties read at CurrentXCoord minus index times
        /// CurrentInterval.
        /// </summary>
        [MTNoAutoComplete]
        public double CurrentXCoord;
        /// <summary>
        /// X distance between consecutive candles. PaintbarLine.Draw also treats a value of exactly
        /// 1 as a sign that line X values are axis values rather than candle numbers.
        /// </summary>
        [MTNoAutoComplete]
        public double CurrentInterval;
        /// <summary>
        /// Candle being calculated. Its High, Low and candlenum are copied into each PaintbarValue,
        /// and its candlenum decides IsLastCandle.
        /// </summary>
        [MTNoAutoComplete]
        public ChartCandle CurrentCandle;
        /// <summary>
        /// When true, the setters, SetYValue, SetSpecialValue and SetScanResult return without
        /// storing anything. SetColor(int, Color) checks it only after updating the cloud colors.
        /// </summary>
        [MTNoAutoComplete]
        public bool BadValue;
        public CandlePatternsBase CandlePattern;

        /// <summary>
        /// Never below 1: both NumScanResults and _setNumScanResults clamp any smaller value up to
        /// 1.
        /// </summary>
        private int _numScanResults = 1;
        public double YSkipValue = FastLine.SkipValue;

        /// <summary>
        /// One record per result column, starting with a single column. _setNumScanResults and
        /// ClearScanResult replace the array, and every column check in this file compares the
        /// column number with its Length.
        /// </summary>
        private ScanResultRec[] ScanResults = { new ScanResultRec() };
        /// <summary>
        /// Cleared to zero by Recalculate on each full recalculation.
        /// </summary>
        [MTNoAutoComplete]
        public long[] NumTicksWhenAlertHit = new long[500];
        /// <summary>
        /// Alpha value from 0 to 255 for drawn colors. Any value other than 255 replaces the alpha
        /// in SetColor, SetColorAndShape and GetMTColor, so 128 draws half transparent and 255
        /// keeps each color's own alpha.
        /// </summary>
        [MTNoAutoComplete]
        public int Transpare = 0;
        /// <summary>
        /// When true, this paintbar is drawn at the offset saved by the paintbar placed before it,
        /// so it overlaps that paintbar instead of stacking beyond it.
        /// </summary>
        [MTNoAutoComplete]
        public bool PlotOver = false;
        /// <summary>
        /// Passed to DrawPBShape. Shapes then use the whole candle width and slot height, instead
        /// of a square whose side is the slot height.
        /// </summary>
        [MTNoAutoComplete]
        public bool AdjustWidth = false;
        [MTNoAutoComplete]
        public FIFOQueue Ranges = new FIFOQueue(100);
        [MTNoAutoComplete]
        protected FIFOQueue SavedRanges = new FIFOQueue(100);
        [MTNoAutoComplete]
        public int CurrentOffset = -1;
        /// <summary>
        /// Offset index whose session GetTradingSessionInfo built most recently. A lookup that
        /// lands in the same offset returns LastSessionInfo with only its moment updated.
        /// </summary>
        private int LastCurrentOffset = -1;
        private bool disposedValue = false;
        /// <summary>
        /// Counter shared by all instances for PaintbarInstanceID. Interlocked.Increment keeps IDs
        /// distinct even when instances are built on several threads at once; the first ID is 1.
        /// </summary>
        [MTNoAutoComplete]
        protected static long _nextPaintbarInstanceID = 0;

        public PaintbarBase()
        {
            PaintbarInstanceID = System.Threading.Interlocked.Increment(ref _nextPaintbarInstanceID);
            CandlePattern = new CandlePatternsBase(this);
        }

        public IMTExposedSymbolData SymbolData
        {
            get { return PassedSym; }
        }

        /// <summary>
        /// The name properties and ParamsString return empty strings instead of the base
        /// Indicator's parameter text.
        /// </summary>
        [MTNoAutoComplete]
        public override string LongNameWithParams
        {
            get { return ""; }
        }
        [MTNoAutoComplete]
        public override string ShortNameWithParams
        {
            get { return ""; }
        }
        [MTNoAutoComplete]
        public override string ParamsString(System.Globalization.CultureInfo culture = null)
        {
            return "";
        }
        /// <summary>
        /// Returns the enum member name. For values that have two names, such as 0 (Default, and
        /// its alias Ignore), Enum.GetName returns one of them.
        /// </summary>
        [MTNoAutoComplete]
        public static string PBShapeName(PBShape shape)
        {
            return Enum.GetName(typeof(PBShape), shape);
        }
        #endregion

        #region Draw Shapes

        private const int SPACE_BETWEEN_CANDLE = 5;

        /// <summary>
        /// Bold 20-point reference font. It is built the first time a letter or digit is drawn and
        /// is shared by every instance. ShapeFontLetSize holds 75% of a measured glyph's size and
        /// is used to scale new fonts so they fit a shape box.
        /// </summary>
        [MTNoAutoComplete]
        static Font ShapeFont = null;
        [MTNoAutoComplete]
        static SizeF ShapeFontLetSize;
        /// <summary>
        /// Pentagram of radius 100 around the origin, built once by DrawPBShape and scaled for each
        /// star drawn.
        /// </summary>
        [MTNoAutoComplete]
        static PointF[] BigStar = null;
        /// <summary>
        /// One TradingAccountInfo per account number for the whole process, so every paintbar that
        /// names the same account shares one set of subscriptions. All access goes through a lock
        /// on this dictionary.
        /// </summary>
        [MTNoAutoComplete]
        static Dictionary<string, PaintbarBase.TradingAccountInfo> TradeAccounts = new Dictionary<string, PaintbarBase.TradingAccountInfo>();
        [MTNoAutoComplete]
        public static void RemoveChartVars(string Sym, int ID)
        {
            // The prefix "symbol|ID~" matches exactly the keys SetChartVar writes for one chart.
            // For example, symbol XYZ and chart 3 remove "XYZ|3~level" but keep "XYZ|31~level",
            // because the "~" ends the ID.
            string prefix = Sym + "|" + ID.ToString() + "~";

            List<string> toremove = HotkeyVar.KeyList;
            foreach (string item in toremove)
                if (item.StartsWith(prefix))
                    HotkeyVar.Remove(item);
        }
        public void SetChartVar(string name, double value)
        {
            // The key joins the current symbol, this chart's PassedInstanceID and the name, so the
            // same name on two charts of one symbol stays separate.
            string realname = ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + PassedInstanceID.ToString() + "~" + name;
            HotkeyVar[realname] = value;
        }
        public double GetChartVar(string name)
        {
            // An unset variable reads as double.MinValue, so callers can tell it apart from a
            // stored zero.
            string realname = ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + PassedInstanceID.ToString() + "~" + name;
            double outvalue;
            if (HotkeyVar.TryGetValue(realname, out outvalue))
                return outvalue;
            else
                return double.MinValue;
        }
        [MTNoAutoComplete]
        public static double GetChartVar(string Sym, int ID, string name)
        {
            // Builds the same key as the instance SetChartVar, so code outside a paintbar can read
            // a chart's variable by symbol and chart ID.
            string realname = Sym + "|" + ID.ToString() + "~" + name;
            double outvalue;
            if (HotkeyVar.TryGetValue(realname, out outvalue))
                return outvalue;
            else
                return double.MinValue;
        }
        
        [MTNoAutoComplete]
        public static void SetInterVar(string sym, string name, double value, bool Global = false)
        {
            // With Global the bare name is the key; otherwise the key is "sym|name", which matches
            // what the instance SetInterVar builds from PassedSym.
            string realname = Global ? name : sym + "|" + name;
            GlobalVar[realname] = value;
        }
        [MTNoAutoComplete]
        public static double GetInterVarFromOutside(string Symbol, string name)
        {
            // The symbol "*" selects the global entry; any other symbol reads "Symbol|name". A key
            // that was never set returns double.MinValue.
            string realname = Symbol == "*" ? name : Symbol + "|" + name;
            double outvalue;
            if (GlobalVar.TryGetValue(realname, out outvalue))
                return outvalue;
            else
                return double.MinValue;
        }

        /// <summary>
        /// Lookups are cached by symbol text for the whole process. The lock covers only the
        /// dictionary, so FindSymbolItem runs outside it. A null result is not stored, so an
        /// unknown symbol is looked up again on every call.
        /// </summary>
        private static Dictionary<string, IMTExposedSymbolData> CachedSymbols = new Dictionary<string, IMTExposedSymbolData>();
        public static IMTExposedSymbolData GetSymbolData(string symbol)
        {
            IMTExposedSymbolData outvalue;
            lock (CachedSymbols)
            {
                if (CachedSymbols.TryGetValue(symbol, out outvalue))
                    return outvalue;
            }

            outvalue = SData.Current.FindSymbolItem(symbol, true);
            if (outvalue != null)
            {
                lock (CachedSymbols)
                {
                    CachedSymbols.Add(symbol, outvalue);
                    return outvalue;
                }
            }

            return null;
        }




        [MTNoAutoComplete]
        public static void GetInterVars(string sym, out List<string> vars, out List<double> vals)
        {
            // With "*" the prefix is the one-character "|", and only keys without "|", the global
            // variables, are listed, exactly as stored. Otherwise keys that start with "sym|" are
            // listed with the text after the separator as SubstringAfter returns it. The vals list
            // lines up with vars by position.
            string prefix = sym == "*" ? "|" : sym + "|";

            vars = new List<string>();
            vals = new List<double>();

            List<string> toget = GlobalVar.KeyList;
            foreach (string item in toget)
                if ((prefix.Length == 1 && !item.Contains("|"))
                    || item.StartsWith(prefix))
                {
                    if (prefix.Length == 1)
                        vars.Add(item);
                    else
                        vars.Add(item.SubstringAfter("|", StringComparison.CurrentCulture));
                    vals.Add(GlobalVar[item]);
                }
        }

        public void SetInterVar(string name, double value, bool Global = false)
        {
            // Per-symbol unless Global is set, using this paintbar's own symbol. Every paintbar on
            // the same symbol, and the static getters, see the value.
            string realname = Global ? name : ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + name;
            GlobalVar[realname] = value;
        }

        public void SetInterVar(string name, string value, bool Global = false)
        {
            string realname = Global ? name : ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + name;
            GlobalVarStr[realname] = value;
        }

        public string GetInterVarString(string name, bool Global = false)
        {
            // An unset string variable reads as an empty string, while the numeric getters return
            // double.MinValue for an unset variable.
            string realname = Global ? name : ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + name;
            string outvalue;
            if (GlobalVarStr.TryGetValue(realname, out outvalue))
                return outvalue;
            else
                return "";
        }

        public double GetInterVar(string name, bool Global = false)
        {
            string realname = Global ? name : ((IMTExposedSymbolData)this.PassedSym).Symbol + "|" + name;
            double outvalue;
            if (GlobalVar.TryGetValue(realname, out outvalue))
                return outvalue;
            else
                return double.MinValue;
        }

        /// <summary>
        /// Draws one paintbar mark centered at (X, Y) and returns the rectangle it covers. Callers
        /// use that rectangle for hit testing and to join consecutive dots with lines. Letters and
        /// digits are drawn as text in a font sized to the box; all other shapes are built from the
        /// box geometry. The font is passed by reference, so a caller drawing many dots creates it
        /// once and reuses it.
        /// </summary>
        [MTNoAutoComplete]
        public static RectangleF DrawPBShape(bool AlignOnTime, Graphics g, Rectangle CRect, PBShape shape, Color C, int X, int Y, float width, float height, ref Font font, float penwidth = -1, bool AdjustWidth = false, int plus = 0)
        {
            if (BigStar == null)
                BigStar = DrawStar(100, 0, 0);

            Brush B = Paintbox.Brush(C);
            // Unless penwidth is given, the outline width is the smaller box side divided by 6,
            // kept between 1 and 3. A 12 by 12 box gives 2, and a 30 by 30 box gives 3.
            Pen P = Paintbox.Pen(C, penwidth != -1 ? penwidth : Math.Max(1f, Math.Min(3f, Math.Min(width, height) / 6)));
            P.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
            // AlignOnTime moves the center right by half the width; a width of 10 adds 5 to X.
            if (AlignOnTime)
                X += Convert.ToInt32(width / 2);
            RectangleF outvalue;
            float size;
            // Fill and AdjustWidth use the full width (plus one) and height of the slot. Every
            // other shape sits in a square whose side is the height, so a slot 10 wide and 6 high
            // gives a 6 by 6 box.
            if (shape == PBShape.Fill || AdjustWidth)
            {
                outvalue = new RectangleF(X - width / 2, Y - height / 2, width + 1, height);
                size = Math.Min(width, height);
            }
            else
            {
                outvalue = new RectangleF(X - height / 2, Y - height / 2, height, height);
                size = height;
            }
            float w, h;


            // Arm length of the diagonal arrows, four fifths of the box side: a 30-pixel box gives
            // 24.
            float smallsize = size * 4 / 5;

            if (shape >= PBShape.A && shape <= PBShape.Z)
            {
                // Runs only while the caller has no font yet. The font size is 20 times the box
                // width divided by the reference glyph width; for example, a box 30 wide with a
                // reference width of 15 gives 40 points. With AdjustWidth the width alone decides
                // the size; otherwise the larger of the width and height ratios is used.
                if (font == null)
                {
                    if (ShapeFont == null)
                    {
                        ShapeFont = new Font(FontFamily.GenericSansSerif,
                                20,
                                System.Drawing.FontStyle.Bold);
                        // ShapeFont and ShapeFontLetSize are shared with the digit branch below.
                        // Whichever branch runs first measures its glyph ("W" here, "0" there),
                        // and both branches use that measurement afterwards.
                        ShapeFontLetSize = "W".Measure(ShapeFont);
                        ShapeFontLetSize.Height *= 0.75f;
                        ShapeFontLetSize.Width *= 0.75f;
                    }
                    float sizew = 20 * outvalue.Width / ShapeFontLetSize.Width;
                    float sizeh = AdjustWidth ? sizew : 20 * outvalue.Height / ShapeFontLetSize.Height;
                    float finalsize = AdjustWidth ? Math.Min(sizew, sizeh) : Math.Max(sizew, sizeh);

                    font = new Font(FontFamily.GenericSansSerif,
                        finalsize,
                        System.Drawing.FontStyle.Bold);
                }

                // The character comes from the enum value. PBShape.A is 200, so 200 + 65 - 200
                // gives 65, the code of 'A', and PBShape.C (202) gives 67, 'C'. A plus above 1
                // appends "+".
                string shapestr = ((char)((byte)shape + 65 - 200)).ToString();
                if (plus > 1) shapestr += "+";

                // The text is centered on (X, Y) using its measured size, and that measured box,
                // not the slot box, is returned.
                var sizewewantfortheshape = shapestr.Measure(font);

                g.DrawString(shapestr, font, B, X - sizewewantfortheshape.Width / 2, Y - sizewewantfortheshape.Height / 2);
                outvalue = new RectangleF(X - sizewewantfortheshape.Width / 2, Y - sizewewantfortheshape.Height / 2, sizewewantfortheshape.Width, sizewewantfortheshape.Height);
            }
            else if (shape >= PBShape.N0 && shape <= PBShape.N9)
            {
                if (font == null)
                {
                    if (ShapeFont == null)
                    {
                        ShapeFont = new Font(FontFamily.GenericSansSerif,
                                20,
                                System.Drawing.FontStyle.Bold);
                        ShapeFontLetSize = "0".Measure(ShapeFont);
                        ShapeFontLetSize.Height *= 0.75f;
                        ShapeFontLetSize.Width *= 0.75f;
                    }
                    float sizew = 20 * outvalue.Width / ShapeFontLetSize.Width;
                    float sizeh = AdjustWidth ? sizew : 20 * outvalue.Height / ShapeFontLetSize.Height;
                    float finalsize = AdjustWidth ? Math.Min(sizew, sizeh) : Math.Max(sizew, sizeh);

                    font = new Font(FontFamily.GenericSansSerif,
                        finalsize,
                        System.Drawing.FontStyle.Bold);
                }

                // Digits map the same way from PBShape.N0 = 226 to '0' (code 48). N7 is 233, and
                // 233 + 48 - 226 gives 55, the code of '7'.
                string shapestr = ((char)((byte)shape + 48 - 226)).ToString();
                if (plus > 1)
                    shapestr += "+";

                var sizewewantfortheshape = shapestr.Measure(font);

                g.DrawString(shapestr, font, B, X - sizewewantfortheshape.Width / 2, Y - sizewewantfortheshape.Height / 2);
                outvalue = new RectangleF(X - sizewewantfortheshape.Width / 2, Y - sizewewantfortheshape.Height / 2, sizewewantfortheshape.Width, sizewewantfortheshape.Height);

            }
            else
            {
                // For a plus above 1, the shape moves left by half of plusplace, which is a third
                // of the box width plus one, to leave room for a "+" on its right. A 12-wide box
                // gives plusplace 5 and shifts X by 2.
                float plusplace = 0;
                if (plus > 1)
                {
                    plusplace = outvalue.Width / 3 + 1;
                    X -= (int)(plusplace / 2);
                    outvalue = new RectangleF(outvalue.Left - plusplace / 2, outvalue.Top, outvalue.Width, outvalue.Height);
                }
                switch (shape)
                {
                    //Stars
                    case PBShape.Star:
                        // BigStar has radius 100 and spans 2 × 100 × sin 72° ≈ 190.2 units across,
                        // so dividing by 190 makes the star about w pixels wide. Without
                        // AdjustWidth, w and h are both the smaller box side, which keeps the star
                        // regular.
                        w = AdjustWidth ? outvalue.Width : Math.Min(outvalue.Width, outvalue.Height);
                        h = AdjustWidth ? outvalue.Height : w;
                        PointF[] points = new PointF[10];
                        for (int i = 0; i < 10; i++)
                        {
                            points[i].X = X + BigStar[i].X * w / 190f;
                            points[i].Y = Y + BigStar[i].Y * h / 190f;
                        }
                        g.FillPolygon(B, points);
                        break;
                    case PBShape.Star_Hollow:
                        w = AdjustWidth ? outvalue.Width : Math.Min(outvalue.Width, outvalue.Height);
                        h = AdjustWidth ? outvalue.Height : w;
                        PointF[] points2 = new PointF[10];
                        for (int i = 0; i < 10; i++)
                        {
                            points2[i].X = X + BigStar[i].X * w / 190f;
                            points2[i].Y = Y + BigStar[i].Y * h / 190f;
                        }
                        g.DrawPolygon(P, points2);
                        break;
                    //Rectangles
                    case PBShape.Rectangle:
                        g.FillRectangle(B, outvalue);
                        break;
                    case PBShape.Fill:
                        // Fill is clipped to the chart rectangle whenever one is passed (width
                        // above zero), so background bands stay inside the plot area.
                        var rc = outvalue;
                        if (CRect.Width > 0)
                            rc.Intersect(new RectangleF(CRect.X, CRect.Y, CRect.Width, CRect.Height));

                        g.FillRectangle(B, rc);
                        break;
                    case PBShape.Rectangle_Hollow:
                        g.DrawRectangle(P, outvalue.X, outvalue.Y, outvalue.Width, outvalue.Height);
                        break;
                    //Circles
                    case PBShape.Circle:
                        // Without AdjustWidth the circle uses the smaller box side for both axes;
                        // with it, the ellipse fills the whole box.
                        w = AdjustWidth ? outvalue.Width : Math.Min(outvalue.Width, outvalue.Height);
                        h = AdjustWidth ? outvalue.Height : w;
                        g.FillEllipse(B, X - w / 2, Y - h / 2, w, h);
                        break;
                    case PBShape.Circle_Hollow:
                        w = AdjustWidth ? outvalue.Width : Math.Min(outvalue.Width, outvalue.Height);
                        h = AdjustWidth ? outvalue.Height : w;
                        g.DrawEllipse(P, X - w / 2, Y - h / 2, w, h);
                        break;
                    //Triangles
                    case PBShape.TriangleUp:
                        // The base runs along the bottom of the box, with the apex at the top
                        // center.
                        PointF[] pointsup = new PointF[3];
                        pointsup[0] = new PointF(X - outvalue.Width / 2, Y + outvalue.Height / 2);
                        pointsup[1] = new PointF(X + outvalue.Width / 2, Y + outvalue.Height / 2);
                        pointsup[2] = new PointF(X, Y - height / 2);
                        g.FillPolygon(B, pointsup);
                        break;
                    case PBShape.TriangleUp_Hollow:
                        PointF[] pointsup2 = new PointF[3];
                        pointsup2[0] = new PointF(X - outvalue.Width / 2, Y + outvalue.Height / 2);
                        pointsup2[1] = new PointF(X + outvalue.Width / 2, Y + outvalue.Height / 2);
                        pointsup2[2] = new PointF(X, Y - outvalue.Height / 2);
                        g.DrawPolygon(P, pointsup2);
                        break;
                    case PBShape.TriangleDown:
                        PointF[] pointsdn = new PointF[3];
                        pointsdn[0] = new PointF(X - outvalue.Width / 2, Y - outvalue.Height / 2);
                        pointsdn[1] = new PointF(X + outvalue.Width / 2, Y - outvalue.Height / 2);
                        pointsdn[2] = new PointF(X, Y + outvalue.Height / 2);
                        g.FillPolygon(B, pointsdn);
                        break;
                    case PBShape.TriangleDown_Hollow:
                        PointF[] pointsdn2 = new PointF[3];
                        pointsdn2[0] = new PointF(X - outvalue.Width / 2, Y - outvalue.Height / 2);
                        pointsdn2[1] = new PointF(X + outvalue.Width / 2, Y - outvalue.Height / 2);
                        pointsdn2[2] = new PointF(X, Y + outvalue.Height / 2);
                        g.DrawPolygon(P, pointsdn2);
                        break;
                    //Diamonds
                    case PBShape.Diamond:
                        // Vertices sit at the middle of each box side, listed clockwise from the
                        // top.
                        PointF[] pointsd = new PointF[4];
                        pointsd[0] = new PointF(X, Y - outvalue.Height / 2);
                        pointsd[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsd[2] = new PointF(X, Y + outvalue.Height / 2);
                        pointsd[3] = new PointF(X - outvalue.Width / 2, Y);
                        g.FillPolygon(B, pointsd);
                        break;
                    case PBShape.Diamond_Hollow:
                        PointF[] pointsd2 = new PointF[4];
                        pointsd2[0] = new PointF(X, Y - outvalue.Height / 2);
                        pointsd2[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsd2[2] = new PointF(X, Y + outvalue.Height / 2);
                        pointsd2[3] = new PointF(X - outvalue.Width / 2, Y);
                        g.DrawPolygon(P, pointsd2);
                        break;
                    //Arrows Up
                    case PBShape.ArrowUp:
                        // Seven points: the tip at the top center, a head spanning the full width
                        // at mid height, and a shaft a third of the width wide that runs down to
                        // the bottom edge.
                        PointF[] pointsAu = new PointF[7];
                        pointsAu[0] = new PointF(X, Y - height / 2);
                        pointsAu[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAu[2] = new PointF(X + outvalue.Width / 6, Y);
                        pointsAu[3] = new PointF(X + outvalue.Width / 6, Y + outvalue.Height / 2);
                        pointsAu[4] = new PointF(X - outvalue.Width / 6, Y + outvalue.Height / 2);
                        pointsAu[5] = new PointF(X - outvalue.Width / 6, Y);
                        pointsAu[6] = new PointF(X - outvalue.Width / 2, Y);
                        g.FillPolygon(B, pointsAu);
                        break;
                    case PBShape.ArrowUp_Hollow:
                        PointF[] pointsAu2 = new PointF[7];
                        pointsAu2[0] = new PointF(X, Y - outvalue.Height / 2);
                        pointsAu2[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAu2[2] = new PointF(X + outvalue.Width / 6, Y);
                        pointsAu2[3] = new PointF(X + outvalue.Width / 6, Y + outvalue.Height / 2);
                        pointsAu2[4] = new PointF(X - outvalue.Width / 6, Y + outvalue.Height / 2);
                        pointsAu2[5] = new PointF(X - outvalue.Width / 6, Y);
                        pointsAu2[6] = new PointF(X - outvalue.Width / 2, Y);
                        g.DrawPolygon(P, pointsAu2);
                        break;
                    //Arrows Dn
                    case PBShape.ArrowDn:
                        // Mirror of the up arrow: the tip is at the bottom center and the shaft
                        // runs up to the top edge.
                        PointF[] pointsAd = new PointF[7];
                        pointsAd[0] = new PointF(X, Y + outvalue.Height / 2);
                        pointsAd[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAd[2] = new PointF(X + outvalue.Width / 6, Y);
                        pointsAd[3] = new PointF(X + outvalue.Width / 6, Y - outvalue.Height / 2);
                        pointsAd[4] = new PointF(X - outvalue.Width / 6, Y - outvalue.Height / 2);
                        pointsAd[5] = new PointF(X - outvalue.Width / 6, Y);
                        pointsAd[6] = new PointF(X - outvalue.Width / 2, Y);
                        g.FillPolygon(B, pointsAd);
                        break;
                    case PBShape.ArrowDn_Hollow:
                        PointF[] pointsAd2 = new PointF[7];
                        pointsAd2[0] = new PointF(X, Y + outvalue.Height / 2);
                        pointsAd2[1] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAd2[2] = new PointF(X + outvalue.Width / 6, Y);
                        pointsAd2[3] = new PointF(X + outvalue.Width / 6, Y - outvalue.Height / 2);
                        pointsAd2[4] = new PointF(X - outvalue.Width / 6, Y - outvalue.Height / 2);
                        pointsAd2[5] = new PointF(X - outvalue.Width / 6, Y);
                        pointsAd2[6] = new PointF(X - outvalue.Width / 2, Y);
                        g.DrawPolygon(P, pointsAd2);
                        break;
                    //Arrows Rt
                    case PBShape.ArrowRight:
                        // The tip is at the right middle, the head spans the full height at the
                        // center line, and a shaft a third of the height tall runs to the left
                        // edge.
                        PointF[] pointsAr = new PointF[7];
                        pointsAr[0] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAr[1] = new PointF(X, Y - outvalue.Height / 2);
                        pointsAr[2] = new PointF(X, Y - outvalue.Height / 6);
                        pointsAr[3] = new PointF(X - outvalue.Width / 2, Y - outvalue.Height / 6);
                        pointsAr[4] = new PointF(X - outvalue.Width / 2, Y + outvalue.Height / 6);
                        pointsAr[5] = new PointF(X, Y + outvalue.Height / 6);
                        pointsAr[6] = new PointF(X, Y + outvalue.Height / 2);
                        g.FillPolygon(B, pointsAr);
                        break;
                    case PBShape.ArrowRight_Hollow:
                        PointF[] pointsAr2 = new PointF[7];
                        pointsAr2[0] = new PointF(X + outvalue.Width / 2, Y);
                        pointsAr2[1] = new PointF(X, Y - outvalue.Height / 2);
                        pointsAr2[2] = new PointF(X, Y - outvalue.Height / 6);
                        pointsAr2[3] = new PointF(X - outvalue.Width / 2, Y - outvalue.Height / 6);
                        pointsAr2[4] = new PointF(X - outvalue.Width / 2, Y + outvalue.Height / 6);
                        pointsAr2[5] = new PointF(X, Y + outvalue.Height / 6);
                        pointsAr2[6] = new PointF(X, Y + outvalue.Height / 2);
                        g.DrawPolygon(P, pointsAr2);
                        break;
                    //Arrows LT
                    case PBShape.ArrowLeft:
                        PointF[] pointsAl = new PointF[7];
                        pointsAl[0] = new PointF(X - outvalue.Width / 2, Y);
                        pointsAl[1] = new PointF(X, Y - outvalue.Height / 2);
                        pointsAl[2] = new PointF(X, Y - outvalue.Height / 6);
                        pointsAl[3] = new PointF(X + outvalue.Width / 2, Y - outvalue.Height / 6);
                        pointsAl[4] = new PointF(X + outvalue.Width / 2, Y + outvalue.Height / 6);
                        pointsAl[5] = new PointF(X, Y + outvalue.Height / 6);
                        pointsAl[6] = new PointF(X, Y + outvalue.Height / 2);
                        g.FillPolygon(B, pointsAl);
                        break;
                    case PBShape.ArrowLeft_Hollow:
                        PointF[] pointsAl2 = new PointF[7];
                        pointsAl2[0] = new PointF(X - outvalue.Width / 2, Y);
                        pointsAl2[1] = new PointF(X, Y - outvalue.Height / 2);
                        pointsAl2[2] = new PointF(X, Y - outvalue.Height / 6);
                        pointsAl2[3] = new PointF(X + outvalue.Width / 2, Y - outvalue.Height / 6);
                        pointsAl2[4] = new PointF(X + outvalue.Width / 2, Y + outvalue.Height / 6);
                        pointsAl2[5] = new PointF(X, Y + outvalue.Height / 6);
                        pointsAl2[6] = new PointF(X, Y + outvalue.Height / 2);
                        g.DrawPolygon(P, pointsAl2);
                        break;
                    //Arrow NE
                    case PBShape.ArrowNE:
                    // Every diagonal arrow starts as one north-east arrow whose tip is the
                    // top-right corner of the box, and is then mirrored. Traced with X = Y = 0,
                    // size 30 and smallsize 24, the points are (15,-15), (-9,-15), (-1,-7),
                    // (-15,7), (-7,15), (7,1) and (15,9). The head edges therefore run 24 pixels
                    // left and down from the tip, and the shaft reaches toward the lower-left
                    // corner.
                    case PBShape.ArrowNE_Hollow:
                    case PBShape.ArrowSE:
                    case PBShape.ArrowSE_Hollow:
                    case PBShape.ArrowSW:
                    case PBShape.ArrowSW_Hollow:
                    case PBShape.ArrowNW:
                    case PBShape.ArrowNW_Hollow:
                        PointF[] pointsANE = new PointF[7];

                        float x = X + size / 2;
                        float y = Y - size / 2;
                        float startx = x;
                        float starty = y;

                        pointsANE[0] = new PointF(x, y);
                        x -= smallsize;
                        pointsANE[1] = new PointF(x, y);
                        x += smallsize / 3;
                        y += smallsize / 3;
                        pointsANE[2] = new PointF(x, y);
                        // diff is how far the shaft runs diagonally to reach the left edge of the
                        // box; it is 14 in the trace above. The same distance is added back on the
                        // return side, so both shaft edges have the same length.
                        float diff = x - (X - size / 2);
                        x -= diff;
                        y += diff;
                        pointsANE[3] = new PointF(x, y);
                        x += smallsize / 3;
                        y += smallsize / 3;
                        pointsANE[4] = new PointF(x, y);
                        x += diff;
                        y -= diff;
                        pointsANE[5] = new PointF(x, y);
                        x = X + size / 2;
                        y = Y - size / 2 + smallsize;
                        pointsANE[6] = new PointF(x, y);

                        // South variants reflect every point across the horizontal line through Y,
                        // which moves the tip to the bottom.
                        if (shape == PBShape.ArrowSE || shape == PBShape.ArrowSE_Hollow || shape == PBShape.ArrowSW || shape == PBShape.ArrowSW_Hollow)
                            for (int i = 0; i < 7; i++)
                            {
                                pointsANE[i].Y = Y - (pointsANE[i].Y - Y);
                            }

                        // West variants reflect across the vertical line through X; south-west
                        // arrows receive both reflections.
                        if (shape == PBShape.ArrowSW || shape == PBShape.ArrowSW_Hollow || shape == PBShape.ArrowNW || shape == PBShape.ArrowNW_Hollow)
                            for (int i = 0; i < 7; i++)
                            {
                                pointsANE[i].X = X - (pointsANE[i].X - X);
                            }


                        switch (shape)
                        {
                            case PBShape.ArrowNE:
                            case PBShape.ArrowSE:
                            case PBShape.ArrowSW:
                            case PBShape.ArrowNW:
                                g.FillPolygon(B, pointsANE);
                                break;
                            case PBShape.ArrowNE_Hollow:
                            case PBShape.ArrowSE_Hollow:
                            case PBShape.ArrowSW_Hollow:
                            case PBShape.ArrowNW_Hollow:
                                g.DrawPolygon(P, pointsANE);
                                break;
                        }

                        break;
                }
                // The "+" is drawn with a pen at most 2 wide. X moves just past the shape's right
                // edge, a horizontal and a vertical stroke of plusplace length cross at the
                // middle, and the returned rectangle grows by plusplace.
                if (plus > 1)
                {

                    X += Convert.ToInt32(outvalue.Width / 2 + 1);
                    P.Width = Math.Min(P.Width, 2);
                    var plussize = Convert.ToInt32(plusplace - 1);
                    g.DrawLine(P, X, Y, X + plusplace, Y);
                    g.DrawLine(P, X + plusplace / 2, Y - plusplace / 2, X + plusplace / 2, Y + plusplace / 2);
                    outvalue = new RectangleF(outvalue.Left, outvalue.Top, outvalue.Width + plusplace, outvalue.Height);
                }
            }
            return outvalue;
        }

        /// <summary>
        /// Returns the ten vertices of a five-pointed star around (xc, yc). Outer points on radius
        /// r alternate with inner corners on radius d, starting at the top point and going
        /// clockwise on screen.
        /// </summary>
        static PointF[] DrawStar(float r, float xc, float yc)
        {
            // A pentagram has a five-fold symmetry with an angle of
            // 2*PI/5 = 72 degrees between ``arms''.
            // cos(0.6283185307179586) = 0.809016994374947 = (1+sqrt(5))/4
            //  sin(0.6283185307179586) = 0.587785252292473

            float a = (float)Math.Sin(0.6283185307179586);
            // a and c are the sine and cosine of 36°, and b and e those of 72°. Outer points lie
            // at multiples of 72° from the top, and inner corners halfway between them.
            float b = (float)Math.Sin(1.2566370614359172);
            float c = (float)Math.Cos(0.6283185307179586);
            float e = (float)Math.Cos(1.2566370614359172);
            // The inner radius is r × cos 72° / cos 36°, about 0.382 r, which is 38.2 for the
            // radius 100 used by BigStar.
            float d = r * e / c;


            PointF[] points = new PointF[10];
            points[0] = new PointF(xc, yc - r);
            points[1] = new PointF(xc + d * a, yc - d * c);
            points[2] = new PointF(xc + r * b, yc - r * e);
            points[3] = new PointF(xc + d * b, yc + d * e);

            points[4] = new PointF(xc + r * a, yc + r * c);
            points[5] = new PointF(xc, yc + d);
            points[6] = new PointF(xc - r * a, yc + r * c);
            points[7] = new PointF(xc - d * b, yc + d * e);
            points[8] = new PointF(xc - r * b, yc - r * e);
            points[9] = new PointF(xc - d * a, yc - d * c);

            return points;
        }
        #endregion

        /// <summary>
        /// Rebuilds the name-to-color table read by the named SetColor, GetNamedColor and
        /// SetColorAndShape overloads. Each color falls back from the stored value to the
        /// parameter's default, and then to red when both resolve to an empty color, so every
        /// exposed name gets a drawable color. A name listed twice in ExposedColors makes
        /// Dictionary.Add throw.
        /// </summary>
        [MTNoAutoComplete]
        public void RecalculateExposedColors()
        {
            ExposedColorsResolved.Clear();
            for (int i = 0; i < ExposedColors.Count; i++)
            {
                ParVal p = ParamValues[100300 + i];
                Color c = PaintbarValue.GetMTColor(p.ColorValue, ChartColors, 255);
                if (c.IsEmpty)
                    c = PaintbarValue.GetMTColor(ParamDefinitions[100300 + i].DefaultValue.ColorValue, ChartColors, 255);
                if (c.IsEmpty)
                    c = Color.Red;
                ExposedColorsResolved.Add(ExposedColors[i], c);

            }
        }
        /// <summary>
        /// Copies each parameter's value into PaintbarParametersResolved, replacing a value outside
        /// its range with the definition's default. Integer and checkbox parameters are checked
        /// against the PaintbarParameter's Minimum and Maximum; other parameters are checked
        /// against the definition's MinValue and MaxValue. For example, 150 with a range of 0 to
        /// 100 becomes the default. A repeated ID makes Dictionary.Add throw.
        /// </summary>
        [MTNoAutoComplete]
        public void RecalculatePaintbarParameters()
        {
            PaintbarParametersResolved.Clear();
            for (int i = 0; i < PaintbarParameters.Count; i++)
            {
                if (PaintbarParameters[i].IsInteger || PaintbarParameters[i].IsCheckbox)
                {
                    ParVal p = ParamValues[100500 + i];
                    int v = p.IntValue;
                    IndParamDef def = ParamDefinitions[100500 + i];
                    if (v < PaintbarParameters[i].Minimum ||
                        v > PaintbarParameters[i].Maximum)
                    {
                        v = ParamDefinitions[100500 + i].DefaultValue.IntValue;
                    }
                    PaintbarParametersResolved.Add(PaintbarParameters[i].ID, v);
                }
                else
                {
                    ParVal p = ParamValues[100500 + i];
                    double v = p.FloatValue;
                    IndParamDef def = ParamDefinitions[100500 + i];
                    if (v < def.MinValue ||
                        v > def.MaxValue)
                    {
                        v = ParamDefinitions[100500 + i].DefaultValue.FloatValue;
                    }
                    PaintbarParametersResolved.Add(PaintbarParameters[i].ID, v);
                }

            }
        }
        /// <summary>
        /// Returns the colors of the exposed color parameters
        /// </summary>
        /// <returns></returns>
        [MTNoAutoComplete]
        public List<MTColor> GetMTColorList()
        {
            // These are the stored MTColor values in ExposedColors order, without the default or
            // red fallback that ExposedColorsResolved applies.
            List<MTColor> ret = new List<MTColor>();
            for (int i = 0; i < ExposedColors.Count; i++)
            {
                ParVal p = ParamValues[100300 + i];
                ret.Add(p.ColorValue);
            }
            return ret;
        }

        #region Calculations
        /// <summary>
        /// The day number of the last time offset, or 0 when the chart has no offsets.
        /// </summary>
        public int NumberOfDays
        {
            get
            {
                if (PassedOffsets != null)
                    return PassedOffsets[PassedOffsets.Length - 1].DayNum;
                else
                    return 0;
            }
        }
        #region Lines
        /// <summary>
        /// Creates or replaces the line with this ID. x values are candle numbers (fractions fall
        /// between candles), axis values when CurrentInterval is 1, or XPosition codes; y values
        /// are prices or YPosition codes. PaintbarLine.Draw reads them that way.
        /// </summary>
        public void SetLine(double ID,
                    Color color,
                    double x1, double y1, double x2, double y2,
                    int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
                    System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            SetLineBase(ID, new MTColor(color), x1, y1, x2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }
        /// <summary>
        /// Both times are converted to fractional candle numbers with CandleNumberFromDateTime
        /// before the line is stored.
        /// </summary>
        public void SetLine(double ID,
            Color color,
            DateTime T1, double y1, DateTime T2, double y2,
            int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
            System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            SetLineBase(ID, new MTColor(color), T1, y1, T2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }
        /// <summary>
        /// Stores the system color code, which GetMTColor resolves against the chart's colors at
        /// draw time, so the line follows changes to the chart colors.
        /// </summary>
        public void SetLine(double ID,
    SysColor sysColor,
    double x1, double y1, double x2, double y2,
    int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
    System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            SetLineBase(ID, new MTColor((short)sysColor), x1, y1, x2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }
        public void SetLine(double ID,
            SysColor sysColor,
            DateTime T1, double y1, DateTime T2, double y2,
            int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
            System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            SetLineBase(ID, new MTColor((short)sysColor), T1, y1, T2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }

        public void SetLine(double ID,
                    int RGBColor,
                    double x1, double y1, double x2, double y2,
                    int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
                    System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            // The RGB value is made opaque by setting the alpha byte to FF: 0x00FF00 becomes
            // 0xFF00FF00, opaque green.
            uint c = (uint)RGBColor | 0xFF000000;

            SetLineBase(ID, new MTColor(Color.FromArgb((int)c)), x1, y1, x2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }
        public void SetLine(double ID,
            int RGBColor,
            DateTime T1, double y1, DateTime T2, double y2,
            int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
            System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            uint c = (uint)RGBColor | 0xFF000000;

            SetLineBase(ID, new MTColor(Color.FromArgb((int)c)), T1, y1, T2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }
        /// <summary>
        /// Reads line definitions, one per text line, and passes each to SetLine with its times
        /// converted to candle numbers. The fields are id, color name, time 1, y 1, time 2 and y 2,
        /// followed by optional width, text, text position and font multiplier. A line that fails
        /// to parse is skipped and the rest are still read.
        /// </summary>
        public void SetLinesFromFile(string FileName)
        {
            string text = MTUtil.GetTextForLinesFromFile(FileName, (short[])Enum.GetValues(typeof(PaintbarBase.LineTextPosition)), Enum.GetNames(typeof(PaintbarBase.LineTextPosition)));

            if (!string.IsNullOrEmpty(text))
            {
                string[] lines = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in lines)
                {
                    try
                    {
                        string s = item.Trim();
                        // Spaces next to commas are removed before SplitCSV, so "1, Red" and
                        // "1,Red" split the same way.
                        string[] args = s.ReplaceAll(", ", ",").ReplaceAll(" ,", ",").SplitCSV();
                        if (args.Length >= 6)
                        {
                            double id = double.Parse(args[0].Trim());
                            // Color.FromName does not throw for a name it does not know; it
                            // returns a color whose ARGB value is zero.
                            Color color = Color.FromName(args[1].Trim());

                            // A time that does not parse keeps DateTime's default value, and the
                            // line is still added.
                            DateTime.TryParse(args[2].Trim(), out var dt1);
                            double y1 = double.Parse(args[3].Trim());

                            DateTime.TryParse( args[4].Trim(), out var dt2);
                            double y2 = double.Parse(args[5].Trim());

                            int width = args.Length > 6 ? int.Parse(args[6].Trim()) : 1;
                            string lineText = args.Length > 7 ? args[7].Trim() : null;

                            string lps = args.Length > 8 ? args[8].Trim() : null;
                            // Without a ninth field the label goes LeftAbove. A field that
                            // Enum.Parse rejects leaves the initial OnRight, because the exception
                            // is caught before the assignment happens.
                            LineTextPosition lp = LineTextPosition.OnRight;
                            try
                            {
                                lp = lps == null ? LineTextPosition.LeftAbove : (LineTextPosition)Enum.Parse(typeof(LineTextPosition), lps);

                            }
                            catch
                            {

                            }
                            double fontMult = args.Length > 9 ? double.Parse(args[9].Trim()) : 1d;


                            SetLine(id, color, dt1, y1, dt2, y2, width, lineText, lp, fontMult, 0d, System.Drawing.Drawing2D.DashStyle.Solid);
                        }

                    }
                    catch { }

                }
            }
        }

        /// <summary>
        /// Turns a time into a candle number, fractional between candles, by binary search on
        /// OrigTimestamp. An exact match returns that candle's number. Otherwise index is the first
        /// candle after the time, and the fraction is measured in milliseconds against the gap to
        /// the following candle. With candle 5 at 10:00, candle 6 at 10:01 and a time of 09:59:30,
        /// the result is 5 + (-30 000 / 60 000) = 4.5.
        /// </summary>
        [MTNoAutoComplete]
        public double CandleNumberFromDateTime(DateTime DT)
        {
            ChartCandle dummychartcandle = new ChartCandle();
            dummychartcandle.OrigTimestamp = DT.Ticks;

            int index = PassedCandles.BinarySearch(true, dummychartcandle,
                new ChartCandleComparerForLine(), -1);

            if (index >= 0)
                return PassedCandles[index].candlenum;

            // Past the last candle both indexes clamp to it; the timestamps are then equal, so
            // that candle's number is returned instead of dividing by zero.
            index = Math.Min(~index, PassedCandles.Count - 1);
            int index2 = Math.Min(index + 1, PassedCandles.Count - 1);

            if (PassedCandles[index].OrigTimestamp == PassedCandles[index2].OrigTimestamp)
                return PassedCandles[index].candlenum;

            double value = PassedCandles[index].candlenum + ((dummychartcandle.OrigTimestamp / 10000L - PassedCandles[index].OrigTimestamp / 10000L) + 0d) / (PassedCandles[index2].OrigTimestamp / 10000L - PassedCandles[index].OrigTimestamp / 10000L);

            return value;
        }


        [MTNoAutoComplete]
        public void SetLineBase(double ID,
            MTColor color,
            DateTime DT1, double y1, DateTime DT2, double y2,
            int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
            System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            double x1 = CandleNumberFromDateTime(DT1);
            double x2 = CandleNumberFromDateTime(DT2);

            SetLineBase(ID, color, x1, y1, x2, y2, width, text, textposition, fontMult, YOffset, LineStyle);
        }


        /// <summary>
        /// Updates the line with a matching ID or appends a new one, under the same list lock that
        /// DrawPaintbarLines takes. PaintbarLine is a struct, so the copy read from the list is
        /// changed and then written back; changing pl alone would leave the list untouched.
        /// </summary>
        [MTNoAutoComplete]
        public void SetLineBase(double ID,
                    MTColor color,
                    double x1, double y1, double x2, double y2,
                    int width = 1, string text = null, LineTextPosition textposition = LineTextPosition.RightAbove, double fontMult = 1, double YOffset = 0d,
                    System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
        {
            lock (PaintbarLines)
            {
                for (int i = 0; i < PaintbarLines.Count; i++)
                {
                    PaintbarLine pl = PaintbarLines[i];
                    if (pl.ID == ID)
                    {
                        pl.X1 = x1;
                        pl.X2 = x2;
                        pl.Y1 = y1;
                        pl.Y2 = y2;
                        pl.color = color;
                        pl.FontMult = Convert.ToSingle(fontMult);
                        pl.Txt = text;
                        pl.where = textposition;
                        pl.width = width;
                        pl.Style = LineStyle;
                        PaintbarLines[i] = pl;
                        return;
                    }
                }
                PaintbarLines.Add(new PaintbarBase.PaintbarLine(ID, this, color, width, x1, y1, x2, y2, text, textposition, Convert.ToSingle(fontMult), Convert.ToSingle(YOffset), LineStyle));
            }

        }
        public void RemoveAllLines()
        {
            lock (PaintbarLines)
                PaintbarLines.Clear();

        }
        /// <summary>
        /// Removes the first line with this ID. SetLineBase keeps one line per ID, so one removal
        /// is enough for lines added through it.
        /// </summary>
        public void RemoveLine(double ID)
        {
            lock (PaintbarLines)
                for (int i = 0; i < PaintbarLines.Count; i++)
                {
                    if (PaintbarLines[i].ID == ID)
                    {
                        PaintbarLines.RemoveAt(i);
                        break;
                    }
                }
        }
        /// <summary>
        /// Widens min and max with the Y values of dots whose XPos lies in [xmin, xmax), skipping
        /// NaN and FastLine.SkipValue. The loop stops at the first dot at or past xmax, which
        /// relies on PaintbarValues being in XPos order. min and max are only ever widened, so
        /// callers pass in their current range.
        /// </summary>
        [MTNoAutoComplete]
        public void GetMinMaxYValues(ref double min, ref double max, double xmin, double xmax)
        {
            lock (PaintbarValues)
            {
                foreach (var dot in PaintbarValues)
                {
                    if (!double.IsNaN(dot.YPos)
                        && dot.YPos != FastLine.SkipValue)
                    {
                        if (dot.XPos >= xmax)
                            break;
                        else
                        if (dot.XPos >= xmin)
                        {
                            min = Math.Min(min, dot.YPos);
                            max = Math.Max(max, dot.YPos);
                        }
                    }
                }
            }
        }
        #endregion

        #region Exported Arrays
        /// <summary>
        /// Reads one kind of value at an X coordinate from a source object: a candle list, an
        /// Indicator's traces, a TeeChart series or a paintbar's own values. WhichIndex picks the
        /// field or trace. Small caches keyed by exact X let a repeated read at the same X skip the
        /// search.
        /// </summary>
        [Serializable]
        [MTNoAutoComplete]
        public class ValueSource
        {
            public object Source;
            /// <summary>
            /// For candle sources, 0 to 6 mean open, high, low, close, volume, start time and end
            /// time. For indicators it is the trace position, and for HighLow series 0 means high
            /// and any other value means low.
            /// </summary>
            private int WhichIndex;
            private bool InvertIt;
            /// <summary>
            /// cacheD keeps bracketing indexes from series searches, and cacheC keeps paintbar-list
            /// indexes that both color and shape lookups use.
            /// </summary>
            protected DoubleCache cacheD = new DoubleCache();
            private ColorCache cacheC = new ColorCache();
            private ShapeCache cacheS = new ShapeCache();

            /// <summary>
            /// CacheIndex, the last candle index found, is handed to the candle list's BinarySearch
            /// on every candle search.
            /// </summary>
            private double CacheXCoord = -1;
            private int CacheIndex = -1;

            /// <summary>
            /// Index of the last paintbar value matched by GetColorValue. The next uncached lookup
            /// searches only a small window around it instead of the whole list.
            /// </summary>
            private int LastColorIndex = -1;
            private int LastShapeIndex = -1;

            /// <summary>
            /// X is the lookup key. l1 and l2 are the bracketing indexes from a series search, or
            /// the same list index twice.
            /// </summary>
            [Serializable]
            public struct CacheItem
            {
                public double X; public int l1; public int l2; public double val;
                public CacheItem(double _x, int _l1, int _l2, double _val)
                {
                    X = _x; l1 = _l1; l2 = _l2; val = _val;
                }
            }
            /// <summary>
            /// Five-slot ring of recent lookups keyed by exact X. AddToCache overwrites slots in
            /// turn, so after five adds the sixth goes back to slot 0. Clear sets every X to -1, so
            /// earlier entries no longer match.
            /// </summary>
            [Serializable]
            public class DoubleCache
            {
                public void Clear()
                {
                    cachepos = -1;
                    for (int i = 0; i < thecache.Length; i++)
                        thecache[i].X = -1;
                }
                public bool GetCachedIndex(double X, ref int l1, ref int l2)
                {
                    for (int i = 0; i < thecache.Length; i++)
                    {
                        if (thecache[i].X == X)
                        {
                            l1 = thecache[i].l1;
                            l2 = thecache[i].l2;
                            return true;
                        }
                    }
                    return false;
                }
                public double GetCachedValue(double X)
                {
                    for (int i = 0; i < thecache.Length; i++)
                    {
                        if (thecache[i].X == X)
                        {
                            return thecache[i].val;
                        }
                    }
                    // double.MinValue means the X was not found.
                    return double.MinValue;
                }

                CacheItem[] thecache = new CacheItem[5];
                int cachepos = -1;
                public void AddToCache(CacheItem item)
                {
                    // The position starts at -1, so the first item goes to slot 0 and the position
                    // then cycles 0 to 4.
                    cachepos = cachepos >= thecache.Length - 1 ? 0 : cachepos + 1;
                    thecache[cachepos] = item;

                }
            }
            /// <summary>
            /// The same ring as DoubleCache, storing one index per X. int.MinValue means not found,
            /// so a stored negative search result still counts as cached.
            /// </summary>
            [Serializable]
            public class ColorCache
            {
                public void Clear()
                {
                    cachepos = -1;
                    for (int i = 0; i < thecache.Length; i++)
                        thecache[i].X = -1;
                }
                public int GetCachedIndex(double X)
                {
                    for (int i = 0; i < thecache.Length; i++)
                    {
                        if (thecache[i].X == X)
                            return thecache[i].l1;
                    }
                    return int.MinValue;
                }



                CacheItem[] thecache = new CacheItem[5];
                int cachepos = -1;
                public void AddToCache(CacheItem item)
                {
                    cachepos = cachepos == thecache.Length - 1 ? 0 : cachepos + 1;
                    thecache[cachepos] = item;

                }
            }
            [Serializable]
            public class ShapeCache
            {
                public void Clear()
                {
                    cachepos = -1;
                    for (int i = 0; i < thecache.Length; i++)
                        thecache[i].X = -1;
                }
                public int GetCachedVal(double X)
                {
                    for (int i = 0; i < thecache.Length; i++)
                    {
                        if (thecache[i].X == X)
                            return thecache[i].l1;
                    }
                    return int.MinValue;
                }



                CacheItem[] thecache = new CacheItem[5];
                int cachepos = -1;
                public void AddToCache(CacheItem item)
                {
                    cachepos = cachepos == thecache.Length - 1 ? 0 : cachepos + 1;
                    thecache[cachepos] = item;

                }
            }

            /// <summary>
            /// Inverted makes GetDoubleValue return the negated value for non-candle sources. All
            /// caches start cleared.
            /// </summary>
            public ValueSource(object _source, int _index, bool Inverted = false)
            {
                Source = _source;
                WhichIndex = _index;
                cacheD.Clear();
                cacheC.Clear();
                cacheS.Clear();
                InvertIt = Inverted;
            }
            public void ClearCaches()
            {
                cacheD.Clear();
                cacheC.Clear();
                cacheS.Clear();
            }

            /// <summary>
            /// Linear interpolation between two series points: (10, 100) and (20, 200) at X = 15
            /// give 150. A zero Y at either end returns 0, and equal X values return Y1 instead of
            /// dividing by zero.
            /// </summary>
            private double GetMidValue(double X1, double Y1, double X2, double Y2, double X)
            {
                if (Y1 == 0 || Y2 == 0) return 0;

                return X2 == X1 ? Y1 : Y1 + (Y2 - Y1) * (X - X1) / (X2 - X1);
            }

            /// <summary>
            /// Returns the source's value at XCoord; PassedIndex is forwarded only to indicators.
            /// When nothing matches, candles, indicators and empty series give NaN, and an
            /// unmatched Bar point or paintbar value gives 0. Exceptions are logged and rethrown
            /// with their stack trace kept, except index errors at or past the last count seen,
            /// which return 0.
            /// </summary>
            public double GetDoubleValue(double XCoord, int PassedIndex = 0)
            {
                int l1 = 0, l2 = 0;
                int lastcount = -1;
                try
                {
                    double result = 0;
                    bool changed = false;

                    #region From Candles
                    if (Source is PassedCandlesClass)
                    {
                        PassedCandlesClass src = Source as PassedCandlesClass;

                        ChartCandle dummychartcandle = new ChartCandle();
                        int index;

                        //XCoord > 10000000 is a flag for it being a time-based value and not a strict index
                        if (XCoord > 10000000)
                        {
                            // A time-based X becomes the search key's Timestamp. changed records
                            // whether the time fell between candles instead of on one.
                            dummychartcandle.Timestamp = Convert.ToInt64(XCoord);
                            index = src.BinarySearch(true, dummychartcandle,
                                new ChartCandleComparer(), CacheIndex);
                            if (index < 0)
                            {
                                changed = true;
                                // A time between two candles picks the earlier candle. changed
                                // then makes open, high and low read as that candle's close and
                                // volume read as 0, so a time inside a gap reports a flat value. A
                                // time before the first candle uses candle 0.
                                index = ~index - 1;
                                if (index < 0) index = 0;
                            }

                        }
                        else
                        {
                            // A plain X is a candle number. When there is no exact match, the
                            // insertion point (~index), the next candle, is used.
                            dummychartcandle.candlenum = Convert.ToInt32(XCoord);
                            index = src.BinarySearch(false, dummychartcandle,
                                new ChartCandleComparerNonTimeBased(), CacheIndex);
                            if (index < 0) index = ~index;


                        }
                        if (index > src.Count) //new candle was added
                            index = src.Count - 1;

                        // Only an index inside the list is read, and it is remembered as the next
                        // search hint together with its X.
                        if (index >= 0 && index < src.Count)
                        {
                            CacheXCoord = XCoord;
                            CacheIndex = index;

                            ChartCandle mycandle = src[index];
                            switch (WhichIndex)
                            {
                                case 0: 
                                    result = changed ? mycandle.Close.ToDouble() : mycandle.Open.ToDouble();
                                    break;
                                case 1: 
                                    result = changed ? mycandle.Close.ToDouble() : mycandle.High.ToDouble();
                                    break;
                                case 2: 
                                    result = changed ? mycandle.Close.ToDouble() : mycandle.Low.ToDouble();
                                    break;
                                case 3: 
                                    result = mycandle.Close.ToDouble();
                                    break;
                                case 4:
                                    result = changed ? 0 : mycandle.Volume.ToDouble();
                                    break;
                                case 5:
                                    {
                                        // Times become fractional days since
                                        // TimeConverter.UnixBaseDate: whole days by integer
                                        // division plus the remainder as a fraction. A moment 1.5
                                        // days after the base gives 1 + 0.5 = 1.5.
                                        long ticks = mycandle.OrigTimestamp - TimeConverter.UnixBaseDate.Ticks;
                                        result = ticks / TimeSpan.TicksPerDay + 0d + ((ticks % TimeSpan.TicksPerDay) + 0d) / TimeSpan.TicksPerDay;
                                        break;
                                    }
                                case 6:
                                    {
                                        long ticks = mycandle.OrigTimestampEnd - TimeConverter.UnixBaseDate.Ticks;
                                        result = ticks / TimeSpan.TicksPerDay + 0d + ((ticks % TimeSpan.TicksPerDay) + 0d) / TimeSpan.TicksPerDay;
                                        break;
                                    }
                            }

                        }
                        else//Index may be negative if nothing was found or greater than candle number if no new candle is there)
                        {
                            result = double.NaN;
                        }

                        return result;
                    }
                    #endregion
                    else if (Source is Indicator)
                    {
                        // The indicator computes its own trace values at XCoord. A WhichIndex past
                        // the returned traces, or no traces at all, gives NaN.
                        TraceValue[] tv = ((Indicator)Source).GetTraceValues(XCoord, PassedIndex, true);
                        if (tv == null)
                        {
                            result = double.NaN;
                        }
                        else if (WhichIndex < tv.Length)
                            result = tv[WhichIndex].value;
                        else
                        {
                            result = double.NaN;
                        }
                    }
                    #region From Steema Series
                    else if (Source is Series)
                    {
                        // changed starts true and turns false only when the cache misses, so here
                        // it records whether l1 and l2 came from the cache; the Bar error log
                        // reports it as wascached.
                        Series ser = (Series)Source;
                        lastcount = ser.Count;
                        if (ser.Count == 0)
                            result = double.NaN;
                        else
                        {
                            changed = true;
                            if (!cacheD.GetCachedIndex(XCoord, ref l1, ref l2))
                            {
                                changed = false;
                                Indicator.FindXPointInSeries((Series)Source, XCoord, ref l1, ref l2);
                            }

                            if (l2 > ser.Count)//Something modified the series and we got out of bounds, clear the cache and search again
                            {
                                cacheD.Clear();
                                changed = false;
                                Indicator.FindXPointInSeries((Series)Source, XCoord, ref l1, ref l2);
                                cacheD.AddToCache(new CacheItem(XCoord, l1, l2, 0));

                            }

                            // Line series interpolate between the bracketing points, so an X
                            // between two points gets the value on the segment between them.
                            if (ser is FastLine || ser is Line)
                            {
                                result = GetMidValue(ser.XValues[l1], ser.YValues[l1],
                                     ser.XValues[l2], ser.YValues[l2], XCoord);
                            }
                            else if (ser is HighLow)
                            {
                                // HighLow series interpolate the high values for WhichIndex 0 and
                                // the low values for any other index.
                                HighLow hl = (HighLow)ser;
                                if (WhichIndex == 0)
                                    result = GetMidValue(hl.XValues[l1], hl.HighValues[l1],
                                    hl.XValues[l2], hl.HighValues[l2], XCoord);
                                else
                                    result = GetMidValue(hl.XValues[l1], hl.LowValues[l1],
                                    hl.XValues[l2], hl.LowValues[l2], XCoord);
                            }
                            else if (ser is Bar)
                            {
                                // Bars are not interpolated: only a point within 0.001 of XCoord
                                // gives its value, otherwise the result is 0. Indexes past the end
                                // are logged and clamped to the last point before the comparison.
                                if (l1 > ser.XValues.Count - 1 || l2 > ser.XValues.Count - 1)
                                {
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                                        string.Format("binary search error? l1={0} l2={1} count={2} wascached={3}",
                                        l1, l2, ser.XValues.Count, changed));
                                    l1 = l2 = ser.XValues.Count - 1;
                                }
                                if (Math.Abs(ser.XValues[l1] - XCoord) < 0.001)
                                    result = ser.YValues[l1];
                                else if (Math.Abs(ser.XValues[l2] - XCoord) < 0.001)
                                    result = ser.YValues[l2];
                                else
                                {
                                    result = 0;
                                }
                            }
                        }
                    }
                    #endregion
                    else if (Source is List<PaintbarValue>)
                    {

                        // Requires an exact XPos match, under the same list lock the setters take;
                        // without a match the result stays 0. This reads YPos, the value SetYValue
                        // writes.
                        List<PaintbarValue> pbs = (List<PaintbarValue>)Source;
                        lock (pbs)
                        {
                            int index = pbs.BinarySearch(new PaintbarValue(XCoord),
                                   new PaintbarValueComparer());
                            if (index >= 0 && index < pbs.Count)
                            {
                                result = pbs[index].YPos;
                            }
                        }
                    }



                    // Inversion applies to indicator, series and paintbar sources; the candle
                    // branch returns earlier and is never inverted.
                    if (InvertIt)
                        return -result;
                    else
                        return result;
                }
                catch (IndexOutOfRangeException iore)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, iore,
                        string.Format("GetDoubleValue Error: Source = {0} l1={1} l2={2} ser.Count={3} XCoord={4}",
                                                Source.GetType().ToString(), l1, l2, lastcount, XCoord));


                    // An index at or past the count seen before the read means the series shrank
                    // in the meantime, so 0 is returned. For sources other than a series lastcount
                    // stays -1, so their index errors also return 0.
                    if (l1 >= lastcount || l2 >= lastcount)
                        return 0;
                    else
                    {
                        // ExceptionDispatchInfo rethrows with the original stack trace. The return
                        // after it is never reached and exists only for the compiler.
                        ExceptionDispatchInfo edi = ExceptionDispatchInfo.Capture(iore);
                        edi.Throw();
                        return 0;
                    }
                }
                catch (Exception ex)
                {

                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex,
                        string.Format("GetDoubleValue Error: Source = {0} l1={1} l2={2} ser.Count={3} XCoord={4}",
                                                    Source.GetType().ToString(), l1, l2, lastcount, XCoord));

                    ExceptionDispatchInfo edi2 = ExceptionDispatchInfo.Capture(ex);
                    edi2.Throw();
                    return 0;
                }

            }
            /// <summary>
            /// Uses the same candle search rules as GetDoubleValue and returns the start time
            /// (WhichIndex 5) or end time (6) as UTC. Any other source, WhichIndex or a failed
            /// search gives tick 0 in UTC.
            /// </summary>
            public DateTime GetDateTimeValue(double XCoord)
            {
                DateTime result = new DateTime(0, DateTimeKind.Utc);
                if (Source is PassedCandlesClass)
                {
                    PassedCandlesClass src = (PassedCandlesClass)Source;
                    ChartCandle dummychartcandle = new ChartCandle();
                    int index;

                    if (XCoord > 10000000)
                    {
                        dummychartcandle.Timestamp = Convert.ToInt64(XCoord);
                        index = src.BinarySearch(true, dummychartcandle,
                            new ChartCandleComparer(), CacheIndex);
                        if (index < 0)
                        {
                            index = ~index - 1;
                            if (index < 0) index = 0;
                        }
                    }
                    else
                    {
                        dummychartcandle.candlenum = Convert.ToInt32(XCoord);
                        index = src.BinarySearch(false, dummychartcandle,
                            new ChartCandleComparerNonTimeBased(), CacheIndex);
                        if (index < 0) index = ~index;
                    }
                    if (index > src.Count) //new candle was added
                        index = src.Count - 1;
                    CacheXCoord = XCoord;
                    if (index >= 0 && index < src.Count)
                    {
                        CacheIndex = index;
                        ChartCandle mycandle = src[index];
                        switch (WhichIndex)
                        {
                            case 5: result = new DateTime(mycandle.OrigTimestamp, DateTimeKind.Utc); break;
                            case 6: result = new DateTime(mycandle.OrigTimestampEnd, DateTimeKind.Utc); break;
                        }
                    }
                    else
                    {
                        result = new DateTime(0, DateTimeKind.Utc);
                    }
                }
                return result;
            }
            /// <summary>
            /// Finds the paintbar value or Bar point at exactly XCoord and returns its color, or
            /// Color.BlanchedAlmond when none matches. interval is the X distance per candle and is
            /// used to estimate how many entries lie between the last match and XCoord.
            /// </summary>
            public Color GetColorValue(double XCoord, long interval)
            {
                Color result = Color.BlanchedAlmond;
                int l1 = 0, l2 = 0;

                int fromindex = 0, xdiff = 0, size = 0;
                int lastcount = -1;
                if (Source is List<PaintbarValue>)
                {
                    
                    int myCacheIndex = cacheC.GetCachedIndex(XCoord);
                    List<PaintbarValue> pbs = (List<PaintbarValue>)Source;
                    lock (pbs)
                    {
                        if (myCacheIndex == int.MinValue)
                        {
                            // Without a previous match inside the list, the whole list is
                            // searched; this result is not added to cacheC.
                            if (LastColorIndex < 0 || LastColorIndex > pbs.Count - 1)
                                myCacheIndex = pbs.BinarySearch(new PaintbarValue(XCoord),
                                    new PaintbarValueComparer());
                            else
                            {
                                // xdiff estimates how many candles XCoord lies before the last
                                // match, and the window runs from two entries before that point to
                                // two entries after the last match. For example, LastColorIndex 50
                                // at XPos 1000, XCoord 940 and interval 20 give xdiff 3, fromindex
                                // 45 and size 7, covering entries 45 to 51. An XCoord after the
                                // last match gives a negative xdiff and a window starting two
                                // entries before it.
                                xdiff = Convert.ToInt32((pbs[LastColorIndex].XPos - XCoord) / interval);
                                if (xdiff > 0)
                                {
                                    fromindex = LastColorIndex - xdiff - 2;
                                    size = xdiff + 4;
                                }
                                else
                                {
                                    fromindex = LastColorIndex - 2;
                                    size = -xdiff + 4;
                                }
                                //if we already have the last dot, we shouldn't be dereferencing index to a negative number
                                //in theory we should always have the last included into the range required to look for
                                //because cached values should not go so far back in time
                                if (fromindex < 0) fromindex = 0;
                                // The window is cut at the end of the list so BinarySearch stays
                                // in range.
                                if (fromindex + size > pbs.Count)
                                    size = pbs.Count - fromindex;

                                myCacheIndex = pbs.BinarySearch(fromindex, size,
                                    new PaintbarValue(XCoord),
                                    new PaintbarValueComparer());
                                // Misses are cached too, as negative indexes, so asking for the
                                // same X again skips the search and returns the default color.
                                cacheC.AddToCache(new CacheItem(XCoord, myCacheIndex, myCacheIndex, 0));
                            }
                        }
                        if (myCacheIndex >= 0 && myCacheIndex < pbs.Count)
                        {
                            // A match becomes the center of the next window search, for shape
                            // lookups as well as color lookups.
                            result = (Color)pbs[myCacheIndex].PBColor;
                            LastColorIndex = myCacheIndex;
                        }
                    }
                }
                else if (Source is Bar)
                {
                    // Bar sources use the same bracketing search as GetDoubleValue and return the
                    // bar's color on an exact X match; any other case keeps BlanchedAlmond.
                    Series ser = (Bar)Source;
                    lastcount = ser.Count;
                    if (ser.Count == 0)
                    { }
                    else
                    {
                        bool changed = true;
                        if (!cacheD.GetCachedIndex(XCoord, ref l1, ref l2))
                        {
                            changed = false;
                            Indicator.FindXPointInSeries((Series)Source, XCoord, ref l1, ref l2);
                            cacheD.AddToCache(new CacheItem(XCoord, l1, l2, 0));
                        }

                        if (l2 > ser.Count)//Something modified the series and we got out of bounds, clear the cache and search again
                        {
                            cacheD.Clear();
                            changed = false;
                            Indicator.FindXPointInSeries((Series)Source, XCoord, ref l1, ref l2);
                            cacheD.AddToCache(new CacheItem(XCoord, l1, l2, 0));
                        }
                        if (ser is Bar)
                        {
                            if (l1 > ser.XValues.Count - 1 || l2 > ser.XValues.Count - 1)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                                    string.Format("binary search error? l1={0} l2={1} count={2} wascached={3}",
                                    l1, l2, ser.XValues.Count, changed));
                                l1 = l2 = ser.XValues.Count - 1;
                            }
                            if (Math.Abs(ser.XValues[l1] - XCoord) < 0.001)
                            {
                                result = ser.Colors[l1];
                                LastColorIndex = l1;
                            }
                            else if (Math.Abs(ser.XValues[l2] - XCoord) < 0.001)
                            {
                                result = ser.Colors[l2];
                                LastColorIndex = l2;
                            }
                        }
                    }
                }
                return result;
            }
            /// <summary>
            /// Works like the list branch of GetColorValue but returns the shape, or PBShape.None
            /// on a miss. It shares cacheC and LastColorIndex with the color lookup, so reading
            /// both color and shape at one X searches only once.
            /// </summary>
            public PBShape GetShapeValue(double XCoord, long interval)
            {
                PBShape result = PBShape.None;
                int myCacheIndex = cacheC.GetCachedIndex(XCoord);
                int fromindex, toindex, xdiff;
                fromindex = toindex = xdiff = 0;
                if (Source is List<PaintbarValue> pbs)
                {
                    lock (pbs)
                    {
                        if (myCacheIndex == int.MinValue)
                        {
                            if (LastColorIndex < 0 || LastColorIndex > pbs.Count - 1)
                                myCacheIndex = pbs.BinarySearch(new PaintbarValue(XCoord),
                                    new PaintbarValueComparer());
                            else
                            {
                                xdiff = Convert.ToInt32((pbs[LastColorIndex].XPos - XCoord) / interval);
                                if (xdiff > 0)
                                {
                                    fromindex = LastColorIndex - xdiff - 2;
                                    toindex = xdiff + 4;
                                }
                                else
                                {
                                    fromindex = LastColorIndex - 2;
                                    toindex = -xdiff + 4;
                                }
                                //if we already have the last dot, we shouldn't be dereferencing index to a negative number
                                //in theory we should always have the last included into the range required to look for
                                //because cached values should not go so far back in time
                                if (fromindex < 0) fromindex = 0;

                                if (fromindex + toindex > pbs.Count)
                                    toindex = pbs.Count - fromindex;

                                myCacheIndex = pbs.BinarySearch(fromindex, toindex, new PaintbarValue(XCoord),
                                    new PaintbarValueComparer());
                                cacheC.AddToCache(new CacheItem(XCoord, myCacheIndex, myCacheIndex, 0));
                            }
                        }
                        if (myCacheIndex >= 0 && myCacheIndex < pbs.Count)
                        {
                            result = pbs[myCacheIndex].Shape;
                            LastShapeIndex = myCacheIndex;
                        }
                    }
                }
                return result;
            }
        }

        #region Open-High-Low-Close Declarations

        /// <summary>
        /// Candle fields read through ValueSource. SetUpIndexedProperties creates them, so they are
        /// null until that runs. Index 0 is the current candle and 1 the candle before it.
        /// </summary>
        public IndexedPropertyDouble Open
        {
            get;
            set;
        }
        public IndexedPropertyDouble High
        {
            get;
            set;

        }
        public IndexedPropertyDouble Low
        {
            get;
            set;
        }
        public IndexedPropertyDouble Close
        {
            get;
            set;
        }
        public IndexedPropertyDouble BarVolume
        {
            get;
            set;
        }
        public IndexedPropertyDateTime Timestamp
        {
            get;
            set;
        }
        public IndexedPropertyDateTime TimestampEnd
        {
            get;
            set;
        }
        #endregion

        #region Paintbar Variables
        /// <summary>
        /// This paintbar's own output for earlier candles, read back from PaintbarValues.
        /// </summary>
        public IndexedPropertyColor PBarColor
        {
            get;
            set;
        }
        public IndexedPropertyDouble PBarValue
        {
            get;
            set;
        }
        public IndexedPropertyShape PBarShape
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Lets paintbar code read a series by candle offset, as in Close[1], test crossings, and
        /// aggregate over a range of offsets. Every read goes through ValueSource at
        /// Parent.CurrentXCoord minus index times Parent.CurrentInterval, so results follow the
        /// candle being calculated.
        /// </summary>
        [Serializable]
        [MTNoAutoComplete]
        public class IndexedPropertyDouble
        {
            private ValueSource source; private PaintbarBase Parent;


            public IndexedPropertyDouble(PaintbarBase _parent, ValueSource _source)
            {
                Parent = _parent;
                source = _source;
                // Clearing the source's caches drops lookups left from any earlier use of the same
                // ValueSource.
                source.ClearCaches();
            }

            #region CrossesOver
            /// <summary>
            /// Compares this and Another now (index) and one candle earlier (index + 1). Crossing
            /// up means this is above now after being at or below before, or at or above now after
            /// being below. 10 against 9 now and 8 against 9 before gives true; equal values both
            /// times give false. A differently indexed side uses its index-0 value for both
            /// readings, so it acts as a fixed level.
            /// </summary>
            public bool CrossesUp(IndexedPropertyDouble Another, int index = 0)
            {
                double a1 = IsDifferentlyIndexed ? this[0] : this[index];
                double b1 = IsDifferentlyIndexed ? this[0] : this[index + 1];
                double a2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index];
                double b2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index + 1];

                bool result = ((a1 > a2 && b1 <= b2) || (a1 >= a2 && b1 < b2));
                return result;
            }
            /// <summary>
            /// Crossing up through a fixed value. For a differently indexed source the earlier
            /// reading is taken at index 0.
            /// </summary>
            public bool CrossesUp(double Value, int index = 0)
            {
                int index2 = IsDifferentlyIndexed ? 0 : index + 1;
                return ((this[index] >= Value && this[index2] < Value) || (this[index] > Value && this[index2] <= Value));
            }
            /// <summary>
            /// Mirror of CrossesUp: this is below now after being at or above before, or at or
            /// below now after being above.
            /// </summary>
            public bool CrossesDown(IndexedPropertyDouble Another, int index = 0)
            {
                double a1 = IsDifferentlyIndexed ? this[0] : this[index];
                double b1 = IsDifferentlyIndexed ? this[0] : this[index + 1];
                double a2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index];
                double b2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index + 1];

                bool result = (a1 < a2 && b1 >= b2) || (a1 <= a2 && b1 > b2);
                return result;
            }
            public bool CrossesDown(double Value, int index = 0)
            {
                int index2 = IsDifferentlyIndexed ? 0 : index + 1;
                return ((this[index] < Value && this[index2] >= Value) || (this[index] <= Value && this[index2] > Value));

            }
            /// <summary>
            /// True for a crossing in either direction. Touching the other side and then leaving it
            /// counts; staying equal at both readings does not.
            /// </summary>
            public bool Crosses(IndexedPropertyDouble Another, int index = 0)
            {
                double a1 = IsDifferentlyIndexed ? this[0] : this[index];
                double b1 = IsDifferentlyIndexed ? this[0] : this[index + 1];
                double a2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index];
                double b2 = Another.IsDifferentlyIndexed ? Another[0] : Another[index + 1];

                return (a1 <= a2 && b1 > b2) || (a1 < a2 && b1 >= b2) || (a1 >= a2 && b1 < b2) || (a1 > a2 && b1 <= b2);

            }
            public bool Crosses(double Value, int index = 0)
            {
                double a1 = this[index];
                double b1 = IsDifferentlyIndexed ? this[0] : this[index + 1];

                return (a1 <= Value && b1 > Value) || (a1 < Value && b1 >= Value) || (a1 >= Value && b1 < Value) || (a1 > Value && b1 <= Value);

            }

            #endregion
            #region ToString
            public override string ToString() { return this[0].ToString(); }
            public string ToString(string format) { return this[0].ToString(format); }
            public string ToString(IFormatProvider provider) { return this[0].ToString(provider); }
            public string ToString(string format, IFormatProvider provider) { return this[0].ToString(format, provider); }
            /// <summary>
            /// True for the horizontal line, TDREBO and pivot point indicator types listed here.
            /// Such sources are read at the current X with the index passed on to the indicator,
            /// instead of being moved back in time, so the crossing tests treat them as a fixed
            /// level over both readings.
            /// </summary>
            public bool IsDifferentlyIndexed
            {
                get
                {
                    return (source.Source is Indicator) &&
                        ((source.Source is Ind_HorizontalLine) ||
                        (source.Source is Ind_HorizontalLineHist) ||
                        (source.Source is Ind_TDREBO) ||
                        (source.Source is Ind_TDREBOHist) ||
                        (source.Source is Ind_PivotPoints) ||
                        (source.Source is Ind_PivotPointsHist));
                }
            }
            #endregion

            /// <summary>
            /// For a normal source, index 2 with CurrentXCoord 1000 and CurrentInterval 60 reads X
            /// = 880, two candles back.
            /// </summary>
            public double this[int index]
            {
                get
                {
                    double result = 0;
                    if (IsDifferentlyIndexed)
                    {
                        result = source.GetDoubleValue(Parent.CurrentXCoord, index);
                    }
                    else result = source.GetDoubleValue(Parent.CurrentXCoord - (index * Parent.CurrentInterval), index);
                    return result;
                }
            }
            #region Loop Functions

            /// <summary>
            /// Walks every index from start to end inclusive, in whichever direction they give.
            /// With DoAll it stops at the first false result (All); without it, at the first true
            /// result (Any). Finishing the walk returns DoAll, so All over values that all pass
            /// gives true and Any with none passing gives false.
            /// </summary>
            bool LoopBoolean(int start, int end, bool DoAll, Func<int, double, bool> function)
            {
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                return DoAll;
            }
            /// <summary>
            /// Counts the indexes in the inclusive range, in either direction, for which the
            /// function returns true; every index is evaluated.
            /// </summary>
            int CountBoolean(int start, int end, Func<int, double, bool> function)
            {
                int ret = 0;
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                return ret;
            }

            #region All/Any/Count

            #region primary
            public bool All(int start, int end, Func<int, double, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(index, value));
            }
            /// <summary>
            /// The numCandles forms cover offsets 0 to numCandles - 1, the current candle and those
            /// before it: All(3, f) tests offsets 0, 1 and 2.
            /// </summary>
            public bool All(int numCandles, Func<int, double, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(index, value));
            }
            /// <summary>
            /// The value-only forms pass only the reading at each offset to the function.
            /// </summary>
            public bool All(int start, int end, Func<double, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(this[index]));
            }
            public bool All(int numCandles, Func<double, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(this[index]));
            }

            public bool Any(int start, int end, Func<int, double, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(index, value));
            }
            public bool Any(int numCandles, Func<int, double, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(index, value));
            }
            public bool Any(int start, int end, Func<double, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(this[index]));
            }
            public bool Any(int numCandles, Func<double, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(this[index]));
            }

            public int Count(int start, int end, Func<int, double, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(index, value));
            }
            public int Count(int numCandles, Func<int, double, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(index, value));
            }
            public int Count(int start, int end, Func<double, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(this[index]));
            }
            public int Count(int numCandles, Func<double, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(this[index]));
            }

            #endregion
            #endregion
            #region Sum/Average/Min/Max/Slope

            /// <summary>
            /// Shared loop for Sum ('S'), Average ('A'), Min ('N'), Max ('X') and Slope ('P'). It
            /// applies the function to each offset and reading in the inclusive range. NaN results
            /// add nothing to sums and are skipped by min and max; if nothing else is found, Min
            /// returns double.MaxValue and Max returns double.MinValue.
            /// </summary>
            double LoopDouble(int start, int end, char action, Func<int, double, double> function)
            {
                double min = double.MaxValue;
                double max = double.MinValue;
                double result = 0;
                double change = 0;

                if (start <= end)
                {
                    // Slope uses only the two end readings. Higher offsets are older, so (last -
                    // first) / (start - end) is the change per candle going forward in time:
                    // this[0] = 10 and this[4] = 6 give (6 - 10) / (0 - 4) = 1. A range of one
                    // offset gives 0.
                    if (action == 'P')
                    {
                        double f = function(start, this[start]);
                        double l = function(end, this[end]);
                        if (start < end)
                            change = (l - f) / (start - end);
                    }
                    else
                        for (int i = start; i <= end; i++)
                        {
                            double value = function(i, this[i]);
                            switch (action)
                            {
                                case 'A':
                                case 'S':
                                    result += double.IsNaN(value) ? 0 : value;
                                    break;
                                case 'N':
                                    if (!double.IsNaN(value)) min = Math.Min(min, value);
                                    break;
                                case 'X':
                                    if (!double.IsNaN(value)) max = Math.Max(max, value);
                                    break;
                            }
                        }
                }
                else
                {
                    // A reversed range takes the same two readings in swapped roles, so Slope(4,
                    // 0) also gives 1 for the values above.
                    if (action == 'P')
                    {
                        double f = function(end, this[end]);
                        double l = function(start, this[start]);
                        if (end < start)
                            change = (l - f) / (end - start);
                    }
                    else
                        for (int i = start; i >= end; i--)
                        {
                            double value = function(i, this[i]);
                            switch (action)
                            {
                                case 'A':
                                case 'S':
                                    result += double.IsNaN(value) ? 0 : value;
                                    break;
                                case 'N':
                                    if (!double.IsNaN(value)) min = Math.Min(min, value);
                                    break;
                                case 'X':
                                    if (!double.IsNaN(value)) max = Math.Max(max, value);
                                    break;
                            }
                        }
                }
                switch (action)
                {
                    case 'S':
                        return result;
                    case 'A':
                        // The divisor counts every offset in the range, NaN included: 2, NaN and 4
                        // give a sum of 6 and an average of 2.
                        return start <= end ? result / (end - start + 1) : 0;
                    case 'N':
                        return min;
                    case 'X':
                        return max;
                    case 'P':
                        return change;
                }
                return 0;
            }

            #region primary
            /// <summary>
            /// Sum, Slope, Average, Min and Max each come in a range form and a numCandles form,
            /// taking a function of offset and value, a function of value only, or no function; all
            /// of them end in LoopDouble.
            /// </summary>
            public double Sum(int start, int end, Func<int, double, double> function)
            {
                return LoopDouble(start, end, 'S', (index, value) => function(index, value));
            }
            public double Slope(int start, int end, Func<int, double, double> function)
            {
                return LoopDouble(start, end, 'P', (index, value) => function(index, value));
            }
            public double Sum(int numCandles, Func<int, double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'S', (index, value) => function(index, value));
            }
            public double Slope(int numCandles, Func<int, double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'P', (index, value) => function(index, value));
            }

            public double Sum(int start, int end, Func<double, double> function)
            {
                return LoopDouble(start, end, 'S', (index, value) => function(value));
            }
            public double Slope(int start, int end, Func<double, double> function)
            {
                return LoopDouble(start, end, 'P', (index, value) => function(value));
            }
            public double Sum(int numCandles, Func<double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'S', (index, value) => function(value));
            }
            public double Slope(int numCandles, Func<double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'P', (index, value) => function(value));
            }

            public double Sum(int start, int end)
            {
                return LoopDouble(start, end, 'S', (index, value) => value);
            }
            public double Slope(int start, int end)
            {
                return LoopDouble(start, end, 'P', (index, value) => value);
            }
            public double Sum(int numCandles)
            {
                return LoopDouble(0, numCandles - 1, 'S', (index, value) => value);
            }
            public double Slope(int numCandles)
            {
                return LoopDouble(0, numCandles - 1, 'P', (index, value) => value);
            }


            public double Average(int start, int end, Func<int, double, double> function)
            {
                return LoopDouble(start, end, 'A', (index, value) => function(index, value));
            }
            public double Average(int numCandles, Func<int, double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'A', (index, value) => function(index, value));
            }
            public double Average(int start, int end, Func<double, double> function)
            {
                return LoopDouble(start, end, 'A', (index, value) => function(value));
            }
            public double Average(int numCandles, Func<double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'A', (index, value) => function(value));
            }

            public double Average(int start, int end)
            {
                return LoopDouble(start, end, 'A', (index, value) => value);
            }
            public double Average(int numCandles)
            {
                return LoopDouble(0, numCandles - 1, 'A', (index, value) => value);
            }

            public double Min(int start, int end, Func<int, double, double> function)
            {
                return LoopDouble(start, end, 'N', (index, value) => function(index, value));
            }
            public double Min(int numCandles, Func<int, double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'N', (index, value) => function(index, value));
            }
            public double Min(int start, int end, Func<double, double> function)
            {
                return LoopDouble(start, end, 'N', (index, value) => function(value));
            }
            public double Min(int numCandles, Func<double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'N', (index, value) => function(value));
            }

            public double Min(int start, int end)
            {
                return LoopDouble(start, end, 'N', (index, value) => value);
            }
            public double Min(int numCandles)
            {
                return LoopDouble(0, numCandles - 1, 'N', (index, value) => value);
            }

            public double Max(int start, int end, Func<int, double, double> function)
            {
                return LoopDouble(start, end, 'X', (index, value) => function(index, value));
            }
            public double Max(int numCandles, Func<int, double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'X', (index, value) => function(index, value));
            }
            public double Max(int start, int end, Func<double, double> function)
            {
                return LoopDouble(start, end, 'X', (index, value) => function(value));
            }
            public double Max(int numCandles, Func<double, double> function)
            {
                return LoopDouble(0, numCandles - 1, 'X', (index, value) => function(value));
            }

            public double Max(int start, int end)
            {
                return LoopDouble(start, end, 'X', (index, value) => value);
            }
            public double Max(int numCandles)
            {
                return LoopDouble(0, numCandles - 1, 'X', (index, value) => value);
            }
            #endregion
            #endregion
            #endregion
        }
        /// <summary>
        /// Read-only access to candle start or end times by candle offset, through
        /// ValueSource.GetDateTimeValue.
        /// </summary>
        [Serializable]
        [MTNoAutoComplete]
        public class IndexedPropertyDateTime
        {
            ValueSource source; PaintbarBase Parent;

            public IndexedPropertyDateTime(PaintbarBase _parent, ValueSource _source)
            {
                Parent = _parent;
                source = _source;
                source.ClearCaches();
            }

            public DateTime this[int index]
            {
                get
                {
                    DateTime result = source.GetDateTimeValue(Parent.CurrentXCoord - index * Parent.CurrentInterval);
                    return result;
                }
            }
        }
        /// <summary>
        /// Colors by candle offset. The interval is passed in whole X units so GetColorValue can
        /// size its search window.
        /// </summary>
        [Serializable]
        [MTNoAutoComplete]
        public class IndexedPropertyColor
        {
            ValueSource source; PaintbarBase Parent;

            public IndexedPropertyColor(PaintbarBase _parent, ValueSource _source)
            {
                Parent = _parent;
                source = _source;
                source.ClearCaches();
            }

            public Color this[int index]
            {
                get
                {
                    Color result = source.GetColorValue(Parent.CurrentXCoord - index * Parent.CurrentInterval, Convert.ToInt64(Parent.CurrentInterval));
                    return result;
                }
            }

            #region Loop Functions

            /// <summary>
            /// Uses the same short-circuit rules as IndexedPropertyDouble.LoopBoolean, applied to
            /// colors.
            /// </summary>
            bool LoopBoolean(int start, int end, bool DoAll, Func<int, Color, bool> function)
            {
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                return DoAll;
            }
            int CountBoolean(int start, int end, Func<int, Color, bool> function)
            {
                int ret = 0;
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                return ret;
            }

            #region All/Any/Count

            #region primary
            public bool All(int start, int end, Func<int, Color, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(index, value));
            }
            public bool All(int numCandles, Func<int, Color, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(index, value));
            }
            public bool All(int start, int end, Func<Color, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(this[index]));
            }
            public bool All(int numCandles, Func<Color, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(this[index]));
            }

            public bool Any(int start, int end, Func<int, Color, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(index, value));
            }
            public bool Any(int numCandles, Func<int, Color, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(index, value));
            }
            public bool Any(int start, int end, Func<Color, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(this[index]));
            }
            public bool Any(int numCandles, Func<Color, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(this[index]));
            }

            public int Count(int start, int end, Func<int, Color, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(index, value));
            }
            public int Count(int numCandles, Func<int, Color, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(index, value));
            }
            public int Count(int start, int end, Func<Color, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(this[index]));
            }
            public int Count(int numCandles, Func<Color, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(this[index]));
            }

            #endregion
            #endregion
            #endregion

        }
        /// <summary>
        /// Shapes by candle offset, read from PaintbarValues through GetShapeValue. A candle
        /// without a dot reads as PBShape.None.
        /// </summary>
        [Serializable]
        [MTNoAutoComplete]
        public class IndexedPropertyShape
        {
            ValueSource source; PaintbarBase Parent;

            public IndexedPropertyShape(PaintbarBase _parent, ValueSource _source)
            {
                Parent = _parent;
                source = _source;
                source.ClearCaches();
            }

            public PBShape this[int index]
            {
                get
                {
                    PBShape result = source.GetShapeValue(Parent.CurrentXCoord - index * Parent.CurrentInterval, Convert.ToInt64(Parent.CurrentInterval));
                    return result;
                }
            }

            #region Loop Functions

            bool LoopBoolean(int start, int end, bool DoAll, Func<int, PBShape, bool> function)
            {
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        bool ret = function(i, this[i]);
                        if (DoAll && !ret) return false;
                        if (!DoAll && ret) return true;
                    }
                }
                return DoAll;
            }
            int CountBoolean(int start, int end, Func<int, PBShape, bool> function)
            {
                int ret = 0;
                if (start <= end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                else
                {
                    for (int i = start; i >= end; i--)
                    {
                        if (function(i, this[i])) ret++;
                    }
                }
                return ret;
            }

            #region All/Any/Count

            #region primary
            public bool All(int start, int end, Func<int, PBShape, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(index, value));
            }
            public bool All(int numCandles, Func<int, PBShape, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(index, value));
            }
            public bool All(int start, int end, Func<PBShape, bool> function)
            {
                return LoopBoolean(start, end, true, (index, value) => function(this[index]));
            }
            public bool All(int numCandles, Func<PBShape, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, true, (index, value) => function(this[index]));
            }

            public bool Any(int start, int end, Func<int, PBShape, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(index, value));
            }
            public bool Any(int numCandles, Func<int, PBShape, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(index, value));
            }
            public bool Any(int start, int end, Func<PBShape, bool> function)
            {
                return LoopBoolean(start, end, false, (index, value) => function(this[index]));
            }
            public bool Any(int numCandles, Func<PBShape, bool> function)
            {
                return LoopBoolean(0, numCandles - 1, false, (index, value) => function(this[index]));
            }

            public int Count(int start, int end, Func<int, PBShape, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(index, value));
            }
            public int Count(int numCandles, Func<int, PBShape, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(index, value));
            }
            public int Count(int start, int end, Func<PBShape, bool> function)
            {
                return CountBoolean(start, end, (index, value) => function(this[index]));
            }
            public int Count(int numCandles, Func<PBShape, bool> function)
            {
                return CountBoolean(0, numCandles - 1, (index, value) => function(this[index]));
            }

            #endregion
            #endregion
            #endregion
        }

        /// <summary>
        /// Day and session bounds for one trading day, plus a moment (_value) that the Is...
        /// properties and OnBreak test. The day runs from DayStart to DayEnd, and the regular
        /// session from SessionStart to SessionEnd lies inside it. Breaks are the gaps between the
        /// time offsets that make up the day.
        /// </summary>
        [Serializable]
        public struct TradingSessionInfo
        {
            public DateTime _value;

            public DateTime DayStart;
            public DateTime DayEnd;
            public DateTime SessionStart;
            public DateTime SessionEnd;
            public int NumberOfBreaks;
            public DateTime[] BreakStart;
            public DateTime[] BreakEnd;
            public int DayNumber;

            public bool IsPreMarket
            {
                get
                {
                    // Pre-market runs from the start of the day to just before the session, and
                    // after-hours includes both SessionEnd and DayEnd, so no moment falls in two
                    // of the three properties.
                    return _value >= DayStart && _value < SessionStart;
                }
            }
            public bool IsAfterHours
            {
                get
                {
                    return _value >= SessionEnd && _value <= DayEnd;
                }
            }
            public bool IsRegularSession
            {
                get
                {
                    return _value >= SessionStart && _value < SessionEnd;
                }
            }

            /// <summary>
            /// Replaces the held moment. The range check looks at the moment held before the
            /// change, so a value whose moment already lies outside the day keeps it and returns
            /// false.
            /// </summary>
            public bool SetSessionTime(DateTime value)
            {
                if (_value < DayStart || _value > DayEnd) return false;
                _value = value;
                return true;
            }
            public int OnBreak
            {
                get
                {
                    // Returns 2 inside the second break, 1 inside the first and 0 otherwise, with
                    // both ends of each break excluded. Breaks after the second are not checked.
                    if (NumberOfBreaks > 1)
                        if (_value > BreakStart[1] && _value < BreakEnd[1])
                            return 2;
                    if (NumberOfBreaks > 0)
                        if (_value > BreakStart[0] && _value < BreakEnd[0])
                            return 1;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Finds the index of the time offset that contains val, starting from CurrentOffset so
        /// repeated lookups near the same time stay short. It jumps to the last offset when the
        /// hint is unset (-1), past the end, or ends before val, then steps back while val is
        /// before the offset's start. It returns -1 when val is before every offset.
        /// </summary>
        [MTNoAutoComplete]
        private int CalcOffsetNumberFor(DateTime val)
        {
            int offset = CurrentOffset;
            long ticks = val.Ticks;
            if (offset == -1)
                offset = PassedOffsets.Length - 1;
            if (offset >= PassedOffsets.Length)
                offset = PassedOffsets.Length - 1;
            else if (ticks > PassedOffsets[offset].OrigTo)
                offset = PassedOffsets.Length - 1;
            while (offset >= 0 && ticks < PassedOffsets[offset].OrigFrom)
                offset--;
            return offset;
        }

        /// <summary>
        /// SessionStart ticks of 0 mark the cached session as empty; the NowTradingDay setter
        /// writes that mark.
        /// </summary>
        TradingSessionInfo _nowtradingDay = new TradingSessionInfo();
        public TradingSessionInfo NowTradingDay
        {
            get
            {
                // The first read computes the current session. Later reads only move its moment to
                // the synced current UTC time, so the session bounds stay until the setter clears
                // them, which Recalculate does on every full recalculation.
                if (_nowtradingDay.SessionStart.Ticks == 0)
                    _nowtradingDay = GetCurrentTradingSession(0);
                else
                    _nowtradingDay.SetSessionTime(MTUtil.UtcNowSynced);
                return _nowtradingDay;
            }
            set
            {
                // The assigned value is ignored; assigning anything just clears the cached
                // session.
                _nowtradingDay.SessionStart = new DateTime();//to reset the session with NowTradingDay
            }
        }
        TradingSessionInfo _tradingDay = new TradingSessionInfo();
        public TradingSessionInfo TradingDay
        {
            get
            {
                // A scan that runs without candles uses the live session instead. Otherwise the
                // session of the current candle's start time is computed once and kept until the
                // setter clears it.
                if (!ScanNeedsCandles)
                    return NowTradingDay;
                if (_tradingDay.SessionStart.Ticks == 0)
                {
                    _tradingDay = GetTradingSessionInfo(Timestamp[0]);
                }
                return _tradingDay;
            }
            set
            {
                _tradingDay.SessionStart = new DateTime();//to reset the session with NowTradingDay
            }
        }

        int _TradingDays = 0;
        public int TradingDays
        {
            get
            {
                if (_TradingDays == 0)
                {
                    // Counts offsets that start a day. A count of zero is not cached, so it is
                    // counted again on every read.
                    _TradingDays = PassedOffsets.Where(off => off.StartDay).Count();
                }
                return _TradingDays;
            }
        }

        private TradingSessionInfo LastSessionInfo;

        /// <summary>
        /// Offsets computed for charts that have none of their own, reused for five minutes.
        /// </summary>
        TimeOffset[] CurrentTradingSessionOffsets = null;
        DateTime LastCurrentTradingSessionCall = new DateTime();
        /// <summary>
        /// Gets the current trading session based on current UTC time
        /// </summary>
        /// <returns></returns>
        public TradingSessionInfo GetCurrentTradingSession(int DaysBack = 0)
        {
            // Returns the session DaysBack days before the newest one in the offsets, with its
            // moment set to now. A chart with offsets uses them; otherwise offsets are computed
            // from the symbol's time frame ("USMKT" when PassedSym is null) and cached. An unknown
            // time frame returns an empty struct.
            TradingSessionInfo result = new TradingSessionInfo();
            TimeOffset[] dos;
            DateTime now = MTUtil.UtcNowSynced;

            if (this.PassedOffsets == null || this.PassedOffsets.Length == 0)
            {
                string name = PassedSym != null ? (PassedSym as SymbolPersistentData).TimeFrameID : "USMKT";
                TimeFrame tf = MTUtil.GetTimeFrame(name);
                if (tf == null) return result;

                // The cache is refreshed when it is empty, older than five minutes or too short
                // for the requested day. For example, DaysBack 2 needs at least 6 offsets, and the
                // refresh then computes 7.
                if (CurrentTradingSessionOffsets == null || ((now > (LastCurrentTradingSessionCall.AddMinutes(5))) ||
                    CurrentTradingSessionOffsets.Length < DaysBack * 2 + 2))
                {
                    dos = MTUtil.CalcTimeOffsets(now, 3 + DaysBack * 2, tf, ChartExtendedHoursDisplay.Include_Regular_and_Extended_Hours, 1, false, true, false);
                    CurrentTradingSessionOffsets = dos;
                    LastCurrentTradingSessionCall = now;
                }
                else dos = CurrentTradingSessionOffsets;
            }
            else dos = this.PassedOffsets;

            int start = dos.Length - 1;
            int end = start;

            // Each pass moves start back to an offset that starts a day and end forward to one
            // that ends it. A day with breaks spans several offsets, for example offsets 4 to 6
            // for a day with two breaks.
            for (int i = 0; i < DaysBack + 1; i++)
            {
                while (!dos[start].StartDay)
                    start--;
                while (!dos[end].EndDay)
                    end++;
                // For each earlier day, start steps back one and end restarts there before
                // searching again. The last iteration keeps the found bounds.
                if (i != DaysBack)
                {
                    start--;
                    end = start;
                }
            }
            result._value = now;
            result.SessionStart = new DateTime(dos[start].OrigSessionStart);
            result.SessionEnd = new DateTime(dos[end].OrigSessionEnd);
            result.DayStart = dos[start].OrigFromDT;
            result.DayEnd = dos[end].OrigToDT;
            // Breaks are the gaps between the day's consecutive offsets. With start 4 and end 6,
            // break 0 runs from the end of offset 4 to the start of offset 5, and break 1 from the
            // end of offset 5 to the start of offset 6.
            result.NumberOfBreaks = end - start;
            // DayNumber stays 0 here, while GetTradingSessionInfo sets it to the index of the
            // day's first offset.
            result.DayNumber = 0;
            if (result.NumberOfBreaks > 0)
            {
                result.BreakStart = new DateTime[result.NumberOfBreaks];
                result.BreakEnd = new DateTime[result.NumberOfBreaks];
                for (int i = start; i < end; i++)
                {
                    result.BreakStart[i - start] = dos[i].OrigToDT;
                    result.BreakEnd[i - start] = dos[i + 1].OrigFromDT;
                }
            }
            return result;

        }

        /// <summary>
        /// Gets the current trading session based on timestamp (should have DayOffsets to work)
        /// </summary>
        /// <returns></returns>
        public TradingSessionInfo GetTradingSessionInfo(DateTime timestamp)
        {
            // Builds the session that contains timestamp from PassedOffsets. It returns an empty
            // struct when there are no offsets, the timestamp is zero, or the timestamp lies in no
            // offset. CurrentOffset is updated along the way and serves as the starting hint for
            // later lookups, and LastSessionInfo is reused while the offset stays the same. Errors
            // are logged with the loop state and rethrown.
            TradingSessionInfo result = new TradingSessionInfo();
            int sstart = 0, send = 0, i = 0;
            try
            {
                if (this.PassedOffsets == null || PassedOffsets.Length == 0) return result;
                if (timestamp.Ticks == 0)
                {
                    return result;
                }
                CurrentOffset = CalcOffsetNumberFor(timestamp);
                if (CurrentOffset < 0) return result;

                // A timestamp in a gap between offsets can land on the preceding offset index, so
                // the offset's range is checked again.
                if (timestamp.Ticks < PassedOffsets[CurrentOffset].OrigFrom || timestamp.Ticks > PassedOffsets[CurrentOffset].OrigTo)
                    return result;

                // Same offset as the previous call: only the moment changes, and the day bounds
                // are reused.
                if (CurrentOffset >= 0 && CurrentOffset == LastCurrentOffset)
                {
                    LastSessionInfo._value = timestamp;
                    return LastSessionInfo;
                }



                sstart = CurrentOffset;
                send = CurrentOffset;
                while (!PassedOffsets[sstart].StartDay)
                    sstart--;
                while (!PassedOffsets[send].EndDay)
                    send++;

                result._value = timestamp;
                result.SessionStart = new DateTime(PassedOffsets[sstart].OrigSessionStart);
                result.SessionEnd = new DateTime(PassedOffsets[send].OrigSessionEnd);
                result.DayStart = PassedOffsets[sstart].OrigFromDT;
                result.DayEnd = PassedOffsets[send].OrigToDT;
                result.NumberOfBreaks = send - sstart;
                // DayNumber is the index of the offset that opens the day.
                result.DayNumber = sstart;
                if (result.NumberOfBreaks > 0)
                {
                    result.BreakStart = new DateTime[result.NumberOfBreaks];
                    result.BreakEnd = new DateTime[result.NumberOfBreaks];
                    i = sstart;
                    for (; i < send; i++)
                    {
                        result.BreakStart[i - sstart] = PassedOffsets[i].OrigToDT;
                        result.BreakEnd[i - sstart] = PassedOffsets[i + 1].OrigFromDT;
                    }
                }
                LastCurrentOffset = CurrentOffset;
                LastSessionInfo = result;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("GetTradingSessionInfo ERROR: this.ID={0} PassedSymbolTimeFrameID={1} timestamp={2} offstart={3} offend={4} PassedOffsets.Count={5} loopIndex={6}",
                    this.ID, this.PassedSymbolTimeFrameID, timestamp, sstart, send, this.PassedOffsets?.Length, i));
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            return result;

        }


        /// <summary>
        /// A chart without time offsets counts as historical; these two properties are always
        /// opposites.
        /// </summary>
        public bool IsOnHistoricalChart
        {
            get { return this.PassedOffsets == null; }
        }
        public bool IsOnIntradayChart
        {
            get { return this.PassedOffsets != null; }
        }

        #region Exposed Methods
        /// <summary>
        /// Gets the number of seconds in single candle of Intraday chart
        /// </summary>
        public int IntradayTimedChartFrequency
        {
            // Candle length in ticks converted to seconds: a one-minute candle of 600 000 000
            // ticks gives 60.
            get { return Convert.ToInt32(PassedIntraChartFreq / TimeSpan.TicksPerSecond); }
        }
        /// <summary>
        /// Gets the number of seconds in single candle
        /// </summary>
        public int CandleSizeInSec
        {
            get
            {
                return Convert.ToInt32(PassedIntraChartFreq / TimeSpan.TicksPerSecond);
            }
        }

        #region Paintbar Parameters
        public void DefinePaintbarParameter(string ParameterID, string ParameterDescription = null, bool IsInteger = false, double Minimum = 0d, double Maximum = 100d, double Increment = 1d, double Default = 1d, bool IsCheckbox = false)
        {
        }
        #endregion
        #region Resolved Paintbar Parameters
        /// <summary>
        /// Reads the value resolved at the last full recalculation. An ID that was never resolved
        /// reads as 0 instead of failing.
        /// </summary>
        public double GetPaintbarParameter(string ParameterID)
        {
            double value;
            if (PaintbarParametersResolved.TryGetValue(ParameterID, out value))
                return value;
            else
                return 0;
        }
        #endregion

        #region Trading Data
        /// <summary>
        /// Setting an account number selects the shared TradingAccountInfo, creating and starting
        /// it on first use under the TradeAccounts lock, so later paintbars naming the same account
        /// reuse its subscriptions. The Trading_ properties read from the selected account and
        /// return 0 until one is set.
        /// </summary>
        public string Trading_AccountNumber
        {
            get { return CurrentTradingAccountNumber; }
            set
            {
                lock (TradeAccounts)
                {
                    if (!TradeAccounts.ContainsKey(value))
                    {
                        TradeAccounts[value] = new TradingAccountInfo(value);
                        TradeAccounts[value].Start();
                    }
                    CurrentTradingAccountNumber = value;
                    CurrentTradingAccount = TradeAccounts[value];
                }
            }
        }
        /// <summary>
        /// Has to be assigned before any account is selected, because the TradingAccountInfo
        /// constructor calls it directly; while it is null, selecting an account throws
        /// NullReferenceException.
        /// </summary>
        public static Func<string, string> GetAccountKeyFromAccountNumber;
        /// <summary>
        /// Keeps balances, positions and the latest fill per symbol for one account, updated by
        /// trade manager change events. Start subscribes and runs each handler once to load the
        /// current data; Stop, also called from the finalizer, unsubscribes.
        /// </summary>
        [MTNoAutoComplete]
        public class TradingAccountInfo
        {
            public string AccountNumber { get; private set; }
            public string AccountKey { get; private set; }
            IBaseStreamer _streamer;
            MTTradeTransactions _currentTransactions;
            MTTradePositions _currentPositions;
            MTTradeBalances _currentBalances;
            public double AccountValue = 0;
            public double Cash = 0;
            public double DaytradeBP = 0;
            public double OvernightBP = 0;

            public Dictionary<string, double> Position = new Dictionary<string, double>();
            public Dictionary<string, double> PositionPaid = new Dictionary<string, double>();
            public Dictionary<string, double> LastFillQty = new Dictionary<string, double>();
            public Dictionary<string, double> LastFillPrice = new Dictionary<string, double>();

            public TradingAccountInfo(string AccNumber)
            {
                AccountNumber = AccNumber;
                AccountKey = PaintbarBase.GetAccountKeyFromAccountNumber(AccNumber);
            }

            public void Start()
            {
                // With no account key no streamer is requested, and without a streamer nothing is
                // subscribed, so every value stays 0.
                if (!string.IsNullOrEmpty(AccountKey))
                    _streamer = MTTradeManager.Current.GetTradeStreamer(AccountKey, false, false);
                if (_streamer != null)
                {
                    _currentTransactions = MTTradeManager.Current.GetTransactions(AccountKey);
                    if (_currentTransactions != null)
                    {
                        _currentTransactions.ItemsChangedDetailed += _currentTransactions_ItemsChanged;
                        // Running the handler once right after subscribing loads the transactions
                        // already present.
                        _currentTransactions_ItemsChanged(null, ItemChangedDetailedArgs.Empty);
                    }
                    _currentPositions = MTTradeManager.Current.GetPositions(AccountKey);
                    if (_currentPositions != null)
                    {
                        _currentPositions.ItemsChangedDetailed += _currentPositions_ItemsChangedDetailed;
                        _currentPositions_ItemsChangedDetailed(null, ItemChangedDetailedArgs.Empty);
                    }
                    _currentBalances = MTTradeManager.Current.GetBalances(AccountKey);
                    if (_currentBalances != null)
                    {
                        _currentBalances.ItemsChanged += _currentBalances_ItemsChanged;
                        _currentBalances_ItemsChanged(null, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Each balance change reads all four values again from the trade manager.
            /// </summary>
            private void _currentBalances_ItemsChanged(object sender, EventArgs e)
            {
                AccountValue = MTTradeManager.Current.GetBalanceValue(AccountKey, MTBalancesGroupFlag.AccountValue);
                Cash = MTTradeManager.Current.GetBalanceValue(AccountKey, MTBalancesGroupFlag.CashBP);
                DaytradeBP = MTTradeManager.Current.GetBalanceValue(AccountKey, MTBalancesGroupFlag.DaytradingBP);
                OvernightBP = MTTradeManager.Current.GetBalanceValue(AccountKey, MTBalancesGroupFlag.OvernightBP);
            }

            /// <summary>
            /// A multi-item change rebuilds both dictionaries from the full position list; a
            /// single-symbol change updates or removes only that symbol. Zero quantities are
            /// dropped, so GetPosition reads 0 for a flat symbol either way. The lock on Position
            /// guards both dictionaries.
            /// </summary>
            private void _currentPositions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args)
            {
                lock (Position)
                {
                    if (args.IsMultiItem)
                    {
                        Position.Clear();
                        PositionPaid.Clear();
                        var positions = _currentPositions.GetItems();
                        foreach (MTTradePosition pos in positions)
                        {
                            if (pos != null && pos.QTY != 0)
                            {
                                Position[pos.Symbol] = pos.QTY;
                                PositionPaid[pos.Symbol] = pos.Paid;
                            }
                        }
                    }
                    else
                    {
                        string sym = args.Symbol;
                        var pos = _currentPositions.GetItemBySymbol(sym);
                        if (pos == null || pos.QTY == 0)
                        {
                            Position.Remove(sym);
                            PositionPaid.Remove(sym);
                        }
                        else
                        {
                            Position[sym] = pos.QTY;
                            PositionPaid[sym] = pos.Paid;
                        }
                    }
                }
            }

            /// <summary>
            /// Keeps the price and quantity of each symbol's most recent filled transaction. A
            /// multi-item change scans all transactions and keeps, per symbol, the one with the
            /// latest FilledDT; a single-symbol change sorts that symbol's fills by FilledDT and
            /// takes the last. The lock on LastFillQty guards both dictionaries.
            /// </summary>
            private void _currentTransactions_ItemsChanged(object sender, ItemChangedDetailedArgs e)
            {
                lock (LastFillQty)
                {
                    if (e.IsMultiItem)
                    {
                        LastFillQty.Clear();
                        LastFillPrice.Clear();
                        Dictionary<string, DateTime> LastFillDT = new Dictionary<string, DateTime>();
                        var transactionslist = _currentTransactions.GetItems(0, true);
                        foreach (MTTradeTransaction transitem in transactionslist)
                        {
                            if (transitem.StatusID == OrderStatus.Filled)
                            {
                                DateTime filldt = default(DateTime);
                                // The first fill seen for a symbol is stored, and a later one
                                // replaces it only when its FilledDT is newer, so the order of the
                                // list does not matter.
                                if (!LastFillDT.TryGetValue(transitem.Symbol, out filldt))
                                {
                                    LastFillDT.Add(transitem.Symbol, transitem.FilledDT);
                                    LastFillPrice[transitem.Symbol] = transitem.FilledPrice;
                                    LastFillQty[transitem.Symbol] = transitem.FilledQTY;
                                }
                                else if (filldt < transitem.FilledDT)
                                {
                                    LastFillDT[transitem.Symbol] = transitem.FilledDT;
                                    LastFillPrice[transitem.Symbol] = transitem.FilledPrice;
                                    LastFillQty[transitem.Symbol] = transitem.FilledQTY;
                                }
                            }
                        }
                    }
                    else
                    {
                        string sym = e.Symbol;
                        var transactionslist = _currentTransactions?.GetItemsBySymbol(sym);
                        var filled = (from transitem in ((IEnumerable)transactionslist).Cast<MTTradeTransaction>()
                                      where transitem.StatusID == OrderStatus.Filled
                                      orderby transitem.FilledDT
                                      select transitem).ToList();
                        if (filled != null && filled.Count > 0)
                        {
                            LastFillPrice[sym] = filled[(filled.Count - 1)].FilledPrice;
                            LastFillQty[sym] = filled[(filled.Count - 1)].FilledQTY;
                        }
                    }
                }
            }
            public void Stop()
            {
                if (_currentTransactions != null)
                    _currentTransactions.ItemsChangedDetailed -= _currentTransactions_ItemsChanged;
                if (_currentPositions != null)
                    _currentPositions.ItemsChangedDetailed -= _currentPositions_ItemsChangedDetailed;
                if (_currentBalances != null)
                    _currentBalances.ItemsChanged -= _currentBalances_ItemsChanged;

                _currentTransactions = null;
                _currentPositions = null;
                _currentBalances = null;
            }
            public double GetPosition(string symbol)
            {
                lock (Position)
                    if (Position.TryGetValue(symbol, out double ret))
                        return ret;
                    else return 0;
            }
            public double GetPositionPaid(string symbol)
            {
                lock (Position)
                    if (PositionPaid.TryGetValue(symbol, out double ret))
                        return ret;
                    else return 0;
            }
            public double GetLastFillQty(string symbol)
            {
                lock (LastFillQty)
                    if (LastFillQty.TryGetValue(symbol, out double ret))
                        return ret;
                    else return 0;
            }
            public double GetLastFillPrice(string symbol)
            {
                lock (LastFillQty)
                    if (LastFillPrice.TryGetValue(symbol, out double ret))
                        return ret;
                    else return 0;
            }

            ~TradingAccountInfo()
            {
                Stop();
            }
        }

        TradingAccountInfo CurrentTradingAccount;
        [MTNoAutoComplete]
        private string CurrentTradingAccountNumber = null;

        /// <summary>
        /// num is 1-based: TradeBead(1) reads PassedTradeBeads[0], and numbers out of range give 0.
        /// </summary>
        public double TradeBead(int num)
        {
            if (num >= 1 && num <= PassedTradeBeads.Length)
            {
                return PassedTradeBeads[num - 1];
            }
            else return 0;
        }
        /// <summary>
        /// PassedSym has to be an MTSymbol here; the cast throws for any other type once an account
        /// is selected.
        /// </summary>
        public double Trading_Pos
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.GetPosition(((MTSymbol)PassedSym).Symbol);
            }
        }
        public double Trading_PosPaid
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.GetPositionPaid(((MTSymbol)PassedSym).Symbol);
            }
        }
        public double Trading_LastFillQty
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.GetLastFillQty(((MTSymbol)PassedSym).Symbol);
            }
        }
        public double Trading_LastFillPrice
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.GetLastFillPrice(((MTSymbol)PassedSym).Symbol);
            }
        }
        public double Trading_Cash
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.Cash;
            }
        }
        public double Trading_DayTradeBP
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.DaytradeBP;
            }
        }
        public double Trading_AccountValue
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.AccountValue;
            }
        }
        public double Trading_OvernightBP
        {
            get
            {
                if (CurrentTradingAccount == null) return 0;
                return CurrentTradingAccount.OvernightBP;
            }
        }
        #endregion
        #region Scan API
        /// <summary>
        /// The private setter clamps the value to at least 1 but does not resize ScanResults;
        /// _setNumScanResults does both.
        /// </summary>
        public int NumScanResults
        {
            get { return _numScanResults; }
            private set { _numScanResults = Math.Max(1, value); }
        }
        /// <summary>
        /// Replaces every result record, so earlier results are lost; 0 or a negative value gives
        /// one column.
        /// </summary>
        [MTNoAutoComplete]
        public void _setNumScanResults(int value)
        {
            value = Math.Max(1, value);
            _numScanResults = value;
            ScanResults = new ScanResultRec[_numScanResults];
            for (int i = 0; i < _numScanResults; i++)
            {
                ScanResults[i] = new ScanResultRec();
            }
        }
        /// <summary>
        /// Clears the scan result and resets it to false for all columns
        /// </summary>
        public void ClearScanResult()
        {
            // Reallocates only when the length no longer matches NumScanResults, then resets every
            // record and both trigger flags.
            if (ScanResults == null || (ScanResults.Length != NumScanResults))
            {
                ScanResults = new ScanResultRec[NumScanResults];
            }
            for (int i = 0; i < NumScanResults; i++)
            {
                ScanResults[i] = new ScanResultRec();
            }
            IsScanTriggered = false;
            HasTriggeredAlert = false;
        }

        /// <summary>
        /// Detects whether this instance calculates a scan instead of a paintbar
        /// </summary>
        public bool IsScan { get; internal set; }
        /// <summary>
        /// Detects whether this instance calculates a scan or a paintbar, which should not be shown on chart
        /// </summary>
        public bool IsHidden { get; internal set; }
        /// <summary>
        /// Gets the current scan instance, works on the Client only
        /// </summary>
        [MTNoAutoComplete]
        public IScanOne Scan { get; internal set; }
        /// <summary>
        /// Sets the number of days needed for the scan to run.
        /// </summary>
        /// <param name="NumDays"></param>
        public void SetDaysNeeded(int NumDays) { }

        /// <summary>
        /// Sets the number of values returned in the scan results collection (used in the Scanner)
        /// </summary>
        /// <param name="numResults"></param>
        public void SetNumScanResults(int numResults) { }
        /// <summary>
        /// Sets the name of the specified scan result column (0-based index) - applies for Client Scanner, Notifications or API use
        /// </summary>
        /// <param name="colnum"></param>
        /// <param name="sName"></param>
        public void SetScanResultColumnName(int colnum, string sName) { }
        /// <summary>
        /// Sets the name of the first scan result column - applies for Client Scanner, Notifications or API use
        /// </summary>
        /// <param name="sName"></param>
        public void SetScanResultColumnName(string sName) { }
        /// <summary>
        /// Sets the scan result value for the specified column (0-based index)
        /// </summary>
        /// <param name="resultNum"></param>
        /// <param name="value"></param>
        public void SetScanResult(int resultNum, bool value) {
            // Results count only on the last candle, so recalculating history sets none, and
            // BadValue suppresses them. These overloads only ever raise IsScanTriggered;
            // ClearScanResult lowers it. When ShouldSendToAPI is set, every call stamps the record
            // with the scan ID, column and symbol and sends it.
            if (!IsLastCandle || BadValue) return;
            // The check is against the length of ScanResults, so columns that are not allocated
            // are ignored.
            if (resultNum < ScanResults.Length)
            {
                ScanResults[resultNum].IsTriggered = value;
                ScanResults[resultNum].Timestamp = PRIRONOR.Shared.MTUtil.UtcNowSyncedUnixSeconds;
                if (value) IsScanTriggered = value;
                if (ShouldSendToAPI) { ScanResults[resultNum].ScanID = ScanID; ScanResults[resultNum].ColumnNumber = resultNum; ScanResults[resultNum].Symbol = SymbolData.Symbol;  SendScanResultToAPI(ScanResults[resultNum]); }
            }
        }
        /// <summary>
        /// Sets the scan result value for the first column (e.g. colnum = 0)
        /// </summary>
        /// <param name="value"></param>
        public void SetScanResult(bool value = true) { SetScanResult(0, value); }

        /// <summary>
        /// Sets the scan result value for the first column (e.g. colnum = 0)
        /// </summary>
        /// <param name="value"></param>
        public void SetScanResult(double value) { SetScanResult(0, value); }
        /// <summary>
        /// Sets the numeric scan result value for the specified column (0-based index)
        /// </summary>
        /// <param name="resultNum"></param>
        /// <param name="value"></param>
        public void SetScanResult(int resultNum, double value)
        {
            if (!IsLastCandle || BadValue) return;
            if (resultNum < ScanResults.Length)
            {
                // A nonzero number marks the column and the scan as triggered; 0 leaves
                // IsTriggered as it was.
                ScanResults[resultNum].Num = value;
                ScanResults[resultNum].Timestamp = PRIRONOR.Shared.MTUtil.UtcNowSyncedUnixSeconds;
                if (ScanResults[resultNum].Num != 0) IsScanTriggered = ScanResults[resultNum].IsTriggered = true;
                if (ShouldSendToAPI) { ScanResults[resultNum].ScanID = ScanID; ScanResults[resultNum].ColumnNumber = resultNum; ScanResults[resultNum].Symbol = SymbolData.Symbol; SendScanResultToAPI(ScanResults[resultNum]); }
            }
        }
        /// <summary>
        /// Sets the scan result value for the first column (e.g. colnum = 0)
        /// </summary>
        /// <param name="value"></param>
        public void SetScanResult(string value) { SetScanResult(0, value); }
        /// <summary>
        /// Sets the string scan result value for the specified column (0-based index)
        /// </summary>
        /// <param name="resultNum"></param>
        /// <param name="value"></param>
        public void SetScanResult(int resultNum, string value)
        {
            if (!IsLastCandle || BadValue) return;
            if (resultNum < ScanResults.Length)
            {
                ScanResults[resultNum].Str = value;
                ScanResults[resultNum].Timestamp = PRIRONOR.Shared.MTUtil.UtcNowSyncedUnixSeconds;
                // Any string that is not null, even an empty one, triggers the column.
                if (ScanResults[resultNum].Str != null) IsScanTriggered = ScanResults[resultNum].IsTriggered = true;
                if (ShouldSendToAPI) { ScanResults[resultNum].ScanID = ScanID; ScanResults[resultNum].ColumnNumber = resultNum; ScanResults[resultNum].Symbol = SymbolData.Symbol; SendScanResultToAPI(ScanResults[resultNum]); }
            }
        }
        /// <summary>
        /// Sets both numeric and string scan results for the first column (e.g. colnum = 0)
        /// </summary>
        /// <param name="numValue"></param>
        /// <param name="strValue"></param>
        public void SetScanResult(double numValue, string strValue) { SetScanResult(0, numValue, strValue); }

        /// <summary>
        /// Sets both numeric and string scan results for the specified column (0-based index)
        /// </summary>
        /// <param name="resultNum"></param>
        /// <param name="numValue"></param>
        /// <param name="strValue"></param>
        public void SetScanResult(int resultNum, double numValue, string strValue)
        {
            if (!IsLastCandle || BadValue) return;
            if (resultNum < ScanResults.Length)
            {
                ScanResults[resultNum].Num = numValue;
                ScanResults[resultNum].Str = strValue;
                ScanResults[resultNum].Timestamp = PRIRONOR.Shared.MTUtil.UtcNowSyncedUnixSeconds;
                // Either a nonzero number or a string that is not null triggers the column.
                if (ScanResults[resultNum].Num != 0 || ScanResults[resultNum].Str != null) IsScanTriggered = ScanResults[resultNum].IsTriggered = true;
                if (ShouldSendToAPI) { ScanResults[resultNum].ScanID = ScanID; ScanResults[resultNum].ColumnNumber = resultNum; ScanResults[resultNum].Symbol = SymbolData.Symbol; SendScanResultToAPI(ScanResults[resultNum]); }
            }
        }
        [MTNoAutoComplete]
        public bool GetScanResultIsTriggered(int resultNum)
        {
            // Column numbers at or past the array length give defaults: false, 0, an empty string
            // or a default MTColor.
            if (resultNum < ScanResults.Length)
                return ScanResults[resultNum].IsTriggered;
            else return false;
        }
        [MTNoAutoComplete]
        public double GetScanResultNum(int resultNum)
        {
            if (resultNum < ScanResults.Length)
                return ScanResults[resultNum].Num;
            else return 0;
        }
        [MTNoAutoComplete]
        public string GetScanResultString(int resultNum)
        {
            if (resultNum < ScanResults.Length)
                return ScanResults[resultNum].Str;
            else return "";
        }
        [MTNoAutoComplete]
        public MTColor GetScanResultColor(int resultNum)
        {
            if (resultNum < ScanResults.Length)
                return ScanResults[resultNum].resultColor;
            else return new MTColor();
        }

        /// <summary>
        /// Indicates whether at least one scan results was set to true
        /// </summary>
        public bool IsScanTriggered { get; private set; }

        /// <summary>
        /// Indicates whether the execution happened with the last candle in the dataset
        /// </summary>
        public bool IsLastCandle
        {
            get
            {
                // Also true when PassedCandles is null, so without a candle list every call counts
                // as the last candle.
                return PassedCandles == null || (CurrentCandle.candlenum == PassedCandles.Count - 1);
            }
        }
        #endregion
        #region Alerts
        /// <summary>
        /// Triggers the first alert on the GUI - should be run one per run.
        /// </summary>
        /// <returns></returns>
        public bool TriggerAlert() { return TriggerAlert(null, null); }
        /// <summary>
        /// Triggers the specified alert on the GUI - should be run one per run for each alert name
        /// </summary>
        /// <param name="AlertName"></param>
        /// <returns></returns>
        public bool TriggerAlert(string AlertName) { return TriggerAlert(AlertName, null); }
        /// <summary>
        /// Triggers the specified alert on the GUI with the specified message - should be run one per run for each alert name
        /// </summary>
        /// <param name="AlertName"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public bool TriggerAlert(string AlertName, string Message)
        {
            // Alerts fire only for the last candle and never during a full recalculation. A null
            // or empty name selects alert 0, and an unknown name is traced and returns false. The
            // alert's parameter slot supplies an enable flag (IntValue, 0 disables) and the alert
            // text; blank text returns false.
            if (IsFullRecalc || !IsLastCandle) return false;
            int index = 0;
            if (!string.IsNullOrEmpty(AlertName))
            {
                index = ExposedAlerts.FindIndex(a => a.Equals(AlertName, StringComparison.InvariantCultureIgnoreCase));
                if (index < 0)
                {
                    Trace.WriteLine("PaintbarBase.TriggerAlert ERROR - AlertName not found: " + AlertName);
                    return false;
                }
            }
            if (index > ExposedAlerts.Count)
            {
                return false;
            }
            var paramvals = this.ParamValues[100400 + index];
            int alertenable = paramvals.IntValue;
            if (alertenable == 0) return false;

            string alertString = paramvals.StringValue;
            if (!string.IsNullOrWhiteSpace(alertString))
            {
                HasTriggeredAlert = true;
                // HasTriggeredAlert is set before PBAlertTrigger runs, and the handler may change
                // the text through the ref parameter. With no handler assigned the result is
                // false.
                return PBAlertTrigger?.Invoke(this, index, ref alertString, Message) ?? false;
            }
            else
                return false;
        }
        /// <summary>
        /// Indicates whether a scan result triggered an alert
        /// </summary>
        [MTNoAutoComplete]
        public bool HasTriggeredAlert { get; private set; }
        #endregion
        #region Cloud
        /// <summary>
        /// Sets the cloud value to draw (only with Painbar, not Scans) - should be used once per call to draw properly
        /// </summary>
        /// <param name="Value"></param>
        [MTNoAutoComplete]
        public void SetSpecialValue(double Value)
        {
            // Changes only a dot already created for this candle, meaning the last entry when its
            // XPos is within 0.1 of CurrentXCoord. SetColor or SetShape has to run first for this
            // candle, or the value is dropped. It writes the same field that YPos2 exposes.
            if (BadValue) return;
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.paintbarvalue = Value;
                    PaintbarValues[index] = pv;
                }
            }
        }
        #endregion
        #region API Scans

        /// <summary>
        /// Sets whether this scan should be sent to API.
        /// </summary>
        /// <param name="value"></param>
        public void SetSendToAPI(bool value,string ID = null)
        {
        }
        /// <summary>
        /// Sends data to API, may be Historical or Streaming depending on the mode
        /// </summary>
        /// <param name="Result"></param>
        [MTNoAutoComplete]
        public void SendScanResultToAPI(ScanResultRec Result)
        {
            // Passes the record to PBAPITrigger; with no handler assigned nothing is sent.
            PBAPITrigger?.Invoke(Result);
        }
        #endregion
        #region Hotkeys
        /// <summary>
        /// Passes the hotkey to PBExecuteHotkey together with this paintbar's window; with no
        /// handler assigned nothing happens.
        /// </summary>
        public void ExecuteHotkey(string HotkeyID, HotkeyPassedVars PassedVars)
        {
            PBExecuteHotkey?.Invoke(this.PassedWindow, HotkeyID, PassedVars);
        }
        #endregion

       

        #region Setters
        /// <summary>
        /// When false, TradingDay reports the live session instead of the current candle's session.
        /// </summary>
        [MTNoAutoComplete]
        public bool ScanNeedsCandles = true;

        /// <summary>
        /// Like SetSpecialValue, this only updates the current candle's existing dot. A YPos makes
        /// DrawValue place the dot at that price, and consecutive dots with values are joined by
        /// lines when drawn.
        /// </summary>
        public void SetYValue(double YValue)
        {
            if (BadValue) return;
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.YPos = YValue;
                    PaintbarValues[index] = pv;
                }
            }
        }
        /// <summary>
        /// Stores both values on the current candle's dot; the second value lands in the field that
        /// YPos2 and SetSpecialValue share.
        /// </summary>
        public void SetYValue(double YValue1, double YValue2)
        {
            if (BadValue) return;
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.YPos = YValue1;
                    pv.YPos2 = YValue2;
                    PaintbarValues[index] = pv;
                }
            }
        }

        public void SetColor(Color color) { SetColor(0, color); }
        /// <summary>
        /// Colors the current candle's dot and creates it, with NaN Y, PresetShape and PresetSize,
        /// when the last entry belongs to another candle; the color is also stored for result
        /// column resultNum. The cloud color for columns 0 to 2 is stored before the BadValue check
        /// and before Transpare is applied, and only column 2 is then replaced with the transparent
        /// version.
        /// </summary>
        public void SetColor(int resultNum, Color color)
        {
            switch (resultNum) {
                case 0:
                    CloudColor1 = new MTColor(color);
                    break;
                case 1:
                    CloudColor2 = new MTColor(color);
                    break;
                case 2:
                    CloudColor3 = new MTColor(color);
                    break;
            }

            if (this.BadValue) return;
            if (Transpare != 255)
            {
                if(resultNum == 2)
                    CloudColor3 = (MTColor)Color.FromArgb(Transpare, color);

                // A Transpare other than 255 sets the alpha, so 128 makes the color half
                // transparent for both the dot and the scan column.
                color = Color.FromArgb(Transpare, color);
            }
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                // The column color is stored for scan output when resultNum is within the
                // allocated result columns. This runs even when no paintbar value is added.
                if (resultNum < this.ScanResults.Length)
                {
                    this.ScanResults[resultNum].resultColor = new MTColor(color);
                }
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.PBColor = new MTColor(color);
                    // Refreshing High and Low from CurrentCandle lets the AboveCandle and
                    // BelowCandle placements follow the candle's latest range.
                    pv.High = (float)(CurrentCandle.High);
                    pv.Low = (float)(CurrentCandle.Low);
                    PaintbarValues[index] = pv;
                }
                else
                    PaintbarValues.Add(new PaintbarValue(this, CurrentXCoord,
                        double.NaN, new MTColor(color),
                        PresetShape, PresetSize,
                        (float)CurrentCandle.High, (float)CurrentCandle.Low, CurrentCandle.candlenum));
            }
        }
        public void SetColor(SysColor syscolor) { SetColor(0, syscolor); }
        /// <summary>
        /// Stores the system color code unresolved in the cloud color, the scan column and the dot.
        /// GetMTColor maps it to the chart's colors when drawing and applies Transpare there.
        /// Unlike the Color overload, BadValue stops everything here, including the cloud colors.
        /// </summary>
        public void SetColor(int resultNum, SysColor syscolor)
        {
            if (this.BadValue) return;
            switch (resultNum)
            {
                case 0:
                    CloudColor1 = new MTColor((short)syscolor);
                    break;
                case 1:
                    CloudColor2 = new MTColor((short)syscolor);
                    break;
                case 2:
                    CloudColor3 = new MTColor((short)syscolor);
                    break;
            }
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (resultNum < this.ScanResults.Length)
                {
                    this.ScanResults[resultNum].resultColor = new MTColor((short)syscolor);
                }
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.PBColor = new MTColor((short)syscolor);
                    pv.High = (float)(CurrentCandle.High);
                    pv.Low = (float)(CurrentCandle.Low);
                    PaintbarValues[index] = pv;
                }
                else
                    PaintbarValues.Add(new PaintbarValue(this, CurrentXCoord,
                        double.NaN, new MTColor((short)syscolor),
                        PresetShape, PresetSize,
                        (float)CurrentCandle.High, (float)CurrentCandle.Low, CurrentCandle.candlenum));
            }
        }
        public void SetColor(int intcolorRGB) { SetColor(0, intcolorRGB); }
        public void SetColor(uint uintcolorRGB) { SetColor(0, uintcolorRGB); }
        /// <summary>
        /// Makes the RGB value opaque before calling SetColor: 0x0000FF becomes 0xFF0000FF.
        /// Transpare may still replace that alpha afterwards.
        /// </summary>
        public void SetColor(int resultNum, int intcolorRGB)
        {
            var colorRGB = (uint)intcolorRGB | 0xFF000000;
            SetColor(resultNum, Color.FromArgb((int)colorRGB));
        }
        public void SetColor(int resultNum, uint uintcolorRGB)
        {
            var colorRGB = (uint)uintcolorRGB | 0xFF000000;
            SetColor(resultNum, Color.FromArgb((int)colorRGB));
        }
        
        /// <summary>
        /// Reads the table built by RecalculateExposedColors; a name that is not in it throws
        /// KeyNotFoundException.
        /// </summary>
        public Color GetNamedColor(string NamedColor, SysColor DefaultColor = SysColor.None)
        {
            return ExposedColorsResolved[NamedColor];
        }
        public Color GetNamedColor(string NamedColor, Color DefaultColor = new Color())
        {
            return ExposedColorsResolved[NamedColor];
        }
        public Color GetNamedColor(string NamedColor, uint DefaultColorRGB = 0)
        {
            return ExposedColorsResolved[NamedColor];
        }
        
        public void SetColor(string NamedColor, SysColor DefaultColor = SysColor.None)
        {
            SetColor(0, NamedColor, DefaultColor);
        }
        public void SetColor(int resultNum, string NamedColor, SysColor DefaultColor = SysColor.None)
        {
            // A name that is not in the table is logged and the call changes nothing; any other
            // failure inside SetColor is logged the same way.
            try
            {
                SetColor(resultNum, ExposedColorsResolved[NamedColor]);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("SetColor *{0}*, , resultNum: {1});",
                        NamedColor, resultNum));
            }
        }
        public void SetColor(string NamedColor, Color DefaultColor = new Color())
        {
            SetColor(0, NamedColor, DefaultColor);
        }
        public void SetColor(int resultNum, string NamedColor, Color DefaultColor = new Color())
        {
            try
            {
                SetColor(resultNum, ExposedColorsResolved[NamedColor]);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("SetColor *{0}*, , resultNum: {1});",
                        NamedColor, resultNum));
            }
        }
        public void SetColor(string NamedColor, uint DefaultColorRGB = 0)
        {
            SetColor(0, NamedColor, DefaultColorRGB);
        }
        public void SetColor(int resultNum, string NamedColor, uint DefaultColorRGB = 0)
        {
            try
            {
                SetColor(resultNum, ExposedColorsResolved[NamedColor]);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("SetColor *{0}*, , resultNum: {1});",
                        NamedColor, resultNum));
            }
        }
        /// <summary>
        /// Sets the current candle's shape and creates the dot with an empty color when needed;
        /// PBShape.Default becomes PresetShape.
        /// </summary>
        public void SetShape(PBShape Shape)
        {
            if (BadValue) return;
            if (Shape == PBShape.Default)
                Shape = PresetShape;
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.Shape = Shape;
                    pv.High = (float)(CurrentCandle.High);
                    pv.Low = (float)(CurrentCandle.Low);
                    PaintbarValues[index] = pv;
                }
                else
                    PaintbarValues.Add(new PaintbarValue(this, CurrentXCoord,
                        double.NaN, new MTColor(Color.Empty), Shape, PresetSize,
                        (float)CurrentCandle.High, (float)CurrentCandle.Low, CurrentCandle.candlenum));
            }
        }
        public void SetColorAndShape(int resultnum, string NamedColor, PBShape Shape)
        {
            // Looks the color up by name and throws KeyNotFoundException for an unknown name,
            // unlike the named SetColor overloads, which log it.
            SetColorAndShape(resultnum, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(int resultnum, string NamedColor, PBShape Shape, SysColor DefaultColor = SysColor.None)
        {
            SetColorAndShape(resultnum, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(int resultnum, string NamedColor, PBShape Shape, Color DefaultColor = new Color())
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(int resultnum, string NamedColor, PBShape Shape, uint DefaultColorRGB = 0)
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(string NamedColor, PBShape Shape)
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(string NamedColor, PBShape Shape, SysColor DefaultColor = SysColor.None)
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(string NamedColor, PBShape Shape, Color DefaultColor = new Color())
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(string NamedColor, PBShape Shape, uint DefaultColorRGB = 0)
        {
            SetColorAndShape(0, ExposedColorsResolved[NamedColor], Shape);
        }
        public void SetColorAndShape(Color C, PBShape Shape)
        {
            SetColorAndShape(0, C, Shape);
        }
        /// <summary>
        /// Does the work of SetColor and SetShape in one pass: Default becomes PresetShape,
        /// Transpare is applied before the cloud color is stored, and the current candle's dot
        /// receives both values, created if it does not exist yet.
        /// </summary>
        public void SetColorAndShape(int resultNum, Color C, PBShape Shape)
        {
            if (this.BadValue) return;
            if (Shape == PBShape.Default)
                Shape = PresetShape;

            if (Transpare != 255)
                C = Color.FromArgb(Transpare, C);
            switch (resultNum)
            {
                case 0:
                    CloudColor1 = new MTColor(C);
                    break;
                case 1:
                    CloudColor2 = new MTColor(C);
                    break;
                case 2:
                    CloudColor3 = new MTColor(C);
                    break;
            }
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (resultNum < this.ScanResults.Length)
                {
                    this.ScanResults[resultNum].resultColor = new MTColor(C);
                }
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.PBColor = new MTColor(C);
                    pv.Shape = Shape;
                    pv.High = (float)CurrentCandle.High;
                    pv.Low = (float)CurrentCandle.Low;
                    PaintbarValues[index] = pv;
                }
                else
                    PaintbarValues.Add(new PaintbarValue(this, CurrentXCoord,
                        double.NaN, new MTColor(C), Shape, PresetSize,
                        (float)CurrentCandle.High, (float)CurrentCandle.Low, CurrentCandle.candlenum));
            }
        }
        public void SetColorAndShape(SysColor syscolor, PBShape Shape)
        {
            SetColorAndShape(0, syscolor, Shape);
        }
        /// <summary>
        /// System color variant: the code is stored unresolved, and GetMTColor applies Transpare at
        /// draw time.
        /// </summary>
        public void SetColorAndShape(int resultNum, SysColor syscolor, PBShape Shape)
        {
            if (this.BadValue) return;
            if (Shape == PBShape.Default)
                Shape = PresetShape;

            switch (resultNum)
            {
                case 0:
                    CloudColor1 = new MTColor((short)syscolor);
                    break;
                case 1:
                    CloudColor2 = new MTColor((short)syscolor);
                    break;
                case 2:
                    CloudColor3 = new MTColor((short)syscolor);
                    break;
            }
            lock (PaintbarValues)
            {
                int index = PaintbarValues.Count - 1;
                if (resultNum < this.ScanResults.Length)
                {
                    this.ScanResults[resultNum].resultColor = new MTColor((short)syscolor);
                }
                if (index != -1 && Math.Abs(PaintbarValues[index].XPos - CurrentXCoord) < 0.1)
                {
                    PaintbarValue pv = PaintbarValues[index];
                    pv.PBColor = new MTColor((short)syscolor);
                    pv.Shape = Shape;
                    pv.High = (float)CurrentCandle.High;
                    pv.Low = (float)CurrentCandle.Low;
                    PaintbarValues[index] = pv;
                }
                else
                    PaintbarValues.Add(new PaintbarValue(this, CurrentXCoord,
                        double.NaN, new MTColor((short)syscolor), Shape, PresetSize,
                        (float)CurrentCandle.High, (float)CurrentCandle.Low, CurrentCandle.candlenum));
            }
        }
        public void SetColorAndShape(uint intcolorRGB, PBShape Shape)
        {
            SetColorAndShape(0, intcolorRGB, Shape);
        }
        public void SetColorAndShape(int resultNum, uint intcolorRGB, PBShape Shape)
        {
            // Forces full alpha on the RGB value before passing it on.
            var colorRGB = (uint)intcolorRGB | 0xFF000000;
            SetColorAndShape(resultNum, Color.FromArgb((int)colorRGB), Shape);
        }
        #endregion Setters
        #region Getters
        /// <summary>
        /// Resolves a system color against this chart's colors at full opacity.
        /// </summary>
        public Color GetSysColor(SysColor sys_color)
        {
            return PaintbarValue.GetMTColor(new MTColor((short)sys_color), ChartColors, 255);
        }
        #region ValueChecks
        /// <summary>
        /// Returns the index of the dot at xMin, or of the first dot after it. Past the end it
        /// returns the last index, and an empty list gives -1. With ExactOnly, a miss returns -1.
        /// </summary>
        [MTNoAutoComplete]
        public int FindNewFirstPoint( double xMin, bool ExactOnly = false)
        {
            lock (PaintbarValues)
            {
                int newRangeIndex = PaintbarValues.BinarySearch(new PaintbarValue(xMin),
                           new PaintbarValueComparer());
                if (newRangeIndex < 0 & ExactOnly)
                    return -1;
                if (newRangeIndex < 0)
                    newRangeIndex = ~newRangeIndex;

                if (newRangeIndex >= PaintbarValues.Count)
                    newRangeIndex = PaintbarValues.Count - 1;

                return newRangeIndex;
            }
        }
        #endregion ValueChecks
        #endregion Getters



        #region Drawing
        /// <summary>
        /// Calls DrawCustomAfterSeries, so the same drawing and offset updates also run at this
        /// stage.
        /// </summary>
        [MTNoAutoComplete]
        public override void DrawCustomBeforeSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
        {
            DrawCustomAfterSeries(g, series, CRect, AlignOnTime);
        }
        /// <summary>
        /// Draws every line under the list lock, so SetLineBase cannot change the list during
        /// drawing.
        /// </summary>
        [MTNoAutoComplete]
        public void DrawPaintbarLines(Graphics G, Rectangle CRect, float fontsize, float width, int Transpare, List<ChartCandle> Candles)
        {
            lock (PaintbarLines)
                for (int i = 0; i < PaintbarLines.Count; i++)
                {
                    PaintbarLines[i].Draw(G, CRect, fontsize, Transpare, Candles);
                }

        }
        /// <summary>
        /// Draws this paintbar's dots for the visible X range, or recolors candles for the
        /// CandleColor placement, and records hit-test rectangles in DetectRects. Afterwards, and
        /// also when there is nothing to draw, it advances the placement offsets in PBOffsets,
        /// which the next paintbar's drawing reads. It always returns false, and errors are logged
        /// instead of thrown.
        /// </summary>
        [MTNoAutoComplete]
        public override bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Series> series, Rectangle CRect, bool AlignOnTime)
        {
            int i = 0, bi = 0;
            DetectRects.Clear();
            DetectRectLayer = Layer.Shape;


            Graphics G = g.GDIplusCanvas;
            Font myfont = null;

            try
            {
                if (!DoNotDraw)
                {
                    if (this.PaintbarValues == null || XAxis == null) return false;
                    double xmin = this.XAxis.Minimum, xmax = this.XAxis.Maximum;
                    // Drawing starts one dot before the first visible one, so the first visible
                    // dot can be joined to the dot before it.
                    i = FindNewFirstPoint( xmin);
                    i--;
                    if (i < 0) i = 0;
                    // FindNewFirstPoint never returns an index past the end, so this branch runs
                    // only for an empty list: i becomes 0 while Count is 0. CandleColor placement
                    // then clears the last four candle colors, and the offsets advance before
                    // returning.
                    if (i > this.PaintbarValues.Count - 1)
                    {
                        if (this.PresetPlacement == PBPlacement.CandleColor && this.PassedCandleSeries != null)
                        {
                            int start = Math.Max(0, this.PassedCandleSeries.Count - 4);
                            int index = this.PassedCandleSeries.Count - 1;
                            for (; index >= start; index--)
                            {
                                this.PassedCandleSeries.Colors[index] = Color.Empty;
                            }
                        }
                        switch (this.PresetPlacement)
                        {
                            case PBPlacement.AboveCandle:
                                if (!PlotOver)
                                {
                                    // Without PlotOver, this paintbar's offset becomes the saved
                                    // one and the running offset grows by its size. With PlotOver,
                                    // it draws at the saved offset and the running offset grows
                                    // only as far as its size needs. Starting from 0 with size 6,
                                    // and then size 8 plotted over it, the offset becomes 6 and
                                    // then max(6, 0 + 8) = 8.
                                    PBOffsets.OffsetFromCandleUpPrev = PBOffsets.OffsetFromCandleUp;
                                    PBOffsets.OffsetFromCandleUp += this.PresetSize;
                                }
                                else
                                {
                                    PBOffsets.OffsetFromCandleUp
                                        = Math.Max(PBOffsets.OffsetFromCandleUp,
                                        PBOffsets.OffsetFromCandleUpPrev + this.PresetSize);
                                }
                                break;
                            case PBPlacement.BelowCandle:
                                if (!PlotOver)
                                {
                                    PBOffsets.OffsetFromCandleDownPrev = PBOffsets.OffsetFromCandleDown;
                                    PBOffsets.OffsetFromCandleDown += this.PresetSize;
                                }
                                else
                                {
                                    PBOffsets.OffsetFromCandleDown
                                        = Math.Max(PBOffsets.OffsetFromCandleDown,
                                        PBOffsets.OffsetFromCandleDownPrev + this.PresetSize);
                                }
                                break;
                            case PBPlacement.BandBottom:
                                if (!PlotOver)
                                {
                                    PBOffsets.OffsetFromBottomPrev = PBOffsets.OffsetFromBottom;
                                    PBOffsets.OffsetFromBottom += this.PresetSize;
                                }
                                else
                                {
                                    PBOffsets.OffsetFromBottom
                                        = Math.Max(PBOffsets.OffsetFromBottom,
                                        PBOffsets.OffsetFromBottomPrev + this.PresetSize);
                                }
                                break;
                            case PBPlacement.BandTop:
                                if (!PlotOver)
                                {
                                    PBOffsets.OffsetFromTopPrev = PBOffsets.OffsetFromTop;
                                    PBOffsets.OffsetFromTop += this.PresetSize;
                                }
                                else
                                {
                                    PBOffsets.OffsetFromTop
                                        = Math.Max(PBOffsets.OffsetFromTop,
                                        PBOffsets.OffsetFromTopPrev + this.PresetSize);
                                }
                                break;
                            case PBPlacement.BandMiddle:
                                if (!PlotOver)
                                {
                                    // Middle-band marks alternate above and below the center: a
                                    // CenterUpDown of -1 stacks upward, any other value downward,
                                    // and the sign flips for the next paintbar. A paintbar plotted
                                    // over the previous one uses that paintbar's side.
                                    if (PBOffsets.CenterUpDown == -1)
                                    {
                                        PBOffsets.OffsetFromCenterUpPrev = PBOffsets.OffsetFromCenterUp;
                                        PBOffsets.OffsetFromCenterUp += this.PresetSize;
                                    }
                                    else
                                    {
                                        PBOffsets.OffsetFromCenterDownPrev = PBOffsets.OffsetFromCenterDown;
                                        PBOffsets.OffsetFromCenterDown += this.PresetSize;
                                    }
                                    PBOffsets.CenterUpDownPrev = PBOffsets.CenterUpDown;
                                    PBOffsets.CenterUpDown = -PBOffsets.CenterUpDown;
                                }
                                else
                                {
                                    if (PBOffsets.CenterUpDownPrev == -1)
                                    {
                                        PBOffsets.OffsetFromCenterUp
                                            = Math.Max(PBOffsets.OffsetFromCenterUp,
                                            PBOffsets.OffsetFromCenterUpPrev + this.PresetSize);
                                    }
                                    else
                                    {
                                        PBOffsets.OffsetFromCenterDown
                                            = Math.Max(PBOffsets.OffsetFromCenterDown,
                                            PBOffsets.OffsetFromCenterDownPrev + this.PresetSize);
                                    }
                                    PBOffsets.CenterUpDown = -PBOffsets.CenterUpDownPrev;
                                }
                                break;
                        }
                        return false;
                    }

                    // A dot is one candle interval wide in pixels, at least 2.
                    float plotwidth = (float)Math.Max(this.IntervalPixelWidth, 2d);




                    bi = Math.Max(i, 0);
                    // -10000 marks a position not computed yet. Band placements compute dayPos
                    // once for all dots, while candle-relative placements recompute it for each
                    // dot. YCenterUp and YCenterDown hold the previous dot's center x and y, and
                    // are -10000 when there is none.
                    int dayPos = -10000;
                    double YCenterUp = -10000;
                    double YCenterDown = -10000;
                    // Background placements force rectangles; the other placements keep Default
                    // here, so each dot's own shape is drawn.
                    PBShape shape = PBShape.Default;
                    switch (this.PresetPlacement)
                    {
                        case PBPlacement.QuarterBackgndBot:
                        case PBPlacement.QuarterBackgndMidBot:
                        case PBPlacement.QuarterBackgndMidTop:
                        case PBPlacement.QuarterBackgndTop:
                        case PBPlacement.ThirdBackgndBot:
                        case PBPlacement.ThirdBackgndMid:
                        case PBPlacement.ThirdBackgndTop:
                        case PBPlacement.HalfBackgndBot:
                        case PBPlacement.HalfBackgndTop:
                        case PBPlacement.FullBackgnd:
                        case PBPlacement.CandleBack:
                            shape = PBShape.Rectangle;
                            break;
                    }


                    // Colors gathered for the last three candles, written back after the loop.
                    Color[] color34 = new Color[3];
                    if (series.Count > 0)
                        series[0].Visible = false;
                    while (bi < this.PaintbarValues.Count)
                    {
                        PaintbarValue myDot;
                        try
                        {
                            myDot = this.PaintbarValues[bi];
                        }
                        catch (IndexOutOfRangeException) { break; }
                        int usesize = myDot.Size;
                        bool detectable = false;
                        switch (this.PresetPlacement)
                        {
                            case PBPlacement.AboveCandle:
                                // The mark sits 5 pixels plus half its size above the candle's
                                // high, pushed out by the stacked offset. On an inverted axis the
                                // high is negated and the direction flips.
                                if (this.Inverted)
                                    dayPos = this.YAxis.CalcPosValue((-(double)myDot.High)) + 5 + (usesize / 2) + (PlotOver ? PBOffsets.OffsetFromCandleUpPrev : PBOffsets.OffsetFromCandleUp);
                                else
                                    dayPos = this.YAxis.CalcPosValue(((double)myDot.High)) - 5 - (usesize / 2) - (PlotOver ? PBOffsets.OffsetFromCandleUpPrev : PBOffsets.OffsetFromCandleUp);
                                detectable = true;
                                break;
                            case PBPlacement.BelowCandle:
                                // Mirror of AboveCandle: the mark sits 5 pixels plus half its size
                                // below the low, pushed further out by the offset.
                                if (this.Inverted)
                                    dayPos = YAxis.CalcPosValue((-(double)myDot.Low)) - 5 - (usesize / 2) - (PlotOver ? PBOffsets.OffsetFromCandleDownPrev : PBOffsets.OffsetFromCandleDown);
                                else
                                    dayPos = YAxis.CalcPosValue(((double)myDot.Low)) + 5 + (usesize / 2) + (PlotOver ? PBOffsets.OffsetFromCandleDownPrev : PBOffsets.OffsetFromCandleDown);
                                detectable = true;
                                break;
                            case PBPlacement.BandBottom:
                                // Band positions depend only on the chart rectangle and offsets,
                                // so they are computed for the first dot and reused for the rest.
                                if (dayPos == -10000)
                                    dayPos = CRect.Bottom - (usesize / 2) - (PlotOver ? PBOffsets.OffsetFromBottomPrev : PBOffsets.OffsetFromBottom);
                                detectable = true;
                                break;
                            case PBPlacement.BandTop:
                                if (dayPos == -10000)
                                    dayPos = CRect.Top + (usesize / 2) + (PlotOver ? PBOffsets.OffsetFromTopPrev : PBOffsets.OffsetFromTop);
                                detectable = true;
                                break;
                            case PBPlacement.BandMiddle:
                                if (dayPos == -10000)
                                {
                                    // The center line of CRect, moved up or down by half the size
                                    // and the stacked offset, depending on the side chosen for
                                    // this paintbar.
                                    if ((PlotOver ? PBOffsets.CenterUpDownPrev : PBOffsets.CenterUpDown) == -1)
                                        dayPos = (CRect.Top + CRect.Bottom) / 2 - (usesize / 2) - (PlotOver ? PBOffsets.OffsetFromCenterUpPrev : PBOffsets.OffsetFromCenterUp);
                                    else
                                        dayPos = (CRect.Top + CRect.Bottom) / 2 + (usesize / 2) + (PlotOver ? PBOffsets.OffsetFromCenterDownPrev : PBOffsets.OffsetFromCenterDown);
                                }
                                detectable = true;
                                break;
                            case PBPlacement.FullBackgnd:
                                if (dayPos == -10000)
                                {
                                    dayPos = (CRect.Top + CRect.Bottom) / 2;
                                }
                                usesize = CRect.Height;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.CandleBack:
                                // A rectangle from 3 pixels above the high to 3 pixels below the
                                // low. With the high at pixel 100 and the low at 140, that is 97
                                // to 143: a size of 46 centered at 120.
                                if (this.Inverted)
                                    dayPos = this.YAxis.CalcPosValue((-(double)myDot.High)) + 3;
                                else
                                    dayPos = this.YAxis.CalcPosValue(((double)myDot.High)) - 3;

                                int tempPos = (this.Inverted) ? this.YAxis.CalcPosValue((-(double)myDot.Low)) - 3 : this.YAxis.CalcPosValue(((double)myDot.Low)) + 3;

                                if (dayPos == -10000)
                                {
                                    dayPos = (CRect.Top + CRect.Bottom) / 2;
                                }
                                usesize = tempPos - dayPos;
                                dayPos = (dayPos + tempPos) / 2;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.HalfBackgndBot:
                                if (dayPos == -10000)
                                {
                                    // Background slices are centered in their part of the chart
                                    // rectangle and use the slice height as the size. With Top 0
                                    // and Height 400, the bottom half is centered at 300 with size
                                    // 200.
                                    dayPos = CRect.Top + CRect.Height * 3 / 4;
                                }
                                usesize = CRect.Height / 2;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.HalfBackgndTop:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height / 4;
                                }
                                usesize = CRect.Height / 2;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.QuarterBackgndBot:
                                if (dayPos == -10000)
                                {
                                    // Quarter slices are centered at 1/8, 3/8, 5/8 and 7/8 of the
                                    // height; with Height 400, the bottom quarter is centered at
                                    // 350 with size 100.
                                    dayPos = CRect.Top + CRect.Height * 7 / 8;
                                }
                                usesize = CRect.Height / 4;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.QuarterBackgndMidBot:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height * 5 / 8;
                                }
                                usesize = CRect.Height / 4;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.QuarterBackgndMidTop:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height * 3 / 8;
                                }
                                usesize = CRect.Height / 4;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.QuarterBackgndTop:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height / 8;
                                }
                                usesize = CRect.Height / 4;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.ThirdBackgndBot:
                                if (dayPos == -10000)
                                {
                                    // Thirds are centered at 1/6, 1/2 and 5/6 of the height; with
                                    // Height 300, the bottom third is centered at 250 with size
                                    // 100.
                                    dayPos = CRect.Top + CRect.Height * 5 / 6;
                                }
                                usesize = CRect.Height / 3;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.ThirdBackgndMid:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height / 2;
                                }
                                usesize = CRect.Height / 3;
                                shape = PBShape.Fill;
                                break;
                            case PBPlacement.ThirdBackgndTop:
                                if (dayPos == -10000)
                                {
                                    dayPos = CRect.Top + CRect.Height / 6;
                                }
                                usesize = CRect.Height / 3;
                                shape = PBShape.Fill;
                                break;
                        }

                        // CandleColor writes the dot's resolved color into the candle series at
                        // the dot's candle number instead of drawing a mark, and also keeps the
                        // colors of the last three candles in color34.
                        if (this.PresetPlacement == PBPlacement.CandleColor)
                        {
                            if (myDot.PBColor != null)
                            {
                                Color clr = PaintbarValue.GetMTColor(myDot.PBColor, ChartColors, 255);
                                if (PassedCandleSeries != null)
                                {
                                    int xx = myDot.candlenum;
                                    if (xx >= 0 && xx <= this.PassedCandleSeries.Count)
                                    {
                                        this.PassedCandleSeries.Colors[xx] = clr;

                                        if (xx >= this.PassedCandleSeries.Count - 3)
                                        {
                                            // xx - (Count - 3) maps the last three candles to
                                            // slots 0, 1 and 2: with 100 candles, candle 98 goes
                                            // to slot 1.
                                            color34[xx - (this.PassedCandleSeries.Count - 3)] = clr;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            #region draw a dot
                            // DrawValue returns the drawn rectangle, empty when nothing was drawn,
                            // and its center serves as the line endpoint.
                            RectangleF fosho = myDot.DrawValue(AlignOnTime, G, CRect, dayPos, plotwidth, usesize, Transpare, ref myfont, shape, AdjustWidth);
                            if (!double.IsNaN(myDot.YPos))
                            {
                                // A skip value breaks the chain, so the next dot with a value
                                // starts a new line.
                                if (myDot.YPos == FastLine.SkipValue)
                                {
                                    YCenterDown = YCenterUp = -10000;
                                }
                                else
                                {
                                    float xpos = fosho.Left + fosho.Width / 2f;
                                    float ypos = fosho.Top + fosho.Height / 2f;
                                    // Each dot with a value is joined to the previous dot's center
                                    // by a line in its own color; the first dot of a chain gets a
                                    // one-pixel stub so a single value still shows.
                                    if (YCenterUp != -10000 && fosho.Width != 0)
                                    {
                                        Color clr = PaintbarValue.GetMTColor(myDot.PBColor, ChartColors, 255);
                                        var lineCloud = Paintbox.Pen(clr);
                                        if (!(fosho.X == 0 && fosho.Width == 0))
                                            G.DrawLine(lineCloud, (float)YCenterUp, (float)YCenterDown, xpos, ypos);
                                    }
                                    else
                                    {
                                        Color clr = PaintbarValue.GetMTColor(myDot.PBColor, ChartColors, 255);
                                        var lineCloud = Paintbox.Pen(clr);
                                        if (!(fosho.X == 0 && fosho.Width == 0))
                                            G.DrawLine(lineCloud, xpos - 1f, ypos, xpos, ypos);
                                    }
                                    // Only a dot drawn with some width becomes the start of the
                                    // next line.
                                    if (fosho.Width != 0)
                                    {
                                        YCenterUp = xpos;
                                        YCenterDown = ypos;
                                    }
                                }
                            }
                            else
                            {
                                YCenterDown = YCenterUp = -10000;
                            }
                            #endregion
                            // Only placements marked detectable above (bands and candle-relative
                            // marks, not backgrounds) add hit-test rectangles.
                            if (detectable && fosho.Width > 0)
                                DetectRects.Add(Rectangle.Round(fosho));
                        }


                        // The loop stops after the first dot at or past the right edge; that dot
                        // is still drawn, so the line reaches the edge.
                        if (myDot.XPos >= xmax)
                            break;
                        bi++;
                    }

                    // The last three candles receive the colors gathered in this pass. A candle
                    // among them without a dot gets Color.Empty, the array's default, which clears
                    // any color it had before.
                    if (this.PresetPlacement == PBPlacement.CandleColor)
                    {
                        for (int ci = 0; ci < 3; ci++)
                        {
                            Color clr = color34[ci];
                            if (PassedCandleSeries != null)
                            {
                                if (this.PassedCandleSeries.Count - 3 + ci >= 0)
                                {
                                    this.PassedCandleSeries.Colors[this.PassedCandleSeries.Count - 3 + ci] = clr;
                                }
                            }
                        }
                    }
                }

                // The same offset advance as in the empty case above, run after drawing or after
                // DoNotDraw skipped it, so stacking is the same whether or not this paintbar
                // draws.
                switch (this.PresetPlacement)
                {
                    case PBPlacement.AboveCandle:
                        if (!PlotOver)
                        {
                            PBOffsets.OffsetFromCandleUpPrev = PBOffsets.OffsetFromCandleUp;
                            PBOffsets.OffsetFromCandleUp += this.PresetSize;
                        }
                        else
                        {
                            PBOffsets.OffsetFromCandleUp
                                = Math.Max(PBOffsets.OffsetFromCandleUp,
                                PBOffsets.OffsetFromCandleUpPrev + this.PresetSize);
                        }
                        break;
                    case PBPlacement.BelowCandle:
                        if (!PlotOver)
                        {
                            PBOffsets.OffsetFromCandleDownPrev = PBOffsets.OffsetFromCandleDown;
                            PBOffsets.OffsetFromCandleDown += this.PresetSize;
                        }
                        else
                        {
                            PBOffsets.OffsetFromCandleDown
                                = Math.Max(PBOffsets.OffsetFromCandleDown,
                                PBOffsets.OffsetFromCandleDownPrev + this.PresetSize);
                        }
                        break;
                    case PBPlacement.BandBottom:
                        if (!PlotOver)
                        {
                            PBOffsets.OffsetFromBottomPrev = PBOffsets.OffsetFromBottom;
                            PBOffsets.OffsetFromBottom += this.PresetSize;
                        }
                        else
                        {
                            PBOffsets.OffsetFromBottom
                                = Math.Max(PBOffsets.OffsetFromBottom,
                                PBOffsets.OffsetFromBottomPrev + this.PresetSize);
                        }
                        break;
                    case PBPlacement.BandTop:
                        if (!PlotOver)
                        {
                            PBOffsets.OffsetFromTopPrev = PBOffsets.OffsetFromTop;
                            PBOffsets.OffsetFromTop += this.PresetSize;
                        }
                        else
                        {
                            PBOffsets.OffsetFromTop
                                = Math.Max(PBOffsets.OffsetFromTop,
                                PBOffsets.OffsetFromTopPrev + this.PresetSize);
                        }
                        break;
                    case PBPlacement.BandMiddle:
                        if (!PlotOver)
                        {
                            if (PBOffsets.CenterUpDown == -1)
                            {
                                PBOffsets.OffsetFromCenterUpPrev = PBOffsets.OffsetFromCenterUp;
                                PBOffsets.OffsetFromCenterUp += this.PresetSize;
                            }
                            else
                            {
                                PBOffsets.OffsetFromCenterDownPrev = PBOffsets.OffsetFromCenterDown;
                                PBOffsets.OffsetFromCenterDown += this.PresetSize;
                            }
                            PBOffsets.CenterUpDownPrev = PBOffsets.CenterUpDown;
                            PBOffsets.CenterUpDown = -PBOffsets.CenterUpDown;
                        }
                        else
                        {
                            if (PBOffsets.CenterUpDownPrev == -1)
                            {
                                PBOffsets.OffsetFromCenterUp
                                    = Math.Max(PBOffsets.OffsetFromCenterUp,
                                    PBOffsets.OffsetFromCenterUpPrev + this.PresetSize);
                            }
                            else
                            {
                                PBOffsets.OffsetFromCenterDown
                                    = Math.Max(PBOffsets.OffsetFromCenterDown,
                                    PBOffsets.OffsetFromCenterDownPrev + this.PresetSize);
                            }
                            PBOffsets.CenterUpDown = -PBOffsets.CenterUpDownPrev;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    string.Format("PBAR Draw: {0} | index={1}, dots.Count={2}",
                    ex.Message, bi, this.PaintbarValues.Count));
            }
            return false;
        }
        #endregion
        #endregion
        #endregion



        /// <summary>
        /// Traces under the PAINTBAR category, prefixed with this indicator's ID.
        /// </summary>
        public void LogString(string S)
        {
            Trace.WriteLine("PB=" + this.ID + ": " + S, "PAINTBAR");
        }

        /// <summary>
        /// The indicators this paintbar uses, as XML strings. The base returns null, which
        /// CheckHistOrIntraday reads as usable on both kinds of chart.
        /// </summary>
        [MTNoAutoComplete]
        public virtual List<String> GetPaintbarIndicators()
        {
            return null;
        }
        /// <summary>
        /// Reads the first IndID element of each XML entry and returns the first indicator that is
        /// limited to intraday or historical charts; when none is limited, the result is Both.
        /// </summary>
        [MTNoAutoComplete]
        public IndicatorHistOrIntraday CheckHistOrIntraday()
        {
            List<string> indname = this.GetPaintbarIndicators();
            if (indname == null) return IndicatorHistOrIntraday.Both;
            foreach (string item in indname)
            {
                string itemname = null;
                using (XmlReader rd = XmlReader.Create(new StringReader(item)))
                {
                    rd.ReadToFollowing("IndID");
                    itemname = rd.ReadElementContentAsString();
                }
                IndicatorHistOrIntraday check = Indicator.GetHistOrIntraday(Indicator.GetIndicatorType(itemname));
                if (check == IndicatorHistOrIntraday.IntradayOnly || check == IndicatorHistOrIntraday.HistOnly)
                    return check;
            }

            return IndicatorHistOrIntraday.Both;
        }

        public int CandleNumber
        {
            get
            {
                return CurrentCandle.candlenum;
            }
        }
        /// <summary>
        /// Clears the Value Sources list
        /// </summary>
        [MTNoAutoComplete]
        public void ClearValueSources()
        {
            ValueSources.Clear();
        }

        /// <summary>
        /// Add a Value Source for access via Property indexed with Index
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_index"></param>
        [MTNoAutoComplete]
        public void AddValueSource(object _object, int _index, bool _inverted = false)
        {
            // Adds a source that code reaches by its list position; Inverted negates its numeric
            // reads.
            ValueSources.Add(new ValueSource(_object, _index, _inverted));
        }

        [MTNoAutoComplete]
        protected List<ValueSource> ValueSources = new List<ValueSource>();
        /// <summary>
        /// Creates the candle and paintbar indexed properties once, using Open as the marker, and
        /// returns true only on the call that creates them. Candle fields map to ValueSource
        /// indexes 0 to 6 (open, high, low, close, volume, start and end time), and the three
        /// paintbar properties read this instance's PaintbarValues.
        /// </summary>
        [MTNoAutoComplete]
        public virtual bool SetUpIndexedProperties()
        {
            if (Open == null)
            {
                Open = new IndexedPropertyDouble(this, new ValueSource(PassedCandles, 0));
                High = new IndexedPropertyDouble(this, new ValueSource(PassedCandles, 1));
                Low = new IndexedPropertyDouble(this, new ValueSource(PassedCandles, 2));
                Close = new IndexedPropertyDouble(this, new ValueSource(PassedCandles, 3));
                BarVolume = new IndexedPropertyDouble(this, new ValueSource(PassedCandles, 4));
                Timestamp = new IndexedPropertyDateTime(this, new ValueSource(PassedCandles, 5));
                TimestampEnd = new IndexedPropertyDateTime(this, new ValueSource(PassedCandles, 6));
                PBarColor = new IndexedPropertyColor(this, new ValueSource(PaintbarValues, 0));
                PBarShape = new IndexedPropertyShape(this, new ValueSource(PaintbarValues, 0));
                PBarValue = new IndexedPropertyDouble(this, new ValueSource(PaintbarValues, 0));
                return true;
            }
            return false;
        }
        #endregion

        #region Indicator Overrides
        [MTNoAutoComplete]
        protected override void SetValues()
        {
        }
        [MTNoAutoComplete]
        public override void ClearState()
        {
        }
        [MTNoAutoComplete]
        protected override void RestoreState()
        {
        }
        [MTNoAutoComplete]
        protected override void SaveState()
        {
        }
        [MTNoAutoComplete]
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
        }
        [MTNoAutoComplete]
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // A full recalculation resets the live session, the alert tick counts, the dots and
            // the lines, then resolves exposed colors and parameters again so the run sees current
            // settings. Every recalculation then continues in BaseRecalculate.
            if (FullRecalc)
            {
                NowTradingDay = new TradingSessionInfo();
                Array.Clear(NumTicksWhenAlertHit, 0, NumTicksWhenAlertHit.Length);
                lock (PaintbarValues)
                    PaintbarValues.Clear();
                lock (PaintbarLines)
                    PaintbarLines.Clear();
                RecalculateExposedColors();
                RecalculatePaintbarParameters();
            }
            BaseRecalculate(candles, interval, series, FullRecalc);
        }
        [MTNoAutoComplete]
        protected virtual void Dispose(bool disposing)
        {
            // Runs once: the first disposing call passes PaintbarInstanceID to PBAlertStop, and
            // later calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    PBAlertStop?.Invoke(PaintbarInstanceID, null, false, false);
                }
                disposedValue = true;
            }
        }
        [MTNoAutoComplete]
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion


        #region Miscellaneous
        public bool All(int start, int end, bool condition)
        {
            return false;
        }
        public bool All(int numCandles, bool condition)
        {
            return false;
        }
        public bool Any(int start, int end, bool condition)
        {
            return false;
        }
        public bool Any(int numCandles, bool condition)
        {
            return false;
        }
        public int Count(int start, int end, bool condition)
        {
            return 0;
        }
        public int Count(int numCandles, bool condition)
        {
            return 0;
        }
        public double Min(int start, int end, double ValueForCandle)
        {
            return 0;
        }
        public double Min(int numCandles, double ValueForCandle)
        {
            return 0;
        }
        public double Max(int start, int end, double ValueForCandle)
        {
            return 0;
        }
        public double Max(int numCandles, double ValueForCandle)
        {
            return 0;
        }
        public double Slope(int start, int end, double ValueForCandle)
        {
            return 0;
        }
        public double Slope(int numCandles, double ValueForCandle)
        {
            return 0;
        }
        public double Sum(int start, int end, double ValueForCandle)
        {
            return 0;
        }
        public double Average(int start, int end, double ValueForCandle)
        {
            return 0;
        }
        public double Sum(int numCandles, double ValueForCandle)
        {
            return 0;
        }
        public double Average(int numCandles, double ValueForCandle)
        {
            return 0;
        }
        #endregion Miscellaneous

        #region Enums and Other Classes
        /// <summary>
        /// A line with an optional label, stored by value in PaintbarLines. X1 and X2 are candle
        /// numbers, axis values when CurrentInterval is 1, or XPosition codes; Y1 and Y2 are prices
        /// or YPosition codes. Draw resolves them to pixels against the chart rectangle and axes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        [MTNoAutoComplete]
        public struct PaintbarLine
        {
            public double ID;
            PaintbarBase Parent;
            public MTColor color;
            public double X1, X2;
            public double Y1, Y2;
            public string Txt;
            public PaintbarBase.LineTextPosition where;
            public int width;
            public float FontMult;
            public float YLineOffset;
            public System.Drawing.Drawing2D.DashStyle Style;

            public PaintbarLine(double _id, PaintbarBase _parent, MTColor _color, int _width, double _x1, double _y1, double _x2, double _y2, string _text = null, PaintbarBase.LineTextPosition _textPosition = PaintbarBase.LineTextPosition.RightAbove, float _fontMult = 1.0f, float YOffset = 0f,
                System.Drawing.Drawing2D.DashStyle LineStyle = System.Drawing.Drawing2D.DashStyle.Solid)
            {
                ID = _id; Parent = _parent; color = _color; X1 = _x1; X2 = _x2; Y1 = _y1; Y2 = _y2; Txt = _text; width = _width; where = _textPosition; FontMult = _fontMult; YLineOffset = YOffset;
                Style = LineStyle;
            }

            /// <summary>
            /// Resolves both endpoints to pixels, clips the segment to CRect and draws it, with the
            /// label placed beside it and turned to the line's angle when Txt is set. The returned
            /// rectangle is empty on every path.
            /// </summary>
            public RectangleF Draw(Graphics g, Rectangle CRect,float fontsize, int Transpare, List<ChartCandle> Candles)
            {
                if (Candles == null || Candles.Count == 0) return RectangleF.Empty;
                double x1, x2, y1, y2;
                if (Parent == null || Parent.YAxis == null || Parent.XAxis == null) return new RectangleF();
                // XPosition codes: -40 is the left edge of CRect, -20 the right edge and -60 the
                // center.
                if (X1 == -40)
                    x1 = CRect.Left;
                else
                if (X1 == -20)
                    x1 = CRect.Right;
                else
                if (X1 == -60)
                    x1 = (CRect.Right + CRect.Left) / 2;
                else
                {
                    if (Parent.CurrentInterval == 1)
                    {
                        x1 = Parent.XAxis.CalcXPosValue(X1);
                    }
                    else
                    {
                        // A fractional candle number becomes a time: the whole part picks the
                        // candle and the fraction adds that share of an interval to its Timestamp.
                        // X1 = 10.25 with an interval of 60 gives candle 10's Timestamp plus 15.
                        // Numbers past the last candle clamp to it and keep the remainder beyond
                        // it; a negative index draws nothing.
                        int idx = Math.Min(Candles.Count - 1, Convert.ToInt32(Math.Floor(X1)));
                        double sub = X1 - idx;
                        if (idx < 0) return new RectangleF();
                        x1 = Parent.XAxis.CalcXPosValue(Candles[idx].Timestamp + (sub) * Parent.CurrentInterval);
                    }
                }

                if (X2 == -40)
                    x2 = CRect.Left;
                else
                if (X2 == -20)
                    x2 = CRect.Right;
                else
                if (X2 == -60)
                    x2 = (CRect.Right + CRect.Left) / 2;
                else
                {
                    if (Parent.CurrentInterval == 1)
                    {
                        x2 = Parent.XAxis.CalcXPosValue(X2);
                    }
                    else
                    {
                        int idx = Math.Min(Candles.Count - 1, Convert.ToInt32(Math.Floor(X2)));
                        double sub = X2 - idx;
                        if (idx < 0) return new RectangleF();
                        x2 = Parent.XAxis.CalcXPosValue(Candles[idx].Timestamp + (sub) * Parent.CurrentInterval);
                    }
                }

                // YPosition codes: -1234567 is the top and 1234567 the bottom, each moved inward
                // by the line width, and 765232 is the vertical center.
                if (Y1 == -1234567)
                    y1 = CRect.Top + width;
                else
                if (Y1 == 1234567)
                    y1 = CRect.Bottom - width;
                else
                if (Y1 == 765232)
                    y1 = (CRect.Bottom + CRect.Top) / 2;
                else
                    y1 = Parent.YAxis.CalcYPosValue(Y1);

                if (Y2 == -1234567)
                    y2 = CRect.Top + width;
                else
                if (Y2 == 1234567)
                    y2 = CRect.Bottom - width;
                else
                if (Y2 == 765232)
                    y2 = (CRect.Bottom + CRect.Top) / 2;
                else
                    y2 = Parent.YAxis.CalcYPosValue(Y2);
                if (X2 == -40)
                    x2 = CRect.Left;
                else
                if (X2 == -20)
                    x2 = CRect.Right;
                else
                if (X2 == -60)
                    x2 = (CRect.Right + CRect.Left) / 2;

                // The endpoints are ordered left to right, so the label positions and the angle
                // below can rely on x1 <= x2.
                if (x1 > x2)
                {
                    double t;
                    t = x1; x1 = x2; x2 = t;
                    t = y1; y1 = y2; y2 = t;
                }

                Color lineColor = PaintbarValue.GetMTColor(color, Parent.ChartColors, Transpare);
                // Cohen–Sutherland clipping trims the segment to CRect and reports whether any
                // part lies inside; a line entirely outside draws nothing.
                bool visible = MTUtil.CohenSutherlandLineClip(ref x1, ref y1, ref x2, ref y2,
                   CRect.Left, CRect.Top, CRect.Right, CRect.Bottom);
                if (visible)
                {
                    using (Pen line = new Pen(lineColor, width))
                    {
                        line.DashStyle = Style;
                        // rc spans the clipped endpoints and its height is negative for a line
                        // rising on screen; the line is drawn from corner to corner either way.
                        System.Drawing.RectangleF rc = new RectangleF((float)x1, (float)y1, (float)(x2 - x1), (float)(y2 - y1));
                        if (string.IsNullOrEmpty(Txt))
                        {
                            g.DrawLine(line, rc.Left, rc.Top, rc.Right, rc.Bottom);
                        }
                        else
                        {
                            fontsize *= FontMult;
                            Font myfont;
                            // Fonts are cached per final size on the parent, so each size is
                            // created once.
                            if (!Parent.LineFonts.TryGetValue(fontsize, out myfont))
                            {
                                myfont = new Font(FontFamily.GenericSansSerif,
                                    fontsize,
                                System.Drawing.FontStyle.Regular);
                                Parent.LineFonts.Add(fontsize, myfont);
                            }
                            SizeF size = Txt.Measure(myfont);

                            if (YLineOffset != 0)
                            {
                                // YLineOffset moves the line by that many label heights, so a
                                // value of 1 shifts it down by one text height.
                                rc.Y += size.Height * YLineOffset;
                            }
                            g.DrawLine(line, rc.Left, rc.Top, rc.Right, rc.Bottom);

                                float angle = 0f;
                                if (x1 == x2 || y1 == y2)
                                    angle = 0f;
                                else
                                {
                                    // The angle is the slope in radians from Math.Atan. Horizontal
                                    // and vertical lines use 0, so the label of a vertical line is
                                    // not turned.
                                    angle = Convert.ToSingle(Math.Atan((y2 - y1) / (x2 - x1)));
                                }
                                using (var brush = new SolidBrush(lineColor))
                                {
                                    // Each position places a box beside an endpoint or the middle
                                    // and turns it around the box corner nearest the line. For
                                    // example, RightAbove sits left of and above the right end and
                                    // turns around its bottom-right corner.
                                    switch (where)
                                    {
                                        case LineTextPosition.OnLeft:
                                            RectangleF rc1 = new RectangleF(rc.Left - size.Width, rc.Top - size.Height / 2, size.Width, size.Height);
                                            RotateAroundCorner(g, rc1, 5, angle);
                                            g.DrawString(Txt, myfont, brush, rc1, new StringFormat() { Alignment = System.Drawing.StringAlignment.Far });
                                            break;
                                        case LineTextPosition.OnRight:
                                            RectangleF rc2 = new RectangleF(rc.Right, rc.Bottom - size.Height / 2, size.Width, size.Height);
                                            RotateAroundCorner(g, rc2, 4, angle);
                                            g.DrawString(Txt, myfont, brush, rc2, new StringFormat() { Alignment = System.Drawing.StringAlignment.Near });
                                            break;
                                        case LineTextPosition.LeftAbove:
                                            RectangleF rc3 = new RectangleF(rc.Left, rc.Top - size.Height, size.Width, size.Height);
                                            RotateAroundCorner(g, rc3, 3, angle);
                                            g.DrawString(Txt, myfont, brush, rc3, new StringFormat() { Alignment = System.Drawing.StringAlignment.Near });
                                            break;
                                        case LineTextPosition.CenterAbove:
                                            RectangleF rc4 = new RectangleF(rc.Left + rc.Width / 2 - size.Width / 2, rc.Top + rc.Height / 2 - size.Height, size.Width, size.Height);
                                            RotateAroundCorner(g, rc4, 7, angle);
                                            g.DrawString(Txt, myfont, brush, rc4, new StringFormat() { Alignment = System.Drawing.StringAlignment.Near });
                                            break;
                                        case LineTextPosition.RightAbove:
                                            RectangleF rc5 = new RectangleF(rc.Right - size.Width, rc.Bottom - size.Height, size.Width, size.Height);
                                            RotateAroundCorner(g, rc5, 2, angle);
                                            g.DrawString(Txt, myfont, brush, rc5, new StringFormat() { Alignment = System.Drawing.StringAlignment.Far });
                                            break;
                                        case LineTextPosition.LeftBelow:
                                            RectangleF rc6 = new RectangleF(rc.Left, rc.Top, size.Width, size.Height);
                                            RotateAroundCorner(g, rc6, 0, angle);
                                            g.DrawString(Txt, myfont, brush, rc6, new StringFormat() { Alignment = System.Drawing.StringAlignment.Near });
                                            break;
                                        case LineTextPosition.CenterBelow:
                                            RectangleF rc7 = new RectangleF(rc.Left + rc.Width / 2 - size.Width / 2, rc.Top + rc.Height / 2, size.Width, size.Height);
                                            RotateAroundCorner(g, rc7, 6, angle);
                                            g.DrawString(Txt, myfont, brush, rc7, new StringFormat() { Alignment = System.Drawing.StringAlignment.Near });
                                            break;
                                        case LineTextPosition.RightBelow:
                                            RectangleF rc8 = new RectangleF(rc.Right - size.Width, rc.Bottom, size.Width, size.Height);
                                            RotateAroundCorner(g, rc8, 1, angle);
                                            g.DrawString(Txt, myfont, brush, rc8, new StringFormat() { Alignment = System.Drawing.StringAlignment.Far });
                                            break;
                                    }
                                    // The transform set by RotateAroundCorner is reset so that later drawing is
                                    // not rotated.
                                    g.Transform = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, 0, 0);
                                }
                        }
                    }
                }
                return new RectangleF();
            }

            /// <summary>
            /// Chooses a pivot on R: 0 to 3 are the top-left, top-right, bottom-right and
            /// bottom-left corners, 4 and 5 the left and right middles, and 6 and 7 the top and
            /// bottom centers. It passes the pivot and Angle to WinAPI.XFORM and sets the Graphics
            /// transform from its six elements.
            /// </summary>
            internal static void RotateAroundCorner(Graphics gr, RectangleF R, int WhichCorner, float Angle)
            {
                float xpos = 0;
                float ypos = 0;
                switch (WhichCorner)
                {
                    case 0: xpos = R.Left; ypos = R.Top; break;
                    case 1: xpos = R.Right; ypos = R.Top; break;
                    case 2: xpos = R.Right; ypos = R.Bottom; break;
                    case 3: xpos = R.Left; ypos = R.Bottom; break;
                    case 4: xpos = R.Left; ypos = R.Top + R.Height / 2; break;
                    case 5: xpos = R.Right; ypos = R.Top + R.Height / 2; break;
                    case 6: xpos = R.Left + R.Width / 2; ypos = R.Top; break;
                    case 7: xpos = R.Left + R.Width / 2; ypos = R.Bottom; break;

                }
                WinAPI.XFORM xs = new WinAPI.XFORM(xpos, ypos, Angle);

                gr.Transform = new System.Drawing.Drawing2D.Matrix(xs.eM11, xs.eM12, xs.eM21, xs.eM22, xs.eDx, xs.eDy);
            }



        }



        /// <summary>
        /// One candle's paintbar output: color, shape, size and optional Y values, plus the
        /// candle's high, low and number captured when it was set. Because it is a struct, the
        /// setters read it from PaintbarValues, change the copy and write it back.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        [MTNoAutoComplete]
        public struct PaintbarValue
        {
            PaintbarBase Parent;
            public double XPos;
            public double YPos;
            public double paintbarvalue;
            public MTColor PBColor;
            public PaintbarBase.PBShape Shape;
            public sbyte Size;
            public float High;
            public float Low;
            public int candlenum;
            public short plus;
            /// <summary>
            /// The second Y value, kept in paintbarvalue; SetYValue(y1, y2) and SetSpecialValue
            /// write the same field.
            /// </summary>
            public double YPos2 { get { return paintbarvalue; } set { paintbarvalue = value; } }
            public void SetPlus(short _plus)
            {
                plus = _plus;
            }
            /// <summary>
            /// Builds a search key for BinarySearch with PaintbarValueComparer, which compares XPos
            /// only; the remaining fields get empty markers such as -1 and double.MinValue.
            /// </summary>
            public PaintbarValue(double _xPos)
            {
                Parent = null;
                XPos = _xPos; YPos = 0; PBColor = new MTColor(); Shape = PBShape.Rectangle; Size = -1; High = -1f; Low = -1f; candlenum = -1; plus = 0; paintbarvalue = double.MinValue;
            }
            public PaintbarValue(PaintbarBase _parent, double _xPos, double _yPos, MTColor _color, PBShape _shape, int _size, float _high, float _low, int _candlenum)
            {
                Parent = _parent;
                XPos = _xPos; YPos = _yPos; PBColor = _color; Shape = _shape; Size = (sbyte)_size; High = _high; Low = _low; candlenum = _candlenum; plus = 0; paintbarvalue = double.MinValue;
            }

            public void PreClear()
            {
                YPos = 0; PBColor = new MTColor(); Shape = PBShape.Rectangle; Size = -1; High = -1f; Low = -1f; candlenum = -1; paintbarvalue = double.MinValue;
            }



            /// <summary>
            /// Draws this value's mark at its X position and returns the rectangle it covers. A
            /// YPos that is set puts the mark at that price instead of the placement Y;
            /// FastLine.SkipValue draws nothing; NaN keeps the placement Y. custShape overrides the
            /// stored shape unless it is Default.
            /// </summary>
            public RectangleF DrawValue(bool AlignOnTime, Graphics g, Rectangle CRect, int Y, float width, int usesize, int Transpare, ref Font font, PBShape custShape = PBShape.Default, bool AdjustWidth = false)
            {
                if (Parent == null || Parent.YAxis == null || Parent.XAxis == null) return new RectangleF();//does not happen but nevertheless
                if (Parent.HasCloud) return new RectangleF(); //when color is cloud, should not draw
                if (!double.IsNaN(YPos) && YPos != FastLine.SkipValue)
                {
                    Y = Parent.YAxis.CalcPosValue(YPos);
                }
                else if (YPos == FastLine.SkipValue)
                    return new RectangleF();
                int xcoord = Parent.XAxis.CalcXPosValue(XPos);
                Color c = GetMTColor(this.PBColor, Parent.ChartColors, Transpare);
                RectangleF ret = PaintbarBase.DrawPBShape(AlignOnTime, g, CRect, custShape == PaintbarBase.PBShape.Default ? Shape : custShape,
                    c, xcoord, Y, width, usesize, ref font, AdjustWidth: AdjustWidth, plus: plus);
                return ret;
            }

            /// <summary>
            /// Turns an MTColor into a drawable color. A plain color (code None) is returned as is,
            /// without Transpare; system codes take the chart's matching color; unknown codes give
            /// white. A null MTColor gives BlanchedAlmond, and a Transpare other than 255 replaces
            /// the alpha of every chart-derived color.
            /// </summary>
            public static Color GetMTColor(MTColor col, ChartColorsBase chartColors, int Transpare)
            {
                if (col == null) return Color.BlanchedAlmond;
                if (col.ColorCode == (int)SysColor.None) return col.GetColor();
                var cc = col.ColorCode;

                Color picked = Color.White;
                switch (cc)
                {
                    case (int)SysColor.Positive: picked = chartColors.Positive; break;
                    case (int)SysColor.Negative: picked = chartColors.Negative; break;
                    case (int)SysColor.VolumeUp: picked = chartColors.VolumeUp; break;
                    case (int)SysColor.VolumeDown: picked = chartColors.VolumeDown; break;
                    case (int)SysColor.Bid: picked = chartColors.Bid; break;
                    case (int)SysColor.Ask: picked = chartColors.Ask; break;
                    case (int)SysColor.Last: picked = chartColors.Last; break;
                    case (int)SysColor.ChartText: picked = chartColors.Text; break;
                    case (int)SysColor.Annotations: picked = chartColors.Annotations; break;
                    case (int)SysColor.Background: picked = chartColors.Back; break;
                    case (int)SysColor.Selected: picked = chartColors.Selected; break;
                }

                
                // Codes 1000 to 1999 and 2000 to 2999 index the main and separate indicator color
                // lists, wrapping at their length, so MainIndicator3 (1002) takes entry 2.
                if (cc >= 1000 && cc <= 1999)
                {
                    cc -= 1000;
                    picked = chartColors.DefMainChart[cc % chartColors.DefMainChart.Length];
                }

                if (cc >= 2000 && cc <= 2999)
                {
                    cc -= 2000;
                    picked = chartColors.DefSepChart[cc % chartColors.DefSepChart.Length];
                }

                if (Transpare != 255) picked = Color.FromArgb(Transpare, picked);
                return (picked);
            }
        }


        /// <summary>
        /// Orders by XPos only, the order in which PaintbarValues is kept and searched.
        /// </summary>
        public class PaintbarValueComparer : IComparer<PaintbarValue>
        {
            public int Compare(PaintbarValue left, PaintbarValue right)
            {
                return left.XPos.CompareTo(right.XPos);
            }
        }
        /// <summary>
        /// Orders candles by Timestamp, for time-based ValueSource searches.
        /// </summary>
        [MTNoAutoComplete]
        public class ChartCandleComparer : IComparer<ChartCandle>
        {
            public int Compare(ChartCandle x, ChartCandle y)
            {
                return x.Timestamp.CompareTo(y.Timestamp);
            }
        }
        /// <summary>
        /// Orders candles by OrigTimestamp, for CandleNumberFromDateTime.
        /// </summary>
        public class ChartCandleComparerForLine : IComparer<ChartCandle>
        {
            public int Compare(ChartCandle x, ChartCandle y)
            {
                return x.OrigTimestamp.CompareTo(y.OrigTimestamp);
            }
        }
        /// <summary>
        /// Orders candles by candle number, for ValueSource searches with a plain X.
        /// </summary>
        [MTNoAutoComplete]
        public class ChartCandleComparerNonTimeBased : IComparer<ChartCandle>
        {
            public int Compare(ChartCandle x, ChartCandle y)
            {
                return x.candlenum.CompareTo(y.candlenum);
            }
        }

        /// <summary>
        /// Style to draw line texts with
        /// </summary>
        public enum LineTextPosition : short
        {
            /// <summary>
            /// Values start at 1. SetLinesFromFile passes these values and names to the file reader
            /// and parses the names with Enum.Parse.
            /// </summary>
            OnLeft = 1,
            OnRight,
            LeftAbove,
            CenterAbove,
            RightAbove,
            LeftBelow,
            CenterBelow,
            RightBelow
        }

        /// <summary>
        /// The Description texts label the choices; DrawCustomAfterSeries decides each mark's
        /// position and size from the member.
        /// </summary>
        [MTNoAutoComplete]
        public enum PBPlacement
        {
            [Description("Candle Color")]
            CandleColor,
            [Description("Band on Top")]
            BandTop,
            [Description("Band in Middle")]
            BandMiddle,
            [Description("Band on Bottom")]
            BandBottom,
            [Description("Above Candle")]
            AboveCandle,
            [Description("Below Candle")]
            BelowCandle,
            [Description("Full Background")]
            FullBackgnd,
            [Description("Top 1/2 Backgroud")]
            HalfBackgndTop,
            [Description("Bottom 1/2 Background")]
            HalfBackgndBot,
            [Description("Top 1/3 Background")]
            ThirdBackgndTop,
            [Description("Middle 1/3 Background")]
            ThirdBackgndMid,
            [Description("Bottom 1/3 Background")]
            ThirdBackgndBot,
            [Description("Top 1/4 Background")]
            QuarterBackgndTop,
            [Description("Mid.Top 1/4 Background")]
            QuarterBackgndMidTop,
            [Description("Mid.Bottom 1/4 Background")]
            QuarterBackgndMidBot,
            [Description("Bottom 1/4 Background")]
            QuarterBackgndBot,
            [Description("Candle/Bar Background")]
            CandleBack,
        }

        /// <summary>
        /// Specifies the various display shapes the Paintbar can use when scans are run.
        /// </summary>
        public enum PBShape : byte
        {
            /// <summary>
            /// Several values are fixed because DrawPBShape depends on them: letters run from A =
            /// 200 to Z = 225 and digits from N0 = 226 to N9 = 235, and its range checks and
            /// character arithmetic need both runs to stay consecutive.
            /// </summary>
            [Description("Default")]
            Default = 0,
            // Rectangle
            [Description("Square")]
            Rectangle = 1,
            [Description("Square Hollow")]
            Rectangle_Hollow,
            // Circle
            [Description("Circle")]
            Circle,
            [Description("Circle Hollow")]
            Circle_Hollow,
            // Filled rectangle
            [Description("Fill")]
            Fill = 5,
            // Triangles pointing up
            [Description("Up Triangle")]
            TriangleUp = 7,
            [Description("Up Triangle Hollow")]
            TriangleUp_Hollow,
            // Triangles pointing down
            [Description("Down Triangle")]
            TriangleDown,
            [Description("Down Triangle Hollow")]
            TriangleDown_Hollow,
            // Diamond
            [Description("Diamond")]
            Diamond,
            [Description("Diamond Hollow")]
            Diamond_Hollow,
            //Star
            [Description("Star")]
            Star,
            [Description("Star Hollow")]
            Star_Hollow,
            // Arrows 33
            [Description("Arrow Up")]
            ArrowUp = 33,
            [Description("Arrow Up Hollow")]
            ArrowUp_Hollow,
            [Description("Arrow NE")]
            ArrowNE,
            [Description("Arrow NE Hollow")]
            ArrowNE_Hollow,
            [Description("Arrow Right")]
            ArrowRight,
            [Description("Arrow Right Hollow")]
            ArrowRight_Hollow,
            [Description("Arrow SE")]
            ArrowSE,
            [Description("Arrow SE Hollow")]
            ArrowSE_Hollow,
            [Description("Arrow Dn")]
            ArrowDn,
            [Description("Arrow Dn Hollow")]
            ArrowDn_Hollow,
            [Description("Arrow SW")]
            ArrowSW,
            [Description("Arrow SW Hollow")]
            ArrowSW_Hollow,
            [Description("Arrow Left")]
            ArrowLeft,
            [Description("Arrow Left Hollow")]
            ArrowLeft_Hollow,
            [Description("Arrow NW")]
            ArrowNW,
            [Description("Arrow NW Hollow")]
            ArrowNW_Hollow,

            // Letters A-Z
            [Description("Letter A")]
            A = 200,
            [Description("Letter B")]
            B,
            [Description("Letter C")]
            C,
            [Description("Letter D")]
            D,
            [Description("Letter E")]
            E,
            [Description("Letter F")]
            F,
            [Description("Letter G")]
            G,
            [Description("Letter H")]
            H,
            [Description("Letter I")]
            I,
            [Description("Letter J")]
            J,
            [Description("Letter K")]
            K,
            [Description("Letter L")]
            L,
            [Description("Letter M")]
            M,
            [Description("Letter N")]
            N,
            [Description("Letter O")]
            O,
            [Description("Letter P")]
            P,
            [Description("Letter Q")]
            Q,
            [Description("Letter R")]
            R,
            [Description("Letter S")]
            S,
            [Description("Letter T")]
            T,
            [Description("Letter U")]
            U,
            [Description("Letter V")]
            V,
            [Description("Letter W")]
            W,
            [Description("Letter X")]
            X,
            [Description("Letter Y")]
            Y,
            [Description("Letter Z")]
            Z,

            [Description("Number 0")]
            N0 = 226,
            [Description("Number 1")]
            N1,
            [Description("Number 2")]
            N2,
            [Description("Number 3")]
            N3,
            [Description("Number 4")]
            N4,
            [Description("Number 5")]
            N5,
            [Description("Number 6")]
            N6,
            [Description("Number 7")]
            N7,
            [Description("Number 8")]
            N8,
            [Description("Number 9")]
            N9,

            /// <summary>
            /// None is the largest byte value; GetShapeValue returns it when a candle has no dot.
            /// </summary>
            [Description("None")]
            None = 255,
            // Other spellings used by the program's files (aliases).
            Ignore = Default,
        }
        /// <summary>
        /// User is encouraged to use the short version for getting/setting colors (MTColor).
        /// Using other values of programming colors will default to White
        /// </summary>
        public enum SysColor : short
        {
            /// <summary>
            /// Codes 1 to 11 map to the chart's own colors in GetMTColor, codes from 1000 to
            /// main-chart indicator colors and codes from 2000 to separate-chart indicator colors.
            /// None (0) means the MTColor holds a plain color.
            /// </summary>
            Positive = 1,
            Negative = 2,
            VolumeUp = 3,
            VolumeDown = 4,
            Bid = 5,
            Ask = 6,
            Last = 7,
            ChartText = 8,
            Annotations = 9,
            Background = 10,
            Selected = 11,
            None = 0,

            MainIndicator1 = 1000,
            MainIndicator2,
            MainIndicator3,
            MainIndicator4,
            MainIndicator5,
            MainIndicator6,
            MainIndicator7,
            MainIndicator8,
            MainIndicator9,
            MainIndicator10,
            MainIndicator11,
            MainIndicator12,

            SepIndicator1 = 2000,
            SepIndicator2,
            SepIndicator3,
            SepIndicator4,
            SepIndicator5,
            SepIndicator6,
            SepIndicator7,
            SepIndicator8,
            SepIndicator9,
            SepIndicator10,
            SepIndicator11,
            SepIndicator12
        };



        /// <summary>
        /// X Position strategy to dock the Line End Point to
        /// </summary>
        public enum XPosition
        {
            /// <summary>
            /// Codes that PaintbarLine.Draw checks before treating X as a candle number or axis
            /// value.
            /// </summary>
            Right = -20,
            Left = -40,
            Center = -60
        }
        /// <summary>
        /// Y Position strategy to dock the Line End Point to
        /// </summary>
        public enum YPosition
        {
            /// <summary>
            /// Codes that Draw checks before converting a price to pixels, so a line at one of
            /// these exact prices is docked to the chart edge or middle instead.
            /// </summary>
            Top = -1234567,
            Bottom = 1234567,
            Middle = 765232
        }
        /// <summary>
        /// Has the same shape as GetAccountKeyFromAccountNumber, which is declared as a Func taking
        /// and returning a string.
        /// </summary>
        public delegate string GetAccountKeyFromAccountNumberDelegate(string AccountNumber);
        #endregion
    }
}
