using System;
using System.Xml.Serialization;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Command to Flatten or Reverse Orders
    /// </summary>
    [Serializable]
    public class FlattenReverseOrder : TradeCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FlattenReverseOrder()
            : base()
        {
        }

        /// <summary>
        /// Constructor, used to Reverse or Flatten the order
        /// </summary>
        /// <param name="commandType"></param>
        public FlattenReverseOrder(TradeCommandType commandType)
            : base()
        {
            // Only cancel, flatten and reverse are accepted; any other type is turned into None
            // rather than rejected.
            switch (commandType)
            {
                case TradeCommandType.CancelOrder:
                case TradeCommandType.Flatten:
                case TradeCommandType.Reverse:
                    this.CommandType = commandType;
                    break;

                default:
                    this.CommandType = TradeCommandType.None;
                    break;
            }
        }

        /// <summary>
        /// Constructor, used to Reverse or Flatten the order
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="symbol"></param>
        public FlattenReverseOrder(TradeCommandType commandType, string symbol)
            : this(commandType)
        {
			Symbol = symbol;
		}

        /// <summary>
        /// Constructor, used to Reverse or Flatten the order
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="accountID"></param>
        /// <param name="symbol"></param>
        public FlattenReverseOrder(TradeCommandType commandType, string accountID, string symbol)
            : this(commandType, symbol)
        {
			TargetAccountID = accountID;
		}

        /// <summary>
        /// Symbol in the Flatten or Reverse order
        /// </summary>
		public string Symbol { get; set; }

        /// <summary>
        /// Type of Cancel to perform
        /// </summary>
        public CancelFirstType CancelAllType { get; set; }

        /// <summary>
        /// Description for display
        /// </summary>
        public override string GetDescription()
        {
            string s = GetCommandDesc(CommandType) + " Order: " + Symbol;
            // The cancel type is shown only when one is set, keeping the usual description short.
            if (CancelAllType != CancelFirstType.None)
                s += string.Format(" CancelAllType={0}", CancelAllType);

            return s;

        }

        /// <summary>
        /// SameAs comparision
        /// </summary>
        public override bool SameAs(ITradeCommand otherCommand)
        {
            var otherFRCommand = otherCommand as FlattenReverseOrder;

            if (otherFRCommand == null) return false;
            if (base.SameAs(otherFRCommand) && CancelAllType == otherFRCommand.CancelAllType)
            {
                // Both symbols must be blank or both set; when both are blank the commands are
                // never the same.
                if (string.IsNullOrWhiteSpace(Symbol) == string.IsNullOrWhiteSpace(otherFRCommand.Symbol))
                {
                    // Symbol compare is case-sensitive.
                    if (!string.IsNullOrWhiteSpace(Symbol) && Symbol == otherFRCommand.Symbol) return true;
                }
            }
            return false;
        }
    }
}
