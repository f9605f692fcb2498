/*
 * Extends the C1FlexGrid control with styling driven by a colour scheme, font scaling, text export
 * and key and mouse handling that the application's grids share. SetColorScheme is the central
 * path. It parses the scheme's style sheet into Styles, looks up or creates the named CellStyle
 * fields that this class and its callers paint with, and derives bold variants. It then sets the
 * row height from the font and re-applies any user font offset through FontSizeChange. The
 * highlight properties for full row, bid/ask and high/low only repoint those fields at styles that
 * already exist, so they show nothing useful until SetColorScheme has run. Failures in painting,
 * copying, selection moves and restyling are logged through MTError and not rethrown.
 */
using System;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.Win32;

using C1.Win.C1FlexGrid;
using C1.C1Preview;
using System.Collections.Generic;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RegWin;



namespace PRIRONOR {
    /// <summary>
    /// Among these members, only SetColorScheme marshals itself onto the UI thread with Invoke. The
    /// others touch Styles, Rows and Cols directly and expect to be called on the control's thread.
    /// CellUpdateLock is offered for callers that feed data into cells.
    /// </summary>
    public class BaseGrid : C1FlexGrid {
        /// <summary>
        /// Set by SetColorScheme from the applied scheme's ID. While it is null or blank,
        /// ColorSchemeID substitutes DEFAULTColorSchemeID and stores that value here.
        /// </summary>
        private string _colorSchemeID=null;

        /// <summary>
        /// Optional hook that ProcessCmdKey calls for every key after the base handling, passing
        /// the base result. Its return value is OR-ed into the result, so it can mark a key as
        /// handled but cannot turn a handled key back into an unhandled one.
        /// </summary>
        public CustProcessCmdKeyHandler CustProcessCmdKey;
    
        /// <summary>
        /// Public field, not a property. ColorSchemeID copies it into the backing field on its
        /// first read while no scheme is set, so changing it afterwards has no effect on
        /// ColorSchemeID.
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DEFAULTColorSchemeID = "Sunny"; //default color scheme to use if not set one explicitly...
        /// <summary>
        /// Assigned by SetColorScheme before the style sheet is parsed, and null until the first
        /// call with a non-null scheme. Setting it directly does not restyle the grid.
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ColorScheme CurrentColorScheme { get; set; }
        /// <summary>
        /// Read-only. The stored ID changes only through SetColorScheme, or through this getter
        /// filling in the default the first time it finds no ID.
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ColorSchemeID {
            get {
                if (string.IsNullOrWhiteSpace(_colorSchemeID)) {
                    _colorSchemeID = DEFAULTColorSchemeID;
                }
                return _colorSchemeID;
            }
        }
    
        private float _baseFontSize = 0.0f;
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float BaseFontSize {
            get {
                // Zero means the size has not been sampled yet, so the first read captures the
                // Normal style's current size. SetColorScheme overwrites it right after parsing a
                // new sheet. FontSizeChange therefore measures its offset from the scheme's
                // unscaled size and not from a size it has already scaled.
                if (_baseFontSize == 0.0f) {
                    _baseFontSize = this.Styles.Normal.GetFont( ).SizeInPoints;//C1FlexGrid.C1FlexGridExtensions.GetFont()
                }
                return _baseFontSize;
            }
            private set { _baseFontSize = value; }
        }
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float CurrentFontSize {
            // Read live on every access, unlike BaseFontSize. After FontSizeChange it shows the
            // scaled size, e.g. a 9pt base with an offset of +2 reads 11.
            get {
                return this.Styles.Normal.GetFont( ).SizeInPoints;//C1FlexGrid.C1FlexGridExtensions.GetFont()
            }
        }

