using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.prideren.omne.om;
using System.Text;


namespace com.prideren.rapi
{
	///
	///<summary>
	/// OrderBookInfo
	///<para>   This class represents Order Book information for a contract.</para>
	///</summary>
	/// 
	///<remarks>
	/// WARNING OF INTENDED USE:
	///<para>   This information is intended for display purposes only. 
	/// Due to the way pricing information is handled across multiple 
	/// frontends and API's, the information may not be fully accurate.
	/// Therefore this information should not be used for trading decisions.</para>
	///</remarks>
	///
	public class OrderBookInfo
	{
		private string PRI_sExchange;
		private string PRI_sSymbol;
		private CallbackType PRI_eCallbackType;

		private Int32 PRI_iRpCode;
		private Int32 PRI_iSsboe;
		private Int32 PRI_iUsecs;
		private object PRI_oUserCtx;


		/// <summary>
		/// Asks are kept in descending price order and bids in descending price order as well, so
		/// index 0 holds the highest ask and the highest bid; update keeps this order.
		/// </summary>
		private List<AskInfo> PRI_oAsks;
		private List<BidInfo> PRI_oBids;


		///
		///<summary>
		/// Get or set the <see cref="com.prideren.rapi.CallbackType"/>.
		///<para> Will be set to: begin, image, update or end.</para>
		///</summary>
		///
		public CallbackType CallbackType
		{
			get
			{
				return PRI_eCallbackType;
			}
			set
			{
				PRI_eCallbackType = value;
			}
		}

		///
		///<summary>
		/// Get or set the market exchange for this order book.
		///</summary>
		///
		public string Exchange
		{
			get
			{
				return PRI_sExchange;
			}
			set
			{
				PRI_sExchange = value;
			}
		}

		
		///
		///<summary>
		/// Get the BidInfo List
		///</summary>
		///
		public Collection<BidInfo> Bids
		{
			get
			{
				// Collection wraps the live list without copying it, so changes made through the
				// returned collection reach the book itself.
				return new Collection<BidInfo>(PRI_oBids);
			}
		}

		
		///
		///<summary>
		/// Get the AskInfo List
		///</summary>
		///
		public Collection<AskInfo> Asks
		{
			get
			{
				return new Collection<AskInfo>(PRI_oAsks);
			}
		}

		///
		///<summary>
		/// Get or set the R/P code.
		///</summary>
		///
		public int RpCode
		{
			get
			{
				return PRI_iRpCode;
			}
			set
			{
				PRI_iRpCode = value;
			}
		}

		///
		///<summary>
		/// Get or set the contract symbol.
		///</summary>
		///
		public string Symbol
		{
			get
			{
				return PRI_sSymbol;
			}
			set
			{
				PRI_sSymbol = value;
			}
		}

		///
		///<summary>
		/// Get or set the ssboe. For book quotes this will be the
		/// publisher's ssboe, not the services time.
		///</summary>
		///
		public Int32 Ssboe
		{
			get
			{
				return PRI_iSsboe;
			}
			set
			{
				PRI_iSsboe = value;
			}
		}

		///
		///<summary>
		/// Get or set the usecs.
		///</summary>
		///
		public Int32 Usecs
		{
			get
			{
				return PRI_iUsecs;
			}
			set
			{
				PRI_iUsecs = value;
			}
		}

		///
		///<summary>
		/// Get or set the user context.  This is the context that will be
		/// included in the callback.  The default is null.
		///</summary>
		///
		public object Context
		{
			get
			{
				return PRI_oUserCtx;
			}
			set
			{
				PRI_oUserCtx = value;
			}
		}

