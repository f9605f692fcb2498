using System;

using PRIRONOR.Util.Properties;

namespace PRIRONOR.Util.ServerShared
{

	[Flags]
	public enum LoginFlags : long
	{
		NONE        = 0L,
		DEV         = 0x01L, 
		FULLSUB     = 0x02L,
		TRIALSUB    = 0x04L,

		RIMPORT     = 0x08L,
		RALERTS     = 0x10L,
		RTRDACT     = 0x20L,
		RIND        = 0x40L,
		RCHARTS     = 0x80L,
		RLII        = 0x0100L,
		RPORTS      = 0x0200L, // a.k.a. Ticket
		RTRDAUTOTR  = 0x0400L,
		RSYMBOLSINPORT = 0x0800L,
		/// <summary>
		/// Keep this value reserved. Reusing bit 0x1000 would give stored masks a different
		/// meaning.
		/// </summary>
		RDAYSONCHART = 0x1000L, //obsolete, but probably in the database
		CORD         = 0x2000L,
		API          = 0x4000L,
		RDOM         = 0x8000L,

		ROPTRISK     = 0x10000L,
		SNEWS        = 0x20000L,
		SFUT         = 0x40000L,
		SCASH        = 0x80000L,
		PSITE        = 0x100000L,
		CARB         = 0x200000L,
		INDAUTH      = 0x400000L,
		CLEARIND     = 0x800000L,
		RPATT        = 0x1000000L,
		REPLAY       = 0x2000000L,
		STRNP        = 0x4000000L, // short term node penny stock watcher 'force' flag
		HOTKEYS      = 0x8000000L,
		
		SAVEDORD     = 0x10000000L,
		ADMIN        = 0x20000000L,
		MAXPAIN      = 0x40000000L,
		INTERESTTREE = 0x80000000L,

		/// <summary>
		/// AccountTradingPerms (FixField 10080) carries this same bitmask.
		/// </summary>
		ALLOWUNSITES = 0x100000000L
	}
}
