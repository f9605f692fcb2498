/*
 * Counts callback traffic in triples of total, good and bad, and turns those counts into two
 * fixed-width text reports. Construction runs reset, which zeroes the counter triples it lists and
 * stamps PRO_oDt with the local time. The class itself never increments a counter: the counts grow
 * through direct writes to the protected internal fields. display appends the raw counts to a
 * StringBuilder the caller supplies, while displayRates divides each count by the seconds elapsed
 * since PRO_oDt. Because reset restarts both the counts and the clock, a rate report describes
 * only the traffic since the latest reset.
 */
using System;
using System.Globalization;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.rapi
{
	/// <summary>
	/// Each counter is a plain int, grouped as X, XGood and XBad. The class treats the three as
	/// separate numbers: nothing here checks that good plus bad equals total, so any mismatch in
	/// the output comes from how the fields were written. Adding a new kind of callback means a
	/// triple of fields, lines in reset, and a row in each report that should show it. Place the
	/// row where it belongs in the printed output, not where the field is declared, because the
	/// print order differs from the declaration order.
	/// </summary>
	internal class RCallbackMeters
	{
		/// <summary>
		/// Start of the current rate window, in local time from DateTime.Now. In this class only
		/// reset writes it, and displayRates reads it for both the printed start time and the
		/// elapsed seconds. Changing it without zeroing the counts would make the rates divide old
		/// counts by a new, shorter span and overstate them.
		/// </summary>
		protected internal DateTime PRO_oDt;

		/// <summary>
		/// Alert heads both reports in a group of its own, followed by a blank line. As in every
		/// triple, the unsuffixed field holds the total, with the Good and Bad fields next to it.
		/// </summary>
		protected internal int PRO_iAlert;
		protected internal int PRO_iAlertGood;
		protected internal int PRO_iAlertBad;

		/// <summary>
		/// Printed in its own group directly after Alert in both reports, again set off by blank
		/// lines.
		/// </summary>
		protected internal int PRO_iAggregator;
		protected internal int PRO_iAggregatorGood;
		protected internal int PRO_iAggregatorBad;

		/// <summary>
		/// Printed under the label "UserProfile" in its own group after Aggregator, closing the
		/// three single-row groups that open each report.
		/// </summary>
		protected internal int PRO_iUserProfile;
		protected internal int PRO_iUserProfileGood;
		protected internal int PRO_iUserProfileBad;

		/// <summary>
		/// From here through VolumeAtPrice, the rows that the reports print for these triples form
		/// the market-data block: one run with no blank lines between rows. The printed order
		/// differs from the declaration order; Bid Quote, for instance, comes right after Aux Ref
		/// Data and before the Best rows. Find a row by its label rather than by its neighbours
		/// here.
		/// </summary>
		protected internal int PRO_iAskQuote;
		protected internal int PRO_iAskQuoteGood;
		protected internal int PRO_iAskQuoteBad;

		protected internal int PRO_iAuxRefData;
		protected internal int PRO_iAuxRefDataGood;
		protected internal int PRO_iAuxRefDataBad;

		protected internal int PRO_iBestAskQuote;
		protected internal int PRO_iBestAskQuoteGood;
		protected internal int PRO_iBestAskQuoteBad;

		protected internal int PRO_iBestBidAskQuote;
		protected internal int PRO_iBestBidAskQuoteGood;
		protected internal int PRO_iBestBidAskQuoteBad;

		protected internal int PRO_iBestBidQuote;
		protected internal int PRO_iBestBidQuoteGood;
		protected internal int PRO_iBestBidQuoteBad;

		protected internal int PRO_iBidQuote;
		protected internal int PRO_iBidQuoteGood;
		protected internal int PRO_iBidQuoteBad;

		/// <summary>
		/// display labels this triple "Binary Contract", without the word List. A text search for
		/// the printed label therefore will not lead back to this field name.
		/// </summary>
		protected internal int PRO_iBinaryContractList;
		protected internal int PRO_iBinaryContractListGood;
		protected internal int PRO_iBinaryContractListBad;

		protected internal int PRO_iCloseMidPrice;
		protected internal int PRO_iCloseMidPriceGood;
		protected internal int PRO_iCloseMidPriceBad;

		protected internal int PRO_iClosePrice;
		protected internal int PRO_iClosePriceGood;
		protected internal int PRO_iClosePriceBad;

		protected internal int PRO_iClosingIndicator;
		protected internal int PRO_iClosingIndicatorGood;
		protected internal int PRO_iClosingIndicatorBad;

		protected internal int PRO_iEndQuote;
		protected internal int PRO_iEndQuoteGood;
		protected internal int PRO_iEndQuoteBad;

		/// <summary>
		/// Declared after EndQuote, but display prints it between High Price Limit and Instrument
		/// Search, under the label "Instrument By Underlying".
		/// </summary>
		protected internal int PRO_iInstrumentByUnderlying;
		protected internal int PRO_iInstrumentByUnderlyingGood;
		protected internal int PRO_iInstrumentByUnderlyingBad;

		protected internal int PRO_iEquityOptionStrategyList;
		protected internal int PRO_iEquityOptionStrategyListGood;
		protected internal int PRO_iEquityOptionStrategyListBad;

		protected internal int PRO_iHighPrice;
		protected internal int PRO_iHighPriceGood;
		protected internal int PRO_iHighPriceBad;

		protected internal int PRO_iHighBidPrice;
		protected internal int PRO_iHighBidPriceGood;
		protected internal int PRO_iHighBidPriceBad;

		protected internal int PRO_iHighPriceLimit;
		protected internal int PRO_iHighPriceLimitGood;
		protected internal int PRO_iHighPriceLimitBad;

		protected internal int PRO_iInstrumentSearch;
		protected internal int PRO_iInstrumentSearchGood;
		protected internal int PRO_iInstrumentSearchBad;

		protected internal int PRO_iLimitOrderBook;
		protected internal int PRO_iLimitOrderBookGood;
		protected internal int PRO_iLimitOrderBookBad;

		protected internal int PRO_iLowPrice;
		protected internal int PRO_iLowPriceGood;
		protected internal int PRO_iLowPriceBad;

		protected internal int PRO_iLowAskPrice;
		protected internal int PRO_iLowAskPriceGood;
		protected internal int PRO_iLowAskPriceBad;

		protected internal int PRO_iLowPriceLimit;
		protected internal int PRO_iLowPriceLimitGood;
		protected internal int PRO_iLowPriceLimitBad;

		protected internal int PRO_iMarketMode;
		protected internal int PRO_iMarketModeGood;
		protected internal int PRO_iMarketModeBad;

		protected internal int PRO_iMidPrice;
		protected internal int PRO_iMidPriceGood;
		protected internal int PRO_iMidPriceBad;

		/// <summary>
		/// display prints this triple as "Open Interest", between Mid Price and Open Price.
		/// </summary>
		protected internal int PRO_iOpenInterest;
		protected internal int PRO_iOpenInterestGood;
		protected internal int PRO_iOpenInterestBad;

		protected internal int PRO_iOpenPrice;
		protected internal int PRO_iOpenPriceGood;
		protected internal int PRO_iOpenPriceBad;

		protected internal int PRO_iOpeningIndicator;
		protected internal int PRO_iOpeningIndicatorGood;
		protected internal int PRO_iOpeningIndicatorBad;

		protected internal int PRO_iOptionList;
		protected internal int PRO_iOptionListGood;
		protected internal int PRO_iOptionListBad;

		protected internal int PRO_iPriceUpdate;
		protected internal int PRO_iPriceUpdateGood;
		protected internal int PRO_iPriceUpdateBad;

		protected internal int PRO_iProjectedSettlementPrice;
		protected internal int PRO_iProjectedSettlementPriceGood;
		protected internal int PRO_iProjectedSettlementPriceBad;

		protected internal int PRO_iRefData;
		protected internal int PRO_iRefDataGood;
		protected internal int PRO_iRefDataBad;

		protected internal int PRO_iSettlementPrice;
		protected internal int PRO_iSettlementPriceGood;
		protected internal int PRO_iSettlementPriceBad;

		protected internal int PRO_iStrategy;
		protected internal int PRO_iStrategyGood;
		protected internal int PRO_iStrategyBad;

		protected internal int PRO_iStrategyList;
		protected internal int PRO_iStrategyListGood;
		protected internal int PRO_iStrategyListBad;

		protected internal int PRO_iTradeCondition;
		protected internal int PRO_iTradeConditionGood;
		protected internal int PRO_iTradeConditionBad;

		protected internal int PRO_iTradePrint;
		protected internal int PRO_iTradePrintGood;
		protected internal int PRO_iTradePrintBad;

		protected internal int PRO_iTradeReplay;
		protected internal int PRO_iTradeReplayGood;
		protected internal int PRO_iTradeReplayBad;

		protected internal int PRO_iTradeVolume;
		protected internal int PRO_iTradeVolumeGood;
		protected internal int PRO_iTradeVolumeBad;

		protected internal int PRO_iVolumeAtPrice;
		protected internal int PRO_iVolumeAtPriceGood;
		protected internal int PRO_iVolumeAtPriceBad;

		/// <summary>
		/// Dbo and DboBookRebuild form a two-row group that both reports print straight after the
		/// market-data block. The first row is labelled "Dbo Info" rather than by the field name.
		/// </summary>
		protected internal int PRO_iDbo;
		protected internal int PRO_iDboGood;
		protected internal int PRO_iDboBad;

		protected internal int PRO_iDboBookRebuild;
		protected internal int PRO_iDboBookRebuildGood;
		protected internal int PRO_iDboBookRebuildBad;

		protected internal int PRO_iBar;
		protected internal int PRO_iBarGood;
		protected internal int PRO_iBarBad;

		protected internal int PRO_iBarReplay;
		protected internal int PRO_iBarReplayGood;
		protected internal int PRO_iBarReplayBad;

		/// <summary>
		/// The three bracket triples are printed together as one group, directly after User Defined
		/// Spread Create, in both reports.
		/// </summary>
		protected internal int PRO_iBracketReplay;
		protected internal int PRO_iBracketReplayGood;
		protected internal int PRO_iBracketReplayBad;

		protected internal int PRO_iBracketTierModify;
		protected internal int PRO_iBracketTierModifyGood;
		protected internal int PRO_iBracketTierModifyBad;

		protected internal int PRO_iBracketUpdate;
		protected internal int PRO_iBracketUpdateGood;
		protected internal int PRO_iBracketUpdateBad;

		/// <summary>
		/// From AccountList onward the triples make up the account and order block. Both reports
		/// print it after two blank lines, and in both reports Trade Route and Trade Route List
		/// close the block.
		/// </summary>
		protected internal int PRO_iAccountList;
		protected internal int PRO_iAccountListGood;
		protected internal int PRO_iAccountListBad;

		protected internal int PRO_iAccountUpdate;
		protected internal int PRO_iAccountUpdateGood;
		protected internal int PRO_iAccountUpdateBad;

		protected internal int PRO_iPasswordChange;
		protected internal int PRO_iPasswordChangeGood;
		protected internal int PRO_iPasswordChangeBad;

		protected internal int PRO_iAutoLiquidate;
		protected internal int PRO_iAutoLiquidateGood;
		protected internal int PRO_iAutoLiquidateBad;

		protected internal int PRO_iEasyToBorrow;
		protected internal int PRO_iEasyToBorrowGood;
		protected internal int PRO_iEasyToBorrowBad;

		protected internal int PRO_iEasyToBorrowList;
		protected internal int PRO_iEasyToBorrowListGood;
		protected internal int PRO_iEasyToBorrowListBad;

		protected internal int PRO_iExchangeList;
		protected internal int PRO_iExchangeListGood;
		protected internal int PRO_iExchangeListBad;

		protected internal int PRO_iExecutionReplay;
		protected internal int PRO_iExecutionReplayGood;
		protected internal int PRO_iExecutionReplayBad;

		protected internal int PRO_iPositionExit;
		protected internal int PRO_iPositionExitGood;
		protected internal int PRO_iPositionExitBad;

		protected internal int PRO_iProductRmsList;
		protected internal int PRO_iProductRmsListGood;
		protected internal int PRO_iProductRmsListBad;

		protected internal int PRO_iLineUpdate;
		protected internal int PRO_iLineUpdateGood;
		protected internal int PRO_iLineUpdateBad;

		protected internal int PRO_iOpenOrderReplay;
		protected internal int PRO_iOpenOrderReplayGood;
		protected internal int PRO_iOpenOrderReplayBad;

		protected internal int PRO_iOrderHistoryDates;
		protected internal int PRO_iOrderHistoryDatesGood;
		protected internal int PRO_iOrderHistoryDatesBad;

		protected internal int PRO_iOrderReplay;
		protected internal int PRO_iOrderReplayGood;
		protected internal int PRO_iOrderReplayBad;

		/// <summary>
		/// display prints Pnl Update alone between blank lines. displayRates pairs it with Pnl
		/// Replay in one group.
		/// </summary>
		protected internal int PRO_iPnlUpdate;
		protected internal int PRO_iPnlUpdateGood;
		protected internal int PRO_iPnlUpdateBad;

		/// <summary>
		/// display prints Pnl Replay inside the account block, between Order Replay and Position
		/// Exit. displayRates moves it next to Pnl Update, so the two reports do not list rows in
		/// the same order.
		/// </summary>
		protected internal int PRO_iPnlReplay;
		protected internal int PRO_iPnlReplayGood;
		protected internal int PRO_iPnlReplayBad;

		/// <summary>
		/// Quote Info, Quote Replay and Quote Report are printed as one group after Sod Update,
		/// although they are declared among the account triples.
		/// </summary>
		protected internal int PRO_iQuoteInfo;
		protected internal int PRO_iQuoteInfoGood;
		protected internal int PRO_iQuoteInfoBad;

		protected internal int PRO_iQuoteReplay;
		protected internal int PRO_iQuoteReplayGood;
		protected internal int PRO_iQuoteReplayBad;

		protected internal int PRO_iQuoteReport;
		protected internal int PRO_iQuoteReportGood;
		protected internal int PRO_iQuoteReportBad;

		protected internal int PRO_iSingleOrderReplay;
		protected internal int PRO_iSingleOrderReplayGood;
		protected internal int PRO_iSingleOrderReplayBad;

		protected internal int PRO_iTradeRoute;
		protected internal int PRO_iTradeRouteGood;
		protected internal int PRO_iTradeRouteBad;

		protected internal int PRO_iTradeRouteList;
		protected internal int PRO_iTradeRouteListGood;
		protected internal int PRO_iTradeRouteListBad;

		protected internal int PRO_iUserDefinedSpreadCreate;
		protected internal int PRO_iUserDefinedSpreadCreateGood;
		protected internal int PRO_iUserDefinedSpreadCreateBad;

		/// <summary>
		/// The report triples from BustReport through OtherReport are printed as one block without
		/// blank lines in both reports. Trigger Report comes before Trigger Pulled Report in the
		/// output, the reverse of their declaration order.
		/// </summary>
		protected internal int PRO_iBustReport;
		protected internal int PRO_iBustReportGood;
		protected internal int PRO_iBustReportBad;

		protected internal int PRO_iCancelReport;
		protected internal int PRO_iCancelReportGood;
		protected internal int PRO_iCancelReportBad;

		protected internal int PRO_iFailureReport;
		protected internal int PRO_iFailureReportGood;
		protected internal int PRO_iFailureReportBad;

		protected internal int PRO_iFillReport;
		protected internal int PRO_iFillReportGood;
		protected internal int PRO_iFillReportBad;

		protected internal int PRO_iModifyReport;
		protected internal int PRO_iModifyReportGood;
		protected internal int PRO_iModifyReportBad;

		protected internal int PRO_iNotCancelledReport;
		protected internal int PRO_iNotCancelledReportGood;
		protected internal int PRO_iNotCancelledReportBad;

		protected internal int PRO_iNotModifiedReport;
		protected internal int PRO_iNotModifiedReportGood;
		protected internal int PRO_iNotModifiedReportBad;

		protected internal int PRO_iRejectReport;
		protected internal int PRO_iRejectReportGood;
		protected internal int PRO_iRejectReportBad;

		protected internal int PRO_iStatusReport;
		protected internal int PRO_iStatusReportGood;
		protected internal int PRO_iStatusReportBad;

		protected internal int PRO_iTradeCorrectReport;
		protected internal int PRO_iTradeCorrectReportGood;
		protected internal int PRO_iTradeCorrectReportBad;

		protected internal int PRO_iTriggerPulledReport;
		protected internal int PRO_iTriggerPulledReportGood;
		protected internal int PRO_iTriggerPulledReportBad;

		protected internal int PRO_iTriggerReport;
		protected internal int PRO_iTriggerReportGood;
		protected internal int PRO_iTriggerReportBad;

		protected internal int PRO_iOtherReport;
		protected internal int PRO_iOtherReportGood;
		protected internal int PRO_iOtherReportBad;

		/// <summary>
		/// Printed alone, between the report block and the Quote group, in both reports.
		/// </summary>
		protected internal int PRO_iSodUpdate;
		protected internal int PRO_iSodUpdateGood;
		protected internal int PRO_iSodUpdateBad;

		/// <summary>
		/// Agreement List gets a group of its own, set off by blank lines, near the end of both
		/// reports.
		/// </summary>
		protected internal int PRO_iAgreementList;
		protected internal int PRO_iAgreementListGood;
		protected internal int PRO_iAgreementListBad;

		/// <summary>
		/// Environment List and Environment are the last two rows of both reports. Neither method
		/// appends anything after the Environment row, so another report chained into the same
		/// buffer starts right after that row's "\n".
		/// </summary>
		protected internal int PRO_iEnvironmentList;
		protected internal int PRO_iEnvironmentListGood;
		protected internal int PRO_iEnvironmentListBad;

		protected internal int PRO_iEnvironment;
		protected internal int PRO_iEnvironmentGood;
		protected internal int PRO_iEnvironmentBad;

		/// <summary>
		/// The int counters already start at zero, so the reset call matters mainly for PRO_oDt.
		/// Left at its default, DateTime.MinValue, the elapsed time in displayRates would be tens
		/// of billions of seconds, and counts of any realistic size would round to 0.00.
		/// </summary>
		public RCallbackMeters()
		{
			reset();
		}

		/// <summary>
		/// Appends a title, a column header and one row per printed counter. Each row is a
		/// 35-character label area followed by total, good and bad, right-aligned in 10-character
		/// columns separated by single spaces: 67 characters before the line break. Groups are
		/// separated by empty lines. The fields are read directly as each row is formatted, so the
		/// rows are not one snapshot taken at a single instant.
		/// </summary>
		public void display(StringBuilder sb)
		{
			// Passed through AppendFormat although it has no placeholders. Any literal brace added
			// to this title must be doubled ("{{" or "}}"), or the call throws a FormatException.
			// Rows end with a literal "\n", while AppendLine adds Environment.NewLine, which is
			// "\r\n" on Windows, so the text can mix both line endings.
			sb.AppendFormat("                RCallback Meters : \n");

			// The leading spaces match the 35-character label area of the rows below, and
			// PadLeft(10) right-aligns each heading over its column. For example, "total" becomes
			// five spaces followed by "total".
			sb.AppendFormat("                                   {0} {1} {2}\n", "total".PadLeft(10), "good".PadLeft(10),
				"bad".PadLeft(10));

			// Each label is right-aligned by hand so that leading spaces plus label make 32
			// characters, which puts " : " in the same column on every row; "Alert" has 5 letters
			// and 27 spaces. A count of 1234 becomes "      1234". PadLeft never truncates, so a
			// value wider than 10 characters, such as -2147483648 (11), would push the good and
			// bad columns one place right.
			sb.AppendFormat("                           Alert : {0} {1} {2}\n", PRO_iAlert.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAlertGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iAlertBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// AppendLine with no argument adds only a line terminator, giving an empty line
			// between the Alert group and the Aggregator group.
			sb.AppendLine();

			// "Aggregator" is 10 letters, so 22 spaces precede it; the label grows by 5 letters
			// over "Alert", and the padding shrinks by the same 5 to keep the colon aligned.
			sb.AppendFormat("                      Aggregator : {0} {1} {2}\n", PRO_iAggregator.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAggregatorGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iAggregatorBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// This row's arguments span three source lines, but the output is laid out exactly
			// like the rows above.
			sb.AppendFormat("                     UserProfile : {0} {1} {2}\n", PRO_iUserProfile.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iUserProfileGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iUserProfileBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// The market-data block starts here and runs without empty lines to Volume At Price. A
			// new row inside it must keep the same 32-character label padding to stay under the
			// header.
			sb.AppendFormat("                       Ask Quote : {0} {1} {2}\n", PRO_iAskQuote.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAskQuoteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iAskQuoteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Aux Ref Data" is 12 characters, so 20 spaces precede it.
			sb.AppendFormat("                    Aux Ref Data : {0} {1} {2}\n", PRO_iAuxRefData.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAuxRefDataGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAuxRefDataBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Bid Quote is printed directly after Aux Ref Data and before the Best rows;
			// displayRates uses the same order for these rows.
			sb.AppendFormat("                       Bid Quote : {0} {1} {2}\n", PRO_iBidQuote.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBidQuoteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iBidQuoteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  Best Ask Quote : {0} {1} {2}\n", PRO_iBestAskQuote.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBestAskQuoteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBestAskQuoteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// "Best Bid Ask Quote" is 18 characters, so 14 spaces precede it and the colon stays
			// in line.
			sb.AppendFormat("              Best Bid Ask Quote : {0} {1} {2}\n",
				PRO_iBestBidAskQuote.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iBestBidAskQuoteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBestBidAskQuoteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                  Best Bid Quote : {0} {1} {2}\n", PRO_iBestBidQuote.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBestBidQuoteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBestBidQuoteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// The label "Binary Contract" reads the three BinaryContractList fields.
			sb.AppendFormat("                 Binary Contract : {0} {1} {2}\n",
				PRO_iBinaryContractList.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iBinaryContractListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBinaryContractListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                 Close Mid Price : {0} {1} {2}\n", PRO_iCloseMidPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iCloseMidPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iCloseMidPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Each value is formatted with ToString(InvariantCulture) before padding, so the
			// column width is set by PadLeft, not by a width in the format string.
			sb.AppendFormat("                     Close Price : {0} {1} {2}\n", PRO_iClosePrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iClosePriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iClosePriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("               Closing Indicator : {0} {1} {2}\n",
				PRO_iClosingIndicator.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iClosingIndicatorGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iClosingIndicatorBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Equity Option Strategy List" is 27 characters, so only 5 spaces precede it. A label
			// longer than 32 characters would push that row's numbers out of line with the header.
			sb.AppendFormat("     Equity Option Strategy List : {0} {1} {2}\n",
				PRO_iEquityOptionStrategyList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEquityOptionStrategyListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEquityOptionStrategyListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// In the output, High Price is followed by High Bid Price and then High Price Limit,
			// matching the declaration order of those three triples.
			sb.AppendFormat("                      High Price : {0} {1} {2}\n", PRO_iHighPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iHighPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iHighPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  High Bid Price : {0} {1} {2}\n", PRO_iHighBidPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iHighBidPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iHighBidPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                High Price Limit : {0} {1} {2}\n", PRO_iHighPriceLimit.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iHighPriceLimitGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iHighPriceLimitBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Instrument By Underlying" is 24 characters with 8 leading spaces, which again makes
			// 32.
			sb.AppendFormat("        Instrument By Underlying : {0} {1} {2}\n",
				PRO_iInstrumentByUnderlying.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iInstrumentByUnderlyingGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iInstrumentByUnderlyingBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("               Instrument Search : {0} {1} {2}\n", PRO_iInstrumentSearch.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iInstrumentSearchGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iInstrumentSearchBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Limit Order Book rows print the three counts exactly as held; display applies no
			// scaling or division.
			sb.AppendFormat("                Limit Order Book : {0} {1} {2}\n", PRO_iLimitOrderBook.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLimitOrderBookGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLimitOrderBookBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                       Low Price : {0} {1} {2}\n", PRO_iLowPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLowPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iLowPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                   Low Ask Price : {0} {1} {2}\n", PRO_iLowAskPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLowAskPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLowAskPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                 Low Price Limit : {0} {1} {2}\n", PRO_iLowPriceLimit.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLowPriceLimitGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLowPriceLimitBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Market Mode sits between Low Price Limit and Mid Price in the output, as in the
			// declarations.
			sb.AppendFormat("                     Market Mode : {0} {1} {2}\n", PRO_iMarketMode.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iMarketModeGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iMarketModeBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                       Mid Price : {0} {1} {2}\n", PRO_iMidPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iMidPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iMidPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Printed between Mid Price and Open Price, following the declaration order.
			sb.AppendFormat("                   Open Interest : {0} {1} {2}\n", PRO_iOpenInterest.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpenInterestGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpenInterestBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                      Open Price : {0} {1} {2}\n", PRO_iOpenPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpenPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iOpenPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("               Opening Indicator : {0} {1} {2}\n", PRO_iOpeningIndicator.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpeningIndicatorGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpeningIndicatorBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                     Option List : {0} {1} {2}\n", PRO_iOptionList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOptionListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iOptionListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                    Price Update : {0} {1} {2}\n", PRO_iPriceUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPriceUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iPriceUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Projected Settlement Price" is 26 characters with 6 leading spaces, 32 in total.
			sb.AppendFormat("      Projected Settlement Price : {0} {1} {2}\n",
				PRO_iProjectedSettlementPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iProjectedSettlementPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iProjectedSettlementPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                        Ref Data : {0} {1} {2}\n", PRO_iRefData.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iRefDataGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iRefDataBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                Settlement Price : {0} {1} {2}\n", PRO_iSettlementPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iSettlementPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iSettlementPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Strategy and Strategy List are printed on adjacent rows, each with its own triple of
			// counts.
			sb.AppendFormat("                        Strategy : {0} {1} {2}\n", PRO_iStrategy.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iStrategyGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iStrategyBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                   Strategy List : {0} {1} {2}\n", PRO_iStrategyList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iStrategyListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iStrategyListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                 Trade Condition : {0} {1} {2}\n", PRO_iTradeCondition.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeConditionGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeConditionBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Trade Print, Trade Replay and Trade Volume follow one another here, as in the
			// declarations.
			sb.AppendFormat("                     Trade Print : {0} {1} {2}\n", PRO_iTradePrint.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradePrintGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iTradePrintBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                    Trade Replay : {0} {1} {2}\n", PRO_iTradeReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iTradeReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                    Trade Volume : {0} {1} {2}\n", PRO_iTradeVolume.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeVolumeGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iTradeVolumeBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Volume At Price is the last row of the market-data block.
			sb.AppendFormat("                 Volume At Price : {0} {1} {2}\n", PRO_iVolumeAtPrice.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iVolumeAtPriceGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iVolumeAtPriceBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Closes the market-data block with one empty line before the Dbo group.
			sb.AppendLine();

			// The label reads "Dbo Info", while the fields are PRO_iDbo, PRO_iDboGood and
			// PRO_iDboBad.
			sb.AppendFormat("                        Dbo Info : {0} {1} {2}\n", PRO_iDbo.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iDboGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iDboBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                Dbo Book Rebuild : {0} {1} {2}\n", PRO_iDboBookRebuild.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iDboBookRebuildGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iDboBookRebuildBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Two consecutive AppendLine calls leave two empty lines before the account block, a
			// wider gap than anywhere else in the report.
			sb.AppendLine();
			sb.AppendLine();

			// The account and order block starts here. Unlike displayRates, display prints Easy To
			// Borrow before Exchange List.
			sb.AppendFormat("                    Account List : {0} {1} {2}\n", PRO_iAccountList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAccountListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iAccountListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  Account Update : {0} {1} {2}\n", PRO_iAccountUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAccountUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAccountUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                 Password Change : {0} {1} {2}\n", PRO_iPasswordChange.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPasswordChangeGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPasswordChangeBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  Auto Liquidate : {0} {1} {2}\n", PRO_iAutoLiquidate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAutoLiquidateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAutoLiquidateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  Easy To Borrow : {0} {1} {2}\n", PRO_iEasyToBorrow.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEasyToBorrowGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEasyToBorrowBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Easy To Borrow List" is 19 characters, so 13 spaces precede it.
			sb.AppendFormat("             Easy To Borrow List : {0} {1} {2}\n",
				PRO_iEasyToBorrowList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEasyToBorrowListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEasyToBorrowListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                   Exchange List : {0} {1} {2}\n", PRO_iExchangeList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iExchangeListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iExchangeListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                Execution Replay : {0} {1} {2}\n", PRO_iExecutionReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iExecutionReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iExecutionReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("               Open Order Replay : {0} {1} {2}\n", PRO_iOpenOrderReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpenOrderReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOpenOrderReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// "Order History Dates" is 19 characters, so 13 spaces precede it.
			sb.AppendFormat("             Order History Dates : {0} {1} {2}\n",
				PRO_iOrderHistoryDates.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOrderHistoryDatesGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOrderHistoryDatesBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                    Order Replay : {0} {1} {2}\n", PRO_iOrderReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOrderReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iOrderReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			// Pnl Replay is placed inside the account block here, whereas displayRates groups it
			// with Pnl Update further down.
			sb.AppendFormat("                      Pnl Replay : {0} {1} {2}\n", PRO_iPnlReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPnlReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iPnlReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                   Position Exit : {0} {1} {2}\n", PRO_iPositionExit.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPositionExitGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPositionExitBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("             Single Order Replay : {0} {1} {2}\n",
				PRO_iSingleOrderReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iSingleOrderReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iSingleOrderReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Trade Route follows Single Order Replay with no empty line in this report;
			// displayRates inserts one before Trade Route.
			sb.AppendFormat("                     Trade Route : {0} {1} {2}\n", PRO_iTradeRoute.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeRouteGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iTradeRouteBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                Trade Route List : {0} {1} {2}\n", PRO_iTradeRouteList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeRouteListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeRouteListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Ends the account block; User Defined Spread Create follows as a single-row group.
			sb.AppendLine();

			// "User Defined Spread Create" is 26 characters with 6 leading spaces, keeping the
			// 32-column rule.
			sb.AppendFormat("      User Defined Spread Create : {0} {1} {2}\n",
				PRO_iUserDefinedSpreadCreate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iUserDefinedSpreadCreateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iUserDefinedSpreadCreateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// The bracket group prints Bracket Replay, Bracket Tier Modify and Bracket Update, in
			// their declaration order.
			sb.AppendFormat("                  Bracket Replay : {0} {1} {2}\n", PRO_iBracketReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("             Bracket Tier Modify : {0} {1} {2}\n",
				PRO_iBracketTierModify.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketTierModifyGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketTierModifyBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                  Bracket Update : {0} {1} {2}\n", PRO_iBracketUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBracketUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// Pnl Update is printed alone between empty lines in this report.
			sb.AppendFormat("                      Pnl Update : {0} {1} {2}\n", PRO_iPnlUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iPnlUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iPnlUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// Line Update is printed alone between empty lines.
			sb.AppendFormat("                     Line Update : {0} {1} {2}\n", PRO_iLineUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iLineUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iLineUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// The report block starts here and runs without empty lines to Other Report.
			sb.AppendFormat("                     Bust Report : {0} {1} {2}\n", PRO_iBustReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iBustReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iBustReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                   Cancel Report : {0} {1} {2}\n", PRO_iCancelReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iCancelReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iCancelReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                  Failure Report : {0} {1} {2}\n", PRO_iFailureReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iFailureReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iFailureReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                     Fill Report : {0} {1} {2}\n", PRO_iFillReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iFillReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iFillReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                   Modify Report : {0} {1} {2}\n", PRO_iModifyReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iModifyReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iModifyReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// "Not Cancelled Report" is 20 characters with 12 leading spaces, 32 in total.
			sb.AppendFormat("            Not Cancelled Report : {0} {1} {2}\n",
				PRO_iNotCancelledReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iNotCancelledReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iNotCancelledReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// "Not Modified Report" is 19 characters, so 13 spaces precede it.
			sb.AppendFormat("             Not Modified Report : {0} {1} {2}\n",
				PRO_iNotModifiedReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iNotModifiedReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iNotModifiedReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                   Reject Report : {0} {1} {2}\n", PRO_iRejectReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iRejectReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iRejectReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                   Status Report : {0} {1} {2}\n", PRO_iStatusReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iStatusReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iStatusReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("            Trade Correct Report : {0} {1} {2}\n",
				PRO_iTradeCorrectReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeCorrectReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTradeCorrectReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Trigger Report is printed before Trigger Pulled Report, the reverse of how the
			// fields are declared.
			sb.AppendFormat("                  Trigger Report : {0} {1} {2}\n", PRO_iTriggerReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTriggerReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iTriggerReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("           Trigger Pulled Report : {0} {1} {2}\n",
				PRO_iTriggerPulledReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTriggerPulledReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iTriggerPulledReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			// Other Report closes the report block.
			sb.AppendFormat("                    Other Report : {0} {1} {2}\n", PRO_iOtherReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iOtherReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iOtherReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// Sod Update is printed alone between empty lines.
			sb.AppendFormat("                      Sod Update : {0} {1} {2}\n", PRO_iSodUpdate.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iSodUpdateGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iSodUpdateBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// Quote Info, Quote Replay and Quote Report form a group of three rows here.
			sb.AppendFormat("                      Quote Info : {0} {1} {2}\n", PRO_iQuoteInfo.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iQuoteInfoGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iQuoteInfoBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                    Quote Replay : {0} {1} {2}\n", PRO_iQuoteReplay.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iQuoteReplayGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iQuoteReplayBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendFormat("                    Quote Report : {0} {1} {2}\n", PRO_iQuoteReport.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iQuoteReportGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iQuoteReportBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// Agreement List is printed alone between empty lines.
			sb.AppendFormat("                  Agreement List : {0} {1} {2}\n", PRO_iAgreementList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAgreementListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iAgreementListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));

			sb.AppendLine();

			// The Environment rows end the report without a trailing empty line; the last
			// character written is the "\n" of the Environment row.
			sb.AppendFormat("                Environment List : {0} {1} {2}\n", PRO_iEnvironmentList.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEnvironmentListGood.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEnvironmentListBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
			sb.AppendFormat("                     Environment : {0} {1} {2}\n", PRO_iEnvironment.ToString(CultureInfo.InvariantCulture).PadLeft(10),
				PRO_iEnvironmentGood.ToString(CultureInfo.InvariantCulture).PadLeft(10), PRO_iEnvironmentBad.ToString(CultureInfo.InvariantCulture).PadLeft(10));
		}

		/// <summary>
		/// Computes one elapsed time from PRO_oDt to now and divides each printed count by it. The
		/// result is the average callbacks per second over the whole window since reset, not a
		/// recent or peak rate. Rows keep the same 35-character label area as display but use
		/// 12-character columns with two decimals, 73 characters per row. The start time and
		/// elapsed seconds are printed above them. As in display, the fields are read as each row
		/// is formatted.
		/// </summary>
		public void displayRates(StringBuilder sb)
		{
			// Both strings come from the same PRO_oDt, passed to OMMisc.OMgetFmtTime with
			// different selector arguments, 1 and 3. The start-time line prints the second string
			// before the first.
			var str1 = OMMisc.OMgetFmtTime(PRO_oDt, 1);
			var str2 = OMMisc.OMgetFmtTime(PRO_oDt, 3);
			// Subtracting two DateTime values gives a TimeSpan. Both values come from DateTime.Now
			// in local time, so if the system clock moves back after reset the span turns
			// negative, and every non-zero rate prints with a minus sign.
			var t = DateTime.Now - PRO_oDt;
			// sec is computed once and shared by every row, so all rates in one report use the
			// same denominator. If no clock tick has passed since reset, sec is 0. Floating-point
			// division does not throw: a zero count then prints "NaN" and a non-zero count prints
			// "Infinity" under InvariantCulture.
			var sec = t.TotalSeconds;

			// Like the title in display, this string goes through AppendFormat, so any literal
			// brace added to it must be doubled.
			sb.AppendFormat("                 RCallback Rates : \n");

			// Shows when the current window began, that is, when reset last ran.
			sb.AppendFormat("                 rate start time : {0} {1}\n", str2, str1);
			// F6 keeps six decimals, so 90.5 seconds prints as "90.500000". This value is not
			// padded, unlike the rate columns.
			sb.AppendFormat("              elapsed time (sec) : {0}\n", sec.ToString("F6", CultureInfo.InvariantCulture));

			// The headings are padded to 12 rather than 10, to match the wider rate columns below.
			sb.AppendFormat("                                   {0} {1} {2}\n", "total".PadLeft(12), "good".PadLeft(12),
				"bad".PadLeft(12));

			// The int counter divided by the double sec is converted to double before dividing, so
			// no integer truncation occurs. For example, 150 alerts over 60 seconds gives 2.5,
			// formatted as "2.50" and padded to "        2.50". F2 rounds to two decimals, so 1
			// callback over 1000 seconds shows as "0.00".
			sb.AppendFormat("                           Alert : {0} {1} {2}\n", (PRO_iAlert/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAlertGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAlertBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// An empty line separates the Alert group from the Aggregator group, as in display.
			sb.AppendLine();

			// The same implicit int-to-double conversion applies to each of these three divisions.
			sb.AppendFormat("                      Aggregator : {0} {1} {2}\n",
				(PRO_iAggregator/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAggregatorGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAggregatorBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// The UserProfile group is laid out as in display, apart from the wider columns.
			sb.AppendFormat("                     UserProfile : {0} {1} {2}\n",
				(PRO_iUserProfile/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iUserProfileGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iUserProfileBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// The market-data block of the rate report starts here, with no empty lines until
			// Volume At Price.
			sb.AppendFormat("                       Ask Quote : {0} {1} {2}\n",
				(PRO_iAskQuote/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAskQuoteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAskQuoteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                    Aux Ref Data : {0} {1} {2}\n",
				(PRO_iAuxRefData/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAuxRefDataGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iAuxRefDataBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                       Bid Quote : {0} {1} {2}\n",
				(PRO_iBidQuote/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBidQuoteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBidQuoteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                  Best Ask Quote : {0} {1} {2}\n",
				(PRO_iBestAskQuote/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestAskQuoteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestAskQuoteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// Best Bid Ask Quote gets a rate row here, as in display. For example, 900 updates
			// over 120 seconds prints 7.50.
			sb.AppendFormat("              Best Bid Ask Quote : {0} {1} {2}\n",
				(PRO_iBestBidAskQuote/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestBidAskQuoteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestBidAskQuoteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Best Bid Quote : {0} {1} {2}\n",
				(PRO_iBestBidQuote/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestBidQuoteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iBestBidQuoteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                 Close Mid Price : {0} {1} {2}\n",
				(PRO_iCloseMidPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iCloseMidPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iCloseMidPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                     Close Price : {0} {1} {2}\n",
				(PRO_iClosePrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iClosePriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iClosePriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("               Closing Indicator : {0} {1} {2}\n",
				(PRO_iClosingIndicator/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iClosingIndicatorGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iClosingIndicatorBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("     Equity Option Strategy List : {0} {1} {2}\n",
				(PRO_iEquityOptionStrategyList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iEquityOptionStrategyListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iEquityOptionStrategyListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// High Price, High Bid Price and High Price Limit follow one another here, matching
			// display.
			sb.AppendFormat("                      High Price : {0} {1} {2}\n",
				(PRO_iHighPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                  High Bid Price : {0} {1} {2}\n",
				(PRO_iHighBidPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighBidPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighBidPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                High Price Limit : {0} {1} {2}\n",
				(PRO_iHighPriceLimit/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighPriceLimitGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iHighPriceLimitBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// Instrument By Underlying and Instrument Search are adjacent here, as in display.
			sb.AppendFormat("        Instrument By Underlying : {0} {1} {2}\n",
				(PRO_iInstrumentByUnderlying/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iInstrumentByUnderlyingGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iInstrumentByUnderlyingBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("               Instrument Search : {0} {1} {2}\n",
				(PRO_iInstrumentSearch/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iInstrumentSearchGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iInstrumentSearchBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                Limit Order Book : {0} {1} {2}\n",
				(PRO_iLimitOrderBook/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iLimitOrderBookGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				(PRO_iLimitOrderBookBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// From here on, rows cast the count to double explicitly. Since sec is already double,
			// (double)PRO_iLowPrice/sec yields the same value as the implicit form above; for
			// example, 7 over 2.0 gives 3.5 either way. The cast binds tighter than the division,
			// so it applies to the count, not to the quotient.
			sb.AppendFormat("                       Low Price : {0} {1} {2}\n", ((double) PRO_iLowPrice/sec).ToString("F2", CultureInfo.InvariantCulture)
				.PadLeft(12), ((double) PRO_iLowPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLowPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                   Low Ask Price : {0} {1} {2}\n", ((double) PRO_iLowAskPrice/sec).ToString("F2", CultureInfo.InvariantCulture)
				.PadLeft(12), ((double) PRO_iLowAskPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLowAskPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// With 12-character columns, the widest rate that fits is "999999999.99". A count of
			// 2147483647 over one second prints as "2147483647.00", 13 characters, which shifts
			// the rest of the row.
			sb.AppendFormat("                 Low Price Limit : {0} {1} {2}\n",
				((double) PRO_iLowPriceLimit/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLowPriceLimitGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLowPriceLimitBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                     Market Mode : {0} {1} {2}\n",
				((double) PRO_iMarketMode/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iMarketModeGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iMarketModeBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                       Mid Price : {0} {1} {2}\n", ((double) PRO_iMidPrice/sec).ToString("F2", CultureInfo.InvariantCulture)
				.PadLeft(12), ((double) PRO_iMidPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iMidPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// Open Price follows Mid Price directly in this report.
			sb.AppendFormat("                      Open Price : {0} {1} {2}\n",
				((double) PRO_iOpenPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpenPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpenPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("               Opening Indicator : {0} {1} {2}\n",
				((double) PRO_iOpeningIndicator/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpeningIndicatorGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpeningIndicatorBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                     Option List : {0} {1} {2}\n",
				((double) PRO_iOptionList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOptionListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOptionListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                    Price Update : {0} {1} {2}\n",
				((double) PRO_iPriceUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPriceUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPriceUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// The explicit cast form is used for all three columns of this row.
			sb.AppendFormat("      Projected Settlement Price : {0} {1} {2}\n",
				((double) PRO_iProjectedSettlementPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iProjectedSettlementPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iProjectedSettlementPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                        Ref Data : {0} {1} {2}\n",
				((double) PRO_iRefData/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iRefDataGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iRefDataBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                Settlement Price : {0} {1} {2}\n",
				((double) PRO_iSettlementPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSettlementPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSettlementPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                        Strategy : {0} {1} {2}\n",
				((double) PRO_iStrategy/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStrategyGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStrategyBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                   Strategy List : {0} {1} {2}\n",
				((double) PRO_iStrategyList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStrategyListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStrategyListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                 Trade Condition : {0} {1} {2}\n",
				((double) PRO_iTradeCondition/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeConditionGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeConditionBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// Trade Print, Trade Replay and Trade Volume follow one another here, as in display.
			sb.AppendFormat("                     Trade Print : {0} {1} {2}\n",
				((double) PRO_iTradePrint/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradePrintGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradePrintBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                    Trade Replay : {0} {1} {2}\n",
				((double) PRO_iTradeReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			sb.AppendFormat("                    Trade Volume : {0} {1} {2}\n",
				((double) PRO_iTradeVolume/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeVolumeGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeVolumeBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
			// Volume At Price ends the market-data block of the rate report.
			sb.AppendFormat("                 Volume At Price : {0} {1} {2}\n",
				((double) PRO_iVolumeAtPrice/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iVolumeAtPriceGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iVolumeAtPriceBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// One empty line separates market data from the Dbo group, as in display.
			sb.AppendLine();

			// The label reads "Dbo Info", as in display, while dividing the PRO_iDbo triple by
			// sec.
			sb.AppendFormat("                        Dbo Info : {0} {1} {2}\n",
				((double) PRO_iDbo/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iDboGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iDboBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                Dbo Book Rebuild : {0} {1} {2}\n",
				((double) PRO_iDboBookRebuild/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iDboBookRebuildGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iDboBookRebuildBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// Two empty lines precede the account block, matching the gap in display.
			sb.AppendLine();
			sb.AppendLine();

			// The account block of the rate report starts here. Its row order differs in places
			// from display, so compare the two reports by label.
			sb.AppendFormat("                    Account List : {0} {1} {2}\n",
				((double) PRO_iAccountList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAccountListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAccountListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Account Update : {0} {1} {2}\n",
				((double) PRO_iAccountUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAccountUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAccountUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                 Password Change : {0} {1} {2}\n",
				((double) PRO_iPasswordChange/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPasswordChangeGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPasswordChangeBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Auto Liquidate : {0} {1} {2}\n",
				((double) PRO_iAutoLiquidate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAutoLiquidateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAutoLiquidateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// Exchange List is printed before Easy To Borrow here, the reverse of display, so rows
			// of the two reports do not line up one to one.
			sb.AppendFormat("                   Exchange List : {0} {1} {2}\n",
				((double) PRO_iExchangeList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iExchangeListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iExchangeListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Easy To Borrow : {0} {1} {2}\n",
				((double) PRO_iEasyToBorrow/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEasyToBorrowGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEasyToBorrowBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("             Easy To Borrow List : {0} {1} {2}\n",
				((double) PRO_iEasyToBorrowList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEasyToBorrowListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEasyToBorrowListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                Execution Replay : {0} {1} {2}\n",
				((double) PRO_iExecutionReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iExecutionReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iExecutionReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("               Open Order Replay : {0} {1} {2}\n",
				((double) PRO_iOpenOrderReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpenOrderReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOpenOrderReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// "Order History Dates" keeps 13 leading spaces here as well, so the colon aligns with
			// the other rows.
			sb.AppendFormat("             Order History Dates : {0} {1} {2}\n",
				((double) PRO_iOrderHistoryDates/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOrderHistoryDatesGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOrderHistoryDatesBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                    Order Replay : {0} {1} {2}\n",
				((double) PRO_iOrderReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOrderReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOrderReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                   Position Exit : {0} {1} {2}\n",
				((double) PRO_iPositionExit/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPositionExitGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPositionExitBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// Single Order Replay is the last row before the empty line that comes ahead of the
			// Trade Route rows.
			sb.AppendFormat("             Single Order Replay : {0} {1} {2}\n",
				((double) PRO_iSingleOrderReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSingleOrderReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSingleOrderReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// This empty line before Trade Route has no counterpart in display, where Trade Route
			// follows Single Order Replay directly.
			sb.AppendLine();

			sb.AppendFormat("                     Trade Route : {0} {1} {2}\n",
				((double) PRO_iTradeRoute/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeRouteGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeRouteBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                Trade Route List : {0} {1} {2}\n",
				((double) PRO_iTradeRouteList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeRouteListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeRouteListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// User Defined Spread Create is printed alone between empty lines, as in display.
			sb.AppendFormat("      User Defined Spread Create : {0} {1} {2}\n",
				((double) PRO_iUserDefinedSpreadCreate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iUserDefinedSpreadCreateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iUserDefinedSpreadCreateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// The bracket group follows, in the same order as display.
			sb.AppendFormat("                  Bracket Replay : {0} {1} {2}\n",
				((double) PRO_iBracketReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("             Bracket Tier Modify : {0} {1} {2}\n",
				((double) PRO_iBracketTierModify/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketTierModifyGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketTierModifyBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Bracket Update : {0} {1} {2}\n",
				((double) PRO_iBracketUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBracketUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// Pnl Replay is paired with Pnl Update here rather than placed in the account block as
			// in display.
			sb.AppendFormat("                      Pnl Replay : {0} {1} {2}\n",
				((double) PRO_iPnlReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPnlReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPnlReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                      Pnl Update : {0} {1} {2}\n",
				((double) PRO_iPnlUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPnlUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iPnlUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// Line Update is printed alone between empty lines.
			sb.AppendFormat("                     Line Update : {0} {1} {2}\n",
				((double) PRO_iLineUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLineUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iLineUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// The report block of the rate report starts here and runs without empty lines to
			// Other Report.
			sb.AppendFormat("                     Bust Report : {0} {1} {2}\n",
				((double) PRO_iBustReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBustReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iBustReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                   Cancel Report : {0} {1} {2}\n",
				((double) PRO_iCancelReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iCancelReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iCancelReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                  Failure Report : {0} {1} {2}\n",
				((double) PRO_iFailureReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iFailureReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iFailureReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                     Fill Report : {0} {1} {2}\n",
				((double) PRO_iFillReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iFillReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iFillReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                   Modify Report : {0} {1} {2}\n",
				((double) PRO_iModifyReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iModifyReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iModifyReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("            Not Cancelled Report : {0} {1} {2}\n",
				((double) PRO_iNotCancelledReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iNotCancelledReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iNotCancelledReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("             Not Modified Report : {0} {1} {2}\n",
				((double) PRO_iNotModifiedReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iNotModifiedReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iNotModifiedReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                   Reject Report : {0} {1} {2}\n",
				((double) PRO_iRejectReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iRejectReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iRejectReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                   Status Report : {0} {1} {2}\n",
				((double) PRO_iStatusReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStatusReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iStatusReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("            Trade Correct Report : {0} {1} {2}\n",
				((double) PRO_iTradeCorrectReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeCorrectReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTradeCorrectReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// Trigger Report precedes Trigger Pulled Report, matching display.
			sb.AppendFormat("                  Trigger Report : {0} {1} {2}\n",
				((double) PRO_iTriggerReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTriggerReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTriggerReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("           Trigger Pulled Report : {0} {1} {2}\n",
				((double) PRO_iTriggerPulledReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTriggerPulledReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iTriggerPulledReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                    Other Report : {0} {1} {2}\n",
				((double) PRO_iOtherReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOtherReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iOtherReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// Sod Update is printed alone between empty lines.
			sb.AppendFormat("                      Sod Update : {0} {1} {2}\n",
				((double) PRO_iSodUpdate/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSodUpdateGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iSodUpdateBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// The three Quote rows form one group here, as in display.
			sb.AppendFormat("                      Quote Info : {0} {1} {2}\n",
				((double) PRO_iQuoteInfo/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteInfoGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteInfoBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                    Quote Replay : {0} {1} {2}\n",
				((double) PRO_iQuoteReplay/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteReplayGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteReplayBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendFormat("                    Quote Report : {0} {1} {2}\n",
				((double) PRO_iQuoteReport/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteReportGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iQuoteReportBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			// Agreement List is printed alone between empty lines.
			sb.AppendFormat("                  Agreement List : {0} {1} {2}\n",
				((double) PRO_iAgreementList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAgreementListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iAgreementListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			sb.AppendLine();

			sb.AppendFormat("                Environment List : {0} {1} {2}\n",
				((double) PRO_iEnvironmentList/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEnvironmentListGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEnvironmentListBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));

			// Environment is the last row; no empty line follows it.
			sb.AppendFormat("                     Environment : {0} {1} {2}\n",
				((double) PRO_iEnvironment/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEnvironmentGood/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12),
				((double) PRO_iEnvironmentBad/sec).ToString("F2", CultureInfo.InvariantCulture).PadLeft(12));
		}

		/// <summary>
		/// Zeroes the counter triples listed below and then restamps PRO_oDt, opening a new rate
		/// window. The constructor calls it, and a caller can call it again to start a fresh
		/// measurement; displayRates then reports only the traffic after that call.
		/// </summary>
		public void reset()
		{
			// The zeroing assignments are independent, so their order does not affect the result.
			// What matters is that they all run before PRO_oDt is restamped at the end.
			PRO_iAlert = 0;
			PRO_iAlertGood = 0;
			PRO_iAlertBad = 0;

			PRO_iAggregator = 0;
			PRO_iAggregatorGood = 0;
			PRO_iAggregatorBad = 0;

			PRO_iUserProfile = 0;
			PRO_iUserProfileGood = 0;
			PRO_iUserProfileBad = 0;

			PRO_iAskQuote = 0;
			PRO_iAskQuoteGood = 0;
			PRO_iAskQuoteBad = 0;

			PRO_iAuxRefData = 0;
			PRO_iAuxRefDataGood = 0;
			PRO_iAuxRefDataBad = 0;

			PRO_iBestAskQuote = 0;
			PRO_iBestAskQuoteGood = 0;
			PRO_iBestAskQuoteBad = 0;

			PRO_iBestBidAskQuote = 0;
			PRO_iBestBidAskQuoteGood = 0;
			PRO_iBestBidAskQuoteBad = 0;

			PRO_iBestBidQuote = 0;
			PRO_iBestBidQuoteGood = 0;
			PRO_iBestBidQuoteBad = 0;

			PRO_iBidQuote = 0;
			PRO_iBidQuoteGood = 0;
			PRO_iBidQuoteBad = 0;

			PRO_iBinaryContractList = 0;
			PRO_iBinaryContractListGood = 0;
			PRO_iBinaryContractListBad = 0;

			PRO_iCloseMidPrice = 0;
			PRO_iCloseMidPriceGood = 0;
			PRO_iCloseMidPriceBad = 0;

			PRO_iClosePrice = 0;
			PRO_iClosePriceGood = 0;
			PRO_iClosePriceBad = 0;

			PRO_iClosingIndicator = 0;
			PRO_iClosingIndicatorGood = 0;
			PRO_iClosingIndicatorBad = 0;

			PRO_iEquityOptionStrategyList = 0;
			PRO_iEquityOptionStrategyListGood = 0;
			PRO_iEquityOptionStrategyListBad = 0;

			PRO_iHighPrice = 0;
			PRO_iHighPriceGood = 0;
			PRO_iHighPriceBad = 0;

			PRO_iHighBidPrice = 0;
			PRO_iHighBidPriceGood = 0;
			PRO_iHighBidPriceBad = 0;

			PRO_iHighPriceLimit = 0;
			PRO_iHighPriceLimitGood = 0;
			PRO_iHighPriceLimitBad = 0;

			PRO_iInstrumentByUnderlying = 0;
			PRO_iInstrumentByUnderlyingGood = 0;
			PRO_iInstrumentByUnderlyingBad = 0;

			PRO_iInstrumentSearch = 0;
			PRO_iInstrumentSearchGood = 0;
			PRO_iInstrumentSearchBad = 0;

			PRO_iLimitOrderBook = 0;
			PRO_iLimitOrderBookGood = 0;
			PRO_iLimitOrderBookBad = 0;

			PRO_iLowPrice = 0;
			PRO_iLowPriceGood = 0;
			PRO_iLowPriceBad = 0;

			PRO_iLowAskPrice = 0;
			PRO_iLowAskPriceGood = 0;
			PRO_iLowAskPriceBad = 0;

			PRO_iLowPriceLimit = 0;
			PRO_iLowPriceLimitGood = 0;
			PRO_iLowPriceLimitBad = 0;

			PRO_iMarketMode = 0;
			PRO_iMarketModeGood = 0;
			PRO_iMarketModeBad = 0;

			PRO_iMidPrice = 0;
			PRO_iMidPriceGood = 0;
			PRO_iMidPriceBad = 0;

			PRO_iOpenInterest = 0;
			PRO_iOpenInterestGood = 0;
			PRO_iOpenInterestBad = 0;

			PRO_iOpenPrice = 0;
			PRO_iOpenPriceGood = 0;
			PRO_iOpenPriceBad = 0;

			PRO_iOpeningIndicator = 0;
			PRO_iOpeningIndicatorGood = 0;
			PRO_iOpeningIndicatorBad = 0;

			PRO_iOptionList = 0;
			PRO_iOptionListGood = 0;
			PRO_iOptionListBad = 0;

			PRO_iPriceUpdate = 0;
			PRO_iPriceUpdateGood = 0;
			PRO_iPriceUpdateBad = 0;

			PRO_iProjectedSettlementPrice = 0;
			PRO_iProjectedSettlementPriceGood = 0;
			PRO_iProjectedSettlementPriceBad = 0;

			PRO_iRefData = 0;
			PRO_iRefDataGood = 0;
			PRO_iRefDataBad = 0;

			PRO_iSettlementPrice = 0;
			PRO_iSettlementPriceGood = 0;
			PRO_iSettlementPriceBad = 0;

			PRO_iStrategy = 0;
			PRO_iStrategyGood = 0;
			PRO_iStrategyBad = 0;

			PRO_iStrategyList = 0;
			PRO_iStrategyListGood = 0;
			PRO_iStrategyListBad = 0;

			PRO_iTradeCondition = 0;
			PRO_iTradeConditionGood = 0;
			PRO_iTradeConditionBad = 0;

			PRO_iTradePrint = 0;
			PRO_iTradePrintGood = 0;
			PRO_iTradePrintBad = 0;

			PRO_iTradeReplay = 0;
			PRO_iTradeReplayGood = 0;
			PRO_iTradeReplayBad = 0;

			PRO_iTradeVolume = 0;
			PRO_iTradeVolumeGood = 0;
			PRO_iTradeVolumeBad = 0;

			PRO_iVolumeAtPrice = 0;
			PRO_iVolumeAtPriceGood = 0;
			PRO_iVolumeAtPriceBad = 0;

			PRO_iDbo = 0;
			PRO_iDboGood = 0;
			PRO_iDboBad = 0;

			PRO_iDboBookRebuild = 0;
			PRO_iDboBookRebuildGood = 0;
			PRO_iDboBookRebuildBad = 0;

			PRO_iBar = 0;
			PRO_iBarGood = 0;
			PRO_iBarBad = 0;

			PRO_iBarReplay = 0;
			PRO_iBarReplayGood = 0;
			PRO_iBarReplayBad = 0;

			PRO_iBracketReplay = 0;
			PRO_iBracketReplayGood = 0;
			PRO_iBracketReplayBad = 0;

			PRO_iBracketTierModify = 0;
			PRO_iBracketTierModifyGood = 0;
			PRO_iBracketTierModifyBad = 0;

			PRO_iBracketUpdate = 0;
			PRO_iBracketUpdateGood = 0;
			PRO_iBracketUpdateBad = 0;

			// These assignments run without blank lines between triples; the grouping here is only
			// a visual layout and has no effect.
			PRO_iAccountList = 0;
			PRO_iAccountListGood = 0;
			PRO_iAccountListBad = 0;
			PRO_iAccountUpdate = 0;
			PRO_iAccountUpdateGood = 0;
			PRO_iAccountUpdateBad = 0;
			PRO_iPasswordChange = 0;
			PRO_iPasswordChangeGood = 0;
			PRO_iPasswordChangeBad = 0;

			PRO_iAutoLiquidate = 0;
			PRO_iAutoLiquidateGood = 0;
			PRO_iAutoLiquidateBad = 0;

			PRO_iExchangeList = 0;
			PRO_iExchangeListGood = 0;
			PRO_iExchangeListBad = 0;

			PRO_iEasyToBorrow = 0;
			PRO_iEasyToBorrowGood = 0;
			PRO_iEasyToBorrowBad = 0;
			PRO_iEasyToBorrowList = 0;
			PRO_iEasyToBorrowListGood = 0;
			PRO_iEasyToBorrowListBad = 0;

			PRO_iExecutionReplay = 0;
			PRO_iExecutionReplayGood = 0;
			PRO_iExecutionReplayBad = 0;
			PRO_iPositionExit = 0;
			PRO_iPositionExitGood = 0;
			PRO_iPositionExitBad = 0;

			// Triples are zeroed here whether or not a report prints them, so code reading any
			// listed field after reset sees 0.
			PRO_iProductRmsList = 0;
			PRO_iProductRmsListGood = 0;
			PRO_iProductRmsListBad = 0;

			PRO_iLineUpdate = 0;
			PRO_iLineUpdateGood = 0;
			PRO_iLineUpdateBad = 0;

			PRO_iOpenOrderReplay = 0;
			PRO_iOpenOrderReplayGood = 0;
			PRO_iOpenOrderReplayBad = 0;

			PRO_iOrderReplay = 0;
			PRO_iOrderReplayGood = 0;
			PRO_iOrderReplayBad = 0;
			PRO_iOrderHistoryDates = 0;
			PRO_iOrderHistoryDatesGood = 0;
			PRO_iOrderHistoryDatesBad = 0;

			PRO_iPnlUpdate = 0;
			PRO_iPnlUpdateGood = 0;
			PRO_iPnlUpdateBad = 0;
			PRO_iPnlReplay = 0;
			PRO_iPnlReplayGood = 0;
			PRO_iPnlReplayBad = 0;

			PRO_iQuoteInfo = 0;
			PRO_iQuoteInfoGood = 0;
			PRO_iQuoteInfoBad = 0;
			PRO_iQuoteReplay = 0;
			PRO_iQuoteReplayGood = 0;
			PRO_iQuoteReplayBad = 0;
			PRO_iQuoteReport = 0;
			PRO_iQuoteReportGood = 0;
			PRO_iQuoteReportBad = 0;

			PRO_iSingleOrderReplay = 0;
			PRO_iSingleOrderReplayGood = 0;
			PRO_iSingleOrderReplayBad = 0;

			PRO_iTradeRoute = 0;
			PRO_iTradeRouteGood = 0;
			PRO_iTradeRouteBad = 0;
			PRO_iTradeRouteList = 0;
			PRO_iTradeRouteListGood = 0;
			PRO_iTradeRouteListBad = 0;

			PRO_iUserDefinedSpreadCreate = 0;
			PRO_iUserDefinedSpreadCreateGood = 0;
			PRO_iUserDefinedSpreadCreateBad = 0;

			PRO_iBustReport = 0;
			PRO_iBustReportGood = 0;
			PRO_iBustReportBad = 0;
			PRO_iCancelReport = 0;
			PRO_iCancelReportGood = 0;
			PRO_iCancelReportBad = 0;

			PRO_iFailureReport = 0;
			PRO_iFailureReportGood = 0;
			PRO_iFailureReportBad = 0;

			PRO_iFillReport = 0;
			PRO_iFillReportGood = 0;
			PRO_iFillReportBad = 0;
			PRO_iModifyReport = 0;
			PRO_iModifyReportGood = 0;
			PRO_iModifyReportBad = 0;
			PRO_iNotCancelledReport = 0;
			PRO_iNotCancelledReportGood = 0;
			PRO_iNotCancelledReportBad = 0;
			PRO_iNotModifiedReport = 0;
			PRO_iNotModifiedReportGood = 0;
			PRO_iNotModifiedReportBad = 0;
			PRO_iRejectReport = 0;
			PRO_iRejectReportGood = 0;
			PRO_iRejectReportBad = 0;
			PRO_iStatusReport = 0;
			PRO_iStatusReportGood = 0;
			PRO_iStatusReportBad = 0;
			PRO_iTradeCorrectReport = 0;
			PRO_iTradeCorrectReportGood = 0;
			PRO_iTradeCorrectReportBad = 0;

			PRO_iTriggerPulledReport = 0;
			PRO_iTriggerPulledReportGood = 0;
			PRO_iTriggerPulledReportBad = 0;

			PRO_iTriggerReport = 0;
			PRO_iTriggerReportGood = 0;
			PRO_iTriggerReportBad = 0;

			PRO_iOtherReport = 0;
			PRO_iOtherReportGood = 0;
			PRO_iOtherReportBad = 0;

			PRO_iSodUpdate = 0;
			PRO_iSodUpdateGood = 0;
			PRO_iSodUpdateBad = 0;

			PRO_iAgreementList = 0;
			PRO_iAgreementListGood = 0;
			PRO_iAgreementListBad = 0;
			PRO_iEnvironmentList = 0;
			PRO_iEnvironmentListGood = 0;
			PRO_iEnvironmentListBad = 0;
			PRO_iEnvironment = 0;
			PRO_iEnvironmentGood = 0;
			PRO_iEnvironmentBad = 0;

			// The timestamp is taken after the counters are zeroed, so the window starts once the
			// listed counts are back to zero. This value and the DateTime.Now read in displayRates
			// give the elapsed seconds. For example, reset at 10:00:00 and displayRates at
			// 10:02:00 give sec = 120, and 600 fill reports then show as 5.00.
			PRO_oDt = DateTime.Now;
		}
	}
}
