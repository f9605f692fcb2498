/*
 * Gives the hotkey editor a formula evaluator filled with sample market, order, fill, bar, account
 * and session values, and checks the hotkey's variable lists to build a warning for global
 * hotkeys. MakeVarEvaluator creates the evaluator once and keeps it in _varEvaluator.
 * ValidateTheHotKey reads the global checkbox and clears the global action and parameter sets. It
 * then validates the VARS list and each command section in turn, and builds the warning text from
 * those sets. AccountSpecificIdentifiers is a static, lowercase set of position identifiers that
 * is built the first time it is read.
 */
using PRIRONOR.Shared;
using System;
using System.Windows.Forms;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using PRIRONOR.Trading;
using System.Collections.Generic;
using C1.Win.C1List;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Linq;
using static PRIRONOR.Shared.LookupSymbols;

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : PRIRONOR.RegWin.MTManagedWindow, PRIRONOR.RegWin.IContentWin
    {
        /// <summary>
        /// Builds the evaluator only when _varEvaluator is null. Every later call returns the same
        /// instance and ignores varnames, so names passed after the first call never reach it.
        /// </summary>
        public MTInterpreter MakeVarEvaluator(ref List<SymbolItem> varnames)
        {
            if (_varEvaluator == null)
            {
                _varEvaluator = HotkeyRun.CreateEvaluator(varnames);

                //set defaults for evaluating formulas
                for (int i = 0; i < 20; i++) _varEvaluator.SetVariable("___bead_" + (i + 1), 100m);
                // Quantity, position, cash and buying-power values come from
                // MTUtil.RandomEvalNumber, not from fixed constants like the prices around them.
                _varEvaluator.SetVariable("DefaultQty", MTUtil.RandomEvalNumber());
                _varEvaluator.SetPrice(100);
                _varEvaluator.SetBid(100);
                _varEvaluator.SetAsk(100);
                _varEvaluator.SetVariable("OrderQty", 0m);
                _varEvaluator.SetVariable("OrderIsBuy", true);
                _varEvaluator.SetVariable("OrderIsSell", false);
                _varEvaluator.SetVariable("OrderIsUnsent", false);
                _varEvaluator.SetVariable("OrderPrice", 0m);
                _varEvaluator.SetVariable("OrderType", "");
                _varEvaluator.SetVariable("CurrentTIF", "");
                _varEvaluator.SetVariable("CurrentSpInst", "");
                _varEvaluator.SetVariable("Mid", 100m);
                _varEvaluator.SetVariable("PrevClose", 100m);
                _varEvaluator.SetVariable("TodayOpen", 100m);
                _varEvaluator.SetVariable("TodayHigh", 100m);
                _varEvaluator.SetVariable("TodayLow", 110m);
                _varEvaluator.SetVariable("LastFillPrice", 1m);
                _varEvaluator.SetVariable("LastFillQty", 1m);
                _varEvaluator.SetVariable("LastFillPriceBought", 1m);
                _varEvaluator.SetVariable("LastFillQtyBought", 1m);
                _varEvaluator.SetVariable("LastFillPriceSold", 1m);
                _varEvaluator.SetVariable("LastFillQtySold", 1m);
                _varEvaluator.SetVariable("FirstFillPrice", 1m);
                _varEvaluator.SetVariable("FirstFillQty", 1m);
                _varEvaluator.SetVariable("FirstFillPriceBought", 1m);
                _varEvaluator.SetVariable("FirstFillQtyBought", 1m);
                _varEvaluator.SetVariable("FirstFillPriceSold", 1m);
                _varEvaluator.SetVariable("FirstFillQtySold", 1m);
                _varEvaluator.SetVariable("Pos", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("NumBeads", 1m);
                _varEvaluator.SetVariable("CurrencyPos", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("PosAbs", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("PosPaid", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("PriceAtMouse", 102m);
                _varEvaluator.SetVariable("BarOpen", 2m);
                _varEvaluator.SetVariable("BarHigh", 3m);
                _varEvaluator.SetVariable("BarLow", 4m);
                _varEvaluator.SetVariable("BarClose1", 1m);
                _varEvaluator.SetVariable("BarOpen1", 2m);
                _varEvaluator.SetVariable("BarHigh1", 3m);
                _varEvaluator.SetVariable("BarLow1", 1m);
                _varEvaluator.SetVariable("BarClose2", 1m);
                _varEvaluator.SetVariable("BarOpen2", 2m);
                _varEvaluator.SetVariable("BarHigh2", 3m);
                _varEvaluator.SetVariable("BarLow2", 4m);
                _varEvaluator.SetVariable("BarClose3", 1m);
                _varEvaluator.SetVariable("BarOpen3", 2m);
                _varEvaluator.SetVariable("BarHigh3", 3m);
                _varEvaluator.SetVariable("BarLow3", 4m);
                _varEvaluator.SetVariable("Account", "Acct");
                _varEvaluator.SetVariable("Broker", "Broker");
                _varEvaluator.SetVariable("Cash", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("AccountValue", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("TicketLimitPrice", 100m);
                _varEvaluator.SetVariable("TicketStopPrice", 100m);
                _varEvaluator.SetVariable("OvernightBP", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("DaytradeBP", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("CapOrderType", "");
                _varEvaluator.SetVariable("CapPrice", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("CapQty", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("CapAction", "None");  
                _varEvaluator.SetVariable("RiskRewardQty", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("RiskRewardEntry", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("RiskRewardTarget", MTUtil.RandomEvalNumber());
                _varEvaluator.SetVariable("RiskRewardStop", MTUtil.RandomEvalNumber());

                // The offsets field is computed only once. Its last entry supplies the day and
                // session bounds for every value set below.
                if (offsets == null) offsets = MTUtil.CalcTimeOffsets(MTUtil.GetUtcNowSynced(), 2, MTUtil.GetTimeFrameOrDefault("USMKT"), ChartExtendedHoursDisplay.Always, TimeSpan.TicksPerMinute, false, true, true);
                PRIRONOR.Shared.TimeOffset timeoffset = offsets[offsets.Length - 1];

                DateTime datenow = MTUtil.GetUtcNowSynced();
                _varEvaluator.SetVariable("Now", datenow);
                _varEvaluator.SetVariable("DayStart", timeoffset.OrigFromDT);
                _varEvaluator.SetVariable("DayEnd", timeoffset.OrigToDT);
                _varEvaluator.SetVariable("SessionStart", new DateTime(timeoffset.OrigSessionStart));
                _varEvaluator.SetVariable("SessionEnd", new DateTime(timeoffset.OrigSessionEnd));
                // Session start and end are tick counts, so they are wrapped in DateTime before
                // comparing. PreMarket is true only strictly before the session start.
                _varEvaluator.SetVariable("PreMarket", datenow < new DateTime(timeoffset.OrigSessionStart));
                // AfterMarket runs from the session end, inclusive, up to the day end, exclusive.
                _varEvaluator.SetVariable("AfterMarket", datenow >= new DateTime(timeoffset.OrigSessionEnd) && datenow < timeoffset.OrigToDT);
                // Both bounds are strict here. When datenow equals the session start exactly,
                // PreMarket, RegSession and AfterMarket are all false.
                _varEvaluator.SetVariable("RegSession", datenow > new DateTime(timeoffset.OrigSessionStart) && datenow < new DateTime(timeoffset.OrigSessionEnd));
                // Counts whole seconds since the session start and then divides by 60. For
                // example, 90.7 s in gives 90 ticks-derived seconds, which gives 1.5. Outside the
                // regular session the value is 0.
                var minIntoSession = (datenow > new DateTime(timeoffset.OrigSessionStart) && datenow < new DateTime(timeoffset.OrigSessionEnd)) ? Convert.ToDecimal((datenow - new DateTime(timeoffset.OrigSessionStart)).Ticks / TimeSpan.TicksPerSecond) / 60 : 0m;
                _varEvaluator.SetVariable("MinIntoSession", minIntoSession);
            }
            return _varEvaluator;
        }

        /// <summary>
        /// Runs a full validation pass and then shows, rebuilds or hides labGlobalWarning.
        /// </summary>
        public void ValidateTheHotKey()
        {
            // IsGlobal is updated from the checkbox before any list is validated.
            IsGlobal = cbGlobal.Checked;
            GetAllNodes();
            // The three sets are cleared before validation, so the counts read further down come
            // only from this pass.
            sGlobalAction.Clear();
            sGlobalNoAction.Clear();
            sGlobalParam.Clear();
            HasColorSymbol = false; //multiple lines could have Symbol, but different window.Symbol
            // The VARS list is validated with both flags true and each command section with both
            // false. A tree or section is redrawn only when its validation returns true.
            if (ValidateVarsNodeList("VARS", VarsNodeList, true, true)) Tree.Refresh();
            foreach (CommandPanel section in _commandSections)
            {
                section.GetAllNodes();
                if (ValidateVarsNodeList(section.Action, section.VarsNodeList, false, false)) section.Refresh();
            }
            // The warning is hidden only when both action sets are empty. Entries in sGlobalParam
            // alone never show it.
            if (sGlobalAction.Count == 0 && sGlobalNoAction.Count == 0) labGlobalWarning.Visible = false;
            else
            {
                // Copies the normal warning label's colors so both warnings look the same.
                labGlobalWarning.BackColor = labWarning.BackColor;
                labGlobalWarning.ForeColor = labWarning.ForeColor;
                // Plural suffixes are chosen separately for actions and parameters. With two
                // actions A, B and one parameter P, the text reads "<b>A, B</b> actions must
                // explicitly set <b>P</b> parameter."
                var s = (sGlobalAction.Count > 1) ? "s" : "";
                var x = (sGlobalParam.Count > 1) ? "s" : "";
                if (sGlobalAction.Count > 0) labGlobalWarning.Text = "This is a global hotkey, which means that <b>" + string.Join(", ", sGlobalAction) + "</b> action" + s + " must explicitly set <b>" + string.Join(", ", sGlobalParam) + "</b> parameter" + x + ".";
                // Adds the color-group note only when a color Symbol was found, Account is among
                // the required parameters and the label already has text.
                if (HasColorSymbol && sGlobalParam.Contains("Account"))
                    if (labGlobalWarning.Text != "") labGlobalWarning.Text += " If there is a color-group <b>Symbol</b> the <b>Account</b> could be taken from an existing color group window.";
                // The action suffix is worked out again, this time for the no-effect set.
                s = (sGlobalNoAction.Count > 1) ? "s" : "";
                // When both sets have entries, the no-effect sentence is appended. When only the
                // no-effect set has entries, it replaces the text.
                if (sGlobalNoAction.Count > 0 && sGlobalAction.Count > 0) labGlobalWarning.Text += @" Also, <b>" + string.Join(", ", sGlobalNoAction) + "</b> action" + s + " will have no effect.";
                else if (sGlobalNoAction.Count > 0 && sGlobalAction.Count == 0) labGlobalWarning.Text = "This is a global hotkey, which means that <b>" + string.Join(", ", sGlobalNoAction) + "</b> action" + s + " will have no effect.";
                labGlobalWarning.Visible = true;
            }
        }

        /// <summary>
        /// Static and shared by every editor instance. Entries are stored in lowercase, so lookups
        /// must lowercase the identifier first or they will miss.
        /// </summary>
        private static HashSet<string> AccountSpecificIdentifiers
        {
            get
            {
                if (_accountSpecificIdentifiers == null)
                {
                    _accountSpecificIdentifiers = new HashSet<string>();
                    _accountSpecificIdentifiers.Add("Pos".ToLower());
                    _accountSpecificIdentifiers.Add("PosAbs".ToLower());
                    _accountSpecificIdentifiers.Add("PosPaid".ToLower());
                }
                return _accountSpecificIdentifiers;
            }
        }
    }
}
