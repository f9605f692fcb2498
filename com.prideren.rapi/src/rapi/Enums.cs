/*
 * Declares the enumerations shared across the rapi namespace: alert, bar, callback and update
 * kinds, comparison operators, connection and session states and events, request states, return
 * codes, error numbers and subscription flags. Most are plain labels. ConnEvent and WeltenoErrors
 * use explicit numbers. SubscriptionFlags is a bit set that callers combine with bitwise OR.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.rapi
{
    /// <summary>
    /// AlertInfo.AlertType holds one of these values.
    /// </summary>
    public enum AlertType
    {
        ConnectionBroken,
        ConnectionClosed,
        ConnectionOpened,
        ForcedLogout,
        LoginComplete,
        LoginFailed,
        QuietHeartbeat,
        ServiceError,
    }

    /// <summary>
    /// BarReplayInfo.Type holds one of these. Undefined is value 0, so a new BarReplayInfo reads
    /// Undefined until Type is assigned.
    /// </summary>
    public enum BarType
    {
        Undefined,
        Daily,
        Minute,
        Range,
        Second,
        Tick,
        Volume,
        Weekly,
    }

    /// <summary>
    /// Undefined is value 0, so any info object whose CallbackType is never assigned reports
    /// Undefined.
    /// </summary>
    public enum CallbackType
    {
        Undefined,
        History,
        Image,
        Recap,
        Update,
    }

    /// <summary>
    /// TickSizeRow stores one of these for each of its two bounds, and Utils.compare applies it.
    /// </summary>
    public enum CmpOperator
    {
        None,
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
    }

    /// <summary>Rows of BaseConn.manageConnState's table (13 events; rows 1-3 and 12 have no event).</summary>
    public enum ConnEvent
    {
        /// <summary>
        /// The values are set by hand and leave 1 to 3 unused. Reordering the members does not
        /// renumber them, and a new event needs a value of its own.
        /// </summary>
        LoginEnter = 0,
        WeltenoLoginNotOk = 4,
        LoginExitNotOk = 5,
        LoginExitOk = 6,
        LogoutExitOk = 7,
        WeltenoLoginOk = 8,
        ConnClosed = 9,
        ConnBroken = 10,
        LogoutEnter = 11,
        LogoutExitNotOk = 12,
    }

    /// <summary>Columns of BaseConn.manageConnState's table.</summary>
    public enum ConnState
    {
        /// <summary>
        /// NotLoggedIn is value 0, so it is the default for any unassigned ConnState.
        /// </summary>
        NotLoggedIn,
        LoggingIn,
        LoggedIn,
        Closing,
        Closed,
        LoginFailed,
        LogoutFailed,
    }

    public enum ConnectionId
    {
        History,
        MarketData,
        PnL,
        Repository,
        TradingSystem,
    }

    public enum RetCode
    {
        /// <summary>
        /// Success is 0 and the others follow implicitly as 1 to 6, so inserting a member shifts
        /// every later value.
        /// </summary>
        Success = 0,
        DefNotFound,
        NotEntitled,
        NotFound,
        NotReady,
        NullArgument,
        ServiceError,
    }

    public enum RqState
    {
        /// <summary>
        /// Init is value 0. TickSizeTable starts in Init and counts as complete only at RpRcvd.
        /// </summary>
        Init,
        NoRq,
        RpRcvd,
        RqInit,
        RqNotSent,
        RqSent,
    }

    public enum SessionEvent
    {
        LoginEnter,
        LoginExitDontWaitForConnEvents,
        LoginExitWaitForConnEvents,
        LogoutEnter,
        LogoutExit,
        ShutdownEnter,
        ShutdownExit,
    }

    public enum SessionState
    {
        LoggedOut,
        LoggingIn,
        LoggedIn,
        LoggingOut,
        ShuttingDown,
        Shutdown,
    }

    /// <summary>
    /// Each member other than None is a separate bit, 1 &lt;&lt; 0 through 1 &lt;&lt; 17, so the
    /// members can be combined without overlap. None (0) is the empty set.
    /// </summary>
    [System.Flags]
    public enum SubscriptionFlags
    {
        None = 0,
        /// <summary>
        /// Example: Best | Quotes is 1 + 16384 = 16385, and testing (flags &amp; Quotes) != 0 picks
        /// out the second bit.
        /// </summary>
        Best = 1 << 0,
        Close = 1 << 1,
        ClosingIndicator = 1 << 2,
        HighBidLowAsk = 1 << 3,
        HighLow = 1 << 4,
        MarketMode = 1 << 5,
        MidPrice = 1 << 6,
        Open = 1 << 7,
        OpenInterest = 1 << 8,
        OpeningIndicator = 1 << 9,
        PriceLimit = 1 << 10,
        Prints = 1 << 11,
        PrintsCond = 1 << 12,
        ProjectedSettlement = 1 << 13,
        Quotes = 1 << 14,
        RefData = 1 << 15,
        Settlement = 1 << 16,
        TradeVolume = 1 << 17,
    }

    public enum UpdateType
    {
        /// <summary>
        /// Undefined is 0. EndQuoteInfo.isMatch matches a message only when Utils.getUpdateType
        /// yields End.
        /// </summary>
        Undefined,
        Begin,
        End,
        Middle,
        Solo,
    }

    public enum WeltenoErrors
    {
        /// <summary>
        /// Only the first value is explicit. The rest follow as 4002, 4003, 4004 and 4005, so the
        /// order of these members fixes their numbers.
        /// </summary>
        EC_RAPI_A_LOGOUT_RECURSE = 4001,
        EC_RAPI_E_ALREADY_LOGOUT,
        EC_RAPI_E_LAST_ERROR_SET,
        EC_RAPI_E_NOT_CONCURRENT,
        EC_RAPI_E_NO_ENGINE,
    }
}