		///
		///<summary>
		/// Write the contents of the OrderBookInfo to the StringBuilder.
		///</summary>
		///
		///<param name="sb">The StringBuilder to dump to</param>
		///
		///<returns>None</returns>
		///
		public void Dump(StringBuilder sb)
		{
			sb.AppendFormat(" OrderBookInfo :\n");
			sb.AppendFormat("        symbol : {0}\n", PRI_sSymbol);
			sb.AppendFormat("      exchange : {0}\n", PRI_sExchange);
			sb.AppendFormat("     timestamp : {0}.{1:000000}\n", PRI_iSsboe, PRI_iUsecs);
			sb.AppendFormat(" callback type : {0}\n", PRI_eCallbackType);
			sb.AppendFormat("       context : {0}\n", PRI_oUserCtx);
			sb.AppendFormat("       rp code : {0}\n", PRI_iRpCode);
			sb.AppendFormat("\n");

			// Asks are walked from the end of the list, which prints the lowest ask first, just
			// above the highest bid.
			for (int i = this.PRI_oAsks.Count; i > 0; i--)
			{
				sb.AppendFormat("ask price : {0,12:#.000000} : ask size : {1,8} : ask implied size : {2,8} : num orders : {3,8} : timestamp : {4}.{5:000000}\n",
					this.PRI_oAsks[i - 1].Price,
					this.PRI_oAsks[i - 1].Size,
					this.PRI_oAsks[i - 1].ImpliedSize,
					this.PRI_oAsks[i - 1].NumOrders,
					this.PRI_oAsks[i - 1].Ssboe,
					this.PRI_oAsks[i - 1].Usecs);
			}
			
			sb.AppendFormat("\n");
			
			for (int i = 0; i < this.PRI_oBids.Count; i++)
			{
				sb.AppendFormat("bid price : {0,12:#.000000} : bid size : {1,8} : bid implied size : {2,8} : num orders : {3,8} : timestamp : {4}.{5:000000}\n",
					this.PRI_oBids[i].Price,
					this.PRI_oBids[i].Size,
					this.PRI_oBids[i].ImpliedSize,
					this.PRI_oBids[i].NumOrders,
					this.PRI_oBids[i].Ssboe,
					this.PRI_oBids[i].Usecs);
			}
		}

		///
		///<summary>
		/// Create an instance.
		///</summary>
		///
		public OrderBookInfo()
		{
			this.PRI_oAsks = new List<AskInfo>();
			this.PRI_oBids = new List<BidInfo>();
		}

		//
		// Internal Methods
		//

		//
		// Some quotes have a high concurrency rate. This method allows
		// us to drop some of the quotes that are not useful.
		//
		// In MD we handle all order book updates, clear and normal.
		// In RAPI+ we only want to recognize clear order book quotes.
		//
		internal static bool isMatch(OMNM oNM, int iType)
		{
			// drop all bid/ask update quotes
			if (iType == 1)
			{
				// Type 1 messages are dropped outright; only clear order book messages get through
				// the checks below.
				return false;
			}

			string sTmp = oNM.OMgetDataString(57608, 0);

			if (string.IsNullOrEmpty(sTmp))
			{
				return false;
			}

			// only allow clear order books
			if (sTmp != MdConn.PRO_sClearOrderBook)
			{
				return false;
			}

			return true;
		}

		//
		// Create an OrderBookInfo class using an OMNM
		//
		// This will *NOT* check that FtoqPrice has been set.
		//
		internal void extract(OMNM oNM)
		{
			if (oNM == null)
			{
				throw OMErrors.OMcreate(6, this, "extract");
			}

			// This overload only reads the header and the timestamp and never touches prices, so
			// it can run without reference data.
			PRI_sSymbol = oNM.OMgetDataString(10100, 0);
			PRI_sExchange = oNM.OMgetDataString(10101, 0);

			Utils.extractInt32(oNM, 50100, 0, 0, out  PRI_iSsboe);
			Utils.extractInt32(oNM, 50101, 0, 0, out  PRI_iUsecs);
		}

