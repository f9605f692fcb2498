/*
 * Exposes user preferences for trading, chart display, window management and sharing as static
 * properties of the partial MTSettings class, each backed by a field or dictionary in RUserConfig.
 * Category and MTProperty attributes give a settings editor the group, label, control type and
 * range; the setters do no range checks themselves. Many setters compare with the stored value
 * and, only on a real change, store it and raise one of the class's PropertyChanged events through
 * OnPropertyChangedAsync so open windows can refresh. Other setters store silently, and readers
 * see the new value on their next read. Keyed helpers keep per-window, per-panel and per-type
 * entries, creating defaults for unknown keys and handing out copies of share actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Win.C1Command;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using static PRIRONOR.TradeAccount;
using PRIRONOR.Charting;
using C1.Win.C1Input;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        #region charts

        /// <summary>
        /// String form of CHART_TradeFillsImage for the Options editor, whose MTDisplayValues list
        /// the marker choices. The getter returns the enum's name, and the setter converts a name
        /// back to ChartFillImage before storing it through the typed property.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Fill shown as:", PropDisplayType.Options)]
        [MTDisplayValues("None", "Arrow", "Dot", "Circle", "Diamond")]
        public static string CHART_TradeFillsImageSETTINGS
        {
            get { return CHART_TradeFillsImage.ToString(); }
            set
            {
                ChartFillImage c;
                // The result is tested with "is", so a name that does not resolve to a
                // ChartFillImage leaves the setting unchanged, with no error and no event.
                object o = EnumUtil.GetEnumFromName(typeof(ChartFillImage), value);
                if (o is ChartFillImage)
                {
                    c = (ChartFillImage)o;
                    CHART_TradeFillsImage = c;
                }
            }
        }

        /// <summary>
        /// Typed fill-marker setting. Besides the user config, it also drives the static
        /// ChartWindow.TradeFilledImage that charts draw with.
        /// </summary>
        public static ChartFillImage CHART_TradeFillsImage
        {
            get
            {
                return RUserConfig.CHART_TradeFillsImage;
            }
            set
            {
                // Only a real change is written. The config is updated first, then ChartWindow,
                // then ChartSettingsChanged is raised (not TradeSettingsChanged), so handlers
                // already see both stores updated.
                if (RUserConfig.CHART_TradeFillsImage != value)
                {
                    RUserConfig.CHART_TradeFillsImage = value;
                    ChartWindow.TradeFilledImage = value;
                    OnPropertyChangedAsync(MTSettings.ChartSettingsChanged, "CHART_TradeFillsImage");
                }
            }
        }

        /// <summary>
        /// The setter has no change check and raises no event, so open charts pick up a new value
        /// only when they next read it.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Show the Order Price on the Y axis")]
        public static bool TRADE_ShowOrderPriceOnYAxis
        {
            get
            {
                return RUserConfig.TRADE_ShowOrderPriceOnYAxis;
            }
            set
            {
                RUserConfig.TRADE_ShowOrderPriceOnYAxis = value;
            }
        }

        /// <summary>
        /// On a change, raises TradeSettingsChanged with this property's name so trading displays
        /// can redraw their price capsules.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Show price on capsule", PropDisplayType.Checkbox, true)]
        public static bool TRADE_ChartShowPriceOnCapsule
        {
            get
            {
                return RUserConfig.TRADE_ChartShowPriceOnCapsule;
            }
            set
            {
                if (RUserConfig.TRADE_ChartShowPriceOnCapsule != value)
                {
                    RUserConfig.TRADE_ChartShowPriceOnCapsule = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ChartShowPriceOnCapsule");
                }
            }
        }

        /// <summary>
        /// Same change-check-then-notify pattern as the capsule setting, raising
        /// TradeSettingsChanged.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Show Price Line across whole chart", PropDisplayType.Checkbox, false)]
        public static bool TRADE_ShowPriceAcrossWholeChart
        {
            get
            {
                return RUserConfig.TRADE_ShowPriceAcrossWholeChart;
            }
            set
            {
                if (RUserConfig.TRADE_ShowPriceAcrossWholeChart != value)
                {
                    RUserConfig.TRADE_ShowPriceAcrossWholeChart = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ShowPriceAcrossWholeChart");
                }
            }
        }

        /// <summary>
        /// Raises TradeSettingsChanged only when the stored flag actually flips; setting the same
        /// value twice notifies nobody.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Show Fill Size for filled transactions", PropDisplayType.Checkbox, true)]
        public static bool TRADE_ChartShowFilledTransSize
        {
            get
            {
                return RUserConfig.TRADE_ChartShowFilledTransSize;
            }
            set
            {
                if (RUserConfig.TRADE_ChartShowFilledTransSize != value)
                {
                    RUserConfig.TRADE_ChartShowFilledTransSize = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ChartShowFilledTransSize");
                }
            }
        }


        /// <summary>
        /// Same pattern as the fill-size setting; the two flags are stored and notified
        /// independently.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Show lines connecting Fills to Fill Size", PropDisplayType.Checkbox, true)]
        public static bool TRADE_ChartShowFilledLines
        {
            get
            {
                return RUserConfig.TRADE_ChartShowFilledLines;
            }
            set
            {
                if (RUserConfig.TRADE_ChartShowFilledLines != value)
                {
                    RUserConfig.TRADE_ChartShowFilledLines = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ChartShowFilledLines");
                }
            }
        }


        /// <summary>
        /// The 5 to 30 range from MTDisplayMinMax only guides the editor. The setter stores any
        /// float it is given.
        /// </summary>
        [Category("ChartsDisplay")]
        [MTProperty("TRADING - Capsule Font Size", PropDisplayType.Numeric, null, 3)]
        [MTDisplayMinMax(5, 30, .25)]
        public static float TRADE_CapsuleFontSize
        {
            get
            {
                return RUserConfig.TRADE_CapsuleFontSize;
            }
            set
            {
                // The comparison is an exact float comparison: writing 10.25 over 10.25 raises
                // nothing, while 10.25 over 10.2500001 stores the new value and notifies.
                if (RUserConfig.TRADE_CapsuleFontSize != value)
                {
                    RUserConfig.TRADE_CapsuleFontSize = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_CapsuleFontSize");
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, this has no Category or MTProperty attribute, and its setter
        /// raises no event.
        /// </summary>
        public static ChartPosValueShown TRADE_ChartPosValueShown
        {
            get
            {
                return RUserConfig.TRADE_ChartPosValueShown;
            }
            set
            {
                RUserConfig.TRADE_ChartPosValueShown = value;
            }
        }
        #endregion

        #region trader settings
        /// <summary>
        /// The allowed range starts at 0. The setter stores without a change check or notification.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("# of seconds that a filled order remains on the Chart/DOM", PropDisplayType.Numeric, 20)]
        [MTDisplayMinMax(0, 99999)]
        public static int TRADE_ChartFilledDisplayTime
        {
            get
            {
                return RUserConfig.TRADE_ChartFilledDisplayTime;
            }
            set
            {
                RUserConfig.TRADE_ChartFilledDisplayTime = value;
            }
        }
        /// <summary>
        /// The editor range is 1 to 300 seconds. The value is stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("# of seconds that error notification stays up", PropDisplayType.Numeric, 20)]
        [MTDisplayMinMax(1, 300)]
        public static int TRADE_ErrorTooltipDuration
        {
            get
            {
                return RUserConfig.TRADE_ErrorTooltipDuration;
            }
            set
            {
                RUserConfig.TRADE_ErrorTooltipDuration = value;
            }
        }

        /// <summary>
        /// This flag and the single-click flag are stored independently, so both can be true;
        /// nothing here reconciles them.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Double-click on BID/ASK to open a trade ticket")]
        public static bool TRADE_DoubleClickBidAskToTrade
        {
            get
            {
                return RUserConfig.TRADE_DoubleClickBidAskToTrade;
            }
            set
            {
                RUserConfig.TRADE_DoubleClickBidAskToTrade = value;
            }
        }

        [Category("TradingGeneral")]
        [MTProperty("Single-click on BID/ASK to open a trade ticket")]
        public static bool TRADE_SingleClickBidAskToTrade
        {
            get
            {
                return RUserConfig.TRADE_SingleClickBidAskToTrade;
            }
            set
            {
                RUserConfig.TRADE_SingleClickBidAskToTrade = value;
            }
        }

        [Category("TradingGeneral")]
        [MTProperty("Double-click on LAST to open a trade ticket")]
        public static bool TRADE_DoubleClickLastToTrade
        {
            get
            {
                return RUserConfig.TRADE_DoubleClickLastToTrade;
            }
            set
            {
                RUserConfig.TRADE_DoubleClickLastToTrade = value;
            }
        }

        /// <summary>
        /// A plain pass-through. Readers consult it at the moment a click or menu trade is
        /// dispatched.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("BID/ASK/LAST Click or Menu Trade sent to all open trade tickets")]
        public static bool TRADE_SendToAllTradeTickets
        {
            get
            {
                return RUserConfig.TRADE_SendToAllTradeTickets;
            }
            set
            {
                RUserConfig.TRADE_SendToAllTradeTickets = value;
            }
        }
        [Category("TradingGeneral")]
        [MTProperty("Level II double-click restricts trade ticket QTY")]
        public static bool TRADE_RestrictToL2QTY
        {
            get
            {
                return RUserConfig.TRADE_RestrictToL2QTY;
            }
            set
            {
                RUserConfig.TRADE_RestrictToL2QTY = value;
            }
        }

        /// <summary>
        /// Raises TradeSettingsChanged on change, so open tickets can update their confirm
        /// behaviour.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Confirm all transactions before submitting")]
        public static bool TRADE_ConfirmSubmit
        {
            get
            {
                return RUserConfig.TRADE_ConfirmSubmit;
            }
            set
            {
                if (RUserConfig.TRADE_ConfirmSubmit != value)
                {
                    RUserConfig.TRADE_ConfirmSubmit = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ConfirmSubmit");
                }
            }
        }

        /// <summary>
        /// Kept separate from TRADE_ConfirmSubmit; each raises TradeSettingsChanged under its own
        /// name.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Confirm Flatten/Reverse before submitting")]
        public static bool TRADE_ConfirmFlattenReverse
        {
            get
            {
                return RUserConfig.TRADE_ConfirmFlattenReverse;
            }
            set
            {
                if (RUserConfig.TRADE_ConfirmFlattenReverse != value)
                {
                    RUserConfig.TRADE_ConfirmFlattenReverse = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ConfirmFlattenReverse");
                }
            }
        }

        /// <summary>
        /// Stored silently, with no change check.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Show notification of a successful order submission")]
        public static bool TRADE_ShowSuccessSubmit
        {
            get
            {
                return RUserConfig.TRADE_ShowSuccessSubmit;
            }
            set
            {
                RUserConfig.TRADE_ShowSuccessSubmit = value;
            }
        }

        /// <summary>
        /// Notifies through TradeSettingsChanged so open trading screens can switch their tooltips
        /// on or off.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Show hover tooltips on trading screens")]
        public static bool TRADE_ShowHoverTooltips
        {
            get
            {
                return RUserConfig.TRADE_ShowHoverTooltips;
            }
            set
            {
                if (RUserConfig.TRADE_ShowHoverTooltips != value)
                {
                    RUserConfig.TRADE_ShowHoverTooltips = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_ShowHoverTooltips");
                }
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Show Account View / Transactions after submitting new order")]
        public static bool TRADE_ShowTransactionsAfterSubmit
        {
            get
            {
                return RUserConfig.TRADE_ShowTransactionsAfterSubmit;
            }
            set
            {
                RUserConfig.TRADE_ShowTransactionsAfterSubmit = value;
            }
        }

        /// <summary>
        /// Raised by DOM_ShowCursorPL further down. The DOM order-type and quick-button settings
        /// that follow raise TradeSettingsChanged instead.
        /// </summary>
        public static event PropertyChangedEventHandler DOMSettingsChanged;

        /// <summary>
        /// Raises TradeSettingsChanged, not DOMSettingsChanged, when toggled.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("DOM: Automatic Order Type (STOP or LIMIT depending on above/below LAST)")]
        public static bool TRADE_DOM_AutoOrderType
        {
            get
            {
                return RUserConfig.TRADE_DOM_AutoOrderType;
            }
            set
            {
                if (RUserConfig.TRADE_DOM_AutoOrderType != value)
                {
                    RUserConfig.TRADE_DOM_AutoOrderType = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_DOM_AutoOrderType");
                }
            }
        }

        /// <summary>
        /// Stored as an int chosen through the Options editor. The setter accepts any int without
        /// checking it against the three listed choices.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("DOM: Quick Order Button Default:", PropDisplayType.Options)]
        [MTDisplayValues("Buy Market/Sell Market", "Buy Bid/Sell Ask", "Buy Ask/Sell Bid")]
        public static int TRADE_DOM_QuickOrderButtonDefaults
        {
            get
            {
                return RUserConfig.TRADE_DOM_QuickOrderButtonDefaults;
            }
            set
            {
                if (RUserConfig.TRADE_DOM_QuickOrderButtonDefaults != value)
                {
                    RUserConfig.TRADE_DOM_QuickOrderButtonDefaults = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_DOM_QuickOrderButtonDefaults");
                }
            }
        }

        /// <summary>
        /// Raises TradeSettingsChanged on change so Level II layouts can swap their button sides.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("LEVEL II: BUY button on right")]
        public static bool TRADE_L2_BuyOnRight
        {
            get
            {
                return RUserConfig.TRADE_L2_BuyOnRight;
            }
            set
            {
                if (RUserConfig.TRADE_L2_BuyOnRight != value)
                {
                    RUserConfig.TRADE_L2_BuyOnRight = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_L2_BuyOnRight");
                }
            }
        }


        /// <summary>
        /// Raises TradeSettingsChanged on change under the property's own name.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("LEVEL II: Trade Ticket on bottom")]
        public static bool TRADE_L2_TicketOnButtom
        {
            get
            {
                return RUserConfig.TRADE_L2_TicketOnButtom;
            }
            set
            {
                if (RUserConfig.TRADE_L2_TicketOnButtom != value)
                {
                    RUserConfig.TRADE_L2_TicketOnButtom = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_L2_TicketOnButtom");
                }
            }
        }

        /// <summary>
        /// Raises TradeSettingsChanged on change; the event carries the property name so handlers
        /// can tell the settings apart.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("TRADE TICKET: Use Compact Trade Ticket (No conditional orders)")]
        public static bool TRADE_UseCompactTradeTicket
        {
            get
            {
                return RUserConfig.TRADE_UseCompactTradeTicket;
            }
            set
            {
                if (RUserConfig.TRADE_UseCompactTradeTicket != value)
                {
                    RUserConfig.TRADE_UseCompactTradeTicket = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_UseCompactTradeTicket");
                }
            }
        }

        /// <summary>
        /// Same change-then-notify pattern, raising TradeSettingsChanged.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("TRADE TICKET: Use Action Buttons (Buy, Sell, etc) instead of a dropdown selection")]
        public static bool TRADE_UseActionButtons
        {
            get
            {
                return RUserConfig.TRADE_UseActionButtons;
            }
            set
            {
                if (RUserConfig.TRADE_UseActionButtons != value)
                {
                    RUserConfig.TRADE_UseActionButtons = value;
                    OnPropertyChangedAsync(TradeSettingsChanged, "TRADE_UseActionButtons");
                }
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("TRADE TICKET: Clear after successful order submission")]
        public static bool TRADE_ClearOnSubmit
        {
            get
            {
                return RUserConfig.TRADE_ClearOnSubmit;
            }
            set
            {
                RUserConfig.TRADE_ClearOnSubmit = value;
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("TRADE TICKET: Pause Price Peg updates when hovering over Action buttons (BUY, SELL, etc)")]
        public static bool TRADE_PausePricePegOnActionHover
        {
            get
            {
                return RUserConfig.TRADE_PausePricePegOnActionHover;
            }
            set
            {
                RUserConfig.TRADE_PausePricePegOnActionHover = value;
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("TRADE TICKET: Do not use default QTY")]
        public static bool TRADE_DoNotDefaultQTY
        {
            get
            {
                return RUserConfig.TRADE_DoNotDefaultQTY;
            }
            set
            {
                RUserConfig.TRADE_DoNotDefaultQTY = value;
            }
        }

        /// <summary>
        /// Has no editor attributes; it is read and written only through code.
        /// </summary>
        public static bool TRADE_PromptToAutoConfigure
        {
            get
            {
                return RUserConfig.TRADE_PromptToAutoConfigure;
            }
            set
            {
                RUserConfig.TRADE_PromptToAutoConfigure = value;
            }
        }

        /// <summary>
        /// Stores the QTY tab display option for one window type. Returns at once for a null or
        /// blank key. Otherwise it overwrites the existing KeyVal's V or adds a new KeyVal, always
        /// storing the enum's integer as a string. For example, an option whose value is 2 is
        /// stored as "2".
        /// </summary>
        public static void SetTabQTYItems(string winType, TabQTYDisplayOptions value)
        {
            if (string.IsNullOrWhiteSpace(winType)) return;
            // Locks on the dictionary itself, the same object GetTabQTYItems locks on, so reads
            // and updates of the entries do not interleave.
            lock (RUserConfig.TabQTYItems)
            {
                if (RUserConfig.TabQTYItems.ContainsKey(winType))
                    RUserConfig.TabQTYItems[winType].V = ((int)value).ToString();
                else
                    RUserConfig.TabQTYItems.Add(winType, new KeyVal(winType, ((int)value).ToString()));
            }
            // Raised outside the lock, and on every call with a valid key, even when the stored
            // option did not change.
            OnPropertyChangedAsync(TabQTYDisplayOptionsChanged, "SetTabQTYItems");
        }

        /// <summary>
        /// Shared by the per-window QTY entries and TRADE_TabQTYCustValues; the property name in
        /// the event arguments tells them apart.
        /// </summary>
        public static event PropertyChangedEventHandler TabQTYDisplayOptionsChanged;

        /// <summary>
        /// Reads the per-window QTY option and falls back to the global TRADE_TabQTYDisplayOptions
        /// for a blank key or a window type with no entry.
        /// </summary>
        public static TabQTYDisplayOptions GetTabQTYItems(string winType)
        {
            lock (RUserConfig.TabQTYItems)
            {
                if (!string.IsNullOrWhiteSpace(winType) && RUserConfig.TabQTYItems.ContainsKey(winType))
                {
                    // Parses the stored string back to an int through the TryParse extension, with
                    // (int)0 as its argument, and casts the result to the enum. For example, "2"
                    // becomes option 2.
                    return (TabQTYDisplayOptions)RUserConfig.TabQTYItems[winType].V.TryParse((int)0);
                }
            }

            // Reached both for a blank key and for an unknown window type. The fallback is not
            // added to the dictionary.
            return RUserConfig.TRADE_TabQTYDisplayOptions;
        }

        /// <summary>
        /// Custom QTY values, stored as a single string.
        /// </summary>
        public static string TRADE_TabQTYCustValues
        {
            get
            {
                return RUserConfig.TRADE_TabQTYCustValues;
            }
            set
            {
                // An equal string returns early, so no event is raised. Otherwise
                // TabQTYDisplayOptionsChanged fires, the same event the per-window setter uses.
                if (RUserConfig.TRADE_TabQTYCustValues == value) return;
                RUserConfig.TRADE_TabQTYCustValues = value;
                OnPropertyChangedAsync(TabQTYDisplayOptionsChanged, "TRADE_TabQTYCustValues");
            }
        }

        /// <summary>
        /// Number of days, with an editor range of 0 to 10. Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Save the Trade Log between sessions for X Days (Default 1):", PropDisplayType.Numeric, 1)]
        [MTDisplayMinMax(0, 10)]
        public static int TRADE_SaveTradelogDays
        {
            get
            {
                return RUserConfig.TRADE_SaveTradelogDays;
            }
            set
            {
                RUserConfig.TRADE_SaveTradelogDays = value;
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Save Trade Beads Between Sessions")]
        public static bool TRADE_SaveTradeBeads
        {
            get
            {
                return RUserConfig.TRADE_SaveTradeBeads;
            }
            set
            {
                RUserConfig.TRADE_SaveTradeBeads = value;
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("TradingGeneral")]
        [MTProperty("Share Trade Beads Between Charts")]
        public static bool TRADE_ShareTradeBeads
        {
            get
            {
                return RUserConfig.TRADE_ShareTradeBeads;
            }
            set
            {
                RUserConfig.TRADE_ShareTradeBeads = value;
            }
        }

        /// <summary>
        /// Filed under AppGeneral although it sits among the trading settings. Its range is 0 to 5
        /// days.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Save the Alert Log between sessions for X Days (Default 1):", PropDisplayType.Numeric, 1)]
        [MTDisplayMinMax(0, 5)]
        public static int SaveAlertlogDays
        {
            get
            {
                return RUserConfig.SaveAlertlogDays;
            }
            set
            {
                RUserConfig.SaveAlertlogDays = value;
            }
        }

        #endregion


        #region last version info

        /// <summary>
        /// Finds the last share action for an object's runtime type (keyed by the full type name),
        /// falling back to the global LastShareAction. A null object returns null.
        /// </summary>
        public static ShareAction GetLastShareAction(ISharableObject sharedObject, ShareTypes shareType)
        {
            if (sharedObject == null) return null;
            string type = sharedObject.GetType().FullName;
            ShareAction s = null;

            lock (RUserConfig.LastShareActionByType)
            {
                // The per-type dictionary is read under its own lock, the same one
                // SetLastShareAction takes.
                s = RUserConfig.LastShareActionByType.GetValue(type);
            }
            // A type never shared before uses the most recent action of any type.
            if (s == null) s = LastShareAction;

            // Returns a copy, so callers can edit the result without changing the saved action. It
            // returns null only when neither a per-type nor a global action exists.
            return s?.Copy();
        }

        /// <summary>
        /// Records a share action both globally and, when an object is given, under its runtime
        /// type's full name. A null action is ignored and changes nothing.
        /// </summary>
        public static void SetLastShareAction(ISharableObject sharedObject, ShareAction value)
        {
            if (value == null) return;
            // Copies first so the caller's instance is left untouched, then clears FileName so a
            // saved action never carries a file name into a later share.
            value = value.Copy();
            value.FileName = null;

            // Updated even when sharedObject is null, so the global fallback always reflects the
            // latest share.
            LastShareAction = value;
            if (sharedObject != null)
            {
                string type = sharedObject.GetType().FullName;
                lock (RUserConfig.LastShareActionByType)
                {
                    // The global slot and the per-type entry hold the same copied instance.
                    // GetLastShareAction copies again on the way out.
                    RUserConfig.LastShareActionByType.AddIfNotExistsElseUpdate(type, value);
                }
            }
        }

        /// <summary>
        /// The global fallback used by GetLastShareAction.
        /// </summary>
        public static ShareAction LastShareAction
        {
            get
            {
                return RUserConfig.LastShareAction;
            }
            set
            {
                RUserConfig.LastShareAction = value;
            }
        }

        /// <summary>
        /// Reads and writes the same RUserConfig.LastShareAction field as LastShareAction, so
        /// setting either one changes both.
        /// </summary>
        public static ShareAction QuickShareAction
        {
            get
            {
                return RUserConfig.LastShareAction;
            }
            set
            {
                RUserConfig.LastShareAction = value;
            }
        }

        #endregion
        /// <summary>
        /// Dictionary of price increment by symbol.
        /// </summary>
        public static SafeSerializableDictionary<string, decimal> DOMSymbolPriceInc
        {
            // Returns the live dictionary from the user config. Callers add or change entries on
            // it directly, and there is no setter or change event.
            get
            {
                return RUserConfig.DOMSymbolPriceInc;
            }
        }

        /// <summary>
        /// Raises DOMSettingsChanged, not TradeSettingsChanged, when toggled.
        /// </summary>
        public static bool DOM_ShowCursorPL
        {
            get
            {
                return RUserConfig.DOM_ShowCursorPL;
            }
            set
            {
                if (RUserConfig.DOM_ShowCursorPL != value)
                {
                    RUserConfig.DOM_ShowCursorPL = value;
                    OnPropertyChangedAsync(MTSettings.DOMSettingsChanged, "DOM_ShowCursorPL");
                }
            }
        }

        /// <summary>
        /// Gets the OrderType's to exclude from a panel.
        /// </summary>
        public static OrderType GetOrderTypePanelExcludes(string key)
        {
            // Default exclusions are the Bulk, TWAP, VWAP and VPOC order types combined as flags.
            // A blank key gets these defaults without anything being stored.
            OrderType ot = OrderType.BulkOrder | OrderType.TWAPOrder | OrderType.VWAPOrder | OrderType.VPOCOrder;
            if (!string.IsNullOrWhiteSpace(key))
            {
                // For a new key, the same four-flag default is added to the config and returned,
                // so later calls return the stored value. The lambda repeats the default from the
                // line above, so both must change together.
                ot = RUserConfig.TRADE_OrderTypePanelExcludes.GetValueAddIfNotExist(key, ()=> { return OrderType.BulkOrder | OrderType.TWAPOrder | OrderType.VWAPOrder | OrderType.VPOCOrder; });
            }
            return ot;
        }

        /// <summary>
        /// A blank key is ignored. Otherwise it adds or replaces the key's exclusion flags.
        /// </summary>
        public static void SetOrderTypePanelExcludes(string key, OrderType value)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                RUserConfig.TRADE_OrderTypePanelExcludes.AddIfNotExistsElseUpdate(key, value);
            }
        }

        /// <summary>
        /// Returns the saved button order for a panel key. A blank key gives null, not an empty
        /// list.
        /// </summary>
        public static List<string> GetSavedOrderButtonOrder(string key)
        {
            List<string> el = null;
            if (!string.IsNullOrWhiteSpace(key))
            {
                // An unknown key is stored with an empty string, so it yields an empty list now
                // and on later reads.
                var savedEmpOrder = RUserConfig.SavedOrderButtonOrders.GetValueAddIfNotExist(key, ()=> { return ""; });
                // The split drops empty entries, so an empty string or doubled separators produce
                // no blank button names.
                el = savedEmpOrder.Split(SAVEDORDERBUTTON_SplitSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return el;
        }

        /// <summary>
        /// Stores the order by joining names with SAVEDORDERBUTTON_Separator, which must match
        /// SAVEDORDERBUTTON_SplitSeparator for GetSavedOrderButtonOrder to split it back. A name
        /// containing the separator would come back as several entries. A blank key is ignored, and
        /// value must not be null, since string.Join throws on a null sequence.
        /// </summary>
        public static void SetSavedOrderButtonOrder(string key, List<string> value)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                RUserConfig.SavedOrderButtonOrders.AddIfNotExistsElseUpdate(key, string.Join(SAVEDORDERBUTTON_Separator, value));
            }
        }

        #region Global Settings
        /// <summary>
        /// Raised by most of the trading and capsule setters in this class on a real change.
        /// </summary>
        public static event PropertyChangedEventHandler TradeSettingsChanged;
        public static event PropertyChangedEventHandler GlobalVolumeChanged;

        /// <summary>
        /// Returns the stored display time zone id, or the local machine's zone id when none is
        /// stored. As a side effect, the getter keeps Shared.Halts.DisplayTimeZoneID equal to the
        /// returned id.
        /// </summary>
        [Category("AppGeneral")]
        public static string DisplayTimeZoneID
        {
            get
            {
                var timezoneid = RUserConfig.DisplayTimeZoneID; 
                if (!string.IsNullOrWhiteSpace(timezoneid))
                {
                    // Halts is reassigned only when it differs, so repeated reads do not rewrite
                    // it.
                    if (Shared.Halts.DisplayTimeZoneID == null || Shared.Halts.DisplayTimeZoneID != timezoneid)
                        Shared.Halts.DisplayTimeZoneID = timezoneid;
                    return timezoneid;
                }
                else
                {
                    // With a blank stored id, Halts follows TimeZoneInfo.Local.Id. The blank is
                    // not replaced in RUserConfig, so the local zone is looked up again on each
                    // read.
                    if (Shared.Halts.DisplayTimeZoneID == null || Shared.Halts.DisplayTimeZoneID != System.TimeZoneInfo.Local.Id)
                        Shared.Halts.DisplayTimeZoneID = System.TimeZoneInfo.Local.Id;
                    return System.TimeZoneInfo.Local.Id;
                }
            }
            set
            {
                // Compares with the raw stored id, not the effective one. Setting the local zone's
                // id while nothing is stored therefore still counts as a change and raises the
                // event.
                if (RUserConfig.DisplayTimeZoneID != value)
                {
                    RUserConfig.DisplayTimeZoneID = value;
                    OnPropertyChangedAsync(MTSettings.DisplayTimeZoneIDChanged, "DisplayTimeZoneID");
                    // Halts is updated after the event is queued. A blank value is copied to Halts
                    // here, and the next getter call replaces it with the local id.
                    Shared.Halts.DisplayTimeZoneID = value;
                }
            }
        }

        public static event PropertyChangedEventHandler DisplayTimeZoneIDChanged;

        /// <summary>
        /// Backed by GC_Call_Sec rather than RUserConfig. The 5 to 99999 range applies only to the
        /// editor.
        /// </summary>
        [Category("AppGeneralDev")]
        [MTProperty("GC Frequency in seconds", PropDisplayType.Numeric, null, 3, "Default 30")]
        [MTDisplayMinMax(5, 99999)]
        public static int APP_GCFrequency
        {
            get
            {
               return GC_Call_Sec;
            }
            set
            {
                GC_Call_Sec = value;
            }
        }

        [Category("AppGeneral")]
        [MTProperty("Bring All Windows to Front When One Window is clicked")]
        public static bool BringWindowsToFrontWhenActive
        {
            get
            {
                // Before the user config is loaded, the getter reports true rather than reading
                // RUserConfig. The setter has no such guard.
                return RUserConfigLoaded ? RUserConfig.BringWindowsToFrontWhenActive : true;
            }
            set
            {
                // On a change, stores the value, pushes it to RegWin.MTManagedWindow, then raises
                // WindowManagementChanged so window handlers see the new behaviour.
                if (RUserConfig.BringWindowsToFrontWhenActive != value)
                {
                    RUserConfig.BringWindowsToFrontWhenActive = value;
                    RegWin.MTManagedWindow.BringWindowsToFrontWhenActive = value;
                    OnPropertyChangedAsync(WindowManagementChanged, "BringWindowsToFrontWhenActive");
                }
            }
        }

        /// <summary>
        /// Raises WindowManagementChanged on change.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Separate Task Bar Icon for Portfolios")]
        public static bool SeparateIconForPortfolios
        {
            get
            {
                return RUserConfig.SeparateIconForPortfolios;
            }
            set
            {
                if (RUserConfig.SeparateIconForPortfolios != value)
                {
                    RUserConfig.SeparateIconForPortfolios = value;
                    OnPropertyChangedAsync(WindowManagementChanged, "SeparateIconForPortfolios");
                }
            }
        }

        /// <summary>
        /// The effective value. A separate icon is forced on whenever windows are not brought to
        /// front together. For example, stored false with bring-to-front false gives true, and
        /// stored false with bring-to-front true gives false.
        /// </summary>
        public static bool SeparateIconForPortfoliosGET
        {
            get
            {
                return RUserConfig.SeparateIconForPortfolios || !MTSettings.BringWindowsToFrontWhenActive;
            }
        }

        /// <summary>
        /// Raises WindowManagementChanged on change.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Separate Task Bar Icon for Child Windows (Charts, Level II, Raw Data, etc)")]
        public static bool SeparateIconForChildWindows
        {
            get
            {
                return RUserConfig.SeparateIconForChildWindows;
            }
            set
            {
                if (RUserConfig.SeparateIconForChildWindows != value)
                {
                    RUserConfig.SeparateIconForChildWindows = value;
                    OnPropertyChangedAsync(WindowManagementChanged, "SeparateIconForChildWindows");
                }
            }
        }

        /// <summary>
        /// Same rule as the portfolio version. It reads through the SeparateIconForChildWindows
        /// property, which returns the same stored flag.
        /// </summary>
        public static bool SeparateIconForChildWindowsGET
        {
            get
            {
                return SeparateIconForChildWindows || !BringWindowsToFrontWhenActive;
            }
        }

        /// <summary>
        /// Raises WindowManagementChanged on change.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Separate Task Bar Icon for Trading Windows")]
        public static bool SeparateIconForTradingWindows
        {
            get
            {
                return RUserConfig.SeparateIconForTradingWindows;
            }
            set
            {
                if (RUserConfig.SeparateIconForTradingWindows != value)
                {
                    RUserConfig.SeparateIconForTradingWindows = value;
                    OnPropertyChangedAsync(WindowManagementChanged, "SeparateIconForTradingWindows");
                } 
            }
        }

        /// <summary>
        /// Effective value for trading windows: the stored flag, or true when
        /// BringWindowsToFrontWhenActive is off.
        /// </summary>
        public static bool SeparateIconForTradingWindowsGET
        {
            get
            {
                return RUserConfig.SeparateIconForTradingWindows || !BringWindowsToFrontWhenActive;
            }
        }

        /// <summary>
        /// Raises WindowManagementChanged on change.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Child Windows on Top (Charts, Level II, etc)")]
        public static bool ChildWindowsOnTop
        {
            get
            {
                return RUserConfig.ChildWindowsOnTop;
            }
            set
            {
                if (RUserConfig.ChildWindowsOnTop != value)
                {
                    RUserConfig.ChildWindowsOnTop = value;
                    OnPropertyChangedAsync(WindowManagementChanged, "ChildWindowsOnTop");
                }
            }

        }

        /// <summary>
        /// Raised by the bring-to-front, taskbar icon and child-on-top settings.
        /// </summary>
        public static event PropertyChangedEventHandler WindowManagementChanged;

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Minimize to Taskbar Notification Area")]
        public static bool MinimizeToNotificationArea
        {
            get
            {
                return RUserConfig.MinimizeToNotificationArea;
            }
            set
            {
                RUserConfig.MinimizeToNotificationArea = value;
            }
        }

        /// <summary>
        /// A BoolOptions setting, so the editor presents the two labels as the two states of this
        /// bool. Stored silently.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Restore from Taskbar Notification Area on: ", PropDisplayType.BoolOptions)]
        [MTDisplayValues("Double Click", "Single Click")]
        public static bool RestoreNotificationAreaOnDoubleClick
        {
            get
            {
                return RUserConfig.RestoreNotificationAreaOnDoubleClick;
            }
            set
            {
                RUserConfig.RestoreNotificationAreaOnDoubleClick = value;
            }
        }

        /// <summary>
        /// Stored silently.
        /// </summary>
        [Category("AppGeneral")]
        [MTProperty("Show Window Locator When Bringing up Existing Window")]
        public static bool ShowWinLocator
        {
            get
            {
                return RUserConfig.ShowWinLocator;
            }
            set
            {
                RUserConfig.ShowWinLocator = value;
            }
        }

        /// <summary>
        /// Has a Category but no MTProperty attribute. Stored silently.
        /// </summary>
        [Category("AppGeneral")]
        public static bool SnapWindowsEnabled
        {
            get
            {
                return RUserConfig.SnapWindowsEnabled;
            }
            set
            {
                RUserConfig.SnapWindowsEnabled = value;
            }
        }

        [Category("AppGeneral")]
        public static int SnapDistance
        {
            get
            {
                return RUserConfig.SnapDistance;
            }
            set
            {
                // The value is assigned to MTManagedWindow first and then read back from it, so
                // the config saves whatever SnapDistance holds after assignment, not necessarily
                // the raw input.
                RegWin.MTManagedWindow.SnapDistance = value;
                RUserConfig.SnapDistance = RegWin.MTManagedWindow.SnapDistance;
            }
        }

        /// <summary>
        /// Compares and stores only on change, but raises no event.
        /// </summary>
        [Category("AppGeneral")]
        public static PortValueBasisEnum PortValueBasis
        {
            get
            {
                return RUserConfig.PortValueBasis;
            }
            set
            {
                if (RUserConfig.PortValueBasis != value)
                {
                    RUserConfig.PortValueBasis = value;
                }
            }
        }

        #endregion
    }
}
