/*
 * Maps a chart window's display, trading and overlay options onto bits of the shared LayoutFlags
 * value and keeps the chart-type ribbon in step with them. Chart-type modifiers such as HA, SC,
 * Hollow and HLCOnly are stored as separate bits, but each getter reports its bit only for the
 * chart types that support it. Turning SC on clears HA, Hollow and HLCOnly, and turning any of
 * those on clears SC. Most setters compare with the getter, flip one bit, then call
 * OnChartTypeChanged, TradePopulateAccountData or a chart reload. UpdateRibChartType and
 * GetChartTypeText read the same getters to set button states, visibility and the label, and
 * setting the timeframe ID moves alert trendlines and drawing subscriptions before raising
 * ChartTimeframeIDChanged.
 */
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region Ribbon Styles

        /// <summary>
        /// Syncs the chart-type ribbon group with the current ChartType and modifier flags. Pressed
        /// states come from the modifier getters, visibility follows the same chart-type lists
        /// those getters use, and the label text comes from GetChartTypeText. Each modifier button
        /// is null-checked before use.
        /// </summary>
        private void UpdateRibChartType()
        {
            // Captured once and used by the first and third switches and the toggle loop; the
            // Hollow switch reads ChartType again.
            var ctype = this.ChartType;
            if (ribButtonHLCOnly != null) ribButtonHLCOnly.Pressed = ChartTypeHLCOnly;
            if (ribButtonHA != null) ribButtonHA.Pressed = ChartTypeHA;
            if (ribButtonHollow != null) ribButtonHollow.Pressed = ChartTypeHollow;
            if (ribButtonSC != null) ribButtonSC.Pressed = ChartTypeSC;
            if (ribButtonLC != null) ribButtonLC.Pressed = ChartTypeLC;
            if (ribButtonHL != null) ribButtonHL.Pressed = ChartTypeHL;
            if (ribButtonMIDPOINT != null) ribButtonMIDPOINT.Pressed = ChartTypeMIDPOINT;

            // Visibility for HA, SC and HLCOnly is set only when all three buttons exist. The
            // hidden cases match the types where ChartTypeHA and ChartTypeSC return false. HLCOnly
            // is shown only for the five OHLC and hollow-candle types where ChartTypeHLCOnly can
            // be true.
            if (ribButtonHA != null && ribButtonSC != null && ribButtonHLCOnly != null)
            {
                switch (ctype)
                {
                    case MTChartType.Classic:
                    case MTChartType.Tick:
                    case MTChartType.LineBreak:
                    case MTChartType.Swing:
                        ribButtonHA.Visible = false;
                        ribButtonSC.Visible = false;
                        ribButtonHLCOnly.Visible = false;
                        break;
                    case MTChartType.OHLC:
                    case MTChartType.HollowCandle:
                    case MTChartType.OHLCColored:
                    case MTChartType.HollowCandleVolume:
                    case MTChartType.OHLCVolume:
                        ribButtonHA.Visible = true;
                        ribButtonSC.Visible = true;
                        ribButtonHLCOnly.Visible = true;
                        break;
                    // Renko hides the same three buttons as the first group, under its own case.
                    case MTChartType.Renko:
                        ribButtonHA.Visible = false;
                        ribButtonSC.Visible = false;
                        ribButtonHLCOnly.Visible = false;
                        break;
                    // Any other type, for example Candle, shows HA and SC but hides HLCOnly.
                    default:
                        ribButtonHA.Visible = true;
                        ribButtonSC.Visible = true;
                        ribButtonHLCOnly.Visible = false;
                        break;
                }
            }

            // Hollow is offered for exactly the five types where the ChartTypeHollow getter can
            // return true.
            if (ribButtonHollow != null)
            {
                switch (ChartType)
                {
                    case MTChartType.Candle:
                    case MTChartType.CandleVolume:
                    case MTChartType.HimaBars:
                    case MTChartType.BarsVolume:
                    case MTChartType.CandleEquivolume:
                        ribButtonHollow.Visible = true;
                        break;
                    default:
                        ribButtonHollow.Visible = false;
                        break;
                }
            }

            // H/L is offered only for LineBreak and Swing, matching the ChartTypeHL getter.
            if (ribButtonHL != null)
            {
                switch (ctype)
                {
                    case MTChartType.LineBreak:
                    case MTChartType.Swing:
                        ribButtonHL.Visible = true;
                        break;
                    default:
                        ribButtonHL.Visible = false;
                        break;
                }
            }

            // Presses the first toggle button whose Tag holds an MTChartType equal to the current
            // type, then stops. Items that are not toggle buttons, or whose Tag is not an
            // MTChartType, are skipped, and no other toggle is released here.
            foreach (RibbonItem item in ribChartType.Items)
            {
                if (!(item is RibbonToggleButton)) continue;
                var tglitem = item as RibbonToggleButton;
                if ((tglitem.Tag is MTChartType) && (MTChartType)tglitem.Tag == ctype)
                {
                    tglitem.Pressed = true;
                    break;
                }
            }
            this.ribChartType.Text = GetChartTypeText(ctype);
        }

        /// <summary>
        /// Builds the label as LABEL_ChartType, a colon, the enum text and modifier suffixes. The
        /// suffixes read the window's own flags and ChartType, not the argument. Example: HA and
        /// Log set on a Candle chart give " (HA)(Log)" with no H/L part, while a non-intraday Swing
        /// chart with ChartTypeHL false ends in " (C)".
        /// </summary>
        private string GetChartTypeText(MTChartType chartType)
        {
            // HA is tested first, so if both bits were reported set only " (HA)" would appear.
            string addl = (this.ChartTypeHA) ? " (HA)" : ((this.ChartTypeSC) ? " (SC)" : "");
            if (this.ChartTypeHollow)
            {
                // The leading space is added only while the suffix is still empty, so later tags
                // attach directly, as in " (HA)(Hol)".
                if (addl.Length > 0) addl += "(Hol)";
                else addl += " (Hol)";
            }

            if (this.ChartTypeLC)
            {
                if (addl.Length > 0) addl += "(Log)";
                else addl += " (Log)";
            }

            // The close or high/low tag survives only for non-intraday Swing or LineBreak charts;
            // in every other case addl2 is cleared.
            string addl2 = (this.ChartTypeHL) ? " (H/L)" : " (C)";
            if (this.Intraday || (this.ChartType != MTChartType.Swing && this.ChartType != MTChartType.LineBreak))
                addl2 = "";

            string ctypeText = EnumUtil.GetEnumString(chartType);
            // With HLCOnly on, any "OHLC" in the enum text becomes "HLC"; the getter already
            // limits this to the five OHLC-style types.
            if (ChartTypeHLCOnly) ctypeText = ctypeText.Replace("OHLC", "HLC");

            return LABEL_ChartType + ": " + ctypeText + addl + addl2;
        }

        #endregion

        #region Chart Properties

        /// <summary>
        /// Get/Set whether to chart hullow candles on hollow candle patterns
        /// </summary>
        public bool ChartTypeHollow
        {
            // Reports the Hollow bit only for Candle, CandleVolume, HimaBars, BarsVolume and
            // CandleEquivolume; any other type gives false even if the bit is stored.
            get
            {
                switch (this.ChartType)
                {
                    case MTChartType.Candle:
                    case MTChartType.CandleVolume:
                    case MTChartType.HimaBars:
                    case MTChartType.BarsVolume:
                    case MTChartType.CandleEquivolume:
                        return (this.LayoutFlags & ChartLayoutFlags.ChartTypeSolidHollow) != 0;
                }
                return false;
            }
            set
            {
                // Compares against the getter, not the raw bit. On an unsupported chart type,
                // setting false returns early and leaves a stored bit in place, while setting true
                // stores a bit that the getter will still hide.
                if (this.ChartTypeHollow == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeSolidHollow;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeSolidHollow;
                // Turning Hollow on clears SC. If SC was on, its setter raises OnChartTypeChanged
                // before this setter raises its own.
                if (value) this.ChartTypeSC = false;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// Get/Set whether to chart HA candles
        /// </summary>
        public bool ChartTypeHA
        {
            get
            {
                // HA is unavailable for Classic, Tick, LineBreak, Swing and Renko; every other
                // type reports the stored bit.
                switch (this.ChartType)
                {
                    case MTChartType.Classic:
                    case MTChartType.Tick:
                    case MTChartType.LineBreak:
                    case MTChartType.Swing:
                    case MTChartType.Renko:
                        return false;
                }
                return (this.LayoutFlags & ChartLayoutFlags.ChartTypeHA) != 0;
            }
            set
            {
                if (this.ChartTypeHA == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeHA;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeHA;
                // Turning HA on clears SC; turning it off leaves SC unchanged.
                if (value) this.ChartTypeSC = false;
                this.OnChartTypeChanged();
            }
        }
        /// <summary>
        /// Get/Set whether to chart bars using the HLC only flag
        /// </summary>
        public bool ChartTypeHLCOnly
        {
            get
            {
                // Only the OHLC and hollow-candle types read the HLCOnly bit; the rest report
                // false.
                switch (this.ChartType)
                {
                    case MTChartType.OHLC:
                    case MTChartType.HollowCandle:
                    case MTChartType.OHLCColored:
                    case MTChartType.HollowCandleVolume:
                    case MTChartType.OHLCVolume:
                        return (this.LayoutFlags & ChartLayoutFlags.ChartTypeHLCOnly) != 0;
                }
                return false;
            }
            set
            {
                if (this.ChartTypeHLCOnly == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeHLCOnly;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeHLCOnly;
                // HLCOnly on clears SC, keeping SC apart from the other modifiers.
                if (value) this.ChartTypeSC = false;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// Get/Set whether to chart Smoothed HA candles
        /// </summary>
        public bool ChartTypeSC
        {
            get
            {
                switch (this.ChartType)
                {
                    case MTChartType.Classic:
                    case MTChartType.Tick:
                    case MTChartType.LineBreak:
                    case MTChartType.Swing:
                    case MTChartType.Renko:
                        return false;
                }
                return (this.LayoutFlags & ChartLayoutFlags.ChartTypeSC) != 0;
            }
            set
            {
                // SC's bit is set before the others are cleared. Their setters clear SC only when
                // their own value is true, so passing false here cannot loop back. Each one that
                // actually changes raises its own OnChartTypeChanged before the final call below.
                if (this.ChartTypeSC == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeSC;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeSC;
                if (value)
                {
                    this.ChartTypeHA = false;
                    this.ChartTypeHollow = false;
                    this.ChartTypeHLCOnly = false;
                }
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// HighLow bars flag for Line Break and Swing
        /// </summary>
        public bool ChartTypeHL
        {
            get
            {
                // The UseHighLow bit is read only for LineBreak and Swing; elsewhere this reports
                // false.
                switch (this.ChartType)
                {
                    case MTChartType.LineBreak:
                    case MTChartType.Swing:
                        return (this.LayoutFlags & ChartLayoutFlags.UseHighLow) != 0;
                }
                return false;
            }
            set
            {
                if (this.ChartTypeHL == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.UseHighLow;
                else this.LayoutFlags &= ~ChartLayoutFlags.UseHighLow;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// Unlike the modifiers above, the midpoint flag applies to every chart type: the getter
        /// does not check ChartType and the setter leaves SC alone.
        /// </summary>
        public bool ChartTypeMIDPOINT
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ChartTypeMIDPOINT) != 0;
            set
            {
                if (this.ChartTypeMIDPOINT == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeMIDPOINT;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeMIDPOINT;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// Log scale also applies to every chart type and adds the "(Log)" tag in GetChartTypeText.
        /// </summary>
        public bool ChartTypeLC
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ChartTypeLC) != 0;
            set
            {
                if (this.ChartTypeLC == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ChartTypeLC;
                else this.LayoutFlags &= ~ChartLayoutFlags.ChartTypeLC;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// Wick display is read for any chart type; the getter does not check for Renko.
        /// </summary>
        public bool ChartRenkoShowWicks
        {
            get
            {
                return (this.LayoutFlags & ChartLayoutFlags.RenkoShowWicks) != 0;
            }
            set
            {
                if (this.ChartRenkoShowWicks == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.RenkoShowWicks;
                else this.LayoutFlags &= ~ChartLayoutFlags.RenkoShowWicks;
                this.OnChartTypeChanged();
            }
        }

        public bool ChartAdjustDividends
        {
            get => (this.LayoutFlags & ChartLayoutFlags.AdjustDividends) != 0;
            set
            {
                if (this.ChartAdjustDividends == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.AdjustDividends;
                else this.LayoutFlags &= ~ChartLayoutFlags.AdjustDividends;
                // After the usual change notification, hands UIPost a callback that calls
                // LoadAndSetupCharts(true); the other chart flags stop at OnChartTypeChanged.
                this.OnChartTypeChanged();
                this.UIPost((o) =>
                {
                    this.LoadAndSetupCharts(true);
                }, null);
            }
        }

        /// <summary>
        /// Stored in AxisParams rather than LayoutFlags, and assigning it raises no change
        /// notification here.
        /// </summary>
        public bool ChartShowEntireDay
        {
            get => this.AxisParams.ShowEntireDay;
            set => this.AxisParams.ShowEntireDay = value;
        }

        #endregion

        #region Trade Properties

        /// <summary>
        /// Get/Set whether chart trading is allowed (regardless of individual trading window setting)
        /// </summary>
        private bool ChartTradingEnabled
        {
            // True only when this window's field, the ACCOUNT_ChartTrading setting and
            // TradingEnabled are all true. The setter stores only the local field, so reading back
            // after setting true can still give false.
            get => _chartTradingEnabled && MTSettings.ACCOUNT_ChartTrading && TradingEnabled;
            set => _chartTradingEnabled = value;
        }

        public override bool TradingEnabled
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeEnabled) != 0;
            protected set
            {
                // The trading ribbon groups, the arm checkbox and the border are synced before the
                // equality check, so they follow every assignment even when the flag is unchanged.
                ribToolBarTradingWindows.Enabled = ribToolbarTradingAccount.Enabled = ribGroupTradeDefaults.Enabled = ribGroupTradeAction.Enabled = ribGroupTradeSettings.Enabled = ribCBTradingArm.Enabled = value;
                BorderShown = value;

                if (TradingEnabled == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeEnabled;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeEnabled;

                // Unsubscribing first means re-enabling does not add a second handler from this
                // setter. Cached transactions and positions are dropped whether trading turns on
                // or off.
                MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
                this.CurrentTransactions = null;
                this.CurrentPositions = null;
                if (value)
                {
                    // On enable, this resubscribes, reloads the account list and fetches account
                    // data with both arguments true, then enables saved orders.
                    MTTradeManager.Current.CommandCompleted += TradeManager_CommandCompleted;
                    this.PopulateAccounts();
                    this.TradePopulateAccountData(true, true);
                    ribBtSavedOrders.Enabled = true;
                }
                else
                {
                    ribBtSavedOrders.Enabled = false;
                }

                // Trade beads are refreshed in both directions, but only when ShowTradeBeads is
                // set.
                if ((LayoutFlags & ChartLayoutFlags.ShowTradeBeads) != 0)
                    UpdateTradeBeads(true);
            }
        }

        public bool TradeAutoTransmit
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeAutoTransmit) != 0;
            set
            {
                if (this.TradeAutoTransmit == value) return;

                // Turning the flag on passes three gates in order: the auto-transmit access
                // prompt, AllowTrading for this account, and, unless trading auth is required on
                // every transaction, ShowTradeAuth. A false from either of the first two leaves
                // the flag off. If ShowTradeAuth returns true, the setter returns and
                // _enableTradeAutoTransmit, handed to the prompt as its argument, is not called
                // here. Otherwise it is called directly with true. Turning the flag off clears the
                // bit with no prompt.
                if (value)
                {
                    // triple-checking!
                    if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.AutoTransmit, 0, 0)) return;
                    if (!TradeAccount.AllowTrading(this.Account, "Auto-Transmit Orders")) return;
                    if (MTSettings.TradingAuthFreq != SecurityAuthFreq.EveryTransaction &&
                        TradingAuthPrompt.ShowTradeAuth(this, this.Account, _enableTradeAutoTransmit)) return;
                    _enableTradeAutoTransmit(true);
                }
                else
                    this.LayoutFlags &= ~ChartLayoutFlags.TradeAutoTransmit;
            }
        }

        /// <summary>
        /// Sets the auto-transmit bit only when Authenticated is true and the dialog returns Yes. A
        /// false argument, any other answer, or an exception leaves the bit as it was, and
        /// exceptions are logged through MTError instead of propagating.
        /// </summary>
        private void _enableTradeAutoTransmit(bool Authenticated)
        {
            try
            {
                if (!Authenticated) return;

                var defButton = DialogResult.Yes;
                // This English text is the default passed with key CHART_AUTOTRANSMSG. Its {0}
                // placeholders, like the caption's, are filled by string.Format with a fixed
                // product name after the lookup.
                StringBuilder msgb = new StringBuilder();
                msgb.Append("Please be aware that activating Chart Trading AUTO-TRANSMIT will enable you to create and transmit an order using a single mouse click.");
                msgb.AppendLine();
                msgb.AppendLine();
                msgb.Append("Under the terms of the {0} User Agreement, you are responsible for ALL Orders entered in your account. ");
                msgb.Append("If you submit an order accidentally or erroneously because of this feature, or for any other reason, you bear sole responsibility for any resulting trade.  ");
                msgb.Append("UNDER NO CIRCUMSTANCES will {0} be liable for erroneous, accidental, or any other trades.");
                msgb.AppendLine();
                msgb.AppendLine();
                msgb.Append("CLICK \"Yes\" if you agree or \"No\" if you disagree.");

                string validString = null;
                defButton = TaskDialog.TaskDialog.ShowTaskDialogBox(this,
                    string.Format(MTTranslate.Main.GetMiscString("CHART_AUTOTRANSCAP", "CHART TRADING - Enable Auto-Transmit - {0}", true), "ChartPattern Trader"),
                    string.Format(MTTranslate.Main.GetMiscString("CHART_AUTOTRANSMSG", msgb.ToString(), true), "ChartPattern Trader"),
                    validString, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Question);

                // Any result other than Yes returns without setting the flag.
                if (defButton != DialogResult.Yes) return;

                this.LayoutFlags |= ChartLayoutFlags.TradeAutoTransmit;
            }
            catch (Exception Ex)
            {
                MTErrorObj.Actions act = MTErrorObj.Actions.Log;
                if (!this.IsClosed && !this.IsDisposed) act |= MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, act, null, null, Ex, null);
            }
        }

        /// <summary>
        /// Each change to the position or filled-transaction display re-runs
        /// TradePopulateAccountData(false, true); both properties are private.
        /// </summary>
        private bool TradeShowPos
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowPos) != 0;
            set
            {
                if (this.TradeShowPos == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowPos;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowPos;
                this.TradePopulateAccountData(false, true);
            }
        }

        private bool TradeShowFilledTrans
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowFilledTrans) != 0;
            set
            {
                if (this.TradeShowFilledTrans == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowFilledTrans;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowFilledTrans;
                this.TradePopulateAccountData(false, true);
            }
        }

        /// <summary>
        /// The scale adjustments for transactions and positions trigger OnChartTypeChanged, as the
        /// chart modifiers do.
        /// </summary>
        public bool TradeAdjustScaleTrans
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeAdjustScaleTrans) != 0;
            set
            {
                if (this.TradeAdjustScaleTrans == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeAdjustScaleTrans;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeAdjustScaleTrans;
                this.OnChartTypeChanged();
            }
        }

        public bool TradeAdjustScalePos
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeAdjustScalePos) != 0;
            set
            {
                if (this.TradeAdjustScalePos == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeAdjustScalePos;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeAdjustScalePos;
                this.OnChartTypeChanged();
            }
        }

        /// <summary>
        /// The P/L, order-type, routing, QTY-tab, clear and remember-order flags only flip their
        /// bit and notify nothing, so readers see the value the next time they query it.
        /// </summary>
        public bool TradeShowPosPL
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowPosPL) != 0;
            set
            {
                if (this.TradeShowPosPL == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowPosPL;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowPosPL;
            }
        }

        public bool TradeShowPosPLPerShare
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowPosPLPerShare) != 0;
            set
            {
                if (this.TradeShowPosPLPerShare == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowPosPLPerShare;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowPosPLPerShare;
            }
        }

        public bool TradeShowTransPL
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowTransPL) != 0;
            set
            {
                if (this.TradeShowTransPL == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowTransPL;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowTransPL;
            }
        }

        public bool TradeShowOrderTypes
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowOrderTypes) != 0;
            set
            {
                if (this.TradeShowOrderTypes == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowOrderTypes;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowOrderTypes;
            }
        }

        public bool TradeShowRouting
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeShowRouting) != 0;
            set
            {
                if (this.TradeShowRouting == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeShowRouting;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeShowRouting;
            }
        }

        public bool ShowTradeQTYTabs
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowTradeQTYTabs) != 0;
            set
            {
                if (this.ShowTradeQTYTabs == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowTradeQTYTabs;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowTradeQTYTabs;
            }
        }

        /// <summary>
        /// Unlike the neighbouring trade display flags, this one raises OnChartTypeChanged.
        /// </summary>
        public bool TradeCapsuleFixedPosition
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeCapsuleFixedPosition) != 0;
            set
            {
                if (this.TradeCapsuleFixedPosition == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeCapsuleFixedPosition;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeCapsuleFixedPosition;
                this.OnChartTypeChanged();
            }
        }

        public bool TradeClearCSOrder
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeClearCSOrder) != 0;
            set
            {
                if (this.TradeClearCSOrder == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeClearCSOrder;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeClearCSOrder;
            }
        }

        public bool TradeRememberOrderTypes
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TradeRememberOrderTypes) != 0;
            set
            {
                if (this.TradeRememberOrderTypes == value) return;
                if (value) this.LayoutFlags |= ChartLayoutFlags.TradeRememberOrderTypes;
                else this.LayoutFlags &= ~ChartLayoutFlags.TradeRememberOrderTypes;
            }
        }

        #endregion

        #region ExtChart Properties

        /// <summary>
        /// Get/Set the timeframe id
        /// </summary>
        public string ChartTimeframeID
        {
            // Returns the backing field; assignments go through SetTimeframeID with OnSymbolChange
            // false.
            get => _chartTimeframeID;
            set => SetTimeframeID(value);
        }

        /// <summary>
        /// Sets the timeframe id, updating alert trendlines and drawing subscriptions unless called on a symbol change
        /// </summary>
        private void SetTimeframeID(string value, bool OnSymbolChange = false)
        {
            // An equal value, including null to null under string equality, returns early and
            // raises no event.
            if (_chartTimeframeID == value) return;
            // The drawing symbol is read before the ID changes and again after it. This gives the
            // pre-change and post-change keys that the alert and subscription moves need.
            var beforeTFSymCheck = GetDrawingSymbol();
            _chartTimeframeID = value;

            // On a symbol change this block is skipped and only the event is raised.
            if (!OnSymbolChange)
            {
                // Alert trendlines are moved using Item1 of the old and new drawing symbols.
                ChangeExtendedHoursAndTimeframesInAlertTrendlines(beforeTFSymCheck.Item1, GetDrawingSymbol().Item1);
                // With unique trendlines, the order is: notify on the old key, unsubscribe
                // DrawItemNotifyCallback from it, subscribe it to the new key, then notify on the
                // new key. Unsubscribing uses the value captured before the assignment, so reading
                // it afterwards would unsubscribe whatever GetDrawingSymbol returns for the new ID
                // instead.
                if (MTSettings.CHART_TrendlinesUnique)
                {
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, beforeTFSymCheck, LinkedInstanceID());
                    SubAndNotify.Current.Unsubscribe(DRAW_SENDER, beforeTFSymCheck, DrawItemNotifyCallback);
                    SubAndNotify.Current.Subscribe(DRAW_SENDER, GetDrawingSymbol(), DrawItemNotifyCallback);
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, GetDrawingSymbol(), LinkedInstanceID());
                }
                else
                {
                    // Otherwise only DrawListSymbol is notified and subscriptions stay as they
                    // are.
                    SubAndNotify.Current.OnSubNotify(DRAW_SENDER, DrawListSymbol, LinkedInstanceID());
                }
            }
            OnChartTimeframeIDChanged();
        }

        public event EventHandler ChartTimeframeIDChanged;

        /// <summary>
        /// Raises ChartTimeframeIDChanged with empty args; with no handlers attached nothing
        /// happens.
        /// </summary>
        private void OnChartTimeframeIDChanged()
        {
            if (this.ChartTimeframeIDChanged != null)
                this.ChartTimeframeIDChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The legend, bid/ask and line-color setters assign the bit without an equality check and
        /// raise no notification here.
        /// </summary>
        public bool HideLegendsMain
        {
            get => (this.LayoutFlags & ChartLayoutFlags.HideLegendsMain) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.HideLegendsMain;
                else this.LayoutFlags &= ~ChartLayoutFlags.HideLegendsMain;
            }
        }

        public bool HideLegendsSeparate
        {
            get => (this.LayoutFlags & ChartLayoutFlags.HideLegendsSeparate) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.HideLegendsSeparate;
                else this.LayoutFlags &= ~ChartLayoutFlags.HideLegendsSeparate;
            }
        }

        public bool ShowBidAsk
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowBidAsk) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowBidAsk;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowBidAsk;
            }
        }

        public bool ShowBidAskYAxis
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowBidAskYAxis) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowBidAskYAxis;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowBidAskYAxis;
            }
        }

        public bool LineColorCode
        {
            get => (this.LayoutFlags & ChartLayoutFlags.LineColorCode) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.LineColorCode;
                else this.LayoutFlags &= ~ChartLayoutFlags.LineColorCode;
            }
        }

        /// <summary>
        /// The countdown reports false for historical charts whatever the stored bit is.
        /// </summary>
        public bool ShowCandleCountdown
        {
            get => ((this.LayoutFlags & ChartLayoutFlags.ShowCandleCountdown) != 0 && !this.Historical);
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowCandleCountdown;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowCandleCountdown;
            }
        }

        public bool InvertChart
        {
            get => (this.LayoutFlags & ChartLayoutFlags.InvertChart) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.InvertChart;
                else this.LayoutFlags &= ~ChartLayoutFlags.InvertChart;
                // Copies the new bit to IsInverted on every assignment, so the two stay in step.
                this.IsInverted = this.InvertChart;
            }
        }

        public bool HidePrimaryChart
        {
            get => (this.LayoutFlags & ChartLayoutFlags.HidePrimaryChart) != 0;
            set
            {
                // Every assignment, even an unchanged one, sets MainSeries visibility when charts
                // exist and then calls LoadAndSetupCharts(false).
                if (value) this.LayoutFlags |= ChartLayoutFlags.HidePrimaryChart;
                else this.LayoutFlags &= ~ChartLayoutFlags.HidePrimaryChart;

                if (this.Charts?.MainSeries != null)
                    this.Charts.MainSeries.Visible = !value;

                LoadAndSetupCharts(false);
            }
        }

        /// <summary>
        /// Tick interval, trace, quote box, pace, max pain and ZVR are plain bit toggles; pace and
        /// max pain keep their extra values in the custom settings below.
        /// </summary>
        public bool ShowTickInterval
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowTickInterval) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowTickInterval;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowTickInterval;
            }
        }

        public bool ShowTraceIndicators
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowTraceIndicators) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowTraceIndicators;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowTraceIndicators;
            }
        }

        public bool ShowQuoteBox
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowQuoteBox) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowQuoteBox;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowQuoteBox;
            }
        }

        public bool ShowPace
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowPace) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowPace;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowPace;
            }
        }

        public bool ShowMaxPain
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowMaxPain) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowMaxPain;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowMaxPain;
            }
        }

        public bool ShowZVR
        {
            get => (this.LayoutFlags & ChartLayoutFlags.ShowZVR) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowZVR;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowZVR;
            }
        }

        public bool ShowPressure
        {
            // Pressure is reported only for intraday charts; on other charts the bit stays stored
            // but reads false.
            get => this.Intraday && (this.LayoutFlags & ChartLayoutFlags.ShowPressure) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.ShowPressure;
                else this.LayoutFlags &= ~ChartLayoutFlags.ShowPressure;
            }
        }

        /// <summary>
        /// Opposite of MTSettings.PRESSURE_ShowNetImbalance_REF
        /// </summary>
        [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Pressure_UseOriginal => !MTSettings.PRESSURE_ShowNetImbalance_REF;

        /// <summary>
        /// Snap, trace auto-scroll and backfill flags are plain bit toggles with no notification.
        /// </summary>
        public bool DrawSnapToCandles
        {
            get => (this.LayoutFlags & ChartLayoutFlags.DrawSnapToCandles) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.DrawSnapToCandles;
                else this.LayoutFlags &= ~ChartLayoutFlags.DrawSnapToCandles;
            }
        }

        public bool TraceLinkAutoScroll
        {
            get => (this.LayoutFlags & ChartLayoutFlags.TraceLinkAutoScroll) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.TraceLinkAutoScroll;
                else this.LayoutFlags &= ~ChartLayoutFlags.TraceLinkAutoScroll;
            }
        }

        public bool BackfillAfterClear
        {
            get => (this.LayoutFlags & ChartLayoutFlags.BackfillAfterClear) != 0;
            set
            {
                if (value) this.LayoutFlags |= ChartLayoutFlags.BackfillAfterClear;
                else this.LayoutFlags &= ~ChartLayoutFlags.BackfillAfterClear;
            }
        }

        #endregion

        #region Custom Settings

        /// <summary>
        /// These are plain backing-field properties with no validation or change notification, so
        /// any date or integer, including zero or negative periods, is stored as given.
        /// </summary>
        public DateTime MaxPainDate
        {
            get => _maxPainDate;
            set => _maxPainDate = value;
        }

        public int PacePeriod
        {
            get => _pacePeriod;
            set => _pacePeriod = value;
        }

        public int PaceAvgPeriod
        {
            get => _paceAvgPeriod;
            set => _paceAvgPeriod = value;
        }

        #endregion
    }
}