		//
		// Create an OrderBookInfo class using an OMNM
		//
		internal void extract(OMNM oNM, PriceRefData oPrd)
		{
			// Error checking.
			if (oNM == null || oPrd == null)
			{
				throw OMErrors.OMcreate(6, this, "extract");
			}

			if (double.IsNaN(oPrd.FtoqPrice))
			{
				throw OMErrors.OMcreate(11, this, "extract");
			}

			AskInfo oAsk = null;

			BidInfo oBid = null;

			// The rp code defaults to 0 when the field is absent.
			Utils.extractInt32(oNM, 32764, 0, 0, out PRI_iRpCode);

			//
			// OBR really should return R.  It returns 7 if
			// there are no asks or bids.
			//
			if (PRI_iRpCode == 7)
			{
				PRI_iRpCode = 0;
			}

			// The header must be read before the loops, because every level copies the symbol and
			// exchange from it.
			this.extract(oNM);

			//Try parse asks
			int iNoOfAsks = oNM.OMgetFieldCount(54333);

			// Each level is added through update, which keeps the list sorted and skips levels
			// with a zero size or a NaN price.
			for (int i = 0; i < iNoOfAsks; i++)
			{
				double oTmpPrice;
				int oTmpSize;
				int oTmpImp;
				int oTmpNum;
				int oTmpSsboe;
				int oTmpUsecs;

				// A raw ask price of 100 with an FtoqPrice of 0.25 gives a level at 25.0.
				Utils.extractDouble(oNM, 54333, i, out  oTmpPrice);

				if (!double.IsNaN(oTmpPrice))
				{
					oTmpPrice = oTmpPrice * oPrd.FtoqPrice;
				}
				else
				{
					oTmpPrice = double.NaN;
				}

				Utils.extractInt32(oNM, 54334, i, 0, out oTmpSize);
				Utils.extractInt32(oNM, 53631, i, 0, out oTmpImp);
				Utils.extractInt32(oNM, 54400, i, 0, out oTmpNum);
				Utils.extractInt32(oNM, 57100, i, 0, out oTmpSsboe);
				Utils.extractInt32(oNM, 57102, i, 0, out oTmpUsecs);

				oAsk = new AskInfo();

				oAsk.Exchange = PRI_sExchange;
				oAsk.Symbol = PRI_sSymbol;
				oAsk.Price = oTmpPrice;
				oAsk.Size = oTmpSize;
				oAsk.ImpliedSize = oTmpImp;
				oAsk.NumOrders = oTmpNum;
				oAsk.Ssboe = oTmpSsboe;
				oAsk.Usecs = oTmpUsecs;
				oAsk.CallbackType = com.prideren.rapi.CallbackType.Image;
				// The context is copied from the book as it stands now, so it must be set before
				// extract runs for the levels to carry it.
				oAsk.Context = PRI_oUserCtx;

				this.update(oAsk);
			}

			//Try parse bids
			int iNoOfBids = oNM.OMgetFieldCount(54331);

			for (int i = 0; i < iNoOfBids; i++)
			{
				double oTmpPrice;
				int oTmpSize;
				int oTmpImp;
				int oTmpNum;
				int oTmpSsboe;
				int oTmpUsecs;

				Utils.extractDouble(oNM, 54331, i, out  oTmpPrice);

				if (!double.IsNaN(oTmpPrice))
				{
					oTmpPrice = oTmpPrice * oPrd.FtoqPrice;
				}
				else
				{
					oTmpPrice = double.NaN;
				}

				Utils.extractInt32(oNM, 54332, i, 0, out oTmpSize);
				Utils.extractInt32(oNM, 53630, i, 0, out oTmpImp);
				Utils.extractInt32(oNM, 54399, i, 0, out oTmpNum);
				Utils.extractInt32(oNM, 57101, i, 0, out oTmpSsboe);
				Utils.extractInt32(oNM, 57103, i, 0, out oTmpUsecs);

				oBid = new BidInfo();

				oBid.Exchange = PRI_sExchange;
				oBid.Symbol = PRI_sSymbol;
				oBid.Price = oTmpPrice;
				oBid.Size = oTmpSize;
				oBid.ImpliedSize = oTmpImp;
				oBid.NumOrders = oTmpNum;
				oBid.Ssboe = oTmpSsboe;
				oBid.Usecs = oTmpUsecs;
				oBid.CallbackType = com.prideren.rapi.CallbackType.Image;
				oBid.Context = PRI_oUserCtx;

				update(oBid);
			}
		}

