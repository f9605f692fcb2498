/*
 * Raises news alerts from news-change events for single symbols, symbol lists, portfolios or all
 * news. Subscribe wires one category-specific subscriber to NewsChanged. Each event is checked for
 * a usable item ID, trigger eligibility, an optional age limit and headline/source filters before
 * the main alert is raised. For the global category one news item can also raise extra alerts, one
 * per listed symbol that can trigger and is in regular hours.
 */
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PRIRONOR
{
    internal class MTAlertHandlerNews : MTAlertHandler
    {
        /// <summary>
        /// True when either filter text is present; the age limit and both filters apply only then.
        /// </summary>
        private bool CheckFilters = false;
        /// <summary>
        /// Filter text that threw during evaluation. While the alert's filter still equals it, that
        /// filter is skipped; changing the filter text makes it evaluate again.
        /// </summary>
        private string LastBadHeadlineFilter = null;
        private string LastBadSourceFilter = null;

        public MTAlertHandlerNews(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
        {
            CheckFilters = !string.IsNullOrWhiteSpace(AlertDef.FilterHeadline) || !string.IsNullOrWhiteSpace(AlertDef.FilterSource);
        }

        /// <summary>
        /// Builds the subscriber only once; later calls do nothing. Exceptions from building or
        /// subscribing are logged, not thrown.
        /// </summary>
        public override void Subscribe()
        {

            try
            {
                if (AlertSubscriber == null)
                {
                    switch (AlertDef.AlertCategory)
                    {
                        case MTAlertCategory.SingleSymbol:
                            AlertSubscriber = new MTAlertSubscriberSingleNews(this, AlertDef.GetSymbols(), NewsChanged);
                            break;
                        case MTAlertCategory.MultiSymbol:
                            AlertSubscriber = new MTAlertSubscriberMultiNews(this, AlertDef.GetSymbols(), NewsChanged);
                            break;
                        case MTAlertCategory.Portfolio:
                            AlertSubscriber = new MTAlertSubscriberPortNews(this, AlertDef.GetSymbols(), NewsChanged);
                            break;
                        case MTAlertCategory.Global:
                            AlertSubscriber = new MTAlertSubscriberGlobalNews(this, NewsChanged);
                            break;
                    }

                    AlertSubscriber.Subscribe();
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        public override void NewsChanged(object sender, NewsChangedEventArgs e)
        {
            if (e.NewsItemID == 0)
                return;

            SNews sNews = sender as SNews;
            DateTime currentTime  = Shared.MTUtil.UtcNowSynced;
            string symbolKey = null;
            string symbol = null;
            NewsItem newsItem = null;

            if (MTLogging.Level(LoggingLevel.Detail) && MTSettings.IsDeveloper)
                Debug.WriteLine($"ALERT - NEWS Changed notification: ALERT e.Symbol={e.Symbol}, e.NewsDate={e.NewsDate}, e.NewsItemID={e.NewsItemID}, e.ChangeType={e.ChangeType}");

            // Global alerts key on the news item ID, so each item is tracked separately; other
            // categories key on the symbol.
            if (AlertDef.AlertCategory == MTAlertCategory.Global)
                symbolKey = "GLNEWSID:" + e.NewsItemID.ToString(CultureInfo.InvariantCulture);
            else
            {
                symbolKey = e.Symbol;

                if (!CanTrigger(symbolKey))
                    return;

                symbol = e.Symbol;
                if (AlertDef.AlertCategory == MTAlertCategory.Portfolio && IgnoreSymbols != null && IgnoreSymbols.ContainsKey(symbol))
                {
                    if (MTLogging.Level(LoggingLevel.Normal))
                        Debug.WriteLine("ALERT - NEWS Changed notification - Symbol " + symbol + " is IGNORED");
                    return;
                }
            }

            string headline = null;
            string source = null;
            if (CheckFilters)
            {
                // Items older than MainDuration ticks are dropped. Example: with a 10-minute
                // duration, an item dated 15 minutes ago gives no alert.
                if (e.NewsDate.AddTicks(AlertDef.MainDuration) < currentTime)
                    return;

                newsItem = sNews.GetNewsItem(e.NewsItemID, false);

                headline = newsItem.Title;
                source = newsItem.Source;
                if (LastBadHeadlineFilter != AlertDef.FilterHeadline && string.IsNullOrWhiteSpace(AlertDef.FilterHeadline) == false)
                {
                    // A blank headline fails an active headline filter.
                    if (string.IsNullOrWhiteSpace(headline)) return;

                    bool found = false;
                    try
                    {
                        found = TextExpressionEval.CheckFilter(AlertDef.FilterHeadline, headline);
                    }
                    catch (Exception)
                    {
                        // A filter that cannot be evaluated counts as a match, so a malformed
                        // filter does not block alerts.
                        found = true;
                        LastBadHeadlineFilter = AlertDef.FilterHeadline;
                    }

                    if (!found) return;
                }
                if (LastBadSourceFilter != AlertDef.FilterSource && string.IsNullOrWhiteSpace(AlertDef.FilterSource) == false)
                {
                    if (string.IsNullOrWhiteSpace(source)) return;

                    bool found = false;
                    try
                    {
                        found = TextExpressionEval.CheckFilter(AlertDef.FilterSource, source);
                    }
                    catch (Exception)
                    {
                        found = true;
                        LastBadSourceFilter = AlertDef.FilterSource;
                    }

                    if (!found) return;
                }
            }

            bool isEligibleGlobalEvent = false;
            bool isRthGlobal = false;
            List<string> othereRthGlobal = null;
            if (AlertDef.AlertCategory == MTAlertCategory.Global)
            {
                // The main global alert also needs CanTrigger on the item key. Example: an event
                // listing three symbols, none in regular hours, raises nothing. Symbols in
                // IgnoreSymbols still count toward eligibility here.
                isRthGlobal = CanTrigger(symbolKey);
                othereRthGlobal = new List<string>();
                foreach (string msym in e.SymbolList)
                {
                    if (msym != "*ALL*" && CanTrigger(msym) && IsRTH(msym, out _))
                        othereRthGlobal.Add(msym);
                }
                // Conditions to be able to trigger 
                //      - at least one of my other symbols is RTH or
                //      - the event carries fewer than two symbols
                isEligibleGlobalEvent = othereRthGlobal.Count > 0 || e.SymbolList.Count < 2;
                isRthGlobal &= isEligibleGlobalEvent;
            }
            else
            {
                // Non-global alerts need only their own symbol in regular hours, since CanTrigger
                // already passed above.
                isEligibleGlobalEvent = IsRTH(symbolKey, out _);
                isRthGlobal = true;
            }

            if (isRthGlobal && isEligibleGlobalEvent)
            {
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    if (newsItem == null)
                        newsItem = sNews.GetNewsItem(e.NewsItemID, false);

                    // A global alert reports the first listed symbol that is not ignored, or no
                    // symbol if none is left.
                    symbol = newsItem.SymbolsList?.FirstOrDefault(X => IgnoreSymbols == null || IgnoreSymbols.ContainsKey(X) == false);
                }

                if (MTLogging.Level(LoggingLevel.Detail) && MTSettings.IsDeveloper)
                    Debug.WriteLine($"ALERT HANDLER={this.GetType()}, ID={AlertID}, TRIGGERED NEWS: Alert={AlertDef.Desc}, Symbol={e.Symbol}, NewsDate={e.NewsDate}, headline={headline}, source={source}");

                AlertManager.AlertTrigged(this, new AlertTriggerPayload {
                        Key = symbolKey,
                        AlertType = MTAlertType.News,
                        Symbol = string.IsNullOrWhiteSpace(symbol) ? null : new MTSymbol(symbol),
                        NewsItemID = e.NewsItemID
                    });
            }

            // If this is a global alert, and this event is global 
            if (othereRthGlobal != null && othereRthGlobal.Count > 0)
            {
                // Each counted symbol gets its own alert keyed as item key + ":!:" + symbol, with
                // the extra flag true. These are raised even when CanTrigger on the item key
                // blocked the main alert.
                foreach (var othSym in othereRthGlobal)
                {
                    if (IgnoreSymbols != null && IgnoreSymbols.ContainsKey(othSym))
                    {
                        if (MTLogging.Level(LoggingLevel.Normal))
                            Debug.WriteLine("ALERT - NEWS Changed notification - Symbol " + othSym + " is IGNORED");
                        continue;
                    }
                    AlertManager.AlertTrigged(this, new AlertTriggerPayload { Key = symbolKey + ":!:" + othSym, AlertType = MTAlertType.News, Symbol = new MTSymbol(othSym), NewsItemID = e.NewsItemID }, true);
                }
            }
        }

    }
}
