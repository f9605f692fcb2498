/*
 * Decides whether a title matches a search expression. Each word or quoted phrase in the
 * expression is turned into a regular expression with wildcards and replaced by true or false
 * according to whether it matches the title. The text left over is reduced: not is applied to the
 * result it precedes, and adjacent results are merged as an implicit and. DataTable.Compute then
 * evaluates the remaining and/or text. Callers can keep the parsed word positions and pass them
 * back so the same expression is not tokenized again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace PRIRONOR.Util
{
    public static class TextExpressionEval
    {
        /// <summary>
        /// Passes a null position list, so the expression is tokenized on every call and nothing is
        /// kept.
        /// </summary>
        public static bool CheckFilter(string Exp, string Title)
        {
            List<Tuple<int, int>> NotUsed = null;
            return CheckFilter(Exp, Title, ref NotUsed);
        }
        /// <summary>
        /// A blank expression returns false. Title must not be null because ToLower is called on
        /// it. Separators limits which non-alphanumeric characters end a word (null means all of
        /// them). sepchar is the contents of the regex character class that may border a matched
        /// word.
        /// </summary>
        public static bool CheckFilter(string Exp, string Title, ref List<Tuple<int, int>> ParsedWords, char[] Separators = null, string sepchar = @"\W")
        {
            if (string.IsNullOrWhiteSpace(Exp)) return false;

            Title = Title.ToLower();
            // The trailing space guarantees a final word is closed, because a word is only
            // recorded when a separator or quote follows it.
            Exp = (Exp + " ").ToLower();
            Exp = Exp.ReplaceAll("~", "not "); //support ~ as unary negation

            //PARSE
            List<Tuple<int, int>> Strs;
            // Reused positions index into the lowercased, padded expression, so they are only
            // valid for the same expression text.
            if (ParsedWords != null)
            {
                Strs = ParsedWords;
            }
            else
            {
                Strs = new List<Tuple<int, int>>();

                // Index of an open quote or of the first character of the current word; -1 means
                // none is open.
                int quoteBegin = -1, strBegin = -1;
                for (int i = 0; i < Exp.Length; i++)
                {
                    bool didStrBegin = strBegin != -1;
                    bool didQuoteBegin = quoteBegin != -1;
                    var c = Exp[i];
                    var issep = Separators == null || Array.IndexOf(Separators, c) >= 0;
                    // A character belongs to a word if it is a letter or digit, is not a listed
                    // separator, or is one of the symbols in the string. Inside an open quote such
                    // characters are skipped, so the quote stays open across spaces.
                    if (!(issep && !char.IsLetterOrDigit(c)) || "*?-+!@#$%^&*[]/\\".IndexOf(c) >= 0)
                    {
                        if (didStrBegin || didQuoteBegin) continue;
                        strBegin = i;
                    }
                    else if (c == '"')
                    {
                        if (didQuoteBegin)
                        {
                            // A quoted token's span includes both quote marks; they are stripped
                            // when the token is turned into a pattern.
                            Strs.Add(new Tuple<int, int>(quoteBegin, i));
                            quoteBegin = -1;
                            strBegin = -1;
                        }
                        else if (didStrBegin)
                        {
                            Strs.Add(new Tuple<int, int>(strBegin, i));
                            quoteBegin = -1;
                            strBegin = -1;

                        }
                        else quoteBegin = i;
                    }
                    else
                    {
                        if (didStrBegin)
                        {
                            // The word ends at the previous character, so the separator is not
                            // part of it.
                            Strs.Add(new Tuple<int, int>(strBegin, i - 1));
                            strBegin = -1;
                        }
                        else strBegin = -1;
                    }
                }
            }
            ParsedWords = Strs;
            for (int cur = Strs.Count - 1; cur >= 0; cur--)//go backwards so we dont invalidate the string lengths when we make replacements in the string
            {
                Tuple<int, int> Str = Strs[cur];
                string A = Exp.Substring(Str.Item1, Str.Item2 - Str.Item1 + 1);
                if (A[0] == '"')
                {
                    // A pair of quotes with nothing between them (token length 2) is rejected;
                    // this is raised outside the try below, so it is not rewrapped.
                    if (A.Length < 3) throw new ArgumentNullException(nameof(Exp), "Expression cannot be empty");
                    A = A.Substring(1, A.Length - 2);
                }
                // Operator words are left as text for the reduction and Compute steps.
                if (A != "and" && A != "not" && A != "or")
                {
                    // Dot is escaped so it only matches a literal dot. The wildcards then become:
                    // * any run of word characters, + exactly one, ? an optional one. A space
                    // inside a quoted phrase becomes one or more whitespace characters.
                    A = A.Replace(".", "\\.");
                    A = A.Replace("*", "\\w*");
                    A = A.Replace("+", "[\\w]");
                    A = A.Replace("?", "\\w?");
                    A = A.Replace(" ", "\\s+");
                    // Example with the default \W: token cat* gives (^|[\W])cat\w*($|[\W]), which
                    // matches "the cats sat" and becomes "true".
                    string pattern = @"(^|[" + sepchar + "])" + A + @"($|[" + sepchar + "])";
                    string newStr = Regex.IsMatch(Title, pattern) ? "true" : "false";
                    // The token text is replaced in place by true or false; working from the last
                    // token backwards keeps earlier positions valid.
                    Exp = Exp.Remove(Str.Item1, Str.Item2 - Str.Item1 + 1);
                    Exp = Exp.Insert(Str.Item1, newStr);
                }
            }

            try
            {

                // Negations are applied to the single result they precede before adjacent results
                // are merged, so "not false false" stays "true false".
                while (true)
                {
                    int n = Exp.Length;
                    Exp = Exp.ReplaceAll("not true", "false");
                    Exp = Exp.ReplaceAll("not false", "true");
                    if (Exp.Length == n) break;
                }

                while (true)
                {
                    // Two results side by side act as an and: "true false" becomes "false" and
                    // "true true" becomes "true". The loop repeats until the length stops
                    // changing.
                    int l = Exp.Length;
                    Exp = Exp.ReplaceAll("false false", "false");
                    Exp = Exp.ReplaceAll("true false", "false");
                    Exp = Exp.ReplaceAll("false true", "false");
                    Exp = Exp.ReplaceAll("true true", "true");
                    if (Exp.Length == l) break;
                }


                // Whatever remains (such as "true or false and true") is evaluated with DataColumn
                // expression syntax. Parse errors and a non-boolean result both end in the catch
                // below.
                bool Eval = (bool)(new DataTable().Compute(Exp, ""));
                return Eval;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid Syntax in the expression: " + ex.Message, nameof(Exp));
            }
        }


    }



}
