using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// CancelOrders
    /// </summary>
    public sealed class CancelOrder : TradeCommand
    {
        private System.Collections.Generic.List<string> _cancelIDs;
        /// <summary>
        /// Initialize an CancelOrders command.
        /// Cancel multiple orderIDs: CancelOrder.CancelOrderIDList.AddRange( { list of order id's } 
        /// </summary>
        public CancelOrder()
        {
            CommandType = TradeCommandType.CancelOrder;
        }

        /// <summary>
        /// Initialize an CancelOrders command with order id to cancel
        /// </summary>
        public CancelOrder(String CancelOrderID)
            : this()
        {
            // A null or empty id is skipped, leaving an empty list.
            if(!string.IsNullOrEmpty(CancelOrderID)) CancelOrderIDList.Add(CancelOrderID);
        }

        /// <summary>
        /// Initialize an CancelOrders command with orderIDs to cancel
        /// </summary>
        public CancelOrder(IEnumerable<string> CancelList)
            : this()
        {
            if (CancelList != null)
            {
                foreach (string orderid in CancelList)
                {
                    // Unlike the single-id constructor, null or empty ids in the list are added as
                    // given.
                    CancelOrderIDList.Add(orderid);
                }
            }
        }

        /// <summary>
        /// Initialize an CancelOrders command with order id to cancel and accountdata
        /// </summary>
        public CancelOrder(string CancelAccountID, String CancelOrderID)
            : this(CancelOrderID)
        {
            this.TargetAccountID = CancelAccountID;
        }

        /// <summary>
        /// Initialize an CancelOrders command with orderIDss to cancel and accountdata
        /// </summary>
        public CancelOrder(string CancelAccountID, IEnumerable<string> CancelList)
            : this(CancelList)
        {
            this.TargetAccountID = CancelAccountID;
        }

        /// <summary>
        /// List of order ids to cancel
        /// </summary>
        public List<string> CancelOrderIDList
        {
            get
            {
                // Created lazily so the getter never returns null, including after
                // deserialization.
                if (_cancelIDs == null) _cancelIDs = new List<string>();
                return _cancelIDs;
            }
        }

        /// <summary>
        /// GetDescription
        /// </summary>
        public override string GetDescription()
        {
            // Plural wording only for more than one id; zero ids read "Cancel Order: " with
            // nothing after it.
            if (CancelOrderIDList.Count > 1)
                return string.Format("{0} Orders: {1}", TradeCommand.GetCommandDesc(CommandType), string.Join(", ",CancelOrderIDList)); 

            return string.Format("{0} Order: {1}", TradeCommand.GetCommandDesc(CommandType), string.Join(", ", CancelOrderIDList));
        }

        /// <summary>
        /// SameAs comparision
        /// </summary>
        public override bool SameAs(ITradeCommand otherCommand)
        {
            var otherCancelOrder = otherCommand as CancelOrder;
            if (otherCancelOrder == null) return false;
            else
            {
                if (base.SameAs(otherCancelOrder))
                {
                    // Two commands with no ids count as the same; one empty and one not fall
                    // through to false.
                    if (CancelOrderIDList == null || CancelOrderIDList.Count == 0)
                    {
                        if (otherCancelOrder.CancelOrderIDList == null || otherCancelOrder.CancelOrderIDList.Count == 0)
                            return true;
                    }
                    else
                    {
                        if (otherCancelOrder.CancelOrderIDList == null || CancelOrderIDList.Count!= otherCancelOrder.CancelOrderIDList.Count)
                            return false;

                        // Order matters: the same ids in a different order are not the same
                        // command.
                        for(int i = 0; i < CancelOrderIDList.Count; i++)
                        {
                            if (CancelOrderIDList[i] != otherCancelOrder.CancelOrderIDList[i])
                                return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
