/*
 * Holds the shared state of the DOM window's partial class, grouped into the side-panel links
 * between ladder prices, the fills drawn on the ladder, the depth book and quote streaming,
 * display settings and formats, mouse and capsule dragging, and order entry. Only the small Link,
 * ShownFill, ShownFillComparer and FoundFill types carry code of their own. The rest is fields
 * with their starting values, which the other parts of the class read and write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The DOM window's state: what its other parts read and write, declared once here.
    /// </summary>
    public partial class DOMWindow
    {
        #region Links between capsules (drawn in the side panels)

        /// <summary>
        /// A line between two prices of the ladder: a bracket (Square) between a capsule's two
        /// prices, or an arrow between linked orders. ArrowRect is the clickable strip the paint
        /// code stores after drawing a bracket.
        /// </summary>
        private struct Link
        {
            /// <summary>
            /// From and To are ladder prices held as doubles. Square chooses a bracket over an
            /// arrow.
            /// </summary>
            public double From;
            public double To;
            public bool Square;
            public int CapID;
            public bool Relationship;
            public Rectangle ArrowRect;

            /// <summary>
            /// capID defaults to -1 and relationship to true. ArrowRect starts empty and stays so
            /// until the paint code stores a strip for it.
            /// </summary>
            public Link(double from, double to, bool square, int capID = -1, bool relationship = true)
            {
                From = from;
                To = to;
                Square = square;
                CapID = capID;
                Relationship = relationship;
                ArrowRect = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Each side has a fixed array of 20 Link slots, created once and not resized here.
        /// </summary>
        private Link[] LinksOnLeft = new Link[20];
        private Link[] LinksOnRight = new Link[20];
        private int NumLeft = 0;
        private int NumRight = 0;
        /// <summary>
        /// A parameterless struct constructor skips the one above. These links therefore start with
        /// From 0, To 0, Square false, CapID 0 rather than -1, Relationship false and an empty
        /// ArrowRect.
        /// </summary>
        private Link ModifyLinkOnLeft = new Link();
        private Link ModifyLinkOnRight = new Link();
        private Link OldModifyLinkOnLeft = new Link();
        private Link OldModifyLinkOnRight = new Link();
        private int _dragginglink = 0;
        private decimal DraggingLinkPrice = 0;

        #endregion

        #region Fills shown on the ladder

        private struct ShownFill
        {
            public double Qty;
            public double Price;
            public DateTime DT;
            public bool Buy;
            public char OpenClose;

            /// <summary>
            /// Stores one fill's quantity, price, time, side and open/close marker as given, with
            /// no checks.
            /// </summary>
            public ShownFill(double _qty, double _price, DateTime _DT, bool _buy, char _openClose)
            {
                Qty = _qty;
                Price = _price;
                DT = _DT;
                Buy = _buy;
                OpenClose = _openClose;
            }
        }

        /// <summary>
        /// Orders fills by price, the order ShowFills is kept in for the binary search.
        /// </summary>
        private class ShownFillComparer : IComparer<ShownFill>
        {
            /// <summary>
            /// Only Price is compared, so fills at the same price compare equal whatever their time
            /// or side. A List.BinarySearch for that price may return any one of them.
            /// </summary>
            public int Compare(ShownFill x, ShownFill y)
            {
                return x.Price.CompareTo(y.Price);
            }
        }

        /// <summary>
        /// What FindFill found within one ladder row.
        /// </summary>
        private class FoundFill
        {
            /// <summary>
            /// GotBuy and GotSell say whether the row held any buy or sell fill. The four
            /// open/close flags and the two quantities give the detail for each side.
            /// </summary>
            public bool GotBuy;
            public bool GotSell;
            public bool BuyToOpen;
            public bool BuyToClose;
            public bool SellToOpen;
            public bool SellToClose;
            public double BuyQty;
            public double SellQty;
            public string sHTML;
        }

        private List<ShownFill> ShowFills = new List<ShownFill>();
        /// <summary>
        /// One readonly comparer instance serves every search of ShowFills, so none is built per
        /// call.
        /// </summary>
        private readonly ShownFillComparer fillcomparer = new ShownFillComparer();
        private double _lastTotalFillsQTY = 0;
        private double _lastPosTotal = 0;
        private string BoughtSoldTipShown = null;
        private long LastFilledCheck = 0;

        #endregion

        #region Depth book and quotes

        /// <summary>
        /// The depth sides start as empty arrays rather than null, so their Length reads 0 before
        /// any book arrives.
        /// </summary>
        private L2Element[] BidItems = new L2Element[0];
        private L2Element[] AskItems = new L2Element[0];
        private L2FullRecord GotL2 = null;
        /// <summary>
        /// Readonly, so the object used to lock the local data cannot be swapped after
        /// construction. Every lock on it therefore shares one monitor.
        /// </summary>
        private readonly object localDataLock = new object();
        private SymbolData lastSymData = null;
        private SymbolData luldSymData = null;
        private double lastShownLastPrice = 0;
        private int numPendingQuoteUpdates = 0;
        private DateTime lastDepthRedrawOldLast = DateTime.MinValue;
        private double MaxBidPrice = 0;
        private double MinAskPrice = 0;
        private int MinBidAskCol = 0;
        /// <summary>
        /// Volatile, so a write from one thread is seen by reads on another without a lock. It
        /// starts true.
        /// </summary>
        private volatile bool CalcSideLinesFinished = true;
        private DOMHist _domhist = new DOMHist("---");
        private double PrevPriceVolume = 0;
        private bool StreamingPriceVolume = false;
        private bool SubscribedPriceVolume = false;
        /// <summary>
        /// new DateTime(0) is zero ticks, the same instant as DateTime.MinValue.
        /// </summary>
        private DateTime NextTFRollover = new DateTime(0);
        private long StreamSubID = 0;
        private string _streamerID = null;
        private bool _quotesActive = true;
        private bool _isCryptoCurrency = false;
        private StreamerMinTickSizeHandler _streamMinTickSize = null;
        private MTDelayedAction DelayedActionGetDepthData = new MTDelayedAction(0, "DOMWindow: GetDepthData", "DOMWindow: GetDepthData");
        private MTDelayedAction DelayedActionRedrawDepth = new MTDelayedAction(0, "DOMWindow: RedrawDepth", "DOMWindow: RedrawDepth");
        private MTDelayedAction DelayedActionCheckCalcs = new MTDelayedAction(100, "DOMWindow: CheckCalcs", "DOMWindow: CheckCalcs");

        #endregion

        #region Display

        private DOMColorScheme scheme = null;
        private string _colorSchemeID = null;
        private CellStyle styleBidOutOfMoney;
        private CellStyle styleAskOutOfMoney;
        private DOMLayoutFlags LayoutFlags = DOMLayoutFlags.None;
        private DOMValueShown ValueShown = DOMValueShown.Position;
        private DOMValueShown OldVal = (DOMValueShown)(-1);
        private string OldValDesc = null;
        private bool ShowLevelI = true;
        private bool ShowSiteName = true;
        private bool ShowQTYTabs = true;
        private bool ShowVolumeTotals = true;
        private bool ShowBalances = true;
        private bool ShowColumnPL = false;
        private bool _showImbalance = false;
        private bool _showOrderTypes = true;
        private ImbalancesPanel _imbalancesPanel = null;
        private float _fontSizeIncrease = 0f;
        private float _baseFontSize = 0f;
        private float _baseFontPadding = 0;
        private int LevelIHeightPadding = 0;
        private int initBelowGridHeight = 0;
        private int WindowWidthWithoutGrid = 0;
        private bool NeedToResizeWindow = false;
        private Color labWhichInitBackColor = Color.Empty;
        private Color labWhichInitForeColor = Color.Empty;
        private string PriceFormat = "-";
        /// <summary>
        /// With only # placeholders a zero prints as an empty string. 1234.56 prints as "1,234.6".
        /// </summary>
        private string PosFormat = "###,###,###.#";
        /// <summary>
        /// The final 0 forces at least one digit, so zero prints "0". 1234567 prints as
        /// "1,234,567".
        /// </summary>
        private string IntFormat = "###,###,###,##0";
        /// <summary>
        /// Up to five decimals are kept and trailing zeros are dropped. 1234.5 prints as "1,234.5"
        /// and 0 prints "0".
        /// </summary>
        private string SizeFormat = "#,###,###,##0.#####";
        /// <summary>
        /// HH gives a 24-hour clock, so half past two in the afternoon prints as "14:30:00".
        /// </summary>
        private string TimeFormat = "HH:mm:ss";
        private IFormatProvider volumeFormatter = new ScaleFormatter();
        private TimeConverter TimeConvert = null;
        /// <summary>
        /// Null here means no time-zone index has been chosen yet.
        /// </summary>
        private int? TimeConvertIndex = null;
        private MTColumns allColumns = new MTColumns(MTColumnListType.DOM);
        private bool _columnsPopulated = false;
        private int _lastWinWidthOnResizeAll = 0;
        private bool ForceOrderColumnResize = false;
        private double TopRowPrice = 0;
        private double PriceAtTop = 0;
        private double PriceAtBot = 0;
        private double Centering = 0;
        /// <summary>
        /// Six entries, non-increasing from 800 down to 50, so only indices 0 to 5 are valid.
        /// </summary>
        private int[] AutoScrollTimes = new int[] { 800, 800, 500, 250, 100, 50 };
        private double _scrollWheelDelta = 0;
        private Bitmap GridBitmap = null;
        /// <summary>
        /// IntPtr.Zero means no grid window handle has been stored yet.
        /// </summary>
        private IntPtr GridHandle = IntPtr.Zero;
        private Transparency Overlay;
        private int _overlayPaintErrors = 0;
        private bool ignoreRibPriceIncChange = false;
        private bool IgnoreCMBChange = false;
        /// <summary>
        /// Both increment tables start empty rather than null.
        /// </summary>
        private decimal[] _incLevel = new decimal[0];
        private decimal[] _incValue = new decimal[0];
        /// <summary>
        /// Decimal keys compare by value, so 1.5m and 1.50m find the same entry. Doubles could miss
        /// each other here through binary rounding.
        /// </summary>
        private Dictionary<decimal, int[]> ShownOrders = new Dictionary<decimal, int[]>();
        // A sample of the Wingdings count glyphs (the first, for two orders), to measure them.
        private string numordersstring = ((char)141).ToString();
        private bool DrawPLs = false;
        private StatusLED StreamerLED = null;
        private LEDStreamerUpdater LEDUpdater = null;
        private int LEDUpdaterCount = 0;
        private bool pauseLED = false;
        private int DOMToolTipID = 0;
        private bool DOMToolTipShown = false;

        #endregion

        #region Mouse, dragging and capsules

        private TradeCapsule CapUnderMouse = null;
        private TradeCapsule MovingCap = null;
        private decimal MovingCapPrice = 0;
        /// <summary>
        /// int.MinValue is a value no grid row takes, so it stands apart from any real position
        /// until a drag stores one.
        /// </summary>
        private int MovingGridY = int.MinValue;
        private int MovingInitScrollPosition = 0;
        private TradeCapsule StickyCap = null;
        private Rectangle StickyCapOldRPill = Rectangle.Empty;
        private TradeCapsule PrevButtonCapsule = null;
        private TradeCapsule ExactlyOneCapOnBuy = null;
        private TradeCapsule ExactlyOneCapOnSell = null;
        /// <summary>
        /// Three capsule slots, all null until filled.
        /// </summary>
        private TradeCapsule[] PlacingCaps = new TradeCapsule[3];
        private int CapIDMidButton = 0;
        private int capInMenuID = 0;
        private long CapsuleButtonClicked = 0;
        private bool ExtendedMoveOnCreate = false;
        private decimal MouseDownPrice = 0;
        private string MouseDownCol = null;
        private decimal OldMousePrice = 0;
        private bool OldShiftPressed = false;
        private bool OldCtrlPressed = false;
        private Cursor CurrentTradeCursor = null;
        private Bitmap CursorImage = null;
        private IntPtr PrevHIcon = IntPtr.Zero;
        private IntPtr PrevDragHIcon = IntPtr.Zero;
        private int ButtonRad = 0;
        /// <summary>
        /// MinButtonRad starts at -1 and MaxButtonRad at 0, so neither holds a measured radius yet.
        /// </summary>
        private int MinButtonRad = -1;
        private int MaxButtonRad = 0;
        private int MinQtyWidth = 0;
        private int OldMinQtyWidth = 0;
        private int LocateX = 0;
        private bool numQtyBuySide = false;
        private MTRibNumericEdit NumSpinControl = null;
        private IntPtr NumSpinHandle = IntPtr.Zero;
        private MTThemedContextMenu _tradeCapsuleMenu = null;
        private MTThemedContextMenu _pegPopupMenu = null;
        private WinHost offsetHost = null;
        private TradeCapsule offsetCap = null;
        private PricePegOffsetType selectedOffsetType = PricePegOffsetType.None;
        private PricePegMode selectedOffsetMode = PricePegMode.None;
        private double selectedOffsetAmount = 0;

        #endregion

        #region Trading

        /// <summary>
        /// The layout order is created up front as a new-order command. _currentOrder stays null
        /// until one is set.
        /// </summary>
        private Order _currentLayoutOrder = new Order(TradeCommandType.NewOrder);
        private Order _currentOrder = null;
        private string _currentOrderID = null;
        private OrderType CurrentOrderType = OrderType.None;
        private TradeScriptFlags CurrentTradeFlags = 0;
        private double TheQty = 0;
        private decimal _lastQTYDefault = 0;
        /// <summary>
        /// The tick and format start as 0.01 and up to three decimals. With that format 12.3456
        /// prints "12.346" and 5 prints "5".
        /// </summary>
        private double _placingOrderTick = 0.01;
        private string PlacingOrderFormat = "###########0.###";
        /// <summary>
        /// double.MinValue starts the average price below any real price.
        /// </summary>
        private double PositionAveragePrice = double.MinValue;
        private double PLQTYCached = 0;
        private bool PLQTYSide = false;
        private string PLQTYSym = null;
        private double PLQTYTheQty = 0;
        private Order JSONPasteTempSavedOrder = null;
        /// <summary>
        /// Client order IDs for pasted JSON orders start counting at 1.
        /// </summary>
        private int JSONPasteClientOrderID = 1;
        /// <summary>
        /// These two enum fields have no initializer, so they hold the enum value 0 until assigned.
        /// </summary>
        private TradeCommandType _flattenReverseAction;
        private CapsuleType _cancelCapType;
        private string _cancelCapUnderMouse = null;
        /// <summary>
        /// DateTime.MinValue makes the last press times start earlier than any real press.
        /// </summary>
        private DateTime LastCancelPressed = DateTime.MinValue;
        private DateTime LastNumQtyConfirmPressed = DateTime.MinValue;
        private DateTime LastOneClickModify = DateTime.MinValue;
        private bool InTradeUpdateDefaults = false;
        private bool _setParamsPausedQTYPanel = false;
        private int _getPosNeeded = 0;
        private int _getTransNeeded = 0;
        private string OldAccountKey = null;
        private TradeSettingsUser lastSubscribedSettings = null;
        private MTTradeTicketSettings _lastSettings = null;
        private SymbolType _lastSettingsSymbolType;
        private string _lastSettingsAccountKey = null;
        /// <summary>
        /// Starts empty and holds strings only.
        /// </summary>
        private List<string> OpenedEditors = new List<string>();

        #endregion
    }
}
