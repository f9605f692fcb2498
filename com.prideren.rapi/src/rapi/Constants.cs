/*
 * Holds the numeric and string constants the connection code uses: field ids for callback
 * parameters, request names and enumerated values that the services expect as strings, error codes
 * thrown through OMErrors, and reserved field ids of reply messages. Request names are sent as
 * field 0 of an OMNM, as IhConn and PnlConn do, and the bar type names are the values
 * IhConn.barTypeName picks from. Each string value equals its member name, so the text written
 * into a message is the constant's own name. ErrorIds supplies the codes the connections throw for
 * bad arguments, duplicate subscriptions and an unstarted connection.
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
    /// Several members are aliases of FieldIds or RetCode values, so they always follow those
    /// definitions.
    /// </summary>
    internal class BaseConstants
    {
        /// <summary>
        /// The CB_PARM_* ids and PARM_RP_REJECT_RPT_LST are literal numbers, not taken from
        /// FieldIds.
        /// </summary>
        public const int CB_PARM_EXCHANGE = 20001;
        public const int CB_PARM_SYMBOL = 20002;
        public const int ERROR_BAD_ARGUMENT = 6; // the code the records throw for a missing argument
        public const int ERROR_EMPTY_DOUBLE_VAL = 11; // and for a NaN FtoqPrice
        public const int PARM_EXCHANGE = FieldIds.MNM_EXCHANGE;
        public const int PARM_RP_REJECT_RPT_LST = 20006;
        public const int PARM_SSBODATEUTC = FieldIds.MNM_SECONDS_SINCE_BOE;
        public const int PARM_SYMBOL = FieldIds.MNM_SYMBOL;
        public const int PARM_USECS = FieldIds.MNM_USECS;
        /// <summary>
        /// The success code as an int, for comparison with the int reply codes the callbacks
        /// receive.
        /// </summary>
        public const int RPCODE_OK = (int)RetCode.Success;
        public const int SLC_CLOSE_PRICE = FieldIds.MNM_CLOSE_TRADE_PRICE;
        public const int SLC_CLOSING_INDICATOR = FieldIds.MNM_CLOSING_INDICATOR;
    }

    /// <summary>
    /// Request names and enumerated values sent as strings; most members are strings, with a few
    /// int codes among them.
    /// </summary>
    internal class Constants
    {
        public const string ADD_ACCOUNT = "ADD_ACCOUNT";
        public const string ASSIGN_ACCOUNT_TO_USER = "ASSIGN_ACCOUNT_TO_USER";
        public const string BAR_SUB_TYPE_CUSTOM = "BAR_SUB_TYPE_CUSTOM";
        /// <summary>
        /// The BAR_TYPE_* strings and GET_SINGLE_TICKS_BAR_TYPE are the values IhConn.barTypeName
        /// returns, and BAR_TYPE_MINUTE is its fallback.
        /// </summary>
        public const string BAR_TYPE_DAILY = "BAR_TYPE_DAILY";
        public const string BAR_TYPE_MINUTE = "BAR_TYPE_MINUTE";
        public const string BAR_TYPE_SECOND = "BAR_TYPE_SECOND";
        public const string BAR_TYPE_WEEKLY = "BAR_TYPE_WEEKLY";
        /// <summary>
        /// Integer codes, unlike the string constants around them.
        /// </summary>
        public const int BYTE_ENCODING_ASCII = 2;
        public const int BYTE_ENCODING_UTF8 = 3;
        public const string CANCEL_ORDER_RQ = "CANCEL_ORDER_RQ";
        public const string CHANGE_PASSWORD_RQ = "CHANGE_PASSWORD_RQ";
        public const string COMPLETION_REASON_FAILURE = "COMPLETION_REASON_FAILURE";
        public const string CREATE_USER_DEFINED_SPREAD_RQ = "CREATE_USER_DEFINED_SPREAD_RQ";
        public const string DAILY_TIME_BAR_PERIOD = "DAILY_TIME_BAR_PERIOD";
        public const string DEFAULT_ENVIRONMENT_KEY = "DEFAULT_ENVIRONMENT_KEY";
        public const string EXIT_POSITION_CONTRACTWISE_RQ = "EXIT_POSITION_CONTRACTWISE_RQ";
        public const string EXIT_POSITION_RQ = "EXIT_POSITION_RQ";
        public const string GET_ACCOUNTS_FCM_BY_STATUS_RQ = "GET_ACCOUNTS_FCM_BY_STATUS_RQ";
        public const string GET_ACCOUNTS_IB_BY_STATUS_RQ = "GET_ACCOUNTS_IB_BY_STATUS_RQ";
        public const string GET_EASY_TO_BORROW_LIST_RQ = "GET_EASY_TO_BORROW_LIST_RQ";
        public const string GET_EXCHANGE_ROUTES_RQ = "GET_EXCHANGE_ROUTES_RQ";
        public const string GET_PRODUCT_RMS_SETTINGS_RQ = "GET_PRODUCT_RMS_SETTINGS_RQ";
        public const string GET_SINGLE_TICKS_BAR_TYPE = "GET_SINGLE_TICKS_BAR_TYPE";
        public const string LINE_STATUS_CANCEL_FAILED = "LINE_STATUS_CANCEL_FAILED";
        public const string LINE_STATUS_COMPLETE = "LINE_STATUS_COMPLETE";
        public const string LINE_STATUS_MODIFY_FAILED = "LINE_STATUS_MODIFY_FAILED";
        public const string LINK_ORDERS_RQ = "LINK_ORDERS_RQ";
        public const string LIST_ACCTS_FCM_RQ = "LIST_ACCTS_FCM_RQ";
        public const string LIST_ACCTS_IB_RQ = "LIST_ACCTS_IB_RQ";
        public const string LIST_ACCTS_USER_RQ = "LIST_ACCTS_USER_RQ";
        public const string LIST_EXCHANGE_PERMISSIONS_RQ = "LIST_EXCHANGE_PERMISSIONS_RQ";
        public const string LOAD_REF_DATA_RQ = "LOAD_REF_DATA_RQ";
        public const string LOGIN_INFO_RQ = "LOGIN_INFO_RQ";
        public const string LOGIN_RQ = "LOGIN_RQ";
        public const string MODIFY_ACCOUNT = "MODIFY_ACCOUNT";
        public const string MODIFY_ORDER_REF_DATA_RQ = "MODIFY_ORDER_REF_DATA_RQ";
        public const string MODIFY_ORDER_RQ = "MODIFY_ORDER_RQ";
        public const string ORDER_OPERATION_TYPE_FOCCA = "ORDER_OPERATION_TYPE_FOCCA";
        public const string ORDER_OPERATION_TYPE_LIST = "ORDER_OPERATION_TYPE_LIST";
        public const string ORDER_QTY_CONDITION_DO_NOT_INCREASE = "ORDER_QTY_CONDITION_DO_NOT_INCREASE";
        public const string ORDER_TYPE_LIMIT = "ORDER_TYPE_LIMIT";
        public const string ORDER_TYPE_MARKET = "ORDER_TYPE_MARKET";
        public const string ORDER_TYPE_LMT_IF_TOUCHED = "ORDER_TYPE_LMT_IF_TOUCHED";
        public const string ORDER_TYPE_MKT_IF_TOUCHED = "ORDER_TYPE_MKT_IF_TOUCHED";
        public const string ORDER_TYPE_STOP_LIMIT = "ORDER_TYPE_STOP_LIMIT";
        public const string ORDER_TYPE_STOP_MARKET = "ORDER_TYPE_STOP_MARKET";
        public const string PACKAGE_NAME = "PACKAGE_NAME";
        /// <summary>
        /// The PRICE_ID_* members are integers as well.
        /// </summary>
        public const int PRICE_ID_BEST_ASK = 4;
        public const int PRICE_ID_BEST_BID = 5;
        public const int PRICE_ID_TRADE = 6;
        public const string PRICE_REF_DATA_RQ = "PRICE_REF_DATA_RQ";
        public const string PULL_ORDERS_RQ = "PULL_ORDERS_RQ";
        public const string RAPI_NAME = "RAPI_NAME";
        public const string RAPI_VERSION = "RAPI_VERSION";
        public const string REMOVE_ACCOUNT_FROM_USER = "REMOVE_ACCOUNT_FROM_USER";
        /// <summary>
        /// Sent by IhConn.getBars; REPLAY_TRADES_RQ is sent by rothTrade and RMS_CALC_PNL_RQ by
        /// PnlConn.rmsCalcPnl.
        /// </summary>
        public const string REPLAY_BARS_RQ = "REPLAY_BARS_RQ";
        public const string REPLAY_TRADES_RQ = "REPLAY_TRADES_RQ";
        public const string RMS_CALC_PNL_RQ = "RMS_CALC_PNL_RQ";
        public const string RENGINE_NAME = "RENGINE_NAME";
        public const string REPORT_TYPE_BUST = "REPORT_TYPE_BUST";
        public const string REPORT_TYPE_CANCEL = "REPORT_TYPE_CANCEL";
        public const string REPORT_TYPE_COMMISSION = "REPORT_TYPE_COMMISSION";
        public const string REPORT_TYPE_FAILURE = "REPORT_TYPE_FAILURE";
        public const string REPORT_TYPE_FILL = "REPORT_TYPE_FILL";
        public const string REPORT_TYPE_MODIFY = "REPORT_TYPE_MODIFY";
        public const string REPORT_TYPE_NOT_CNCLLD = "REPORT_TYPE_NOT_CNCLLD";
        public const string REPORT_TYPE_NOT_MODIFIED = "REPORT_TYPE_NOT_MODIFIED";
        public const string REPORT_TYPE_REJECT = "REPORT_TYPE_REJECT";
        public const string REPORT_TYPE_SOD = "REPORT_TYPE_SOD";
        public const string REPORT_TYPE_SOD_MODIFY = "REPORT_TYPE_SOD_MODIFY";
        public const string REPORT_TYPE_STATUS = "REPORT_TYPE_STATUS";
        public const string REPORT_TYPE_TRADE_CORRECT = "REPORT_TYPE_TRADE_CORRECT";
        public const string REPORT_TYPE_TRIGGER = "REPORT_TYPE_TRIGGER";
        public const string REPORT_TYPE_TRIGGER_PULLED = "REPORT_TYPE_TRIGGER_PULLED";
        public const string ROTH_FILLS_RQ = "ROTH_FILLS_RQ";
        public const string SHOW_BRACKETS_RQ = "SHOW_BRACKETS_RQ";
        public const string SHOW_BRACKET_STOPS_RQ = "SHOW_BRACKET_STOPS_RQ";
        public const string SHOW_ORDERS_RQ = "SHOW_ORDERS_RQ";
        public const string SHOW_ORDER_HISTORY_DATES_RQ = "SHOW_ORDER_HISTORY_DATES_RQ";
        public const string SHOW_ORDER_HISTORY_DETAIL_RQ = "SHOW_ORDER_HISTORY_DETAIL_RQ";
        public const string SHOW_ORDER_HISTORY_RQ = "SHOW_ORDER_HISTORY_RQ";
        public const string SHOW_ORDER_HISTORY_SUMMARY_RQ = "SHOW_ORDER_HISTORY_SUMMARY_RQ";
        public const string SHOW_QUOTES_RQ = "SHOW_QUOTES_RQ";
        public const string SUBMIT_BRACKET_RQ = "SUBMIT_BRACKET_RQ";
        public const string SUBMIT_OCA_RQ = "SUBMIT_OCA_RQ";
        public const string SUBMIT_ORDER_LIST_RQ = "SUBMIT_ORDER_LIST_RQ";
        public const string SUBMIT_ORDER_RQ = "SUBMIT_ORDER_RQ";
        public const string TICK_SIZE_TABLE_RQ = "TICK_SIZE_TABLE_RQ";
        public const string UPDATE_EASY_TO_BORROW_RQ_TYPE = "UPDATE_EASY_TO_BORROW_RQ_TYPE";
        public const string UPDATE_STOP_BRACKET_LEVEL_RQ = "UPDATE_STOP_BRACKET_LEVEL_RQ";
        public const string UPDATE_TARGET_BRACKET_LEVEL_RQ = "UPDATE_TARGET_BRACKET_LEVEL_RQ";
        public const string USER_TYPE_FCM = "USER_TYPE_FCM";
        public const string USER_TYPE_IB = "USER_TYPE_IB";
        public const string USER_TYPE_TRADER = "USER_TYPE_TRADER";
        public const string WEEKLY_TIME_BAR_PERIOD = "WEEKLY_TIME_BAR_PERIOD";
    }

    /// <summary>
    /// Codes passed to OMErrors.OMcreate; NO_ERROR is what havePrd compares the verifyPrd result
    /// against.
    /// </summary>
    internal class ErrorIds
    {
        /// <summary>
        /// INVALID_ARG is thrown for missing arguments, INVALID_STATE for a duplicate subscription,
        /// and NOT_STARTED when PRO_oOse is null.
        /// </summary>
        public const int INVALID_ARG = 101;
        public const int INVALID_STATE = 102;
        public const int INVALID_STATE_BECAUSE_DOING_OPPOSITE = 103;
        public const int NOT_STARTED = 104;
        public const int NO_ERROR = 0;
    }

    /// <summary>
    /// Reserved field ids in reply messages.
    /// </summary>
    internal class ReservedFids
    {
        public const int kOseRpCodeEmeraldRp = 32767;
        /// <summary>
        /// The same number the request callbacks read as the handle message's result code.
        /// </summary>
        public const int kOseRpCodeEmeraldRqHndl = 32764;
        public const int kOseSrcCodeEmeraldSessnGrp_S_54050 = 54050;
    }
}