		internal void update(AskInfo oAsk)
		{
			update(oAsk, false);
		}

		internal void update(AskInfo oAsk, bool bKeepZeroQty)
		{
			// A level with a NaN price cannot be placed in the sorted order and is dropped.
			if (double.IsNaN(oAsk.Price))
			{
				return;
			}

			// The search starts at the low end of the list and moves toward higher prices until it
			// finds the first level that is lower or equal to the new price.
			for (int i = this.PRI_oAsks.Count; i > 0; i--)
			{
				// we aren't at this price yet, insert this ask
				if (this.PRI_oAsks[i - 1].Price < oAsk.Price)
				{
					// When the existing level is lower, the new price fits just after it; a zero
					// size is not inserted unless bKeepZeroQty is set.
					if (bKeepZeroQty || oAsk.Size != 0)
					{
						this.PRI_oAsks.Insert(i, oAsk);
					}

					return;
				}
				// found the matching ask, check the size to see if we delete
				else if (this.PRI_oAsks[i - 1].Price == oAsk.Price)
				{
					// A zero size at an existing price removes that level unless bKeepZeroQty is
					// set.
					if (!bKeepZeroQty && oAsk.Size == 0)
					{
						this.PRI_oAsks.RemoveAt(i - 1);
						return;
					}
					else
					{
						// The existing level object is updated in place, so its ImpliedSize,
						// Exchange and context are kept; only size, order count and time change.
						this.PRI_oAsks[i - 1].Size = oAsk.Size;
						this.PRI_oAsks[i - 1].NumOrders = oAsk.NumOrders;
						this.PRI_oAsks[i - 1].Ssboe = oAsk.Ssboe;
						this.PRI_oAsks[i - 1].Usecs = oAsk.Usecs;
						return;
					}
				}
			}

			// Reaching here means the new price is above every level, so it goes in at index 0 as
			// the new highest price.
			if (bKeepZeroQty || oAsk.Size != 0)
			{
				// we are here because we couldn't find an existing order to update
				// in the matching price level
				// or this is the first order for this price
				this.PRI_oAsks.Insert(0, oAsk);
			}
		}

		internal void update(BidInfo oBid)
		{
			update(oBid, false);
		}

		internal void update(BidInfo oBid, bool bKeepZeroQty)
		{
			if (double.IsNaN(oBid.Price))
			{
				return;
			}

			// Bids are searched from the lowest price toward the highest price, the same way as
			// asks.
			for (int i = this.PRI_oBids.Count; i > 0; i--)
			{
				// we aren't at this price yet, insert this bid
				if (this.PRI_oBids[i - 1].Price > oBid.Price)
				{
					if (bKeepZeroQty || oBid.Size != 0)
					{
						this.PRI_oBids.Insert(i, oBid);
					}

					return;
				}
				// found the matching bid, check the size to see if we delete
				else if (this.PRI_oBids[i - 1].Price == oBid.Price)
				{
					if (!bKeepZeroQty && oBid.Size == 0)
					{
						this.PRI_oBids.RemoveAt(i - 1);
						return;
					}
					else
					{
						this.PRI_oBids[i - 1].Size = oBid.Size;
						this.PRI_oBids[i - 1].NumOrders = oBid.NumOrders;
						this.PRI_oBids[i - 1].Ssboe = oBid.Ssboe;
						this.PRI_oBids[i - 1].Usecs = oBid.Usecs;
						return;
					}
				}
			}

			// Reaching here means the new bid is not below any level, so it goes in at index 0.
			if (bKeepZeroQty || oBid.Size != 0)
			{
				// we are here because we couldn't find an existing order to update
				// in the matching price level
				// or this is the first order for this price
				this.PRI_oBids.Insert(0, oBid);
			}
		}
	}
}
