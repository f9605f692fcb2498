/*
 * Each invoke method forwards one incoming event object to the matching method on PRI_oCallbacks,
 * wrapping the call in logging and in counters kept on INT_oCallbackMeters. Every wrapper follows
 * the same order. It raises a total counter, calls the handler, and then raises either a Bad
 * counter, with an error log and a rethrow, or a Good counter on normal return. The properties at
 * the end give direct access to session flags and connection objects. Two display helpers write
 * order-number contexts and price reference data into a caller's StringBuilder while holding a
 * lock.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace com.prideren.rapi {
  public sealed partial class REngine {
    /// <summary>
    /// Logs entry with the symbol, counts the attempt, then calls the EasyToBorrow handler. For
    /// example, a handler that throws raises PRO_iEasyToBorrow and PRO_iEasyToBorrowBad by one
    /// each, leaves PRO_iEasyToBorrowGood unchanged, and the exception then reaches this method's
    /// caller.
    /// </summary>
    internal void invokeEasyToBorrowCb(EasyToBorrowInfo oInfo) {
      StringBuilder oSb = new StringBuilder();
      // Reading oInfo.Symbol happens before any counter moves, so a null oInfo throws
      // NullReferenceException here and leaves all three EasyToBorrow meters untouched.
      oSb.AppendFormat("RCallbacks::EasyToBorrow({0}) : in", oInfo.Symbol);
      log(oSb.ToString(), TraceEventType.Information);

      // The total is raised before the handler runs, so it counts failed calls as well as
      // successful ones.
      INT_oCallbackMeters.PRO_iEasyToBorrow++;
      try {
        PRI_oCallbacks.EasyToBorrow(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iEasyToBorrowBad++;
        // The error line joins the exception type, message and stack trace, so the log holds the
        // handler's own failure point even though the exception is rethrown.
        log("RCallbacks::EasyToBorrow() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        // A bare throw rethrows the same exception object with its original stack trace, so the
        // Good increment below is skipped and the caller sees the handler's failure unchanged.
        throw;
      }
      // Reached only when the handler returned without throwing.
      INT_oCallbackMeters.PRO_iEasyToBorrowGood++;
    }

    /// <summary>
    /// Same wrapper as EasyToBorrow, but the entry log carries no field from oInfo, so a null
    /// argument is passed straight to the handler instead of failing here.
    /// </summary>
    internal void invokeEasyToBorrowListCb(EasyToBorrowListInfo oInfo) {
      log("RCallbacks::EasyToBorrowList() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iEasyToBorrowList++;
      try {
        PRI_oCallbacks.EasyToBorrowList(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iEasyToBorrowListBad++;
        log("RCallbacks::EasyToBorrowList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iEasyToBorrowListGood++;
    }

    /// <summary>
    /// Forwards an exchange list to the ExchangeList handler using the same total, Bad and Good
    /// counting and rethrow.
    /// </summary>
    internal void invokeExchangeListCb(ExchangeListInfo oInfo) {
      log("RCallbacks::ExchangeList() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iExchangeList++;
      try {
        PRI_oCallbacks.ExchangeList(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iExchangeListBad++;
        log("RCallbacks::ExchangeList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iExchangeListGood++;
    }

    /// <summary>
    /// Forwards execution replay data to the ExecutionReplay handler; an exception from the handler
    /// is counted as Bad, logged at Error level and rethrown.
    /// </summary>
    internal void invokeExecutionReplayCb(ExecutionReplayInfo oInfo) {
      log("RCallbacks::ExecutionReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iExecutionReplay++;
      try {
        PRI_oCallbacks.ExecutionReplay(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iExecutionReplayBad++;
        log("RCallbacks::ExecutionReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iExecutionReplayGood++;
    }

    /// <summary>
    /// Forwards a position exit event to the PositionExit handler with the standard counting; the
    /// entry log names no position or symbol.
    /// </summary>
    internal void invokePositionExitCb(PositionExitInfo oInfo) {
      log("RCallbacks::PositionExit() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iPositionExit++;
      try {
        PRI_oCallbacks.PositionExit(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iPositionExitBad++;
        log("RCallbacks::PositionExit() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iPositionExitGood++;
    }

    /// <summary>
    /// Forwards a product RMS list to the ProductRmsList handler, counting the attempt first and
    /// the outcome after.
    /// </summary>
    internal void invokeProductRmsListCb(ProductRmsListInfo oInfo) {
      log("RCallbacks::ProductRmsList() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iProductRmsList++;
      try {
        PRI_oCallbacks.ProductRmsList(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iProductRmsListBad++;
        log("RCallbacks::ProductRmsList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iProductRmsListGood++;
    }

    /// <summary>
    /// Logs the order number of the line before counting, so a null oInfo throws before
    /// PRO_iLineUpdate is raised.
    /// </summary>
    internal void invokeLineUpdateCb(LineInfo oInfo) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::LineUpdate() : in ({0})", oInfo.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iLineUpdate++;
      try {
        PRI_oCallbacks.LineUpdate(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iLineUpdateBad++;
        log("RCallbacks::LineUpdate() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iLineUpdateGood++;
    }

    /// <summary>
    /// Takes the same OrderReplayInfo type as invokeOrderReplayCb, but counts on the
    /// OpenOrderReplay meters and calls the OpenOrderReplay handler. Picking the wrong wrapper
    /// would charge the other set of counters.
    /// </summary>
    internal void invokeOpenOrderReplayCb(OrderReplayInfo oInfo) {
      log("RCallbacks::OpenOrderReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iOpenOrderReplay++;
      try {
        PRI_oCallbacks.OpenOrderReplay(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iOpenOrderReplayBad++;
        log("RCallbacks::OpenOrderReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iOpenOrderReplayGood++;
    }

    /// <summary>
    /// Forwards order history dates to the OrderHistoryDates handler with the standard count, log
    /// and rethrow sequence.
    /// </summary>
    internal void invokeOrderHistoryDatesCb(OrderHistoryDatesInfo oInfo) {
      log("RCallbacks::OrderHistoryDates() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iOrderHistoryDates++;
      try {
        PRI_oCallbacks.OrderHistoryDates(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iOrderHistoryDatesBad++;
        log("RCallbacks::OrderHistoryDates() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iOrderHistoryDatesGood++;
    }

    /// <summary>
    /// Shares its argument type with invokeOpenOrderReplayCb. Only the method name decides whether
    /// the OrderReplay or the OpenOrderReplay handler and meters are used.
    /// </summary>
    internal void invokeOrderReplayCb(OrderReplayInfo oInfo) {
      log("RCallbacks::OrderReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iOrderReplay++;
      try {
        PRI_oCallbacks.OrderReplay(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iOrderReplayBad++;
        log("RCallbacks::OrderReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iOrderReplayGood++;
    }

    /// <summary>
    /// One of two invokeQuoteCb overloads. The compiler picks this one when the argument's static
    /// type is QuoteInfo, and it counts on the PRO_iQuoteInfo meters.
    /// </summary>
    internal void invokeQuoteCb(QuoteInfo oInfo) {
      log("RCallbacks::Quote(QuoteInfo) : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iQuoteInfo++;
      try {
        PRI_oCallbacks.Quote(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iQuoteInfoBad++;
        log("RCallbacks::Quote(QuoteInfo) : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iQuoteInfoGood++;
    }

    /// <summary>
    /// Overload chosen for a QuoteReport argument. It calls the handler's Quote overload for
    /// QuoteReport and keeps its own PRO_iQuoteReport meters, separate from the QuoteInfo ones.
    /// </summary>
    internal void invokeQuoteCb(QuoteReport oObj) {
      log("RCallbacks::Quote(QuoteReport) : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iQuoteReport++;
      try {
        PRI_oCallbacks.Quote(oObj);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iQuoteReportBad++;
        log("RCallbacks::Quote(QuoteReport) : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iQuoteReportGood++;
    }

    /// <summary>
    /// Forwards quote replay data to the QuoteReplay handler; the entry log has no identifying
    /// field, so it cannot tell one replay from another.
    /// </summary>
    internal void invokeQuoteReplayCb(QuoteReplayInfo oObj) {
      log("RCallbacks::QuoteReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iQuoteReplay++;
      try {
        PRI_oCallbacks.QuoteReplay(oObj);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iQuoteReplayBad++;
        log("RCallbacks::QuoteReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iQuoteReplayGood++;
    }

    /// <summary>
    /// Forwards a single order replay to the SingleOrderReplay handler using the standard total,
    /// Bad and Good counters.
    /// </summary>
    internal void invokeSingleOrderReplayCb(SingleOrderReplayInfo oInfo) {
      log("RCallbacks::SingleOrderReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iSingleOrderReplay++;
      try {
        PRI_oCallbacks.SingleOrderReplay(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iSingleOrderReplayBad++;
        log("RCallbacks::SingleOrderReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iSingleOrderReplayGood++;
    }

    /// <summary>
    /// Forwards one trade route to the TradeRoute handler; compare invokeTradeRouteListCb, which
    /// has its own meters for the list form.
    /// </summary>
    internal void invokeTradeRouteCb(TradeRouteInfo oInfo) {
      log("RCallbacks::TradeRoute() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iTradeRoute++;
      try {
        PRI_oCallbacks.TradeRoute(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iTradeRouteBad++;
        log("RCallbacks::TradeRoute() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iTradeRouteGood++;
    }

    /// <summary>
    /// Forwards a trade route list to the TradeRouteList handler with the usual count and rethrow.
    /// </summary>
    internal void invokeTradeRouteListCb(TradeRouteListInfo oInfo) {
      log("RCallbacks::TradeRouteList() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iTradeRouteList++;
      try {
        PRI_oCallbacks.TradeRouteList(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iTradeRouteListBad++;
        log("RCallbacks::TradeRouteList() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iTradeRouteListGood++;
    }

    /// <summary>
    /// Forwards P&amp;L replay data to the PnlReplay handler, logging entry at Information level
    /// before counting.
    /// </summary>
    internal void invokePnlReplayCb(PnlReplayInfo oInfo) {
      log("RCallbacks::PnlReplay() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iPnlReplay++;
      try {
        PRI_oCallbacks.PnlReplay(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iPnlReplayBad++;
        log("RCallbacks::PnlReplay() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iPnlReplayGood++;
    }

    /// <summary>
    /// Unlike every other wrapper here, this one writes no entry log, so a successful P&amp;L
    /// update leaves only the counter changes behind. It logs only when the handler throws.
    /// </summary>
    internal void invokePnlUpdateCb(PnlInfo oInfo) {
      INT_oCallbackMeters.PRO_iPnlUpdate++;
      try {
        PRI_oCallbacks.PnlUpdate(oInfo);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iPnlUpdateBad++;
        log("RCallbacks::PnlUpdate() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iPnlUpdateGood++;
    }

    /// <summary>
    /// The order-report wrappers from here on all log the report's OrderNum on entry. A null report
    /// therefore throws before its meter is counted, and the handler is never called.
    /// </summary>
    internal void invokeBustReportCb(OrderBustReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::BustReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iBustReport++;
      try {
        // The handler receives the same report object that was just logged; nothing is copied or
        // checked in between.
        PRI_oCallbacks.BustReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iBustReportBad++;
        log("RCallbacks::BustReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iBustReportGood++;
    }

    /// <summary>
    /// Forwards a cancel report to the CancelReport handler, tagging the entry log with the order
    /// number.
    /// </summary>
    internal void invokeCancelReportCb(OrderCancelReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::CancelReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iCancelReport++;
      try {
        PRI_oCallbacks.CancelReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iCancelReportBad++;
        log("RCallbacks::CancelReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iCancelReportGood++;
    }

    /// <summary>
    /// Forwards an order failure report. Its Bad counter tracks exceptions from the handler, not
    /// the order failure the report itself describes.
    /// </summary>
    internal void invokeFailureReportCb(OrderFailureReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::FailureReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iFailureReport++;
      try {
        PRI_oCallbacks.FailureReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iFailureReportBad++;
        log("RCallbacks::FailureReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iFailureReportGood++;
    }

    /// <summary>
    /// Forwards a fill report to the FillReport handler. The order number in the entry log lets a
    /// reader match fills to the other reports for the same order.
    /// </summary>
    internal void invokeFillReportCb(OrderFillReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::FillReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iFillReport++;
      try {
        PRI_oCallbacks.FillReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iFillReportBad++;
        log("RCallbacks::FillReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iFillReportGood++;
    }

    /// <summary>
    /// Forwards a modify report to the ModifyReport handler with order-number logging and standard
    /// counting.
    /// </summary>
    internal void invokeModifyReportCb(OrderModifyReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::ModifyReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iModifyReport++;
      try {
        PRI_oCallbacks.ModifyReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iModifyReportBad++;
        log("RCallbacks::ModifyReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iModifyReportGood++;
    }

    /// <summary>
    /// Forwards a not-cancelled report to the NotCancelledReport handler. A handler exception is
    /// logged, counted as Bad and rethrown like any other.
    /// </summary>
    internal void invokeNotCancelledReportCb(OrderNotCancelledReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::NotCancelledReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iNotCancelledReport++;
      try {
        PRI_oCallbacks.NotCancelledReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iNotCancelledReportBad++;
        log("RCallbacks::NotCancelledReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iNotCancelledReportGood++;
    }

    /// <summary>
    /// Forwards a not-modified report to the NotModifiedReport handler with the same sequence as
    /// invokeModifyReportCb but separate meters.
    /// </summary>
    internal void invokeNotModifiedReportCb(OrderNotModifiedReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::NotModifiedReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iNotModifiedReport++;
      try {
        PRI_oCallbacks.NotModifiedReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iNotModifiedReportBad++;
        log("RCallbacks::NotModifiedReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iNotModifiedReportGood++;
    }

    /// <summary>
    /// Forwards a reject report to the RejectReport handler. As with failure reports, the Bad
    /// counter reflects only handler exceptions.
    /// </summary>
    internal void invokeRejectReportCb(OrderRejectReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::RejectReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iRejectReport++;
      try {
        PRI_oCallbacks.RejectReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iRejectReportBad++;
        log("RCallbacks::RejectReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iRejectReportGood++;
    }

    /// <summary>
    /// Forwards an order status report to the StatusReport handler, logging the order number first.
    /// </summary>
    internal void invokeStatusReportCb(OrderStatusReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::StatusReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iStatusReport++;
      try {
        PRI_oCallbacks.StatusReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iStatusReportBad++;
        log("RCallbacks::StatusReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iStatusReportGood++;
    }

    /// <summary>
    /// Forwards a trade correction report to the TradeCorrectReport handler with the standard
    /// counters.
    /// </summary>
    internal void invokeTradeCorrectReportCb(OrderTradeCorrectReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::TradeCorrectReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iTradeCorrectReport++;
      try {
        PRI_oCallbacks.TradeCorrectReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iTradeCorrectReportBad++;
        log("RCallbacks::TradeCorrectReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iTradeCorrectReportGood++;
    }

    /// <summary>
    /// Forwards a trigger-pulled report; it is counted on meters separate from
    /// invokeTriggerReportCb even though both log the order number.
    /// </summary>
    internal void invokeTriggerPulledReportCb(OrderTriggerPulledReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::TriggerPulledReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iTriggerPulledReport++;
      try {
        PRI_oCallbacks.TriggerPulledReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iTriggerPulledReportBad++;
        log("RCallbacks::TriggerPulledReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iTriggerPulledReportGood++;
    }

    /// <summary>
    /// Forwards a trigger report to the TriggerReport handler with order-number logging and
    /// counting.
    /// </summary>
    internal void invokeTriggerReportCb(OrderTriggerReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::TriggerReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iTriggerReport++;
      try {
        PRI_oCallbacks.TriggerReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iTriggerReportBad++;
        log("RCallbacks::TriggerReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iTriggerReportGood++;
    }

    /// <summary>
    /// Takes the general OrderReport type and always calls the OtherReport handler. Because the
    /// method name differs from the typed wrappers, overload resolution never routes here by
    /// accident.
    /// </summary>
    internal void invokeOtherReportCb(OrderReport oReport) {
      StringBuilder oSb = new StringBuilder();
      oSb.AppendFormat("RCallbacks::OtherReport() : in ({0})", oReport.OrderNum);
      log(oSb.ToString(), TraceEventType.Information);

      INT_oCallbackMeters.PRO_iOtherReport++;
      try {
        PRI_oCallbacks.OtherReport(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iOtherReportBad++;
        log("RCallbacks::OtherReport() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iOtherReportGood++;
    }

    /// <summary>
    /// Forwards a SodReport to the SodUpdate handler. Its entry log carries no field from the
    /// report, so a null report reaches the handler.
    /// </summary>
    internal void invokeSodUpdateCb(SodReport oReport) {
      log("RCallbacks::SodUpdate() : in", TraceEventType.Information);

      INT_oCallbackMeters.PRO_iSodUpdate++;
      try {
        PRI_oCallbacks.SodUpdate(oReport);
      } catch (Exception e) {
        INT_oCallbackMeters.PRO_iSodUpdateBad++;
        log("RCallbacks::SodUpdate() : " + e.GetType() + " : " + e.Message + " : " + e.StackTrace, TraceEventType.Error);
        throw;
      }
      INT_oCallbackMeters.PRO_iSodUpdateGood++;
    }

    /// <summary>
    /// Plain read and write of the backing flag, with no lock or check; any code holding the engine
    /// can turn trading on or off.
    /// </summary>
    internal bool TradingEnabled {
      get { return PRI_bTradingEnabled; }
      set { PRI_bTradingEnabled = value; }
    }

    /// <summary>
    /// Exposes the flag recording whether the account list image has arrived, settable directly by
    /// callers in the assembly.
    /// </summary>
    internal bool RcvdAccountListImage {
      get { return PRI_bRcvdAccountListImage; }
      set { PRI_bRcvdAccountListImage = value; }
    }

    /// <summary>
    /// The connection properties are read-only here, so callers can use the connection objects but
    /// cannot replace them through these properties.
    /// </summary>
    internal MdConn MdConn {
      get { return PRI_oMdConn; }
    }

    internal TsConn TsConn {
      get { return PRI_oTsConn; }
    }

    internal IhConn IhConn {
      get { return PRI_oIhConn; }
    }

    internal PnlConn PnlConn {
      get { return PRI_oPnlConn; }
    }

    /// <summary>
    /// Session state is read and written without validation, so any SessionState value can be
    /// assigned in any order.
    /// </summary>
    internal SessionState SessionState {
      get { return PRI_eSessionState; }
      set { PRI_eSessionState = value; }
    }

    /// <summary>
    /// Directly readable and settable flag with no side effects on assignment.
    /// </summary>
    internal bool LogoutAsap {
      get { return PRI_bLogoutAsap; }
      set { PRI_bLogoutAsap = value; }
    }

    /// <summary>
    /// Writes order-number diagnostics into sb. A null or empty sOrderNum dumps every entry of
    /// PRI_oOrderNumDict, prefixed "on : ", and then every entry of PRI_oRqDict, prefixed "rq : ".
    /// A specific number is looked up only in PRI_oOrderNumDict.
    /// </summary>
    internal void displayOrderNum(StringBuilder sb, string sOrderNum) {
      OrderNumContext oOnc = null;
      // Enumeration runs while holding PRI_oOrdNumCtxLocker, so code that changes the dictionaries
      // under the same lock cannot do so during the loops.
      Monitor.Enter(this.PRI_oOrdNumCtxLocker);
      try {
        if (string.IsNullOrEmpty(sOrderNum)) {
          foreach (var onc in this.PRI_oOrderNumDict) {
            sb.Append("on : ");
            onc.Value.display(sb);
          }
          foreach (var rs in this.PRI_oRqDict) {
            sb.Append("rq : ");
            rs.Value.display(sb);
          }
        } else {
          if (this.PRI_oOrderNumDict.TryGetValue(sOrderNum, out oOnc) == true) {
            oOnc.display(sb);
          } else {
            // A miss appends a fixed message rather than throwing, so the caller always gets text
            // back.
            sb.Append("This order number was not found.\n");
          }
        }
      } finally {
        // Releasing in finally keeps the lock from staying held if a display call throws partway
        // through the dump.
        Monitor.Exit(this.PRI_oOrdNumCtxLocker);
      }
    }

    /// <summary>
    /// Writes price reference data into sb. An entry is looked up only when both exchange and
    /// symbol are non-empty. For example, sExch given with an empty sSym leaves sHash empty, and
    /// every instrument is dumped rather than those of one exchange.
    /// </summary>
    internal void displayPrd(StringBuilder sb, string sExch, string sSym) {
      PriceRefData oPrd = null;
      string sHash = string.Empty;
      if (!string.IsNullOrEmpty(sExch) && !string.IsNullOrEmpty(sSym)) {
        // The key is built by Utils.getHash from the exchange and symbol pair, and lookups below
        // use the same form.
        sHash = Utils.getHash(sExch, sSym);
      }

      // The hash is computed before locking, and the lock is taken on the dictionary object
      // itself, so it is held only for the lookup or dump.
      lock (this.PRI_oPrdDict) {
        if (string.IsNullOrEmpty(sHash)) {
          foreach (var k in this.PRI_oPrdDict) {
            // Each entry is followed by a newline, so a full dump prints one instrument block per
            // entry.
            k.Value.Dump(sb);
            sb.Append("\n");
          }
        } else {
          if (this.PRI_oPrdDict.TryGetValue(sHash, out oPrd) == true) {
            oPrd.Dump(sb);
            sb.Append("\n");
          } else {
            sb.Append("This instrument was not found.\n");
          }
        }
      }
    }
  }
}
