/*
 * Maps each quote display type to a tile handler class, a preview image and feature flags, and
 * gives those handlers shared behavior for a C1TileControl. A handler colors the control when
 * constructed, builds QuoteTile instances from a named template, and records quote fields through
 * Set methods that report whether a value changed and recolor tiles when the background tracks the
 * day's change. Each tile's Paint draws the row manager's cell image and, when charts are
 * included, a chart placed at the bottom of the tile, then hands stale charts to the chart
 * manager. Arrow images, the template and the display-type list are built on first use and cached.
 * Dispose unhooks the mouse and paint handlers and drops the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Properties;

using C1.Win.C1Tile;
using System.Threading;

namespace PRIRONOR
{
    public abstract class QuoteTileHandlerBase : IDisposable
    {
        #region Create

        /// <summary>
        /// Cached result of _getDisplayTypes, filled on the first call to GetDisplayTypes and
        /// shared by every handler.
        /// </summary>
        private static List<BaseQuoteGridDisplayType> _displayTypes = null;

        public abstract string GetXMLSetup();

        /// <summary>
        /// Factory for the concrete handler of a display type. Grid and any value not listed return
        /// null, so callers must handle a missing handler. Keep the cases in step with
        /// GetHandlerType.
        /// </summary>
        public static QuoteTileHandlerBase GetHandler(BaseQuoteGridDisplayType ID, C1TileControl tileControl)
        {
            switch (ID)
            {
                case BaseQuoteGridDisplayType.TileSimple: return new QuoteTileHandlerSimple(tileControl);
                case BaseQuoteGridDisplayType.TileSimple2: return new QuoteTileHandlerSimple2(tileControl);
                case BaseQuoteGridDisplayType.TileIndex: return new QuoteTileHandlerIndex(tileControl); 
                case BaseQuoteGridDisplayType.TileLastBidAsk: return new QuoteTileHandlerLastBidAsk(tileControl); 
                case BaseQuoteGridDisplayType.TileSimpleChart: return new QuoteTileHandlerSimpleChart(tileControl);
                case BaseQuoteGridDisplayType.TileSimpleChart2: return new QuoteTileHandlerSimpleChart2(tileControl);
                case BaseQuoteGridDisplayType.TileSimpleChartLarge: return new QuoteTileHandlerSimpleChartLarge(tileControl);
                case BaseQuoteGridDisplayType.TileTest: return new QuoteTileHandlerTest(tileControl);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the same class that GetHandler would construct for this ID, without creating it.
        /// It yields null for Grid and unlisted values.
        /// </summary>
        public static Type GetHandlerType(BaseQuoteGridDisplayType ID)
        {
            switch (ID)
            {
                case BaseQuoteGridDisplayType.TileSimple: return typeof(QuoteTileHandlerSimple);
                case BaseQuoteGridDisplayType.TileSimple2: return typeof(QuoteTileHandlerSimple2);
                case BaseQuoteGridDisplayType.TileIndex: return typeof(QuoteTileHandlerIndex);
                case BaseQuoteGridDisplayType.TileLastBidAsk: return typeof(QuoteTileHandlerLastBidAsk);
                case BaseQuoteGridDisplayType.TileSimpleChart: return typeof(QuoteTileHandlerSimpleChart);
                case BaseQuoteGridDisplayType.TileSimpleChart2: return typeof(QuoteTileHandlerSimpleChart2);
                case BaseQuoteGridDisplayType.TileSimpleChartLarge: return typeof(QuoteTileHandlerSimpleChartLarge);
                case BaseQuoteGridDisplayType.TileTest: return typeof(QuoteTileHandlerTest);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unlike the handler lookups, Grid has an image here, so every selectable type in
        /// GetDisplayTypes can show a picture. Unlisted values yield null.
        /// </summary>
        public static Image GetTileImage(BaseQuoteGridDisplayType ID)
        {
            switch (ID)
            {
                case BaseQuoteGridDisplayType.Grid: return Resources.quoteTileImage_Grid;
                case BaseQuoteGridDisplayType.TileSimple: return Resources.quoteTileImage_TileSimple;
                case BaseQuoteGridDisplayType.TileSimple2: return Resources.quoteTileImage_TileSimple2;
                case BaseQuoteGridDisplayType.TileIndex: return Resources.quoteTileImage_TileIndex;
                case BaseQuoteGridDisplayType.TileLastBidAsk: return Resources.quoteTileImage_TileLastBidAsk;
                case BaseQuoteGridDisplayType.TileSimpleChart: return Resources.quoteTileImage_TileSimpleChart;
                case BaseQuoteGridDisplayType.TileSimpleChart2: return Resources.quoteTileImage_TileSimpleChart2;
                case BaseQuoteGridDisplayType.TileSimpleChartLarge: return Resources.quoteTileImage_TileSimpleChartLarge;
                case BaseQuoteGridDisplayType.TileTest: return Resources.quoteTileImage_TileTest;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the three chart tile types report true. Every other value, including Grid, reports
        /// false.
        /// </summary>
        public static bool GetTileSupportsCharts(BaseQuoteGridDisplayType ID)
        {
            switch (ID)
            {
                case BaseQuoteGridDisplayType.TileSimpleChart:
                case BaseQuoteGridDisplayType.TileSimpleChart2:
                case BaseQuoteGridDisplayType.TileSimpleChartLarge:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Inverse list: only Grid and TileLastBidAsk are excluded, so any other value, including
        /// one not yet handled elsewhere, reports true.
        /// </summary>
        public static bool GetTileSupportsIndices(BaseQuoteGridDisplayType ID)
        {
            switch (ID)
            {
                case BaseQuoteGridDisplayType.Grid:
                case BaseQuoteGridDisplayType.TileLastBidAsk:
                    return false;
            }
            return true;
        }

        public static List<BaseQuoteGridDisplayType> GetDisplayTypes()
        {
            // Another thread may build a list at the same time. CompareExchange stores only the
            // first one, so every caller gets the same cached instance.
            if (_displayTypes == null)
            {
                Interlocked.CompareExchange(ref _displayTypes, _getDisplayTypes(), null);
            }
            return _displayTypes;
        }

        private static List<BaseQuoteGridDisplayType> _getDisplayTypes()
        {
            List<BaseQuoteGridDisplayType> ret = new List<BaseQuoteGridDisplayType>();
            // Steps through each integer value from Grid to TileTest inclusive, so the enum values
            // in that span are treated as contiguous and all of them are offered.
            for (BaseQuoteGridDisplayType win = BaseQuoteGridDisplayType.Grid; win <= BaseQuoteGridDisplayType.TileTest; ++win)
            {
                switch (win)
                {
                    default:
                        {
                            ret.Add(win);
                        }
                        break;
                    case BaseQuoteGridDisplayType.TileTest:
                        {
                            // TileTest is offered only to developers. The check runs once, when
                            // the list is first built, because later calls return the cached list.
                            if (MTSettings.IsDeveloper) ret.Add(win);
                        }
                        break;
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Set once by the constructor and cleared by Dispose. Most members below use it without a
        /// null check, so they require a live handler.
        /// </summary>
        protected C1TileControl TileControl = null;

        public QuoteTileHandlerBase(C1TileControl tileControl)
        {
            TileControl = tileControl;
            // Field initializers run before this body, so the control takes the default main back
            // color (0,64,80) unless a derived class has already changed it.
            if (TileControl != null) TileControl.BackColor = MainBackColor;
            // Time conversion follows the display time zone setting as it stands when the handler
            // is created.
            TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
        }

        public void Dispose()
        {
            if (TileControl != null)
            {
                // Removes the handlers wired by CustomHoverEvent and NewTile. Removing a handler
                // that was never added is harmless.
                TileControl.MouseLeave -= tileControl_MouseLeave;
                TileControl.MouseMove -= tileControl_MouseMove;
                foreach (var grp in TileControl.Groups)
                {
                    foreach (var tle in grp.Tiles)
                    {
                        tle.Paint -= tile_Paint;
                    }
                }
                // Clearing the control makes a second Dispose call do nothing.
                TileControl = null;
            }
        }

        private String _quoteTemplateName = "quoteTemplate";
        /// <summary>
        /// Resolved by name from the control's template collection on first read of QuoteTemplate.
        /// Renaming QuoteTemplateName afterwards does not change the cached template.
        /// </summary>
        private Template _quoteTemplate = null;
        protected Template QuoteTemplate
        {
            get
            {
                if (_quoteTemplate == null)
                {
                    Interlocked.CompareExchange(ref _quoteTemplate, TileControl.Templates[QuoteTemplateName], null);
                }
                return _quoteTemplate;
            }
         }

        public string QuoteTemplateName
        {
            get { return _quoteTemplateName; }
            set { _quoteTemplateName = value; }
        }

        public bool NoSignOnColoredCells { get; set; }

        /// <summary>
        /// Default tile size in grid units (9 wide, 3 high). NewTile applies it, and
        /// GetTileSettings may replace it with the size of an existing tile.
        /// </summary>
        private Size _tileSize = new Size(9, 3);
        public Size TileSize 
        { 
            get { return _tileSize; }
            set { _tileSize = value;}
        }

        private bool _backgroundBasedOnChange = false;
        public bool BackgroundBasedOnChange
        {
            get { return _backgroundBasedOnChange; }
            set 
            { 
                _backgroundBasedOnChange = value;
                // Turning the mode on switches the highlight, price and symbol colors to the
                // change-mode palette. Turning it off leaves them as they were.
                if (value)
                {
                    HighlightBackColor = CHANGE_HighlightColor;
                    PriceColor = CHANGE_MainForeColor;
                    SymbolForeColor = CHANGE_MainForeColor;
                }
                // Assigning the property to itself re-runs its setter, so the control's hover
                // colors are applied again from the new highlight color.
                CustomHoverEvent = CustomHoverEvent;
                // Clearing the cached arrows makes them rebuild with the outline color that
                // matches the new mode.
                _tickComboImage = null;
                _tickUP = null;
                _tickDOWN = null;
            }
        }

        /// <summary>
        /// Set only by derived handlers. It switches on chart drawing in tile_Paint.
        /// </summary>
        public bool IncludeChart { get; protected set; }

        
        public Size xChartSize { get; protected set; }
        private Size _chartSize;
        public Size ChartSize
        {
            get { return _chartSize; }
            // Scales the requested size from the 96 DPI baseline to the control's DPI. For
            // example, 100x40 at 120 DPI becomes 125x50. It needs a live TileControl to create the
            // Graphics.
            set
            {
                // Zoom by 125%, 150% StackOverflow, "how do i flip in c#/.net to get the screen resolution", https://stackoverflow.com/a/6650247
                using (var g = this.TileControl.CreateGraphics())
                {
                    int dpiX = (int)g.DpiX;
                    int dpiY = (int)g.DpiY;
                    _chartSize = new System.Drawing.Size((value.Width * dpiX) / 96, (value.Height * dpiY) / 96);
                }
            }
        }

        /// <summary>
        /// Replaceable drawing step. The default draws the tile's cached chart image. Setting it to
        /// null skips chart drawing and also skips queuing chart updates in tile_Paint.
        /// </summary>
        public Action<Graphics, Rectangle, QuoteTile> DrawChart = _drawChart;
        public ChartInlineChartManager ChartManager = null;
        public bool ChartFill { get; protected set; }
        public bool ChartTransparent { get; protected set; }

        public virtual bool GetTileSettings()
        {
            // Fails when there is no control or no template name to build tiles from.
            if (TileControl == null) return false;
            if (String.IsNullOrWhiteSpace(QuoteTemplateName)) return false;

           foreach(var grp in TileControl.Groups)
            {
                foreach(var tle in grp.Tiles)
                {
                    // Takes the size of the first tile found in any group and stops. It returns
                    // false when no group holds a tile, and TileSize then stays unchanged.
                    TileSize = new Size(tle.HorizontalSize, tle.VerticalSize);
                    return true;
                }
            }
            return false;
        }

        private bool _customHoverEvent = false;
        public bool CustomHoverEvent
        {
            get { return _customHoverEvent; }
            set
            {
                _customHoverEvent = value;
                // Custom hover turns off the control's built-in hot colors so the derived mouse
                // handlers can draw their own highlight.
                if (value)
                {
                    // Saves the control's hover fore color only if none is saved yet, so repeated
                    // true assignments keep the first saved color.
                    if (_highlightForeColor == Color.Empty) _highlightForeColor = TileControl.HotForeColor;
                    TileControl.HotBackColor = Color.Empty;
                    TileControl.HotForeColor = Color.Empty;
                    TileControl.MouseLeave -= tileControl_MouseLeave;   // no double event wireup
                    TileControl.MouseLeave += tileControl_MouseLeave;   // no double event wireup
                    TileControl.MouseMove -= tileControl_MouseMove;     // no double event wireup
                    TileControl.MouseMove += tileControl_MouseMove;     // no double event wireup
                }
                else
                {
                    // Leaving custom hover restores the control's hover back color from
                    // HighlightBackColor and its hover fore color from the saved value, then
                    // clears the saved value.
                    TileControl.HotBackColor = _highlightBackColor;
                    if (_highlightForeColor != Color.Empty)
                    {
                        TileControl.HotForeColor = _highlightForeColor;
                        _highlightForeColor = Color.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Empty hooks that derived handlers override. They run only while CustomHoverEvent is on.
        /// </summary>
        public virtual void tileControl_MouseMove(object sender, MouseEventArgs e)
        { }

        public virtual void tileControl_MouseLeave(object sender, EventArgs e)
        { }

        /// <summary>
        /// Row count passed to DrawTileImage when each tile paints.
        /// </summary>
        private int _iconRows = 1;
        public int IconRows
        {
            get { return _iconRows; }
            set { _iconRows = value; }
        }

        /// <summary>
        /// Holds the control's hover fore color while custom hover has it cleared. Color.Empty
        /// means nothing is saved.
        /// </summary>
        private Color _highlightForeColor = Color.Empty;

        /// <summary>
        /// Builds a tile with the current size, template and colors, and hooks its paint handler.
        /// Dispose unhooks that handler only for tiles that are in a group of the control.
        /// </summary>
        public virtual QuoteTile NewTile()
        {
            QuoteTile qt = new QuoteTile();
            qt.HorizontalSize = TileSize.Width;
            qt.VerticalSize = TileSize.Height;
            qt.Template = QuoteTemplate;

            // In change mode the tile starts black. SetChangePT repaints its background once a
            // change percentage arrives.
            if (BackgroundBasedOnChange)
            {
                qt.BackColor = Color.Black;
                qt.ForeColor = CHANGE_MainForeColor;
                qt.ForeColor3 = CHANGE_ChangeColor;
            }
            else
            {
                qt.BackColor = TileBackColor;
                qt.ForeColor = MainForeColor;
            }
            qt.ForeColor1 = SymbolForeColor;
            qt.ForeColor2 = PriceColor;
            qt.BackColor1 = PriceColor;

            qt.Paint += tile_Paint;
            return qt;
        }

        public virtual void PopulateInit()
        {
            // Uses the combined arrow image as the control's shared image, laid out as three
            // columns in one row.
            TileControl.CommonImage1.Image = TickComboImage;
            TileControl.CommonImage1.ImageColumns = 3;
            TileControl.CommonImage1.ImageRows = 1;
        }

        #region Paint Increment Images

        /// <summary>
        /// The arrows are built with the outline color that BackgroundBasedOnChange selects.
        /// Toggling that mode clears them so they rebuild.
        /// </summary>
        private Image _tickUP = null;
        private Image _tickDOWN = null;
        private Image _tickComboImage = null;

        protected Image TickUP
        {
            get
            {
                if (_tickUP == null)
                {
                    // Only the thread that stores the arrow builds the combined image. Reading
                    // TickDOWN here can create the down arrow, whose getter sets the combined
                    // image first; the outer assignment then leaves it unchanged.
                    if (Interlocked.CompareExchange(ref _tickUP, MTUtil.GetTICKArrow(BackgroundBasedOnChange ? CHANGE_TickOutlineColor : PositiveColor, PositiveColor, 12, true), null) == null)
                    {
                        // Starts from a blank bitmap the size of the down arrow and overlays the
                        // down arrow and then the up arrow.
                        TickComboImage = new Bitmap(TickDOWN.Width, TickDOWN.Height).CombineWith(TickDOWN, Color.Transparent).CombineWith(TickUP, Color.Transparent);
                    }
                }
                return _tickUP;
            }
        }

        protected Image TickDOWN
        {
            get
            {
                if (_tickDOWN == null)
                {
                    // Mirrors TickUP with the negative color and a downward arrow. Reading TickUP
                    // inside the combine step creates the up arrow if it is still missing.
                    if (Interlocked.CompareExchange(ref _tickDOWN, MTUtil.GetTICKArrow(BackgroundBasedOnChange ? CHANGE_TickOutlineColor : NegativeColor, NegativeColor, 12, false), null) == null)
                    {

                        TickComboImage = new Bitmap(TickDOWN.Width, TickDOWN.Height).CombineWith(TickDOWN, Color.Transparent).CombineWith(TickUP, Color.Transparent);
                    }
                }
                return _tickDOWN;
            }
        }

        protected Image TickComboImage
        {
            get
            {
                // Reading both arrows forces their creation, and their getters fill the combined
                // image as a side effect.
                if (_tickComboImage == null)
                {
                    Image t;
                    t = TickDOWN;  // to ensure creation
                    t = TickUP;
                }
                return _tickComboImage;
            }
            private set
            {
                // Only the first assignment takes effect. Later values are ignored until the field
                // is cleared by BackgroundBasedOnChange.
                Interlocked.CompareExchange(ref _tickComboImage, value, null);
            }
        }

        #endregion

        /// <summary>
        /// Each Set method stores the value and returns true only when it differs from the tile's
        /// current value, so an unchanged update returns false with no side effects.
        /// </summary>
        public virtual bool SetSymbol(QuoteTile tile, String value)
        {
            if (tile.qSymbol == value) return false;
            tile.qSymbol = value;
            return true;
        }

        public virtual bool SetName(QuoteTile tile, String value)
        {
            if (tile.qName == value) return false;
            tile.qName = value;
            return true;
        }

        public virtual bool SetTimestamp(QuoteTile tile, DateTime value)
        {
            if (tile.qTimestamp == value) return false;
            tile.qTimestamp = value;
            return true;
        }

        /// <summary>
        /// The comparison is exact, so a NaN value never equals the stored one and is always
        /// reported as changed.
        /// </summary>
        public virtual bool SetLast(QuoteTile tile, Double value)
        {
            if (tile.qLast == value) return false;
            tile.qLast = value;
            return true;
        }

        public virtual bool SetLastSize(QuoteTile tile, float value)
        {
            if (tile.qLastSize == value) return false;
            tile.qLastSize = value;
            return true;
        }

        public virtual bool SetBid(QuoteTile tile, Double value)
        {
            if (tile.qBid == value) return false;
            tile.qBid = value;
            return true;
        }

        public virtual bool SetBidSize(QuoteTile tile, float value)
        {
            if (tile.qBidSize == value) return false;
            tile.qBidSize = value;
            return true;
        }

        public virtual bool SetAsk(QuoteTile tile, Double value)
        {
            if (tile.qAsk == value) return false;
            tile.qAsk = value;
            return true;
        }

        public virtual bool SetAskSize(QuoteTile tile, float value)
        {
            if (tile.qAskSize == value) return false;
            tile.qAskSize = value;
            return true;
        }

        private Color CHANGE_PositiveColor = Color.LimeGreen;
        private Color CHANGE_NegativeColor = Color.Red;
        private Color CHANGE_MainForeColor = Color.White;
        /// <summary>
        /// These colors and limits apply only when BackgroundBasedOnChange is on.
        /// </summary>
        private Color CHANGE_ChangeColor = Color.FromArgb(255,230,140);
        private Color CHANGE_HighlightColor = System.Drawing.Color.DarkGray.Fade(Color.Black,0.5);
        private Color CHANGE_TickOutlineColor = Color.White;
        /// <summary>
        /// A change of this fraction or more gets the fullest color. Smaller changes fade toward
        /// black in proportion.
        /// </summary>
        private double CHANGE_MaxRange = 0.015;  //1.5%
        private double CHANGE_MaxFade = 0.8;

        public virtual bool SetChange(QuoteTile tile, Double value)
        {
            if (tile.qChange == value) return false;
            tile.qChange = value;
            if (!BackgroundBasedOnChange)
            {
                // A change of zero counts as positive for the change text color. In change mode
                // the text keeps the color set by NewTile.
                if (value >= 0) tile.ForeColor3 = PositiveColor;
                else tile.ForeColor3 = NegativeColor;
            }
            return true;
        }

        public virtual bool SetChangePT(QuoteTile tile, Double value)
        {
            if (tile.qChangePT == value) return false;
            tile.qChangePT = value;
            if (BackgroundBasedOnChange)
            {
                Color c = Color.Black;
                // The change is capped at 1.5% and turned into a fade amount that shrinks as the
                // move grows. For example, 0.0075 gives 0.8 - (0.5 * 0.8) = 0.4, and 0.03 or more
                // gives 0.
                double percent = CHANGE_MaxFade - ((Math.Min(CHANGE_MaxRange, Math.Abs(tile.qChangePT)) / CHANGE_MaxRange) * CHANGE_MaxFade);
                // A change of exactly zero leaves the background plain black.
                if (value < 0)
                {
                    c = CHANGE_NegativeColor.Fade(Color.Black, percent);
                }
                else if (value > 0)
                {
                    c = CHANGE_PositiveColor.Fade(Color.Black, percent);
                }
                tile.BackColor = c;
            }
            return true;
        }

        public virtual bool SetVolume(QuoteTile tile, long value)
        {
            if (tile.qVolume == value) return false;
            tile.qVolume = value;
            return true;
        }

        public virtual bool SetHigh(QuoteTile tile, Double value)
        {
            if (tile.qHigh == value) return false;
            tile.qHigh = value;
            return true;
        }

        public virtual bool SetLow(QuoteTile tile, Double value)
        {
            if (tile.qLow == value) return false;
            tile.qLow = value;
            return true;
        }

        public virtual bool SetTick(QuoteTile tile, bool? value)
        {
            if (tile.qTick == value) return false;
            tile.qTick = value;
            // Stores the tick state as a number: 2 for an uptick, 1 for a downtick, 0 when there
            // is no tick.
            if (value == true)
            {
                tile.IntValue1 = 2;
            }
            else if (value == false)
            {
                tile.IntValue1 = 1;
            }
            else
            {
                tile.IntValue1 = 0;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other setters, there is no equality check. The tile is always invalidated so
        /// the new chart gets painted.
        /// </summary>
        public virtual bool SetChart(QuoteTile tile, Image value)
        {
            tile.Chart = value;
            tile.Invalidate();
            return true;
        }

        #region Event Paint

        public virtual TileClickType GetClickType(QuoteTile tile, Point formLocation)
        {
            return TileClickType.None;
        }

        private void tile_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Paints only QuoteTile senders whose Tag is a QuoteRowManager. Any other tile is
                // left to default drawing.
                if (!(sender is QuoteTile)) return;
                QuoteTile tile = sender as QuoteTile;
                QuoteRowManager rm = tile.Tag as QuoteRowManager;
                if (rm == null) return;
                rm.CellImage.DrawTileImage(e.Graphics, e.ClipRectangle, IconRows);

                if (IncludeChart)
                {
                    if (MTLogging.Level(100)) System.Diagnostics.Debug.WriteLine(String.Format("QuoteTileHandler - tile_Paint for {0}, ", rm.mtSymbol.Symbol));

                    Point r2 = e.ClipRectangle.Location;
                    // The chart is placed using the margins of the template's last element.
                    var temp4 = tile.Template.Elements[tile.Template.Elements.Count - 1];
                    r2.X += temp4.Margin.Left;
                    // Bottom-aligns the chart above that element's bottom margin. For example,
                    // with a clip at Y 0 and 120 high, a bottom margin of 5 and a chart 50 high,
                    // the chart starts at Y 65.
                    r2.Y += (e.ClipRectangle.Height - temp4.Margin.Bottom - this.ChartSize.Height);

                    if (DrawChart != null)
                    {
                        DrawChart(e.Graphics, new Rectangle(r2, ChartSize), tile);
                        // After drawing, a row chart that needs an update is handed to the chart
                        // manager when one is set.
                        if (rm.Chart != null && rm.Chart.NeededUpdate != ChartInlineChart.UpdateType.None && ChartManager != null) ChartManager.Add(rm.Chart);
                    }
                }
            }

            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, exception: ex); }
        }

        /// <summary>
        /// Default DrawChart: draws the tile's chart at its own size, cut off at the bounds. A tile
        /// without a chart draws nothing.
        /// </summary>
        private static void _drawChart(Graphics g, Rectangle bounds, QuoteTile tile)
        {
            if (tile.Chart == null) return;
            g.DrawImageUnscaledAndClipped(tile.Chart, bounds);
        }

        #endregion

        // ==============================
        #region Color and Image and Size for Base

        protected readonly char[] noSignChars = { '+', '-', ' ' };

        //Theme Base Colors
        private Color _mainBackColor = Color.FromArgb(0,64,80);
        public Color MainBackColor
        {
            get { return _mainBackColor; }
            set 
            {
                // Any transparency is dropped. For example, ARGB(128,10,20,30) is stored as
                // (255,10,20,30).
                if (value.A == 255)
                    _mainBackColor = value; 
                else 
                    _mainBackColor = Color.FromArgb(255, value.R, value.G, value.B);
                if (TileControl != null)
                {
                    TileControl.BackColor = _mainBackColor;
                    // With no highlight color set, hovering uses the main back color, so the
                    // control shows no hover change.
                    if (HighlightBackColor == Color.Empty)
                        TileControl.HotBackColor = _mainBackColor;
                }
            }
        }

        private Color _mainForeColor = Color.White;
        public Color MainForeColor
        {
            get { return _mainForeColor; }
            set 
            {
                if (value.A == 255)
                    _mainForeColor = value;
                else
                    _mainForeColor = Color.FromArgb(255, value.R, value.G, value.B);
                if (TileControl != null)
                {
                    // Group headers take the same text color as the tiles.
                    TileControl.ForeColor = _mainForeColor; 
                    TileControl.GroupForeColor = _mainForeColor;
                }
            }
        }

        private Color _highlightBackColor = Color.Empty;
        public Color HighlightBackColor
        {
            get { return _highlightBackColor; }
            set 
            {
                // Color.Empty has alpha 0, so assigning it stores opaque black rather than Empty.
                if (value.A == 255)
                    _highlightBackColor = value;
                else
                    _highlightBackColor = Color.FromArgb(255, value.R, value.G, value.B);
                // The control's hover back color changes only while a control is attached.
                if (TileControl != null && _highlightBackColor != Color.Empty)
                {
                    TileControl.HotBackColor = _highlightBackColor;
                }
            }
        }

        //Theme for content + CHANGE for background
        public Color TileBackColor = System.Drawing.Color.FromArgb(0, 64, 180);
        /// <summary>
        /// These are read when a tile is created. Changing them later does not recolor existing
        /// tiles.
        /// </summary>
        public Color SymbolForeColor = Color.White;
        public Color PriceColor = Color.White;

        /// <summary>
        /// Colors for up and down moves: they set the change text color in SetChange and draw the
        /// tick arrows.
        /// </summary>
        public Color PositiveColor = Color.Lime;
        public Color NegativeColor = Color.Red;

        protected PRIRONOR.Util.TimeConverter TimeConvert = null;
        protected int? TimeConvertIndex = null;
        #endregion
    }
}
