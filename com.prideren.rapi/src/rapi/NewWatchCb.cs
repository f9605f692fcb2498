/*
 * Turns watch notifications for a subscription into user callbacks. protectedNotify is the entry
 * point: an update goes straight to process, while a recap is first checked for a reply code on
 * the notification and on each reply message of the watch's response. Failures are reported
 * through processServiceError and rolled back by the context's undo. process finds or creates the
 * per-symbol context, fills its product reference data and tick-size table, then calls extract
 * once for each subscription flag bit set on the context. extract builds the matching info object,
 * stamps it with the user context and callback type, hands it to the engine, and records on the
 * symbol context which kinds were delivered so a recap does not deliver a kind again.
 */
using System;
using System.Collections;
using System.Diagnostics;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi
{
    class NewWatchCb : BaseWatchCb
    {
        // **********************************************************************
        // public method
        // constructor

    	/*
         * <summary>
         * Constructor.</summary>
         * 
         * <param name="oConn"> the connection object </param>
         */ 
        public NewWatchCb(BaseConn oConn) : base(oConn)
        {
        }


        // **********************************************************************
        // protected internal method

        protected internal override void protectedNotify(OMNM oNM, int iType, WatchInfo oWatch, Object oContext)
        {
            // Without a context there is nowhere to route callbacks, so the notification is
            // dropped. Every later step relies on the context being a NewWatchCtx, and a context
            // of another type throws InvalidCastException at the cast below.
            if (oContext == null)
            {
                return;
            }

            NewWatchCtx nwCtx = (NewWatchCtx)oContext;
            OMNM nmRcvd = null;

            // An update is a single message that goes to process directly; no reply code is
            // checked for it.
            if (iType == (int)CallbackType.Update)
            {
                process(nwCtx, oNM, iType);
                return;
            }

            // A recap carries reply codes at two levels: one on the notification itself and one on
            // each reply message. Callback types other than Update and Recap fall through both
            // branches and do nothing.
            if (iType == (int)CallbackType.Recap)
            {
                int iRpCode = 0;
                Utils.extractInt32(oNM, 32766, 0, 0, out iRpCode);
                // A nonzero top-level code means the whole request failed: the user is alerted,
                // the subscription is undone, and no reply message is looked at.
                if (iRpCode != 0)
                {
                    processServiceError(nwCtx, oNM, iType, iRpCode);
                    // undo receives the engine; for OuxsWatchCtx this unsubscribes by the key data
                    // the subscription was made with.
                    nwCtx.undo(PRO_oEngine, oNM, iType);
                    return;
                }
                // The reply messages come from the first response of the request held by the
                // watch, not from oNM.
                OMRequest rqOM = oWatch.getRqObj();
                OMResponse rpOM = rqOM.OMgetRp(0);
                IList nmLst = rpOM.OMgetRpMsgs();
                int iLstSz = nmLst.Count;
                int iGoodRps = 0;
                int iPdeRps = 0;
                int iErrRps = 0;
                bool bProcess = false;

                // An empty reply list ends the recap with no callback, alert or undo.
                if (iLstSz <= 0)
                {
                    return;
                }

                // Each reply is sorted by its own code from field 32764: 0 counts as good and is
                // processed at once, while 7 and any other code are counted separately and
                // skipped. iRpCode is overwritten on every pass, so after the loop it holds the
                // last reply's code.
                for (int i = 0; i < iLstSz; i++)
                {
                    nmRcvd = (OMNM)nmLst[i];
                    Utils.extractInt32(nmRcvd, 32764, 0, 0, out iRpCode);
                    if (iRpCode == 0)
                    {
                        iGoodRps++;
                        bProcess = true;
                    }
                    else if (iRpCode == 7)
                    {
                        iPdeRps++;
                        bProcess = false;
                    }
                    else
                    {
                        iErrRps++;
                        bProcess = false;
                    }

                    if (bProcess)
                    {
                        // Good replies are processed as they are met, so their callbacks have
                        // already gone out even if the recap is rolled back after the loop.
                        process(nwCtx, nmRcvd, iType);
                    }
                }

                // When every reply carries code 7 and the context's flags are exactly RefData, the
                // recap ends quietly with no alert or undo. If any other flag is set alongside
                // RefData the equality fails, and the next block reports the replies instead.
                if (iPdeRps > 0 && iErrRps == 0 && iGoodRps == 0 && nwCtx.Flags == SubscriptionFlags.RefData)
                {
                    return;
                }

                // The subscription is rolled back only when no reply was good; one good reply
                // keeps it alive even if others failed. The alert carries the last reply's code:
                // codes 7 then 3 report 3, while codes 3 then 7 report 7.
                if (iErrRps > 0 || iPdeRps > 0)
                {
                    if (iGoodRps == 0)
                    {
                        processServiceError(nwCtx, oNM, iType, iRpCode);
                        nwCtx.undo(PRO_oEngine, oNM, iType);
                    }
                }
            }
        }


        /// <summary>
        /// Delivers the parts of one message that belong to the single flag eFlag; process calls it
        /// once per set flag bit. Most kinds follow one pattern: the kind's isMatch must hold, a
        /// recap is dropped when the symbol context already marks that kind received, and the mark
        /// is set after the engine callback. So a kind can come from a recap at most once and never
        /// after an update for it, while updates always pass.
        /// </summary>
        protected internal void extract(NewWatchCtx oCtx, SubSymCtx oSymCtx,
                                        OMNM oNM, int iType, SubscriptionFlags eFlag)
        {
            AskInfo oAsk, oWAsk;
            BidInfo oBid, oWBid;
            string sUType;
            UpdateType ePUType, eQUType;

            switch (eFlag)
            {
                case SubscriptionFlags.Prints:
                    if (! TradeInfo.isMatch(oNM, false) )
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdPrints == true)
                    {
                        break;
                    }
                    TradeInfo oTrd = new TradeInfo(oNM, oSymCtx.Prd, false);
                    oTrd.Context = oCtx.Context;
                    // Casting iType passes the notification's own type through, so the user sees
                    // Recap or Update as it arrived.
                    oTrd.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeTradePrintCb(oTrd);
                    oSymCtx.PRO_bRcvdPrints = true;
                    break;
                case SubscriptionFlags.Quotes:
                    // Quotes come only from updates; a recap delivers none, and no received mark
                    // is kept for them.
                    if (iType == (int)CallbackType.Recap)               // do not support
                    {
                        break;
                    }

                    // don't do quote and best quote in the same time
                    if (oSymCtx.GobWatchCtx != null && oSymCtx.GobWatchCtx.Watch != null)
                    {
                        break;
                    }

                    // The two-argument isMatch overloads are used here, unlike the Best case
                    // below; a message can match ask, bid, both or neither.
                    bool bIsAsk = AskInfo.isMatch(oNM, true);
                    bool bIsBid = BidInfo.isMatch(oNM, true);

                    // The end-quote and order-book branches below are reached only when neither
                    // side matched.
                    if (bIsAsk || bIsBid )
                    {
                        AskInfo oQskInfo = null;
                        BidInfo oQbidInfo = null;

                        sUType = oNM.OMgetDataString(57608, 0);   // 57608 :: USTR_W
                        // The message's own update type is the base for every quote sent from it.
                        UpdateType oUType = Utils.getUpdateType(sUType);
                        eQUType = UpdateType.Undefined;
                        ePUType = UpdateType.Undefined;
                  
                        // A message holding both sides is split into an ask and then a bid, and
                        // the update type is remapped so the pair stays inside the message's
                        // group. Solo gives ask Begin and bid End, Begin gives Begin and Middle,
                        // Middle gives Middle and Middle, and End gives Middle and End. Any other
                        // type leaves the case and sends nothing.
                        if (bIsAsk && bIsBid )
                        {
                            if (oUType == UpdateType.Solo)
                            {
                                eQUType = UpdateType.Begin;
                                ePUType = UpdateType.End;
                            }
                            else if (oUType == UpdateType.Begin)
                            {
                                eQUType = UpdateType.Begin;
                                ePUType = UpdateType.Middle;
                            }
                            else if (oUType == UpdateType.Middle)
                            {
                                eQUType = UpdateType.Middle;
                                ePUType = UpdateType.Middle;
                            }
                            else if (oUType == UpdateType.End)
                            {
                                eQUType = UpdateType.Middle;
                                ePUType = UpdateType.End;
                            }
                            else
                            {
                                break;
                            }

                            // invoke ASK
                            oQskInfo = new AskInfo();
                            oQskInfo.extract(oNM, oSymCtx.Prd, true);
                            oQskInfo.UpdateType = eQUType;
                            oQskInfo.Context = oCtx.Context;
                            oQskInfo.CallbackType = CallbackType.Update;
                            // Order matters here: the ask carries the earlier half of the remapped
                            // pair, so invoking the bid first would let an End reach the user
                            // before its Begin.
                            PRO_oEngine.invokeAskQuoteCb(oQskInfo);
                            // invoke BID
                            oQbidInfo = new BidInfo();
                            oQbidInfo.extract(oNM, oSymCtx.Prd, true);
                            oQbidInfo.UpdateType = ePUType;
                            oQbidInfo.Context = oCtx.Context;
                            oQbidInfo.CallbackType = CallbackType.Update;
                            PRO_oEngine.invokeBidQuoteCb(oQbidInfo);
                        }
                        else if (bIsAsk)
                        {
                            // invoke ask
                            oAsk = new AskInfo();
                            // A single-sided quote keeps the message's update type unchanged.
                            oAsk.extract(oNM, oSymCtx.Prd, true);
                            oAsk.UpdateType = oUType;
                            oAsk.Context = oCtx.Context;
                            oAsk.CallbackType = CallbackType.Update;
                            PRO_oEngine.invokeAskQuoteCb(oAsk);
                        }
                        else if (bIsBid)
                        {
                            // invoke bid
                            oBid = new BidInfo();
                            oBid.extract(oNM, oSymCtx.Prd, true);
                            oBid.UpdateType = oUType;
                            oBid.Context = oCtx.Context;
                            oBid.CallbackType = CallbackType.Update;
                            PRO_oEngine.invokeBidQuoteCb(oBid);
                        }
                    }
                    else if (EndQuoteInfo.isMatch(oNM))
                    {
                        // invoke end quote
                        EndQuoteInfo oEndQ = new EndQuoteInfo(oNM);
                        oEndQ.Context = oCtx.Context;
                        oEndQ.CallbackType = CallbackType.Update;
                        PRO_oEngine.invokeEndQuoteCb(oEndQ);
                    }
                    else if (OrderBookInfo.isMatch(oNM, iType))
                    {
                        // invoke order book info
                        OrderBookInfo oOrdbk = new OrderBookInfo();
                        // OrderBookInfo.isMatch receives iType, which is always Update here
                        // because recaps left the case earlier.
                        oOrdbk.extract(oNM);
                        oOrdbk.CallbackType = CallbackType.Update;
                        oOrdbk.Context = oCtx.Context;
                        PRO_oEngine.invokeLimitOrderBookCb(oOrdbk);
                    }
                    break;
                case SubscriptionFlags.Best:
                    // Best quotes use the one-argument isMatch overloads and keep a separate
                    // received mark for each side, so a message can fill either side or both.
                    bool bIsWAsk = AskInfo.isMatch(oNM);
                    bool bIsWBid = BidInfo.isMatch(oNM);
                    if (bIsWAsk && !bIsWBid)
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdBestAsk == true)
                        {
                            break;
                        }
                        oWAsk = new AskInfo(oNM, oSymCtx.Prd, false);
                        oWAsk.Context = oCtx.Context;
                        oWAsk.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeBestAskQuoteCb(oWAsk);
                        oSymCtx.PRO_bRcvdBestAsk = true;
                    }
                    else if (!bIsWAsk && bIsWBid)
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdBestBid == true)
                        {
                            break;
                        }
                        oWBid = new BidInfo(oNM, oSymCtx.Prd, false);
                        oWBid.Context = oCtx.Context;
                        oWBid.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeBestBidQuoteCb(oWBid);
                        oSymCtx.PRO_bRcvdBestBid = true;
                    }
                    else if (bIsWAsk && bIsWBid)
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdBestAsk == true && oSymCtx.PRO_bRcvdBestBid == true)
                        {
                            break;
                        }
                        oWAsk = new AskInfo(oNM, oSymCtx.Prd, false);
                        oWBid = new BidInfo(oNM, oSymCtx.Prd, false);
                        oWAsk.Context = oCtx.Context;
                        oWBid.Context = oCtx.Context;
                        oWAsk.CallbackType = (CallbackType)iType;
                        oWBid.CallbackType = (CallbackType)iType;
                        if (iType == (int)CallbackType.Recap)
                        {
                            // When one side already came in, only the missing side is delivered
                            // from the recap. Both sides are then marked received.
                            if ((oSymCtx.PRO_bRcvdBestAsk == false) && (oSymCtx.PRO_bRcvdBestBid == false))
                            {
                                PRO_oEngine.invokeBestBidAskQuoteCb(oWBid, oWAsk);
                            }
                            else if ((oSymCtx.PRO_bRcvdBestAsk == true) && (oSymCtx.PRO_bRcvdBestBid == false))
                            {
                                PRO_oEngine.invokeBestBidQuoteCb(oWBid);
                            }
                            else
                            {
                                // This else is reached only with the ask mark unset and the bid
                                // mark set. Recaps with both marks set left above, and both marks
                                // unset was the first test.
                                PRO_oEngine.invokeBestAskQuoteCb(oWAsk);
                            }
                            oSymCtx.PRO_bRcvdBestAsk = true;
                            oSymCtx.PRO_bRcvdBestBid = true;
                        }
                        else
                        {
                            // Updates always deliver both sides together, whatever was received
                            // before.
                            PRO_oEngine.invokeBestBidAskQuoteCb(oWBid, oWAsk);
                            oSymCtx.PRO_bRcvdBestAsk = true;
                            oSymCtx.PRO_bRcvdBestBid = true;
                        }
                    }
                    break;
                case SubscriptionFlags.Close:
                    if (! ClosePriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdClose == true)
                    {
                        break;
                    }
                    ClosePriceInfo oClosePrice = new ClosePriceInfo(oNM, oSymCtx.Prd);
                    oClosePrice.Context = oCtx.Context;
                    oClosePrice.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeClosePriceCb(oClosePrice);
                    oSymCtx.PRO_bRcvdClose = true;
                    break;
                case SubscriptionFlags.PrintsCond:
                    // Trades are handled twice, once under Prints with the false arguments and
                    // once here with true. Each pass has its own received mark and callback.
                    if (!TradeInfo.isMatch(oNM, true))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdPrintsCond == true)
                    {
                        break;
                    }
                    TradeInfo oTradeWP = new TradeInfo(oNM, oSymCtx.Prd, true);
                    oTradeWP.Context = oCtx.Context;
                    oTradeWP.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeTradeConditionCb(oTradeWP);
                    oSymCtx.PRO_bRcvdPrintsCond = true;
                    break;
                case SubscriptionFlags.Settlement:
                    if (! SettlementPriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdSettlement == true )
                    {
                        break;
                    }
                    SettlementPriceInfo oSettle = new SettlementPriceInfo(oNM, oSymCtx.Prd);
                    oSettle.Context = oCtx.Context;
                    oSettle.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeSettlementPriceCb(oSettle);
                    oSymCtx.PRO_bRcvdSettlement = true;
                    break;
                case SubscriptionFlags.Open:
                    if (! OpenPriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdOpen == true)
                    {
                        break;
                    }
                    OpenPriceInfo oOpen = new OpenPriceInfo(oNM, oSymCtx.Prd);
                    oOpen.Context = oCtx.Context;
                    oOpen.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeOpenPriceCb(oOpen);
                    oSymCtx.PRO_bRcvdOpen = true;
                    break;
                case SubscriptionFlags.ClosingIndicator:
                    if (! ClosingIndicatorInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdClosingIndicator == true)
                    {
                        break;
                    }
                    ClosingIndicatorInfo oCInd = new ClosingIndicatorInfo(oNM, oSymCtx.Prd);
                    oCInd.Context = oCtx.Context;
                    oCInd.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeClosingIndicatorCb(oCInd);
                    oSymCtx.PRO_bRcvdClosingIndicator = true;
                    break;
                case SubscriptionFlags.OpeningIndicator:
                    if (!OpeningIndicatorInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdOpeningIndicator == true)
                    {
                        break;
                    }
                    OpeningIndicatorInfo oOInd = new OpeningIndicatorInfo(oNM, oSymCtx.Prd);
                    oOInd.Context = oCtx.Context;
                    oOInd.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeOpeningIndicatorCb(oOInd);
                    oSymCtx.PRO_bRcvdOpeningIndicator = true;
                    break;
                case SubscriptionFlags.MarketMode:
                    if (! MarketModeInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdMarketMode == true)
                    {
                        break;
                    }
                    MarketModeInfo oMMode = new MarketModeInfo(oNM, oSymCtx.Prd);
                    oMMode.Context = oCtx.Context;
                    oMMode.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeMarketModeCb(oMMode);
                    oSymCtx.PRO_bRcvdMarketMode = true;
                    break;
                case SubscriptionFlags.HighLow:
                    // HighLow handles two kinds in one case. A break leaves the whole case, so on
                    // a recap with the high already marked received, the low in the same message
                    // is skipped too. When the high does not match, the low is still checked.
                    if (HighPriceInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdHigh == true)
                        {
                            break;
                        }
                        HighPriceInfo oHigh = new HighPriceInfo(oNM, oSymCtx.Prd);
                        oHigh.Context = oCtx.Context;
                        oHigh.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeHighPriceCb(oHigh);
                        oSymCtx.PRO_bRcvdHigh = true;
                    }
                    if (! LowPriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdLow == true)
                    {
                        break;
                    }
                    LowPriceInfo oLowHigh = new LowPriceInfo(oNM, oSymCtx.Prd);
                    oLowHigh.Context = oCtx.Context;
                    oLowHigh.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeLowPriceCb(oLowHigh);
                    oSymCtx.PRO_bRcvdLow = true;
                    break;
                case SubscriptionFlags.OpenInterest:
                    if (!OpenInterestInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdOpenInterest == true)
                    {
                        break;
                    }
                    OpenInterestInfo oOpenInt = new OpenInterestInfo(oNM, oSymCtx.Prd);
                    oOpenInt.Context = oCtx.Context;
                    oOpenInt.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeOpenInterestCb(oOpenInt);
                    oSymCtx.PRO_bRcvdOpenInterest = true;
                    break;
                case SubscriptionFlags.RefData:
                    // Same two-part layout as HighLow: a break on the first part's recap check
                    // also skips AuxRefData in the same message.
                    if (RefDataInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdRefData == true)
                        {
                            break;
                        }
                        RefDataInfo oRefData = new RefDataInfo(oNM);
                        oRefData.Context = oCtx.Context;
                        oRefData.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeRefDataCb(oRefData);
                        oSymCtx.PRO_bRcvdRefData = true;
                    }
                    if (!AuxRefDataInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdAuxRefData == true)
                    {
                        break;
                    }
                    AuxRefDataInfo oAux = new AuxRefDataInfo(oNM);
                    oAux.Context = oCtx.Context;
                    oAux.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeAuxRefDataCb(oAux);
                    oSymCtx.PRO_bRcvdAuxRefData = true;
                    break;
                case SubscriptionFlags.TradeVolume:
                    if (!TradeVolumeInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdTradeVolume == true)
                    {
                        break;
                    }
                    TradeVolumeInfo oVolume = new TradeVolumeInfo(oNM, oSymCtx.Prd);
                    oVolume.Context = oCtx.Context;
                    oVolume.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeTradeVolumeCb(oVolume);
                    oSymCtx.PRO_bRcvdTradeVolume = true;
                    break;
                case SubscriptionFlags.MidPrice:
                    // Same two-part layout: a recap break for the mid price also skips the close
                    // mid price in the same message.
                    if (MidPriceInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdMidPrice == true)
                        {
                            break;
                        }
                        MidPriceInfo oMid = new MidPriceInfo(oNM, oSymCtx.Prd);
                        oMid.Context = oCtx.Context;
                        oMid.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeMidPriceCb(oMid);
                        oSymCtx.PRO_bRcvdMidPrice = true;
                    }
                    if (!CloseMidPriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdCloseMidPrice == true )
                    {
                        break;
                    }
                    CloseMidPriceInfo oCmid = new CloseMidPriceInfo(oNM, oSymCtx.Prd);
                    oCmid.Context = oCtx.Context;
                    oCmid.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeCloseMidPriceCb(oCmid);
                    oSymCtx.PRO_bRcvdCloseMidPrice = true;
                    break;
                case SubscriptionFlags.HighBidLowAsk:
                    // Same two-part layout: a recap break for the high bid also skips the low ask
                    // in the same message.
                    if (HighBidPriceInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdHighBid == true)
                        {
                            break;
                        }
                        HighBidPriceInfo oHBid = new HighBidPriceInfo(oNM, oSymCtx.Prd);
                        oHBid.Context = oCtx.Context;
                        oHBid.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeHighBidPriceCb(oHBid);
                        oSymCtx.PRO_bRcvdHighBid = true;
                    }
                    if (!LowAskPriceInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdLowAsk == true)
                    {
                        break;
                    }
                    LowAskPriceInfo oLAsk = new LowAskPriceInfo(oNM, oSymCtx.Prd);
                    oLAsk.Context = oCtx.Context;
                    oLAsk.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeLowAskPriceCb(oLAsk);
                    oSymCtx.PRO_bRcvdLowAsk = true;
                    break;
                case SubscriptionFlags.PriceLimit:
                    // Same two-part layout: a recap break for the high limit also skips the low
                    // limit in the same message.
                    if (HighPriceLimitInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdHighPriceLimit == true)
                        {
                            break;
                        }
                        HighPriceLimitInfo oHLim = new HighPriceLimitInfo(oNM, oSymCtx.Prd);
                        oHLim.Context = oCtx.Context;
                        oHLim.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeHighPriceLimitCb(oHLim);
                        oSymCtx.PRO_bRcvdHighPriceLimit = true;
                    }
                    if (!LowPriceLimitInfo.isMatch(oNM))
                    {
                        break;
                    }
                    if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdLowPriceLimit == true)
                    {
                        break;
                    }
                    LowPriceLimitInfo oLLim = new LowPriceLimitInfo(oNM, oSymCtx.Prd);
                    oLLim.Context = oCtx.Context;
                    oLLim.CallbackType = (CallbackType)iType;
                    PRO_oEngine.invokeLowPriceLimitCb(oLLim);
                    oSymCtx.PRO_bRcvdLowPriceLimit = true;
                    break;
                case SubscriptionFlags.ProjectedSettlement:
                    // A single kind here; a message that does not match leaves without any
                    // callback.
                    if (ProjectedSettlementPriceInfo.isMatch(oNM))
                    {
                        if (iType == (int)CallbackType.Recap && oSymCtx.PRO_bRcvdProjectedSettlement == true)
                        {
                            break;
                        }
                        ProjectedSettlementPriceInfo oProj = new ProjectedSettlementPriceInfo(oNM, oSymCtx.Prd);
                        oProj.Context = oCtx.Context;
                        oProj.CallbackType = (CallbackType)iType;
                        PRO_oEngine.invokeProjectedSettlementPriceCb(oProj);
                        oSymCtx.PRO_bRcvdProjectedSettlement = true;
                    }
                    break;
            }
        }


        // **********************************************************************
        // internal method

        internal void process(NewWatchCtx oCtx, OMNM oNM, int iType)
        {
            // Resolves the per-symbol context for a message through the context's own findSymCtx
            // and addSymCtx, then fans the message out to extract for each flag.
            SubSymCtx oSymCtx = null;

            oSymCtx = oCtx.findSymCtx(oNM);

            Debug.WriteLine("NewWatchCb.get/build PriceRefData");
            // Updates for a symbol not seen yet are ignored, so contexts, products and tick-size
            // tables are created only from recap messages.
            if (oSymCtx == null && iType == (int)CallbackType.Update)
            {
                return;
            }

            if (oSymCtx == null)
            {
                // A null from addSymCtx stops processing of this message.
                oSymCtx = oCtx.addSymCtx(oNM);
                if (oSymCtx == null)
                {
                    return;
                }
                string sSym = oNM.OMgetDataString(10100, 0);
                string sExch = oNM.OMgetDataString(10101, 0);
                // The context is already added when this check fails, but its product stays null.
                // Every later message for that symbol then stops at the null-product check below.
                if (string.IsNullOrEmpty(sSym) || string.IsNullOrEmpty(sExch))
                {
                    return;
                }
                // The product must exist before extract runs, because every info object is built
                // from oSymCtx.Prd.
                oSymCtx.Prd = PRO_oEngine.addPrd(sExch, sSym);

                oSymCtx.Prd.extractPriceRefData(oNM);

                // Tick-size tables are shared by type through the engine: the table is fetched or
                // created, and its definition is requested only when it is incomplete and no
                // request has gone out. Marking RqSent keeps other symbols with the same type from
                // sending a second request. The product points at the table even before the table
                // is complete.
                if (oSymCtx.Prd.TickSizeType != null && !"".Equals(oSymCtx.Prd.TickSizeType))
                {
                    TickSizeTable oTstbl = null;
                    if (!PRO_oEngine.TryGetTst(oSymCtx.Prd.TickSizeType, out oTstbl))
                    {
                        oTstbl = PRO_oEngine.addTst(oSymCtx.Prd.TickSizeType);
                    }

                    if (!oTstbl.isComplete() && oTstbl.PRO_eRqState == RqState.RqNotSent)
                    {
                        TstDefRqCtx oRqCtx = new TstDefRqCtx(null, oSymCtx.Prd.TickSizeType);
                        PRO_oEngine.giveTstypeTbl(oRqCtx);
                        oTstbl.PRO_eRqState = RqState.RqSent;
                    }
                    oSymCtx.Prd.TickSizeTable = oTstbl;
                }
            }

            if (oSymCtx == null || oSymCtx.Prd == null)
            {
                return;
            }

            SubscriptionFlags eFlag = SubscriptionFlags.None;
            // i walks 1, 2, 4 up to 131072, eighteen single bits, and stops at 262144. Each bit
            // also set in oCtx.Flags gets one extract call, lowest bit first. Flag bits beyond
            // these eighteen are never passed to extract.
            for (int i = 1; i <= 262143; i *= 2)
            {
                eFlag = (SubscriptionFlags)i;
                if ((eFlag & oCtx.Flags) != 0)
                {
                    extract(oCtx, oSymCtx, oNM, iType, eFlag);
                }
            }

            // Price reference data is refreshed from every matching message, updates included,
            // after this message's callbacks have gone out. On a new symbol's first recap it is
            // extracted a second time, and the tick-size steps repeat without a new request
            // because the table's state is already RqSent.
            if (PriceRefData.isMatch(oNM))
            {
                oSymCtx.Prd.extractPriceRefData(oNM);

                if (oSymCtx.Prd.TickSizeType != null && !"".Equals(oSymCtx.Prd.TickSizeType))
                {
                    TickSizeTable oTstbl = null ;
                    if (!PRO_oEngine.TryGetTst(oSymCtx.Prd.TickSizeType, out oTstbl))
                    {
                        oTstbl = PRO_oEngine.addTst(oSymCtx.Prd.TickSizeType);
                    }

                    if (!oTstbl.isComplete() && oTstbl.PRO_eRqState == RqState.RqNotSent)
                    {
                        TstDefRqCtx oRqCtx = new TstDefRqCtx(null, oSymCtx.Prd.TickSizeType);
                        PRO_oEngine.giveTstypeTbl(oRqCtx);
                        oTstbl.PRO_eRqState = RqState.RqSent;
                    }
                    oSymCtx.Prd.TickSizeTable = oTstbl;
                }
            }
        }


        private void processServiceError(NewWatchCtx oCtx, OMNM oNM, int iType, int iRpCode)
        {
            // Builds a ServiceError alert on the connection. Symbol and exchange come from the
            // same request fields that process reads as symbol and exchange, and stay empty when
            // the context has no watch or the watch has no request. The text comes from the
            // context's buildErrorMsg, so the wording depends on the context type.
            String sExch = String.Empty;
            String sSym = String.Empty;

            // figureout Sym and Exchange to fill in msg of AlertInfo
            WatchInfo oWioInfo = oCtx.Watch;
            OMRequest nmRq;
            OMNM nm;
            if (oWioInfo != null)
            {
                nmRq = oWioInfo.getRqObj();
                if (nmRq != null)
                {
                    nm= nmRq.OMgetRqNM();
                    sExch = nm.OMgetDataString(10101, 0);
                    sSym = nm.OMgetDataString(10100, 0);
                }
            }

            // invoke AlertCb to notify user
            AlertInfo oAlert = new AlertInfo();
            oAlert.ConnectionId = PRO_oConn.ConnectionId;
            oAlert.AlertType = AlertType.ServiceError;
            oAlert.Message = oCtx.buildErrorMsg(iRpCode);
            oAlert.RpCode = iRpCode;
            oAlert.Symbol = sSym;
            oAlert.Exchange = sExch;
            PRO_oConn.invokeAlertCb(oAlert);
        }
    }
}
