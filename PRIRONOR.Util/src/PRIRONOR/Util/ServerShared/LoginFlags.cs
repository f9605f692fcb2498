/*
 * Permission and subscription bits for a login, stored in a 64-bit mask. The first block gives
 * each flag its own bit, and the later block adds alternate names that reuse those same bits, so a
 * mask can be tested through either name.
 */
using System;

using PRIRONOR.Util.Properties;

namespace PRIRONOR.Util.ServerShared
{

	/// <summary>
	/// The long base type is needed because members reach 0x2000000000, past 32 bits; Flags makes
	/// ToString list combined names separated by commas.
	/// </summary>
	[Flags]
	public enum LoginFlags : long
	{
		/// <summary>
		/// NONE is zero, and HasFlag(NONE) is true for every mask, so test it by equality.
		/// </summary>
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
		/// <summary>
		/// INTERESTTREE is bit 31; in an int it would be the sign bit, so keep masks in long.
		/// </summary>
		INTERESTTREE = 0x80000000L,

		/// <summary>
		/// ALLOWUNSITES and every member below it need more than 32 bits; casting a mask to int in
		/// unchecked code drops them.
		/// </summary>
		ALLOWUNSITES = 0x100000000L,

		// Flags the program's files name that no member above covers.
		RESTWS       = 0x200000000L,  // web-socket API permitted
		RESTWS_MAIN  = 0x400000000L,  // web-socket API on the main port
		SITE         = 0x800000000L,
		COLOR_CHANGE = 0x1000000000L,
		RM_STREAMERS_PRIORITY = 0x2000000000L, // restricts changing the streamers' priority

		// Other spellings used by the program's files (aliases, after the members so those keep their names).
		None = NONE,
		/// <summary>
		/// Aliases add no new bits: each equals a member above, so setting Developer sets DEV. With
		/// several names per value, ToString may print any of them.
		/// </summary>
		Developer = DEV,
		Admin = ADMIN,
		FullSub = FULLSUB,
		TrialSub_Explicit = TRIALSUB,
		BulkImport = RIMPORT,
		AccessAlert = RALERTS, RM_ALERTS = RALERTS,
		/// <summary>
		/// PrintOption shares RTRDACT's bit, so granting either one grants both.
		/// </summary>
		AccessTradingAccounts = RTRDACT, RM_TRADINGACCT = RTRDACT, RestrictAuthF_ACC_RestrictTradingAccounts = RTRDACT, PrintOption = RTRDACT,
		Indicators = RIND, RM_INDICATORS = RIND, CHART_USE_INDICATORS = RIND,
		AccessCharts = RCHARTS, RM_CHARTS = RCHARTS, Main_Client = RCHARTS,
		AccessLevelII = RLII, RM_LEVELII = RLII, Main_Data_Depth = RLII,
		AccessPort = RPORTS, RM_PORTFOLIO = RPORTS,
		TradingAutoTransmit = RTRDAUTOTR, AutoTransmit = RTRDAUTOTR, OrdersTrade = RTRDAUTOTR,
		SymbolsInPortfolio = RSYMBOLSINPORT, RM_SYMBY_IN_PORT = RSYMBOLSINPORT, PORTFOLIOSYMBOLS = RSYMBOLSINPORT,
		AccessDaysOnCharts = RDAYSONCHART, RM_DAYSON_CHART = RDAYSONCHART,
		ConditionalOrders = CORD, ConditionalOrder = CORD, RM_CONDITIONAL_ORDERS = CORD,
		/// <summary>
		/// Hotkeys equals API (0x4000), not HOTKEYS (0x8000000); Hotkeys2 is the alias for HOTKEYS.
		/// </summary>
		Hotkeys = API, RESTWS_PUB = API,
		AccessLevelIIDOM = RDOM, RM_DOM = RDOM,
		AccessOptRisk = ROPTRISK, RM_OPTIONRISK = ROPTRISK, OptionRisk = ROPTRISK, Trial_OptionsRiskSymbol = ROPTRISK,
		AccessFinStreamingNews = SNEWS, AccountAccessNews = SNEWS,
		AuthStreamingStock = PSITE, RM_SITES = PSITE, SiteRestricted = PSITE,
		CRYPTO_ARB = CARB,
		AUTHIND = INDAUTH, AUTHIND_AccessClasses = INDAUTH,
		CandlePatterns = RPATT, CANDLEPATTERNS = RPATT, CHART_USE_CANDLE_PATTERNS = RPATT, UseContextMenu = RPATT,
		Hotkeys2 = HOTKEYS, RM_HOTKEYS = HOTKEYS, RestrictAuthF_ACC_NoHotkeys = HOTKEYS, DOM_FeatureComplete = HOTKEYS,
		SavedOrders = SAVEDORD, RM_SAVEORDERS = SAVEDORD, RestrictAuthF_ACC_NoSavedOrders = SAVEDORD, ChangeSavedOrderHotkeys = SAVEDORD,
		MaxPain = MAXPAIN, CHART_USE_MAXPAIN = MAXPAIN, Channel_CPT_Advanced_Feature = MAXPAIN,
		InterestTree = INTERESTTREE, CHART_USE_GVTREE = INTERESTTREE,
		AllowUnofficialSites = ALLOWUNSITES,
	}
}
