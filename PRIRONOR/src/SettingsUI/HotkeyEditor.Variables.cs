/*
 * Checks and loads the editor's hotkey variable and action trees. ValidateVarsNodeList takes a
 * flat list of tree nodes and evaluates each VAR and COND node's expression in an MTInterpreter
 * seeded with sample market values. It writes any problems into the node's HotkeyNodeTag (sError1
 * for naming, sError2 for the expression) and returns true when some VAR node's sError2 differs
 * from before. CheckForPeg checks a peg(...) or pegpct(...) price and rewrites its offset as a
 * literal number. The other methods fill the variable tree and command panels from hotkey JSON,
 * build JSON back from the tree, and refresh VarsNodeList, which the validator is meant to be
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using System.Drawing;
using static PRIRONOR.Trading.HotkeyRun;
using DynamicExpresso;
using PRIRONOR.Trading;
using System.Threading;
using SymbolItem = PRIRONOR.Shared.LookupSymbols.SymbolItem;

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : MTManagedWindow, IContentWin
    {
        /// <summary>
        /// Return true if changed
        /// </summary>
        public bool ValidateVarsNodeList(string Action, List<TreeNode> list, bool resetEvaluator, bool IsVars)
        {
            // Clearing VarNames and the cached _varEvaluator lets the block below reseed the
            // sample values and re-register user variables from scratch. Without a reset, the
            // evaluator keeps whatever variables earlier calls set.
            if (resetEvaluator)
            {
                VarNames.Clear();
                _varEvaluator = null;
            }

            bool changed = false;
            // VarNames is passed by ref and is also added to further down (globals and user
            // variables), so both the evaluator and this symbol list grow during one call.
            MTInterpreter eval = MakeVarEvaluator(ref VarNames);
            // Only a reset seeds these sample values, so expressions can be evaluated for type and
            // syntax. For example, with Mid set to the decimal 100, an expression "Mid - 0.05"
            // gives 99.95 and passes the decimal checks below.
            if (resetEvaluator)
            {
                eval.SetVariable("DefaultQty", MTUtil.RandomEvalNumber());
                eval.SetPrice(100);
                eval.SetBid(100);
                eval.SetAsk(100);
                eval.SetVariable("OrderQty", (decimal)0);
                eval.SetVariable("OrderIsBuy", true);
                eval.SetVariable("OrderIsSell", false);
                eval.SetVariable("OrderIsUnsent", true);
                eval.SetVariable("OrderPrice", (decimal)0);
                eval.SetVariable("CurrentTIF", "");
                eval.SetVariable("CurrentSpInst", "");
                eval.SetVariable("Mid", (decimal)100);
                eval.SetVariable("PrevClose", (decimal)100);
                eval.SetVariable("TodayOpen", (decimal)100);
                eval.SetVariable("TodayHigh", (decimal)100);
                eval.SetVariable("TodayLow", (decimal)110);
                eval.SetVariable("LastFillPrice", (decimal)1);
                eval.SetVariable("LastFillQty", (decimal)1);
                eval.SetVariable("LastFillPriceBought", (decimal)1);
                eval.SetVariable("LastFillQtyBought", (decimal)1);
                eval.SetVariable("LastFillPriceSold", (decimal)1);
                eval.SetVariable("LastFillQtySold", (decimal)1);
                eval.SetVariable("FirstFillPrice", (decimal)1);
                eval.SetVariable("FirstFillQty", (decimal)1);
                eval.SetVariable("FirstFillPriceBought", (decimal)1);
                eval.SetVariable("FirstFillQtyBought", (decimal)1);
                eval.SetVariable("FirstFillPriceSold", (decimal)1);
                eval.SetVariable("FirstFillQtySold", (decimal)1);
                eval.SetVariable("NumBeads", (decimal)1);
                eval.SetVariable("Pos", MTUtil.RandomEvalNumber());
                eval.SetVariable("PosAbs", MTUtil.RandomEvalNumber());
                eval.SetVariable("PosPaid", MTUtil.RandomEvalNumber());
                // The cast comes before the division, so this is decimal division: 101231 / 1000
                // gives 101.231, a value with three decimal places.
                eval.SetVariable("PriceAtMouse", (decimal)(101231) / 1000);
                eval.SetVariable("BarOpen", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarHigh", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarLow", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarClose1", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarOpen1", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarHigh1", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarLow1", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarClose2", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarOpen2", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarHigh2", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarLow2", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarClose3", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarOpen3", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarHigh3", MTUtil.RandomEvalNumber());
                eval.SetVariable("BarLow3", MTUtil.RandomEvalNumber());
                eval.SetVariable("TicketLimitPrice", (decimal)100);
                eval.SetVariable("TicketStopPrice", (decimal)100);
                eval.SetVariable("Account", "Acct");
                eval.SetVariable("Broker", "Broker");
                eval.SetVariable("Cash", MTUtil.RandomEvalNumber());
                eval.SetVariable("AccountValue", MTUtil.RandomEvalNumber());
                eval.SetVariable("OvernightBP", MTUtil.RandomEvalNumber());
                eval.SetVariable("DaytradeBP", MTUtil.RandomEvalNumber());
            }

            // Each global variable is set to 1234 so expressions that use it evaluate. It is added
            // to VarNames only when no entry matches it case-insensitively.
            foreach (string gname in GlobalVarsList)
            {
                eval.SetVariable(gname, 1234);
                if (VarNames.Find(a => a.Symbol.ToLower() == gname.ToLower()) == null) VarNames.Add(new SymbolItem(gname, "", "Global Variable"));
            }

            // Maps each interpreter identifier's lowercase name to its original spelling, so the
            // override message at 144 can quote the system variable as it is actually written.
            Dictionary<string, string> RealVarsLower = new Dictionary<string, string>();
            foreach (Identifier var in eval.Identifiers) RealVarsLower.Add(var.Name.ToLower(), var.Name);

            // sErr holds the lowercased text of the last ordertype assignment. nLeg starts at -1,
            // so the first LEG node makes it 0 and any later leg has nLeg > 0. prevLeg is the last
            // tag that no case below handles, and prevName is the last conditionaltype text. The
            // flags record which required fields appeared.
            string sErr = "";
            int nLeg = -1;
            string prevLeg = "";
            string prevName = "None";
            bool b_HasSymbol = false;
            bool b_HasGroup = false;
            bool b_HasAccount = false;
            bool b_HasQuantity = false;

            // Nodes are processed in list order, and the state above carries from one node to the
            // next. An ordertype, conditionaltype, LEG or FLATTEN node therefore only affects
            // checks on nodes that come after it.
            foreach (TreeNode treenode in list)
            {
                string tag = GetTag(treenode);
                HotkeyNodeTag nodetag = treenode.Tag as HotkeyNodeTag;

                switch (tag)
                {
                    case "LEG0":
                    case "LEG1":
                    case "LEG2":
                        nLeg++;
                        break;
                    case "THEN":
                        // AddPlus is true only while the THEN node's parent has exactly two child
                        // nodes. Adding a third child under that parent turns it off on the next
                        // validation.
                        nodetag.AddPlus = treenode.Parent.Nodes.Count == 2;
                        nodetag.Hint = "Add an ELSE";
                        break;
                    case "VAR":
                        {
                            string sError2Was = nodetag.sError2;
                            nodetag.sError1 = null;
                            nodetag.sError2 = null;

                            string sNodeText = treenode.Text;
                            string sVarName = GetVarName(sNodeText, true);
                            string sLCVarName = sVarName.ToLower();

                            // The identifier check applies only when IsVars is true. In action
                            // trees the name is a fixed field name, so this check is skipped.
                            if ((IsVars ? !provider.IsValidIdentifier(sLCVarName) : false))
                            {
                                nodetag.sError1 = "Invalid variable name " + sLCVarName;
                            }
                            else if (IsVars)
                            {
                                // A name that matches a global takes precedence over one that
                                // matches a system identifier; only one sError1 message is set.
                                // Both comparisons are case-insensitive.
                                if (GlobalVarsListLower.Contains(sLCVarName)) nodetag.sError1 = "!Overrides global variable";
                                else if (RealVarsLower.ContainsKey(sLCVarName)) nodetag.sError1 = "Overrides system variable '" + RealVarsLower[sLCVarName] + "'";

                                if (resetEvaluator)
                                {
                                    eval.SetVariable(sLCVarName, 1234);
                                    if (VarNames.Find(a => a.Symbol.ToLower() == sLCVarName) == null) VarNames.Add(new SymbolItem(sVarName, "", "User Variable"));
                                }
                            }

                            // sAssignExpr is the expression that gets evaluated. sName is used
                            // only for the hotkey UniqueID lookup below.
                            string sAssignExpr = GetExpression(sNodeText, false);
                            string sName = GetExpression(sNodeText, true);
                            try
                            {
                                // These flags feed the required-field checks after the loop. A
                                // value of exactly "default" does not count as setting the field.
                                // The "group:" test here is case-sensitive, while the group color
                                // check at 243 lowercases the text first.
                                if (!IsVars && sLCVarName == "conditionaltype") prevName = GetExpression(sNodeText, false);
                                if (!IsVars && sLCVarName == "symbol" && (sAssignExpr != "default")) b_HasSymbol = true;
                                if (!IsVars && sLCVarName == "symbol" && (sAssignExpr.StartsWith("group:"))) b_HasGroup = true;
                                if (!IsVars && sLCVarName == "quantity" && (sAssignExpr != "default")) b_HasQuantity = true;
                                if (!IsVars && sLCVarName == "account" && (sAssignExpr != "default")) b_HasAccount = true;
                                // Account assignments are never evaluated; the flag above is their
                                // only effect. Hotkey assignments are checked only by looking them
                                // up among the hotkeys being edited.
                                if (!IsVars && sLCVarName == "account")
                                {
                                    if (sLCVarName.ToLower() == "account")
                                    {
                                        string sAcct = GetExpression(sNodeText, false);
                                    }
                                }
                                else if (!IsVars && sLCVarName == "hotkey")
                                {
                                    string s = sNodeText;
                                    int nExtraKey = -1;
                                    // A case-sensitive exact match of sName against each UniqueID.
                                    // The loop stops at the first hit, and -1 means no hotkey
                                    // matched.
                                    for (int i = 0; i < HotkeysBeingEdited.Count; i++) if (sName == HotkeysBeingEdited.Items[i].UniqueID) { nExtraKey = i; break; }
                                    if (nExtraKey == -1)
                                    {
                                        nodetag.sError2 = "Need a valid hotkey.";
                                    }
                                }
                                else
                                {
                                    // Every other field is evaluated here. The branches below may
                                    // then clear err or replace it for particular field names
                                    // before the shared error routing at 254.
                                    object ret = EvalExpression(eval, sAssignExpr, out string err, null);
                                    // In ChangeOrder actions, evaluation errors for newspinst,
                                    // newtif and newtifdate are dropped, so text that does not
                                    // evaluate is still accepted for these fields.
                                    if (IsVars == false && (Action == "ChangeOrder") && (sLCVarName == "newspinst"))
                                    {
                                        err = null; // ChangeOrder can send Empty/Default/DNI as SP inst
                                    }
                                    else if (IsVars == false && (Action == "ChangeOrder") && (sLCVarName == "newtif"))
                                    {
                                        err = null; // ChangeOrder can send Empty/Default/DNI as TIF
                                    }
                                    else if (IsVars == false && (Action == "ChangeOrder") && (sLCVarName == "newtifdate"))
                                    {
                                        err = null; // ChangeOrder can send Empty/Default/DNI as TIF date
                                    }
                                    else if (sLCVarName == "enabled")
                                    {
                                        // The value must be a real bool: an expression that gives
                                        // 1 or "true" as a string is rejected.
                                        if (ret is bool) err = null;
                                        else err = "Enabled has to evaluate to true or false";
                                    }
                                    else if (sLCVarName == "period")
                                    {
                                        if (sAssignExpr.ToLower() == "nochange") err = null;
                                        else
                                        {
                                            ChartPeriod p = new ChartPeriod(sAssignExpr.ToLower());
                                            if (p.IsInvalid) err = "Invalid Chart Period";
                                            else err = null;
                                        }
                                    }
                                    else if (sLCVarName == "frequency")
                                    {
                                        // A specific parse message from ChartFrequency is
                                        // preferred, and the generic text is used only when f.Err
                                        // is empty.
                                        ChartFrequency f = new ChartFrequency(sAssignExpr.ToLower());
                                        if (f.IsInvalid)
                                        {
                                            if (!string.IsNullOrEmpty(f.Err)) err = f.Err;
                                            else err = "Invalid Chart Frequency";
                                        }
                                        else err = null;
                                    }
                                    else if (sLCVarName == "draw")
                                    {
                                        // Any evaluation error for draw is discarded; routelist in
                                        // action trees is treated the same way.
                                        err = null;
                                    }
                                    else if ((IsVars == false) && (sLCVarName == "routelist"))
                                    {
                                        err = null;
                                    }
                                    else if ((IsVars == false) && (sLCVarName == "symbol"))
                                    {
                                        // A symbol that directly follows a FLATTEN node is
                                        // accepted without checks. Otherwise a non-string result
                                        // is parsed as an empty string, and a null parse or one
                                        // that yields more than one symbol is rejected.
                                        if (prevLeg == "FLATTEN")
                                        {
                                            err = null;
                                        }
                                        else
                                        {
                                            string[] symbols = MTUtil.ParseSymbolsToArray(ret is string ? ret as string : "");
                                            if (symbols == null || symbols.Length > 1) err = "Symbol is invalid";
                                            else err = null;
                                        }
                                        if (err == null)
                                        {
                                            // The group prefix "group:" is six characters long, so
                                            // Remove(0, 6) strips exactly that prefix. The rest is
                                            // trimmed and must name an MTLinkColor member,
                                            // compared case-insensitively.
                                            string sExpr = sAssignExpr.ToLower().Trim();
                                            if (sExpr.StartsWith("group:"))
                                            {
                                                sExpr = sExpr.Remove(0, 6);
                                                sExpr = sExpr.Trim();
                                                if (!Enum.TryParse(sExpr, true, out MTLinkColor mtlc)) err = "Invalid group color " + sExpr;
                                            }
                                        }
                                    }

                                    // Recorded for the limit and stop price checks at 369. It only
                                    // has effect when the ordertype node comes before those price
                                    // nodes in the list.
                                    if (sLCVarName == "ordertype") sErr = sAssignExpr.ToLower();

                                    // Period and frequency messages are shown as they are. A tif
                                    // or newtif of day_during gets no message at all. Any message
                                    // containing "divide by zero" also leaves the node without an
                                    // error.
                                    if (!string.IsNullOrEmpty(err))
                                    {
                                        if (sLCVarName == "period" || sLCVarName == "frequency") nodetag.sError2 = err;
                                        else if (((sLCVarName == "tif" || sLCVarName == "newtif") && sAssignExpr.ToLower() == "day_during")) { }
                                        else if (!err.Contains("divide by zero")) nodetag.sError2 = "Invalid expression: " + err;
                                    }
                                    else
                                    {
                                        // The evaluated value replaces the 1234 placeholder, so
                                        // later variables that use this one see its real type. For
                                        // example, a variable set to a string makes later
                                        // arithmetic on it fail here. The single & evaluates both
                                        // operands, which does not matter for these plain bools.
                                        if (resetEvaluator & IsVars)
                                        {
                                            eval.SetVariable(sLCVarName, ret);
                                            if (VarNames.Find(a => a.Symbol.ToLower() == sLCVarName) == null) VarNames.Add(new SymbolItem(sVarName, "", "User Variable"));
                                        }
                                        else if (!IsVars)
                                        {
                                            // In action trees, each known field name gets a type
                                            // check on the evaluated value. Field names not listed
                                            // here pass whenever evaluation succeeded.
                                            switch (sLCVarName)
                                            {
                                                case "tifdate":
                                                case "newtifdate":
                                                    // Valid values are a DateTime, the string "default"
                                                    // in any case, or, for ChangeOrder only, null or an
                                                    // empty string. Any other string is tried against
                                                    // M/d/yyyy, then M/d/yy, then yyyy-M-d.
                                                    if (ret is DateTime)
                                                    {
                                                    }
                                                    else if (ret == null && Action == "ChangeOrder")
                                                    {
                                                    }
                                                    else if (ret is string)
                                                    {
                                                        if ((ret as string).ToLower() == "default")
                                                        {
                                                        }
                                                        else if ((Action == "ChangeOrder") && ((string)ret == ""))
                                                        {
                                                        }
                                                        else
                                                        {
                                                            // DateTime.MinValue is the failure sentinel, so each
                                                            // later format is tried only when the previous one
                                                            // failed.
                                                            DateTime dt = (ret as string).TryParse(DateTime.MinValue, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                                                            if (dt == DateTime.MinValue) dt = (ret as string).TryParse(DateTime.MinValue, "M/d/yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, true);
                                                            if (dt == DateTime.MinValue) dt = (ret as string).TryParse(DateTime.MinValue, "yyyy-M-d", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, false);
                                                            if (dt == DateTime.MinValue) nodetag.sError2 = "Bad expression: should be Date mm/dd/yyyy";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        nodetag.sError2 = "Bad expression: should be Date mm/dd/yyyy";
                                                    }
                                                    break;
                                                case "tif":
                                                case "newtif":
                                                    // A non-string result is an error, except for null
                                                    // in ChangeOrder, which is allowed as an empty TIF.
                                                    if (!(ret is string))
                                                    {
                                                        if ((ret == null && Action == "ChangeOrder") == false) nodetag.sError2 = "Bad expression";
                                                    }
                                                    else
                                                    {
                                                        string sAllowed = null;
                                                        // The allowed list is built from the combined enum
                                                        // value's ToString text, with Day_During inserted
                                                        // after Day and "Default" put in front. Spaces are
                                                        // then removed, the text is lowercased and framed by
                                                        // commas, so a lookup such as ",gtc," matches whole
                                                        // names only.
                                                        sAllowed = ",Default, " + (OrderTimeInForce.Day | OrderTimeInForce.Day_During | OrderTimeInForce.Day_ext | OrderTimeInForce.GTC | OrderTimeInForce.GTD | OrderTimeInForce.GTD | OrderTimeInForce.Day_ext | OrderTimeInForce.IOC).ToString().ReplaceAll("Day,", "Day, Day_During,") + ",";
                                                        sAllowed = sAllowed.ReplaceAll(" ", "").ToLower();
                                                        if (ret == "Day_During") { }
                                                        else
                                                        if (!sAllowed.Contains("," + (ret as string).ToLower() + ",")) if (Action == "ChangeOrder") nodetag.sError2 = "Has to evaluate to a valid TIF condition or be empty/default"; else nodetag.sError2 = "Has to evaluate to a valid TIF condition";
                                                    }
                                                    break;
                                                // Framing both the list and the value with '|' makes
                                                // this a whole-word, case-insensitive match. "buy"
                                                // passes, while "bu" does not.
                                                case "action":
                                                    if (!(ret is string)) nodetag.sError2 = "Bad expression";
                                                    else if (!"|buy|sell|none|".Contains("|" + (ret as string).ToLower() + "|")) nodetag.sError2 = "Has to evaluate to Buy, Sell or None";
                                                    break;
                                                // A string result is evaluated a second time as
                                                // offset text, and the resulting JSONPasteOffset
                                                // must be an offset. A non-string result is checked
                                                // only for variables that work in just some of this
                                                // hotkey's windows.
                                                case "newprice":
                                                    if (ret is string)
                                                    {
                                                        EvalExpression(eval, (string)ret, out err, out JSONPasteOffset jform, null, true);
                                                        if (!jform.IsOffset) nodetag.sError2 = "Bad expression: evaluates to a string, should be a decimal price offset or a value";
                                                    }
                                                    else
                                                    {
                                                        string tag1 = CheckForVarsThatMayNotWork((string)sAssignExpr);
                                                        if (!string.IsNullOrEmpty(tag1))
                                                        {
                                                            nodetag.sError2 = "Variable " + tag1 + " can only be used in some windows that you allowed for this hotkey and not in others.";
                                                        }
                                                    }
                                                    break;
                                                // Uses the same checks as newprice, including the
                                                // same message about a price offset.
                                                case "newqty":
                                                    if (ret is string)
                                                    {
                                                        EvalExpression(eval, (string)ret, out err, out JSONPasteOffset jform, null, true);
                                                        if (!jform.IsOffset) nodetag.sError2 = "Bad expression: evaluates to a string, should be a decimal price offset or a value";
                                                    }
                                                    else
                                                    {
                                                        string tag1 = CheckForVarsThatMayNotWork((string)sAssignExpr);
                                                        if (!string.IsNullOrEmpty(tag1))
                                                        {
                                                            nodetag.sError2 = "Variable " + tag1 + " can only be used in some windows that you allowed for this hotkey and not in others.";
                                                        }
                                                    }
                                                    break;
                                                case "limitprice":
                                                case "stopprice":
                                                case "quantity":
                                                case "tradeqty":
                                                case "displaysize":
                                                case "xonchart":
                                                    // Limit and stop prices with a value get a placement
                                                    // check. A break here leaves the whole switch, so
                                                    // the null, type and peg checks below are skipped
                                                    // once a placement warning is set.
                                                    if ((ret != null) && ((sLCVarName == "limitprice") || (sLCVarName == "stopprice")))
                                                    {
                                                        if (ByPosition(sAssignExpr)) // ordertype instead of var!
                                                        {
                                                            object gl = EvalExpression(eval, sAssignExpr, out err, out JSONPasteOffset vastype, null, true);
                                                            // Secondary legs have nLeg > 0, for example after
                                                            // LEG0 and LEG1 nLeg is 1. When a conditionaltype
                                                            // other than None or OCA came earlier, such legs are
                                                            // expected to use offsets.
                                                            if (prevName != "None" && prevName != "OCA" && nLeg > 0)
                                                            {
                                                                if (err != null && vastype.IsOffset == false)
                                                                {
                                                                    nodetag.sError2 = "Price fields for secondary legs should be offsets. Make sure this field as entered makes sense.";
                                                                    break;
                                                                }
                                                            }
                                                            // An absolute number, meaning one that evaluates
                                                            // without error and is not an offset, triggers a
                                                            // warning unless the earlier ordertype text starts
                                                            // with "tstop".
                                                            if (err == null && vastype.IsOffset == false && !sErr.StartsWith("tstop"))
                                                            {
                                                                nodetag.sError2 = "Price fields should not usually be absolute numbers. Try Bid or Ask or Price, with an offset if needed.";
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            object gl = EvalExpression(eval, sAssignExpr, out err, out JSONPasteOffset vasvar, null, true);
                                                            if (prevName != "none" && nLeg > 0)
                                                            {
                                                                if (err == null && vasvar.IsOffset == false)
                                                                {
                                                                    nodetag.sError2 = "Price fields for secondary legs should be offsets. Make sure this field as entered makes sense.";
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // A null value is acceptable only for a limit or
                                                    // stop price written as a signed percentage. For
                                                    // example, "+0.5%" loses the '%' and parses to 0.5.
                                                    // Unsigned percentages and all other fields fail.
                                                    if (ret == null)
                                                    {
                                                        if ((sLCVarName == "limitprice") || (sLCVarName == "stopprice"))
                                                        {
                                                            if (sAssignExpr.EndsWith("%") && (sAssignExpr.StartsWith("+") || sAssignExpr.StartsWith("-")))
                                                            {
                                                                string temp = sAssignExpr.Remove(sAssignExpr.Length - 1);
                                                                // decimal.MinValue is the parse-failure sentinel
                                                                // here and at 425.
                                                                decimal n = temp.TryParse(decimal.MinValue);
                                                                if (n == decimal.MinValue) nodetag.sError2 = "Bad expression: " + sAssignExpr;
                                                                else
                                                                {
                                                                    string raw = CheckForVarsThatMayNotWork((string)sAssignExpr);
                                                                    if (!string.IsNullOrEmpty(raw))
                                                                    {
                                                                        nodetag.sError2 = "Variable " + raw + " can only be used in some windows that you allowed for this hotkey and not in others.";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else nodetag.sError2 = "Can't evaluate " + sAssignExpr;
                                                    }
                                                    else
                                                    {
                                                        if (ret is decimal)
                                                        {
                                                            // CheckForPeg may rewrite sAssignExpr with the peg's
                                                            // evaluated offset. That rewritten text is what the
                                                            // variable check at 440 then examines.
                                                            if (sAssignExpr.Contains("peg(") && ((sLCVarName == "limitprice") || (sLCVarName == "stopprice")))
                                                            {
                                                                if (!CheckForPeg(eval, ref sAssignExpr)) nodetag.sError2 = "Bad peg expression - it has to be a simple peg(Base, offset) or pegpct(Base, offset) call.";
                                                            }
                                                        }
                                                        else if (ret is string)
                                                        {
                                                            // The string "default" in any case is accepted for
                                                            // the listed fields, but tradeqty is not among them.
                                                            // Other strings must parse as a decimal, such as
                                                            // "100".
                                                            if (((sLCVarName == "limitprice") || (sLCVarName == "stopprice") || (sLCVarName == "quantity") || (sLCVarName == "displaysize") || (sLCVarName == "xonchart")) && ((ret as string).ToLower() == "default"))
                                                            {
                                                            }
                                                            else
                                                            {
                                                                decimal n = (ret as string).TryParse(decimal.MinValue);
                                                                if (n == decimal.MinValue) nodetag.sError2 = "Bad expression: evaluates to a string, should be a decimal";
                                                                else
                                                                {
                                                                    string raw = CheckForVarsThatMayNotWork((string)sAssignExpr);
                                                                    if (!string.IsNullOrEmpty(raw))
                                                                    {
                                                                        nodetag.sError2 = "Variable " + raw + " can only be used in some windows that you allowed for this hotkey and not in others.";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else nodetag.sError2 = "Bad type: is " + ret.GetType().ToString().Replace("System.", "") + ", should be a decimal";
                                                        // The window-dependent variable check runs last, and
                                                        // only when no other error was found for this node.
                                                        if (string.IsNullOrEmpty(nodetag.sError2))
                                                        {
                                                            string raw = CheckForVarsThatMayNotWork((string)sAssignExpr);
                                                            if (!string.IsNullOrEmpty(raw))
                                                            {
                                                                nodetag.sError2 = "Variable " + raw + " can only be used in some windows that you allowed for this hotkey and not in others.";
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception thrown during any check becomes the node's error,
                                // except for division-by-zero messages, which are ignored here as
                                // at 258.
                                if (!ex.Message.Contains("divide by zero")) nodetag.sError2 = "Invalid expression: " + ex.Message;
                            }
                            // Only changes to sError2 on VAR nodes count toward the return value.
                            // Changes to sError1 and to COND nodes are not reported.
                            if (sError2Was != nodetag.sError2) changed = true;
                            break;
                        }
                    // A condition must evaluate to a bool. For example, "Bid > 99" passes, while
                    // "Bid + 1" yields a message naming Decimal.
                    case "COND":
                        {
                            nodetag.sError1 = null;
                            nodetag.sError2 = null;

                            string sNodeText = treenode.Text;
                            string sCondExpr = GetExpression(sNodeText, false);

                            try
                            {
                                object ret = EvalExpression(eval, sCondExpr, out string err, null);
                                if (!string.IsNullOrEmpty(err))
                                {
                                    if (!err.Contains("divide by zero")) nodetag.sError2 = "Invalid expression: " + err;
                                }
                                else if (!(ret is bool)) { nodetag.sError2 = "Condition has to be boolean instead of " + ret.GetType().ToString().Replace("System.", ""); }
                            }
                            catch (Exception ex)
                            {
                                if (!ex.Message.Contains("divide by zero")) nodetag.sError2 = "Invalid expression: " + ex.Message;
                            }
                            break;
                        }
                    default:
                        // Any other tag is remembered, so the next symbol field can tell whether
                        // it follows a FLATTEN node.
                        prevLeg = tag;
                        break;
                }
                // The tooltip is cleared only for nodes without errors; a node with an error keeps
                // its current tooltip.
                if (nodetag == null || (string.IsNullOrEmpty(nodetag.sError1) && string.IsNullOrEmpty(nodetag.sError2)))
                {
                    treenode.ToolTipText = null;
                }
            }
            // Required-field checks run once the whole list has been scanned. Order, Cancel and
            // Flatten need a symbol and an account, and Order also needs a quantity.
            // HasColorSymbol is only ever set to true here, never reset.
            if (IsGlobal)
            {
                if (Action == "Order" || Action == "Cancel" || Action == "Flatten")
                {
                    if (b_HasSymbol == false) { TabHasErrors(Action); Req("Symbol"); }
                    if (b_HasGroup) HasColorSymbol = true;
                    if (b_HasAccount == false) { TabHasErrors(Action); Req("Account"); }
                    if (Action == "Order" && b_HasQuantity == false) { TabHasErrors(Action); Req("Order Quantity"); }
                }
                else if (Action == "ChangeOrder" || Action == "TradeQty" || Action == "Account" || Action == "ChartParameter")
                {
                    WarnTab(Action);
                }
            }
            // The bottom buttons are refreshed after every validation, whether or not anything
            // changed.
            DoBottomButtons();
            return changed;
        }

        /// <summary>
        /// Returns true when the text contains no peg call, or when it is a valid peg(Base, offset)
        /// or pegpct(Base, offset) whose offset evaluates to a decimal. In that case sExp becomes
        /// the original text with the offset replaced by its value. On a false return, sExp is left
        /// partly stripped.
        /// </summary>
        public static bool CheckForPeg(Interpreter eval, ref string sExp)
        {
            string dntMod = sExp;

            sExp = sExp.Trim(' ');
            if (sExp.Contains("peg(") || sExp.Contains("pegpct("))
            {
                // When the text contains a peg call, that call must be the whole expression,
                // starting at its first character.
                if (!sExp.StartsWith("peg(") && !sExp.StartsWith("pegpct(")) return false;
            }
            else return true;
            // "peg" and "pegpct" are 3 and 6 characters long, so Substring leaves the argument
            // list. The outer parentheses and all spaces are then removed, so "peg( bid , 1 )"
            // becomes "bid,1".
            if (sExp.StartsWith("peg(")) sExp = sExp.Substring(3).Trim('(').Trim(')').ReplaceAll(" ", "");
            else if (sExp.StartsWith("pegpct(")) sExp = sExp.Substring(6).Trim('(').Trim(')').ReplaceAll(" ", "");
            string tag = sExp.SubstringBefore(",");
            // The base must be exactly one of these four lowercase names; "Bid" or "last" return
            // false.
            switch (tag)
            {
                case "bid":
                case "ask":
                case "price":
                case "mid": break;
                default: return false;
            }
            sExp = sExp.SubstringAfter(",");
            // A leading sign gets a 0 in front so the offset evaluates as an expression. For
            // example, "+0.05" becomes "0+0.05", which gives 0.05.
            if (sExp.StartsWith("-") || sExp.StartsWith("+")) sExp = "0" + sExp;
            object o = HotkeyRun.EvalExpression(eval, sExp, out string err, null);
            if (!string.IsNullOrEmpty(err)) return false;
            if (!(o is decimal d)) return false;

            // The splice works on the untouched original text. For "peg(bid, 0.01*5)", commaPos is
            // 7 and rightParen is 15, so Remove(8, 7) leaves "peg(bid,)" and Insert gives
            // "peg(bid,0.05)". The value has at most four decimals and uses an invariant '.'
            // separator.
            int commaPos = dntMod.IndexOf(",");
            int rightParen = dntMod.LastIndexOf(")");
            dntMod = dntMod.Remove(commaPos + 1, rightParen - commaPos - 1);
            dntMod = dntMod.Insert(commaPos + 1, d.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
            sExp = dntMod;
            return true;
        }

        /// <summary>
        /// Loads the "Vars" object into the variable tree, or empties the tree and shows the button
        /// for adding variables when there is none. It then makes sure every node carries a
        /// HotkeyNodeTag and sizes the tree to fit its nodes.
        /// </summary>
        private void PopulateVars(JObject JSON)
        {
            JToken JSONvars = JSON["Vars"];
            if (JSONvars != null && JSONvars is JObject)
            {
                HotkeyEditorTrees.FillFromJSON_Vars(Tree, JSONvars as JObject, "Variables");
                butVariables.Visible = false;
            }
            else
            {
                Tree.Nodes.Clear();
                sectionVars.Visible = false;
                butVariables.Visible = true;
            }
            List<TreeNode> list = new List<TreeNode>();
            Traverse(Tree.Nodes, list);
            // Tags loaded as strings become HotkeyNodeTag objects of the same text, and untagged
            // THEN and ELSE nodes get matching tags. Any node still without a tag is tagged with
            // its own text, while tags of any other type are left as they are.
            foreach (TreeNode n in list)
            {
                if (n.Tag is string) n.Tag = new HotkeyNodeTag(n.Tag as string);
                else if (n.Text == "THEN")
                    n.Tag = new HotkeyNodeTag("THEN");
                else if (n.Text == "ELSE")
                    n.Tag = new HotkeyNodeTag("ELSE");
                if (n.Tag == null) n.Tag = new HotkeyNodeTag(n.Text);
            }
            int c = Tree.GetNodeCount(true);
            Tree.Location = new Point(0, Tree.Top);
            // The height fits every node. For example, 10 nodes with an ItemHeight of 16 give 10 *
            // 16 + 3 = 163 pixels, and the section's opened height follows it.
            Tree.Size = new Size(sectionVars.Width, Tree.GetNodeCount(true) * Tree.ItemHeight + 3);
            sectionVars.OpenedHeight = Tree.Height;
            // ExpandAll is passed to UIPost with a SendOrPostCallback instead of being called
            // directly here.
            UIPost(new SendOrPostCallback((a) => { Tree.ExpandAll(); }), "PopVars");
            // Up and down are disabled after loading because no node is selected yet.
            btUp.Enabled = false;
            btDn.Enabled = false;

            mainPan_Resize(null, EventArgs.Empty);
        }
        /// <summary>
        /// Rebuilds the action panels from the JSON "Command" value, which may be a single object
        /// or an array. In an array, entries that are not objects are skipped.
        /// </summary>
        private void PopulateCommands(JObject JSON)
        {
            // Old panels are removed from the flow panel and the list is cleared first, so
            // repeated loads do not stack duplicate panels.
            foreach (CommandPanel sec1 in _commandSections)
            {
                flowPanel.Controls.Remove(sec1);
            }
            _commandSections.Clear();
            string json = JSON.ToString();
            JToken JSONarr = JSON["Command"];
            List<JObject> Commands = new List<JObject>();
            if (JSONarr is JArray)
            {
                foreach (JToken jv in JSONarr) if (jv is JObject) Commands.Add(jv as JObject);
            }
            else if (JSONarr is JObject) Commands.Add(JSONarr as JObject);
            foreach (JObject JSONCommand in Commands)
            {
                // Each panel is filled from its JSON before its caption and theme are set, because
                // the caption reads the panel's cbDisable state.
                CommandPanel section = new CommandPanel();
                section.btRemoveVars.Tag = "DONT";
                section.Populate(this, JSONCommand);
                flowPanel.Controls.Add(section);
                section.panTop.BackColor = sectionVars.panTop.BackColor;
                section.CaptionOpened = "Action";
                section.CaptionClosed = "Action";
                string klo = GetNameForAction(JSONCommand);
                // sCommand is overwritten on each pass, so after the loop it holds the name of the
                // last command.
                sCommand = klo;
                section.CaptionClosed = "Action: " + klo + (section.cbDisable.Checked ? " (Disabled)" : "");
                section.Action = klo;
                _commandSections.Add(section);
                SetTheme((Control)section, true);
                UIPost(new SendOrPostCallback((a) => { section.ExpandIt(); }), "PopVars");
                section.RolledUp = false;
            }
            ForceReapplyVisualStyleOrTheme(HotkeyEditorVisualStyle);
        }

        /// <summary>
        /// Builds a new JObject by handing each top-level tree node, together with its subtree, to
        /// LookForLegs, which adds to jBase.
        /// </summary>
        private JObject GetJSONForVars()
        {
            JObject jBase = new JObject();

            foreach (TreeNode var in Tree.Nodes)
            {
                LookForLegs(var, jBase);
            }
            return jBase;
        }
        /// <summary>
        /// Rebuilds VarsNodeList from the whole tree and puts the number of distinct VAR names in
        /// the collapsed caption. Names are compared case-sensitively, so "Qty" and "qty" count as
        /// two, giving for example "Variables (2 defined)".
        /// </summary>
        void GetAllNodes()
        {
            VarsNodeList = new List<TreeNode>();
            List<string> nVars = new List<string>();
            Traverse(Tree.Nodes, VarsNodeList);
            foreach (TreeNode n in VarsNodeList) if (GetTag(n) == "VAR")
                {
                    string s = GetVarName(n.Text, false);
                    if (!nVars.Contains(s)) nVars.Add(s);
                }
            sectionVars.CaptionClosed = nVars.Count == 0 ? "Variables" : String.Format("Variables ({0} defined)", nVars.Count);
        }

        /// <summary>
        /// True only when the current key's UniqueID is exactly "GLOBALVARS", compared
        /// case-sensitively.
        /// </summary>
        private bool IsGlobalVars
        {
            get
            {
                return (CurrentKey.UniqueID == "GLOBALVARS");
            }
        }
    }
}
