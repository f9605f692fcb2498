/*
 * Maps field names to FIX tag numbers, so message code can read and write fields by tag. Standard
 * tags come first, then program-specific numbers from 10000 up, and several names share one
 * number.
 */
namespace PRIRONOR.Util
{
	/// <summary>
	/// A FixField enumeration contains all the fix field numbers
	/// and the values we use for the properties of our fix object.
	/// </summary>
	public enum FixField
	{
		Account = 1,
		AveragePrice = 6,


		/// <summary>
		/// BeginString, BodyLength and Checksum are the FIX framing tags 8, 9 and 10, which open
		/// and close each message.
		/// </summary>
		BeginString = 8,
		BodyLength = 9,
		Checksum = 10,
		ClientOrdId = 11,
		Commission = 12,
		FilledQty = 14,
		Currency = 15,
		ExecId = 17,
		ExecInst = 18,				
		ExecRefID = 19,
		LastMkt = 30,
		LastPX = 31,
		LastShares =32,
		MsgSeqNum = 34,
		MsgType = 35,
		OrderID = 37,
		OrderQty = 38,
		OrderStatus = 39,
		OrdType = 40,
		OrigClientOrdID = 41,
		Price = 44,
		RefSeqNum = 45,
		Rule80A = 47,
		SenderCompID = 49,
		SenderSubID = 50,
		SendingTime = 52,
		Shares = 53,
		Side = 54,
		Symbol = 55,
		TargetCompID = 56,
		Text = 58,
		TimeInForce = 59,
		TransactTime = 60,
		TradeDate = 75,
		ExecBroker = 76,
		PositionEffect = 77,		
		RptSeq = 83,
		EncryptMethod = 98,
		StopPrice = 99,
		ExDestination = 100,
		HeartBtInt = 108,
		ClientID = 109,
		MaxFloor = 111,
		TestReqID = 112,
		LocateReqd = 114,
		ExpireTime = 126,
		BidPx = 132,
		OfferPx = 133,
		ResetSeqNumFlag = 141,		
		ExecType = 150,
		LeavesQty = 151,
		EffectiveTime = 168,
		SecondaryOrderID = 198,
		MaturityMonthYear = 200,
		PutorCall = 201,
		StrikePrice = 202,
		PegDifference = 211,
		RoutingID = 217,
		UnderlyingSymbol = 311,
		TradingSessionID = 336,
		RefMsgType = 372,
		SessionRejectReason = 373,
		ContraBroker = 375,
		ComplianceID = 376,
		BusinessRejectRefID = 379,
		DiscretionInst = 388,
		DiscretionOffsetValue = 389,
		MultiLegReportingType = 442,
		Product = 460,
		OrdRestrictions = 529, // http://www.tradeport.org/shared/FIX_Dictionary_P2/Fields/OrdRestrictions.htm
		UserName = 553,
		Password = 554,
		NoLegs = 555,
		LegPrice = 566,
		ClientOrderID_LinkID = 583,
		MassStatusReqID = 584,
		LegSymbol = 600,
		LegStrikePrice = 612,
		LegRatioQty = 623,
		LegSide = 624,
		/// <summary>
		/// AveragePrice2 and Price2 both equal 640, so ToString on 640 may yield either name, and a
		/// switch cannot list both as separate cases.
		/// </summary>
		AveragePrice2 = 640,
		Price2 = 640,		
		LegRefID = 654,
		PeggedPrice = 839,

		MarginExcess = 899,  // not FIX standard

		/// <summary>
		/// Program-specific tags start at 10000; gaps in this sequence are numbers the enum leaves
		/// unnamed.
		/// </summary>
		PendingBuyShares = 10000,
		PendingSellShares = 10001,
		MorningBuyingPower = 10002,
		SecurityBPUsed = 10003,
		/// <summary>
		/// SecurityRealizedPNL and PosRealizedPNL share 10004, so comparisons treat them as the
		/// same field.
		/// </summary>
		SecurityRealizedPNL = 10004,	//obsolete
		PosRealizedPNL = 10004,
		BTAccountType = 10005,
		OvernightBuyingPower = 10006,
		CashAgg = 10007,
		RealizedPNL = 10008,
		/// <summary>
		/// MorningAccountValue and MorningCash share 10009; either name reads and writes the same
		/// tag.
		/// </summary>
		MorningAccountValue = 10009, //obsolete
		MorningCash = 10009,
		MorningExcessEquity = 10010,
		IntradayPosition = 10011,
		IntradayPrice = 10012,
		OvernightPosition = 10013,
		OvernightPrice = 10014,
		SecurityExcessUsed = 10015,
		OrderTag = 10016,
		OriginalOrderID = 10017,
		AccountCredit = 10018,
		Source = 10019,
		ReplayType = 10023,
		AcctBasedPerms = 10024,
		Marginable = 10025,
		OnDemand = 10026,
		SubVersion = 10027,

		MarginRate = 10031, 
		ExcessEquity = 10032,

		SecurityCommission = 10034,
		ClOrdIdAlt = 10035,
		OrigClOrdIdAlt = 10036,
		PriceForBP = 10037,

		OrderAveragePrice = 10039,
		MorningExcessEquity2 = 10040,

		SettleDateFull = 10043,

		OvernightExcessEquity = 10048,
		OvernightSecurityExcessUsed = 10049,

		OrderGroupId1 = 10055,

		AccountSubscribeRequestId = 10056,

		PosRunAvgPrice = 10060,
		MarketablityCode = 10064,

		SecurityRealizedPNL2 = 10069,

		TriggerFromOrderID = 10073,
		
		/// <summary>
		/// Holds a bitmask rather than a scalar, so readers should test bits instead of comparing
		/// whole values.
		/// </summary>
		AccountTradingPerms = 10080, //bitmask, same flags as login message

		CommissionPlanDesc = 10081,
		AccountTotalExcessUsed = 10082,



		ObjectId = 10900,	// to avoid double-trigging in some cases - add this to the subscribe request
		SessionId = 10902,
		SDKId = 10906,


		/// <summary>
		/// Declaration order does not affect values: 99901 sits here, before the 12000-range
		/// members below.
		/// </summary>
		MTOriginalOrderStatus = 99901,

		OEC_UUID = 12003,
		OEC_FastHashCode = 12004,



	};
}
