/*
 * Static helpers turn order enums into display text, test order types and statuses against flag
 * masks, and narrow a caller's set of allowed conditional types by order type. The methods share
 * no state, so they can be called in any order. The mask tests use bitwise AND against a union of
 * enum members, so they give true when any one member bit is present.
 */
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    public class MTTradeUtil
    {
        /// <summary>
        /// The Shorten flag changes only StopLimit and the trailing-stop kinds; for example,
        /// StopLimit gives "S/L" when Shorten is true and "STPLMT" when it is false, while Market
        /// always gives "MKT". An OrderType value that no case lists, including one that combines
        /// several members, leaves ret at null, so callers get null rather than an exception.
        /// </summary>
        public static string GetOrderTypeShortDesc(OrderType value, bool Shorten)
        {
            string ret = null;

            switch (value)
            {
                case (OrderType.Market):
                    ret = "MKT";
                    break;
                case (OrderType.Limit):
                    ret = "LMT";
                    break;
                case (OrderType.StopMarket):
                    ret = "STP";
                    break;
                case (OrderType.StopLimit):
                    ret = Shorten ? "S/L" : "STPLMT";
                    break;
                case (OrderType.Bracket):
                    ret = "BRKT";
                    break;
                case (OrderType.TStop):
                    ret = Shorten ? "TSTP" : "T-STOP";
                    break;
                case (OrderType.TStopLimit):
                    ret = Shorten ? "TSTP/L" : "T-STPLMT";
                    break;
                case (OrderType.TStopDLR):
                    ret = Shorten ? "TSTP$" : "T-STOP$";
                    break;
                case (OrderType.TStopPT):
                    ret = Shorten ? "TSTP%" : "T-STOP%";
                    break;
                case (OrderType.TStopTick):
                    ret = Shorten ? "TSTP.Tk" : "T-STOP.Tick";
                    break;
                case (OrderType.MOO):
                    ret = "MOO";
                    break;
                case (OrderType.MOC):
                    ret = "MOC";
                    break;
                case (OrderType.LOO):
                    ret = "LOO";
                    break;
                case (OrderType.LOC):
                    ret = "LOC";
                    break;
                case (OrderType.NetDebit):
                    ret = "NDBT";
                    break;
                case (OrderType.NetCredit):
                    ret = "NCDT";
                    break;
                case (OrderType.NetZero):
                    ret = "NZRO";
                    break;
                case (OrderType.Excercise):
                    ret = "EXC";
                    break;
                case (OrderType.Custom):
                    ret = "CUST";
                    break;
            }
            return ret;
        }

        public static string GetOrderTypeDesc(OrderType value)
        {
            return EnumUtil.GetEnumString(value);
        }
        public static bool IsTStop(OrderType value)
        {
            // The value counts as trailing if it shares any bit with the union of the five
            // trailing kinds, so a value that combines a trailing bit with other bits still gives
            // true.
            return ((value & (OrderType.TStop | OrderType.TStopDLR | OrderType.TStopPT | OrderType.TStopTick | OrderType.TStopLimit)) != 0);
        }

        public static string GetActionDesc(OrderAction value)
        {
            return EnumUtil.GetEnumString(value);
        }

        /// <summary>
        /// The result is a subset of the caller's availableCTypes, never a superset. Market, MOO
        /// and MOC clear only the OCA bit and keep the others; for example, a set of OCA plus
        /// another flag passed with Market comes back with just the other flag. Limit, the stop and
        /// trailing-stop kinds, LOO and LOC return the set unchanged. The net, exercise, custom and
        /// bracket kinds return None, and any other value falls through unchanged.
        /// </summary>
        public static OrderConditionalType GetSupportedConditionalTypes(OrderType orderType, OrderConditionalType availableCTypes)
        {
            switch (orderType)
            {
                case OrderType.Market:
                    availableCTypes &= ~(OrderConditionalType.OCA);
                    break;
                case OrderType.Limit:
                case OrderType.TStop:
                case OrderType.TStopPT:
                case OrderType.TStopDLR:
                case OrderType.TStopTick:
                case OrderType.TStopLimit:
                case OrderType.StopMarket:
                case OrderType.StopLimit:
                    break;
                case OrderType.MOO:
                case OrderType.MOC:
                    availableCTypes &= ~(OrderConditionalType.OCA);
                    break;
                case OrderType.LOO:
                case OrderType.LOC:
                    break;
                case OrderType.NetCredit:
                case OrderType.NetDebit:
                case OrderType.NetZero:
                case OrderType.Excercise:
                case OrderType.Custom:
                case OrderType.Bracket:
                    availableCTypes = OrderConditionalType.None;
                    break;
            }
            return availableCTypes;
        }

        public static bool StatusIsOpen(OrderStatus value)
        {
            // The status is open if any of its bits overlaps the AllOpen mask, so one open bit
            // among several is enough.
            return ((value & OrderStatus.AllOpen) != 0);
        }

        public static bool IsTradeCommand(TradeCommandType cType)
        {
            // Only these five command types count as trade commands; every other TradeCommandType
            // falls out of the switch and returns false.
            switch (cType)
            {
                case TradeCommandType.NewOrder:
                case TradeCommandType.ModifyOrder:
                case TradeCommandType.CancelOrder:
                case TradeCommandType.Flatten:
                case TradeCommandType.Reverse:
                    return true;
            }
            return false;
        }
    }
}
