/*
 * Evaluates a text expression to a double by treating each run of letters outside single-quoted
 * literals as a variable name. Each name, except the expression keywords and, or, in, like, true
 * and false, is resolved through the GetVal callback. Its value is spliced back in as an
 * invariant-culture number or a quoted string, and the result goes to DataTable.Compute. Failures
 * never throw: they set sError and return double.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Behält entweder den Wert für das eine oder das andere!
    /// enthält eine Dezimalzahl oder string
    /// </summary>
    public struct ExpVarValue
    {
        /// <summary>
        /// Holds a decimal, a string, or -1m when the constructor could not convert its argument.
        /// </summary>
        public object Val;
        public bool IsNum { get { return Val is decimal; } }
        public bool IsStr { get { return Val is string; } }
        /// <summary>
        /// Any non-string whose number is -1 reads as empty, so a real value of -1 is rejected by
        /// Evaluate just like an unknown variable.
        /// </summary>
        public bool IsEmpty { get { return !IsStr && NumVal == -1; } }
        public static ExpVarValue Empty { get { return new ExpVarValue(-1m); } }
        public string StrVal { get { return Val as string; } }

        public decimal NumVal { get { return Val is decimal ? (decimal)Val : -1; } }

        public ExpVarValue(object val)
        {
            // Strings are parsed with NumberStyles.Float in the invariant culture, so "2.5" and
            // "1e3" become 2.5m and 1000m, while "abc" stays a string.
            if (val is string)
            {
                
                decimal res;
                if (decimal.TryParse(val as string, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                    Val = res;
                else
                    Val = val;
            }
            else
            {
                try
                {
                    // Null gives 0m and true gives 1m, following Convert.ToDecimal; types it
                    // cannot convert fall to -1m, which reads as empty.
                    Val = Convert.ToDecimal(val);
                }
                catch
                {
                    Val = -1m;
                }
            }
        }
    }

    public static class ExpressionEval
    {
        public delegate ExpVarValue GetValueFunc(string sVar);
        /// <summary>
        /// Evaluates "expressions"
        /// </summary>
        public static double Evaluate(string Exp, out string sError, GetValueFunc GetVal = null)
        {
            sError = null;
            List<string> vars = new List<string>();
            bool isInString = false;
            int varstart = -1;
            // The trailing space ends a name that reaches the end of the expression. Without it,
            // "a+b" would never record b.
            string expfix = Exp + " ";
            int i = 0;
            while(i< expfix.Length)
            {
                bool bIn = varstart != -1;
                char c = expfix[i];
                // Names are runs of letters only, so digits and underscores split them: "x1"
                // records x and leaves 1 as a number.
                if (char.IsLetter(c) && !isInString)
                {
                    if (!bIn)
                        varstart = i;
                    i++;
                    continue;
                }
                if(bIn)
                {
                    // Spans varstart up to the char before i. For "ab+1", reaching '+' at i=2
                    // gives "ab".
                    string sVar = expfix.Substring(varstart, i-1-varstart+1);
                    if (!vars.Contains(sVar))
                        vars.Add(sVar);
                    varstart = -1;
                }
                else
                {
                    varstart = -1;
                    if(c == '\'')
                    {
                        isInString = !isInString;
                    }
                }
                i++;
            }

            // longest variable name first
            vars.Sort((a, b) => -a.Length.CompareTo(b.Length));
            Dictionary<string, string> repl = new Dictionary<string, string>();
            foreach (string sVar in vars)
            {
                // These are expression-syntax words, so they are not looked up. SubstituteVars
                // copies them unchanged because they have no entry in repl.
                if (sVar.ToLower() == "and" || sVar.ToLower() == "or" || sVar.ToLower() == "in" || sVar.ToLower() == "like" || sVar.ToLower() == "true" || sVar.ToLower() == "false")
                    continue;
                ExpVarValue val = ExpVarValue.Empty;
                // With no callback every name stays Empty, so any expression containing a variable
                // fails.
                if (GetVal != null)
                    val = GetVal(sVar);
                if(val.IsEmpty)
                {
                    sError = "Expression '" + Exp + "': Error: Invalid variable '" + sVar + "'";
                    return double.MinValue;
                }
                // Replacement hits only whole names outside literals, in a single pass after all
                // values are known.
                if (val.IsNum)
                    repl[sVar] = val.NumVal.ToString(CultureInfo.InvariantCulture);
                else
                    repl[sVar] = "'" + val.StrVal.Replace("'", "''") + "'";
            }
            expfix = SubstituteVars(expfix, repl);
            try
            {
                DataTable dt = new DataTable();
                // Makes string comparisons inside Compute ignore case.
                dt.CaseSensitive = false;
                return Convert.ToDouble(dt.Compute(expfix, ""));
            }
            catch (Exception ex)
            {
                sError = sError = "Expression '" + Exp + "': Error: " + ex.Message;
                return double.MinValue;
            }
        }

        /// <summary>
        /// Uses the same letter-run and quote-toggle scan as Evaluate, so replacements hit only the
        /// names collected there, never text inside literals.
        /// </summary>
        private static string SubstituteVars(string exp, Dictionary<string, string> repl)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool isInString = false;
            int i = 0;
            while (i < exp.Length)
            {
                char c = exp[i];
                if (char.IsLetter(c) && !isInString)
                {
                    int start = i;
                    while (i < exp.Length && char.IsLetter(exp[i]))
                        i++;
                    string name = exp.Substring(start, i - start);
                    string rep;
                    sb.Append(repl.TryGetValue(name, out rep) ? rep : name);
                    continue;
                }
                if (c == '\'')
                    isInString = !isInString;
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }
    }
}
