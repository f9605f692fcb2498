/*
** REngine is our public C# class/object. C# users instantiate a REngine,
** register callbacks to it, and login to RApi+ server(s).
*/

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.IO.Compression;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
    /// <summary>
    /// This is the primary class used from our C# API. None of the members are
    /// static.
    /// </summary>
    public sealed partial class REngine
    {
        /// <summary>
        /// Formats engine state into text for diagnostic dumps and keeps the shared tick size table
        /// and price reference data dictionaries. It sends tick size and reference data requests to
        /// a connection that has an Ose, and writes login and order parameters to the logger one
        /// field per line. displayStd and displayTst append into a StringBuilder the caller owns,
        /// using a format string the caller supplies with two placeholders: label, then value.
        /// addPrd, addTst, displayTst and giveTstypeTbl each lock the dictionary they touch, so
        /// their get-or-create, merge and enumeration steps do not interleave. Every logging method
        /// returns at once when PRI_oLogger is null and otherwise sends each line through log at
        /// Information level.
        /// </summary>
        internal void displayStd(StringBuilder sb, string sFormat)
        {
            // The first four rows print fixed text. Trading Enabled is the first row that reflects
            // live engine state.
            sb.AppendFormat(sFormat, "Time Orders", "n/a");
            sb.AppendFormat(sFormat, "Validate Prices", "n/a");
            sb.AppendFormat(sFormat, "Cache Order Rq", "True (always)");
            sb.AppendFormat(sFormat, "Order Timing Rq", "n/a");
            sb.AppendFormat(sFormat, "Trading Enabled", PRI_bTradingEnabled);
            // This writes a bare newline between the trading settings and the login state block.
            // No sFormat is applied, so the separator looks the same whatever layout the caller
            // chose.
            sb.AppendFormat("\n");
            // Login Info is a heading row with an empty value. The session and connection rows
            // below it are its contents.
            sb.AppendFormat(sFormat, "Login Info", string.Empty);
            sb.AppendFormat(sFormat, "Session State", PRI_eSessionState);
            sb.AppendFormat(sFormat, "Logout Asap", PRI_bLogoutAsap);
            sb.AppendFormat(sFormat, "RCallbacks", PRI_oCallbacks);
            // Any connection may be absent before login or after a partial login. A null
            // connection prints an empty value instead of throwing, so the dump works in every
            // session state.
            sb.AppendFormat(sFormat, "Ih Cnnct Pt", (PRI_oIhConn != null) ? PRI_oIhConn.CnnctPt : string.Empty);
            sb.AppendFormat(sFormat, "Md Cnnct Pt", (PRI_oMdConn != null) ? PRI_oMdConn.CnnctPt : string.Empty);
            sb.AppendFormat(sFormat, "Pnl Cnnct Pt", (PRI_oPnlConn != null) ? PRI_oPnlConn.CnnctPt : string.Empty);
            sb.AppendFormat(sFormat, "Ts Cnnct Pt", (PRI_oTsConn != null) ? PRI_oTsConn.CnnctPt : string.Empty);
        }

        /// <summary>
        /// Appends tick size table dumps to sb. It writes every table when sTst is null or empty,
        /// and otherwise only the named table or a not-found line. The whole method holds the
        /// PRI_oTstDict lock, the same one addTst and giveTstypeTbl take, so those paths cannot
        /// change the dictionary during the enumeration.
        /// </summary>
        internal void displayTst(StringBuilder sb, string sTst)
        {
            TickSizeTable oTst = null;
        
            lock (PRI_oTstDict)
            {
                // Null and empty both mean all tables. With an empty dictionary nothing is
                // appended at all, not even the gap.
                if (string.IsNullOrEmpty(sTst))
                {
                    foreach (KeyValuePair<string, TickSizeTable> kvp in PRI_oTstDict)
                    {
                        // Each table is preceded by two newlines, so the output starts with a
                        // blank gap even before the first table.
                        sb.AppendFormat("\n\n");
                        kvp.Value.Dump(sb);
                    }
                }
                else
                {
                    if (PRI_oTstDict.TryGetValue(sTst, out oTst))
                    {
                        // A single table gets a trailing newline instead of the leading gap used
                        // when all tables are dumped.
                        oTst.Dump(sb);
                        sb.Append("\n");
                    }
                    else
                    {
                        // A missing name does not create a table. Only addTst and giveTstypeTbl
                        // insert entries.
                        sb.Append("This tick size table was not found.\n");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PriceRefData for an exchange and symbol, creating and registering it on the
        /// first request. Later calls with the same pair get the same instance. Lookup and
        /// insertion happen under one lock on PRI_oPrdDict, so two threads asking for the same pair
        /// at once cannot both create it.
        /// </summary>
        internal PriceRefData addPrd(string sExch, string sSym)
        {
            PriceRefData oRef = null;
            // The lookup key comes from Utils.getHash, but the insert below uses the new object's
            // PRO_sKey. The two must be the same string, or later calls will not find the stored
            // entry.
            string sKey = Utils.getHash(sExch, sSym);

            lock (PRI_oPrdDict)
            {
                if (!PRI_oPrdDict.TryGetValue(sKey, out oRef))
                {
                    oRef = new PriceRefData(sExch, sSym);
                    PRI_oPrdDict.Add(oRef.PRO_sKey, oRef);
                }
            }

            return oRef;
        }

        /// <summary>
        /// Get-or-create for a tick size table by name. The first caller builds an empty table, and
        /// every later caller receives that same instance. The lock on PRI_oTstDict keeps this
        /// consistent with displayTst and giveTstypeTbl.
        /// </summary>
        internal TickSizeTable addTst(string sTst)
        {
            TickSizeTable oTst = null;
        
            lock (PRI_oTstDict)
            {
                // The lookup uses sTst, while the insert uses the new table's Key. The constructor
                // must keep the name as the key for later lookups to find it.
                if (!PRI_oTstDict.TryGetValue(sTst, out oTst))
                {
                    oTst = new TickSizeTable(sTst);
                    PRI_oTstDict.Add(oTst.Key, oTst);
                }
            }

            return oTst;
        }

        /// <summary>
        /// Merges the tick size tables carried by oCtx into the engine's dictionary, then hands the
        /// request to one connection. Connections are tried in a fixed order: market data, then Ts,
        /// then Pnl, then Ih. The first one whose Ose is non-null is used. If none qualifies, the
        /// method throws before the dictionary is touched, so a failed call adds no tables.
        /// </summary>
        internal void giveTstypeTbl(TstDefRqCtx		oCtx)
        {
            BaseConn oConn = null;

            // For example, if only the Pnl and Ih connections hold an Ose, the first two tests
            // fail and PRI_oPnlConn is chosen. Ih is reached only when all three others lack an
            // Ose.
            if ((PRI_oMdConn != null) && (PRI_oMdConn.Ose != null))
            {
                oConn = PRI_oMdConn;
            }
            else if ((PRI_oTsConn != null) && (PRI_oTsConn.Ose != null))
            {
                oConn = PRI_oTsConn;
            }
            else if ((PRI_oPnlConn != null) && (PRI_oPnlConn.Ose != null))
            {
                oConn = PRI_oPnlConn;
            }
            else if ((PRI_oIhConn != null) && (PRI_oIhConn.Ose != null))
            {
                oConn = PRI_oIhConn;
            }
            else
            {
                // The error carries this engine and the method name, so the caller can see which
                // request found no usable connection.
                throw OMErrors.OMcreate(OMError.Error.NO_CONNECTION_FOR_REQUEST, this, "giveTstypeTbl");
            }

            lock (PRI_oTstDict)
            {
                foreach (KeyValuePair<string, TickSizeTable> kvp in oCtx.PRO_oTstDict)
                {
                    // A table already registered under the same key is kept and the context's copy
                    // is skipped, so the first registration wins. Objects handed out earlier by
                    // addTst therefore stay the ones stored.
                    if (!PRI_oTstDict.ContainsKey(kvp.Value.Key))
                    {
                        PRI_oTstDict.Add(kvp.Value.Key, kvp.Value);
                    }
                }
            }

            // The connection is called after the lock is released, so the dictionary is not held
            // while the connection does its own work.
            oConn.giveTstypeTbl(oCtx);
        }

        /// <summary>
        /// Asks the Ts connection to load reference data for one exchange and symbol. It does so
        /// only when that connection exists, has an Ose, and getConnectionStatus returns 1. In
        /// every other case the call does nothing and reports nothing back, so callers cannot tell
        /// a skipped request from a sent one.
        /// </summary>
        internal void loadRefData(string sExch, string sSym)
        {
            if ((PRI_oTsConn != null) && (PRI_oTsConn.Ose != null))
            {
                // Status is read on every call instead of being cached, so the check reflects the
                // connection at that moment.
                int iStatus = PRI_oTsConn.Ose.getConnectionStatus();
                if (iStatus == 1)
                {
                    PRI_oTsConn.loadRefData(sExch, sSym);
                }
            }
        }

        /// <summary>
        /// Writes the login arguments to the log, one Information line per value, in a fixed order.
        /// First come the market data environment key, user and connect point. Then the main
        /// environment key, user, and the Ts and Pnl connect points. Last come the Ih environment
        /// key, user and connect point. Every line starts with REngine::login() and the parameter
        /// name, which makes the set easy to find.
        /// </summary>
        internal void logLogin(string sMdEnvKey, string sMdUser, string sMdPassword, string sMdCnnctPt,
                               string sEnvKey, string sUser, string sPassword, string sTsCnnctPt, 
                               string sPnlCnnctPt, string sIhEnvKey, string sIhUser,
                               string sIhPassword, string sIhCnnctPt)
        {
            // Returning before any strings are built makes this cost nothing when no logger is
            // attached. log is never reached in that case.
            if (PRI_oLogger == null)
            {
                return;
            }

            StringBuilder oBuf = new StringBuilder();
            // Length is reset to zero before each entry so one buffer is reused for every line. On
            // a fresh builder this first reset changes nothing, but it keeps each block the same
            // shape.
            oBuf.Length = 0;
            // Null and empty values both print the label with nothing after the colon, so the word
            // null never appears. For example, a null sMdEnvKey yields "REngine::login() :
            // sMdEnvKey : ".
            if (String.IsNullOrEmpty(sMdEnvKey))
            {
                oBuf.AppendFormat("REngine::login() : sMdEnvKey : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sMdEnvKey : {0}", sMdEnvKey);
            }
            // log receives the finished text as a new string, so the buffer can be cleared and
            // refilled right afterwards without changing what was logged.
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sMdUser))
            {
                oBuf.AppendFormat("REngine::login() : sMdUser : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sMdUser : {0}", sMdUser);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sMdCnnctPt))
            {
                oBuf.AppendFormat("REngine::login() : sMdCnnctPt : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sMdCnnctPt : {0}", sMdCnnctPt);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // These labels have no Md prefix. They carry the main login's environment key and
            // user.
            if (String.IsNullOrEmpty(sEnvKey))
            {
                oBuf.AppendFormat("REngine::login() : sEnvKey : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sEnvKey : {0}", sEnvKey);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sUser))
            {
                oBuf.AppendFormat("REngine::login() : sUser : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sUser : {0}", sUser);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sTsCnnctPt))
            {
                oBuf.AppendFormat("REngine::login() : sTsCnnctPt : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sTsCnnctPt : {0}", sTsCnnctPt);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sPnlCnnctPt))
            {
                oBuf.AppendFormat("REngine::login() : sPnlCnnctPt : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sPnlCnnctPt : {0}", sPnlCnnctPt);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // The Ih group comes last and has the same three-line shape as the market data group.
            if (String.IsNullOrEmpty(sIhEnvKey))
            {
                oBuf.AppendFormat("REngine::login() : sIhEnvKey : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sIhEnvKey : {0}", sIhEnvKey);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sIhUser))
            {
                oBuf.AppendFormat("REngine::login() : sIhUser : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sIhUser : {0}", sIhUser);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(sIhCnnctPt))
            {
                oBuf.AppendFormat("REngine::login() : sIhCnnctPt : ");
            }
            else
            {
                oBuf.AppendFormat("REngine::login() : sIhCnnctPt : {0}", sIhCnnctPt);
            }
            log(oBuf.ToString(), TraceEventType.Information);
        }

        /// <summary>
        /// Logs a BracketParams value field by field at Information level. The order is: type
        /// fields, the two timed settings, trailing settings, every target tier, then every stop
        /// tier. Each tier writes three lines (Ticks, Qty, QtyReleased) labelled with empty
        /// brackets, so tiers can be told apart only by their order in the log.
        /// </summary>
        internal void logParams(BracketParams oParams)
        {
            if (PRI_oLogger == null)
            {
                return;
            }

            StringBuilder oBuf = new StringBuilder();
            oBuf.Length = 0;
            // oParams is read with no null check, so callers must pass a non-null value whenever a
            // logger is attached.
            if (String.IsNullOrEmpty(oParams.BracketType))
            {
                oBuf.AppendFormat("BracketParams::BracketType : ");
            }
            else
            {
                oBuf.AppendFormat("BracketParams::BracketType : {0}", oParams.BracketType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.OrderOperationType))
            {
                oBuf.AppendFormat("BracketParams::OrderOperationType : ");
            }
            else
            {
                oBuf.AppendFormat("BracketParams::OrderOperationType : {0}", oParams.OrderOperationType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // The seconds and microseconds are joined with a dot, and the combined
            // TargetsToMarketAt value follows in parentheses. Usecs is not zero-padded, so Ssboe
            // 1700 with Usecs 5 prints as 1700.5, not 1700.000005.
            oBuf.AppendFormat("BracketParams::TargetsToMarketAt : {0}.{1} ({2})",
            oParams.TargetsToMarketAtSsboe, oParams.TargetsToMarketAtUsecs,
                oParams.TargetsToMarketAt);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // Numeric settings are followed by their companion Flag property in parentheses, so a
            // value and its flag are read from the same line.
            oBuf.AppendFormat("BracketParams::TargetsToMarketAfterPartialFillInSeconds : {0} ({1})",
            oParams.TargetsToMarketAfterPartialFillInSeconds,
                oParams.TargetsToMarketAfterPartialFillInSecondsFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.StopsToMarketOnReject))
            {
                oBuf.AppendFormat("BracketParams::StopsToMarketOnReject : ");
            }
            else
            {
                oBuf.AppendFormat("BracketParams::StopsToMarketOnReject : {0}",
                oParams.StopsToMarketOnReject);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // Stop timing uses the same dot-joined form as the target timing above.
            oBuf.AppendFormat("BracketParams::StopsToMarketAt : {0}.{1} ({2})",
            oParams.StopsToMarketAtSsboe, oParams.StopsToMarketAtUsecs,
                oParams.StopsToMarketAt);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // Here TrailingStop sits in the parentheses beside TrailByPriceId, not a flag.
            oBuf.AppendFormat("BracketParams::TrailByPriceId : {0} ({1})", oParams.TrailByPriceId,
                oParams.TrailingStop);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("BracketParams::TrailingStopTriggerTicks : {0} ({1})",
            oParams.TrailingStopTriggerTicks, oParams.TrailingStopTriggerTicksFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            // foreach needs Targets to be non-null. An empty list writes no tier lines.
            foreach (BracketTier tier in oParams.Targets)
            {
                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Targets[].Ticks : {0}", tier.Ticks);
                log(oBuf.ToString(), TraceEventType.Information);

                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Targets[].Qty : {0}", tier.Qty);
                log(oBuf.ToString(), TraceEventType.Information);

                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Targets[].QtyReleased : {0}", tier.QtyReleased);
                log(oBuf.ToString(), TraceEventType.Information);
            }

            // All stop tiers are logged after all targets, in the same three-line form.
            foreach (BracketTier tier in oParams.Stops)
            {
                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Stops[].Ticks : {0}", tier.Ticks);
                log(oBuf.ToString(), TraceEventType.Information);

                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Stops[].Qty : {0}", tier.Qty);
                log(oBuf.ToString(), TraceEventType.Information);

                oBuf.Length = 0;
                oBuf.AppendFormat("BracketParams::Stops[].QtyReleased : {0}", tier.QtyReleased);
                log(oBuf.ToString(), TraceEventType.Information);
            }
        }

        /// <summary>
        /// Logs an OrderParams value at Information level, one line per field, in the order of the
        /// statements below, starting with the account's FcmId, IbId and AccountId. String fields
        /// print nothing after the colon when null or empty. Other fields are formatted directly,
        /// and several are paired with their Flag property in parentheses.
        /// </summary>
        internal void logParams(OrderParams oParams)
        {
            if (PRI_oLogger == null)
            {
                return;
            }

            StringBuilder oBuf = new StringBuilder();
            oBuf.Length = 0;
            // Account is dereferenced with no check, so both oParams and its Account must be
            // non-null whenever a logger is attached.
            if (String.IsNullOrEmpty(oParams.Account.FcmId))
            {
                oBuf.AppendFormat("OrderParams::Account::FcmId : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Account::FcmId : {0}", oParams.Account.FcmId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Account.IbId))
            {
                oBuf.AppendFormat("OrderParams::Account::IbId : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Account::IbId : {0}", oParams.Account.IbId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Account.AccountId))
            {
                oBuf.AppendFormat("OrderParams::Account::AccountId : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Account::AccountId : {0}", oParams.Account.AccountId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.BuySellType))
            {
                oBuf.AppendFormat("OrderParams::BuySellType : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::BuySellType : {0}", oParams.BuySellType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // CancelAfter, CancelSsboe and CancelUsecs each get their own line with a flag. The
            // bracket timestamps, by contrast, are joined into one line.
            oBuf.AppendFormat("OrderParams::CancelAfter : {0} ({1})", oParams.CancelAfter,
                oParams.CancelAfterFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::CancelSsboe : {0} ({1})", oParams.CancelSsboe,
                oParams.CancelSsboeFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::CancelUsecs : {0} ({1})", oParams.CancelUsecs,
                oParams.CancelUsecsFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // String formatting turns a null argument into empty text, so a null Context prints
            // nothing after the colon instead of throwing.
            oBuf.AppendFormat("OrderParams::Context : {0}", oParams.Context);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Duration))
            {
                oBuf.AppendFormat("OrderParams::Duration : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Duration : {0}", oParams.Duration);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.EntryType))
            {
                oBuf.AppendFormat("OrderParams::EntryType : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::EntryType : {0}", oParams.EntryType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Exchange))
            {
                oBuf.AppendFormat("OrderParams::Exchange : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Exchange : {0}", oParams.Exchange);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::MaxShowQty : {0} ({1})", oParams.MaxShowQty,
                oParams.MaxShowQtyFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::MinQty : {0} ({1})", oParams.MinQty, oParams.MinQtyFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.OrderType))
            {
                oBuf.AppendFormat("OrderParams::OrderType : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::OrderType : {0}", oParams.OrderType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // AppendFormat is given no format provider, so Price and the other numeric values are
            // written using the current culture's formatting.
            oBuf.AppendFormat("OrderParams::Price : {0}", oParams.Price);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::Qty : {0}", oParams.Qty);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.ReleaseCommand))
            {
                oBuf.AppendFormat("OrderParams::ReleaseCommand : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::ReleaseCommand : {0}", oParams.ReleaseCommand);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // The release condition fields are written as raw values with no empty check, whatever
            // their type.
            oBuf.AppendFormat("OrderParams::ReleaseCondition : {0}", oParams.ReleaseCondition);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionPrice : {0}", oParams.ReleaseConditionPrice);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionPriceCmpOperator : {0}",
            oParams.ReleaseConditionPriceCmpOperator);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionPriceId : {0}",
            oParams.ReleaseConditionPriceId);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionSize : {0}", oParams.ReleaseConditionSize);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionSizeCmpOperator : {0}",
            oParams.ReleaseConditionSizeCmpOperator);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseConditionSizeId : {0}",
            oParams.ReleaseConditionSizeId);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // ReleaseSsboe and ReleaseUsecs are logged as separate lines, each with its own flag,
            // not joined like the bracket times.
            oBuf.AppendFormat("OrderParams::ReleaseSsboe : {0} ({1})", oParams.ReleaseSsboe,
            oParams.ReleaseSsboeFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::ReleaseUsecs : {0} ({1})", oParams.ReleaseUsecs,
            oParams.ReleaseUsecsFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.RoutingInstructions))
            {
                oBuf.AppendFormat("OrderParams::RoutingInstructions : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::RoutingInstructions : {0}", oParams.RoutingInstructions);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Symbol))
            {
                oBuf.AppendFormat("OrderParams::Symbol : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Symbol : {0}", oParams.Symbol);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Tag))
            {
                oBuf.AppendFormat("OrderParams::Tag : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::Tag : {0}", oParams.Tag);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TradeRoute))
            {
                oBuf.AppendFormat("OrderParams::TradeRoute : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::TradeRoute : {0}", oParams.TradeRoute);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TradingAlgorithm))
            {
                oBuf.AppendFormat("OrderParams::TradingAlgorithm : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::TradingAlgorithm : {0}", oParams.TradingAlgorithm);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // Unlike the bracket log, TrailByPriceId and TrailingStop get separate lines here.
            oBuf.AppendFormat("OrderParams::TrailByPriceId : {0}", oParams.TrailByPriceId);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::TrailByTicks : {0}", oParams.TrailByTicks);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::TrailingStop : {0}", oParams.TrailingStop);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::TriggerCmpOperator : {0}", oParams.TriggerCmpOperator);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TriggerExchange))
            {
                oBuf.AppendFormat("OrderParams::TriggerExchange : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::TriggerExchange : {0}", oParams.TriggerExchange);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // TriggerPrice and TriggerPriceId are formatted directly. Only TriggerExchange and
            // TriggerSymbol get the empty-string check.
            oBuf.AppendFormat("OrderParams::TriggerPrice : {0}", oParams.TriggerPrice);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("OrderParams::TriggerPriceId : {0}", oParams.TriggerPriceId);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TriggerSymbol))
            {
                oBuf.AppendFormat("OrderParams::TriggerSymbol : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::TriggerSymbol : {0}", oParams.TriggerSymbol);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.UserMsg))
            {
                oBuf.AppendFormat("OrderParams::UserMsg : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::UserMsg : {0}", oParams.UserMsg);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            // UserTag is the last field written. Adding a field means adding another reset, append
            // and log block at the chosen position.
            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.UserTag))
            {
                oBuf.AppendFormat("OrderParams::UserTag : ");
            }
            else
            {
                oBuf.AppendFormat("OrderParams::UserTag : {0}", oParams.UserTag);
            }
            log(oBuf.ToString(), TraceEventType.Information);
        }

        /// <summary>
        /// Logs a ModifyOrderParams value in the same one-line-per-field style, under the
        /// ModifyOrderParams prefix. It covers fewer fields than the OrderParams overload and adds
        /// OrderNum. MinQty and TrailByTicks are paired with their flags, while Price, Qty and
        /// TriggerPrice are written without flags.
        /// </summary>
        internal void logParams(ModifyOrderParams oParams)
        {
            if (PRI_oLogger == null)
            {
                return;
            }

            StringBuilder oBuf = new StringBuilder();
            oBuf.Length = 0;
            // As with OrderParams, Account must be non-null when a logger is attached, since its
            // members are read directly.
            if (String.IsNullOrEmpty(oParams.Account.FcmId))
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::FcmId : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::FcmId : {0}", oParams.Account.FcmId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Account.IbId))
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::IbId : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::IbId : {0}", oParams.Account.IbId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Account.AccountId))
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::AccountId : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Account::AccountId : {0}",
                oParams.Account.AccountId);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("ModifyOrderParams::Context : {0}", oParams.Context);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Duration))
            {
                oBuf.AppendFormat("ModifyOrderParams::Duration : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Duration : {0}", oParams.Duration);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.EntryType))
            {
                oBuf.AppendFormat("ModifyOrderParams::EntryType : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::EntryType : {0}", oParams.EntryType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Exchange))
            {
                oBuf.AppendFormat("ModifyOrderParams::Exchange : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Exchange : {0}", oParams.Exchange);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // MinQty is printed with its flag. This overload has no MaxShowQty line.
            oBuf.AppendFormat("ModifyOrderParams::MinQty : {0} ({1})", oParams.MinQty,
                oParams.MinQtyFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // OrderNum appears only in this overload. A null or empty value prints an empty field.
            if (String.IsNullOrEmpty(oParams.OrderNum))
            {
                oBuf.AppendFormat("ModifyOrderParams::OrderNum : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::OrderNum : {0}", oParams.OrderNum);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.OrderType))
            {
                oBuf.AppendFormat("ModifyOrderParams::OrderType : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::OrderType : {0}", oParams.OrderType);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("ModifyOrderParams::Price : {0}", oParams.Price);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("ModifyOrderParams::Qty : {0}", oParams.Qty);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.Symbol))
            {
                oBuf.AppendFormat("ModifyOrderParams::Symbol : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::Symbol : {0}", oParams.Symbol);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TradingAlgorithm))
            {
                oBuf.AppendFormat("ModifyOrderParams::TradingAlgorithm : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::TradingAlgorithm : {0}",
                oParams.TradingAlgorithm);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // TrailByTicks is paired with its flag here, while the OrderParams overload logs it
            // alone.
            oBuf.AppendFormat("ModifyOrderParams::TrailByTicks : {0} ({1})", oParams.TrailByTicks,
                oParams.TrailByTicksFlag);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TriggerExchange))
            {
                oBuf.AppendFormat("ModifyOrderParams::TriggerExchange : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::TriggerExchange : {0}", oParams.TriggerExchange);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            oBuf.AppendFormat("ModifyOrderParams::TriggerPrice : {0}", oParams.TriggerPrice);
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            if (String.IsNullOrEmpty(oParams.TriggerSymbol))
            {
                oBuf.AppendFormat("ModifyOrderParams::TriggerSymbol : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::TriggerSymbol : {0}", oParams.TriggerSymbol);
            }
            log(oBuf.ToString(), TraceEventType.Information);

            oBuf.Length = 0;
            // UserMsg ends the list. This overload writes no UserTag, Tag, routing or release
            // lines.
            if (String.IsNullOrEmpty(oParams.UserMsg))
            {
                oBuf.AppendFormat("ModifyOrderParams::UserMsg : ");
            }
            else
            {
                oBuf.AppendFormat("ModifyOrderParams::UserMsg : {0}", oParams.UserMsg);
            }
            log(oBuf.ToString(), TraceEventType.Information);
        }
    }
}
