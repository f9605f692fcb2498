using System;
using DynamicExpresso;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The hotkey expression evaluator: a case-insensitive DynamicExpresso interpreter that reads
    /// variables but assigns none, with the quote prices of the hotkey's window set through
    /// SetPrice (also Last), SetBid and SetAsk.
    /// </summary>
    public class MTInterpreter : Interpreter
    {
        public MTInterpreter()
            : base(InterpreterOptions.PrimitiveTypes | InterpreterOptions.SystemKeywords | InterpreterOptions.CaseInsensitive)
        {
            EnableAssignment(AssignmentOperators.None);
            // Hotkey variables are decimals (prices, quantities): literals like the 0.05 of "Bid - 0.05" must be too.
            SetDefaultNumberType(DefaultNumberType.Decimal);
        }

        /// <summary>The last price, as Price and Last.</summary>
        public MTInterpreter SetPrice(decimal value)
        {
            SetVariable("Price", value);
            SetVariable("Last", value);
            return this;
        }

        public MTInterpreter SetBid(decimal value)
        {
            SetVariable("Bid", value);
            return this;
        }

        public MTInterpreter SetAsk(decimal value)
        {
            SetVariable("Ask", value);
            return this;
        }
    }
}
