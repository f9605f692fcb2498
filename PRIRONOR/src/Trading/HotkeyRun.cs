using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using DynamicExpresso;
using Newtonsoft.Json.Linq;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// One run of a hotkey, saved order or pasted JSON statement in a trade window:
    /// {"Vars": {name: expression, ...}, "Command": [ {...}, ... ]}. ProcessEcho readies the
    /// evaluator (the window's system variables, the global variables, then the statement's own
    /// Vars in order); Process hands each command to the window's JSONPasteCommand on its UI
    /// thread. Order values (prices, quantities, TIF, ...) are expressions evaluated with
    /// EvalExpression; "+x" / "-x" / "+x%" are offsets from the value being changed.
    /// </summary>
    public class HotkeyRun
    {
        /// <summary>An offset read from a "+x", "-x" or "+x%" expression, or a plain value.</summary>
        public struct JSONPasteOffset
        {
            public decimal value;
            public bool IsOffset;
            public bool IsPercent;
            public bool IsValid;

            /// <summary>The value for a current one: current plus the offset (or percent of it), or the plain value.</summary>
            public double GetOffValue(double current)
            {
                if (!IsOffset) return (double)value;
                if (IsPercent) return current * (1.0 + (double)value / 100.0);
                return current + (double)value;
            }
        }

        /// <summary>The variables every window sets, with their descriptions (for the editor's lists).</summary>
        public static readonly Dictionary<string, string> PasteVarNameDesc = new Dictionary<string, string>()
        {
            { "Price", "the last trade price of the window's symbol" },
            { "Last", "the last trade price of the window's symbol" },
            { "Bid", "the bid price of the window's symbol" },
            { "Ask", "the ask price of the window's symbol" },
            { "Mid", "the middle between bid and ask" },
            { "PrevClose", "the previous session's close" },
            { "TodayOpen", "today's open" },
            { "TodayHigh", "today's high" },
            { "TodayLow", "today's low" },
            { "DefaultQty", "the quantity set in the window" },
            { "TicketLimitPrice", "the limit price in the trade ticket" },
            { "TicketStopPrice", "the stop price in the trade ticket" },
            { "Pos", "the position in the window's symbol (negative when short)" },
            { "PosAbs", "the size of the position" },
            { "PosPaid", "the price paid for the position" },
            { "CurrencyPos", "the balance of the symbol's currency (crypto)" },
            { "LastFillPrice", "the price of the last fill" },
            { "LastFillQty", "the quantity of the last fill" },
            { "LastFillPriceBought", "the price of the last buy fill" },
            { "LastFillQtyBought", "the quantity of the last buy fill" },
            { "LastFillPriceSold", "the price of the last sell fill" },
            { "LastFillQtySold", "the quantity of the last sell fill" },
            { "FirstFillPrice", "the price of the first fill" },
            { "FirstFillQty", "the quantity of the first fill" },
            { "FirstFillPriceBought", "the price of the first buy fill" },
            { "FirstFillQtyBought", "the quantity of the first buy fill" },
            { "FirstFillPriceSold", "the price of the first sell fill" },
            { "FirstFillQtySold", "the quantity of the first sell fill" },
            { "PriceAtMouse", "the chart price under the mouse" },
            { "BarOpen", "the open of the bar under the mouse" },
            { "BarHigh", "the high of the bar under the mouse" },
            { "BarLow", "the low of the bar under the mouse" },
            { "Account", "the window's trading account" },
            { "Broker", "the broker account ID" },
            { "AccountValue", "the account value" },
            { "Cash", "the account's cash" },
            { "OvernightBP", "the overnight buying power" },
            { "DaytradeBP", "the day trade buying power" },
            { "Now", "the current time" },
            { "SessionStart", "the start of the regular session" },
            { "SessionEnd", "the end of the regular session" },
            { "PreMarket", "true before the regular session" },
            { "RegSession", "true during the regular session" },
            { "AfterMarket", "true after the regular session" },
            { "MinIntoSession", "minutes since the regular session opened" },
        };

        public TradeWindowBase Window { get; private set; }
        public JObject Statement { get; private set; }
        public MTInterpreter Evaluator { get; private set; }
        public string hotkeyID;
        public string sHotkeyErrorPre;

        public HotkeyRun(TradeWindowBase window, JObject statement)
        {
            Window = window;
            Statement = statement ?? new JObject();
            Evaluator = CreateEvaluator(null);
        }

        #region Running
        /// <summary>
        /// Readies the evaluator on the calling (UI) thread: the window's system variables, the
        /// global variables, then the statement's Vars, each evaluated in order so later ones can
        /// use earlier ones.
        /// </summary>
        public void ProcessEcho()
        {
            try
            {
                // the symbol's quote, for the windows that set none of their own (DOM, chart)
                SymbolData quote = GetL1Data(null, Window?.StrSymbol);
                if (quote != null) Evaluator.SetPrice(Convert.ToDecimal(quote.Last)).SetBid(Convert.ToDecimal(quote.Bid)).SetAsk(Convert.ToDecimal(quote.Ask));
                Window?.JSONPasteSetSystemVars(Evaluator);
                if (!string.IsNullOrWhiteSpace(Window?.StrSymbol))
                {
                    SetInterVarFunction(Evaluator, -1, Window.StrSymbol);
                    SetSymbolDataFunctions(Evaluator);
                }
                JObject globals = MTSettings.Hotkeys?.GlobalVars?.JSON?["Vars"] as JObject;
                if (globals != null) SetVars(globals);
                if (Statement["Vars"] is JObject vars) SetVars(vars);
                if (MTSettings.HotkeyCustomLog)
                    System.Diagnostics.Trace.WriteLine($"HOTKEY {hotkeyID}: {Statement.ToString(Newtonsoft.Json.Formatting.None)}");
            }
            catch (Exception ex)
            {
                ReportError(ex.Message);
            }
        }

        private void SetVars(JObject vars)
        {
            foreach (JProperty p in vars.Properties())
            {
                object value;
                // Conditionals: "IF"/"IF_2"... hold one {"Condition","THEN","ELSE"} object, and
                // "If" holds an array of them. The THEN or ELSE variables are set in turn.
                if (p.Value is JObject cond && (p.Name == "IF" || (p.Name.StartsWith("IF_") && int.TryParse(p.Name.Substring(3), out int _))))
                {
                    SetConditional(cond);
                    continue;
                }
                if (p.Name == "If" && p.Value is JArray conds)
                {
                    foreach (JToken c in conds) if (c is JObject co) SetConditional(co);
                    continue;
                }
                if (p.Value.Type == JTokenType.String)
                {
                    value = EvalExpression(Evaluator, (string)p.Value, out string err, Window);
                    if (!string.IsNullOrEmpty(err)) throw new FormatException("Variable " + p.Name + ": " + err);
                }
                else if (p.Value.Type == JTokenType.Integer || p.Value.Type == JTokenType.Float)
                    value = p.Value.Value<decimal>();
                else if (p.Value.Type == JTokenType.Boolean)
                    value = p.Value.Value<bool>();
                else
                    continue;
                Evaluator.SetVariable(p.Name, value);
            }
        }

        private void SetConditional(JObject cond)
        {
            string condition = cond["Condition"]?.Type == JTokenType.String ? (string)cond["Condition"] : cond["Condition"]?.ToString();
            if (string.IsNullOrWhiteSpace(condition)) throw new FormatException("IF without a Condition");
            object result = EvalExpression(Evaluator, condition, out string err, Window);
            if (!string.IsNullOrEmpty(err)) throw new FormatException("Condition " + condition + ": " + err);
            if (!(result is bool b)) throw new FormatException("Condition " + condition + " is not true or false");
            if ((b ? cond["THEN"] : cond["ELSE"]) is JObject branch) SetVars(branch);
        }

        /// <summary>
        /// Runs the statement's commands in the window, in order. Returns the key of an account
        /// that needs the trading password first (the caller asks and runs the paste again), or
        /// null.
        /// </summary>
        public string Process()
        {
            List<JObject> commands = new List<JObject>();
            JToken token = Statement["Command"];
            if (token is JArray arr)
            {
                foreach (JToken t in arr) if (t is JObject jo) commands.Add(jo);
            }
            else if (token is JObject single)
                commands.Add(single);

            string already = JSONUtil.GetJPropertyString(Statement, "ALREADYAUTH", "");
            foreach (JObject command in commands)
            {
                if (Window == null || Window.IsClosed) return null;
                if (command.ContainsKey("Delay"))
                {
                    Thread.Sleep(Convert.ToInt32(JSONUtil.GetJPropertyDouble(command, "Delay", 0.0) * 1000));
                    continue;
                }
                if (command.ContainsKey("Hotkey")) continue;   // the key binding, nothing to run

                // An order that goes out on an account still needing the password stops the run.
                string accKey = SendingAccount(command);
                if (!string.IsNullOrEmpty(accKey) && !already.Contains("||" + accKey + "||"))
                {
                    TradeAccount ta = MTSettings.GetTradeAccountByKey(accKey);
                    if (ta != null && TradingAuthPrompt.NeedsPrompt(ta)) return accKey;
                }

                string error = null;
                Window.UISend((SendOrPostCallback)(a =>
                {
                    try
                    {
                        // An order's leg values may be expressions (Ask, DefaultQty, bid+0.5): worked out
                        // here with the run's evaluator, as the windows work out a ChangeOrder's values.
                        foreach (JObject leg in ((command["Order"] as JObject)?["Legs"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                            foreach (string field in new[] { "LimitPrice", "StopPrice", "Quantity" })
                                if (leg[field]?.Type == JTokenType.String && EvalExpression(Evaluator, (string)leg[field], out string err, Window) is decimal d)
                                {
                                    // a peg (peg(Bid, 0.1)) is kept as written too, for the tickets that peg their price to it (a DOM stages the number)
                                    if (!(Window is DOMWindow) && ((string)leg[field]).TrimStart().StartsWith("peg(", StringComparison.OrdinalIgnoreCase))
                                        leg[field + "StringFromJSON"] = leg[field];
                                    leg[field] = d;   // else left as written
                                }
                        Window.JSONPasteCommand(this, command, false);
                        // A DOM stages a hotkey's order on its ladder, to be placed with a click.
                        if (Window is DOMWindow dom && command["Order"] is JObject order) dom.JSONPasteProcessCapsule(order);
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                }), null, MTErrorObj.Actions.Log);
                if (!string.IsNullOrEmpty(error))
                {
                    ReportError(error);
                    return null;
                }
            }
            return null;
        }

        /// <summary>The account an Order, Flatten or Cancel command sends on, when it sends.</summary>
        private string SendingAccount(JObject command)
        {
            string winAcc = Window?.Account?.AccountKey;
            foreach (string kind in new[] { "Order", "Flatten" })
            {
                if (command[kind] is JObject o && JSONUtil.GetJPropertyString(o, "Send", "false").ToLower() != "false")
                {
                    string acc = JSONUtil.GetJPropertyString(o, "Account", "Default");
                    string linked = GetLinkGroupAccount(JSONUtil.GetJPropertyString(o, "Symbol", "Default"));
                    if (!string.IsNullOrEmpty(linked)) acc = linked;
                    return acc == "Default" ? winAcc : acc;
                }
            }
            if (command["Cancel"] is JObject c && JSONUtil.GetJPropertyString(c, "Open", "") != "None")
            {
                string acc = JSONUtil.GetJPropertyString(c, "Account", "Default");
                return acc == "Default" ? winAcc : acc;
            }
            return null;
        }

        private void ReportError(string error)
        {
            string reqID = JSONUtil.GetJPropertyString(Statement, "reqID", "");
            Window?.UIPost((SendOrPostCallback)(a => Window.ShowHotkeyResult(hotkeyID, (sHotkeyErrorPre ?? "") + error, reqID, MTSettings.TRADE_ErrorTooltipDuration * 1000)));
        }
        #endregion

        #region Evaluator
        /// <summary>
        /// A new evaluator with the hotkey functions (rounding, pegs, intervar, quotes of other
        /// symbols). The editor passes its list of variable names: each gets a sample value so
        /// formulas that use them can be checked.
        /// </summary>
        public static MTInterpreter CreateEvaluator(List<LookupSymbols.SymbolItem> varnames)
        {
            MTInterpreter eval = new MTInterpreter();
            eval.SetFunction("abs", (Func<decimal, decimal>)(x => Math.Abs(x)));
            eval.SetFunction("min", (Func<decimal, decimal, decimal>)((x, y) => Math.Min(x, y)));
            eval.SetFunction("max", (Func<decimal, decimal, decimal>)((x, y) => Math.Max(x, y)));
            eval.SetFunction("offset", (Func<decimal, string>)(x => x.ToString("+0;-0;+0")));
            eval.SetFunction("round", (Func<decimal, decimal>)(x => Math.Round(x)));
            eval.SetFunction("round_dig", (Func<decimal, decimal, decimal>)((x, numdig) => Math.Round(x, Convert.ToInt32(numdig))));
            eval.SetFunction("round_inc", (Func<decimal, decimal, decimal>)((x, inc) => Math.Round(x / inc) * inc));
            eval.SetFunction("floor", (Func<decimal, decimal>)(x => Math.Floor(x)));
            eval.SetFunction("floor_dig", (Func<decimal, decimal, decimal>)((x, numdig) => FloorToDigits(x, Convert.ToInt32(numdig))));
            eval.SetFunction("floor_inc", (Func<decimal, decimal, decimal>)((x, inc) => Math.Floor(x / inc) * inc));
            eval.SetFunction("ceil", (Func<decimal, decimal>)(x => Math.Ceiling(x)));
            eval.SetFunction("ceil_dig", (Func<decimal, decimal, decimal>)((x, numdig) => CeilToDigits(x, Convert.ToInt32(numdig))));
            eval.SetFunction("ceil_inc", (Func<decimal, decimal, decimal>)((x, inc) => Math.Ceiling(x / inc) * inc));
            // A peg is its base price moved by the offset (or by a percent of it).
            eval.SetFunction("peg", (Func<decimal, decimal, decimal>)((basePrice, off) => basePrice + off));
            eval.SetFunction("pegpct", (Func<decimal, decimal, decimal>)((basePrice, pct) => basePrice * (1 + pct / 100)));
            eval.SetFunction("intervar", (Func<string, decimal>)(x => 0m));
            eval.SetFunction("intervarg", (Func<string, decimal>)(x => InterVarValue("*", x)));
            eval.SetFunction("bead", (Func<decimal, decimal>)(x => 0m));
            eval.SetFunction("chartvar", (Func<string, decimal>)(x => 0m));
            eval.SetPrice(0).SetBid(0).SetAsk(0);
            if (varnames != null)
            {
                foreach (var v in varnames)
                    if (!string.IsNullOrWhiteSpace(v?.Symbol) && !eval.Identifiers.Any(i => string.Equals(i.Name, v.Symbol, StringComparison.OrdinalIgnoreCase)))
                        eval.SetVariable(v.Symbol, 1m);
            }
            return eval;
        }

        private static decimal InterVarValue(string symbol, string name)
        {
            double v = Charting.PaintbarBase.GetInterVarFromOutside(symbol, name);
            return v == double.MinValue ? 0m : Convert.ToDecimal(v);
        }

        /// <summary>intervar(name) reads the symbol's inter-window variable (0 when unset); intervarg(name) the global one.</summary>
        public static void SetInterVarFunction(MTInterpreter eval, int barIndex, string symbol)
        {
            if (eval == null) return;
            eval.SetFunction("intervar", (Func<string, decimal>)(x => InterVarValue(symbol ?? "*", x)));
            eval.SetFunction("intervarg", (Func<string, decimal>)(x => InterVarValue("*", x)));
        }

        /// <summary>
        /// high(sym), low(sym), open(sym): quotes of any symbol. None is named last, bid, ask or
        /// prevclose: the evaluator ignores case, so it would take the place of the window's
        /// Last, Bid, Ask or PrevClose variable.
        /// </summary>
        public static void SetSymbolDataFunctions(MTInterpreter eval)
        {
            if (eval == null) return;
            Func<string, SymbolData> get = s => SData.Current.FindSymbolItem(s, true);
            eval.SetFunction("high", (Func<string, decimal>)(s => Convert.ToDecimal(get(s)?.High ?? 0)));
            eval.SetFunction("low", (Func<string, decimal>)(s => Convert.ToDecimal(get(s)?.Low ?? 0)));
            eval.SetFunction("open", (Func<string, decimal>)(s => Convert.ToDecimal(get(s)?.Open ?? 0)));
        }

        private static readonly Regex OffsetRx = new Regex(@"^\s*([+-])\s*(.*?)\s*(%?)\s*$", RegexOptions.Singleline);
        private static readonly Regex WordRx = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>Evaluates an expression; a bare word the evaluator does not know is the text itself.</summary>
        public static object EvalExpression(Interpreter eval, string expression, out string error, TradeWindowBase win)
        {
            return EvalExpression(eval, expression, out error, out JSONPasteOffset unused, win, false);
        }

        /// <summary>
        /// Evaluates an expression. With allowOffset, "+x", "-x" and "+x%" give an offset (x is
        /// itself an expression) and the result is the signed amount. A number comes back as a
        /// decimal; a bare word the evaluator does not know (a TIF, route, "Default") as the text.
        /// </summary>
        public static object EvalExpression(Interpreter eval, string expression, out string error, out JSONPasteOffset offset, TradeWindowBase win, bool allowOffset)
        {
            error = null;
            offset = new JSONPasteOffset();
            if (expression == null)
            {
                error = "no expression";
                return null;
            }
            string s = expression.Trim();
            if (s.Length == 0) return "";
            if (eval == null) eval = CreateEvaluator(null);

            if (allowOffset)
            {
                Match m = OffsetRx.Match(s);
                if (m.Success && m.Groups[2].Value.Length > 0)
                {
                    object amount = Evaluate(eval, m.Groups[2].Value, out error);
                    if (error != null) return null;
                    if (!TryDecimal(amount, out decimal d))
                    {
                        error = "\"" + m.Groups[2].Value + "\" is not a number";
                        return null;
                    }
                    if (m.Groups[1].Value == "-") d = -d;
                    offset.value = d;
                    offset.IsOffset = true;
                    offset.IsPercent = m.Groups[3].Value == "%";
                    offset.IsValid = true;
                    return offset.IsPercent ? (object)null : d;
                }
            }

            if (WordRx.IsMatch(s) && !eval.Identifiers.Any(i => string.Equals(i.Name, s, StringComparison.OrdinalIgnoreCase))
                && !string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) && !string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                return s;

            object result = Evaluate(eval, s, out error);
            if (error != null) return null;
            if (result is string || result is bool || result is DateTime || result == null) return result;
            if (TryDecimal(result, out decimal value))
            {
                offset.value = value;
                offset.IsValid = true;
                return value;
            }
            return result;
        }

        private static object Evaluate(Interpreter eval, string expression, out string error)
        {
            error = null;
            try
            {
                return eval.Eval(expression);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        private static bool TryDecimal(object o, out decimal d)
        {
            d = 0;
            switch (o)
            {
                case decimal m: d = m; return true;
                case double db: d = Convert.ToDecimal(db); return true;
                case float f: d = Convert.ToDecimal(f); return true;
                case int i: d = i; return true;
                case long l: d = l; return true;
                case string str: return decimal.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                default: return false;
            }
        }

        /// <summary>Splits an expression into words and the text between them, keeping both, with each piece's start index.</summary>
        public static void SplitIntoWords(string expression, out List<string> words, out List<int> indexes)
        {
            words = new List<string>();
            indexes = new List<int>();
            if (string.IsNullOrEmpty(expression)) return;
            foreach (Match m in Regex.Matches(expression, @"[A-Za-z_][A-Za-z0-9_]*|[^A-Za-z_]+"))
            {
                words.Add(m.Value);
                indexes.Add(m.Index);
            }
        }

        public static decimal FloorToDigits(decimal x, int digits)
        {
            decimal f = (decimal)Math.Pow(10, digits);
            return Math.Floor(x * f) / f;
        }

        public static decimal CeilToDigits(decimal x, int digits)
        {
            decimal f = (decimal)Math.Pow(10, digits);
            return Math.Ceiling(x * f) / f;
        }
        #endregion

        #region Orders
        /// <summary>
        /// Fills in the legs' quantities: a leg without one (or with "Default", "DefaultQty") takes the one before
        /// it, the first leg the window's quantity. Returns an error when a quantity cannot be had.
        /// </summary>
        public static string PropagateQuantityInLegs(JArray legs, decimal? defaultQty, bool fromPaste)
        {
            if (legs == null || legs.Count == 0) return "The order has no legs";
            JToken previous = null;
            for (int i = 0; i < legs.Count; i++)
            {
                if (!(legs[i] is JObject leg)) return "Leg " + (i + 1) + " is not an object";
                JToken qty = leg["Quantity"];
                bool missing = qty == null || (qty.Type == JTokenType.String && ((string)qty == "" || string.Equals((string)qty, "Default", StringComparison.OrdinalIgnoreCase)
                    || string.Equals((string)qty, "DefaultQty", StringComparison.OrdinalIgnoreCase)));   // left by a window that sets no DefaultQty (DOM, chart)
                if (missing)
                {
                    if (previous != null) leg["Quantity"] = previous.DeepClone();
                    else if (defaultQty != null && defaultQty.Value > 0) leg["Quantity"] = defaultQty.Value;
                    else return fromPaste ? "The pasted order has no Quantity and the window has none set" : "Leg " + (i + 1) + " has no Quantity";
                }
                previous = leg["Quantity"];
            }
            return null;
        }

        private static bool IsOffsetType(OrderPriceType t) => (t & (OrderPriceType.OffsetPoints | OrderPriceType.OffsetPercent | OrderPriceType.OffsetTicks)) != 0;

        /// <summary>Whether the order's later legs are offsets but its first leg has no price to take them from.</summary>
        public static bool ORDERPARSE_NeedBasePrice(Order order)
        {
            var legs = order?.GetLegs();
            if (legs == null || legs.Count < 2) return false;
            return ORDERPARSE_GetBasePrice(order) == 0m;
        }

        /// <summary>The first leg's price: its limit, else its stop (0 when it has neither).</summary>
        public static decimal ORDERPARSE_GetBasePrice(Order order)
        {
            TradeLeg first = order?.GetLeg(0);
            if (first == null) return 0m;
            if (first.LimitPrice != 0 && !IsOffsetType(first.LimitPriceType)) return first.LimitPrice;
            if (first.StopPrice != 0 && !IsOffsetType(first.StopPriceType)) return first.StopPrice;
            return 0m;
        }

        /// <summary>
        /// Turns offset prices of the legs into prices, from the first leg's price or, without one,
        /// from getLast. Returns false when an offset is there but no base price can be had.
        /// </summary>
        public static bool ORDERPARSE_UpdateOffsets(Order order, Func<decimal> getLast)
        {
            var legs = order?.GetLegs();
            if (legs == null) return true;
            if (!legs.Any(l => IsOffsetType(l.LimitPriceType) || IsOffsetType(l.StopPriceType))) return true;
            decimal basePrice = ORDERPARSE_GetBasePrice(order);
            if (basePrice == 0m && getLast != null) basePrice = getLast();
            if (basePrice == 0m) return false;
            decimal tick = (decimal)(SData.Current.FindSymbolItem(legs[0].Symbol, true)?.MinTickSize ?? 0.01f);
            foreach (TradeLeg leg in legs)
            {
                if (IsOffsetType(leg.LimitPriceType))
                {
                    leg.LimitPrice = ApplyOffset(basePrice, leg.LimitPrice, leg.LimitPriceType, tick);
                    leg.LimitPriceType = OrderPriceType.None;
                }
                if (IsOffsetType(leg.StopPriceType))
                {
                    leg.StopPrice = ApplyOffset(basePrice, leg.StopPrice, leg.StopPriceType, tick);
                    leg.StopPriceType = OrderPriceType.None;
                }
            }
            return true;
        }

        private static decimal ApplyOffset(decimal basePrice, decimal amount, OrderPriceType type, decimal tick)
        {
            if ((type & OrderPriceType.OffsetPercent) != 0) return basePrice * (1 + amount / 100);
            if ((type & OrderPriceType.OffsetTicks) != 0) return basePrice + amount * tick;
            return basePrice + amount;
        }

        /// <summary>The streamer's level 1 data of a symbol, else the stored symbol's.</summary>
        public static SymbolData GetL1Data(Streamer.Streamer streamer, string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            SymbolData data = streamer?.GetSymbolDataForL1(symbol, false, false);
            return data ?? SData.Current.FindSymbolItem(symbol, true);
        }

        /// <summary>
        /// For a symbol given as a link group colour (e.g. "Yellow"), the account of an open trade
        /// window in that group; null for anything else.
        /// </summary>
        public static string GetLinkGroupAccount(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol) || symbol == "Default") return null;
            if (!Enum.TryParse(symbol, true, out MTLinkColor color) || !Enum.IsDefined(typeof(MTLinkColor), color)) return null;
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is TradeWindowBase tw && !tw.IsClosed && tw.SymbolLinkColor == color && tw.Account != null)
                    return tw.Account.AccountKey;
            }
            return null;
        }
        #endregion
    }
}
