/*
 * Holds the integer identifiers that name message fields, grouped under headings and listed in
 * ascending numeric order, together with two static checks that tell whether an identifier falls
 * in the block set aside for the API. Both checks read only the constants MNM_RSVD_MNM_MIN and
 * MNM_RSVD_MNM_MAX, and one of them also reads MNM_REQUEST. They hold no state, so the order of
 * calls does not matter. The class is partial, so more FieldIds members can be declared elsewhere.
 */
namespace com.prideren.rapi
{
    /** 
     * OMnet Field ID definitions class for RApiPlus using OMnet protocol Version 9.4<p> 
     */
    internal partial class FieldIds
    {
        /**
         * \cond HIDDEN_SYMBOLS
         */
        public static bool isApiReservedFieldId(int iFieldId)
        {
            // Both ends of the range are inclusive: 32000 and 32767 return true, while 31999 and
            // 32768 return false. Unlike IsApiReservedFieldId below, this check does not treat
            // MNM_REQUEST (0) as reserved, so the two checks give different answers for 0, and a
            // caller has to pick the rule it needs. Negative ids, and every constant here outside
            // 32000–32767, return false.
            return ((iFieldId >= MNM_RSVD_MNM_MIN) && (iFieldId <= MNM_RSVD_MNM_MAX));
        }
        /**
         * \endcond
         */
        /*
         * The following are the APIs used to check for Reserved MNM Field IDs<p>
         */
        /// <summary>Identifies if the field ID is reserved for API use.</summary><param name="iFieldId">The value to be verified.</param><returns>True, if value is reserved for API use; else false.</returns>
        public static bool IsApiReservedFieldId(int iFieldId)
        {
            // This is the same inclusive range as the lowercase check. For example, 32766
            // (MNM_RESPONSE_CODE) and 32767 (MNM_RESPONSE, equal to the upper bound) both return
            // true here.
            if (iFieldId >= MNM_RSVD_MNM_MIN && iFieldId <= MNM_RSVD_MNM_MAX)
            {
                return true;
            }
            // This is reached only for ids outside the reserved block. It adds one extra case, 0,
            // so MNM_REQUEST counts as reserved even though it lies far below MNM_RSVD_MNM_MIN.
            if (iFieldId == MNM_REQUEST)
            {
                return true;
            }
            // Any other id ends here as not reserved. Examples are 10100 (MNM_SYMBOL) and 40000
            // (MNM_TP_USR_MAX_COUNT, the first value past the block).
            return false;
        }
        /* Generic Template Request and Response Fields */
        public const int MNM_REQUEST = 0;
        /* Market Data Fields */
        public const int MNM_SYMBOL_NAME = 3;
        /// <summary>
        /// Field ids form a sparse, increasing sequence rather than a dense enumeration. Gaps such
        /// as 4–5 or 7–10 have no name in this class, so a lookup by value must allow for ids that
        /// match no constant here.
        /// </summary>
        public const int MNM_TRADE_PRICE = 6;
        public const int MNM_NET_CHANGE = 11;
        public const int MNM_HIGH_PRICE = 12;
        public const int MNM_LOW_PRICE = 13;
        public const int MNM_TRADE_DATE = 16;
        public const int MNM_OPEN_PRICE = 19;
        public const int MNM_CLOSE_TRADE_PRICE = 21;
        public const int MNM_BID_PRICE = 22;
        public const int MNM_ASK_PRICE = 25;
        public const int MNM_BID_SIZE = 30;
        public const int MNM_ASK_SIZE = 31;
        public const int MNM_TRADE_VOLUME = 32;
        public const int MNM_PERCENT_CHANGE = 56;
        public const int MNM_OPEN_INTEREST = 64; // NOTE: General(non OTC) use and option use
        public const int MNM_STRIKE_PRICE = 66;
        public const int MNM_EXPIRATION_DATE = 67;
        public const int MNM_SETTLEMENT_PRICE = 70;
        public const int MNM_PUT_CALL_INDICATOR = 109;
        public const int MNM_TRADE_SIZE = 178;
        public const int MNM_OPEN_TIME = 285;
        public const int MNM_PRODUCT_CODE = 749;
        public const int MNM_UNDERLYING_SYMBOL = 1026;
        /// <summary>
        /// MNM_VWAP has a second form, MNM_VWAP_LONG (53629), further down. The two ids differ, so
        /// reading or requesting one does not cover the other.
        /// </summary>
        public const int MNM_VWAP = 1379;
        /* Symbol Definition */
        public const int MNM_SYMBOL = 10100;
        /* Exchange Identifier, in request in the context as part of query criteria. */
        public const int MNM_EXCHANGE = 10101;
        /* Order, Fill and Market Data Size Maximum allowed value. */
        public const int MNM_MAX_LIMIT_QUAN = 10105;
        /* FCM Instrument Type */
        public const int MNM_INSTRUMENT_TYPE = 10116;
        /** 
     * Update Type<p> 
     * 
     * MNM_INSERT=0   Field is either an inserted object    
     * MNM_DELETE=1   Field is to be deleted    
     * MNM_CHANGE=2   Field is a changes-only update<p>    
     * 
     * If this field is not returned, then the type is MNM_INSERT. 
     */
        public const int MNM_UPDATE_TYPE = 10121; /* Insert=0, Delete=1, Change=2 */
        /* Quote */
        public const int MNM_QUOTE_ID = 10135;
        /// <summary>
        /// The two quote ids are 10135 and 10137, with 10136 unnamed between them.
        /// </summary>
        public const int MNM_QUOTE_MESSAGE_ID = 10137;
        /* Current and Pending Order Fields */
        public const int MNM_BASKET_ID = 10300;
        /// <summary>
        /// The basket, wave and item ids take the consecutive values 10300–10302. The rest of the
        /// order group continues with gaps up to 10358.
        /// </summary>
        public const int MNM_WAVE_ID = 10301;
        public const int MNM_ITEM_ID = 10302;
        public const int MNM_STATUS = 10303;
        /// <summary>
        /// Ids in this group are spaced irregularly, for example MNM_FILL_SIZE at 10308 and
        /// MNM_FILL_ID at 10311. A neighbouring id therefore cannot be computed by adding an offset
        /// to another one.
        /// </summary>
        public const int MNM_UNFILLED_SIZE = 10304;
        public const int MNM_ORDER_ID = 10305;
        public const int MNM_PRICE_TO_FILL = 10306;
        public const int MNM_FILL_PRICE = 10307;
        public const int MNM_FILL_SIZE = 10308;
        public const int MNM_FILL_ID = 10311;/* COMMON */
        /// <summary>
        /// CANCELLED, CONFIRMED and NOT_CANCELLED each have both a SIZE id and an ID id, while
        /// MNM_CANCELLED_PENDING_SIZE has only the size form.
        /// </summary>
        public const int MNM_CANCELLED_SIZE = 10318;
        public const int MNM_CANCELLED_ID = 10321;
        public const int MNM_AVG_PRICE = 10322;
        public const int MNM_CANCELLED_PENDING_SIZE = 10325;
        public const int MNM_CONFIRMED_SIZE = 10329;
        public const int MNM_CONFIRMED_ID = 10330;
        public const int MNM_POSITION_DISPOSITION = 10333; /* Esignal order_action  NOTE: Int field actually PermittedAction item type wise */
        public const int MNM_NOT_CANCELLED_SIZE = 10335;
        public const int MNM_NOT_CANCELLED_ID = 10338;
        public const int MNM_SHORT_LIST_INDICATOR = 10353; /* 'T' = Yes = CONFIRMED, 'F' = No = RECEIVED */
        public const int MNM_LINKED_BASKET_IDS = 10358;
        public const int MNM_DATE = 10615;
        public const int MNM_SOURCE = 10999;
        /// <summary>
        /// MNM_SEQUENCE_NUMBER (12002) and MNM_COR_SEQUENCE_NUMBER (49264) are distinct ids. The
        /// 12xxx order group that starts here runs to 12027 with gaps.
        /// </summary>
        public const int MNM_SEQUENCE_NUMBER = 12002;
        public const int MNM_TRANSACTION_TYPE = 12003;
        public const int MNM_QUAN_TO_FILL = 12004;
        /**
         * Order Duration<p>
         * 
         * Possible values include:<p>
         * 
         * ITC_ORDER_DURATION_TYPE_DAY<br>
         * ITC_ORDER_DURATION_TYPE_GTC<br>
         * ITC_ORDER_DURATION_TYPE_OPG<br>
         * ITC_ORDER_DURATION_TYPE_FAK<br>
         * ITC_ORDER_DURATION_TYPE_FOK<br>
         * ITC_ORDER_DURATION_TYPE_AMRKT_SAL<br>
         * ITC_ORDER_DURATION_TYPE_PMRKT_SAL<br>
         * ITC_ORDER_DURATION_TYPE_DAYPLUS<br>
         * ITC_ORDER_DURATION_TYPE_GTCPLUS<br>
         * ITC_ORDER_DURATION_TYPE_GTX<br>
         * ITC_ORDER_DURATION_TYPE_GTD<br>
         * ITC_ORDER_DURATION_TYPE_IOC<p>
         * 
         * GTD - Good-til-Dated
         * IOC - Immediate or Cancel
         */
        public const int MNM_ORDER_DURATION = 12005; /* Duration type of order i.e. Day, Good Till Cancel etc */
        public const int MNM_PRICE_TYPE = 12008; /* limit, stop limit etc */
        public const int MNM_TRADE_ROUTE = 12016; /* Trade Route */
        public const int MNM_TRADE_EXCHANGE = 12021; /* Trade Exchange */
        /// <summary>
        /// MNM_QUAN_RELEASE_PENDING (12027) is the highest id in the 12xxx group. The next named
        /// value is MNM_TIME_BAR_MARKER at 19100.
        /// </summary>
        public const int MNM_QUAN_RELEASE_PENDING = 12027;
        /* Time Bar Fields */
        public const int MNM_TIME_BAR_MARKER = 19100;
        /// <summary>
        /// The time bar ids step by one from 19100 through 19106. After that the named values skip
        /// 19107–19108, 19111 and 19113–19115, so a loop over a numeric range of bar ids would meet
        /// unnamed values.
        /// </summary>
        public const int MNM_TIME_BAR_TRADE_PRICE = 19101;
        public const int MNM_TIME_BAR_TRADE_SIZE = 19102;
        public const int MNM_TIME_BAR_BID_PRICE = 19103;
        public const int MNM_TIME_BAR_BID_SIZE = 19104;
        public const int MNM_TIME_BAR_ASK_PRICE = 19105;
        public const int MNM_TIME_BAR_ASK_SIZE = 19106;
        public const int MNM_TIME_BAR_NUM_TRADES = 19109;
        public const int MNM_TIME_BAR_TRADE_VOLUME = 19110;
        public const int MNM_TIME_BAR_PERIOD = 19112;
        public const int MNM_TIME_BAR_OPEN_INTEREST = 19116;
        public const int MNM_TIME_BAR_BID_VOLUME = 19117;
        public const int MNM_TIME_BAR_ASK_VOLUME = 19118;
        /* Data Bar Fields */
        public const int MNM_DATA_BAR_TYPE = 19200;
        /// <summary>
        /// Data bar ids run from 19200 to 19222, with only 19207 left unnamed. The seven PROFILE
        /// ids fill 19216–19222 in one unbroken run.
        /// </summary>
        public const int MNM_DATA_BAR_TRADE_PRICE = 19201;
        public const int MNM_DATA_BAR_SSBOE = 19202;
        public const int MNM_DATA_BAR_USECS = 19203;
        public const int MNM_DATA_BAR_NUM_TRADES = 19204;
        public const int MNM_DATA_BAR_TRADE_VOLUME = 19205;
        public const int MNM_DATA_BAR_SPECIFIED_RANGE = 19206;
        public const int MNM_DATA_BAR_SUB_TYPE = 19208;
        public const int MNM_CUSTOM_SESSION_OPEN_SSM = 19209;/*no usecs, to be concatenated with the start bar date */
        public const int MNM_CUSTOM_SESSION_CLOSE_SSM = 19210; /*no usecs, to be concatenated with the end bar SSBOE */
        /// <summary>
        /// SPECIFIED_TICKS, SPECIFIED_VOLUME and SPECIFIED_SECS (19211, 19212, 19215) sit apart
        /// from MNM_DATA_BAR_SPECIFIED_RANGE (19206), so the SPECIFIED ids do not form one
        /// contiguous group.
        /// </summary>
        public const int MNM_DATA_BAR_SPECIFIED_TICKS = 19211;
        public const int MNM_DATA_BAR_SPECIFIED_VOLUME = 19212;
        public const int MNM_DATA_BAR_BID_VOLUME = 19213;
        public const int MNM_DATA_BAR_ASK_VOLUME = 19214;
        public const int MNM_DATA_BAR_SPECIFIED_SECS = 19215;
        public const int MNM_DATA_BAR_PROFILE_PRICE = 19216;
        public const int MNM_DATA_BAR_PROFILE_VOL = 19217;
        public const int MNM_DATA_BAR_PROFILE_BID_VOL = 19218;
        public const int MNM_DATA_BAR_PROFILE_ASK_VOL = 19219;
        public const int MNM_DATA_BAR_PROFILE_TRADES = 19220;
        public const int MNM_DATA_BAR_PROFILE_BID_TRADES = 19221;
        public const int MNM_DATA_BAR_PROFILE_ASK_TRADES = 19222;
        /* Report Fields */
        public const int MNM_REPORT_TYPE = 20001; /* Type of Special Report - only valid in Special Report Responses */
        /// <summary>
        /// MNM_FIELDS_OF_INTEREST (20003) and MNM_KEY_OF_INTEREST (20103) are separate ids, as are
        /// MNM_TEXT (20008) and MNM_REPORT_TEXT (20028).
        /// </summary>
        public const int MNM_FIELDS_OF_INTEREST = 20003;
        public const int MNM_TEXT = 20008;
        public const int MNM_HOST_NAME = 20013;
        public const int MNM_REPORT_TEXT = 20028;
        public const int MNM_KEY_OF_INTEREST = 20103;
        public const int MNM_GENERIC_PARAMETER = 24000;
        /// <summary>
        /// The application, login and client-facing API ids (30002–31003) sit just below the
        /// auto-liquidate block. Names such as MNM_PASSWORD are only ids; no field value is stored
        /// in this class.
        /// </summary>
        public const int MNM_APPLICATION_NAME = 30002;
        public const int MNM_PASSWORD = 30004;
        public const int MNM_CLIENT_FACING_API_NAME = 30007;
        public const int MNM_USER = 31003;
        /* Account Auto Liquidate */
        public const int MNM_ACCOUNT_AUTO_LIQUIDATE = 31035;
        /// <summary>
        /// The auto-liquidate ids run 31035–31041 without gaps, then jump to 31048 and 31050.
        /// </summary>
        public const int MNM_ACCOUNT_AUTO_LIQUIDATE_CRITERIA = 31036;
        public const int MNM_ACCOUNT_AUTO_LIQUIDATE_THRESHOLD = 31037;
        public const int MNM_DISABLE_ON_AUTO_LIQUIDATE_FLAG = 31038;
        public const int MNM_AUTO_LIQ_MAX_MIN_ACCOUNT_BALANCE = 31039;
        public const int MNM_AUTO_LIQ_THRESHOLD_CURRENT_VALUE = 31040;
        public const int MNM_AUTO_LIQ_TIME_SSM = 31041;
        public const int MNM_AUTO_LIQ_IGNORE_OPEN_PNL_WHEN_TRAILING = 31048;
        public const int MNM_AUTO_LIQ_PEAK_ACCOUNT_BALANCE_SSBOE = 31050; /* added for RAPI */
        /// <summary>
        /// These three ids stay below MNM_RSVD_MNM_MIN, so both reserved-id checks return false for
        /// them.
        /// </summary>
        public const int MNM_SERVICE_STATE = 31407;
        public const int MNM_VERSION = 31804;
        public const int MNM_CLIENT_FACING_API_VERSION = 31805;
        /// <summary>
        /// This is the inclusive lower bound of the API-reserved block; 32000 itself returns true
        /// in both checks. Any new constant given a value from here through MNM_RSVD_MNM_MAX would
        /// be reported as reserved.
        /// </summary>
        public const int MNM_RSVD_MNM_MIN = 32000;
        /* Pack */
        public const int MNM_PACK = 32734;
        /// <summary>
        /// MNM_PACK (32734) and the ids after it, up to MNM_RESPONSE, all fall inside the reserved
        /// block, so both checks return true for each of them.
        /// </summary>
        public const int MNM_FIELD_LIST = 32762;
        public const int MNM_REQUEST_HANDLER_RESPONSE_CODE = 32764; /*Response Code when no response is going to be sent*/
        public const int MNM_RESPONSE_CODE = 32766; /* USED FOR ERROR CODES - Signifies an error occurred, similar to UNIX "errno" */
        public const int MNM_RESPONSE = 32767;
        /// <summary>
        /// This upper bound has the same value as MNM_RESPONSE. Because two names share 32767, they
        /// cannot both be case labels in one C# switch, and a reverse lookup from value to name
        /// cannot tell them apart.
        /// </summary>
        public const int MNM_RSVD_MNM_MAX = 32767;
        /* Max Session Counts */
        public const int MNM_TP_USR_MAX_COUNT = 40000;
        /// <summary>
        /// The session count ids come in five triples of consecutive values, one each for the TP,
        /// HP, PL, RP and OP prefixes. Each triple runs MAX_COUNT, CURRENT_SESSION_COUNT,
        /// PEAK_SESSION_COUNT, covering 40000–40014. These are the first ids above the reserved
        /// block.
        /// </summary>
        public const int MNM_TP_CURRENT_SESSION_COUNT = 40001;
        public const int MNM_TP_PEAK_SESSION_COUNT = 40002;
        public const int MNM_HP_USR_MAX_COUNT = 40003;
        public const int MNM_HP_CURRENT_SESSION_COUNT = 40004;
        public const int MNM_HP_PEAK_SESSION_COUNT = 40005;
        public const int MNM_PL_USR_MAX_COUNT = 40006;
        public const int MNM_PL_CURRENT_SESSION_COUNT = 40007;
        public const int MNM_PL_PEAK_SESSION_COUNT = 40008;
        public const int MNM_RP_USR_MAX_COUNT = 40009;
        public const int MNM_RP_CURRENT_SESSION_COUNT = 40010;
        public const int MNM_RP_PEAK_SESSION_COUNT = 40011;
        public const int MNM_OP_USR_MAX_COUNT = 40012;
        public const int MNM_OP_CURRENT_SESSION_COUNT = 40013;
        public const int MNM_OP_PEAK_SESSION_COUNT = 40014;
        /* Session Status Updates */
        public const int MNM_START = 44002;
        /// <summary>
        /// MNM_START and MNM_END are consecutive (44002, 44003), and the two OS ids follow at
        /// 44020–44021.
        /// </summary>
        public const int MNM_END = 44003;
        public const int MNM_OSPLATFORM = 44020;
        public const int MNM_OSVERSION = 44021;
        public const int MNM_INTERFACE_ADDRESS = 44108;
        /* FCM Cust Master Fields                        */
        public const int MNM_ADDR_STREET_1 = 44511;
        /// <summary>
        /// Address and phone ids interleave. Streets are 44511–44512, city 44513, phones
        /// 44516–44518, zip 44519 and fax 44520, with 44514–44515 unnamed.
        /// </summary>
        public const int MNM_ADDR_STREET_2 = 44512;
        public const int MNM_ADDR_CITY = 44513;
        public const int MNM_PHONE_RESIDENCE = 44516;
        public const int MNM_PHONE_WORK = 44517;
        public const int MNM_PHONE_MOBILE = 44518;
        public const int MNM_ADDR_ZIP = 44519;
        public const int MNM_PHONE_FAX = 44520;
        /* OR Data Content                               */
        public const int MNM_FILE_SIGNATURE = 49074;
        /// <summary>
        /// Every remaining id, up to the end of the class, falls under this one heading, even
        /// though the names cover orders, timestamps, accounts, margins and market depth.
        /// </summary>
        public const int MNM_LIBRARY_SIGNATURE = 49078;
        public const int MNM_EXCH_ORD_ID = 49238;
        public const int MNM_MODIFY_PENDING_SIZE = 49243;
        public const int MNM_MODIFY_ID = 49244;
        public const int MNM_ORDER_MINIMUM_QTY = 49246;
        public const int MNM_TRIGGER_PRICE = 49247;
        public const int MNM_NOT_MODIFIED_SIZE = 49254;
        public const int MNM_NOT_MODIFIED_ID = 49260;
        public const int MNM_COR_SEQUENCE_NUMBER = 49264;
        public const int MNM_TRIGGER_ID = 49266;
        public const int MNM_MODIFIED_SIZE = 49267;
        public const int MNM_COMPLETION_REASON = 49273;
        public const int MNM_VOLUME_PROFILE = 49376;
        /// <summary>
        /// SSBOE and USECS ids mostly come in consecutive pairs, such as 50400/50401, 53156/53157
        /// and 57133/57134. MNM_SOURCE_NSECS (50404) and MNM_JOP_NSECS (50604) sit a few values
        /// after their SSBOE ids rather than next to them.
        /// </summary>
        public const int MNM_SECONDS_SINCE_BOE = 50100;
        public const int MNM_USECS = 50101;
        public const int MNM_EMAIL_ADDR = 50110;
        public const int MNM_ALGORITHM = 50142;
        public const int MNM_SOURCE_SSBOE = 50400;
        public const int MNM_SOURCE_USECS = 50401;
        public const int MNM_SOURCE_NSECS = 50404;
        public const int MNM_JOP_SSBOE = 50600;
        public const int MNM_JOP_NSECS = 50604;
        public const int MNM_START_INDEX = 53002;
        public const int MNM_FINISH_INDEX = 53003;
        public const int MNM_TRIGGER_PULLED_SSBOE = 53156;
        public const int MNM_TRIGGER_PULLED_USECS = 53157;
        public const int MNM_SETTLEMENT_METHOD = 53294;
        /// <summary>
        /// The two IMPLIED ids are consecutive. MNM_ENTITLEMENT_FLAG is followed by the agreement
        /// ids, which run 53406–53427 with gaps.
        /// </summary>
        public const int MNM_NET_QTY_IMPLIED = 53378;
        public const int MNM_MARGIN_RESERVED_IMPLIED = 53379;
        public const int MNM_ENTITLEMENT_FLAG = 53400;
        public const int MNM_AGREEMENT_TITLE = 53406;
        public const int MNM_AGREEMENT_MANDATORY_FLAG = 53410;
        public const int MNM_AGREEMENT_SSBOE_IN_FORCE = 53411;
        public const int MNM_AGREEMENT_PUBLICATION_DATE = 53414;
        public const int MNM_AGREEMENT_ENDUSER_ACCEPTANCE_STATUS = 53426;
        public const int MNM_AGREEMENT_ENDUSER_ACCEPTANCE_SSBOE = 53427;
        public const int MNM_MARKET_DEPTH_SIDE = 53612;
        public const int MNM_MARKET_DEPTH_ORDER_PRIORITY = 53613;
        public const int MNM_VWAP_LONG = 53629; /* Long equivalent of MNM_VWAP, with enhanced precision */
        /// <summary>
        /// The ORDER_BOOK_IMPLICIT ids (53630, 53631) differ from the MARKET_DEPTH_IMPLICIT ids
        /// (54412, 54415) and from MNM_BID_IMPLICIT_SIZE/MNM_ASK_IMPLICIT_SIZE (54867, 54868). Each
        /// of these three sources of implicit size has its own pair of ids.
        /// </summary>
        public const int MNM_ORDER_BOOK_IMPLICIT_BID_SIZE = 53630;
        public const int MNM_ORDER_BOOK_IMPLICIT_ASK_SIZE = 53631;
        /// <summary>
        /// The account ids start here at 54002. From this point to 55005 the ids keep one
        /// increasing run in the 54xxx range.
        /// </summary>
        public const int MNM_ACCOUNT_NAME = 54002;
        public const int MNM_ACCOUNT_STATUS = 54003;
        public const int MNM_ACCOUNT_ID = 54008;
        public const int MNM_BUY_LIMIT = 54009;
        public const int MNM_FCM_ID = 54013;
        public const int MNM_IB_ID = 54014;
        public const int MNM_LOSS_LIMIT = 54019;
        public const int MNM_USR_MAX_COUNT = 54020;
        public const int MNM_USR_NEW_PASSWORD = 54022;
        public const int MNM_USR_OLD_PASSWORD = 54023;
        public const int MNM_TRADE_CONDITION_PRICE = 54031;
        public const int MNM_TRADE_CONDITION_SIZE = 54032;
        public const int MNM_RAPI_CONTEXT = 54034;
        public const int MNM_SELL_LIMIT = 54035;
        public const int MNM_USER_TYPE = 54036;
        public const int MNM_ORDER_BUY_QTY = 54037;
        public const int MNM_ORDER_SELL_QTY = 54038;
        public const int MNM_FILL_BUY_QTY = 54041;
        public const int MNM_FILL_SELL_QTY = 54042;
        public const int MNM_SESSION_GROUP = 54050;
        public const int MNM_FILL_TYPE = 54054; /* Flag value */
        public const int MNM_CLOSING_INDICATOR = 54064; /* Flag value */
        public const int MNM_HIGH_PRICE_LIMIT = 54079;
        public const int MNM_LOW_PRICE_LIMIT = 54101;
        public const int MNM_MARKET_MODE = 54106;
        public const int MNM_TOTAL_FILL_SIZE = 54111;
        public const int MNM_TOTAL_UNFILLED_SIZE = 54112;
        public const int MNM_USER_ORIGIN = 54119;
        public const int MNM_ORIGIN = 54120;
        public const int MNM_SETTLEMENT_DATE = 54132;
        public const int MNM_STRATEGY_TYPE = 54139;
        public const int MNM_SETTLEMENT_CURRENCY = 54143;
        public const int MNM_SPREAD_RATIO_COMPONENT = 54156;
        public const int MNM_TICK_SIZE_TYPE = 54167;
        public const int MNM_TICK_SIZE_FIRST_PRICE = 54168;
        public const int MNM_TICK_SIZE_LAST_PRICE = 54169;
        public const int MNM_TICK_SIZE_FP_OPERATOR = 54170;
        public const int MNM_TICK_SIZE_LP_OPERATOR = 54171;
        public const int MNM_TICK_SIZE_COUNT = 54172;
        public const int MNM_MAX_SHOW_QTY = 54190;
        public const int MNM_HIGHEST_BID_PRICE = 54195;
        public const int MNM_LOWEST_ASK_PRICE = 54197;
        public const int MNM_FIRST_NAME = 54216;
        public const int MNM_LAST_NAME = 54217;
        public const int MNM_USER_TARGET = 54220;
        public const int MNM_LAST_TRADING_DATE = 54236;
        public const int MNM_LEVEL = 54244;
        public const int MNM_SOURCE_USER_ID = 54247;
        public const int MNM_EXEC_ID = 54251;
        public const int MNM_BUY_QTY = 54260;
        public const int MNM_SELL_QTY = 54261;
        public const int MNM_ORDER_QTY_CONDITION = 54271;
        public const int MNM_OS_USER = 54272;
        /// <summary>
        /// The market depth ids (54282–54285) and the order book ids (54331–54334) both follow the
        /// same order: bid price, bid size, ask price, ask size.
        /// </summary>
        public const int MNM_MARKET_DEPTH_BID_PRICE = 54282;
        public const int MNM_MARKET_DEPTH_BID_SIZE = 54283;
        public const int MNM_MARKET_DEPTH_ASK_PRICE = 54284;
        public const int MNM_MARKET_DEPTH_ASK_SIZE = 54285;
        public const int MNM_REQUEST_TYPE = 54288;
        /// <summary>
        /// The client and gateway stamp ids come in triples of consecutive values, each made of
        /// SSBOE, USECS and OUTPUT_BUFFER_BYTES_BEHIND in varying order. The triples are
        /// 54306–54308, 54313–54315, 54316–54318, and later 54638–54640.
        /// </summary>
        public const int MNM_OMNETRADE_CLIENT_OUTPUT_BUFFER_BYTES_BEHIND = 54306;
        public const int MNM_OMNETRADE_CLIENT_RQ_SSBOE = 54307;
        public const int MNM_OMNETRADE_CLIENT_RQ_USECS = 54308;
        public const int MNM_OMNE_GATEWAY_RQ_RCVD_FROM_CLIENT_SSBOE = 54313;
        public const int MNM_OMNE_GATEWAY_RQ_RCVD_FROM_CLIENT_USECS = 54314;
        public const int MNM_OMNE_GATEWAY_RQ_RCVD_FROM_CLIENT_OUTPUT_BUFFER_BYTES_BEHIND = 54315;
        public const int MNM_OMNE_GATEWAY_RP_SENT_TO_CLIENT_SSBOE = 54316;
        public const int MNM_OMNE_GATEWAY_RP_SENT_TO_CLIENT_USECS = 54317;
        public const int MNM_OMNE_GATEWAY_RP_SENT_TO_CLIENT_OUTPUT_BUFFER_BYTES_BEHIND = 54318;
        public const int MNM_EXPIRATION_CCYYMM = 54322;
        public const int MNM_STRATEGY_LEG_SYMBOL = 54326;
        public const int MNM_ORDER_BOOK_BID_PRICE = 54331;
        public const int MNM_ORDER_BOOK_BID_SIZE = 54332;
        public const int MNM_ORDER_BOOK_ASK_PRICE = 54333;
        public const int MNM_ORDER_BOOK_ASK_SIZE = 54334;
        public const int MNM_LOGOUT_MESSAGE = 54342;
        public const int MNM_OMNETRADE_CLIENT_USER_MSG = 54347;
        public const int MNM_NUMBER_OF_LEGS = 54351;
        public const int MNM_EXPIRATION_TIME = 54373;
        public const int MNM_TRADE_CONDITION = 54377;
        public const int MNM_SYMBOL_CURRENCY = 54382;
        public const int MNM_ACCOUNT_CURRENCY = 54383;
        /// <summary>
        /// The four ids 54384–54387 pair FPRICE and QPRICE names in both directions.
        /// MNM_STRIKE_FPRICE_TO_QPRICE (54393) and the size forms (54940, 54941, 54950, 54951)
        /// follow the same naming at separate values.
        /// </summary>
        public const int MNM_FPRICE_TO_QPRICE = 54384;
        public const int MNM_QPRICE_TO_FPRICE = 54385;
        public const int MNM_MIN_QPRICE_CHANGE = 54386;
        public const int MNM_MIN_FPRICE_CHANGE = 54387;
        public const int MNM_SINGLE_POINT_VALUE = 54389;
        public const int MNM_STRIKE_FPRICE_TO_QPRICE = 54393;
        /// <summary>
        /// The NO_OF_ORDERS ids run 54399–54404 as three bid/ask pairs: order book first, then
        /// market depth, then the plain BID/ASK pair.
        /// </summary>
        public const int MNM_ORDER_BOOK_BID_NO_OF_ORDERS = 54399;
        public const int MNM_ORDER_BOOK_ASK_NO_OF_ORDERS = 54400;
        public const int MNM_MARKET_DEPTH_BID_NO_OF_ORDERS = 54401;
        public const int MNM_MARKET_DEPTH_ASK_NO_OF_ORDERS = 54402;
        public const int MNM_BID_NO_OF_ORDERS = 54403;
        public const int MNM_ASK_NO_OF_ORDERS = 54404;
        /// <summary>
        /// MNM_MARKET_DEPTH_PRICE and MNM_MARKET_DEPTH_SIZE (54405, 54406) have no side in their
        /// names, unlike the bid/ask depth ids. MNM_MARKET_DEPTH_SIDE (53612) is a separate id.
        /// </summary>
        public const int MNM_MARKET_DEPTH_PRICE = 54405;
        public const int MNM_MARKET_DEPTH_SIZE = 54406;
        public const int MNM_MARKET_DEPTH_IMPLICIT_BID_SIZE = 54412;
        public const int MNM_MARKET_DEPTH_IMPLICIT_ASK_SIZE = 54415;
        public const int MNM_AVG_OPEN_FILL_PRICE = 54434;
        /// <summary>
        /// Trigger symbol, exchange and condition are consecutive (54451–54453). Target ticks and
        /// quantity (54456, 54457) are followed by stop ticks and quantity (54458, 54459), and
        /// their RELEASED forms sit at 54460 and 54466.
        /// </summary>
        public const int MNM_TRIGGER_SYMBOL = 54451;
        public const int MNM_TRIGGER_EXCHANGE = 54452;
        public const int MNM_TRIGGER_CONDITION = 54453;
        public const int MNM_COMPARE_FIELD = 54454;
        public const int MNM_TARGET_TICKS = 54456;
        public const int MNM_TARGET_QUANTITY = 54457;
        public const int MNM_STOP_TICKS = 54458;
        public const int MNM_STOP_QUANTITY = 54459;
        public const int MNM_TARGET_QUANTITY_RELEASED = 54460;
        public const int MNM_STRATEGY_LEG_PRODUCT_CODE = 54462;
        public const int MNM_STRATEGY_LEG_INSTRUMENT_TYPE = 54463;
        public const int MNM_STOP_QUANTITY_RELEASED = 54466;
        public const int MNM_ORDER_OPERATION_TYPE = 54482;
        public const int MNM_ORDER_RELEASE_SSBOE = 54487;
        public const int MNM_TTC_SECS = 54488;
        public const int MNM_ORDER_RELEASE_COMMAND = 54490;
        public const int MNM_ORIGINAL_BASKET_ID = 54497;
        public const int MNM_INTERVAL = 54500;
        public const int MNM_OPENING_INDICATOR = 54522; /* T or F */
        public const int MNM_STRATEGY_LEG_EXCHANGE = 54546;
        public const int MNM_ORDER_RELEASE_USECS = 54549;
        public const int MNM_TRADING_VENUE = 54569;
        public const int MNM_TRADE_LIQUIDITY_INDICATOR = 54572;
        public const int MNM_BROKER_DEALER = 54612;
        public const int MNM_TOTAL_AVAILABLE_QTY = 54613;
        public const int MNM_TOTAL_USED_QTY = 54614;
        public const int MNM_SETTLEMENT_PRICE_TYPE = 54637;
        public const int MNM_OMNE_GATEWAY_ELSE_SENT_TO_CLIENT_SSBOE = 54638;
        public const int MNM_OMNE_GATEWAY_ELSE_SENT_TO_CLIENT_USECS = 54639;
        public const int MNM_OMNE_GATEWAY_ELSE_SENT_TO_CLIENT_OUTPUT_BUFFER_BYTES_BEHIND = 54640;
        public const int MNM_AGGRESSOR_EXCH_ORD_ID = 54641;
        public const int MNM_STRATEGY_LEG_SESSION_GROUP = 54687;
        public const int MNM_DEFAULT_ROUTE = 54689;
        public const int MNM_OPENING_INDICATOR_VOLUME = 54697;
        public const int MNM_TRADING_ALGORITHM = 54698;
        public const int MNM_MANUAL_OR_AUTO = 54710;
        public const int MNM_COUNTRY_CODE = 54712;
        public const int MNM_STATE_CODE = 54713;
        public const int MNM_VOLUME_BOUGHT = 54715;
        public const int MNM_VOLUME_SOLD = 54716;
        public const int MNM_ORIG_PRICE_TYPE = 54770;
        public const int MNM_CLOSE_MID_PRICE = 54776;
        public const int MNM_CLOSE_MID_PRICE_DATE = 54777;
        public const int MNM_MID_PRICE_NET_CHANGE = 54779;
        public const int MNM_MID_PRICE_PERCENT_CHANGE = 54780;
        public const int MNM_MAX_PRICE_VARIATION = 54794;
        public const int MNM_REMARKS = 54806;
        public const int MNM_CAP_PRICE = 54810;
        public const int MNM_FLOOR_PRICE = 54811;
        public const int MNM_PERIOD_CODE = 54813;
        public const int MNM_STRIKE_OPERATOR = 54815;
        public const int MNM_OPEN_MID_PRICE = 54823;
        public const int MNM_HIGH_MID_PRICE = 54824;
        public const int MNM_LOW_MID_PRICE = 54825;
        public const int MNM_LAST_MID_PRICE = 54826;
        public const int MNM_BINARY_CONTRACT_TYPE = 54827;
        public const int MNM_HALT_REASON = 54838;
        public const int MNM_SEC_TRADING_EVENT = 54839;
        public const int MNM_IS_TRADABLE = 54844;
        public const int MNM_MARKET_ON_REJECT = 54856; /* T or F = MARKET_IF_TOUCHED converts to MARKET when rejected */
        public const int MNM_STOP_MARKET_ON_REJECT = 54857; /* T or F = STOP converts to STOP_MARKET when rejected */
        public const int MNM_BID_IMPLICIT_SIZE = 54867;
        public const int MNM_ASK_IMPLICIT_SIZE = 54868;
        public const int MNM_PREVIOUS_MARKET_DEPTH_PRICE = 54906;
        public const int MNM_LEAN_PRICE = 54909;
        public const int MNM_FIRST_NOTICE_DATE = 54932;
        public const int MNM_LAST_NOTICE_DATE = 54933;
        public const int MNM_FSIZE_TO_QSIZE = 54940;
        public const int MNM_QSIZE_TO_FSIZE = 54941;
        public const int MNM_MIN_FSIZE_CHANGE = 54950;
        public const int MNM_MIN_QSIZE_CHANGE = 54951;
        public const int MNM_FIRST_DELIVERY_DATE = 54994;
        public const int MNM_LAST_DELIVERY_DATE = 54995;
        public const int MNM_FIRST_TRADING_DATE = 54996;
        public const int MNM_FIRST_POSITION_DATE = 54997;
        public const int MNM_LAST_POSITION_DATE = 54998;
        public const int MNM_PROJECTED_SETTLEMENT_PRICE = 55005;
        /// <summary>
        /// MNM_MINIMUM_ACCOUNT_BALANCE (56968) and MNM_CHECK_MIN_ACCT_BALANCE (56972) are distinct
        /// ids, as are MNM_MIN_MARGIN_BALANCE (56976) and MNM_MARGIN_BALANCE (56977).
        /// </summary>
        public const int MNM_OPEN_POSITION_PNL = 56961;
        public const int MNM_CLOSED_POSITION_PNL = 56963;
        public const int MNM_MINIMUM_ACCOUNT_BALANCE = 56968; /* Net Liquidating Value alias (NLV)*/
        public const int MNM_COMMISSION_FILL_RATE = 56969;
        public const int MNM_ACCOUNT_BALANCE = 56970;
        public const int MNM_CASH_ON_HAND = 56971;
        public const int MNM_CHECK_MIN_ACCT_BALANCE = 56972;
        public const int MNM_MIN_MARGIN_BALANCE = 56976;
        public const int MNM_MARGIN_BALANCE = 56977;
        public const int MNM_VOLUME_AT_PRICE = 56980;
        public const int MNM_EXCESS_BUY_MARGIN = 56991;
        public const int MNM_EXCESS_SELL_MARGIN = 56992;
        public const int MNM_OMNIBUS_ACCOUNT = 57002;
        public const int MNM_BUY_MARGIN_RATE = 57003;
        public const int MNM_SELL_MARGIN_RATE = 57004;
        /// <summary>
        /// The three buying-power ids are consecutive (57013–57015). MNM_RESERVED_MARGIN at the end
        /// of the class is a separate id and not part of this group.
        /// </summary>
        public const int MNM_RESERVED_BUYING_POWER = 57013;
        public const int MNM_USED_BUYING_POWER = 57014;
        public const int MNM_AVAILABLE_BUYING_POWER = 57015;
        public const int MNM_UNIT_OF_MEASURE = 57023;
        public const int MNM_UNIT_OF_MEASURE_QTY = 57024;
        /// <summary>
        /// The trailing and break-even settings each pair a TICKS id with a FIELD_ID id
        /// (57064/57065 and 57170/57171). MNM_BRACKET_TRAILING_FIELD_ID stands alone at 57062.
        /// </summary>
        public const int MNM_BRACKET_TRAILING_FIELD_ID = 57062;
        public const int MNM_TRAILING_TICKS = 57064;
        public const int MNM_TRAILING_FIELD_ID = 57065;
        public const int MNM_CANCEL_RELEASE_SSBOE = 57085;
        public const int MNM_CANCEL_RELEASE_USECS = 57086;
        public const int MNM_BRACKET_TYPE = 57087;
        public const int MNM_TRADING_SYMBOL = 57095;
        public const int MNM_TRADING_EXCHANGE = 57096;
        public const int MNM_ORDER_RELEASE_CONDITION = 57099;
        /// <summary>
        /// The order book time ids put ASK before BID: 57100 ask secs, 57101 bid secs, 57102 ask
        /// usecs, 57103 bid usecs. This reverses the bid-first order used by the price and size
        /// ids.
        /// </summary>
        public const int MNM_ORDER_BOOK_ASK_SECS = 57100;
        public const int MNM_ORDER_BOOK_BID_SECS = 57101;
        public const int MNM_ORDER_BOOK_ASK_USECS = 57102;
        public const int MNM_ORDER_BOOK_BID_USECS = 57103;
        public const int MNM_ORDER_RELEASE_CONDITION_TEXT = 57104;
        public const int MNM_TRAILING_STOP_TRIGGER_TICKS = 57124;
        public const int MNM_MARKET_ORDER_AFTER_SECS = 57128;
        /// <summary>
        /// MARKET_AT time pairs exist in a plain form, a TARGET form and a STOP form: 57133/57134,
        /// 57145/57146 and 57147/57148.
        /// </summary>
        public const int MNM_MARKET_AT_SSBOE = 57133;
        public const int MNM_MARKET_AT_USECS = 57134;
        public const int MNM_TARGET_MARKET_AT_SSBOE = 57145;
        public const int MNM_TARGET_MARKET_AT_USECS = 57146;
        public const int MNM_STOP_MARKET_AT_SSBOE = 57147;
        public const int MNM_STOP_MARKET_AT_USECS = 57148;
        public const int MNM_TARGET_MARKET_ORDER_AFTER_SECS = 57149;
        public const int MNM_MARKET_ORDER_IF_TOUCHED = 57150;
        public const int MNM_TARGET_MARKET_ORDER_IF_TOUCHED = 57151;
        public const int MNM_REPLACEMENT_ORDER_TO_FOLLOW = 57152;
        public const int MNM_BREAK_EVEN_TICKS = 57170;
        public const int MNM_BREAK_EVEN_FIELD_ID = 57171;
        public const int MNM_BREAK_EVEN_TRIGGER_TICKS = 57172;
        /// <summary>
        /// MNM_MARKET_DEPTH_UPDATE_TYPE (57608) is a separate id from MNM_UPDATE_TYPE (10121), so
        /// each update type is read under its own id.
        /// </summary>
        public const int MNM_MARKET_DEPTH_UPDATE_TYPE = 57608;
        public const int MNM_INDICATOR = 57703;
        public const int MNM_INDICATOR_SSBOE = 57704;
        /// <summary>
        /// This is the highest id in the class. A new constant with a larger value would go after
        /// it to keep the ascending order.
        /// </summary>
        public const int MNM_RESERVED_MARGIN = 57950;
    }
}
