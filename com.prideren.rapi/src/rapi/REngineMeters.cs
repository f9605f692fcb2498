/*
 * Keeps a fixed set of int counters, three per request kind (a total, a good and a bad count),
 * plus PRO_oDt, the local time at which the current counting window began. The class renders these
 * as two fixed-width text tables. The constructor calls reset, which zeroes the counters and
 * stamps PRO_oDt, so a new instance starts with an empty window. Nothing in the class increments a
 * counter: the counters are protected internal fields, so any update has to come through that
 * access, and this class only reads and clears them. display appends the raw counts, and
 * displayRates divides each count by the seconds elapsed since the last reset to print per-second
 * averages. Both methods only append to the caller's StringBuilder, so the caller decides when to
 * call reset and therefore which window a rates report covers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace com.prideren.rapi
{
    /// <summary>
    /// The class takes no access modifier, so it is internal to its assembly, and it holds no locks
    /// and no collections. Each metric is a plain field. The rows of each report are hard-coded in
    /// that report's method rather than derived from the fields. Adding a metric therefore means
    /// four edits: declare its three fields, zero them in reset, add a row to display, and add a
    /// row to displayRates if it should appear there too. A field that is declared but left out of
    /// a method is silently absent from that method's output.
    /// </summary>
    class REngineMeters
    {

        /// <summary>
        /// Initialisation is handed to reset, so a new instance and a freshly reset one end in the
        /// same state. C# already zero-initialises every int field before this body runs, so what
        /// the call mainly adds is PRO_oDt. Without it, PRO_oDt would stay at DateTime.MinValue.
        /// The first displayRates report would then divide by an elapsed time spanning nearly the
        /// whole DateTime range and print rates of 0.00 for any realistic count.
        /// </summary>
        public REngineMeters()
        {
            reset();
        }


       
        /// <summary>
        /// Appends a title line, a column-title line and one row per request kind. Each row holds
        /// the total, good and bad counts, each right-aligned in a 10-character field. Blank lines
        /// split the rows into groups. The method only reads fields: it never resets them and never
        /// clears sb. Calling it twice on the same builder therefore stacks two tables, and the
        /// counts in the second include everything in the first. sb must be non-null, because the
        /// first Append call on a null reference throws NullReferenceException before anything is
        /// written.
        /// </summary>
        public void display(StringBuilder sb)
        {
            // AppendFormat with no arguments acts like a plain Append here only because the text
            // contains no braces. A label containing { or } would have to double them, or the call
            // would throw FormatException. Every row ends with a bare \n line feed. The blank
            // separator lines come from AppendLine, which writes Environment.NewLine, and that is
            // CR LF on Windows.
            sb.AppendFormat("                  REngine Meters : \n");

            // The column titles are padded to 10 characters, the same width as the counts beneath
            // them. The 35 leading spaces equal the 32-character right-aligned label area plus the
            // ' : ' separator that every row uses, so each title sits directly above its column.
            // If the count width or the label width changes, it has to change here and on every
            // row together, or the header drifts out of line with the numbers.
            sb.AppendFormat("                                   {0} {1} {2}\n",
                    "total".PadLeft(10),
                    "good".PadLeft(10),
                    "bad".PadLeft(10));
            // Worked example: with PRO_iLogin = 12, PRO_iLoginGood = 11 and PRO_iLoginBad = 1, the
            // row prints 'Login :' and then three 10-wide fields separated by single spaces. The
            // fields are eight spaces plus 12, eight spaces plus 11, and nine spaces plus 1.
            // InvariantCulture fixes the minus sign and digits whatever the machine's culture, and
            // integer ToString with no format adds no group separators. PadLeft only ever adds
            // spaces and never truncates, so an over-wide value widens its row instead of being
            // cut.
            sb.AppendFormat("                           Login : {0} {1} {2}\n",
                    PRO_iLogin.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLoginGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLoginBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // Nothing here checks that good plus bad equals total. Each column prints its own
            // field as stored, so any difference between them appears as is. For example, total 5,
            // good 3 and bad 1 prints exactly those three numbers, with nothing marking the
            // request that falls in neither column. If a consistency check is wanted, it has to be
            // computed from these three fields explicitly.
            sb.AppendFormat("                          Logout : {0} {1} {2}\n",
                    PRO_iLogout.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLogoutGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLogoutBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // Each blank line here comes from AppendLine and separates one group of related rows
            // from the next. The grouping is purely visual and has no effect on any count. Moving
            // a row across a blank line, or removing a blank line, changes only the layout of the
            // report.
            sb.AppendLine();
            // Every label is right-aligned by hand so that the label and its ' : ' end at the same
            // column. 'Get User Profile' is 16 characters, so it carries 16 leading spaces to fill
            // the 32-character label area. A new row needs the same arithmetic, 32 minus the label
            // length in leading spaces, or its numbers will not line up with the header. The
            // alignment is done by hand because nothing pads labels at run time.
            sb.AppendFormat("                Get User Profile : {0} {1} {2}\n",
                    PRO_iGetUserProfile.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetUserProfileGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetUserProfileBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The Subscribe and Unsubscribe rows read two separate counter triples. No net figure,
            // such as subscriptions minus unsubscriptions, is computed anywhere in this class. Any
            // comparison between the two rows is left to whoever reads the output. The same holds
            // for every Subscribe/Unsubscribe pair further down the report.
            sb.AppendFormat("                       Subscribe : {0} {1} {2}\n",
                    PRO_iSubscribe.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                     Unsubscribe : {0} {1} {2}\n",
                    PRO_iUnsubscribe.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // 'Get Binary Contract List' is 24 characters, so it has 8 leading spaces. The row
            // reads the PRO_iListBinaryContracts triple, which reset zeroes along with the others.
            // Like every row, it prints the three values even when they are all zero, so the table
            // always has the same number of lines whatever was counted.
            sb.AppendFormat("        Get Binary Contract List : {0} {1} {2}\n",
                    PRO_iListBinaryContracts.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListBinaryContractsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListBinaryContractsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                Get Aux Ref Data : {0} {1} {2}\n",
                    PRO_iGetAuxRefData.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetAuxRefDataGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetAuxRefDataBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // 'Get Equity Option Strategy List' is 31 characters, the longest label in the table,
            // so it has a single leading space. A label longer than 32 characters would push its
            // colon and its three numbers right by the excess, because nothing pads or trims
            // labels at run time. The header's 35-space indent would then no longer match that
            // row.
            sb.AppendFormat(" Get Equity Option Strategy List : {0} {1} {2}\n",
                    PRO_iGetEquityOptionStrategyList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEquityOptionStrategyListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEquityOptionStrategyListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // Label arithmetic check: 'Get Instrument By Underlying' is 28 characters, so 4
            // leading spaces bring it to 32. The ' : ' then places the first count field at
            // character 36, the same column the header's 'total' title begins at. The padding is
            // only correct if every label follows this 32-character rule.
            sb.AppendFormat("    Get Instrument By Underlying : {0} {1} {2}\n",
                    PRO_iGetInstrumentByUnderlying.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetInstrumentByUnderlyingGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetInstrumentByUnderlyingBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                 Get Option List : {0} {1} {2}\n",
                    PRO_iGetOptionList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetOptionListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetOptionListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                  Get Price Info : {0} {1} {2}\n",
                    PRO_iGetPriceInfo.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetPriceInfoGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetPriceInfoBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                    Get Ref Data : {0} {1} {2}\n",
                    PRO_iGetRefData.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetRefDataGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetRefDataBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                    Get Strategy : {0} {1} {2}\n",
                    PRO_iGetStrategy.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetStrategyGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetStrategyBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Get Strategy List : {0} {1} {2}\n",
                    PRO_iGetStrategyList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetStrategyListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetStrategyListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("             Get Volume At Price : {0} {1} {2}\n",
                    PRO_iGetVolumeAtPrice.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetVolumeAtPriceGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetVolumeAtPriceBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // A count of 0 prints as nine spaces and a single '0', not as a blank field. Every row
            // appears in every report whatever its values. A row's presence therefore says nothing
            // about whether that request kind was ever used; only its numbers do.
            sb.AppendFormat("                    Rebuild Book : {0} {1} {2}\n",
                    PRO_iRebuildBook.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iRebuildBookGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iRebuildBookBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                   Replay Trades : {0} {1} {2}\n",
                    PRO_iReplayTrades.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayTradesGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayTradesBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Positive int values are at most 2147483647, which has exactly 10 digits, so a
            // non-negative count always fits its 10-character field. A negative value can take up
            // to 11 characters and push the rest of its row one column right. This class never
            // assigns anything except 0, so any negative value must have been written through the
            // fields' protected internal access.
            sb.AppendFormat("               Search Instrument : {0} {1} {2}\n",
                    PRO_iSearchInstrument.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSearchInstrumentGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSearchInstrumentBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            sb.AppendFormat("                Rebuild Dbo Book : {0} {1} {2}\n",
                    PRO_iRebuildDboBook.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iRebuildDboBookGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iRebuildDboBookBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // The label text is free text and is independent of the field it prints:
            // 'SubscribeDbo' is written without a space, padded with 20 leading spaces to fill 32
            // characters, and read from the PRO_iSubscribeDbo triple directly. Editing a label
            // changes only the printed text. It never changes which counter the row shows.
            sb.AppendFormat("                    SubscribeDbo : {0} {1} {2}\n",
                    PRO_iSubscribeDbo.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeDboGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeDboBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                  UnsubscribeDbo : {0} {1} {2}\n",
                    PRO_iUnsubscribeDbo.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeDboGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeDboBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Each row takes its three values at the moment that line is formatted. Values are not
            // copied into a snapshot first. If the counters change while display runs, rows
            // written earlier and later can describe slightly different moments, and a row's
            // total, good and bad values are likewise read one after another.
            sb.AppendFormat("                 Subscribe Order : {0} {1} {2}\n",
                    PRO_iSubscribeOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Unsubscribe Order : {0} {1} {2}\n",
                    PRO_iUnsubscribeOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // The Get Accounts row is printed inside the order-subscription group. Its fields are
            // declared elsewhere in the class, between the ExitPosition and GetProductRmsInfo
            // triples. Row position and declaration position are independent, so a counter has to
            // be found by its name rather than by where its row sits.
            sb.AppendFormat("                    Get Accounts : {0} {1} {2}\n",
                    PRO_iGetAccounts.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetAccountsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetAccountsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));

            sb.AppendLine();
            // The counters are 32-bit ints. In C#'s default unchecked context, incrementing one
            // past 2147483647 wraps it to -2147483648. That prints as 11 characters and widens its
            // row by one. The rates report would then show a negative rate for that column.
            sb.AppendFormat("        Subscribe Auto Liquidate : {0} {1} {2}\n",
                    PRO_iSubscribeAutoLiquidate.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeAutoLiquidateGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeAutoLiquidateBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("      Unsubscribe Auto Liquidate : {0} {1} {2}\n",
                    PRO_iUnsubscribeAutoLiquidate.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeAutoLiquidateGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeAutoLiquidateBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            sb.AppendFormat("                   Subscribe Pnl : {0} {1} {2}\n",
                    PRO_iSubscribePnl.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribePnlGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribePnlBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                 Unsubscribe Pnl : {0} {1} {2}\n",
                    PRO_iUnsubscribePnl.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribePnlGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribePnlBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The Easy To Borrow group holds three rows: subscribe, unsubscribe and list. Each
            // reads its own triple, and the three triples are independent of one another. A
            // request counted in one row is never reflected in another row unless the code that
            // updates the counters touches more than one triple.
            sb.AppendFormat("        Subscribe Easy To Borrow : {0} {1} {2}\n",
                    PRO_iSubscribeEasyToBorrow.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeEasyToBorrowGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeEasyToBorrowBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("      Unsubscribe Easy To Borrow : {0} {1} {2}\n",
                    PRO_iUnsubscribeEasyToBorrow.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeEasyToBorrowGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeEasyToBorrowBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("         Get Easy To Borrow List : {0} {1} {2}\n",
                    PRO_iGetEasyToBorrowList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEasyToBorrowListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEasyToBorrowListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Trade-route rows mirror the Easy To Borrow group's shape, with subscribe,
            // unsubscribe and list rows. The same shape is repeated in displayRates in the same
            // order. That keeps the two reports comparable line by line for these rows.
            sb.AppendFormat("           Subscribe Trade Route : {0} {1} {2}\n",
                    PRO_iSubscribeTradeRoute.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeTradeRouteGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeTradeRouteBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("         Unsubscribe Trade Route : {0} {1} {2}\n",
                    PRO_iUnsubscribeTradeRoute.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeTradeRouteGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeTradeRouteBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               List Trade Routes : {0} {1} {2}\n",
                    PRO_iListTradeRoutes.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListTradeRoutesGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListTradeRoutesBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            sb.AppendFormat("                  List Exchanges : {0} {1} {2}\n",
                    PRO_iListExchanges.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListExchangesGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListExchangesBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("        List Order History Dates : {0} {1} {2}\n",
                    PRO_iListOrderHistoryDates.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListOrderHistoryDatesGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListOrderHistoryDatesBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Get Order Context and Set Order Context are printed as a pair between blank lines.
            // Their six fields, Get and Set each with total, good and bad, are zeroed together in
            // reset. The pair therefore always starts from the same window as every other counter
            // in the class.
            sb.AppendFormat("               Get Order Context : {0} {1} {2}\n",
                    PRO_iGetOrderContext.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetOrderContextGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetOrderContextBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Set Order Context : {0} {1} {2}\n",
                    PRO_iSetOrderContext.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSetOrderContextGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSetOrderContextBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Change Password stands alone between two blank lines. The blank lines are placed by
            // hand around it, so adding a related row means adding it inside the same pair of
            // AppendLine calls to keep it in the same group.
            sb.AppendFormat("                 Change Password : {0} {1} {2}\n",
                    PRO_iChangePassword.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iChangePasswordGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iChangePasswordBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The cancel group prints four rows: all orders, single order, order list and quote
            // list. Each is a separate triple. The report never adds them into a combined cancel
            // total; a reader wanting one must sum the four totals by hand.
            sb.AppendFormat("               Cancel All Orders : {0} {1} {2}\n",
                    PRO_iCancelAllOrders.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelAllOrdersGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelAllOrdersBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                    Cancel Order : {0} {1} {2}\n",
                    PRO_iCancelOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Cancel Order List : {0} {1} {2}\n",
                    PRO_iCancelOrderList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelOrderListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelOrderListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Cancel Quote List : {0} {1} {2}\n",
                    PRO_iCancelQuoteList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelQuoteListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCancelQuoteListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The argument list for each row is always total, Good, Bad, in that order, to match
            // {0} {1} {2} and the header's total/good/bad titles. Swapping two arguments would
            // still compile and run but would put numbers under the wrong title. Nothing at run
            // time detects such a swap.
            sb.AppendFormat("      Create User Defined Spread : {0} {1} {2}\n",
                    PRO_iCreateUserDefinedSpread.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCreateUserDefinedSpreadGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iCreateUserDefinedSpreadBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            sb.AppendFormat("                   Exit Position : {0} {1} {2}\n",
                    PRO_iExitPosition.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iExitPositionGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iExitPositionBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            sb.AppendFormat("                     Link Orders : {0} {1} {2}\n",
                    PRO_iLinkOrders.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLinkOrdersGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLinkOrdersBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The three modify rows, for a single order, an order list and order reference data,
            // read three consecutive triples declared next to one another. This is one of the few
            // places where row order and declaration order agree.
            sb.AppendFormat("                    Modify Order : {0} {1} {2}\n",
                    PRO_iModifyOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Modify Order List : {0} {1} {2}\n",
                    PRO_iModifyOrderList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("           Modify Order Ref Data : {0} {1} {2}\n",
                    PRO_iModifyOrderRefData.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderRefDataGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyOrderRefDataBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The send group prints four rows. The Send Bracket Order row comes first, even though
            // its fields are declared among the bracket triples further down the class. Send
            // counters that reset zeroes but that have no row here stay out of this report,
            // because rows are listed by hand rather than generated from the fields.
            sb.AppendFormat("              Send Bracket Order : {0} {1} {2}\n",
                    PRO_iSendBracketOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendBracketOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendBracketOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                   Send Oca List : {0} {1} {2}\n",
                    PRO_iSendOcaList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendOcaListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendOcaListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                 Send Order List : {0} {1} {2}\n",
                    PRO_iSendOrderList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendOrderListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSendOrderListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Submit Quote List : {0} {1} {2}\n",
                    PRO_iSubmitQuoteList.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubmitQuoteListGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubmitQuoteListBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The replay group is the largest block, with six consecutive rows and no blank line
            // inside it. Like every row, each takes one AppendFormat call with three ToString and
            // PadLeft conversions, so the group's layout depends only on the widths already
            // described.
            sb.AppendFormat("               Replay Executions : {0} {1} {2}\n",
                    PRO_iReplayExecutions.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayExecutionsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayExecutionsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Replay All Orders : {0} {1} {2}\n",
                    PRO_iReplayAllOrders.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayAllOrdersGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayAllOrdersBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("              Replay Open Orders : {0} {1} {2}\n",
                    PRO_iReplayOpenOrders.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayOpenOrdersGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayOpenOrdersBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                      Replay Pnl : {0} {1} {2}\n",
                    PRO_iReplayPnl.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayPnlGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayPnlBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                   Replay Quotes : {0} {1} {2}\n",
                    PRO_iReplayQuotes.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayQuotesGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayQuotesBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("             Replay Single Order : {0} {1} {2}\n",
                    PRO_iReplaySingleOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplaySingleOrderGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplaySingleOrderBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // Bracket rows, for modifying a tier, replaying brackets, subscribing and
            // unsubscribing, form their own group. The Send Bracket Order row is printed in the
            // send group above it, so the bracket-related counts are split across two groups in
            // this report.
            sb.AppendFormat("             Modify Bracket Tier : {0} {1} {2}\n",
                    PRO_iModifyBracketTier.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyBracketTierGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iModifyBracketTierBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                 Replay Brackets : {0} {1} {2}\n",
                    PRO_iReplayBrackets.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayBracketsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iReplayBracketsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Subscribe Bracket : {0} {1} {2}\n",
                    PRO_iSubscribeBracket.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeBracketGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSubscribeBracketBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("             Unsubscribe Bracket : {0} {1} {2}\n",
                    PRO_iUnsubscribeBracket.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeBracketGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsubscribeBracketBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The repository group covers login, logout and agreement listing. Their counters are
            // separate from the plain Login and Logout triples at the top of the report, so a
            // repository login is only counted here if the updating code increments these fields.
            sb.AppendFormat("                Login Repository : {0} {1} {2}\n",
                    PRO_iLoginRepository.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLoginRepositoryGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLoginRepositoryBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               Logout Repository : {0} {1} {2}\n",
                    PRO_iLogoutRepository.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLogoutRepositoryGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iLogoutRepositoryBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("                 List Agreements : {0} {1} {2}\n",
                    PRO_iListAgreements.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListAgreementsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListAgreementsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendLine();
            // The environment group prints get, list, set and unset rows. Each reads its own
            // triple. reset zeroes all four, in the same final block as the repository triples and
            // just before the window timestamp is taken.
            sb.AppendFormat("                 Get Environment : {0} {1} {2}\n",
                    PRO_iGetEnvironment.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEnvironmentGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iGetEnvironmentBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("               List Environments : {0} {1} {2}\n",
                    PRO_iListEnvironments.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListEnvironmentsGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iListEnvironmentsBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            sb.AppendFormat("        Set Environment Variable : {0} {1} {2}\n",
                    PRO_iSetEnvironmentVariable.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSetEnvironmentVariableGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iSetEnvironmentVariableBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
            // This is the final row. It ends with \n, and no blank line or summary follows it.
            // Text the caller appends to the same builder next therefore starts on the line
            // directly beneath it. The method returns void, so the builder is the only output.
            sb.AppendFormat("      Unset Environment Variable : {0} {1} {2}\n",
                    PRO_iUnsetEnvironmentVariable.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsetEnvironmentVariableGood.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10),
                    PRO_iUnsetEnvironmentVariableBad.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));

        }

        /// <summary>
        /// Appends a rates report for the window that began at PRO_oDt. It prints a title, the
        /// window's start time and elapsed time, then one row per request kind with the total, good
        /// and bad counts divided by the elapsed seconds. Values use two decimals in 12-wide
        /// columns. Each value is an average over the whole window since the last reset, not a
        /// recent rate, so a burst early in a long window is diluted. The row list is written
        /// independently of display's, so a row added to one method appears in the other only if it
        /// is added there as well.
        /// </summary>
        public void displayRates(StringBuilder sb)
        {

            // Both strings come from the same timestamp, PRO_oDt, through OMMisc.OMgetFmtTime; the
            // two calls differ only in their mode argument. The report prints the mode-3 result
            // first and the mode-1 result second, on the same line. Their exact text is decided by
            // that helper, so nothing in this method depends on their length or layout.
            String elapsedTime = com.prideren.omne.om.OMMisc.OMgetFmtTime(PRO_oDt, 1);
            String startTime = com.prideren.omne.om.OMMisc.OMgetFmtTime(PRO_oDt, 3);
            // Both ends of the subtraction come from DateTime.Now, the local wall clock. The
            // window length therefore follows any change to the system clock between reset and
            // this call. If the clock moved back far enough, TotalSeconds is negative and every
            // non-zero rate prints negative. The subtraction is done once, so every row in one
            // report shares the same divisor, however long the formatting takes.
            TimeSpan dt = System.DateTime.Now - PRO_oDt;
            // elapsedSec is a double, so each int counter is converted to double before dividing,
            // and the division is floating-point. Worked example: 150 logins over 60.0 seconds
            // gives 2.5, which F2 formats as 2.50 and PadLeft(12) widens to eight spaces plus
            // 2.50. If elapsedSec is 0, as when this runs in the same clock tick as reset, a zero
            // count gives NaN and a positive count gives Infinity. No exception is thrown in
            // either case.
            double elapsedSec = dt.TotalSeconds;

            // The title ends in \n like the rows. The start-time and elapsed-time lines follow it
            // directly, before the column titles. Their values are therefore printed once per
            // report, not once per row.
            sb.AppendFormat("                   REngine Rates : \n");
            sb.AppendFormat("                 rate start time : {0} {1}\n", startTime, elapsedTime);
            // F6 with InvariantCulture prints exactly six decimals with a period as the separator,
            // whatever the current culture. For example, 60.5 seconds prints as 60.500000. Using a
            // culture-specific format would let a comma appear here on some machines, making the
            // output differ between hosts.
            sb.AppendFormat("              elapsed time (sec) : {0}\n", elapsedSec.ToString("F6", System.Globalization.CultureInfo.InvariantCulture));
            // Rate columns are 12 wide, two more than display's 10, to make room for the decimal
            // point and two decimals. The column titles are padded to 12 so they line up with the
            // values. A rate above 999999999.99 takes 13 or more characters and pushes its row
            // right, since PadLeft never truncates.
            sb.AppendFormat("                                   {0} {1} {2}\n",
                    "total".PadLeft(12),
                    "good".PadLeft(12),
                    "bad".PadLeft(12));
            // Worked example: a 40-second window with 10 logins, 8 good and 2 bad prints 0.25,
            // 0.20 and 0.05. Each cell is computed and rounded on its own, so after rounding the
            // good and bad rates need not add up exactly to the total rate. With odd counts the
            // three rounded figures can differ from the total by 0.01.
            sb.AppendFormat("                           Login : {0} {1} {2}\n",
                    (PRO_iLogin / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLoginGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLoginBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                          Logout : {0} {1} {2}\n",
                    (PRO_iLogout / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLogoutGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLogoutBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                Get User Profile : {0} {1} {2}\n",
                    (PRO_iGetUserProfile / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetUserProfileGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetUserProfileBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                       Subscribe : {0} {1} {2}\n",
                    (PRO_iSubscribe / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                     Unsubscribe : {0} {1} {2}\n",
                    (PRO_iUnsubscribe / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();

            // Every division is done per cell, so rows never affect each other. The three cells of
            // a row share only elapsedSec. Adding, removing or reordering rows changes no other
            // row's value, only the layout of the report.
            sb.AppendFormat("                Get Aux Ref Data : {0} {1} {2}\n",
                    (PRO_iGetAuxRefData / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetAuxRefDataGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetAuxRefDataBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("          Get Equity Option List : {0} {1} {2}\n",
                    (PRO_iGetInstrumentByUnderlying / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetInstrumentByUnderlyingGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetInstrumentByUnderlyingBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat(" Get Equity Option Strategy List : {0} {1} {2}\n",
                    (PRO_iGetEquityOptionStrategyList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEquityOptionStrategyListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEquityOptionStrategyListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                 Get Option List : {0} {1} {2}\n",
                    (PRO_iGetOptionList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetOptionListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetOptionListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                  Get Price Info : {0} {1} {2}\n",
                    (PRO_iGetPriceInfo / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetPriceInfoGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetPriceInfoBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                    Get Ref Data : {0} {1} {2}\n",
                    (PRO_iGetRefData / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetRefDataGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetRefDataBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                    Get Strategy : {0} {1} {2}\n",
                    (PRO_iGetStrategy / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetStrategyGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetStrategyBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Get Strategy List : {0} {1} {2}\n",
                    (PRO_iGetStrategyList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetStrategyListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetStrategyListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("             Get Volume At Price : {0} {1} {2}\n",
                    (PRO_iGetVolumeAtPrice / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetVolumeAtPriceGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetVolumeAtPriceBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            // Small counts over long windows round to 0.00. For example, 1 book rebuild in 300
            // seconds is about 0.0033 per second and prints as 0.00. A zero rate therefore does
            // not mean a zero count; display prints the exact integers for such cases.
            sb.AppendFormat("                    Rebuild Book : {0} {1} {2}\n",
                    (PRO_iRebuildBook / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iRebuildBookGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iRebuildBookBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                   Replay Trades : {0} {1} {2}\n",
                    (PRO_iReplayTrades / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayTradesGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayTradesBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("               Search Instrument : {0} {1} {2}\n",
                    (PRO_iSearchInstrument / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSearchInstrumentGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSearchInstrumentBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                Rebuild Dbo Book : {0} {1} {2}\n",
                    (PRO_iRebuildDboBook / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iRebuildDboBookGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iRebuildDboBookBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                    SubscribeDbo : {0} {1} {2}\n",
                    (PRO_iSubscribeDbo / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeDboGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeDboBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                  UnsubscribeDbo : {0} {1} {2}\n",
                    (PRO_iUnsubscribeDbo / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeDboGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeDboBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            // All cells share one divisor, so the rates keep the ratios of the counts. If bad is a
            // quarter of total in display, the bad rate is a quarter of the total rate here, apart
            // from F2 rounding. The only extra information this report gives over display is the
            // elapsed time.
            sb.AppendFormat("                 Subscribe Order : {0} {1} {2}\n",
                    (PRO_iSubscribeOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Unsubscribe Order : {0} {1} {2}\n",
                    (PRO_iUnsubscribeOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                    Get Accounts : {0} {1} {2}\n",
                    (PRO_iGetAccounts / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetAccountsGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetAccountsBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));

            sb.AppendLine();
            sb.AppendFormat("        Subscribe Auto Liquidate : {0} {1} {2}\n",
                    (PRO_iSubscribeAutoLiquidate / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeAutoLiquidateGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeAutoLiquidateBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("      Unsubscribe Auto Liquidate : {0} {1} {2}\n",
                    (PRO_iUnsubscribeAutoLiquidate / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeAutoLiquidateGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeAutoLiquidateBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            // This method does not reset anything. Repeated calls without a reset in between
            // report over an ever-growing window that always starts at the same PRO_oDt. Two
            // reports taken a minute apart therefore cover overlapping periods, and their
            // difference cannot be read directly as the rate in that minute.
            sb.AppendFormat("                   Subscribe Pnl : {0} {1} {2}\n",
                    (PRO_iSubscribePnl / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribePnlGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribePnlBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                 Unsubscribe Pnl : {0} {1} {2}\n",
                    (PRO_iUnsubscribePnl / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribePnlGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribePnlBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("        Subscribe Easy To Borrow : {0} {1} {2}\n",
                    (PRO_iSubscribeEasyToBorrow / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeEasyToBorrowGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeEasyToBorrowBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("      Unsubscribe Easy To Borrow : {0} {1} {2}\n",
                    (PRO_iUnsubscribeEasyToBorrow / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeEasyToBorrowGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeEasyToBorrowBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("         Get Easy To Borrow List : {0} {1} {2}\n",
                    (PRO_iGetEasyToBorrowList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEasyToBorrowListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEasyToBorrowListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("           Subscribe Trade Route : {0} {1} {2}\n",
                    (PRO_iSubscribeTradeRoute / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeTradeRouteGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeTradeRouteBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("         Unsubscribe Trade Route : {0} {1} {2}\n",
                    (PRO_iUnsubscribeTradeRoute / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeTradeRouteGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeTradeRouteBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               List Trade Routes : {0} {1} {2}\n",
                    (PRO_iListTradeRoutes / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListTradeRoutesGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListTradeRoutesBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                  List Exchanges : {0} {1} {2}\n",
                    (PRO_iListExchanges / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListExchangesGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListExchangesBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("        List Order History Dates : {0} {1} {2}\n",
                    (PRO_iListOrderHistoryDates / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListOrderHistoryDatesGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListOrderHistoryDatesBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("               Get Order Context : {0} {1} {2}\n",
                    (PRO_iGetOrderContext / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetOrderContextGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetOrderContextBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Set Order Context : {0} {1} {2}\n",
                    (PRO_iSetOrderContext / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSetOrderContextGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSetOrderContextBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                 Change Password : {0} {1} {2}\n",
                    (PRO_iChangePassword / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iChangePasswordGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iChangePasswordBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            // The cancel rows here read the same four triples as display's cancel group and in the
            // same order. For these rows, the counts table and the rates table can be read against
            // each other line by line.
            sb.AppendFormat("               Cancel All Orders : {0} {1} {2}\n",
                    (PRO_iCancelAllOrders / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelAllOrdersGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelAllOrdersBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                    Cancel Order : {0} {1} {2}\n",
                    (PRO_iCancelOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Cancel Order List : {0} {1} {2}\n",
                    (PRO_iCancelOrderList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelOrderListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelOrderListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Cancel Quote List : {0} {1} {2}\n",
                    (PRO_iCancelQuoteList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelQuoteListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCancelQuoteListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("      Create User Defined Spread : {0} {1} {2}\n",
                    (PRO_iCreateUserDefinedSpread / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCreateUserDefinedSpreadGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iCreateUserDefinedSpreadBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                   Exit Position : {0} {1} {2}\n",
                    (PRO_iExitPosition / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iExitPositionGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iExitPositionBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                     Link Orders : {0} {1} {2}\n",
                    (PRO_iLinkOrders / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLinkOrdersGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLinkOrdersBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            // Large values stay within the 12-character column for a long time. For example,
            // 100000 order modifications over 2.5 seconds is 40000.00, 8 characters, padded with
            // four leading spaces. Only rates of a billion or more per second would overflow the
            // column width.
            sb.AppendFormat("                    Modify Order : {0} {1} {2}\n",
                    (PRO_iModifyOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Modify Order List : {0} {1} {2}\n",
                    (PRO_iModifyOrderList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("           Modify Order Ref Data : {0} {1} {2}\n",
                    (PRO_iModifyOrderRefData / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderRefDataGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyOrderRefDataBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("              Send Bracket Order : {0} {1} {2}\n",
                    (PRO_iSendBracketOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendBracketOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendBracketOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                   Send Oca List : {0} {1} {2}\n",
                    (PRO_iSendOcaList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendOcaListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendOcaListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                 Send Order List : {0} {1} {2}\n",
                    (PRO_iSendOrderList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendOrderListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSendOrderListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Submit Quote List : {0} {1} {2}\n",
                    (PRO_iSubmitQuoteList / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubmitQuoteListGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubmitQuoteListBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();

            // The replay rows are preceded by a blank line and a separating empty source line.
            // Only the AppendLine call produces output: the empty source line has no effect on the
            // report.
            sb.AppendFormat("               Replay Executions : {0} {1} {2}\n",
                    (PRO_iReplayExecutions / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayExecutionsGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayExecutionsBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Replay All Orders : {0} {1} {2}\n",
                    (PRO_iReplayAllOrders / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayAllOrdersGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayAllOrdersBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("              Replay Open Orders : {0} {1} {2}\n",
                    (PRO_iReplayOpenOrders / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayOpenOrdersGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayOpenOrdersBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                      Replay Pnl : {0} {1} {2}\n",
                    (PRO_iReplayPnl / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayPnlGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayPnlBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                   Replay Quotes : {0} {1} {2}\n",
                    (PRO_iReplayQuotes / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayQuotesGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayQuotesBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("             Replay Single Order : {0} {1} {2}\n",
                    (PRO_iReplaySingleOrder / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplaySingleOrderGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplaySingleOrderBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("             Modify Bracket Tier : {0} {1} {2}\n",
                    (PRO_iModifyBracketTier / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyBracketTierGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iModifyBracketTierBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                 Replay Brackets : {0} {1} {2}\n",
                    (PRO_iReplayBrackets / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayBracketsGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iReplayBracketsBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Subscribe Bracket : {0} {1} {2}\n",
                    (PRO_iSubscribeBracket / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeBracketGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSubscribeBracketBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("             Unsubscribe Bracket : {0} {1} {2}\n",
                    (PRO_iUnsubscribeBracket / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeBracketGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsubscribeBracketBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            // The repository rows use the same 32-character label layout as the counts report. A
            // label can therefore be copied between the two methods unchanged; only the number
            // format and the column width of 12 differ.
            sb.AppendFormat("                Login Repository : {0} {1} {2}\n",
                    (PRO_iLoginRepository / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLoginRepositoryGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLoginRepositoryBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               Logout Repository : {0} {1} {2}\n",
                    (PRO_iLogoutRepository / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLogoutRepositoryGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iLogoutRepositoryBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("                 List Agreements : {0} {1} {2}\n",
                    (PRO_iListAgreements / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListAgreementsGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListAgreementsBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendLine();
            sb.AppendFormat("                 Get Environment : {0} {1} {2}\n",
                    (PRO_iGetEnvironment / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEnvironmentGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iGetEnvironmentBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("               List Environments : {0} {1} {2}\n",
                    (PRO_iListEnvironments / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListEnvironmentsGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iListEnvironmentsBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            sb.AppendFormat("        Set Environment Variable : {0} {1} {2}\n",
                    (PRO_iSetEnvironmentVariable / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSetEnvironmentVariableGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iSetEnvironmentVariableBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
            // This row closes the rates report. As in display, no trailing blank line or summary
            // is added. The builder's contents are left for the caller to print or store, and the
            // counters and PRO_oDt are left untouched, so the next report continues the same
            // window.
            sb.AppendFormat("      Unset Environment Variable : {0} {1} {2}\n",
                    (PRO_iUnsetEnvironmentVariable / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsetEnvironmentVariableGood / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12),
                    (PRO_iUnsetEnvironmentVariableBad / elapsedSec).ToString("F2", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));

        }

        /// <summary>
        /// Zeroes every counter it names, then records the current local time as the start of the
        /// new window. The counter assignments are independent of one another, so their order among
        /// themselves does not matter; only PRO_oDt's place at the very end matters. After a reset,
        /// display prints all zeros for these counters, and displayRates prints 0.00 for each once
        /// any time has passed.
        /// </summary>
        public void reset()
        {
            // Each triple is cleared as a unit, so total, good and bad always restart from the
            // same point. Clearing only one of the three would leave the columns of that row
            // describing different windows. That would be invisible in display and would distort
            // the ratios in displayRates.
            PRO_iLogin = 0;
            PRO_iLoginGood = 0;
            PRO_iLoginBad = 0;
            PRO_iLogout = 0;
            PRO_iLogoutGood = 0;
            PRO_iLogoutBad = 0;
            PRO_iGetUserProfile = 0;
            PRO_iGetUserProfileGood = 0;
            PRO_iGetUserProfileBad = 0;
            PRO_iSubscribe = 0;
            PRO_iSubscribeGood = 0;
            PRO_iSubscribeBad = 0;
            PRO_iUnsubscribe = 0;
            PRO_iUnsubscribeGood = 0;
            PRO_iUnsubscribeBad = 0;
            PRO_iListBinaryContracts = 0;
            PRO_iListBinaryContractsGood = 0;
            PRO_iListBinaryContractsBad = 0;
            PRO_iGetAuxRefData = 0;
            PRO_iGetAuxRefDataGood = 0;
            PRO_iGetAuxRefDataBad = 0;
            PRO_iGetInstrumentByUnderlying = 0;
            PRO_iGetInstrumentByUnderlyingGood = 0;
            PRO_iGetInstrumentByUnderlyingBad = 0;
            PRO_iGetEquityOptionStrategyList = 0;
            PRO_iGetEquityOptionStrategyListGood = 0;
            PRO_iGetEquityOptionStrategyListBad = 0;
            PRO_iGetOptionList = 0;
            PRO_iGetOptionListGood = 0;
            PRO_iGetOptionListBad = 0;
            PRO_iGetPriceInfo = 0;
            PRO_iGetPriceInfoGood = 0;
            PRO_iGetPriceInfoBad = 0;
            PRO_iGetRefData = 0;
            PRO_iGetRefDataGood = 0;
            PRO_iGetRefDataBad = 0;
            PRO_iGetStrategy = 0;
            PRO_iGetStrategyGood = 0;
            PRO_iGetStrategyBad = 0;
            PRO_iGetStrategyList = 0;
            PRO_iGetStrategyListGood = 0;
            PRO_iGetStrategyListBad = 0;
            PRO_iGetVolumeAtPrice = 0;
            PRO_iGetVolumeAtPriceGood = 0;
            PRO_iGetVolumeAtPriceBad = 0;
            PRO_iRebuildBook = 0;
            PRO_iRebuildBookGood = 0;
            PRO_iRebuildBookBad = 0;
            PRO_iReplayTrades = 0;
            PRO_iReplayTradesGood = 0;
            PRO_iReplayTradesBad = 0;
            PRO_iSearchInstrument = 0;
            PRO_iSearchInstrumentGood = 0;
            PRO_iSearchInstrumentBad = 0;
            PRO_iRebuildDboBook = 0;
            PRO_iRebuildDboBookGood = 0;
            PRO_iRebuildDboBookBad = 0;
            PRO_iSubscribeDbo = 0;
            PRO_iSubscribeDboGood = 0;
            PRO_iSubscribeDboBad = 0;
            PRO_iUnsubscribeDbo = 0;
            PRO_iUnsubscribeDboGood = 0;
            PRO_iUnsubscribeDboBad = 0;
            PRO_iGetOrderContext = 0;
            PRO_iGetOrderContextGood = 0;
            PRO_iGetOrderContextBad = 0;
            PRO_iSetOrderContext = 0;
            PRO_iSetOrderContextGood = 0;
            PRO_iSetOrderContextBad = 0;
            PRO_iCancelAllOrders = 0;
            PRO_iCancelAllOrdersGood = 0;
            PRO_iCancelAllOrdersBad = 0;
            PRO_iCancelOrder = 0;
            PRO_iCancelOrderGood = 0;
            PRO_iCancelOrderBad = 0;
            PRO_iCancelOrderList = 0;
            PRO_iCancelOrderListGood = 0;
            PRO_iCancelOrderListBad = 0;
            PRO_iCancelQuoteList = 0;
            PRO_iCancelQuoteListGood = 0;
            PRO_iCancelQuoteListBad = 0;
            PRO_iChangePassword = 0;
            PRO_iChangePasswordGood = 0;
            PRO_iChangePasswordBad = 0;
            PRO_iCreateUserDefinedSpread = 0;
            PRO_iCreateUserDefinedSpreadGood = 0;
            PRO_iCreateUserDefinedSpreadBad = 0;
            PRO_iExitPosition = 0;
            PRO_iExitPositionGood = 0;
            PRO_iExitPositionBad = 0;
            PRO_iGetAccounts = 0;
            PRO_iGetAccountsGood = 0;
            PRO_iGetAccountsBad = 0;
            PRO_iGetEasyToBorrowList = 0;
            PRO_iGetEasyToBorrowListGood = 0;
            PRO_iGetEasyToBorrowListBad = 0;
            PRO_iGetProductRmsInfo = 0;
            PRO_iGetProductRmsInfoGood = 0;
            PRO_iGetProductRmsInfoBad = 0;
            PRO_iLinkOrders = 0;
            PRO_iLinkOrdersGood = 0;
            PRO_iLinkOrdersBad = 0;
            PRO_iListExchanges = 0;
            PRO_iListExchangesGood = 0;
            PRO_iListExchangesBad = 0;
            PRO_iListOrderHistoryDates = 0;
            PRO_iListOrderHistoryDatesGood = 0;
            PRO_iListOrderHistoryDatesBad = 0;
            PRO_iListTradeRoutes = 0;
            PRO_iListTradeRoutesGood = 0;
            PRO_iListTradeRoutesBad = 0;
            PRO_iSubscribeTradeRoute = 0;
            PRO_iSubscribeTradeRouteGood = 0;
            PRO_iSubscribeTradeRouteBad = 0;
            PRO_iUnsubscribeTradeRoute = 0;
            PRO_iUnsubscribeTradeRouteGood = 0;
            PRO_iUnsubscribeTradeRouteBad = 0;
            PRO_iModifyOrder = 0;
            PRO_iModifyOrderGood = 0;
            PRO_iModifyOrderBad = 0;
            PRO_iModifyOrderList = 0;
            PRO_iModifyOrderListGood = 0;
            PRO_iModifyOrderListBad = 0;
            PRO_iModifyOrderRefData = 0;
            PRO_iModifyOrderRefDataGood = 0;
            PRO_iModifyOrderRefDataBad = 0;
            PRO_iReplayAllOrders = 0;
            PRO_iReplayAllOrdersGood = 0;
            PRO_iReplayAllOrdersBad = 0;
            PRO_iReplayExecutions = 0;
            PRO_iReplayExecutionsGood = 0;
            PRO_iReplayExecutionsBad = 0;
            PRO_iReplayOpenOrders = 0;
            PRO_iReplayOpenOrdersGood = 0;
            PRO_iReplayOpenOrdersBad = 0;
            PRO_iReplayPnl = 0;
            PRO_iReplayPnlGood = 0;
            PRO_iReplayPnlBad = 0;
            PRO_iReplayQuotes = 0;
            PRO_iReplayQuotesGood = 0;
            PRO_iReplayQuotesBad = 0;
            PRO_iReplaySingleOrder = 0;
            PRO_iReplaySingleOrderGood = 0;
            PRO_iReplaySingleOrderBad = 0;
            PRO_iSendLimitOrder = 0;
            PRO_iSendLimitOrderGood = 0;
            PRO_iSendLimitOrderBad = 0;
            PRO_iSendMarketOrder = 0;
            PRO_iSendMarketOrderGood = 0;
            PRO_iSendMarketOrderBad = 0;
            PRO_iSendOrderList = 0;
            PRO_iSendOrderListGood = 0;
            PRO_iSendOrderListBad = 0;
            PRO_iSendOcaList = 0;
            PRO_iSendOcaListGood = 0;
            PRO_iSendOcaListBad = 0;
            PRO_iSendBracketOrder = 0;
            PRO_iSendBracketOrderGood = 0;
            PRO_iSendBracketOrderBad = 0;
            PRO_iSendStopLimitOrder = 0;
            PRO_iSendStopLimitOrderGood = 0;
            PRO_iSendStopLimitOrderBad = 0;
            PRO_iSendStopMarketOrder = 0;
            PRO_iSendStopMarketOrderGood = 0;
            PRO_iSendStopMarketOrderBad = 0;
            PRO_iSubmitQuoteList = 0;
            PRO_iSubmitQuoteListGood = 0;
            PRO_iSubmitQuoteListBad = 0;
            PRO_iSubscribeAutoLiquidate = 0;
            PRO_iSubscribeAutoLiquidateGood = 0;
            PRO_iSubscribeAutoLiquidateBad = 0;
            PRO_iSubscribeEasyToBorrow = 0;
            PRO_iSubscribeEasyToBorrowGood = 0;
            PRO_iSubscribeEasyToBorrowBad = 0;
            PRO_iSubscribeOrder = 0;
            PRO_iSubscribeOrderGood = 0;
            PRO_iSubscribeOrderBad = 0;
            PRO_iSubscribePnl = 0;
            PRO_iSubscribePnlGood = 0;
            PRO_iSubscribePnlBad = 0;
            PRO_iUnsubscribeAutoLiquidate = 0;
            PRO_iUnsubscribeAutoLiquidateGood = 0;
            PRO_iUnsubscribeAutoLiquidateBad = 0;
            PRO_iUnsubscribeEasyToBorrow = 0;
            PRO_iUnsubscribeEasyToBorrowGood = 0;
            PRO_iUnsubscribeEasyToBorrowBad = 0;
            PRO_iUnsubscribeOrder = 0;
            PRO_iUnsubscribeOrderGood = 0;
            PRO_iUnsubscribeOrderBad = 0;
            PRO_iUnsubscribePnl = 0;
            PRO_iUnsubscribePnlGood = 0;
            PRO_iUnsubscribePnlBad = 0;
            PRO_iModifyBracketTier = 0;
            PRO_iModifyBracketTierGood = 0;
            PRO_iModifyBracketTierBad = 0;
            PRO_iReplayBrackets = 0;
            PRO_iReplayBracketsGood = 0;
            PRO_iReplayBracketsBad = 0;
            PRO_iSubscribeBracket = 0;
            PRO_iSubscribeBracketGood = 0;
            PRO_iSubscribeBracketBad = 0;
            PRO_iUnsubscribeBracket = 0;
            PRO_iUnsubscribeBracketGood = 0;
            PRO_iUnsubscribeBracketBad = 0;
            PRO_iLoginRepository = 0;
            PRO_iLoginRepositoryGood = 0;
            PRO_iLoginRepositoryBad = 0;
            PRO_iLogoutRepository = 0;
            PRO_iLogoutRepositoryGood = 0;
            PRO_iLogoutRepositoryBad = 0;
            PRO_iListAgreements = 0;
            PRO_iListAgreementsGood = 0;
            PRO_iListAgreementsBad = 0;
            PRO_iGetEnvironment = 0;
            PRO_iGetEnvironmentGood = 0;
            PRO_iGetEnvironmentBad = 0;
            PRO_iListEnvironments = 0;
            PRO_iListEnvironmentsGood = 0;
            PRO_iListEnvironmentsBad = 0;
            PRO_iSetEnvironmentVariable = 0;
            PRO_iSetEnvironmentVariableGood = 0;
            PRO_iSetEnvironmentVariableBad = 0;
            PRO_iUnsetEnvironmentVariable = 0;
            PRO_iUnsetEnvironmentVariableGood = 0;
            PRO_iUnsetEnvironmentVariableBad = 0;
            // PRO_oDt is stamped only after every counter has been zeroed. If it were stamped
            // first, events counted between the stamp and the zeroing would be wiped from the
            // counts while their time stayed in the window, and the first rates would come out
            // slightly low. Both report methods read this value but never write it.
            PRO_oDt = System.DateTime.Now;
        }

        /// <summary>
        /// Start of the counting window, in local time from DateTime.Now. displayRates uses it for
        /// the printed start time and for the elapsed-seconds divisor. Only reset writes it, so it
        /// moves forward only when the counters are cleared.
        /// </summary>
        protected internal System.DateTime PRO_oDt;
        /// <summary>
        /// Counters come in triples named X, XGood and XBad. display and displayRates read them as
        /// the total, good and bad columns of the row for X. They are 32-bit ints, so each holds at
        /// most 2147483647. protected internal lets any code in this assembly read and update them
        /// directly, without going through a method of this class.
        /// </summary>
        protected internal int PRO_iLogin;
        protected internal int PRO_iLoginGood;
        protected internal int PRO_iLoginBad;
        protected internal int PRO_iLogout;
        protected internal int PRO_iLogoutGood;
        protected internal int PRO_iLogoutBad;
        protected internal int PRO_iGetUserProfile;
        protected internal int PRO_iGetUserProfileGood;
        protected internal int PRO_iGetUserProfileBad;
        /// <summary>
        /// Declaration order here groups triples loosely by request family, and it differs from
        /// both report orders and from reset's order. A new triple can therefore be declared
        /// anywhere in this list. What matters is the places that name it: reset and whichever
        /// report rows should show it.
        /// </summary>
        protected internal int PRO_iSubscribe;
        protected internal int PRO_iSubscribeGood;
        protected internal int PRO_iSubscribeBad;
        protected internal int PRO_iSubscribeByUnderlying;
        protected internal int PRO_iSubscribeByUnderlyingGood;
        protected internal int PRO_iSubscribeByUnderlyingBad;
        protected internal int PRO_iUnsubscribe;
        protected internal int PRO_iUnsubscribeGood;
        protected internal int PRO_iUnsubscribeBad;
        protected internal int PRO_iUnsubscribeByUnderlying;
        protected internal int PRO_iUnsubscribeByUnderlyingGood;
        protected internal int PRO_iUnsubscribeByUnderlyingBad;
        /// <summary>
        /// This triple is read by display's 'Get Binary Contract List' row and zeroed by reset.
        /// Like every counter, it keeps its value across display and displayRates calls and changes
        /// only through reset or direct field access.
        /// </summary>
        protected internal int PRO_iListBinaryContracts;
        protected internal int PRO_iListBinaryContractsGood;
        protected internal int PRO_iListBinaryContractsBad;
        protected internal int PRO_iGetAuxRefData;
        protected internal int PRO_iGetAuxRefDataGood;
        protected internal int PRO_iGetAuxRefDataBad;
        protected internal int PRO_iGetEasyToBorrowList;
        protected internal int PRO_iGetEasyToBorrowListGood;
        protected internal int PRO_iGetEasyToBorrowListBad;
        protected internal int PRO_iGetEquityOptionStrategyList;
        protected internal int PRO_iGetEquityOptionStrategyListGood;
        protected internal int PRO_iGetEquityOptionStrategyListBad;
        protected internal int PRO_iGetInstrumentByUnderlying;
        protected internal int PRO_iGetInstrumentByUnderlyingGood;
        protected internal int PRO_iGetInstrumentByUnderlyingBad;
        protected internal int PRO_iGetOptionList;
        protected internal int PRO_iGetOptionListGood;
        protected internal int PRO_iGetOptionListBad;
        protected internal int PRO_iGetPriceInfo;
        protected internal int PRO_iGetPriceInfoGood;
        protected internal int PRO_iGetPriceInfoBad;
        protected internal int PRO_iGetRefData;
        protected internal int PRO_iGetRefDataGood;
        protected internal int PRO_iGetRefDataBad;
        protected internal int PRO_iGetStrategy;
        protected internal int PRO_iGetStrategyGood;
        protected internal int PRO_iGetStrategyBad;
        protected internal int PRO_iGetStrategyList;
        protected internal int PRO_iGetStrategyListGood;
        protected internal int PRO_iGetStrategyListBad;
        protected internal int PRO_iGetVolumeAtPrice;
        protected internal int PRO_iGetVolumeAtPriceGood;
        protected internal int PRO_iGetVolumeAtPriceBad;
        protected internal int PRO_iIsThereAnAggregator;
        protected internal int PRO_iIsThereAnAggregatorGood;
        protected internal int PRO_iIsThereAnAggregatorBad;
        protected internal int PRO_iRebuildBook;
        protected internal int PRO_iRebuildBookGood;
        protected internal int PRO_iRebuildBookBad;
        protected internal int PRO_iReplayTrades;
        protected internal int PRO_iReplayTradesGood;
        protected internal int PRO_iReplayTradesBad;
        protected internal int PRO_iSearchInstrument;
        protected internal int PRO_iSearchInstrumentGood;
        protected internal int PRO_iSearchInstrumentBad;
        protected internal int PRO_iRebuildDboBook;
        protected internal int PRO_iRebuildDboBookGood;
        protected internal int PRO_iRebuildDboBookBad;
        protected internal int PRO_iSubscribeDbo;
        protected internal int PRO_iSubscribeDboGood;
        protected internal int PRO_iSubscribeDboBad;
        protected internal int PRO_iUnsubscribeDbo;
        protected internal int PRO_iUnsubscribeDboGood;
        protected internal int PRO_iUnsubscribeDboBad;
        protected internal int PRO_iGetOrderContext;
        protected internal int PRO_iGetOrderContextGood;
        protected internal int PRO_iGetOrderContextBad;
        protected internal int PRO_iSetOrderContext;
        protected internal int PRO_iSetOrderContextGood;
        protected internal int PRO_iSetOrderContextBad;
        protected internal int PRO_iCancelAllOrders;
        protected internal int PRO_iCancelAllOrdersGood;
        protected internal int PRO_iCancelAllOrdersBad;
        protected internal int PRO_iCancelOrder;
        protected internal int PRO_iCancelOrderGood;
        protected internal int PRO_iCancelOrderBad;
        protected internal int PRO_iCancelOrderList;
        protected internal int PRO_iCancelOrderListGood;
        protected internal int PRO_iCancelOrderListBad;
        protected internal int PRO_iCancelQuoteList;
        protected internal int PRO_iCancelQuoteListGood;
        protected internal int PRO_iCancelQuoteListBad;
        protected internal int PRO_iChangePassword;
        protected internal int PRO_iChangePasswordGood;
        protected internal int PRO_iChangePasswordBad;
        protected internal int PRO_iCreateUserDefinedSpread;
        protected internal int PRO_iCreateUserDefinedSpreadGood;
        protected internal int PRO_iCreateUserDefinedSpreadBad;
        protected internal int PRO_iExitPosition;
        protected internal int PRO_iExitPositionGood;
        protected internal int PRO_iExitPositionBad;
        /// <summary>
        /// The Get Accounts triple is declared among general request counters. Both reports,
        /// however, print it inside the order-subscription group, after Unsubscribe Order. This is
        /// an example of row placement being independent of declaration position.
        /// </summary>
        protected internal int PRO_iGetAccounts;
        protected internal int PRO_iGetAccountsGood;
        protected internal int PRO_iGetAccountsBad;
        protected internal int PRO_iGetProductRmsInfo;
        protected internal int PRO_iGetProductRmsInfoGood;
        protected internal int PRO_iGetProductRmsInfoBad;
        protected internal int PRO_iLinkOrders;
        protected internal int PRO_iLinkOrdersGood;
        protected internal int PRO_iLinkOrdersBad;
        protected internal int PRO_iListExchanges;
        protected internal int PRO_iListExchangesGood;
        protected internal int PRO_iListExchangesBad;
        protected internal int PRO_iListOrderHistoryDates;
        protected internal int PRO_iListOrderHistoryDatesGood;
        protected internal int PRO_iListOrderHistoryDatesBad;
        protected internal int PRO_iListTradeRoutes;
        protected internal int PRO_iListTradeRoutesGood;
        protected internal int PRO_iListTradeRoutesBad;
        /// <summary>
        /// The ModifyOrder, ModifyOrderList and ModifyOrderRefData triples feed the three
        /// consecutive rows of the modify group in both reports. reset zeroes them in the same
        /// order.
        /// </summary>
        protected internal int PRO_iModifyOrder;
        protected internal int PRO_iModifyOrderGood;
        protected internal int PRO_iModifyOrderBad;
        protected internal int PRO_iModifyOrderList;
        protected internal int PRO_iModifyOrderListGood;
        protected internal int PRO_iModifyOrderListBad;
        protected internal int PRO_iModifyOrderRefData;
        protected internal int PRO_iModifyOrderRefDataGood;
        protected internal int PRO_iModifyOrderRefDataBad;
        protected internal int PRO_iReplayAllOrders;
        protected internal int PRO_iReplayAllOrdersGood;
        protected internal int PRO_iReplayAllOrdersBad;
        protected internal int PRO_iReplayExecutions;
        protected internal int PRO_iReplayExecutionsGood;
        protected internal int PRO_iReplayExecutionsBad;
        protected internal int PRO_iReplayHistoricalOrders;
        protected internal int PRO_iReplayHistoricalOrdersGood;
        protected internal int PRO_iReplayHistoricalOrdersBad;
        protected internal int PRO_iReplayOpenOrders;
        protected internal int PRO_iReplayOpenOrdersGood;
        protected internal int PRO_iReplayOpenOrdersBad;
        protected internal int PRO_iReplayPnl;
        protected internal int PRO_iReplayPnlGood;
        protected internal int PRO_iReplayPnlBad;
        protected internal int PRO_iReplayQuotes;
        protected internal int PRO_iReplayQuotesGood;
        protected internal int PRO_iReplayQuotesBad;
        protected internal int PRO_iReplaySingleOrder;
        protected internal int PRO_iReplaySingleOrderGood;
        protected internal int PRO_iReplaySingleOrderBad;
        protected internal int PRO_iSendLimitOrder;
        protected internal int PRO_iSendLimitOrderGood;
        protected internal int PRO_iSendLimitOrderBad;
        protected internal int PRO_iSendMarketOrder;
        protected internal int PRO_iSendMarketOrderGood;
        protected internal int PRO_iSendMarketOrderBad;
        protected internal int PRO_iSendOcaList;
        protected internal int PRO_iSendOcaListGood;
        protected internal int PRO_iSendOcaListBad;
        protected internal int PRO_iSendOrderList;
        protected internal int PRO_iSendOrderListGood;
        protected internal int PRO_iSendOrderListBad;
        protected internal int PRO_iSendStopLimitOrder;
        protected internal int PRO_iSendStopLimitOrderGood;
        protected internal int PRO_iSendStopLimitOrderBad;
        protected internal int PRO_iSendStopMarketOrder;
        protected internal int PRO_iSendStopMarketOrderGood;
        protected internal int PRO_iSendStopMarketOrderBad;
        protected internal int PRO_iSubmitQuoteList;
        protected internal int PRO_iSubmitQuoteListGood;
        protected internal int PRO_iSubmitQuoteListBad;
        protected internal int PRO_iSubscribeAutoLiquidate;
        protected internal int PRO_iSubscribeAutoLiquidateGood;
        protected internal int PRO_iSubscribeAutoLiquidateBad;
        protected internal int PRO_iSubscribeEasyToBorrow;
        protected internal int PRO_iSubscribeEasyToBorrowGood;
        protected internal int PRO_iSubscribeEasyToBorrowBad;
        protected internal int PRO_iSubscribeOrder;
        protected internal int PRO_iSubscribeOrderGood;
        protected internal int PRO_iSubscribeOrderBad;
        protected internal int PRO_iSubscribePnl;
        protected internal int PRO_iSubscribePnlGood;
        protected internal int PRO_iSubscribePnlBad;
        protected internal int PRO_iSubscribeTradeRoute;
        protected internal int PRO_iSubscribeTradeRouteGood;
        protected internal int PRO_iSubscribeTradeRouteBad;
        protected internal int PRO_iUnsubscribeAutoLiquidate;
        protected internal int PRO_iUnsubscribeAutoLiquidateGood;
        protected internal int PRO_iUnsubscribeAutoLiquidateBad;
        protected internal int PRO_iUnsubscribeEasyToBorrow;
        protected internal int PRO_iUnsubscribeEasyToBorrowGood;
        protected internal int PRO_iUnsubscribeEasyToBorrowBad;
        protected internal int PRO_iUnsubscribeOrder;
        protected internal int PRO_iUnsubscribeOrderGood;
        protected internal int PRO_iUnsubscribeOrderBad;
        protected internal int PRO_iUnsubscribePnl;
        protected internal int PRO_iUnsubscribePnlGood;
        protected internal int PRO_iUnsubscribePnlBad;
        protected internal int PRO_iUnsubscribeTradeRoute;
        protected internal int PRO_iUnsubscribeTradeRouteGood;
        protected internal int PRO_iUnsubscribeTradeRouteBad;
        protected internal int PRO_iModifyBracketTier;
        protected internal int PRO_iModifyBracketTierGood;
        protected internal int PRO_iModifyBracketTierBad;
        protected internal int PRO_iReplayBrackets;
        protected internal int PRO_iReplayBracketsGood;
        protected internal int PRO_iReplayBracketsBad;
        /// <summary>
        /// SendBracketOrder is declared here among the bracket triples, but both reports print it
        /// at the head of the send group. A search by row position will not find it next to the
        /// other bracket counters.
        /// </summary>
        protected internal int PRO_iSendBracketOrder;
        protected internal int PRO_iSendBracketOrderGood;
        protected internal int PRO_iSendBracketOrderBad;
        protected internal int PRO_iSubscribeBracket;
        protected internal int PRO_iSubscribeBracketGood;
        protected internal int PRO_iSubscribeBracketBad;
        protected internal int PRO_iUnsubscribeBracket;
        protected internal int PRO_iUnsubscribeBracketGood;
        protected internal int PRO_iUnsubscribeBracketBad;
        protected internal int PRO_iSubscribeBar;
        protected internal int PRO_iSubscribeBarGood;
        protected internal int PRO_iSubscribeBarBad;
        protected internal int PRO_iUnsubscribeBar;
        protected internal int PRO_iUnsubscribeBarGood;
        protected internal int PRO_iUnsubscribeBarBad;
        protected internal int PRO_iReplayBars;
        protected internal int PRO_iReplayBarsGood;
        protected internal int PRO_iReplayBarsBad;
        /// <summary>
        /// The repository and agreement triples feed the group printed just before the environment
        /// rows in both reports. reset zeroes them in the last block of assignments, just before
        /// the window timestamp.
        /// </summary>
        protected internal int PRO_iLoginRepository;
        protected internal int PRO_iLoginRepositoryGood;
        protected internal int PRO_iLoginRepositoryBad;
        protected internal int PRO_iLogoutRepository;
        protected internal int PRO_iLogoutRepositoryGood;
        protected internal int PRO_iLogoutRepositoryBad;
        protected internal int PRO_iListAgreements;
        protected internal int PRO_iListAgreementsGood;
        protected internal int PRO_iListAgreementsBad;
        protected internal int PRO_iListEnvironments;
        protected internal int PRO_iListEnvironmentsGood;
        protected internal int PRO_iListEnvironmentsBad;
        protected internal int PRO_iGetEnvironment;
        protected internal int PRO_iGetEnvironmentGood;
        protected internal int PRO_iGetEnvironmentBad;
        protected internal int PRO_iSetEnvironmentVariable;
        protected internal int PRO_iSetEnvironmentVariableGood;
        protected internal int PRO_iSetEnvironmentVariableBad;
        /// <summary>
        /// The last declared triple. Both reports print it as their final row, and reset zeroes it
        /// as the last counter before PRO_oDt is stamped.
        /// </summary>
        protected internal int PRO_iUnsetEnvironmentVariable;
        protected internal int PRO_iUnsetEnvironmentVariableGood;
        protected internal int PRO_iUnsetEnvironmentVariableBad;






    }
    }
