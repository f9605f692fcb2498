using System;
using System.ComponentModel;

namespace PRIRONOR
{
    /// <summary>
    /// The sides an option chain view shows. CallAndPut is a bit of its own: a view offering
    /// calls and puts apart (Call | Put) does not offer both side by side.
    /// </summary>
    [Flags]
    public enum OptionSide
    {
        [Description("None")] None = 0,
        [Description("Calls")] Call = 0x01,
        [Description("Puts")] Put = 0x02,
        [Description("Calls & Puts")] CallAndPut = 0x04,
        PutCall = CallAndPut,
        Both = CallAndPut,
        All = CallAndPut,
    }

    /// <summary>
    /// Which strikes an option chain view keeps. Center (0) is one strike, given apart.
    /// </summary>
    [Flags]
    public enum OptionStrikeRange
    {
        [Description("Strike")] Center = 0,
        [Description("All")] All = 0x01,
        [Description("In the Money")] ITM = 0x02,
        [Description("At/Above the Money")] ATM = 0x04,
        [Description("Near the Money")] Near = 0x08,
        [Description("Near the Money")] NM = 0x10,
        [Description("Out of the Money")] OTM = 0x20,
        [Description("At/Below the Money")] ATTM = 0x40,
        [Description("At the Money")] At = 0x80,
        [Description("Around ATM 75%")] AroundATM75Pct = 0x100,
        [Description("Around ATM 150%")] AroundATM150Pct = 0x200,
        [Description("Around ATM 300%")] AroundATM300Pct = 0x400,
        [Description("Lower by Delta 25%")] LowerByDelta25Pct = 0x800,
        [Description("Lower by Delta 50%")] LowerByDelta50Pct = 0x1000,
        [Description("Lower by Delta 75%")] LowerByDelta75Pct = 0x2000,
        [Description("Number of Strikes")] NumRange = 0x4000,
    }
}
