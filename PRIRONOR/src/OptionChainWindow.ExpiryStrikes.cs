/*
 * Drives the option chain window's ribbon menus for chain type, option side, expirations, strikes
 * and spread widths. The Populate methods fetch their value lists from CurrentChainStrategy on the
 * calling thread. They then queue the menu rebuild with UIPost, and that queued code checks again
 * whether the window is closed, disposed or without a strategy. Each menu is rebuilt from scratch
 * as toggle buttons tagged with an enum choice or a concrete value. Click handlers read that tag
 * into the window's Chain* properties, resync the pressed button and caption through the
 * UpdateRib* methods, then call RecalcPopulate. The two expiration menus share the same code,
 * picked by controlIndex 1 or 2.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using PRIRONOR.StoredData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using WinFormTimers = System.Windows.Forms.Timer;

namespace PRIRONOR
{
    public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
    {

        /// <summary>
        /// Ignores senders that carry no OptionChainType tag, and clicks on the type already in
        /// effect. Otherwise it assigns ChainType, whose setter rebuilds the strategy and rows, and
        /// then resyncs the menu. While a layout load is pending the setter drops the value, so
        /// UpdateChainType then shows the old type again.
        /// </summary>
        private void ChainType_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribitem = sender as RibbonItem;
                if (ribitem == null || !(ribitem.Tag is OptionChainType))
                    return;
                OptionChainType octype = (OptionChainType)ribitem.Tag;
                if (ChainType == octype)
                    return;
                ChainType = octype;
                UpdateChainType();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null,
                    ex);
            }
        }

        /// <summary>
        /// Presses the first toggle button whose tag equals ChainType and appends its text to
        /// LABEL_ChainType. If no button matches, strText stays null, and string.Format renders
        /// null as empty, so the caption is only the label.
        /// </summary>
        private void UpdateChainType()
        {
            RibbonMenu ribmenu = this.ribChainType;
            OptionChainType octype = ChainType;
            string strText = null;
            foreach (RibbonItem item in ribmenu.Items)
            {
                if (!(item is RibbonToggleButton))
                    continue;
                var button = item as RibbonToggleButton;
                if (button.Tag is OptionChainType && (OptionChainType)button.Tag == octype)
                {
                    button.Pressed = true;
                    strText = button.Text;
                    break;
                }
            }
            ribmenu.Text = string.Format("{0}{1}", LABEL_ChainType, strText);
        }

        /// <summary>
        /// Only presses a button and never changes ChainSide. A side other than Call, Put or Both
        /// presses nothing.
        /// </summary>
        private void UpdateSide()
        {
            try
            {
                if (IsClosed || IsDisposed)
                    return;
                if ((ChainSide == OptionSide.Call))
                    ribBtOptionSideCall.Pressed = true;
                else if ((ChainSide == OptionSide.Put))
                    ribBtOptionSidePut.Pressed = true;
                else if ((ChainSide == OptionSide.Both))
                {
                    // With Both selected but the All button hidden, Call is shown pressed instead.
                    // ChainSide stays Both.
                    if (ribBtOptionSideAll.Visible)
                        ribBtOptionSideAll.Pressed = true;
                    else
                        ribBtOptionSideCall.Pressed = true;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null,
                    ex);
                Trace.WriteLine("OptionChainWindow.UpdateSide STACK TRACE: \r\n" + MiscUtil.StackTrace);
            }
        }


        /// <summary>
        /// There is no equality check, so clicking the side already selected still triggers a full
        /// RecalcPopulate. The ChainSide setter also copies the value into
        /// CurrentChainStrategy.Side.
        /// </summary>
        private void OptionSide_Click(object sender, EventArgs e)
        {
            if (sender is RibbonToggleButton && (sender as RibbonToggleButton).Tag is OptionSide)
            {
                ChainSide = (OptionSide)(sender as RibbonToggleButton).Tag;
                RecalcPopulate();
            }

        }


        /// <summary>
        /// Spread values exist only for vertical spreads and strangles. For any other type the list
        /// stays null and GetSpreads is never called.
        /// </summary>
        private void PopulateSpreads()
        {
            if (IsClosed || IsDisposed)
                return;
            List<decimal> AllNumericValues = null;
            if ((CurrentChainStrategy.ChainType == OptionChainType.VerticalSpreads) || (CurrentChainStrategy.ChainType == OptionChainType.Strangles))
                AllNumericValues = CurrentChainStrategy.GetSpreads();

            // The chain type is read again here, after the post. If it has become a spread type
            // since the list was fetched, AllNumericValues is null and the menu is shown with no
            // entries.
            UIPost(delegate
            {
                if (IsClosed || IsDisposed)
                    return;
                if (CurrentChainStrategy == null)
                    return;
                if ((CurrentChainStrategy.ChainType == OptionChainType.VerticalSpreads) || (CurrentChainStrategy.ChainType == OptionChainType.Strangles))
                {
                    ribChainSpread.Visible = true;
                    _populateSpreads(AllNumericValues);
                }
                else
                {
                    this.ribChainSpread.Visible = false;
                    this.ribChainSpread.Items.Clear();
                }
            });
        }


        /// <summary>
        /// Menu 1 is always filled. Menu 2 is filled only for calendar spreads and is hidden and
        /// emptied for every other chain type.
        /// </summary>
        private void PopulateExpire(int controlIndex)
        {
            if (IsClosed || IsDisposed)
                return;
            List<DateTime> AllDateValues = null;
            if ((controlIndex == 1 || CurrentChainStrategy.ChainType == OptionChainType.CalendarSpreads))
                AllDateValues = CurrentChainStrategy.GetExpirations();

            UIPost(delegate
            {
                if (IsClosed || IsDisposed || CurrentChainStrategy == null)
                    return;
                RibbonMenu ribbonExp = controlIndex == 1 ? ribChainExpire : ribChainExpire2;
                if (controlIndex == 1 || CurrentChainStrategy.ChainType == OptionChainType.CalendarSpreads)
                {
                    ribbonExp.Visible = true;
                    _populateExpire(controlIndex, AllDateValues);
                }
                else
                {
                    ribbonExp.Visible = false;
                    ribbonExp.Items.Clear();
                }
            });
        }

        /// <summary>
        /// Builds the menu in this order: every OptionExpirationType except None, then the weeklies
        /// toggle, then one button per date. The pressed button is the stored type if one matches,
        /// otherwise a date equal to the stored value. If nothing matches, the selection for this
        /// index falls back to All with DateTime.MinValue.
        /// </summary>
        private void _populateExpire(int controlIndex, List<DateTime> AllDateValues)
        {
            RibbonMenu ribbonExp = controlIndex == 1 ? ribChainExpire : ribChainExpire2;
            string strText = null;
            //clear out existing

            ribbonExp.Items.Clear();
            //add the Choices prefix
            string toggleGroupName = string.Format("ChainExpire{0}", controlIndex);

            // The type buttons and the date buttons share the group name "ChainExpire1" or
            // "ChainExpire2", so pressing one releases the others. RibChainExpire_Click reads the
            // index back from the last character of that name.
            foreach (OptionExpirationType val in Enum.GetValues(typeof(OptionExpirationType)))
            {
                if (val == OptionExpirationType.None)
                    continue;
                var item_exp = new RibbonToggleButton()
                {
                    Name = val.ToString(),
                    Text = EnumUtil.GetEnumString(val),
                    Tag = val,
                    SelectableInListItem = false,
                    CanDepress = true,
                    ToggleGroupName = toggleGroupName,
                    CanBeAddedToQat = false
                };
                item_exp.Click += RibChainExpire_Click;
                // Compares against the type stored for this menu's index, so menu 2 follows
                // ChainExpirationType2.
                var exp_enum = controlIndex == 1 ? ChainExpirationType : ChainExpirationType2;
                if (exp_enum == val)
                {
                    item_exp.Pressed = true;
                    strText = item_exp.Text;
                }
                ribbonExp.Items.Add(item_exp);
            }

            //add in the weekily choice
            var item_weekly = new RibbonToggleButton()
            {
                Name = "IncludeWeeklies",
                Text = "Include Weeklies",
                Tag = "IncludeWeeklies",
                SelectableInListItem = false,
                CanDepress = true,
                ToggleGroupName = "WEEKLIES",
                CanBeAddedToQat = false,
                Pressed = ChainIncludeWeeklies
            };
            // The weeklies toggle has its own group, "WEEKLIES", so it can stay pressed beside an
            // expiration choice. Its tag is a string, so RibChainExpire_Click would skip it;
            // IncludeWeeklies_Click handles it instead.
            item_weekly.Click += IncludeWeeklies_Click;
            ribbonExp.Items.Add(item_weekly);

            //now add in individual expires
            if (AllDateValues != null)
            {
                //a simple check if it is a US symbol
                bool isUS = true;
                // With no symbol set, isUS stays true and the weekly marking below still applies.
                if (StrSymbol != null)
                {
                    var sc = new MTSymbolContract(StrSymbol);
                    isUS = sc.IsUS;
                }

                //compare against the individual expire choice for controlIndex
                DateTime span = controlIndex == 1 ? ChainExpirationValue : ChainExpirationValue2;
                //populate the available choices
                foreach (DateTime date in AllDateValues)
                {
                    // For US symbols, a date that differs from what DateTimeHelper.FindDay returns
                    // for that date, Friday and 3 gets " (W)" appended to its label.
                    string strDate = date.ToString("MMM dd, yyyy");
                    // see if this is a weekily?
                    if (isUS && (date.Date != System.DateTimeHelper.FindDay(date, DayOfWeek.Friday, 3)))
                        strDate += " (W)";
                    var item_date = new RibbonToggleButton()
                    {
                        Name = date.ToString(),
                        Text = strDate,
                        Tag = date,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = toggleGroupName
                    };
                    item_date.Click += RibChainExpire_Click;
                    // The strText == null guard lets a pressed type button win. For example, with
                    // type All and a leftover date in ChainExpirationValue, All stays pressed and
                    // the matching date is not pressed.
                    if (span == date && strText == null)
                    {
                        item_date.Pressed = true;
                        strText = item_date.Text;
                    }
                    ribbonExp.Items.Add(item_date);
                }
            }
            //add in a hand tab
            ribbonExp.GripHandleVisible = ribbonExp.Items.Count > ribbonExp.MaxDropDownItems;
            //set the Text of this one to selected Chain Expire
            if (string.IsNullOrWhiteSpace(strText))
            {
                //reset to defaults
                if (controlIndex == 1)
                {
                    // The stored choice is missing from the rebuilt menu, for example a date no
                    // longer in the expiration list, so this index falls back to All. It then
                    // resyncs the caption and queues a recalculation so the grid follows the
                    // fallback.
                    ChainExpirationValue = DateTime.MinValue;
                    ChainExpirationType = OptionExpirationType.All;
                }
                else
                {
                    ChainExpirationValue2 = DateTime.MinValue;
                    ChainExpirationType2 = OptionExpirationType.All;
                }
                this.UpdateRibChainExpire(controlIndex);

                UIPost(delegate { RecalcPopulate(); });
            }
            else
                ribbonExp.Text = string.Format("{0}{1}",
                    controlIndex == 1 ? LABEL_ChainExpire : LABEL_ChainExpire2,
                    strText);
        }

        /// <summary>
        /// A type tag is stored with DateTime.MinValue, and a date tag is stored with type None.
        /// The index comes from the last character of the toggle group name, for example
        /// "ChainExpire2" gives 2.
        /// </summary>
        private void RibChainExpire_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonToggleButton rb = sender as RibbonToggleButton;
                // This reads rb.ToggleGroupName before the null check on the next line.
                int controlIndex = StringExtensions.TryParse(rb.ToggleGroupName.Substring(rb.ToggleGroupName.Length - 1, 1), 1);
                if (rb == null || !(rb.Tag is DateTime) && !(rb.Tag is OptionExpirationType))
                    return;

                OptionExpirationType exptype = OptionExpirationType.None;
                DateTime sp = DateTime.MinValue;

                if (rb.Tag is OptionExpirationType)
                    exptype = (OptionExpirationType)rb.Tag;
                if (exptype == OptionExpirationType.None && rb.Tag is DateTime)
                    sp = (DateTime)rb.Tag;

                if (controlIndex == 1)
                {
                    //check if same
                    if ((ChainExpirationType == exptype) && ((exptype != OptionExpirationType.None) || (ChainExpirationValue == sp)))
                        return;
                    //save them
                    ChainExpirationType = exptype;
                    ChainExpirationValue = sp;
                }
                else
                {
                    //check if same
                    if ((ChainExpirationType2 == exptype) && ((exptype != OptionExpirationType.None) || (ChainExpirationValue2 == sp)))
                        return;
                    //save them
                    ChainExpirationType2 = exptype;
                    ChainExpirationValue2 = sp;
                }

                //update the ribbonbar
                UpdateRibChainExpire(controlIndex);

                //recalc
                RecalcPopulate();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null,
                    ex);
            }
        }


        /// <summary>
        /// GetStrikes is called for every chain type, and the list is read before the UI post.
        /// </summary>
        private void PopulateStrikes()
        {
            if (IsClosed || IsDisposed)
                return;
            List<decimal> AllNumericValues = CurrentChainStrategy.GetStrikes();
            UIPost(delegate
            {
                if (IsClosed || IsDisposed || CurrentChainStrategy == null)
                    return;
                _populateStrikes(AllNumericValues);
            });
        }

        /// <summary>
        /// Builds the strike menu with four range choices followed by the concrete strikes, all in
        /// the group "ChainStrike". A concrete strike is pressed only when no range button is
        /// pressed. Unlike the expiration menu, an unmatched selection is not reset; the caption
        /// just shows the label.
        /// </summary>
        private void _populateStrikes(List<decimal> AllNumericValues)
        {
            string strText = null;
            RibbonMenu rim = this.ribChainStrikes;
            //clear out existing
            rim.Items.Clear();
            //add the Choices prefix
            string toggleGroupName = "ChainStrike";

            //first populate the OptionStrikeType choices
            List<OptionStrikeRange> VertStandard = new List<OptionStrikeRange>();
            // Straddles and strangles offer At plus three around-ATM ranges. Every other type
            // offers At plus three lower-by-delta ranges.
            switch (ChainType)
            {
                case OptionChainType.Straddles:
                case OptionChainType.Strangles:
                    VertStandard.Add(OptionStrikeRange.At);
                    VertStandard.Add(OptionStrikeRange.AroundATM75Pct);
                    VertStandard.Add(OptionStrikeRange.AroundATM150Pct);
                    VertStandard.Add(OptionStrikeRange.AroundATM300Pct);
                    break;
                default:
                    VertStandard.Add(OptionStrikeRange.At);
                    VertStandard.Add(OptionStrikeRange.LowerByDelta25Pct);
                    VertStandard.Add(OptionStrikeRange.LowerByDelta50Pct);
                    VertStandard.Add(OptionStrikeRange.LowerByDelta75Pct);
                    break;
            }
            // Maps the stored range to its counterpart in the other list: 25% delta with 150%
            // around ATM, 50% with 75%, and 75% with 300%. For example, after a switch to
            // Straddles a stored LowerByDelta50Pct presses AroundATM75Pct. ChainStrikeRange itself
            // is not changed.
            OptionStrikeRange strkOpposite = ChainStrikeRange;
            OptionStrikeRange strkOtherDefault = ChainStrikeRange;
            switch (strkOpposite)
            {
                case OptionStrikeRange.LowerByDelta25Pct: strkOtherDefault = OptionStrikeRange.AroundATM150Pct; break;
                case OptionStrikeRange.LowerByDelta50Pct: strkOtherDefault = OptionStrikeRange.AroundATM75Pct; break;
                case OptionStrikeRange.LowerByDelta75Pct: strkOtherDefault = OptionStrikeRange.AroundATM300Pct; break;
                case OptionStrikeRange.AroundATM75Pct: strkOtherDefault = OptionStrikeRange.LowerByDelta50Pct; break;
                case OptionStrikeRange.AroundATM150Pct: strkOtherDefault = OptionStrikeRange.LowerByDelta25Pct; break;
                case OptionStrikeRange.AroundATM300Pct: strkOtherDefault = OptionStrikeRange.LowerByDelta75Pct; break;
            }
            foreach (OptionStrikeRange strkRange in VertStandard)
            {
                var item_chain = new RibbonToggleButton()
                {
                    Name = strkRange.ToString(),
                    Text = EnumUtil.GetEnumString(strkRange),
                    Tag = strkRange,
                    SelectableInListItem = false,
                    CanDepress = true,
                    ToggleGroupName = toggleGroupName,
                    CanBeAddedToQat = false
                };
                item_chain.Click += RibChainStrike_Click;
                // At has no counterpart case, so it is matched only directly.
                if (ChainStrikeRange == strkRange || strkOtherDefault == strkRange)
                {
                    item_chain.Pressed = true;
                    strText = item_chain.Text;
                }
                rim.Items.Add(item_chain);
            }

            //now add in individual strikes
            if (AllNumericValues != null)
            {
                decimal strike = ChainStrikeValue;
                //populate the available choices
                foreach (decimal strSP in AllNumericValues)
                {
                    var item_chain = new RibbonToggleButton()
                    {
                        Name = strSP.ToString(),
                        Text = strSP.ToString(),
                        Tag = strSP,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = toggleGroupName,
                        CanBeAddedToQat = false
                    };
                    item_chain.Click += RibChainStrike_Click;
                    // The click handler sets ChainStrikeValue to 0 whenever a range is chosen. A
                    // range button pressed above blocks this match through the strText check.
                    if (strike == strSP && strText == null)
                    {
                        item_chain.Pressed = true;
                        strText = item_chain.Text;
                    }
                    rim.Items.Add(item_chain);
                }
            }
            //add in a hand tab
            rim.GripHandleVisible = rim.Items.Count > rim.MaxDropDownItems;
            rim.Text = string.Format("{0}{1}",
                LABEL_ChainStrike,
                strText);
        }

        /// <summary>
        /// Lists every spread value in the group "ChainSpread" and presses each one equal to
        /// ChainSpreadValue. A null list leaves the menu empty with only the label as caption.
        /// </summary>
        private void _populateSpreads(List<decimal> AllValues)
        {
            string strText = null;
            RibbonMenu rim = this.ribChainSpread;

            //clear out existing
            rim.Items.Clear();

            if (AllValues != null)
            {
                foreach (decimal val in AllValues)
                {
                    var item_spread = new RibbonToggleButton()
                    {
                        Name = val.ToString(),
                        Text = val.ToString(),
                        Tag = val,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "ChainSpread",
                        CanBeAddedToQat = false
                    };
                    item_spread.Click += RibChainSpread_Click;
                    if (ChainSpreadValue == val)
                    {
                        item_spread.Pressed = true;
                        strText = item_spread.Text;
                    }
                    rim.Items.Add(item_spread);
                }
            }
            //add in a hand tab
            rim.GripHandleVisible = rim.Items.Count > rim.MaxDropDownItems;
            rim.Text = string.Format("{0}{1}",
                LABEL_ChainSpread,
                strText);
        }



        /// <summary>
        /// Ignores non-decimal tags and the spread already stored. Otherwise it stores the spread,
        /// resyncs the menu, then recalculates.
        /// </summary>
        private void RibChainSpread_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribitem = sender as RibbonItem;
                if (ribitem == null || !(ribitem.Tag is decimal))
                    return;
                decimal spreadVal = (decimal)ribitem.Tag;
                if (ChainSpreadValue == spreadVal)
                    return;

                ChainSpreadValue = spreadVal;
                UpdateRibChainSpread();
                RecalcPopulate();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null,
                    ex);
            }
        }

        /// <summary>
        /// A range tag is stored with strike 0. A decimal tag is stored with range 0, which marks a
        /// concrete strike.
        /// </summary>
        private void RibChainStrike_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ribitem = sender as RibbonItem;
                if (ribitem == null || !(ribitem.Tag is decimal) && !(ribitem.Tag is OptionStrikeRange))
                    return;

                OptionStrikeRange rangeVal = 0;
                decimal strikeVal = 0;

                if (ribitem.Tag is OptionStrikeRange)
                    rangeVal = (OptionStrikeRange)ribitem.Tag;
                if ((rangeVal == 0) && ribitem.Tag is decimal)
                    strikeVal = (decimal)ribitem.Tag;

                // A repeated range click returns without comparing strikes. A repeated strike
                // click returns only when the same value is already stored.
                if (ChainStrikeRange == rangeVal && (rangeVal != 0 || ChainStrikeValue == strikeVal))
                    return;

                ChainStrikeRange = rangeVal;
                ChainStrikeValue = strikeVal;
                UpdateRibChainStrike();
                RecalcPopulate();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null,
                    ex);
            }
        }

        /// <summary>
        /// Copies the checkbox state directly, so the flag always matches what the user sees.
        /// </summary>
        private void ribCBShowNSOptions_Click(object sender, EventArgs e)
        {
            ChainIncludeNSOptions = ribCBShowNSOptions.Checked;
            RecalcPopulate();
        }

        /// <summary>
        /// Flips the stored flag rather than reading the button's Pressed state.
        /// </summary>
        private void IncludeWeeklies_Click(object sender, EventArgs e)
        {
            ChainIncludeWeeklies = !ChainIncludeWeeklies;
            RecalcPopulate();
        }

        /// <summary>
        /// Resyncs the pressed button and caption without rebuilding the items. The first button
        /// whose value equals ChainSpreadValue wins.
        /// </summary>
        private void UpdateRibChainSpread()
        {
            RibbonMenu rim = this.ribChainSpread;
            // Vertical spreads and strangles keep this menu visible here, as in PopulateSpreads.
            if ((CurrentChainStrategy.ChainType == OptionChainType.VerticalSpreads) || (CurrentChainStrategy.ChainType == OptionChainType.Strangles))
            {
                rim.Visible = true;
                decimal val = ChainSpreadValue;
                string strText = null;
                foreach (RibbonItem item in rim.Items)
                {
                    if (!(item is RibbonToggleButton))
                        continue;
                    var button = item as RibbonToggleButton;
                    if (button.Tag is decimal && (decimal)button.Tag == val)
                    {
                        button.Pressed = true;
                        strText = button.Text;
                        break;
                    }
                }
                rim.Text = string.Format("{0}{1}", LABEL_ChainSpread, strText);
            }
            else
            {
                this.ribChainSpread.Visible = false;
                this.ribChainSpread.Items.Clear();
            }
        }

        /// <summary>
        /// Presses the first button matching either the stored range or the stored strike. Range
        /// buttons come first in the menu, so a range match takes precedence.
        /// </summary>
        private void UpdateRibChainStrike()
        {
            RibbonMenu rim = this.ribChainStrikes;
            OptionStrikeRange strD = ChainStrikeRange;
            decimal strN = ChainStrikeValue;
            string strText = null;
            foreach (RibbonItem item in rim.Items)
            {
                if (!(item is RibbonToggleButton))
                    continue;
                var button = item as RibbonToggleButton;
                if (button.Tag is OptionStrikeRange && (OptionStrikeRange)button.Tag == strD)
                {
                    button.Pressed = true;
                    strText = button.Text;
                    break;
                }
                if (button.Tag is decimal && (decimal)button.Tag == strN)
                {
                    button.Pressed = true;
                    strText = button.Text;
                    break;
                }
            }
            rim.Text = string.Format("{0}{1}", LABEL_ChainStrike, strText);
        }

        /// <summary>
        /// Same resync for one expiration menu. A date choice carries type None, which no type
        /// button has, so it is found among the date buttons.
        /// </summary>
        private void UpdateRibChainExpire(int controlIndex)
        {
            RibbonMenu ribbonExp = controlIndex == 1 ? ribChainExpire : ribChainExpire2;
            OptionExpirationType exptype = controlIndex == 1 ? ChainExpirationType : ChainExpirationType2;
            DateTime span = controlIndex == 1 ? ChainExpirationValue : ChainExpirationValue2;

            string strText = null;
            foreach (RibbonItem item in ribbonExp.Items)
            {
                if (!(item is RibbonToggleButton))
                    continue;
                var button = item as RibbonToggleButton;
                if (button.Tag is OptionExpirationType && (OptionExpirationType)button.Tag == exptype)
                {
                    button.Pressed = true;
                    strText = button.Text;
                    break;
                }
                if (button.Tag is DateTime && (DateTime)button.Tag == span)
                {
                    button.Pressed = true;
                    strText = button.Text;
                    break;
                }
            }
            ribbonExp.Text = string.Format("{0}{1}",
                    controlIndex == 1 ? LABEL_ChainExpire : LABEL_ChainExpire2,
                    strText);
        }

    }
}
