/*
 * Holds one bracket's account, order number, "to market" settings for targets and stops,
 * trailing-stop settings, and lists of target and stop tiers. extract fills an instance from an
 * OMNM message by numeric field tag. It reads every value into locals first and then commits only
 * values that are present, non-empty or enabled, so it never clears a field; each call adds at
 * most one tier. overlayBracketInfoNoAcctNoTiers merges another instance's settings by the same
 * rule, leaving account and tiers alone. Several settings come as a bool flag plus values, and the
 * values only mean something while the flag is true; Dump relies on this.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace com.prideren.rapi
{
	/// <summary>
	/// This instance contains all the information related to a bracket.
	/// </summary>
	public class BracketInfo
	{
		/// <summary>
		/// Created in the constructor; extract writes into this same object rather than replacing
		/// it, and only when the message carries account fields.
		/// </summary>
		private AccountInfo PRI_oAccount;
		private String PRI_sOrderNum;
		private String PRI_sTargetsToMarketWhenTouched;
		/// <summary>
		/// Gates the two fields below: Dump prints "not enabled" unless this is true, whatever the
		/// seconds and microseconds hold.
		/// </summary>
		private bool PRI_bTargetsToMarketAt;
		private int PRI_iTargetsToMarketAtSsboe;
		private int PRI_iTargetsToMarketAtUsecs;
		/// <summary>
		/// Flag for the seconds value below; the same flag-plus-value pattern applies to the stops
		/// timestamp, trailing stop and trigger-tick pairs.
		/// </summary>
		private bool PRI_bTargetsToMarketAfterPartialFillInSeconds;
		private int PRI_iTargetsToMarketAfterPartialFillInSeconds;
		private String PRI_sStopsToMarketOnReject;
		private bool PRI_bStopsToMarketAt;
		private int PRI_iStopsToMarketAtSsboe;
		private int PRI_iStopsToMarketAtUsecs;
		private bool PRI_bTrailingStop;
		private int PRI_iTrailByPriceId;
		private bool PRI_bTrailingStopTriggerTicks;
		private int PRI_iTrailingStopTriggerTicks;
		/// <summary>
		/// Tiers are appended one per extract call; the Targets and Stops properties hand out a
		/// Collection that wraps these lists rather than copying them.
		/// </summary>
		private List<BracketTier> PRI_oTargets;
		private List<BracketTier> PRI_oStops;

		/// <summary> Get/Set info related to the account a bracket is for. </summary>
		public AccountInfo Account
		{
			get { return PRI_oAccount; }
			set { PRI_oAccount = value; }
		}
		/// <summary> Get/Set OrderNum. </summary>
		public String OrderNum
		{
			get { return PRI_sOrderNum; }
			set { PRI_sOrderNum = value; }
		}
		/// <summary> Get/Set TargetsToMarketWhenTouched. </summary>
		public String TargetsToMarketWhenTouched
		{
			get { return PRI_sTargetsToMarketWhenTouched; }
			set { PRI_sTargetsToMarketWhenTouched = value; }
		}
		/// <summary> Get/Set TargetsToMarketAt flag. </summary>
		public bool TargetsToMarketAt
		{
			get { return PRI_bTargetsToMarketAt; }
			set { PRI_bTargetsToMarketAt = value; }
		}
		/// <summary> Get/Set TargetsToMarketAtSsboe. </summary>
		public int TargetsToMarketAtSsboe
		{
			get { return PRI_iTargetsToMarketAtSsboe; }
			set { PRI_iTargetsToMarketAtSsboe = value; }
		}
		/// <summary> Get/Set TargetsToMarketAtUsecs. </summary>
		public int TargetsToMarketAtUsecs
		{
			get { return PRI_iTargetsToMarketAtUsecs; }
			set { PRI_iTargetsToMarketAtUsecs = value; }
		}
		/// <summary> Get/Set TargetsToMarketAfterPartialFillInSecondsFlag. </summary>
		public bool TargetsToMarketAfterPartialFillInSecondsFlag
		{
			get { return PRI_bTargetsToMarketAfterPartialFillInSeconds; }
			set { PRI_bTargetsToMarketAfterPartialFillInSeconds = value; }
		}
		/// <summary> Get/Set TargetsToMarketAfterPartialFillInSeconds. </summary>
		public int TargetsToMarketAfterPartialFillInSeconds
		{
			get { return PRI_iTargetsToMarketAfterPartialFillInSeconds; }
			set { PRI_iTargetsToMarketAfterPartialFillInSeconds = value; }
		}
		/// <summary> Get/Set StopsToMarketOnReject. </summary>
		public String StopsToMarketOnReject
		{
			get { return PRI_sStopsToMarketOnReject; }
			set { PRI_sStopsToMarketOnReject = value; }
		}
		/// <summary> Get/Set StopsToMarketAt flag. </summary>
		public bool StopsToMarketAt
		{
			get { return PRI_bStopsToMarketAt; }
			set { PRI_bStopsToMarketAt = value; }
		}
		/// <summary> Get/Set StopsToMarketAtSsboe. </summary>
		public int StopsToMarketAtSsboe
		{
			get { return PRI_iStopsToMarketAtSsboe; }
			set { PRI_iStopsToMarketAtSsboe = value; }
		}
		/// <summary> Get/Set StopsToMarketAtUsecs. </summary>
		public int StopsToMarketAtUsecs
		{
			get { return PRI_iStopsToMarketAtUsecs; }
			set { PRI_iStopsToMarketAtUsecs = value; }
		}
		/// <summary> Get/Set TrailingStop. </summary>
		public bool TrailingStop
		{
			get { return PRI_bTrailingStop; }
			set { PRI_bTrailingStop = value; }
		}
		/// <summary> Get/Set TrailByPriceId. </summary>
		public int TrailByPriceId
		{
			get { return PRI_iTrailByPriceId; }
			set { PRI_iTrailByPriceId = value; }
		}
		/// <summary> Get/Set TrailingStopTriggerTicks flag. </summary>
		public bool TrailingStopTriggerTicksFlag
		{
			get { return PRI_bTrailingStopTriggerTicks; }
			set { PRI_bTrailingStopTriggerTicks = value; }
		}
		/// <summary> Get/Set TrailingStopTriggerTicks. </summary>
		public int TrailingStopTriggerTicks
		{
			get { return PRI_iTrailingStopTriggerTicks; }
			set { PRI_iTrailingStopTriggerTicks = value; }
		}
		/// <summary> Get a list of Targets. </summary>
		public Collection<BracketTier> Targets { get { return new Collection<BracketTier>(PRI_oTargets); } }
		/// <summary> Get a list of Stops. </summary>
		public Collection<BracketTier> Stops { get { return new Collection<BracketTier>(PRI_oStops); } }

		/// <summary> Create a BracketInfo struct object. </summary>
		public BracketInfo()
		{
			// Account starts non-null so Dump can read its ids straight away; setting Account to
			// null would make Dump throw.
			PRI_oAccount = new AccountInfo();
			PRI_oTargets = new List<BracketTier>();
			PRI_oStops = new List<BracketTier>();
		}

		/// <summary>
		/// Dump contents to string builder.
		/// </summary>
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat("                    BracketInfo : \n");
			sb.AppendFormat("                         FCM ID : {0}\n", Account.FcmId);
			sb.AppendFormat("                          IB ID : {0}\n", Account.IbId);
			sb.AppendFormat("                     Account ID : {0}\n", Account.AccountId);
			sb.AppendFormat("                   Order Number : {0}\n", OrderNum);
			sb.AppendFormat("\n");
			sb.AppendFormat(" Targets To Market When Touched : {0}\n", TargetsToMarketWhenTouched);

			// The timestamp prints as seconds, a dot and microseconds padded to six digits, e.g.
			// Ssboe 12 and Usecs 5 give "12.000005".
			if (!TargetsToMarketAt)
				sb.AppendFormat("           Targets To Market At : not enabled\n");
			else
				sb.AppendFormat("           Targets To Market At : {0}.{1:000000}\n", TargetsToMarketAtSsboe, TargetsToMarketAtUsecs);
			
			if (!TargetsToMarketAfterPartialFillInSecondsFlag)
				sb.AppendFormat("        Targets To Market After : not enabled\n");
			else
				sb.AppendFormat("        Targets To Market After : {0} seconds once partially filled.\n", TargetsToMarketAfterPartialFillInSeconds);
			
			// Tiers are numbered from 1 in the output, so the first of three targets reads "(1 of
			// 3)".
			for (int i=0; i < Targets.Count; i++)
			{
				BracketTier bTier = Targets[i];
				sb.AppendFormat("           Target Tier ({0} of {1}) : {2} ticks ({3} of {4} released)\n", (i + 1), Targets.Count, bTier.Ticks, bTier.QtyReleased, bTier.Qty);
			}

			sb.AppendFormat("\n");
			sb.AppendFormat("      Stops To Market On Reject : {0}\n", StopsToMarketOnReject);
			
			if (StopsToMarketAt)
				sb.AppendFormat("             Stops To Market At : {0}.{1:000000}\n", StopsToMarketAtSsboe, StopsToMarketAtUsecs);
			else
				sb.AppendFormat("             Stops To Market At : not enabled\n");
			
			if (TrailingStop)
			{
				String stbuf = "";
				// A price id matching none of the three constants leaves the label empty, so only
				// the number is printed.
				if (TrailByPriceId == Constants.PRICE_ID_TRADE)
					stbuf = "PRICE_ID_TRADE";
				else if (TrailByPriceId == Constants.PRICE_ID_BEST_ASK)
					stbuf = "PRICE_ID_BEST_ASK";
				else if (TrailByPriceId == Constants.PRICE_ID_BEST_BID)
					stbuf = "PRICE_ID_BEST_BID";
				sb.AppendFormat("                 Trailing Stops : enabled for {0} ({1})\n", TrailByPriceId, stbuf);
			}
			else
				sb.AppendFormat("                 Trailing Stops : not enabled\n");
			
			if (TrailingStopTriggerTicksFlag)
				sb.AppendFormat("    Trailing Stop Trigger Ticks : start trailing when the last trade price moves {0} ticks into profit.\n", TrailingStopTriggerTicks);
			else
				sb.AppendFormat("    Trailing Stop Trigger Ticks : not enabled\n");

			for(int i=0; i < Stops.Count; i++)
			{
				BracketTier bTier = Stops[i];
				sb.AppendFormat("             Stop Tier ({0} of {1}) : {2} ticks ({3} of {4} released)\n", (i + 1), Stops.Count, bTier.Ticks, bTier.QtyReleased, bTier.Qty);
			}
		}

		/// <summary>
		/// Reads one message; bExtractTier decides whether a tier is read at all, and bTarget picks
		/// both the tag set and the list that receives it. Throws error 6 on a null message and 17
		/// when a required string is missing or empty.
		/// </summary>
		internal void extract(OMNM oNM, bool bExtractTier, bool bTarget)
		{
			if (oNM == null)
				throw OMErrors.OMcreate(6, this, "extract");

			String sFcm = null;
			String sIb = null;
			String sAccountId = null;

			// Account fields are required only when field 32767 is absent
			int iNumTiers = 0;
			// A positive count for field 32767 skips the account block, so the three account
			// strings stay null and the account is left untouched further down.
			iNumTiers = oNM.OMgetFieldCount(32767);
			if (iNumTiers <= 0)
			{
				// Get FcmId
				sFcm = oNM.OMgetDataString(54013, 0);
				if (String.IsNullOrEmpty(sFcm))
					throw OMErrors.OMcreate(17, this, "extract");

				// Get IB Id
				sIb = oNM.OMgetDataString(54014, 0);
				if (String.IsNullOrEmpty(sIb))
					throw OMErrors.OMcreate(17, this, "extract");

				// Get Account Id
				sAccountId = oNM.OMgetDataString(54008, 0);
				if (String.IsNullOrEmpty(sAccountId))
					throw OMErrors.OMcreate(17, this, "extract");
			}

			// Get Order Num
			String sOrderNum = oNM.OMgetDataString(10300, 0);
			// The order number is required on every path, unlike the account fields.
			if (String.IsNullOrEmpty(sOrderNum))
				throw OMErrors.OMcreate(17, this, "extract");

			// Get StopsToMarketOnReject
			String sStopsToMarketOnReject = oNM.OMgetDataString(54857, 0);

			// Get StopsToMarketAt
			bool bStopsToMarketAt = false;
			int iStopsToMarketAtSsboe = 0;
			int iStopsToMarketAtUsecs = 0;
			bool bError;
			bool bFieldExists;
			bool bHasData;
			int iSourceTimestamp;
			// The stop timestamp counts only if the field exists, has data, parsed without error
			// and is above zero; a value of 0 leaves the flag false and the seconds and
			// microseconds at 0.
			Utils.extractInt32(oNM, 57147, 0, out bFieldExists, out bHasData, out bError, out iSourceTimestamp);
			if (bFieldExists)
			{
				if (bHasData && !bError && iSourceTimestamp > 0)
				{
					int iSourceTimestampMicros = 0;
					// The microseconds field is read without checking its own result flags; it is
					// taken whenever the seconds value qualified.
					Utils.extractInt32(oNM, 57148, 0, out bFieldExists, out bHasData, out bError, out iSourceTimestampMicros);

					// ssboe/usecs
					iStopsToMarketAtSsboe = iSourceTimestamp;
					iStopsToMarketAtUsecs = iSourceTimestampMicros;
					bStopsToMarketAt = true;
				}
			}

			// Get TrailingStop
			bool bTrailingStop = false;
			int iTrailByPriceId = 0;
			bFieldExists = false;
			bHasData = false;
			bError = false;
			// Unlike the timestamps, no range check applies: any parsed value, 0 included, enables
			// the trailing stop.
			Utils.extractInt32(oNM, 57062, 0, out bFieldExists, out bHasData, out bError, out iTrailByPriceId);
			if (bFieldExists)
			{
				if (bHasData && !bError)
					bTrailingStop = true;
			}

			// Get TrailingStopTriggerTicks
			int iTrailingStopTriggerTicks = 0;
			bool bTrailingStopTriggerTicks = false;
			bFieldExists = false;
			bHasData = false;
			bError = false;
			Utils.extractInt32(oNM, 57124, 0, out bFieldExists, out bHasData, out bError, out iTrailingStopTriggerTicks);
			if (bFieldExists)
			{
				if (bHasData && !bError)
					bTrailingStopTriggerTicks = true;
			}

			// Get TargetsToMarketWhenTouched
			String sTargetsToMarketWhenTouched = oNM.OMgetDataString(57151, 0);

			// Get TargetsToMarketAt
			bool bTargetsToMarketAt = false;
			int iTargetsToMarketAtSsboe = 0;
			int iTargetsToMarketAtUsecs = 0;
			bFieldExists = false;
			bHasData = false;
			bError = false;
			// Reuses iSourceTimestamp from the stops read; it is overwritten here before use,
			// under the same rule of being present, parsed and above zero.
			Utils.extractInt32(oNM, 57145, 0, out bFieldExists, out bHasData, out bError, out iSourceTimestamp);
			if (bFieldExists)
			{
				if (bHasData && !bError && iSourceTimestamp > 0)
				{
					int iSourceTimestampMicros = 0;
					Utils.extractInt32(oNM, 57146, 0, out bFieldExists, out bHasData, out bError, out iSourceTimestampMicros);

					// ssboe/usecs
					iTargetsToMarketAtSsboe = iSourceTimestamp;
					iTargetsToMarketAtUsecs = iSourceTimestampMicros;
					bTargetsToMarketAt = true;
				}
			}

			// Get TargetsToMarketAfterPartialFillInSeconds
			bool bTargetsToMarketAfterPartialFillInSeconds = false;
			int iTargetsToMarketAfterPartialFillInSeconds = 0;
			bFieldExists = false;
			bHasData = false;
			bError = false;
			Utils.extractInt32(oNM, 57149, 0, out bFieldExists, out bHasData, out bError, out iTargetsToMarketAfterPartialFillInSeconds);
			if (bFieldExists)
			{
				if (bHasData && !bError)
					bTargetsToMarketAfterPartialFillInSeconds = true;
			}

			// Created even when no tier is read; it is only stored inside the bExtractTier branch.
			BracketTier bTier = new BracketTier();
			if (bExtractTier)
			{
				int nTicksTag;
				int nQtyTag;
				int nQtyReleasedTag;
				if (bTarget)
				{
					// Target and stop tiers use separate tags for ticks, quantity and released
					// quantity; only this choice differs between the two cases.
					nTicksTag = 54456;
					nQtyTag = 54457;
					nQtyReleasedTag = 54460;
				}
				else
				{
					nTicksTag = 54458;
					nQtyTag = 54459;
					nQtyReleasedTag = 54466;
				}

				// Get Tick
				int iTick;
				Utils.extractInt32(oNM, nTicksTag, 0, 0, out iTick);

				// Get Qty
				int iQty;
				Utils.extractInt32(oNM, nQtyTag, 0, 0, out iQty);

				// Get QtyReleased
				int iQtyReleased;
				Utils.extractInt32(oNM, nQtyReleasedTag, 0, 0, out iQtyReleased);

				// A tier is kept only when its tick offset is non-zero. E.g. ticks 4, qty 2,
				// released 1 with bTarget true adds one target that Dump shows as "4 ticks (1 of 2
				// released)"; ticks 0 adds nothing.
				if (iTick != 0)
				{
					bTier.Ticks = iTick;
					bTier.Qty = iQty;
					bTier.QtyReleased = iQtyReleased;
					if (bTarget)
						PRI_oTargets.Add(bTier);
					else
						PRI_oStops.Add(bTier);
				}
			}

			// sFcm is non-empty only when the account block ran, because that block throws on any
			// empty id; so the three ids are written together or not at all.
			if (!String.IsNullOrEmpty(sFcm))
			{
				PRI_oAccount.FcmId = sFcm;
				PRI_oAccount.IbId = sIb;
				PRI_oAccount.AccountId = sAccountId;
			}

			// Every check that throws in this method does so before this point, so a failed check
			// leaves the instance as it was.
			PRI_sOrderNum = sOrderNum;

			// Empty strings and disabled flags do not overwrite, so values set earlier survive a
			// message that omits them.
			if (!String.IsNullOrEmpty(sStopsToMarketOnReject))
				PRI_sStopsToMarketOnReject = sStopsToMarketOnReject;

			if (bStopsToMarketAt)
			{
				PRI_bStopsToMarketAt = bStopsToMarketAt;
				PRI_iStopsToMarketAtSsboe = iStopsToMarketAtSsboe;
				PRI_iStopsToMarketAtUsecs = iStopsToMarketAtUsecs;
			}

			if (bTrailingStop)
			{
				PRI_bTrailingStop = bTrailingStop;
				PRI_iTrailByPriceId = iTrailByPriceId;
			}

			if (bTrailingStopTriggerTicks)
			{
				PRI_bTrailingStopTriggerTicks = bTrailingStopTriggerTicks;
				PRI_iTrailingStopTriggerTicks = iTrailingStopTriggerTicks;
			}

			if (!String.IsNullOrEmpty(sTargetsToMarketWhenTouched))
				PRI_sTargetsToMarketWhenTouched = sTargetsToMarketWhenTouched;

			if (bTargetsToMarketAt)
			{
				PRI_bTargetsToMarketAt = bTargetsToMarketAt;
				PRI_iTargetsToMarketAtSsboe = iTargetsToMarketAtSsboe;
				PRI_iTargetsToMarketAtUsecs = iTargetsToMarketAtUsecs;
			}

			if (bTargetsToMarketAfterPartialFillInSeconds)
			{
				PRI_bTargetsToMarketAfterPartialFillInSeconds = bTargetsToMarketAfterPartialFillInSeconds;
				PRI_iTargetsToMarketAfterPartialFillInSeconds = iTargetsToMarketAfterPartialFillInSeconds;
			}
		}
		
		/// <summary>
		/// Merges oSource into this instance with the same rule as extract: only non-empty strings
		/// and enabled flags are copied. Account and the tier lists are not touched, and oSource
		/// must be non-null because it is dereferenced at once.
		/// </summary>
		internal void overlayBracketInfoNoAcctNoTiers(BracketInfo oSource)
		{
			if(!String.IsNullOrEmpty(oSource.OrderNum))
				this.OrderNum = oSource.OrderNum;
			
			if(!String.IsNullOrEmpty(oSource.TargetsToMarketWhenTouched))
				this.TargetsToMarketWhenTouched = oSource.TargetsToMarketWhenTouched;
			
			if(!String.IsNullOrEmpty(oSource.StopsToMarketOnReject))
				this.StopsToMarketOnReject = oSource.StopsToMarketOnReject;
			
			// Flag and values are copied together, so a source with the setting disabled never
			// clears an enabled one here.
			if(oSource.TargetsToMarketAt)
			{
				this.TargetsToMarketAt = oSource.TargetsToMarketAt;
				this.TargetsToMarketAtSsboe = oSource.TargetsToMarketAtSsboe;
				this.TargetsToMarketAtUsecs = oSource.TargetsToMarketAtUsecs;
			}
			
			if(oSource.TargetsToMarketAfterPartialFillInSecondsFlag)
			{
				this.TargetsToMarketAfterPartialFillInSecondsFlag = oSource.TargetsToMarketAfterPartialFillInSecondsFlag;
				this.TargetsToMarketAfterPartialFillInSeconds = oSource.TargetsToMarketAfterPartialFillInSeconds;
			}
			
			if(oSource.StopsToMarketAt)
			{
				this.StopsToMarketAt = oSource.StopsToMarketAt;
				this.StopsToMarketAtSsboe = oSource.StopsToMarketAtSsboe;
				this.StopsToMarketAtUsecs = oSource.StopsToMarketAtUsecs;
			}
			
			if(oSource.TrailingStop)
			{
				this.TrailingStop = oSource.TrailingStop;
				this.TrailByPriceId = oSource.TrailByPriceId;
			}
			
			if(oSource.TrailingStopTriggerTicksFlag)
			{
				this.TrailingStopTriggerTicksFlag = oSource.TrailingStopTriggerTicksFlag;
				this.TrailingStopTriggerTicks = oSource.TrailingStopTriggerTicks;
			}
		}
	}
}
