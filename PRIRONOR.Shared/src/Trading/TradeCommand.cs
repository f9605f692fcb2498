/*
 * Base trade command that other commands extend with their own description and comparison. It
 * stamps a UTC creation time, creates an uppercase, dash-free command id on first read, and builds
 * display text from the command type. SameAs, SameAsHashCode and the nested comparer together let
 * hashed collections treat commands with matching type, account, payload and refresh flag as
 * duplicates, and subclasses add their own fields to SameAs. Clone makes a deep copy through
 * ObjectUtil.
 */
using System;
using PRIRONOR.Shared;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Base TradeCommand
    /// </summary>
    [Serializable]
    public class TradeCommand : ITradeCommand
    {
        private string _commandID = null;

        /// <summary>
        /// Skipped by JSON, so it does not travel with a serialized command; read it through
        /// getAPIReqID.
        /// </summary>
        [JsonIgnore] public string APIReqID;
        public string getAPIReqID()
        {
            return APIReqID;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public TradeCommand()
            :base()
        {
            // Set once here, since the setter is private; because XML and JSON skip this property,
            // a deserialized command carries the time of its own construction.
            CreateTime = DateTime.UtcNow;
        }

        public TradeCommand(TradeCommandType commandType)
            :this()
        {
            CommandType = commandType;
        }

        /// <summary>
        /// Order number to check on for status
        /// </summary>
        public string CommandID
        {
            get
            {
                // A null, empty or whitespace id is replaced on read, so the getter never returns
                // a blank id; assigning null only defers generation to the next read.
                if (string.IsNullOrWhiteSpace(_commandID)) _commandID = GenerateCommandID();
                return _commandID;
            }
            set
            {
                _commandID = value;
            }
        }

        /// <summary>
        /// Generate a Unique CommandID
        /// </summary>
        public static string GenerateCommandID()
        {
            // The generated id loses every dash, is trimmed and uppercased, so a value like
            // "ab-cd" becomes "ABCD".
            var ID = MTUtil.GenerateID();
            //Remove dash
            //Uppercase
            return (ID.ReplaceAll("-", "")).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// When command was create in UTC Time
        /// </summary>
        [XmlIgnore, JsonIgnore] 
        public DateTime CreateTime { get; private set; }

        /// <summary>
        /// Type of Command
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public virtual TradeCommandType CommandType { get; set; }

        /// <summary>
        /// Account that the command is targetting
        /// </summary>
        public virtual string TargetAccountID { get; set; }

        /// <summary>
        /// Payload of the CommandType
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Payload { get; set; }

        /// <summary>
        /// Do a Position and Accounting Refresh after order, setting this to false will make the account manager only issue a GetWorkingOrders, which supports disabling of resync or
        /// refresh when a order is changed
        /// </summary>
        [JsonIgnore]
        public bool ManualRefresh { get; set; }

        [JsonIgnore]
        public bool IsRetry { get; set; }

        /// <summary>
        /// GetCommandActionDesc
        /// </summary>
        public virtual string GetCommandActionDesc()
        {
            return GetCommandActionDesc(this.CommandType);
        }

        /// <summary>
        /// GetCommandActionDesc
        /// </summary>
        public static string GetCommandActionDesc(TradeCommandType commandType)
        {
            // Types not listed here, such as None, fall through to null, so callers must handle a
            // null text.
            switch (commandType)
            {
                case TradeCommandType.Flatten:
                    return ("Flattening a Position");

                case TradeCommandType.Reverse:
                    return ("Reversing a Position");

                case TradeCommandType.NewOrder:
                    return ("Placing an Order");

                case TradeCommandType.ModifyOrder:
                    return ("Canceling/Replacing an Order");

                case TradeCommandType.CancelOrder:
                    return ("Canceling an Order");

                case TradeCommandType.ReqTransactions:
                    return ("Requesting Transactions");

                case TradeCommandType.ReqBalances:
                    return ("Requesting Balances");

                case TradeCommandType.ReqPositions:
                    return ("Requesting Positions");
            }

            return null;
        }

        /// <summary>
        /// GetCommandDesc
        /// </summary>
        public static string GetCommandDesc(TradeCommandType commandType)
        {
            // Short label used in descriptions; unlisted types return null, which string.Format
            // and concatenation in subclasses render as empty text.
            switch (commandType)
            {
                case TradeCommandType.NewOrder:
                    return ("New");

                case TradeCommandType.ModifyOrder:
                    return ("Cancel/Replace");

                case TradeCommandType.CancelOrder:
                    return ("Cancel");

                case TradeCommandType.ReqTransactions:
                    return ("Transactions Request");

                case TradeCommandType.ReqBalances:
                    return ("Balances Request");

                case TradeCommandType.ReqPositions:
                    return ("Positions Request");

                case TradeCommandType.Flatten:
                    return ("Flatten");

                case TradeCommandType.Reverse:
                    return ("Reverse");
            }

            return null;
        }

        /// <summary>
        /// GetDescription of the order
        /// </summary>
        public virtual string GetDescription()
        {
            // Subclasses override this to append their order details to the short type label.
            return GetCommandDesc(CommandType);
        }

        /// <summary>
        /// Log string Desc of the order
        /// </summary>
        public virtual string GetLog()
        {
            return string.Format("Account: {0}, Command: {1}, Payload: {2}, ID: {3} ManualRefresh: {4}",
                TargetAccountID, CommandType, Payload, CommandID, ManualRefresh);
        }

        /// <summary>
        /// Check if command is a duplicate
        /// </summary>
        /// <param name="otherCommand"></param>
        public virtual bool SameAs(ITradeCommand otherCommand)
        {
            // Compares only these four fields; CommandID, CreateTime, IsRetry and APIReqID are
            // ignored, so two separately built commands with equal fields match. A null
            // otherCommand throws NullReferenceException.
            if (this.CommandType != otherCommand.CommandType ||
                this.TargetAccountID != otherCommand.TargetAccountID ||
                this.Payload != otherCommand.Payload ||
                this.ManualRefresh != otherCommand.ManualRefresh)
                return false;

            return true;
        }

        public virtual int SameAsHashCode()
        {
            // Hashes the same four fields that SameAs compares, skipping null strings, so commands
            // that SameAs matches get equal hashes. Fields a subclass adds to SameAs are not
            // hashed here, which only makes more commands share a hash as long as the subclass
            // also requires base.SameAs.
            int hash = 17;
            hash = hash * 23 + CommandType.GetHashCode();
            
            if (TargetAccountID != null)
                    hash= hash * 23 + TargetAccountID.GetHashCode();

            if (Payload != null)
                hash = hash * 23 + Payload.GetHashCode();

            hash = hash * 23 + ManualRefresh.GetHashCode();

            return hash;
        }

        /// <summary>
        /// With ignoreTrades true, any NewOrder on the left compares unequal, so new orders are
        /// never merged as duplicates while other command types still are.
        /// </summary>
        public static IEqualityComparer<ITradeCommand> GetSameAsComparer(bool ignoreTrades)
        {
            return new SameAsComparer(ignoreTrades);
        }

        private class SameAsComparer : IEqualityComparer<ITradeCommand>
        {
            public SameAsComparer(bool ignoreTrades)
            {
                IgnoreTrades = ignoreTrades;
            }

            public bool IgnoreTrades { get; private set; }
            public bool Equals(ITradeCommand left, ITradeCommand right)
            {
                // The null-conditional only guards this check; a null left still throws in SameAs
                // below.
                if(IgnoreTrades && left?.CommandType == TradeCommandType.NewOrder)
                    return false;

                return left.SameAs(right);
            }

            public int GetHashCode(ITradeCommand value)
            {
                // Hashed collections group by these shared fields first and then call Equals, so
                // the hash must agree with SameAs.
                return value.SameAsHashCode();
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        public TradeCommand Clone()
        {
            return ObjectUtil.DeepClone(this);
        }
    }
}