        private bool _highlightFullRow = true;
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightFullRow {
            get { return _highlightFullRow; }
            // Acts only when the value actually changes, so setting the same value does not
            // trigger a repaint.
            set {
                if (_highlightFullRow != value) {
                    _setHighlightFullRow(value);
                }
            }
        }
        /// <summary>
        /// The flag is stored before the null check. If the scheme styles are not loaded yet, the
        /// choice is still kept, and SetColorScheme applies it later through
        /// _setHighlightFullRow(_highlightFullRow). Styles.Highlight is cleared before the merge so
        /// the previous choice's settings do not stay underneath the new one.
        /// </summary>
        private void _setHighlightFullRow(bool newValue) {
            _highlightFullRow = newValue;
            if (StyleHighlightFullRow == null || StyleHighlightHeaderOnly == null) return;
            this.Styles.Highlight.Clear();
            this.Styles.Highlight.MergeWith(newValue ? StyleHighlightFullRow : StyleHighlightHeaderOnly);

            this.Invalidate();
        }
        /// <summary>
        /// Takes effect when SetColorScheme next builds StyleSubTotal. When true, StyleSubTotal is
        /// merged from the fixed-cell style; when false, from the built-in Subtotal1 style.
        /// Changing it alone does not restyle the grid.
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SubTotalsAsSymbols { get; set; }
        /// <summary>
        /// Takes effect when SetColorScheme next builds StyleTotal and StyleSubTotal, which then
        /// get a bold font added if theirs is not already bold.
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool BoldSubTotals { get; set; }
        /// <summary>
        /// Null means no explicit choice has been made, so the getter follows the application-wide
        /// MTSettings.GRID_StripeRows.
        /// </summary>
        private bool? _stripeRows = null;
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool StripeRows {
            get {
                // Read by SetColorScheme, where false empties the built-in Alternate style after a
                // copy is saved in StyleAlternate. Setting it later does not restripe the grid
                // until the scheme is applied again.
                if (!_stripeRows.HasValue) return
                            MTSettings.GRID_StripeRows;
                               else
                            return _stripeRows.Value;
            }
            set { _stripeRows = value; }
        }
       [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int RowHeight {
            get { return this.Rows.DefaultSize; }
            // Wraps Rows.DefaultSize. An equal value returns early, so RowHeightChanged is raised
            // only for a real change.
            set {
                if (this.Rows.DefaultSize == value) return;

                // Taken under CellUpdateLock so the resize does not interleave with cell updates
                // that hold the same lock.
                lock (CellUpdateLock) { this.Rows.DefaultSize = value; }

                OnRowHeightChanged();
            }
        }

        public event EventHandler RowHeightChanged;
        public virtual void OnRowHeightChanged() {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = RowHeightChanged;
            if (handler != null)
                handler( this, EventArgs.Empty );
        }

       /// <summary>
       /// Pixels added to the measured height of "W" whenever SetColorScheme or FontSizeChange
       /// computes RowHeight. For example, a 14-pixel glyph height gives a RowHeight of 18.
       /// Changing this value does not resize rows by itself.
       /// </summary>
       private int _rowVerticalPadding = 4;
       [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int RowVerticalPadding {
            get { return _rowVerticalPadding; }
            set { _rowVerticalPadding = value; }
        }
        
        

       /// <summary>
       /// Defaults of true and false select the border styles for bid/ask changes until the
       /// properties are changed.
       /// </summary>
       private bool _highlightBidAskChanges = true;
       private bool _highlightSolidBidAsk = false;
       [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightBidAskChanges {
            get { return _highlightBidAskChanges; }
            // Reapplies the styles only when the flag changes. The current solid choice is passed
            // along with it.
            set {
                if (_highlightBidAskChanges != value) {
                    _highlightBidAskChanges = value;
                    _setHighlightBidAsk( _highlightBidAskChanges, _highlightSolidBidAsk );
                }
            }
        }
       [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightSolidBidAsk {
            get { return _highlightSolidBidAsk; }
            set {
                // Unlike the other highlight setters, this one reapplies the styles on every
                // assignment, even when the value is unchanged.
                _highlightSolidBidAsk = value;
                _setHighlightBidAsk( _highlightBidAskChanges, _highlightSolidBidAsk );
            }
        }
        /// <summary>
        /// Call when highlighting BIDASK value via Styles
        /// </summary>
        private void _setHighlightBidAsk(bool highlight, bool solid) {
            // Picks which shared style the bid/ask fields point at. Off gives StyleEmpty, on and
            // solid gives the fill styles, and on and not solid gives the border styles. For
            // example, highlight=true and solid=false sets StyleBidAskLo to StyleNegativeBorder.
            // The Hi/Lo fields are references to those shared styles, while each bold variant is
            // its own named style that is reused by name.
            StyleBidAskLo = highlight ? (solid ? StyleNegativeFill : StyleNegativeBorder) : StyleEmpty;
            StyleBidAskHi = highlight ? (solid ? StylePositiveFill : StylePositiveBorder) : StyleEmpty;

            // Null only while the source style has not been loaded. The bold variant is then left
            // as it was.
            if (StyleBidAskHi != null) {
                // The existing named style is reused instead of added again, keeping one entry per
                // name across repeated calls. Clear removes the previous merge so that a switch
                // between fill and border keeps nothing from the old source.
                if (this.Styles.Contains( "StyleBidAskHiBold" )) {
                    StyleBidAskHiBold = this.Styles["StyleBidAskHiBold"];
                    StyleBidAskHiBold.Clear( );
                } else
                    this.StyleBidAskHiBold = this.Styles.Add( "StyleBidAskHiBold" );

                StyleBidAskHiBold.MergeWith( StyleBidAskHi );

                // Builds a bold font from the merged style's font, so the variant differs from its
                // source only in weight.
                StyleBidAskHiBold.Font = Paintbox.Font( StyleBidAskHiBold.Font, FontStyle.Bold );
            }
            if (StyleBidAskLo != null) {
                if (this.Styles.Contains( "StyleBidAskLoBold" )) {
                    StyleBidAskLoBold = this.Styles["StyleBidAskLoBold"];
                    StyleBidAskLoBold.Clear( );
                } else
                    this.StyleBidAskLoBold = this.Styles.Add( "StyleBidAskLoBold" );

                StyleBidAskLoBold.MergeWith( StyleBidAskLo );

                StyleBidAskLoBold.Font = Paintbox.Font( StyleBidAskLoBold.Font, FontStyle.Bold );
            }

            // Repaints so cells pick up the repointed styles.
            Invalidate( );
        }

        /// <summary>
        /// Default choice for the last-price high/low highlight: enabled, using border styles, not
        /// fills.
        /// </summary>
        private bool _highlightHighLow = true;
        private bool _highlightSolidHighLow = false;
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightHighLow {
            get { return _highlightHighLow; }
            // Reapplies the styles only when the flag changes, passing the current solid choice.
            set {
                if (_highlightHighLow != value) {
                    _highlightHighLow = value;
                    _setHighlightHighLow( _highlightHighLow, _highlightSolidHighLow );
                }
            }
        }



        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HighlightSolidHighLow {
            get { return _highlightSolidHighLow; }
            set {
                // Reapplies the styles only when the flag changes, passing the current on/off
                // choice.
                if (_highlightSolidHighLow != value) {
                    _highlightSolidHighLow = value;
                    _setHighlightHighLow( _highlightHighLow, _highlightSolidHighLow );
                }
            }
        }
        /// <summary>
        /// Call when highlighting HIGHLOW value via Styles
        /// </summary>
        private void _setHighlightHighLow(bool highlight, bool solid) {
            // Makes the same three-way choice as _setHighlightBidAsk, but for the last-price
            // high/low fields and their StyleLastHiBold/StyleLastLoBold variants. For example,
            // highlight=true and solid=true points StyleLastHi at StylePositiveFill.
            StyleLastLo = highlight ? (solid ? StyleNegativeFill : StyleNegativeBorder) : StyleEmpty;
            StyleLastHi = highlight ? (solid ? StylePositiveFill : StylePositiveBorder) : StyleEmpty;

            if (StyleLastHi != null) {
                if (this.Styles.Contains( "StyleLastHiBold" )) {
                    StyleLastHiBold = this.Styles["StyleLastHiBold"];
                    StyleLastHiBold.Clear( );
                } else
                    this.StyleLastHiBold = this.Styles.Add( "StyleLastHiBold" );

                StyleLastHiBold.MergeWith( StyleLastHi );

                StyleLastHiBold.Font = Paintbox.Font( StyleLastHiBold.Font, FontStyle.Bold );
            }
            if (StyleLastLo != null) {
                if (this.Styles.Contains( "StyleLastLoBold" )) {
                    StyleLastLoBold = this.Styles["StyleLastLoBold"];
                    StyleLastLoBold.Clear( );
                } else
                    this.StyleLastLoBold = this.Styles.Add( "StyleLastLoBold" );

                StyleLastLoBold.MergeWith( StyleLastLo );

                StyleLastLoBold.Font = Paintbox.Font( StyleLastLoBold.Font, FontStyle.Bold );
            }

            Invalidate( );
        }
        
      
        
        /// <summary>
        /// Every field below is reassigned by SetColorScheme and is null before it first runs.
        /// Because several fields can refer to one CellStyle object, changing a style through one
        /// field changes it for every other field pointing at it.
        /// </summary>
        public CellStyle StyleEmpty = null;              //StyleLastHi, StyleLastLo, StyleBidAskHi and StyleBidAskLo may not be separate styles...
        public CellStyle StyleLastHi = null;
        public CellStyle StyleLastLo = null;
        public CellStyle StyleLastHiBold = null;
        public CellStyle StyleLastLoBold = null;
        public CellStyle StyleBidAskHi = null;
        public CellStyle StyleBidAskLo = null;
        public CellStyle StyleBidAskHiBold = null;
        public CellStyle StyleBidAskLoBold = null;

        /// <summary>
        /// Looked up by name from the scheme's sheet. Any that are missing are replaced with
        /// StyleEmpty.
        /// </summary>
        public CellStyle StyleNegativeBorder = null;
        public CellStyle StylePositiveBorder = null;
        /// <summary>
        /// Base styles for value colouring. Each has a bold companion below that SetColorScheme
        /// rebuilds from it.
        /// </summary>
        public CellStyle styleNegativeValue = null;
        public CellStyle stylePositiveValue = null;
        public CellStyle styleNegativeValueBold = null;
        public CellStyle stylePositiveValueBold = null;
        public CellStyle StyleNegativeHighlightValue = null;
        public CellStyle StylePositiveHighlightValue = null;
        public CellStyle StyleNegativeHighlightValueBold = null;
        public CellStyle StylePositiveHighlightValueBold = null;
        public CellStyle StyleNegativeFill = null;
        public CellStyle StylePositiveFill = null;
        public CellStyle StyleNegativeFillBold = null;
        public CellStyle StylePositiveFillBold = null;
        public CellStyle StyleHighlightFullRow = null;//a style which highlights whole row left to right
        public CellStyle StyleHighlightHeaderOnly = null;//a style which highlights fixed cols
        /// <summary>
        /// Holds a copy of the sheet's Alternate style, so the scheme's stripe settings are kept
        /// even when StripeRows empties the built-in Alternate style.
        /// </summary>
        public CellStyle StyleAlternate = null;
        public CellStyle StyleFixed = null;
        /// <summary>
        /// TOTAL and SUBTOTAL are added fresh on each scheme load and merged from the built-in
        /// subtotal styles.
        /// </summary>
        public CellStyle StyleTotal = null;
        public CellStyle StyleSubTotal = null;
        public CellStyle StyleSubRow = null;
        /// <summary>
        /// Combine SubRow with the positive or negative border style. Each part is merged only if
        /// the sheet defines it.
        /// </summary>
        public CellStyle StyleSubRowPositive = null;
        public CellStyle StyleSubRowNegative = null;
        public CellStyle StyleLastPriceRangeFore = null;
        /// <summary>
        /// Not part of the style sheet; copied from the ColorScheme's colour properties near the
        /// end of SetColorScheme.
        /// </summary>
        public Brush LastPriceRangeLowBrush = null;
        public Brush LastPriceRangeHighBrush = null;
        public Color DownTickFill = Color.Empty;
        public Color UpTickFill = Color.Empty;                   
        public Color DownTickOutline = Color.Empty;
        public Color UpTickOutline = Color.Empty;//DownTickOutline=Color.rgb(232,114,137); UpTickOutline=Color.rgb(147,192,94); DownTickFill=Color.rgb(255,189,214); UpTickFill=Color.rgb(206,239,189);

        /// <summary>
        /// RowHeight's setter takes this lock too, so holding it while updating cells also delays
        /// any row-height change.
        /// </summary>
        public readonly Object CellUpdateLock = new Object( );//user (implementer) may use if they desire to sync data into grid

        /// <summary>
        /// When true, OnPaint returns before the base paint, so the grid's content is not drawn
        /// until the flag is cleared and the control repaints.
        /// </summary>
        public bool IgnorePaint = false;

        /// <summary>
        /// True while the context-menu key is being processed
        /// </summary>
        [Browsable(false), Localizable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InRightClickMenu { get; set; }

        /// <summary>
        /// The constructor only turns off dragging. All style fields stay null until SetColorScheme
        /// is called.
        /// </summary>
        public BaseGrid() {
            this.AllowDragging = AllowDraggingEnum.None;
        }
        public BaseGrid(string runtimeKey) : this() { // the runtime licence key is not needed by the grid here

        }

        /// <summary>
        /// if the color scheme is not found, it uses MTSettings.CurrentColors.
        /// </summary>
        /// <param name="colorSchemeID"></param>
        public void SetColorScheme(string colorSchemeID) {
            // A null result from the application's scheme collection falls back to
            // MTSettings.CurrentColors, so the grid still gets a scheme.
            ColorScheme cc = MTSettings.CurrentApp.ColorSchemes[colorSchemeID];//moved from ctor; just like the SliderColorChooser, grid should get color scheme from settings ...
            if (cc == null) {
                // it is still possible for the control not opened by an application which sets correct
                // colorSchemes... although i don't know why it exists... some control maybe...
                cc = MTSettings.CurrentColors;
            }
            SetColorScheme( cc );
        }
        /// <summary>
        /// Rebuilds every grid style from the scheme, in a fixed order. It parses the sheet,
        /// captures the base font size, looks up or adds the named styles and sets the row height.
        /// It then sets the glyphs, brushes and tick colours, applies the highlight choices and
        /// bold variants, reapplies the font offset and raises ColorSchemeChanged. Later steps read
        /// fields set by earlier ones, so reordering them can leave styles null or merged from
        /// stale sources.
        /// </summary>
        public void SetColorScheme(ColorScheme newColors) {
            // A disposed control is left alone. A null scheme is ignored without changing
            // CurrentColorScheme.
            if (IsDisposed) return;
            try {
                if ((newColors==null)) return;
                if (InvokeRequired) {
                    // A blocking Invoke reruns the whole method on the UI thread, then this call
                    // returns. If the owning thread is gone, Invoke can throw
                    // InvalidAsynchronousStateException, which the first catch logs.
                    Invoke(new Action(() => { SetColorScheme(newColors); })); //http://stackoverflow.com/a/19879691/2648022
                    return;
                }
                if (Styles == null) return;

                // Stored before the sheet is parsed, so ColorSchemeID reports the new scheme even
                // if a later step throws and is logged.
                CurrentColorScheme = newColors;
                _colorSchemeID = CurrentColorScheme.ID;

                //1. build and load style sheet
                string stylesheet = CurrentColorScheme.GridStyles;
                // Clearing first makes the parsed sheet replace the previous scheme instead of
                // layering over it. That is why every named style field below is assigned again on
                // each call.
                Styles.Clear( );
                Styles.ParseString( stylesheet );

                //2. track any font size change
                Font normal = Styles.Normal.GetFont( );
                // Resets the base for FontSizeChange to the size this sheet defines. The same font
                // is also used for the row height: the measured height of "W" is truncated to int
                // and RowVerticalPadding is added, e.g. 14.6 becomes 14, plus 4 gives 18.
                BaseFontSize = normal.SizeInPoints;

                //3. add other styles
                StyleAlternate = Styles.Add( "SavedAlternative" );
                // A separate copy of the Fixed style, so later merges into styleFixed and
                // StyleSubTotal do not alter the header cells.
                StyleFixed = Styles.Add( "styleFixed" );
                StyleFixed.MergeWith( Styles.Fixed );

                // A style with nothing set. It stands in for any missing key style and for
                // highlights that are turned off, so those fields can be applied without null
                // checks.
                StyleEmpty = Styles.Add( "Empty" );
                // Indexer lookups give null when the sheet lacks the name. The code below checks
                // for this before merging and replaces the nulls afterwards.
                StyleNegativeBorder = Styles["NegativeBorder"];
                StylePositiveBorder = Styles["PositiveBorder"];
                
                StyleSubRow = Styles["SubRow"];
                // Each merge is skipped when its source is missing, so a sub-row variant can end
                // up with only SubRow, only the border, or neither.
                StyleSubRowPositive = Styles.Add("StyleSubRowPositive");
                if (StyleSubRow != null) StyleSubRowPositive.MergeWith(StyleSubRow);
                if (StylePositiveBorder != null) StyleSubRowPositive.MergeWith(StylePositiveBorder);
                StyleSubRowNegative = Styles.Add("SubRowNegative");
                if (StyleSubRow != null) StyleSubRowNegative.MergeWith(StyleSubRow);
                if (StyleNegativeBorder != null) StyleSubRowNegative.MergeWith(StyleNegativeBorder);
                styleNegativeValue = Styles["NegativeValue"];
                stylePositiveValue = Styles["PositiveValue"];
                StyleNegativeHighlightValue = Styles["NegativeHighlightValue"];
                StylePositiveHighlightValue = Styles["PositiveHighlightValue"];
                StyleNegativeFill = Styles["NegativeFill"];
                StylePositiveFill = Styles["PositiveFill"];
                StyleHighlightFullRow = Styles["HighlightFullRow"];
                StyleHighlightHeaderOnly = Styles["HighlightHeaderOnly"];
                StyleLastPriceRangeFore = Styles["LastPriceRangeText"];

                StyleTotal = Styles.Add("TOTAL");
                StyleSubTotal = Styles.Add("SUBTOTAL");
                // TOTAL copies the built-in Subtotal0 style. SUBTOTAL copies either the fixed-cell
                // look or Subtotal1, depending on SubTotalsAsSymbols.
                StyleTotal.MergeWith(Styles[C1.Win.C1FlexGrid.CellStyleEnum.Subtotal0]);
                if (SubTotalsAsSymbols) StyleSubTotal.MergeWith(StyleFixed);
                else StyleSubTotal.MergeWith(Styles[CellStyleEnum.Subtotal1]);
                if (BoldSubTotals) {
                    // Bold is OR-ed into the existing style, so italic or underline flags survive.
                    // It is added only when the font is not already bold.
                    if (!StyleTotal.IsBold( )) StyleTotal.Font = Paintbox.Font( StyleTotal.Font, StyleTotal.Font.Style | FontStyle.Bold );
                    if (!StyleSubTotal.IsBold( )) StyleSubTotal.Font = Paintbox.Font( StyleSubTotal.Font, StyleSubTotal.Font.Style | FontStyle.Bold );
                }

                // confirm we have all key styles found
                if (!(StyleNegativeBorder != null && StylePositiveBorder != null &&
                    styleNegativeValue != null && stylePositiveValue != null &&
                    StyleNegativeHighlightValue != null && StylePositiveHighlightValue != null &&
                    StyleNegativeFill != null && StylePositiveFill != null &&
                    StyleHighlightFullRow != null && StyleHighlightHeaderOnly != null &&
                    StyleLastPriceRangeFore != null
                   )) {
                    //this doesn't work for ColorSchemeID = "None" - doesn't even use gridAttr definition to setup stylesheet!!!
                    StyleNegativeBorder = StyleNegativeBorder ?? StyleEmpty;//29/05/14 - have null cell styles...
                    StylePositiveBorder = StylePositiveBorder ?? StyleEmpty;
                    styleNegativeValue = styleNegativeValue ?? StyleEmpty;
                    stylePositiveValue = stylePositiveValue ?? StyleEmpty;
                    StyleNegativeHighlightValue = StyleNegativeHighlightValue ?? StyleEmpty;
                    StylePositiveHighlightValue = StylePositiveHighlightValue ?? StyleEmpty;
                    StyleNegativeFill = StyleNegativeFill ?? StyleEmpty;
                    StylePositiveFill = StylePositiveFill ?? StyleEmpty;
                    StyleLastPriceRangeFore = StyleLastPriceRangeFore ?? StyleEmpty;
                    StyleHighlightFullRow = StyleHighlightFullRow ?? StyleEmpty;
                    StyleHighlightHeaderOnly = StyleHighlightHeaderOnly ?? StyleEmpty;

                    // Where the eleven key styles were missing, they now point at StyleEmpty, so
                    // later steps in this method get no nulls from them. The gap is logged once,
                    // naming the parent, and the rebuild carries on.
                    MTError.AddError( MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                        String.Format( "BaseGrid - is missing some style definitions. Form: {0}", Parent ), details: "STYLES" );
                }

                //4. set base row height
                RowHeight = (int)("W".Measure( normal ).Height) + RowVerticalPadding;//27/7/12 - change to use padding, but still consider it base height

                //5. don't hardcode glyphs!!!
                if (CurrentColorScheme.SortArrow != Color.Empty) {
                    // Sort arrows are drawn in the scheme's arrow colour. When that colour is
                    // Color.Empty, the grid's current glyphs stay as they are.
                    Image upImage = MTUtil.GetSortArrow( CurrentColorScheme.SortArrow, true, false );
                    Image dnImage = MTUtil.GetSortArrow( CurrentColorScheme.SortArrow, false, false );
                    
                    // Since the image of sort glyph used in FlexGrid FlexDataSource mode is img.Clone()
                    //   set of a img created from Ribbon form. We need to lock before cloning it by creating
                    //   another FlexGrid instance (ResetGridGlyphs()) ...
                    lock (MTRibbonForm.FlexGridGlyphsLock) {
                        Glyphs[GlyphEnum.Ascending] = upImage;
                        Glyphs[GlyphEnum.Descending] = dnImage;
                    }
                }

                //6. There is no style for these - so parse now
                LastPriceRangeLowBrush = Paintbox.SolidBrush( CurrentColorScheme.LastPriceRangeLow );
                // Brushes and tick colours are copied from the scheme, so they follow a scheme
                // change only when this method runs again.
                LastPriceRangeHighBrush = Paintbox.SolidBrush( CurrentColorScheme.LastPriceRangeHigh );
                DownTickFill = CurrentColorScheme.DownTickFill;
                UpTickFill = CurrentColorScheme.UpTickFill;
                DownTickOutline = CurrentColorScheme.DownTickOutline;
                UpTickOutline = CurrentColorScheme.UpTickOutline;

                // set default highlight HighLow styles
                StyleLastLo = StyleNegativeFill;
                StyleLastHi = StylePositiveFill;

                // set default highlight BidAsk values
                StyleBidAskLo = HighlightBidAskChanges ? StyleNegativeBorder : StyleEmpty;
                // Like the high/low defaults, these are replaced shortly after by
                // _setHighlightBidAsk, which also takes HighlightSolidBidAsk into account.
                StyleBidAskHi = HighlightBidAskChanges ? StylePositiveBorder : StyleEmpty;

                //7. AND 8.
                StyleAlternate.Clear( );
                // The copy is taken before StripeRows=false empties the built-in Alternate style,
                // so the stripe settings are not lost.
                StyleAlternate.MergeWith( Styles.Alternate );
                if (!StripeRows) {
                    Styles.Alternate.Clear( );
                }

                //8. Apply default high/low highlite and sellbuy highlight property settings
                _setHighlightHighLow( HighlightHighLow, HighlightSolidHighLow );
                _setHighlightBidAsk( HighlightBidAskChanges, HighlightSolidBidAsk );
                _setHighlightFullRow( _highlightFullRow );

                // Bold venersions of selected styles
                styleNegativeValueBold = Styles.Add( "styleNegativeValueBold" );
                // Each bold variant is added under its own name, merged from its base and then
                // given a bold font. The bases cannot be null here because of the fallback above,
                // so an empty base yields a variant that sets only a bold font.
                styleNegativeValueBold.MergeWith( styleNegativeValue );
                styleNegativeValueBold.Font = Paintbox.Font( styleNegativeValueBold.Font, FontStyle.Bold );

                stylePositiveValueBold = Styles.Add( "stylePositiveValueBold" );
                stylePositiveValueBold.MergeWith( stylePositiveValue );
                stylePositiveValueBold.Font = Paintbox.Font( stylePositiveValueBold.Font, FontStyle.Bold );

                StyleNegativeHighlightValueBold = Styles.Add( "StyleNegativeHighlightValueBold" );
                StyleNegativeHighlightValueBold.MergeWith( StyleNegativeHighlightValue );
                StyleNegativeHighlightValueBold.Font = Paintbox.Font( StyleNegativeHighlightValueBold.Font, FontStyle.Bold );

                StylePositiveHighlightValueBold = Styles.Add( "StylePositiveHighlightValueBold" );
                StylePositiveHighlightValueBold.MergeWith( StylePositiveHighlightValue );
                StylePositiveHighlightValueBold.Font = Paintbox.Font( StylePositiveHighlightValueBold.Font, FontStyle.Bold );

                StyleNegativeFillBold = Styles.Add( "StyleNegativeFillBold" );
                StyleNegativeFillBold.MergeWith( StyleNegativeFill );
                StyleNegativeFillBold.Font = Paintbox.Font( StyleNegativeFillBold.Font, FontStyle.Bold );

                StylePositiveFillBold = Styles.Add( "StylePositiveFillBold" );
                StylePositiveFillBold.MergeWith( StylePositiveFill );
                StylePositiveFillBold.Font = Paintbox.Font( StylePositiveFillBold.Font, FontStyle.Bold );
                
                //9. If applicable, font size has been altered by user, override change
                if (FontSizeOffset != 0.0f) FontSizeChange( FontSizeOffset );
                
                // Runs after every style is built. The FontSizeChange just before it reapplies the
                // user's offset, because parsing the sheet restored the scheme's own sizes.
                MTRibbonForm.ResetGridGlyphs( this );

                // fire event after completing grid style sheet setup...
                OnColorSchemeChanged(new ValueChangedEventArgs<string>(ValueChangeType.ValueChanged, CurrentColorScheme.ID));
            } catch (InvalidAsynchronousStateException iaex) {
                // Catch Missing Main Form - common error while we use BaseUserControl in UserControls...
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log,
                    null, null, iaex
                );
            } catch (Exception ex) {
                // Any other failure is logged and not rethrown. In that case ColorSchemeChanged is
                // not raised, and the caller gets no signal.
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log,
                    null, null, ex
                );
            }
        }
        public void ResetColumnFonts(Font value) {
            for (int i = 0; i < Cols.Count; i++) {
                // Only columns whose style already defines a font get the new one. Columns that
                // inherit their font keep following the Normal style.
                if (Cols[i].Style.IsFontDefined()) {
                    Cols[i].Style.Font = value;
                }
            }
        }
        public void SetSelectedRows(int rowIndex) {
            // Every row, fixed ones included, is deselected first. A negative rowIndex leaves
            // nothing selected, and any other value must be below Rows.Count.
            foreach (C1.Win.C1FlexGrid.Row row in this.Rows) { row.Selected = false; }
            if (rowIndex >= 0) { this.Rows[rowIndex].Selected = true; }
        }
        
        /// <summary>
        /// Amount by which we are changing the font - incremented via FontSizeChanged
        /// </summary>
        public float FontSizeOffset { get ; private set ; }
        /// <summary>
        /// Change by how much via styles specified
        /// </summary>
        /// <param name="ChangeAmount"></param>
        /// <returns>how much it was changed - may be different to what was given if it exceeds max or min value</returns>
        public float FontSizeChange(float ChangeAmount) {
            //using amount chnaged to find all styles with font and change accordingly...
            float newSize = ChangeAmount+BaseFontSize;
            // ChangeAmount is an absolute offset from BaseFontSize, not a step, so calling this
            // twice with +2 leaves the font at base+2. If the target falls outside 5–40pt, nothing
            // changes and the previous offset is returned; e.g. a 9pt base with +35 gives 44 and
            // is rejected.
            if (newSize < 5f || newSize > 40f) return FontSizeOffset; //don't change anything
            // Normal's size before this change. Every other style keeps its distance from it. For
            // example, with Normal at 9, a style at 11 and an offset of +2, Normal becomes 11 and
            // that style becomes 9+2+(11−9)=13.
            float original = this.Styles.Normal.Font.SizeInPoints;
            // Recorded before any style changes. SetColorScheme passes it back in after a new
            // sheet resets the sizes.
            FontSizeOffset = ChangeAmount;

            newSize = Math.Max(5f, newSize);//limit to no less than 5pt
            newSize = Math.Min(40f, newSize);//limit to no more than 40pt
            ChangeAmount = newSize - BaseFontSize;//figure out change amount after limiting it change - this is only used as a return value
            System.Diagnostics.Debug.WriteLine("Change Amount:{0} New Size:{1}", ChangeAmount, newSize);

            //set the row height based on new value
            float vpad = RowVerticalPadding;
            this.Styles.Normal.Font = Paintbox.Font( this.Styles.Normal.Font.Name, newSize, this.Styles.Normal.Font.Style );

            float newWidth = 0f;
            // The row height follows the new Normal font the same way as in SetColorScheme: the
            // height of "W" plus padding, truncated to int.
            newWidth = "W".Measure( this.Styles.Normal.Font ).Height;
            RowHeight = (int)(newWidth + vpad);

            // Names of the styles resized in the first loop. A column whose style has one of these
            // names is not resized a second time from its already changed size.
            var skipStyles = new List<string>( );
            int cnt = this.Styles.Count;
            // The count is read once. The loop replaces fonts but adds no styles, so the count
            // stays valid. Normal is skipped because it was resized above and serves as the
            // reference size.
            for (int x = 0; x < cnt; x++) {
                if (this.Styles[x].IsFontDefined()) {
                    if (this.Styles[x].Name != "Normal") {
                        float ADJUST = (this.Styles[x].Font.SizeInPoints - original);
                        // Floored at 5pt but not capped, so a style larger than Normal can go
                        // above 40pt.
                        newSize = Math.Max( 5, FontSizeOffset + BaseFontSize + ADJUST );
                        this.Styles[x].Font = Paintbox.Font( this.Styles[x].Font.Name, newSize, this.Styles[x].Font.Style );
                        skipStyles.Add( this.Styles[x].Name );
                    } else
                        System.Diagnostics.Debug.WriteLine( "ADJUST NORMAL STYLE Font=" + this.Styles[x].Font );
                }
            }
            for (int x = 0; x < Cols.Count; x++) {//it seems t set font in col style does not trigger column width calc, so don't use
                // Unnamed column styles always qualify. Named ones qualify only when the style
                // loop above did not handle that name.
                if (this.Cols[x].Style.IsFontDefined()
                    && (String.IsNullOrWhiteSpace( Cols[x].Style.Name ) || !skipStyles.Contains( Cols[x].Style.Name ))) {//skip reset of font based off style; prevent 'double' font changes - like CumulativeTicks
                    float ADJUST = (this.Cols[x].Style.Font.SizeInPoints - original);
                    newSize = Math.Max( 5, FontSizeOffset + BaseFontSize + ADJUST );
                    this.Cols[x].Style.Font = Paintbox.Font( this.Cols[x].Style.Font.Name, newSize, this.Cols[x].Style.Font.Style );
                }
            }

            this.Invalidate( );//re-draw

            // Returns newSize − BaseFontSize. After the range check this equals the amount
            // requested.
            return ChangeAmount;
        }
        /// <summary>
        /// Writes one Debug trace block, framed by START and END lines that name logEntry and the
        /// owning form. It lists every style that defines a font, then every column style with a
        /// font. ShowIgnored also lists styles without one. Debug.WriteLine emits output only in
        /// builds that define DEBUG.
        /// </summary>
        public void DEBUG_LogAllStyleFonts(string logEntry=null, bool ShowIgnored=false) {
            StringBuilder fonts = new StringBuilder();
            var ff = this.FindForm();//DEBUG
            fonts.AppendFormat("SHOW ALL FONTS START for: {0} : {1}", logEntry, (ff==null) ? "" : ff.Name );
            fonts.AppendLine();
            int cnt = Styles.Count;
            for (int x = 0; x < cnt; x++) {
                if (this.Styles[x].IsFontDefined()) {
                    fonts.AppendFormat("Style: {0}, Bold={1} Font: {2}", this.Styles[x].Name, this.Styles[x].Font.Bold, this.Styles[x].Font );
                    fonts.AppendLine();
                } else {
                    if (ShowIgnored) {
                        fonts.AppendFormat(String.Format("Style IGNORED {0}", this.Styles[x].Name));
                        fonts.AppendLine();
                    }
                }
            }
            for (int x = 0; x < Cols.Count; x++) {
                if (this.Cols[x].Style.IsFontDefined()) {
                    fonts.AppendFormat("COL Style for Col {3} Style: {0}, Bold={1} Font: {2}", this.Cols[x].Style.Name, this.Cols[x].Style.Font.Bold, this.Cols[x].Style.Font, this.Cols[x].Name );
                    fonts.AppendLine();
                }
            }

            fonts.AppendFormat("SHOW ALL FONTS END for: {0} : {1}", logEntry, (ff==null) ? "" : ff.Name );
            fonts.AppendLine();
            Debug.WriteLine(fonts.ToString());
        }
        
        public Image GetHiddenCellImage(int row, int col, string value = null) {
            // Returns null for indices out of range, zero-width columns and zero-height rows. It
            // also returns null when there is no text, because the cell's content is used when
            // value is blank and a blank result ends the call.
            if (row < 0 || row >= Rows.Count || col < 0 || col >= Cols.Count
                || this.Cols[col].Width == 0 || this.Rows[row].Height == 0)
                return null;

            string target = value;
            if (String.IsNullOrWhiteSpace( target ) && this[row, col] != null)
                target = this[row, col].ToString( );
            if (String.IsNullOrWhiteSpace( target ))
                return null;

            // The row's own style is preferred. Without one, fixed columns use the row's fixed
            // display style and the others its normal display style.
            CellStyle style = Rows[row].Style;
            if (style == null) {
                if (col < Cols.Fixed)
                    style = Rows[row].StyleFixedDisplay;
                else
                    style = Rows[row].StyleDisplay;
            }

            //Can't measure a grid cell... must use string - must use same font... this is customized for use in WinGrid.SubRowPaint - which actually measures an independant string, computes formatting, then exports it to the cell...
            float width = target.Measure( style.Font ).Width;

            // The bitmap is as wide as the measured text, truncated to int, and as tall as the
            // row's display height. The Graphics is disposed here; the caller owns the returned
            // Bitmap.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap( (int)width, Rows[row].HeightDisplay );
            using (Graphics g = Graphics.FromImage( image )) {
                Rectangle r = new Rectangle( 0, 0, image.Width, image.Height );
                g.FillRectangle( Paintbox.Brush( style.BackColor ), r );
                g.DrawString( target, style.Font, Paintbox.Brush( style.ForeColor ), new Point( style.Margins.Left, style.Margins.Right ) );
            }

            return image;
        }
        //Returns true if the selection lies within the scrollable rows
        public bool IsSelectionValid {
            get {
                // Both ends of the selection must lie between Rows.Fixed and Rows.Count−1. For
                // example, with one fixed row a TopRow of 0 makes it false, and so does an empty
                // grid.
                if (this.Selection.TopRow >= Rows.Fixed && this.Selection.TopRow < Rows.Count &&
                    this.Selection.BottomRow >= Rows.Fixed && this.Selection.BottomRow < Rows.Count)
                    return true;//valid
                return false;//possibly invalid
            }
        }
        public void SelectAll() {
            try {
                // A grid with only fixed rows is left unchanged.
                if (Rows.Count <= Rows.Fixed) return;

                int top = Rows.Fixed;
                int bottom = Rows.Count - 1;

                top = Math.Min(top, Rows.Count - 1);
                bottom = Math.Max(bottom, Rows.Fixed);

                // Setting Row and then RowSel extends the cursor row into a range. For example,
                // one fixed row and ten rows selects rows 1 to 9.
                base.Row = top; base.RowSel = bottom;
            } catch (Exception ex) {
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log,
                    details: String.Format("Rows.Fixed={0} Rows.Count={1}", this.Rows.Fixed, this.Rows.Count),
                    exception: ex );
            }
        }

        /// <summary>
        /// Makes a text representation of the current grid state.
        /// </summary>
        /// <param name="separator">Item separator to use within text output, eg "," or "\t"</param>
        /// <param name="onlySelected">true to copy selected rows only</param>
        /// <param name="includeHeaders">true to include header rows</param>
        /// <returns>the text</returns>
        public virtual string CopyText(string separator, bool onlySelected, bool includeHeaders) {
            try {
                BaseGrid quotesGrid = this;
                if (quotesGrid.Cols.Count == 0) return null;//is this POSSIBLE??? - when would it happen?????
                StringBuilder sb = new StringBuilder();

                // which delimiter to use:
                if (separator == null || separator == "") separator = "\t";

                // Writes the header line from every visible column's caption, plus the SYMBOL
                // column even when it is hidden, leaving out CHART, QUOTETREND and PRESSURE. Each
                // caption, the last one included, is followed by the separator. Data rows below
                // use the same column filter, so the fields line up.
                if (includeHeaders && quotesGrid.Rows.Fixed > 0) {
                    foreach (Column column in quotesGrid.Cols) {
                        if (!column.Visible && column.Name != "SYMBOL")
                            continue;
                        switch(column.Name) {
                            case "CHART":
                            case "QUOTETREND":
                            case "PRESSURE":
                                continue;
                        }
                        sb.Append(column.Caption);
                        sb.Append(separator);
                    }
                    sb.Append("\r\n");
                }

                // Without onlySelected, the range covers every data row. Only its row bounds are
                // used, since each row writes all columns that pass the filter. For example, one
                // fixed row and five rows gives rows 1 to 4.
                CellRange range = onlySelected ? quotesGrid.Selection : quotesGrid.GetCellRange(quotesGrid.Rows.Fixed, 0, quotesGrid.Rows.Count - 1, 0);
                string numberFormat = null;
                // Comma-separated output drops the grouping separator, so 1234.5 stays 1234.5 and
                // is not split into two fields by "1,234.5". Other separators get grouping. Both
                // formats keep up to eight decimals and drop trailing zeros.
                if (separator.Contains(","))
                    numberFormat = "############0.########";//for comma delimited - don't want 1,000
                else
                    numberFormat = "#,###,###,###,##0.########";//just for crap looks, output "###" rather than "0"
                string dateTimeFormat = MTSettings.DateTimeFormat;//2/3/13 - in the end i dont want timeclick on time
                for (var index = range.TopRow; index <= range.BottomRow; index++) {
                    // Hidden rows are skipped, as are rows whose UserData is a QuoteRowManager for
                    // the symbol "N/A".
                    if (!quotesGrid.Rows[index].Visible) continue;
                    if (quotesGrid.Rows[index].UserData is QuoteRowManager qrm && qrm.mtSymbol.Symbol == "N/A") continue;
                    foreach (Column column in quotesGrid.Cols) {
                        if (!column.Visible && column.Name != "SYMBOL")
                            continue;
                        switch (column.Name)
                        {
                            case "CHART":
                            case "QUOTETREND":
                            case "PRESSURE":
                                continue;
                            default:
                                // A null cell still writes its separator, so the columns after it
                                // stay aligned.
                                if (column[index] == null) {
                                    sb.Append(separator);
                                    continue;
                                }
                                // Chooses the format by the runtime type name. Numbers use
                                // numberFormat, dates use MTSettings.DateTimeFormat, non-empty
                                // strings are wrapped in double quotes, and anything else uses
                                // ToString.
                                switch (column[index].GetType().Name)
                                {
                                    case "Decimal":
                                        sb.Append(((decimal)column[index]).ToString(numberFormat));
                                        break;
                                    case "Single":
                                        sb.Append(((float)column[index]).ToString(numberFormat));
                                        break;
                                    case "Double":
                                        sb.Append(((double)column[index]).ToString(numberFormat));
                                        break;

                                    //http://stackoverflow.com/questions/769990/how-to-copy-text-from-a-listview-control
                                    case "String":
                                        string s = (string)column[index];
                                        // An empty string is written as it is, giving an empty
                                        // field instead of a pair of quotes.
                                        if (string.IsNullOrEmpty(s))
                                            sb.Append(column[index]);
                                        else
                                            sb.Append('"').Append(s).Append('"');
                                        break;
                                    case "DateTime":
                                        sb.Append(((DateTime)column[index]).ToString(dateTimeFormat));
                                        break;
                                    default:
                                        sb.Append(column[index].ToString());
                                        break;
                                }
                                sb.Append(separator);
                                break;
                        }
                    }
                    sb.Append("\r\n");//append line break
                }
                // Returns null instead of an empty string when nothing was written, e.g. with no
                // headers and no visible rows.
                if (sb.Length > 0)
                    return sb.ToString();
            } catch (Exception ex) {
                // The exception is dropped unlogged when the control is disposed, is not on an
                // MTContentWindow, or that window is closed.
                if (IsDisposed || !(FindForm() is MTContentWindow mtcw) || mtcw.IsClosed)
                    return null;    // Do not add error logs if we are closing the app
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log,
                    details: String.Format("BaseGrid.CopyText: formType={0}, formText={1}", FindForm().GetType(), FindForm().Text),
                    exception: ex );
                Trace.WriteLine("BaseGrid.OnPaint: ERROR STACK Trace:\r\n" + MiscUtil.GetStackTrace( 10 ));
            }
            return null;
        }

        public event ValueChangedEventHandler<string> ColorSchemeChanged;
        public virtual void OnColorSchemeChanged(ValueChangedEventArgs<string> e) {
            ColorSchemeChanged?.Invoke(this, e);
        }

        /// <summary>
        /// When true, OnMouseWheel scrolls the grid itself by whole rows and does not pass the
        /// event to C1FlexGrid.
        /// </summary>
        public bool MouseWheelScrollWithoutFucus { get; set; }
        protected override void OnMouseWheel(MouseEventArgs e) {
            if (MouseWheelScrollWithoutFucus) {
                if (MTLogging.Level(10))
                    if (MTSettings.IsDeveloper) Trace.WriteLine(String.Format("BaseGrid MOUSE WHEEL: e.Delta={0} grid={1} grid.Current={2}", e.Delta, this.Name, this.ScrollPosition.Y));//super debug
                double scroll = (double)e.Delta / (double)SystemInformation.MouseWheelScrollDelta;//how much did the wheel move?
                Point pt = this.ScrollPosition;
                // The code treats ScrollPosition.Y as 0 at the top and negative further down.
                // Wheel-up adds and is capped at 0, while wheel-down subtracts with no bound
                // applied here. Each event moves RowHeight times the system's wheel lines,
                // whatever the size of Delta; e.g. RowHeight 18 with 3 lines moves 54 pixels.
                if (e.Delta > 0)
                    pt.Y = Math.Min( 0, pt.Y + RowHeight * SystemInformation.MouseWheelScrollLines );
                else
                    pt.Y -= RowHeight * SystemInformation.MouseWheelScrollLines;
                this.ScrollPosition = pt;
            } else
                base.OnMouseWheel( e );
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {//http://msdn.microsoft.com/en-us/library/system.windows.forms.control.processcmdkey.aspx
            bool ret = false;
            // InRightClickMenu is true only while the base handles the Apps key, and the finally
            // block clears it even if the base throws.
            if (keyData == Keys.Apps) {//http://forums.devshed.com/c-programming-42/passing-application-key-using-sendkeys-send-skmenu-10803.html
                // luckily the base menu uses reflection to see if keyData equals keys.app
                // so by setting a propery we can lampshade this for a bit...
                InRightClickMenu = true;
                try {
                    ret = base.ProcessCmdKey( ref msg, keyData );
                } finally {
                    InRightClickMenu = false;
                }
            } else {
                ret = base.ProcessCmdKey( ref msg, keyData );
            }
            // The hook runs for every key, handled or not, and receives the base result.
            if (CustProcessCmdKey != null)
                ret |= CustProcessCmdKey( ref msg, keyData, ret );

            // intercept if C1FlexGrid doesn't
            // pulled from http://stackoverflow.com/questions/2391888/handling-the-keydata-keys-add-remove-event-in-a-datagridview-control
            if (!ret) {
                // Only keys nobody has handled reach this switch. Plus expands and minus collapses
                // each node row in a valid selection. ret becomes true only if at least one node
                // changed, so a selection with nothing to toggle leaves the key unhandled.
                switch (keyData) {
                    case Keys.Oemplus:
                    case Keys.Add:  // Expand row
                        if (IsSelectionValid)
                        for (var i = this.Selection.TopRow; i <= this.Selection.BottomRow; i++)
                            if (Rows[i].IsNode && Rows[i].Node.Collapsed) {
                                Rows[i].Node.Collapsed = false;
                                    ret = true;
                            }
                        break;
                    case Keys.OemMinus:
                    case Keys.Subtract: // Collapse row
                        if (IsSelectionValid) {
                            for (var i = this.Selection.TopRow; i <= this.Selection.BottomRow; i++)
                                if (Rows[i].IsNode && !Rows[i].Node.Collapsed) {
                                    Rows[i].Node.Collapsed = true;
                                        ret = true;
                                }
                        }
                        break;
                }
            }
            return ret;
        }

        protected override bool ProcessDialogChar(char charCode) {
            // Passes straight through to the base and adds a trace line at logging level 20 or
            // higher.
            bool b = base.ProcessDialogChar( charCode );
            if (MTLogging.Level(20))
                Trace.WriteLine(String.Format("BaseGrid.ProcessDialogChar - charCode={0} charCode={1}, result={2}", (int)charCode, charCode, b), "~INF~");
            return b;
        }
        protected override bool ProcessDialogKey(Keys keyData) {
            // Same as ProcessDialogChar: the base result is returned unchanged, and a trace line
            // is written at logging level 20.
            bool b = base.ProcessDialogKey( keyData );
            if (MTLogging.Level(20))
                Trace.WriteLine( String.Format( "BaseGrid.ProcessDialogKey - keyData={0} keyData={1}, result={2}", (int)keyData, keyData, b ), "~INF~" );
            return b;
        }

        public Rectangle GetCellRectDisplay(int row, int col) {//crude way of getting communicating YPos and row heights to FlexQuote.OnPaint() - proper overload of GetCellRect()
            return base.GetCellRectDisplay( row, col );
        }
        protected override void OnPaint(PaintEventArgs e) {
            // Generic grid protection - should have this...
            if (IgnorePaint) return;

            try {
                base.OnPaint( e );
            } catch (Exception ex) {
                // Exceptions from base painting are swallowed. They are logged with the clip
                // rectangle only while the owning MTContentWindow is open, and a ten-frame stack
                // trace then goes to Trace.
                if (IsDisposed || !(FindForm() is MTContentWindow mtcw) || mtcw.IsClosed)
                    return;     // Do not add error logs if we are closing the app

                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log,
                    details: String.Format( "BaseGrid.OnPaint: formType={0}, formText={1} ClipRectangle={2}", FindForm().GetType(), FindForm().Text, e.ClipRectangle ),
                    exception: ex );
                Trace.WriteLine( "BaseGrid.OnPaint: ERROR STACK Trace:\r\n" + MiscUtil.GetStackTrace( 10 ) );
            }
        }

        protected override void MoveSelection(MoveCursorEnum move, bool extend, int row, int col) {
            try {
                // Any exception from the base move is logged with the move arguments and
                // swallowed, so the selection stays wherever the base left it.
                base.MoveSelection(move, extend, row, col);
            } catch (Exception ex) {
                MTError.AddError(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Medium,
                    MTErrorObj.Actions.Log,
                    details: String.Format("BaseGrid.MoveSelection: move={0}, extend={1}, row={2}, col={3}", move, extend, row, col),
                    exception: ex);
            }
        }
    }
}
