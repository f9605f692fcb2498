/*
 * Builds one bar of market data from an OMNM message and a PriceRefData, and writes it out as
 * text. The internal constructor calls extract. extract reads the bar type string and either hands
 * the work to extractSingleTick or extractTimeBar, or decodes the remaining bar kinds itself,
 * including rows of per-price profile data. Every decoder scales raw prices by oPrd.FtoqPrice and
 * copies the exchange and symbol from oPrd rather than from the message. Each field has a
 * property, and Dump prints all of them, followed by the profile table when it has rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.rapi {

	/// <summary>
	/// This class is used to encapsulate historical bar information
	/// received from the OMNE Server.
	/// </summary>
	public class BarInfo {
		/// <summary>
		/// Every extract path copies Exchange and Symbol from the PriceRefData, not from the
		/// message.
		/// </summary>
		private string PRI_sExchange;
		private string PRI_sSymbol;
		/// <summary>
		/// extract sets this from Utils.getBarType, extractSingleTick sets Tick, and extractTimeBar
		/// sets Daily, Weekly, Second or Minute.
		/// </summary>
		private BarType PRI_eType;
		/// <summary>
		/// Only the daily and weekly branches of extractTimeBar fill this, from the string at key
		/// 19100; extractSingleTick empties it, and other paths leave it as it was (null on a new
		/// object).
		/// </summary>
		private string PRI_sSpecifiedDate;
		/// <summary>
		/// Holds the received value divided by 60 with integer division, so "300" gives 5 and "90"
		/// gives 1.
		/// </summary>
		private int PRI_iSpecifiedMinutes;
		/// <summary>
		/// extract leaves this NaN unless a range size was parsed, and extractSingleTick sets NaN;
		/// extractTimeBar never writes it, so a time bar on a new object keeps 0.
		/// </summary>
		private double PRI_dSpecifiedRange;
		/// <summary>
		/// Only the second branch of extractTimeBar writes the raw value; extractSingleTick resets
		/// it to 0.
		/// </summary>
		private int PRI_iSpecifiedSeconds;
		private int PRI_iSpecifiedTicks;
		private int PRI_iSpecifiedVolume;
		private bool PRI_bCustomSession;
		/// <summary>
		/// Non-zero only when extract sees the custom sub-type constant; both stay 0 otherwise.
		/// </summary>
		private int PRI_iOpenSsm;
		private int PRI_iCloseSsm;
		/// <summary>
		/// Each price here is the parsed raw number multiplied by oPrd.FtoqPrice.
		/// </summary>
		private double PRI_dOpenPrice;
		private double PRI_dHighPrice;
		private double PRI_dLowPrice;
		private double PRI_dClosePrice;
		/// <summary>
		/// Both VWAP fields are NaN when the message yields NaN for their key; otherwise they are
		/// scaled like the other prices.
		/// </summary>
		private double PRI_dVwap;
		private double PRI_dVwapLong;
		/// <summary>
		/// Only extractTimeBar can set a real value, from the optional key 70; the other paths
		/// store NaN.
		/// </summary>
		private double PRI_dSettlementPrice;
		/// <summary>
		/// Start and end each form a seconds/microseconds pair, which Dump prints as "ssboe.usecs".
		/// </summary>
		private int PRI_iStartSsboe;
		private int PRI_iStartUsecs;
		private int PRI_iEndSsboe;
		private int PRI_iEndUsecs;
		private int PRI_iVolume;
		/// <summary>
		/// extractSingleTick always stores 1 here, because one record is one trade.
		/// </summary>
		private int PRI_iNumTrades;
		/// <summary>
		/// Each flag is true only when its volume was read successfully; when false, the matching
		/// volume is 0.
		/// </summary>
		private bool PRI_bBuyerAsAggressorVolume;
		private int PRI_iBuyerAsAggressorVolume;
		private bool PRI_bSellerAsAggressorVolume;
		private int PRI_iSellerAsAggressorVolume;
		/// <summary>
		/// These seven lists run in parallel: index i in each one describes the same price row, and
		/// extract appends to all of them together so their lengths stay equal.
		/// </summary>
		private List<double> PRI_oProfilePrices;
		private List<int> PRI_oProfileNoAggressorVolumes;
		private List<int> PRI_oProfileBuyerAsAggressorVolumes;
		private List<int> PRI_oProfileSellerAsAggressorVolumes;
		private List<int> PRI_oProfileNoAggressorNumTrades;
		private List<int> PRI_oProfileBuyerAsAggressorNumTrades;
		private List<int> PRI_oProfileSellerAsAggressorNumTrades;
		/// <summary>
		/// No decoder touches this; it changes only through the Context setter, and Dump prints it.
		/// </summary>
		private Object PRI_oUserCtx;
		public String Exchange {
			get {
				return PRI_sExchange;
			}
			set {
				PRI_sExchange = value;
			}
		}
		public String Symbol {
			get {
				return PRI_sSymbol;
			}
			set {
				PRI_sSymbol = value;
			}
		}
		public BarType Type {
			get {
				return PRI_eType;
			}
			set {
				PRI_eType = value;
			}
		}
		public String SpecifiedDate {
			get {
				return PRI_sSpecifiedDate;
			}
			set {
				PRI_sSpecifiedDate = value;
			}
		}
		public int SpecifiedMinutes {
			get {
				return PRI_iSpecifiedMinutes;
			}
			set {
				PRI_iSpecifiedMinutes = value;
			}
		}
		public double SpecifiedRange {
			get {
				return PRI_dSpecifiedRange;
			}
			set {
				PRI_dSpecifiedRange = value;
			}
		}
		public int SpecifiedSeconds {
			get {
				return PRI_iSpecifiedSeconds;
			}
			set {
				PRI_iSpecifiedSeconds = value;
			}
		}
		public int SpecifiedTicks {
			get {
				return PRI_iSpecifiedTicks;
			}
			set {
				PRI_iSpecifiedTicks = value;
			}
		}
		public int SpecifiedVolume {
			get {
				return PRI_iSpecifiedVolume;
			}
			set {
				PRI_iSpecifiedVolume = value;
			}
		}
		public bool CustomSession {
			get {
				return PRI_bCustomSession;
			}
			set {
				PRI_bCustomSession = value;
			}
		}
		public int OpenSsm {
			get {
				return PRI_iOpenSsm;
			}
			set {
				PRI_iOpenSsm = value;
			}
		}
		public int CloseSsm {
			get {
				return PRI_iCloseSsm;
			}
			set {
				PRI_iCloseSsm = value;
			}
		}
		public double OpenPrice {
			get {
				return PRI_dOpenPrice;
			}
			set {
				PRI_dOpenPrice = value;
			}
		}
		public double HighPrice {
			get {
				return PRI_dHighPrice;
			}
			set {
				PRI_dHighPrice = value;
			}
		}
		public double LowPrice {
			get {
				return PRI_dLowPrice;
			}
			set {
				PRI_dLowPrice = value;
			}
		}
		public double ClosePrice {
			get {
				return PRI_dClosePrice;
			}
			set {
				PRI_dClosePrice = value;
			}
		}
		public double Vwap {
			get {
				return PRI_dVwap;
			}
			set {
				PRI_dVwap = value;
			}
		}
		public double VwapLong {
			get {
				return PRI_dVwapLong;
			}
			set {
				PRI_dVwapLong = value;
			}
		}
		public double SettlementPrice {
			get {
				return PRI_dSettlementPrice;
			}
			set {
				PRI_dSettlementPrice = value;
			}
		}
		public int StartSsboe {
			get {
				return PRI_iStartSsboe;
			}
			set {
				PRI_iStartSsboe = value;
			}
		}
		public int StartUsecs {
			get {
				return PRI_iStartUsecs;
			}
			set {
				PRI_iStartUsecs = value;
			}
		}
		public int EndSsboe {
			get {
				return PRI_iEndSsboe;
			}
			set {
				PRI_iEndSsboe = value;
			}
		}
		public int EndUsecs {
			get {
				return PRI_iEndUsecs;
			}
			set {
				PRI_iEndUsecs = value;
			}
		}
		public int Volume {
			get {
				return PRI_iVolume;
			}
			set {
				PRI_iVolume = value;
			}
		}
		public int NumTrades {
			get {
				return PRI_iNumTrades;
			}
			set {
				PRI_iNumTrades = value;
			}
		}
		public bool BuyerAsAggressorVolumeFlag {
			get {
				return PRI_bBuyerAsAggressorVolume;
			}
			set {
				PRI_bBuyerAsAggressorVolume = value;
			}
		}
		public int BuyerAsAggressorVolume {
			get {
				return PRI_iBuyerAsAggressorVolume;
			}
			set {
				PRI_iBuyerAsAggressorVolume = value;
			}
		}
		public bool SellerAsAggressorVolumeFlag {
			get {
				return PRI_bSellerAsAggressorVolume;
			}
			set {
				PRI_bSellerAsAggressorVolume = value;
			}
		}
		public int SellerAsAggressorVolume {
			get {
				return PRI_iSellerAsAggressorVolume;
			}
			set {
				PRI_iSellerAsAggressorVolume = value;
			}
		}
		/// <summary>
		/// Each call returns a new Collection that wraps the list without copying it, so edits made
		/// through the result reach this object's profile.
		/// </summary>
		public Collection<double> ProfilePrices {
			get {
				return new Collection<double>(PRI_oProfilePrices);
			}
		}
		public Collection<int> ProfileNoAggressorVolumes {
			get {
				return new Collection<int>(PRI_oProfileNoAggressorVolumes);
			}
		}
		public Collection<int> ProfileBuyerAsAggressorVolumes {
			get {
				return new Collection<int>(PRI_oProfileBuyerAsAggressorVolumes);
			}
		}
		public Collection<int> ProfileSellerAsAggressorVolumes {
			get {
				return new Collection<int>(PRI_oProfileSellerAsAggressorVolumes);
			}
		}
		public Collection<int> ProfileNoAggressorNumTrades {
			get {
				return new Collection<int>(PRI_oProfileNoAggressorNumTrades);
			}
		}
		public Collection<int> ProfileBuyerAsAggressorNumTrades {
			get {
				return new Collection<int>(PRI_oProfileBuyerAsAggressorNumTrades);
			}
		}
		public Collection<int> ProfileSellerAsAggressorNumTrades {
			get {
				return new Collection<int>(PRI_oProfileSellerAsAggressorNumTrades);
			}
		}
		public Object Context {
			get {
				return PRI_oUserCtx;
			}
			set {
				PRI_oUserCtx = value;
			}
		}

		/// <summary>
		/// Creates the seven profile lists up front, so the getters never wrap null and extract can
		/// append rows at once; the time bar and single tick paths leave them empty.
		/// </summary>
		public BarInfo() {
			PRI_oProfilePrices = new List<double>();
			PRI_oProfileNoAggressorVolumes = new List<int>();
			PRI_oProfileBuyerAsAggressorVolumes = new List<int>();
			PRI_oProfileSellerAsAggressorVolumes = new List<int>();
			PRI_oProfileNoAggressorNumTrades = new List<int>();
			PRI_oProfileBuyerAsAggressorNumTrades = new List<int>();
			PRI_oProfileSellerAsAggressorNumTrades = new List<int>();
		}

		/// <summary>
		/// Appends a fixed-width label per line, with no clearing of sb, so several bars can be
		/// dumped into one builder.
		/// </summary>
		public void Dump(StringBuilder sb) {
			sb.AppendFormat("             BarInfo : \n");
			sb.AppendFormat("              symbol : {0}\n", Symbol);
			sb.AppendFormat("            exchange : {0}\n", Exchange);
			sb.AppendFormat("            bar type : {0}\n", Type);
			sb.AppendFormat("      specified date : {0}\n", SpecifiedDate);
			sb.AppendFormat("   specified minutes : {0}\n", SpecifiedMinutes);
			sb.AppendFormat("     specified range : {0}\n", SpecifiedRange);
			sb.AppendFormat("   specified seconds : {0}\n", SpecifiedSeconds);
			sb.AppendFormat("     specified ticks : {0}\n", SpecifiedTicks);
			sb.AppendFormat("    specified volume : {0}\n", SpecifiedVolume);
			sb.AppendFormat("      custom session : {0}\n", CustomSession);
			sb.AppendFormat(" session start (ssm) : {0}\n", OpenSsm);
			sb.AppendFormat("   session end (ssm) : {0}\n", CloseSsm);
			sb.AppendFormat("              volume : {0}\n", Volume);
			sb.AppendFormat("          num trades : {0}\n", NumTrades);
			sb.AppendFormat("  buyer as aggressor : {0} ({1})\n", BuyerAsAggressorVolume, BuyerAsAggressorVolumeFlag);
			sb.AppendFormat(" seller as aggressor : {0} ({1})\n", SellerAsAggressorVolume, SellerAsAggressorVolumeFlag);
			sb.AppendFormat("          open price : {0}\n", OpenPrice);
			sb.AppendFormat("          high price : {0}\n", HighPrice);
			sb.AppendFormat("           low price : {0}\n", LowPrice);
			sb.AppendFormat("         close price : {0}\n", ClosePrice);
			sb.AppendFormat("                vwap : {0}\n", Vwap);
			sb.AppendFormat("           vwap long : {0}\n", VwapLong);
			sb.AppendFormat("    settlement price : {0}\n", SettlementPrice);
			// The format pads microseconds to six digits: 1000000 seconds and 42 microseconds
			// print as "1000000.000042".
			sb.AppendFormat("     start timestamp : {0}.{1:000000}\n", StartSsboe, StartUsecs);
			sb.AppendFormat("       end timestamp : {0}.{1:000000}\n", EndSsboe, EndUsecs);
			sb.AppendFormat("             context : {0}\n", Context);
			// The header and rows are written only when at least one profile price exists.
			if(ProfilePrices.Count > 0) {
				sb.AppendFormat("{0} : {1} : {2} : {3} :: {4} : {5} : {6}\n", "price", "no agg vol", "b agg vol", "s agg vol", "no agg tr", "b agg tr", "s agg tr");
				// Indexes every profile collection with the price index, which depends on the
				// equal-length rule that extract keeps.
				for(int i = 0; i < ProfilePrices.Count; i++) {
					sb.AppendFormat("{0} : {1} : {2} : {3} :: {4} : {5} : {6}\n",
													 ProfilePrices[i],
													 ProfileNoAggressorVolumes[i], ProfileBuyerAsAggressorVolumes[i], ProfileSellerAsAggressorVolumes[i],
													 ProfileNoAggressorNumTrades[i], ProfileBuyerAsAggressorNumTrades[i], ProfileSellerAsAggressorNumTrades[i]);
				}
			}
		}

		/// <summary>
		/// Initialize the object with the data when a response of kind Projection arrived from the OMNE Server.
		/// </summary>
		internal BarInfo(OMNM oNM, PriceRefData oPrd) : this() {
			// Chains to this() first, so the lists exist before extract appends rows; any decode
			// failure comes out of the constructor as a thrown error.
			extract(oNM, oPrd);
		}

		/// <summary>
		/// Checks inputs, then picks a decoder from the bar type string at key 19200. Empty,
		/// second, daily, weekly, and minute without key 19215 go to extractTimeBar. The single
		/// ticks constant goes to extractSingleTick. Everything else is decoded here.
		/// </summary>
		internal void extract(OMNM oNM, PriceRefData oPrd) {
			// Error 6 for a missing message or reference data, before any field changes.
			if((oNM == null) || (oPrd == null)) {
				throw OMErrors.OMcreate(6,
																this, "extract");
			}

			// Every price is multiplied by this factor, so a NaN factor stops decoding with error
			// 11.
			if(Double.IsNaN(oPrd.FtoqPrice)) {
				throw OMErrors.OMcreate(11,
																this, "extract");
			}

			// Most results collect in locals and reach the fields only after all required values
			// parse, so failures before that point leave those fields unchanged.
			BarType bDataType = BarType.Undefined;
			double dSpecifiedRange = Double.NaN;
			int iSpecifiedTicks = 0;
			int iSpecifiedVolume = 0;
			int iSpecifiedMinutes = 0;
			bool bCustomSession = false;
			int iOpenSsm = 0;
			int iCloseSsm = 0;
			int iStartSsboe = 0;
			int iStartUsecs = 0;
			int iEndSsboe = 0;
			int iEndUsecs = 0;
			int iNumTrades = 0;
			int iVolume = 0;

			String sDataBarType = oNM.OMgetDataString(19200, 0);
			// A missing or empty bar type is handled as a time bar.
			if((null == sDataBarType) || String.IsNullOrEmpty(sDataBarType)) {
				// no specified data type implies time bar
				extractTimeBar(oNM, oPrd);
				return;
			}

			if(sDataBarType == Constants.GET_SINGLE_TICKS_BAR_TYPE) {
				extractSingleTick(oNM, oPrd);
				return;
			} else if(sDataBarType == Constants.BAR_TYPE_SECOND) {
				extractTimeBar(oNM, oPrd);
				return;
			} else if(sDataBarType == Constants.BAR_TYPE_MINUTE) {
				// A minute bar carrying key 19215 is decoded here instead of by extractTimeBar,
				// with its start time computed rather than read.
				String sSpecifiedMinutes = oNM.OMgetDataString(19215, 0);
				if((null == sSpecifiedMinutes) || String.IsNullOrEmpty(sSpecifiedMinutes)) {
					// time bar
					extractTimeBar(oNM, oPrd);
					return;
				}
				if(!Utils.TryParseInt32(sSpecifiedMinutes, out iSpecifiedMinutes)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
				// seconds converted to minutes
				PRI_iSpecifiedMinutes = iSpecifiedMinutes / 60;

				// calculate bar time start time
				String sProjectionDate = oNM.OMgetDataString(19100, 0);
				// Example: end 1000000 from key 19100 with "300" from key 19215 gives start 999700
				// and SpecifiedMinutes 5; both being non-zero skips the timestamp reads below, so
				// the microsecond parts stay 0.
				if((null == sProjectionDate) || String.IsNullOrEmpty(sProjectionDate) ||
					 !Utils.TryParseInt32(sProjectionDate, out iEndSsboe)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				} else {
					iStartSsboe = iEndSsboe - iSpecifiedMinutes;
				}
			} else if(sDataBarType == Constants.BAR_TYPE_DAILY) {
				// time bar
				extractTimeBar(oNM, oPrd);
				return;
			} else if(sDataBarType == Constants.BAR_TYPE_WEEKLY) {
				// time bar
				extractTimeBar(oNM, oPrd);
				return;
			}

			// Reached by the computed minute bar and by any bar type not matched above.
			bDataType = Utils.getBarType(sDataBarType);

			// Only range, tick and volume bars carry a size; for any other type the specified
			// values keep their defaults of NaN and 0.
			if(bDataType == BarType.Range) {
				// specified range
				sDataBarType = oNM.OMgetDataString(19206, 0);
				if((null == sDataBarType) || String.IsNullOrEmpty(sDataBarType) ||
					 !Utils.TryParseDouble(sDataBarType, out dSpecifiedRange)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
			} else if(bDataType == BarType.Tick) {
				// specified ticks
				sDataBarType = oNM.OMgetDataString(19211, 0);
				if((null == sDataBarType) || String.IsNullOrEmpty(sDataBarType) ||
					 !Utils.TryParseInt32(sDataBarType, out iSpecifiedTicks)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
			} else if(bDataType == BarType.Volume) {
				// specified volume
				sDataBarType = oNM.OMgetDataString(19212, 0);
				if((null == sDataBarType) || String.IsNullOrEmpty(sDataBarType) ||
					 !Utils.TryParseInt32(sDataBarType, out iSpecifiedVolume)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
			}

			// all other generic params
			String sBarSubType1 = oNM.OMgetDataString(19208, 0);
			// A sub-type is required for every bar decoded here, even though only the custom value
			// changes anything.
			if((null == sBarSubType1) || String.IsNullOrEmpty(sBarSubType1)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			if(sBarSubType1 == Constants.BAR_SUB_TYPE_CUSTOM) {
				// custom session start/end
				Utils.extractInt32(oNM, 19209, 0, 0, out iOpenSsm);
				Utils.extractInt32(oNM, 19210, 0, 0, out iCloseSsm);
				bCustomSession = true;
			}

			// Index 0 of keys 19202/19203 holds the start time and index 1 holds the end time; a
			// start or end already computed above is kept.
			if(iStartSsboe == 0) {
				// timestamps
				String sRecordStartSsbeginDateTime = oNM.OMgetDataString(19202, 0);
				if((null == sRecordStartSsbeginDateTime) || String.IsNullOrEmpty(sRecordStartSsbeginDateTime) ||
					 !Utils.TryParseInt32(sRecordStartSsbeginDateTime, out iStartSsboe)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
				String sRecordStartSsbeginUSec = oNM.OMgetDataString(19203, 0);
				if((null == sRecordStartSsbeginUSec) || String.IsNullOrEmpty(sRecordStartSsbeginUSec) ||
					 !Utils.TryParseInt32(sRecordStartSsbeginUSec, out iStartUsecs)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
			}
			if(iEndSsboe == 0) {
				// timestamps
				String sRecordEndSsbeginDateTime = oNM.OMgetDataString(19202, 1);
				if((null == sRecordEndSsbeginDateTime) || String.IsNullOrEmpty(sRecordEndSsbeginDateTime) ||
					 !Utils.TryParseInt32(sRecordEndSsbeginDateTime, out iEndSsboe)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
				String sRecordEndSsbeginUSec = oNM.OMgetDataString(19203, 1);
				if((null == sRecordEndSsbeginUSec) || String.IsNullOrEmpty(sRecordEndSsbeginUSec) ||
				 !Utils.TryParseInt32(sRecordEndSsbeginUSec, out iEndUsecs)) {
					throw OMErrors.OMcreate(17,
																	this, "extract");
				}
			}

			{
				// Trade count and volume are read with no check that they are present.
				Utils.extractInt32(oNM, 19204, 0, 0, out iNumTrades);
				Utils.extractInt32(oNM, 19205, 0, 0, out iVolume);
			}

			bool bValid = false, bValExtracted = false, bHasEmptyField = false;
			Int32 iAggressorVolume = 0;

			// The flag overload reports validity, extraction and empty fields; any one failing
			// drops the buyer volume to 0 with its flag false.
			Utils.extractInt32(oNM, 19213, 0, out bValid, out bValExtracted, out bHasEmptyField, out iAggressorVolume);
			if(!bValid || !bValExtracted || bHasEmptyField) {
				PRI_bBuyerAsAggressorVolume = false;
				PRI_iBuyerAsAggressorVolume = 0;
			} else {
				PRI_bBuyerAsAggressorVolume = true;
				PRI_iBuyerAsAggressorVolume = iAggressorVolume;
			}

			Utils.extractInt32(oNM, 19214, 0, out bValid, out bValExtracted, out bHasEmptyField, out iAggressorVolume);
			if(!bValid || !bValExtracted || bHasEmptyField) {
				PRI_bSellerAsAggressorVolume = false;
				PRI_iSellerAsAggressorVolume = 0;
			} else {
				PRI_bSellerAsAggressorVolume = true;
				PRI_iSellerAsAggressorVolume = iAggressorVolume;
			}

			// Key 19201 holds the prices by index: 0 open, 2 high, 3 low, 1 close; each one is
			// required and must parse.
			String sPrice = oNM.OMgetDataString(19201, 0);
			if((null == sPrice) || String.IsNullOrEmpty(sPrice)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			double dRawOpen;
			if(!Utils.TryParseDouble(sPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			// Example: raw "400" with a factor of 0.25 gives 100.
			double dPrice = dRawOpen * oPrd.FtoqPrice;
			double dOpenPrice = dPrice;

			sPrice = oNM.OMgetDataString(19201, 2);
			if((null == sPrice) || String.IsNullOrEmpty(sPrice)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			if(!Utils.TryParseDouble(sPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			dPrice = dRawOpen * oPrd.FtoqPrice;
			double dHighPrice = dPrice;

			sPrice = oNM.OMgetDataString(19201, 3);
			if((null == sPrice) || String.IsNullOrEmpty(sPrice)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			if(!Utils.TryParseDouble(sPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			dPrice = dRawOpen * oPrd.FtoqPrice;
			double dLowPrice = dPrice;

			sPrice = oNM.OMgetDataString(19201, 1);
			if((null == sPrice) || String.IsNullOrEmpty(sPrice)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			if(!Utils.TryParseDouble(sPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(17,
																this, "extract");
			}
			dPrice = dRawOpen * oPrd.FtoqPrice;
			double dClosePrice = dPrice;

			// An absent VWAP stays NaN instead of throwing.
			Utils.extractDouble(oNM, 1379, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				dPrice = dRawOpen * oPrd.FtoqPrice;
			} else {
				dPrice = Double.NaN;
			}
			double dVwap = dPrice;

			Utils.extractDouble(oNM, 53629, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				dPrice = dRawOpen * oPrd.FtoqPrice;
			} else {
				dPrice = Double.NaN;
			}
			double dVwapLong = dPrice;

			// Key 19216 holds the prices and keys 19217 to 19222 hold the volumes and trade counts
			// of each row.
			int[] ikeys = { 19216, 19217, 19218, 19219, 19220, 19221, 19222 };
			// The row count comes from Utils.getArrayDataItemCount over all seven keys, and the
			// loop below runs that many times.
			int numFields = Utils.getArrayDataItemCount(oNM, ikeys);
			double hPrice;
			int hNoAggVol;
			int hBuyerAggVol;
			int hSellerAggVol;
			int hNoAggTrades;
			int hBuyerAggTrades;
			int hSellerAggTrades;
			// Each row is appended, not replaced, so calling extract again on the same object adds
			// more rows; a price that cannot be read is stored as NaN.
			for(int counter = 0; counter < numFields; counter++) {
				Utils.extractDouble(oNM, 19216, counter, out dRawOpen);
				if(!Double.IsNaN(dRawOpen)) {
					hPrice = (dRawOpen * oPrd.FtoqPrice);
				} else {
					hPrice = Double.NaN;
				}
				Utils.extractInt32(oNM, 19217, counter, 0, out hNoAggVol);
				Utils.extractInt32(oNM, 19218, counter, 0, out hBuyerAggVol);
				Utils.extractInt32(oNM, 19219, counter, 0, out hSellerAggVol);
				Utils.extractInt32(oNM, 19220, counter, 0, out hNoAggTrades);
				Utils.extractInt32(oNM, 19221, counter, 0, out hBuyerAggTrades);
				Utils.extractInt32(oNM, 19222, counter, 0, out hSellerAggTrades);

				// Appending to all seven lists in one step keeps them the same length, which Dump
				// depends on.
				PRI_oProfilePrices.Add(hPrice);
				PRI_oProfileNoAggressorVolumes.Add(hNoAggVol);
				PRI_oProfileBuyerAsAggressorVolumes.Add(hBuyerAggVol);
				PRI_oProfileSellerAsAggressorVolumes.Add(hSellerAggVol);
				PRI_oProfileNoAggressorNumTrades.Add(hNoAggTrades);
				PRI_oProfileBuyerAsAggressorNumTrades.Add(hBuyerAggTrades);
				PRI_oProfileSellerAsAggressorNumTrades.Add(hSellerAggTrades);
			}

			// Commits the parsed locals; the aggressor fields and profile rows written above are
			// already set by this point.
			PRI_sExchange = oPrd.Exchange;
			PRI_sSymbol = oPrd.Symbol;
			PRI_eType = bDataType;
			PRI_dSpecifiedRange = dSpecifiedRange;
			PRI_iSpecifiedTicks = iSpecifiedTicks;
			PRI_iSpecifiedVolume = iSpecifiedVolume;
			PRI_bCustomSession = bCustomSession;
			PRI_iOpenSsm = iOpenSsm;
			PRI_iCloseSsm = iCloseSsm;
			PRI_iStartSsboe = iStartSsboe;
			PRI_iStartUsecs = iStartUsecs;
			PRI_iEndSsboe = iEndSsboe;
			PRI_iEndUsecs = iEndUsecs;
			PRI_iNumTrades = iNumTrades;
			PRI_iVolume = iVolume;
			PRI_dOpenPrice = dOpenPrice;
			PRI_dHighPrice = dHighPrice;
			PRI_dLowPrice = dLowPrice;
			PRI_dClosePrice = dClosePrice;
			PRI_dVwap = dVwap;
			PRI_dVwapLong = dVwapLong;
			// This path never reads a settlement price.
			PRI_dSettlementPrice = Double.NaN;

		}

		/// <summary>
		/// Turns one trade into a bar whose open, high, low and close all equal the trade price and
		/// whose start and end both equal the trade time.
		/// </summary>
		internal void extractSingleTick(OMNM oNM, PriceRefData oPrd) {
			if((oNM == null) || (oPrd == null)) {
				throw OMErrors.OMcreate(6,
																this, "extractSingleTick");
			}

			if(Double.IsNaN(oPrd.FtoqPrice)) {
				throw OMErrors.OMcreate(11,
																this, "extractSingleTick");
			}

			String sBarType = oNM.OMgetDataString(19200, 0);
			// Rechecks the bar type, so a direct call with any other type fails with error 17.
			if(sBarType != Constants.GET_SINGLE_TICKS_BAR_TYPE) {
				throw OMErrors.OMcreate(17,
																this, "extractSingleTick");
			}

			// all other generic params
			String sPrice = oNM.OMgetDataString(6, 0);
			double dRawOpen;
			// The trade price at key 6 is required; a missing or unparsable value raises error 6
			// here.
			if((null == sPrice) || String.IsNullOrEmpty(sPrice) ||
				 !Utils.TryParseDouble(sPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(6,
																this, "extractSingleTick");
			}
			double dPrice = dRawOpen * oPrd.FtoqPrice;
			double dOpenPrice = dPrice;
			double dHighPrice = dPrice;
			double dLowPrice = dPrice;
			double dClosePrice = dPrice;

			int iVolume;
			// The trade size at key 178 becomes the bar volume.
			Utils.extractInt32(oNM, 178, 0, 0, out iVolume);

			// The aggressor side string may be absent; only "B" or "S" assigns the volume to a
			// side.
			String sAggressorSide = oNM.OMgetDataString(12003, 0);

			Utils.extractDouble(oNM, 1379, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				dPrice = dRawOpen * oPrd.FtoqPrice;
			} else {
				dPrice = Double.NaN;
			}
			double dVwap = dPrice;

			Utils.extractDouble(oNM, 53629, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				dPrice = dRawOpen * oPrd.FtoqPrice;
			} else {
				dPrice = Double.NaN;
			}
			double dVwapLong = dPrice;

			int iLastTrdSsbegin, iLastTrdUsecs;
			// The trade time at keys 50100/50101 fills both the start and end pairs.
			Utils.extractInt32(oNM, 50100, 0, 0, out iLastTrdSsbegin);
			Utils.extractInt32(oNM, 50101, 0, 0, out iLastTrdUsecs);

			PRI_sExchange = oPrd.Exchange;
			PRI_sSymbol = oPrd.Symbol;
			PRI_eType = BarType.Tick;
			PRI_dSpecifiedRange = Double.NaN;
			// One trade per bar, so the tick size and trade count are fixed at 1 and every other
			// spec is reset.
			PRI_iSpecifiedTicks = 1;
			PRI_iSpecifiedVolume = 0;
			PRI_iSpecifiedSeconds = 0;
			PRI_iSpecifiedMinutes = 0;
			PRI_sSpecifiedDate = String.Empty;
			PRI_bCustomSession = false;
			PRI_iOpenSsm = 0;
			PRI_iCloseSsm = 0;
			PRI_iStartSsboe = iLastTrdSsbegin;
			PRI_iStartUsecs = iLastTrdUsecs;
			PRI_iEndSsboe = iLastTrdSsbegin;
			PRI_iEndUsecs = iLastTrdUsecs;
			PRI_iNumTrades = 1;
			PRI_iVolume = iVolume;
			PRI_dOpenPrice = dOpenPrice;
			PRI_dHighPrice = dHighPrice;
			PRI_dLowPrice = dLowPrice;
			PRI_dClosePrice = dClosePrice;
			// The volume goes wholly to the matching side: for "B" with size 5, buyer volume is 5
			// and seller is 0. Any other value clears both flags.
			if(sAggressorSide == "B") {
				PRI_bBuyerAsAggressorVolume = true;
				PRI_iBuyerAsAggressorVolume = iVolume;
				PRI_bSellerAsAggressorVolume = false;
				PRI_iSellerAsAggressorVolume = 0;
			} else if(sAggressorSide == "S") {
				PRI_bBuyerAsAggressorVolume = false;
				PRI_iBuyerAsAggressorVolume = 0;
				PRI_bSellerAsAggressorVolume = true;
				PRI_iSellerAsAggressorVolume = iVolume;
			} else {
				PRI_bBuyerAsAggressorVolume = false;
				PRI_iBuyerAsAggressorVolume = 0;
				PRI_bSellerAsAggressorVolume = false;
				PRI_iSellerAsAggressorVolume = 0;
			}
			PRI_dVwap = dVwap;
			PRI_dVwapLong = dVwapLong;
			PRI_dSettlementPrice = Double.NaN;
		}

		/// <summary>
		/// Decodes daily, weekly, second and minute bars, writing fields as it goes, so an error on
		/// a later price leaves the type, timestamps and volumes already updated.
		/// </summary>
		internal void extractTimeBar(OMNM oNM, PriceRefData oPrd) {
			if((oNM == null) || (oPrd == null)) {
				throw OMErrors.OMcreate(6,
																this, "extractTimeBar");
			}

			if(Double.IsNaN(oPrd.FtoqPrice)) {
				throw OMErrors.OMcreate(11,
																this, "extractTimeBar");
			}


			String sDataBarType = oNM.OMgetDataString(19200, 0);
			// Key 19112 is compared to the daily and weekly period constants and, for second and
			// minute bars, also read as the bar length.
			String sProjectionPeriod = oNM.OMgetDataString(19112, 0);

			int iEndSsboe, iSpecifiedSeconds, iSpecifiedMinutes;
			// Daily is tested first, so a matching period string makes the bar daily whatever its
			// bar type; daily and weekly bars keep only a date string, with all timestamps 0.
			if((sDataBarType == Constants.BAR_TYPE_DAILY) || (sProjectionPeriod == Constants.DAILY_TIME_BAR_PERIOD)) {
				PRI_eType = BarType.Daily;
				PRI_sSpecifiedDate = oNM.OMgetDataString(19100, 0);
				PRI_iStartSsboe = 0;
				PRI_iStartUsecs = 0;
				PRI_iEndSsboe = 0;
				PRI_iEndUsecs = 0;
			} else if((sDataBarType == Constants.BAR_TYPE_WEEKLY) || (sProjectionPeriod == Constants.WEEKLY_TIME_BAR_PERIOD)) {
				PRI_eType = BarType.Weekly;
				PRI_sSpecifiedDate = oNM.OMgetDataString(19100, 0);
				PRI_iStartSsboe = 0;
				PRI_iStartUsecs = 0;
				PRI_iEndSsboe = 0;
				PRI_iEndUsecs = 0;
			} else if(sDataBarType == Constants.BAR_TYPE_SECOND) {
				// Example: end 1000000 with length 30 gives start 999970.
				Utils.extractInt32(oNM, 19100, 0, 0, out iEndSsboe);
				Utils.extractInt32(oNM, 19112, 0, 0, out iSpecifiedSeconds);
				PRI_iStartSsboe = iEndSsboe - iSpecifiedSeconds;
				PRI_iStartUsecs = 0;
				PRI_iEndSsboe = iEndSsboe;
				PRI_iEndUsecs = 0;
				PRI_eType = BarType.Second;
				PRI_iSpecifiedSeconds = iSpecifiedSeconds;
			} else if(sDataBarType == Constants.BAR_TYPE_MINUTE) {
				// The length here is in seconds: 300 gives start 999700 from end 1000000 and
				// stores SpecifiedMinutes 5.
				Utils.extractInt32(oNM, 19100, 0, 0, out iEndSsboe);
				Utils.extractInt32(oNM, 19112, 0, 0, out iSpecifiedMinutes);
				PRI_iStartSsboe = iEndSsboe - iSpecifiedMinutes;
				PRI_iStartUsecs = 0;
				PRI_iEndSsboe = iEndSsboe;
				PRI_iEndUsecs = 0;
				PRI_eType = BarType.Minute;
				PRI_iSpecifiedMinutes = iSpecifiedMinutes / 60;
			} else {
				// Any other bar type, such as an empty one with no daily or weekly period, fails
				// with error 17.
				throw OMErrors.OMcreate(17,
																this, "extractTimeBar");
			}

			// The out arguments write straight into the fields.
			Utils.extractInt32(oNM, 19109, 0, 0, out PRI_iNumTrades);
			Utils.extractInt32(oNM, 19110, 0, 0, out PRI_iVolume);

			bool bValid = false, bValExtracted = false, bHasEmptyField = false;
			Int32 iAggressorVolume = 0;

			// Same aggressor handling as extract, read from keys 19117 and 19118 instead.
			Utils.extractInt32(oNM, 19117, 0, out bValid, out bValExtracted, out bHasEmptyField, out iAggressorVolume);
			if(!bValid || !bValExtracted || bHasEmptyField) {
				PRI_bBuyerAsAggressorVolume = false;
				PRI_iBuyerAsAggressorVolume = 0;
			} else {
				PRI_bBuyerAsAggressorVolume = true;
				PRI_iBuyerAsAggressorVolume = iAggressorVolume;
			}

			Utils.extractInt32(oNM, 19118, 0, out bValid, out bValExtracted, out bHasEmptyField, out iAggressorVolume);
			if(!bValid || !bValExtracted || bHasEmptyField) {
				PRI_bSellerAsAggressorVolume = false;
				PRI_iSellerAsAggressorVolume = 0;
			} else {
				PRI_bSellerAsAggressorVolume = true;
				PRI_iSellerAsAggressorVolume = iAggressorVolume;
			}

			String prefPrice;
			double dRawOpen;

			// all other generic params
			prefPrice = oNM.OMgetDataString(19101, 0);
			// Key 19101 orders its prices differently from extract: 0 open, 1 close, 2 high, 3
			// low.
			if((null == prefPrice) || String.IsNullOrEmpty(prefPrice) ||
				 !Utils.TryParseDouble(prefPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(6,
																this, "extract");
			}
			PRI_dOpenPrice = dRawOpen * oPrd.FtoqPrice;

			prefPrice = oNM.OMgetDataString(19101, 1);
			if((null == prefPrice) || String.IsNullOrEmpty(prefPrice) ||
				 !Utils.TryParseDouble(prefPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(6,
																this, "extract");
			}
			PRI_dClosePrice = dRawOpen * oPrd.FtoqPrice;

			prefPrice = oNM.OMgetDataString(19101, 2);
			if((null == prefPrice) || String.IsNullOrEmpty(prefPrice) ||
				 !Utils.TryParseDouble(prefPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(6,
																this, "extract");
			}
			PRI_dHighPrice = dRawOpen * oPrd.FtoqPrice;

			prefPrice = oNM.OMgetDataString(19101, 3);
			if((null == prefPrice) || String.IsNullOrEmpty(prefPrice) ||
				 !Utils.TryParseDouble(prefPrice, out dRawOpen)) {
				throw OMErrors.OMcreate(6,
																this, "extract");
			}
			PRI_dLowPrice = dRawOpen * oPrd.FtoqPrice;

			Utils.extractDouble(oNM, 1379, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				PRI_dVwap = dRawOpen * oPrd.FtoqPrice;
			} else {
				PRI_dVwap = Double.NaN;
			}

			Utils.extractDouble(oNM, 53629, 0, out dRawOpen);
			if(!Double.IsNaN(dRawOpen)) {
				PRI_dVwapLong = dRawOpen * oPrd.FtoqPrice;
			} else {
				PRI_dVwapLong = Double.NaN;
			}

			// The settlement price is optional: a missing or unparsable value stores NaN instead
			// of throwing.
			prefPrice = oNM.OMgetDataString(70, 0);
			if((null == prefPrice) || String.IsNullOrEmpty(prefPrice) ||
				 !Utils.TryParseDouble(prefPrice, out dRawOpen)) {
				PRI_dSettlementPrice = Double.NaN;
			} else {
				PRI_dSettlementPrice = dRawOpen * oPrd.FtoqPrice;
			}

			PRI_sExchange = oPrd.Exchange;
			PRI_sSymbol = oPrd.Symbol;
		}
	}
}
