/*
 * Routes each order notification that reaches this watch callback to a matching report object and
 * engine callback. A message with leg or spread-decomposition entries is extracted as a
 * QuoteReport. Otherwise the string in field 20001 picks one of the order report types, and any
 * value not recognised falls back to a plain OrderReport. On every path the message is extracted
 * first, and the engine callback runs only after extraction succeeds. When an OMException with
 * first error 23 escapes a path, the product and exchange pairs named in the message are
 * registered with the engine. Any pair whose reference data has not been received goes into a
 * price reference data request, along with a context that holds this callback and the original
 * notification arguments.
 */
using System;
using System.Collections.Generic;

using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi {
    internal class OrderReportWatchCb : BaseWatchCb {
        public OrderReportWatchCb (BaseConn oConn) : base (oConn) {}
        /// <summary>
        /// This method rethrows any exception that is not an OMException, and any OMException whose
        /// first error is not 23, to the caller.
        /// </summary>
        protected internal override void protectedNotify (OMNM oNM, int iType, WatchInfo oWatch, Object oContext) {
            int iNumLegs = oNM.OMgetFieldCount (10135);
            int iNumSpreadDecomposition = oNM.OMgetFieldCount (10137);

            // A message with at least one entry in either repeating field takes the quote path,
            // whatever its report type field holds; field 20001 is read only when both counts are
            // zero.
            if (0 < iNumLegs || 0 < iNumSpreadDecomposition) {
                // Spread Order
                QuoteReport qr = new QuoteReport ();
                try {
                    qr.extract (PRO_oEngine, oNM, iType);
                    // This call is inside the try, so an OMException thrown by the callback itself
                    // goes to the same catch as one thrown during extraction.
                    PRO_oEngine.invokeQuoteCb (qr);
                } catch (OMException e) {
                    int err = e.OMgetFirstError ();
                    // Error 23 is the only code handled here; the quote callback is not invoked
                    // for this message in this call.
                    if (err == 23) {
                        // Holds the reference data still to be requested, keyed by PRO_sKey; the
                        // quote path considers only the product and exchange from fields 10101 and
                        // 10100.
                        Dictionary<String, PriceRefData> prdMap = new Dictionary<String, PriceRefData> ();
                        String sMarketUpdateProductCode = oNM.OMgetDataString (10101, 0);
                        String sMarketUpdateTradingExchange = oNM.OMgetDataString (10100, 0);
                        // Both strings must be non-empty; if either is missing, the map stays
                        // empty and the method returns without sending a request.
                        if (!String.IsNullOrEmpty(sMarketUpdateProductCode) && !String.IsNullOrEmpty(sMarketUpdateTradingExchange)) {
                            PriceRefData prd = PRO_oEngine.addPrd (sMarketUpdateProductCode, sMarketUpdateTradingExchange);
                            // addPrd is called even for data already received, but only entries
                            // whose state is not RpRcvd go into the map, so a pair already
                            // received produces no request.
                            if (prd.PRO_eRqState != RqState.RpRcvd) {
                                prdMap.Add (prd.PRO_sKey, prd);
                            }
                        }

                        // Send a price reference data request
                        if (0 < prdMap.Count) {
                            // The context keeps this callback with the original message, type,
                            // watch and context, and is passed to priceRefData along with the map.
                            OrderTreeElseCtx oOtec = new OrderTreeElseCtx (this, oNM, iType, oWatch, oContext);
                            PriceRefDataRqCtx oPrdrc = new PriceRefDataRqCtx (oOtec, prdMap);
                            PRO_oEngine.priceRefData (oPrdrc);
                        }
                        return;
                    } else {
                        throw;
                    }
                }
            } else {
                // If the report type is empty or missing, handling ends and no callback runs.
                String sReportType = oNM.OMgetDataString (20001, 0);
                if (String.IsNullOrEmpty(sReportType)) {
                    return;
                }

                try {
                    if (Constants.REPORT_TYPE_STATUS == sReportType) {
                        OrderStatusReport osr = new OrderStatusReport ();
                        osr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeStatusReportCb (osr);
                    } else if (Constants.REPORT_TYPE_CANCEL == sReportType) {
                        OrderCancelReport ocr = new OrderCancelReport ();
                        ocr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeCancelReportCb (ocr);
                    } else if (Constants.REPORT_TYPE_FILL == sReportType) {
                        OrderFillReport ofr = new OrderFillReport ();
                        ofr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeFillReportCb (ofr);
                    } else if (Constants.REPORT_TYPE_MODIFY == sReportType) {
                        OrderModifyReport omr = new OrderModifyReport ();
                        omr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeModifyReportCb (omr);
                    } else if (Constants.REPORT_TYPE_REJECT == sReportType) {
                        OrderRejectReport orr = new OrderRejectReport ();
                        orr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeRejectReportCb (orr);
                    } else if (Constants.REPORT_TYPE_NOT_CNCLLD == sReportType) {
                        OrderNotCancelledReport oncr = new OrderNotCancelledReport ();
                        oncr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeNotCancelledReportCb (oncr);
                    } else if (Constants.REPORT_TYPE_NOT_MODIFIED == sReportType) {
                        OrderNotModifiedReport onmr = new OrderNotModifiedReport ();
                        onmr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeNotModifiedReportCb (onmr);
                    } else if (Constants.REPORT_TYPE_TRIGGER == sReportType) {
                        OrderTriggerReport otr = new OrderTriggerReport ();
                        otr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeTriggerReportCb (otr);
                    } else if (Constants.REPORT_TYPE_TRIGGER_PULLED == sReportType) {
                        OrderTriggerPulledReport otpr = new OrderTriggerPulledReport ();
                        otpr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeTriggerPulledReportCb (otpr);
                    } else if (Constants.REPORT_TYPE_BUST == sReportType) {
                        OrderBustReport obr = new OrderBustReport ();
                        obr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeBustReportCb (obr);
                    } else if (Constants.REPORT_TYPE_TRADE_CORRECT == sReportType) {
                        OrderTradeCorrectReport otcr = new OrderTradeCorrectReport ();
                        otcr.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeTradeCorrectReportCb (otcr);
                    } else if (Constants.REPORT_TYPE_SOD == sReportType || Constants.REPORT_TYPE_SOD_MODIFY == sReportType) {
                        SodReport sodReport = new SodReport();
                        sodReport.extract(PRO_oEngine, oNM);
                        PRO_oEngine.invokeSodUpdateCb(sodReport);
                    } else if (Constants.REPORT_TYPE_COMMISSION == sReportType) {
                        // Do nothing
                    } else {
                        // Any report type not matched above is delivered as a plain OrderReport
                        // through invokeOtherReportCb; commission reports are the exception and
                        // are dropped without a callback.
                        OrderReport orep = new OrderReport ();
                        orep.extract (PRO_oEngine, oNM, iType);
                        PRO_oEngine.invokeOtherReportCb (orep);
                    }
                } catch (OMException e) {
                    int err = e.OMgetFirstError ();
                    if (err == 23) {
                        // Unlike the quote path, this handler also reads a destination product and
                        // exchange from fields 54452 and 54451.
                        PriceRefData sourcePrd = null;
                        PriceRefData destPrd = null;
                        Dictionary<String, PriceRefData> prdMap = new Dictionary<String, PriceRefData> ();
                        String sMarketUpdateProductCode = oNM.OMgetDataString (10101, 0);
                        String sMarketUpdateTradingExchange = oNM.OMgetDataString (10100, 0);
                        if (!String.IsNullOrEmpty(sMarketUpdateProductCode) && !String.IsNullOrEmpty(sMarketUpdateTradingExchange)) {
                            sourcePrd = PRO_oEngine.addPrd (sMarketUpdateProductCode, sMarketUpdateTradingExchange);
                            if (sourcePrd.PRO_eRqState != RqState.RpRcvd) {
                                prdMap.Add (sourcePrd.PRO_sKey, sourcePrd);
                            }
                        }
                        String sDestProductCode = oNM.OMgetDataString (54452, 0);
                        String sDestTradingExchange = oNM.OMgetDataString (54451, 0);
                        if (!String.IsNullOrEmpty(sDestProductCode) && !String.IsNullOrEmpty(sDestTradingExchange)) {
                            // The destination pair is skipped when it matches the source pair
                            // exactly, so the same pair is not registered or added to the map
                            // twice; String.Equals here compares ordinally and is case-sensitive.
                            if (!(String.Equals(sMarketUpdateProductCode, sDestProductCode) && String.Equals(sMarketUpdateTradingExchange, sDestTradingExchange))) {
                                destPrd = PRO_oEngine.addPrd (sDestProductCode, sDestTradingExchange);
                                if (destPrd.PRO_eRqState != RqState.RpRcvd) {
                                    prdMap.Add(destPrd.PRO_sKey, destPrd);
                                }
                            }
                        }

                        // Send a price reference data request
                        if (0 < prdMap.Count) {
                            // Built only when at least one pair still lacks reference data. For
                            // example, a source pair already RpRcvd plus a different, unreceived
                            // destination pair gives a one-entry map holding only the destination.
                            OrderTreeElseCtx oOtec = new OrderTreeElseCtx (this, oNM, iType, oWatch, oContext);
                            PriceRefDataRqCtx oPrdrc = new PriceRefDataRqCtx (oOtec, prdMap);
                            PRO_oEngine.priceRefData (oPrdrc);
                        }
                        // Returns in every error-23 case, including an empty map, so no report
                        // callback runs for this message in this call.
                        return;
                    } else {
                        throw;
                    }
                }
            }
        }
    }
}
