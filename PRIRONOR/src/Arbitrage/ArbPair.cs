/*
 * Keeps one symbol's two-site arbitrage figures current and sends the two legs as orders. Each
 * site's L2Changed event marks that site as changed and stamps its time. DelayedActionL2 then runs
 * RecalcAllValues, which reprices the changed sites from copies of their order books. It then
 * calls CalcArbitrage to pick the profitable direction and set Action, AbortLimit, SideStr and
 * each site's limit quantity and price before raising Changed. SendTrades sizes both legs from
 * balances and those figures, builds the orders and runs one background task at a time, taking
 * either the limit path (WaitForOrderLIMIT) or the market path. Every command sent is recorded in
 * PendingCommands, so TradeManager_CommandCompleted reacts only to this pair's failures and can
 * set PendingCommandFailed, which ends both kinds of wait loop.
 */
#region using
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.TaskbarNotifier;

using C1.Win.C1FlexGrid;
using PRIRONOR.Streamer;
using PRIRONOR.RScriptBase;

#endregion

namespace PRIRONOR.Arbitrage
{
	public class ArbPair : ArbPairBase
	{
		/// <summary>
		/// Milliseconds of delay given to each new pair's DelayedActionL2; UpdateL2Delay changes it
		/// for one pair afterwards.
		/// </summary>
		public static int defaultL2Delay = 500;

		public override double QuantityToTrade
		{
			get { return _qtytotrade; }
			// Setting the quantity also copies it into Qty, the field that CalcPriceToBuySell and
			// CalcArbitrage price against, so the two stay equal when set through here.
			set
			{
				_qtytotrade = value;
				Qty = QuantityToTrade;
			}
		}

		public string BaseSymbol { get; private set; } = null;

		/// <summary>
		/// True only when both sites have had an L2 update within the last `seconds`. A DateTime
		/// tick is 100 ns, so seconds is scaled by 10,000,000; for example, 5 gives 50,000,000
		/// ticks. A site that never updated keeps DateTime.MinValue and makes this false.
		/// </summary>
		public bool IsActive(long seconds)
		{
			if ((DateTime.Now - LastDataTimeStamp[0]).Ticks < seconds * 10000000 && (DateTime.Now - LastDataTimeStamp[1]).Ticks < seconds * 10000000)
				return true;
			else
				return false;
		}

		private double _qtytotrade;
		/// <summary>
		/// Quantity that the book walks and profit figures are computed for; kept in step with
		/// QuantityToTrade by its setter.
		/// </summary>
		public double Qty;
		public double Profit;
		public double ProfitNoSpread;
		public double ProfitPerc;
		/// <summary>
		/// Index 0 and 1 are the two sites throughout; every per-site array below uses the same
		/// index.
		/// </summary>
		public ArbSite[] Site = new ArbSite[2];

		/// <summary>
		/// Filled by CalcArbitrage with the quantity and price of a marketable limit order; read by
		/// SendTrades for limit-only sites and by WaitForOrderLIMIT when deciding whether to
		/// reprice a resting order.
		/// </summary>
		public double[] SiteLimitQty = new double[2];
		public double[] SiteLimitPrice = new double[2];
		/// <summary>
		/// Set by ArbPair_L2Changed, then read and cleared by RecalcAllValues, so only sites with
		/// new book data are repriced.
		/// </summary>
		private bool[] SiteDataChanged = new bool[2];
		public DateTime[] LastDataTimeStamp = new DateTime[2];
		/// <summary>
		/// Per site: true posts the leg as a limit order at the top of book (maker fee, LimitOnly
		/// flag); false crosses the book (taker fee).
		/// </summary>
		public bool[] DoLimit = new bool[2];
		/// <summary>
		/// Price step that GetTopBook moves inside the spread for limit legs.
		/// </summary>
		public double LimitOffset = 0.00001;
		public double TriggerPercent = 1;
		public int TriggerArmed = 0;

        public override string Site1ID => Site[0]?.SiteID;
        public override string Site2ID => Site[1]?.SiteID;

		/// <summary>
		/// Per-unit break-even price set by CalcArbitrage; NeedAbortTrade compares limit prices
		/// against it. It is guarded by _fieldLock because the trade task reads it while
		/// recalculation writes it.
		/// </summary>
		private decimal _abortLimit;
		public decimal AbortLimit
		{
			get { lock (_fieldLock) { return _abortLimit; } }
			set { lock (_fieldLock) { _abortLimit = value; } }
		}

		/// <summary>
		/// Order description built by CalcArbitrage: one entry per leg, joined by ", ".
		/// </summary>
		private string _sideStr;
		public string SideStr
		{
			get { lock (_fieldLock) { return _sideStr; } }
			set { lock (_fieldLock) { _sideStr = value; } }
		}

		public string ChartSymbol { get; private set; }

		/// <summary>
		/// Holds the last ProfitPerc values added by CalcArbitrage when it runs with Limit 0; the
		/// queue is created with size 10.
		/// </summary>
		private FIFOQueue MovingAverage = new FIFOQueue(10);

		public Row DisplayRow = null;
		
		/// <summary>
		/// Runs RecalcAllValues after L2 changes; its delay starts at defaultL2Delay.
		/// </summary>
		private MTDelayedAction DelayedActionL2 = null;

		/// <summary>
		/// Per-site execution prices for Qty. In market mode they are averages from walking the
		/// book; in limit mode they are top-of-book prices. A value of zero means the book was
		/// empty or too thin to fill Qty.
		/// </summary>
		public double[] SellPrice = new double[2];
		public double[] BuyPrice = new double[2];
		public double UnderCurrency = 0;
		public SymbolData symdata = null;
		private object _fieldLock = new object();
		/// <summary>
		/// Highest Profit seen across recalculations while both legs had prices.
		/// </summary>
		public double Max = 0;
		/// <summary>
		/// Direction of each site's leg, set by CalcArbitrage from whichever direction gives the
		/// larger profit.
		/// </summary>
		public OrderAction[] Action = new OrderAction[2];
		public Color RowBGColor = Color.Empty;

		/// <summary>
		/// When sizing the leg that pays from a balance, SendTrades uses at most 98.5% of that
		/// balance.
		/// </summary>
		private double _balanceFudgeFactor = 0.985;
		/// <summary>
		/// Set by TradeManager_CommandCompleted on an Error result and reset before each trade run;
		/// both wait loops stop once it is true.
		/// </summary>
		private bool PendingCommandFailed = false;
		/// <summary>
		/// Commands this pair has sent; TradeManager_CommandCompleted ignores any completion whose
		/// CommandID is not in here.
		/// </summary>
		public MTTradeCommandList PendingCommands = new MTTradeCommandList();

		/// <summary>
		/// Symbol and BaseSymbol come from Site1 only, so both sites are expected to trade the same
		/// symbol. Both sites share one L2 handler, which tells them apart by reference.
		/// </summary>
		public ArbPair(ArbSite Site1, ArbSite Site2)
		{
            DelayedActionL2 = new MTDelayedAction(defaultL2Delay, $"{nameof(ArbPair)} L2 update {Symbol}, {Site1}, {Site2}", (string)null);

            Symbol = Site1.Symbol;
            BaseSymbol = new MTSymbolContract(Symbol).Currency;
			Site[0] = Site1;
			Site[0].L2Changed += ArbPair_L2Changed;
			Site[1] = Site2;
			Site[1].L2Changed += ArbPair_L2Changed;
		}

		/// <summary>
		/// Changes the delay for this pair only; defaultL2Delay is left as it is.
		/// </summary>
		public void UpdateL2Delay(int value)
		{
			DelayedActionL2.RestartDelay = value;
		}

		/// <summary>
		/// Walks a copy of site Which's asks (buy) or bids (sell) from the best price outward until
		/// Qty is covered. It returns the quantity covered and the worst price touched, which is
		/// the limit price that would sweep those levels. Example: buying 4 against asks 10 x 2 and
		/// 11 x 3, level 10 takes 2 and level 11 the remaining 2, giving LimitQty 4 and LimitPrice
		/// 11. With LeaveLastOut true, a partly used level other than the best one is not counted,
		/// giving 2 at 10. An empty book leaves both outputs at 0.
		/// </summary>
		private void CalcMarketableLimitOrder(int Which, double Qty, bool Buy, bool LeaveLastOut, out double LimitQty, out double LimitPrice)
		{
			LimitQty = 0;
			LimitPrice = 0;
			double _Qty = Qty;

			L2Element[] L2Items;
			// The book is copied under the site's lock, so sorting and walking cannot race with
			// book updates arriving on other threads.
			lock (Site[Which].localDataLock)
			{
				if (Buy)
				{
					L2Items = new L2Element[Site[Which].AskItems.Length];
					Array.Copy(Site[Which].AskItems, L2Items, Site[Which].AskItems.Length);
				}
				else
				{
					L2Items = new L2Element[Site[Which].BidItems.Length];
					Array.Copy(Site[Which].BidItems, L2Items, Site[Which].BidItems.Length);
				}
			}

			double sum = 0;
			if (L2Items.Length > 0)
			{
				// Asks are sorted high to low and bids low to high, so on both sides the best
				// price sits at the last index and the walk runs backwards from it.
				if (Buy)
					Array.Sort(L2Items, (x, y) => -x.Price.CompareTo(y.Price));
				else
					Array.Sort(L2Items, (x, y) => x.Price.CompareTo(y.Price));

				int x = L2Items.Length - 1;
				double _LimitQty = 0;
				double _LimitPrice = 0;
				while (Qty > 0 && x >= 0)
				{
					L2Element l2 = L2Items[x];
					if (l2.Size > Qty)
					{
						sum += (Qty * l2.Price);
						// A level larger than what remains is only partly used; it counts toward
						// the limit when it is the best level or when LeaveLastOut is false.
						if (x == L2Items.Length - 1 || !LeaveLastOut)
						{
							_LimitQty += Qty;
							_LimitPrice = l2.Price;
						}
						Qty = 0;
					}
					else
					{
						sum += (l2.Size * l2.Price);
						_LimitQty += l2.Size;
						_LimitPrice = l2.Price;

						Qty -= l2.Size;
					}
					x--;
				}
				LimitQty = _LimitQty;
				LimitPrice = _LimitPrice;
			}
		}

		/// <summary>
		/// Returns the best ask minus Offset when Buy is true, or the best bid plus Offset when
		/// false, which is a price one step inside the spread. It returns 0 when that side of the
		/// book is empty.
		/// </summary>
		private double GetTopBook(int Which, bool Buy, double Offset)
		{
			double ret = 0;
			
			L2Element[] L2Items;
			lock (Site[Which].localDataLock)
			{
				L2Items = null;
				if (Buy)
				{
					L2Items = new L2Element[Site[Which].AskItems.Length];
					if (L2Items.Length > 0)
						Array.Copy(Site[Which].AskItems, L2Items, Site[Which].AskItems.Length);
				}
				else
				{
					L2Items = new L2Element[Site[Which].BidItems.Length];
					if ( L2Items.Length > 0 )
						Array.Copy(Site[Which].BidItems, L2Items, Site[Which].BidItems.Length);
				}
			}

			double sum = 0;
			if (L2Items.Length > 0)
			{
				if (Buy)
					Array.Sort(L2Items, (x, y) => -x.Price.CompareTo(y.Price));
				else
					Array.Sort(L2Items, (x, y) => x.Price.CompareTo(y.Price));

				ret = L2Items[L2Items.Length - 1].Price;

				if (Buy)
					ret = ret - Offset;
				else
					ret = ret + Offset;
			}

			return ret;
		}

		/// <summary>
		/// Returns the volume-weighted average price for filling Qty against site Which's asks
		/// (Buy) or bids. Example: asks 10 x 2 and 11 x 3 with Qty 4 give a sum of 2*10 + 2*11 = 42
		/// and a result of 10.5. If the book cannot cover Qty (Qty 6 against those 5 units), the
		/// result is 0, which CalcArbitrage treats as no price. Qty 0 skips the walk and divides 0
		/// by 0, giving NaN.
		/// </summary>
		private double CalcPriceToBuySell(int Which, double Qty, bool Buy)
		{
			double _Qty = Qty;

			L2Element[] L2Items;
			lock ( Site[ Which ].localDataLock )
			{
				if ( Buy )
				{
					L2Items = new L2Element[ Site[ Which ].AskItems.Length ];
					Array.Copy( Site[ Which ].AskItems , L2Items , Site[ Which ].AskItems.Length );
				}
				else
				{
					L2Items = new L2Element[ Site[ Which ].BidItems.Length ];
					Array.Copy( Site[ Which ].BidItems , L2Items , Site[ Which ].BidItems.Length );
				}
			}

			double sum = 0;
			if ( L2Items.Length > 0 )
			{
				if ( Buy ) Array.Sort( L2Items , ( x , y ) => -x.Price.CompareTo( y.Price ) );
				else Array.Sort( L2Items , ( x , y ) => x.Price.CompareTo( y.Price ) );


				int x = L2Items.Length - 1;
				while ( Qty > 0 && x >= 0 )
				{
					L2Element l2 = L2Items[ x ];
					if ( l2.Size > Qty )
					{
						sum += ( Qty * l2.Price );
						Qty = 0;
					}
					else
					{
						sum += ( l2.Size * l2.Price );
						Qty -= l2.Size;
					}
					x--;
				}
			}

			double ret;
			// Leftover Qty means the book ran out of levels before the quantity was filled.
			if ( Qty > 0 ) ret = 0;
			else ret = sum / _Qty;

			return ret;
		}

		/// <summary>
		/// Flags are copied and cleared before any work starts, so an L2 event arriving
		/// mid-recalculation sets its flag again and is picked up by the next run instead of being
		/// lost. Sites without new data keep their previous prices, but CalcArbitrage and Changed
		/// run on every call.
		/// </summary>
		public void RecalcAllValues()
		{
			bool bdoneit = false;
			bool[] Prev = new bool[2];
			Prev[ 0 ] = SiteDataChanged[ 0 ];
			Prev[ 1 ] = SiteDataChanged[ 1 ];
			SiteDataChanged[ 0 ] = false;
			SiteDataChanged[ 1 ] = false;

			for ( int x = 0; x < 2; x++ )
			{
				if ( Prev[ x ] )
				{
					for ( int y = 0; y < 1; y++ )
					{
						if ( DoLimit[ x ] )
						{
							// In limit mode the offset added here cancels the one GetTopBook
							// applied, so SellPrice holds the raw best ask and BuyPrice the raw
							// best bid. In market mode both are averages for crossing the book
							// with Qty.
							SellPrice[ x ] = GetTopBook( x , true , LimitOffset ) + LimitOffset;
							BuyPrice[ x ] = GetTopBook( x , false , LimitOffset ) - LimitOffset;
						}
						else
						{
							SellPrice[ x ] = CalcPriceToBuySell( x , Qty , false );
							BuyPrice[ x ] = CalcPriceToBuySell( x , Qty , true );
						}
					}
				}

			}

			bdoneit = true;

			if ( bdoneit )
			{
				CalcArbitrage( 0 ); OnChanged();
			}
		}

		/// <summary>
		/// Any sender that is not Site[0] is treated as Site[1]. The handler only sets the flag and
		/// timestamp; the recalculation itself is left to DelayedActionL2, so bursts of updates are
		/// handled together.
		/// </summary>
		private void ArbPair_L2Changed( object sender , EventArgs e )
		{
			if ( sender == Site[ 0 ] )
			{
				SiteDataChanged[ 0 ] = true;
				LastDataTimeStamp[ 0 ] = DateTime.Now;
			}
			else
			{
				SiteDataChanged[ 1 ] = true;
				LastDataTimeStamp[ 1 ] = DateTime.Now;
			}

			DelayedActionL2.ActionDelayedRestart( RecalcAllValues , false );
		}

		/// <summary>
		/// Tries both directions (buy on site 0 and sell on site 1, then the reverse) and keeps the
		/// one with the larger profit net of fees. It stores Profit, ProfitPerc, ProfitNoSpread and
		/// AbortLimit, and when Limit is 0 also Action, SideStr and the SiteLimit arrays. A
		/// positive Limit replaces each limit leg's price with Limit and leaves Action, SideStr and
		/// SiteLimit untouched. It returns the larger percentage profit of the two directions.
		/// Locking on this serializes L2-driven recalculation with other callers.
		/// </summary>
		public double CalcArbitrage(double Limit = 0)
		{
			lock (this)
			{
				double[] RetQty = new double[2];
				double[] RetPrice = new double[2];


				double _Qty = Qty;
				// This outer pass runs a second time only when a KUCOIN market leg reduced _Qty,
				// so the profits are recomputed for the smaller quantity.
				for (int y = 0; y < 2; y++)
				{
					double Profit = double.MinValue;
					double ProfitPerc = double.MinValue;
					double ProfitNoSpread = double.MinValue;
					decimal _AbortLimit = decimal.MinValue;
					string abortLimitString = "";
					string ss = "";
					bool bDoExitLimit = false;

					for (int x = 0; x < 2; x++)
					{
						// index always equals x, so pass 0 buys on site 0 and sells on site 1, and
						// pass 1 does the reverse.
						int index = x == 0 ? 0 : 1;
						int otherIndex = x == 0 ? 1 : 0;

						// b is the cost of buying _Qty on the buy site, and s is the proceeds of
						// selling it on the other site.
						double b = this.BuyPrice[index] * _Qty;
						double s = this.SellPrice[otherIndex] * _Qty;

						if (Limit > 0 && this.DoLimit[index])
							b = Limit * _Qty;
						if (Limit > 0 && this.DoLimit[otherIndex])
							s = Limit * _Qty;

						// Fee total for both legs. Fees are percentages: maker for limit legs,
						// taker otherwise. Example: _Qty 2, BuyPrice 100, SellPrice 101 and taker
						// 0.1% on both give b 200, s 202 and fees 0.2 + 0.202 = 0.402. Profit is
						// then 1.598, and tprofitPerc is 1.598*100/402 ≈ 0.3975.
						double nameFilters = b * (this.DoLimit[index] ? this.Site[index].MakerFee : this.Site[index].TakerFee) / 100.0 +
											s * (this.DoLimit[otherIndex] ? this.Site[otherIndex].MakerFee : this.Site[otherIndex].TakerFee) / 100.0;

						// A zero price means the book could not price _Qty, so the direction
						// counts as zero profit.
						double profit = (s == 0 || b == 0) ? 0 : s - b - nameFilters;

						decimal _abortLimit = default;

						// AbortLimit is the per-unit break-even. If the buy leg is a limit, it is
						// the sale proceeds minus fees; otherwise it is the cost plus fees. With
						// the numbers above and no limit legs, it is (200 + 0.402) / 2 = 100.201.
						if (this.DoLimit[index])
						{
							_abortLimit = (decimal)(s - nameFilters);
							ss = string.Format("{0} - {1}", s / _Qty, nameFilters / _Qty);
						}
						else
						{
							_abortLimit = (decimal)(b + nameFilters);
							ss = string.Format("{0} + {1}", b / _Qty, nameFilters / _Qty);
						}

						_abortLimit = _abortLimit / (decimal)_Qty;

						// ProfitNoSpread prices one leg on the other side of the wider-spread
						// site's book, replacing either the buy cost or the sale proceeds, and
						// expresses the result as a percentage of the two notionals.
						double profitNoSpread = 0;
						if (profit != 0)
						{
							double diff1 = Math.Abs(BuyPrice[index] - SellPrice[index]);
							double diff2 = Math.Abs(BuyPrice[otherIndex] - SellPrice[otherIndex]);
							if (diff1 > diff2)
							{
								double avg = SellPrice[index] * _Qty;
								profitNoSpread = s - avg - avg * (this.DoLimit[index] ? this.Site[index].MakerFee : this.Site[index].TakerFee) / 100.0 -
														   s * (this.DoLimit[otherIndex] ? this.Site[otherIndex].MakerFee : this.Site[otherIndex].TakerFee) / 100.0;
								profitNoSpread = profitNoSpread * 100.0 / (s + avg);
							}
							else
							{
								double avg = BuyPrice[index] * _Qty;
								profitNoSpread = avg - b - b * (this.DoLimit[index] ? this.Site[index].MakerFee : this.Site[index].TakerFee) / 100.0 -
														   avg * (this.DoLimit[otherIndex] ? this.Site[otherIndex].MakerFee : this.Site[otherIndex].TakerFee) / 100.0;

								profitNoSpread = profitNoSpread * 100.0 / (avg + b);
							}
						}

						double tprofitPerc = profit * 100.0 / (s + b);

						// Only the better direction's figures are kept, and it alone sets Action:
						// the buy site gets Buy and the other site gets Sell.
						if (profit > Profit)
						{
							Profit = profit;

							_AbortLimit = _abortLimit;
							abortLimitString = ss;

							ProfitNoSpread = profitNoSpread;

							if (Limit == 0)
								Action[x] = (index == x ? OrderAction.Buy : OrderAction.Sell);
							if (Limit == 0)
								Action[1 - x] = (index == x ? OrderAction.Sell : OrderAction.Buy);
						}

						// ProfitPerc is the best percentage of the two directions, tracked
						// separately from which direction won on absolute profit.
						ProfitPerc = Math.Max(ProfitPerc, tprofitPerc);


						if (s != 0 && b != 0)
						{
							if (Profit > this.Max)
							{
								this.Max = Profit;
							}
						}

						// The fields are written after each direction, so once the loop ends they
						// hold the best of both.
						this.Profit = Profit;
						this.ProfitPerc = ProfitPerc;
						this.ProfitNoSpread = ProfitNoSpread;
						this.AbortLimit = _AbortLimit;
					}

					bDoExitLimit = false;
					var sb = new StringBuilder();
					// With Limit 0, SideStr is rebuilt, and each leg's order quantity and price
					// for limit-only sites are set.
					if (Limit == 0)
					{
						// A limit leg quotes one offset inside the spread: below the best ask for
						// a buy, above the best bid for a sell.
						if (DoLimit[0])
						{
							if (Action[0] == OrderAction.Buy)
								RetPrice[0] = GetTopBook(0, true, LimitOffset);
							else
								RetPrice[0] = GetTopBook(0, false, LimitOffset);
							sb.Append(string.Format("{0} Limit {1} at {2}", Site[0].SiteID, Action[0] == OrderAction.Buy ? "Buy" : "Sell", RetPrice[0].ToString("#####0.#####")));
						}
						else
						{
							// A market leg on a site whose ID contains "KUCOIN" is described as a
							// marketable limit order instead. The book walk gives the worst price
							// needed, and the quantity is recalculated so the amount at BuyPrice
							// or SellPrice stays the same at that price. Example: _Qty 2, BuyPrice
							// 10.5 and walk price 11 give 21 / 11 ≈ 1.909.
							if (Site[0].SiteID.Contains("KUCOIN"))
							{
								double qty, price;
								CalcMarketableLimitOrder(0, _Qty, Action[0] == OrderAction.Buy, false, out qty, out price);

								string str2;
								if (Action[0] == OrderAction.Buy)
								{
									// We do this because our bidPrice can differ from what is reflected in our book, and they will accept any price as long as the quote is in BTC
									// For example, You could bid at 10 BTC for .1 ETH, however the collective book we see(to buy) shows 15, in which case they would LET us buy
									// for 15BTC
									// We should then say "if our bid differs from the CollectiveBook, we should lower our trade and send it
									// so that we dont overpay O_o
									double ts = _Qty * BuyPrice[0];
									qty = ts / price;
								}
								else
								{
									double ts = _Qty * SellPrice[0];
									qty = ts / price;
								}
								// The reduced quantity carries into site 1's calculation and into
								// the second outer pass.
								_Qty = qty;
								RetQty[0] = qty;
								RetPrice[0] = price;
								str2 = Action[0] == OrderAction.Buy ? "LMT Buy" : "LMT Sell";
								str2 += " " + qty.ToString("####0.########") + " @ " + price.ToString("####0.#######");
								sb.Append(string.Format("{0} on {1}", str2 + " ", Site[0].SiteID));
								bDoExitLimit = true;

							}
							else
							{

								// Other market legs carry no quantity or price; these zeros let
								// the other leg's figures win below.
								sb.Append(string.Format("{0} on {1}", Action[0] == OrderAction.Buy ? "MKT Buy" : "MKT Sell", Site[0].SiteID));
								RetQty[0] = 0;
								RetPrice[0] = 0;
							}
						}

						sb.Append(", ");

						if (DoLimit[1])
						{
							if (Action[1] == OrderAction.Buy)
								RetPrice[1] = GetTopBook(1, true, LimitOffset);
							else
								RetPrice[1] = GetTopBook(1, false, LimitOffset);
							sb.Append(string.Format("{0} Limit {1} at {2} abort at {3}", Site[1].SiteID, Action[1] == OrderAction.Buy ? "Buy" : "Sell", RetPrice[1].ToString("#####0.######"), AbortLimit.ToString("#####0.######")));
						}
						else
						{
							if (Site[1].SiteID.Contains("KUCOIN"))
							{

								double qty, price;
								CalcMarketableLimitOrder(1, _Qty, Action[1] == OrderAction.Buy, false, out qty, out price);

								string str2;
								if (Action[1] == OrderAction.Buy)
								{
									// We do this because our bidPrice can differ from what is reflected in our book, and they will accept any price as long as the quote is in BTC
									// For example, You could bid at 10 BTC for .1 ETH, however the collective book we see(to buy) shows 15, in which case they would LET us buy
									// for 15BTC
									// We should then say "if our bid differs from the CollectiveBook, we should lower our trade and send it
									// so that we dont overpay O_o
									double ts = _Qty * BuyPrice[1];
									qty = ts / price;
								}
								else
								{
									double ts = _Qty * SellPrice[1];
									qty = ts / price;
								}
								_Qty = qty;
								RetQty[1] = qty;
								RetPrice[1] = price;
								str2 = Action[1] == OrderAction.Buy ? "LMT Buy" : "LMT Sell";
								str2 += " " + qty.ToString("####0.########") + " @ " + price.ToString("####0.#######");
								sb.Append(string.Format("{0} on {1}", str2 + " ", Site[1].SiteID));
								bDoExitLimit = true;
							}
							else
							{
								sb.Append(string.Format("{0} on {1}", Action[1] == OrderAction.Buy ? "MKT Buy" : "MKT Sell", Site[1].SiteID));
								RetQty[1] = 0;
								RetPrice[1] = 0;
							}
						}
						SideStr = sb.ToString();
					}


					// Without a KUCOIN adjustment, one pass is enough.
					if (!bDoExitLimit)
						break;
				}


				// Only the Limit 0 run updates the per-site order figures and the profit history.
				if (Limit == 0)
				{
                    // Both sites get the larger of the two legs' quantity. Each site keeps its own
                    // price, and a leg without one takes the other leg's. A market leg
                    // contributes 0, so the marketable limit leg's figures win.
                    SiteLimitQty[0] = Math.Max(RetQty[0], RetQty[1]);
                    SiteLimitQty[1] = Math.Max(RetQty[0], RetQty[1]);
					SiteLimitPrice[0] = RetPrice[0] > 0 ? RetPrice[0] : RetPrice[1];
					SiteLimitPrice[1] = RetPrice[1] > 0 ? RetPrice[1] : RetPrice[0];

					this.MovingAverage.Add(ProfitPerc);
				}

				return ProfitPerc;
			}
		}

		/// <summary>
		/// Appends amount to the pair's chart series as a tick with zero bid, ask and volume,
		/// updating Last, High, Low and the timestamp. symdata is only assigned in Start, so
		/// calling this earlier throws NullReferenceException.
		/// </summary>
		public void RecordPercentageTick(double amount)
		{
			double Opened = amount;


			symdata.Last = Opened;
			symdata.TimeStamp = MTUtil.UtcNowSynced;

			TickQuote tq = new TickQuote();
			tq.Ask = 0f;
			tq.Bid = 0f;
			tq.Price = (float)Opened;
			if (Opened > symdata.High)
				symdata.High = Opened;
			if (Opened < symdata.Low)
				symdata.Low = Opened;
			tq.Volume = 0;
			symdata.Volume = 0;
			tq.QuoteTime = symdata.TimeStamp;
			symdata.AddTick(tq, true, false, false, true, false);
			symdata.Notify(SymbolDataChangeType.AddedNewTick);

		}

		public double RemoveTransmissionFees(double amount, bool AddTheTick)
		{
			return amount;
		}

		/// <summary>
		/// Builds a chart symbol from both site IDs, Symbol and the quantity, creates its series
		/// and starts both sites. Example: sites A and B, symbol "#ETH.BTC" and quantity 0.5 give
		/// "A_B_#ETH.BTC_0_5", which becomes "A_B_ETHBTC_0_5"; "L" is appended when site 0 is a
		/// limit leg.
		/// </summary>
		public void Start()
		{
			string chartSymbol = Site[0].SiteID + "_" + Site[1].SiteID + "_" + Symbol + "_" + QuantityToTrade.ToString("#########0.########").Replace(".", "_");
			this.ChartSymbol = chartSymbol.Replace("#", "").Replace(".", "");
			if (DoLimit[0])
				this.ChartSymbol += "L";
			symdata = SData.Current.AddSymbolItem(new MTSymbol(this.ChartSymbol));
			symdata.TimeFrameID = symdata.DefaultTimeFrameID = "247";

			Site[0].Start();
			Site[1].Start();

		}

		/// <summary>
		/// Stops both sites; the L2Changed handlers added in the constructor stay attached.
		/// </summary>
		public void Stop()
		{
			Site[0].Stop(false);
			Site[1].Stop(false);
		}


		/// <summary>
		/// Raised at the end of every RecalcAllValues.
		/// </summary>
		public event EventHandler Changed;
		private void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Window from the latest SendTrades call; TradeManager_CommandCompleted posts its dialogs
		/// to it.
		/// </summary>
		private MTContentWindow Parent = null;

		/// <summary>
		/// A trade run counts as in progress while the background task reference is set; the task's
		/// finally block clears it.
		/// </summary>
		public bool IsTradeRunning => _sendTradesTask != null;
		private Task _sendTradesTask = null;
		private readonly object _sendTradesLock = new object();

		/// <summary>
		/// Validates and sizes the trade, builds one IOC order per leg in rec.order1 and
		/// rec.order2, and starts a single background task that sends them. It returns that task,
		/// or null when a check aborts, a run is already active, or an exception is caught and
		/// logged. Aborts are written to Trace and, for manual runs, to the window's log.
		/// </summary>
		public Task SendTrades(SendTradesParams rec)
		{
			if (_sendTradesTask != null)
			{
				string logText = "SEND TRADES: ABORTED - A Trade is already running\r\n";
				Trace.WriteLine(logText);
				if (!rec.IsAuto)
					rec.Parent.UIPost(o => { rec.Parent.txtLog.AppendText("ARBITRAGE: " + logText); }, null);
				return null;
			}

			Parent = rec.Parent;

			rec.order1 = null;
			rec.order2 = null;

			try
			{
				// Limit mode never trades at a negative ProfitPerc.
				if (UseLimits)
					rec.AllowNegative = false;

				if (ProfitPerc < 0 && !rec.AllowNegative)
				{
					var logText = $"SEND TRADES: ABBORTED - NEGATIVE";
					Trace.WriteLine(logText);
					if (!rec.IsAuto)
						rec.Parent.UIPost(o => { rec.Parent.txtLog.AppendText("ARBITRAGE: " + logText); }, null);
					return null;
				}

				if (UseLimits || (Site[0].IsLimitOrderOnly && Action[0] == OrderAction.Buy) || (Site[1].IsLimitOrderOnly && Action[1] == OrderAction.Buy))
					// This is very important - mimic our use of QUOTE and walk through the Books The netting down process will destroy our buy trade
					// 2 MarketableLimit orders, both on Kucoin were generated - LMT Sell ETH (Net), LMT Buy BTC, I had enough BTC to buy at 10, however sell
					// was going out at just over .9 so once the net was destroyed, we attempted to buy just over 9BTC of ETH which returned 
					// Insufficient funds
					// the reason we were looking at 10BTC, is because i was on the Sell side of this trade
					rec.AllowBuyingMore = false;

				string symbol = Symbol;

				string acctInfo = "";

				// When buying more is not allowed, both quantities must be positive and both
				// accounts set, and each leg is clamped to what its account holds.
				if (!rec.AllowBuyingMore)
				{
                    if (!(rec.tradeQTY1 > 0) || !(rec.tradeQTY2 > 0) || rec.account1 == null || rec.account2 == null)
					{
						string logText = "SEND TRADES: ABORTED - NOTHING TO TRADE ";
						Trace.WriteLine(logText);
						if (!rec.IsAuto)
							rec.Parent.UIPost(o => { rec.Parent.txtLog.AppendText("ARBITRAGE: " + logText); }, null);
						return null;
					}

					CryptoBalanceResult bal = null;

					MTSymbolContract cont = new MTSymbolContract(symbol);
					// When Action[0] is Buy, qty1 is capped at 98.5% of account1's cont.Currency
					// balance divided by BuyPrice[0]; for example, 1.0 available at 0.05 gives
					// 19.7. qty2 is capped at account2's cont.Symbol balance, and qty1 then takes
					// the smaller of the two. The Sell case mirrors this with the accounts swapped
					// and SellPrice[1]. A null balance leaves that quantity as it was passed in.
					switch (Action[0])
					{
						case OrderAction.Buy:
							bal = MTTradeManager.Current.CryptoGetBalance(cont.Currency, rec.account1.AccountKey);
							if (bal != null)
							{
								rec.tradeQTY1 = (decimal)Math.Min(bal.Available * _balanceFudgeFactor / BuyPrice[0], (double)(double)rec.tradeQTY1);
								acctInfo += string.Format(" | ACCOUNT: {0} CURRENCY: {1} Amount={2} TradeQTY={3}", rec.account1.AccountKey, cont.Currency, bal.Available, rec.tradeQTY1);
							}

							bal = MTTradeManager.Current.CryptoGetBalance(cont.Symbol, rec.account2.AccountKey);
							if (bal != null)
							{
								rec.tradeQTY2 = (decimal)Math.Min(bal.Available, (double)(double)rec.tradeQTY2);
								acctInfo += string.Format(" | ACCOUNT: {0} CURRENCY: {1} Amount={2} TradeQTY={3}", rec.account2.AccountKey, cont.Symbol, bal.Available, rec.tradeQTY2);
							}

							rec.tradeQTY1 = Math.Min(rec.tradeQTY1, rec.tradeQTY2);
							break;
						case OrderAction.Sell:
							bal = MTTradeManager.Current.CryptoGetBalance(cont.Currency, rec.account2.AccountKey);
							if (bal != null)
							{
								rec.tradeQTY2 = (decimal)Math.Min(bal.Available * _balanceFudgeFactor / SellPrice[1], (double)(double)rec.tradeQTY2);
								acctInfo += string.Format(" | ACCOUNT: {0} CURRENCY: {1} Amount={2} TradeQTY={3}", rec.account2.AccountKey, cont.Currency, bal.Available, rec.tradeQTY2);
							}

							bal = MTTradeManager.Current.CryptoGetBalance(cont.Symbol, rec.account1.AccountKey);
							if (bal != null)
							{
								rec.tradeQTY1 = (decimal)Math.Min(bal.Available, (double)(double)rec.tradeQTY1);
								acctInfo += string.Format(" | ACCOUNT: {0} CURRENCY: {1} Amount={2} TradeQTY={3}", rec.account1.AccountKey, cont.Symbol, bal.Available, rec.tradeQTY1);
							}

							rec.tradeQTY2 = Math.Min(rec.tradeQTY1, rec.tradeQTY2);
							break;
					}
				}

				// A limit-only site caps both legs at its SiteLimitQty from CalcArbitrage.
				if (Site[0].IsLimitOrderOnly)
				{
					rec.tradeQTY1 = Math.Min(rec.tradeQTY1, (decimal)SiteLimitQty[0]);
					rec.tradeQTY2 = Math.Min(rec.tradeQTY2, (decimal)SiteLimitQty[0]);
				}
				if (Site[1].IsLimitOrderOnly)
				{
					rec.tradeQTY1 = Math.Min(rec.tradeQTY1, (decimal)SiteLimitQty[1]);
					rec.tradeQTY2 = Math.Min(rec.tradeQTY2, (decimal)SiteLimitQty[1]);
				}



				// For these three symbols, tradeQTY1 is truncated to 6 decimals and both legs are
				// set to that value.
				switch (symbol)
				{
					case "#ETH.BTC":
					case "#LTC.BTC":
					case "#NEO.BTC":
						rec.tradeQTY1 = MTUtil.MTTruncate(rec.tradeQTY1, 6);
						rec.tradeQTY2 = MTUtil.MTTruncate(rec.tradeQTY1, 6);
						break;
				}


				// Aborts only when both legs are below 0.0005; one larger leg lets the trade
				// proceed.
				if ( rec.tradeQTY1 < (decimal)0.0005 && rec.tradeQTY2 < (decimal)0.0005 )
				{
					string logText = "SEND TRADES: ABORTED - TOO SMALL";
					Trace.WriteLine(logText);
					if ( !rec.IsAuto )
						rec.Parent.UIPost( o => { rec.Parent.txtLog.AppendText( "ARBITRAGE: " + logText ); } , null );
					return null;
				}


				// Leg 1 is a limit order at SiteLimitPrice[0] when site 0 is limit-only or a limit
				// leg, and a market order otherwise; every order is IOC.
				if ( rec.tradeQTY1 > 0 )
				{
					var order = new Order(TradeCommandType.IOC);
					var leg = order.AddLeg();

					order.TargetAccountID = rec.account1.AccountID;
					leg.Symbol = symbol;
					leg.Action = Action[0];
					leg.TIF = OrderTimeInForce.IOC;

					if ( Site[ 0 ].IsLimitOrderOnly || DoLimit[ 0 ] )
					{
						leg.Quantity = rec.tradeQTY1;

						leg.LimitPrice = (decimal)SiteLimitPrice[0];
						leg.OrderType = OrderType.Limit;

						// On a limit-only site, a buy may go 0.1% above the price but never above
						// the other site's BuyPrice. A sell goes 2% lower, capped at the other
						// site's SellPrice. Both are truncated to 6 decimals. Example: a 0.05 buy
						// becomes 0.05005 unless BuyPrice[1] is lower.
						if (Site[0].IsLimitOrderOnly)
						{

							switch (leg.Action)
							{
								case OrderAction.Buy:
									leg.LimitPrice = MTUtil.MTTruncate(Math.Min(leg.LimitPrice * (decimal)1.001, (decimal)BuyPrice[1]), 6);
									break;

								case OrderAction.Sell:
									leg.LimitPrice = MTUtil.MTTruncate(Math.Min(leg.LimitPrice * (decimal)0.98, (decimal)SellPrice[1]), 6);
									break;
							}
						}
						// Limit legs are checked against AbortLimit before anything is sent, so a
						// price already past break-even stops the whole trade.
						if (DoLimit[0])
						{
							leg.SpInstructions |= OrderSpInstructions.LimitOnly;

							if (NeedAbortTrade(leg.Action, leg.LimitPrice))
							{
								Trace.WriteLine($"ARBITRAGE: SEND TRADES: ABORTED - Immediate Abort based on LIMIT PRICE ({leg.LimitPrice}) and ABORT Price{this.AbortLimit} ");
								if (!rec.IsAuto)
									rec.Parent.UIPost(o => { rec.Parent.txtLog.AppendText($"SEND TRADES: ABORTED - Immediate Abort based on LIMIT PRICE ({leg.LimitPrice}) and ABORT Price{this.AbortLimit} "); },
										null);
								return null;
							}
						}
					}
					else
					{
						leg.Quantity = rec.tradeQTY1;
						leg.OrderType = OrderType.Market;
					}

					rec.order1 = order;
				}

				// Leg 2 mirrors leg 1, using site 1's flags and prices and capping against site
				// 0's.
				if ( rec.tradeQTY2 > 0 )
				{
					var order = new Order(TradeCommandType.IOC);

					var leg = order.AddLeg();

					order.TargetAccountID = rec.account2.AccountID;
					leg.Symbol = symbol;
					leg.Action = Action[1];
					leg.TIF = OrderTimeInForce.IOC;
					if ( Site[ 1 ].IsLimitOrderOnly || DoLimit[ 1 ] )
					{
						leg.Quantity = rec.tradeQTY2;

						leg.LimitPrice = (decimal)SiteLimitPrice[1];
						leg.OrderType = OrderType.Limit;

						if (Site[1].IsLimitOrderOnly)
						{
							switch (leg.Action)
							{
								case OrderAction.Buy:
									leg.LimitPrice = MTUtil.MTTruncate(Math.Min(leg.LimitPrice * (decimal)1.001, (decimal)BuyPrice[0]), 6);
									break;

								case OrderAction.Sell:
									leg.LimitPrice = MTUtil.MTTruncate(Math.Min(leg.LimitPrice * (decimal)0.98, (decimal)SellPrice[0]), 6);
									break;
							}

						}
						if (DoLimit[1])
						{
							leg.SpInstructions |= OrderSpInstructions.LimitOnly;

							if (NeedAbortTrade(leg.Action, leg.LimitPrice))
							{
								Trace.WriteLine($"ARBITRAGE: SEND TRADES: ABORTED - Immediate Abort based on LIMIT PRICE ({leg.LimitPrice}) and ABORT Price{this.AbortLimit} ");
								if (!rec.IsAuto)
									rec.Parent.UIPost(o => { rec.Parent.txtLog.AppendText($"SEND TRADES: ABORTED - Immediate Abort based on LIMIT PRICE ({leg.LimitPrice}) and ABORT Price{this.AbortLimit} "); },
										null);
								return null;
							}
						}
					}
					else
					{
						leg.Quantity = rec.tradeQTY2;
						leg.OrderType = OrderType.Market;
					}

					rec.order2 = order;
				}


				if ( rec.IsAuto && rec.LogStringBuilder != null )
					rec.Parent.UIPost( o => { rec.Parent.txtLog.AppendText( rec.LogStringBuilder.ToString() ); } , null );

				// An account whose streamer has CryptoAllowArbitrage off blocks the trade; an
				// account with no streamer passes this check.
				Streamer.Streamer cs = null;
				if ( rec.order1 != null )
				{
					cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( rec.account1 ) as Streamer.Streamer;
					if ( cs != null )
					{
						if ( !cs.CryptoAllowArbitrage )
						{
							MTError.AddError( MTErrorObj.ErrorTypes.Warning , MTErrorObj.Severities.Medium , MTErrorObj.Actions.ShowToUser , "Streamer: " + cs.StreamerID + ", Account " + rec.account1.Name + " does not allow Arbitrage" , null , null , null );
							Trace.WriteLine( "ARBITRAGE: SEND TRADES: ABORTED - Streamer: " + cs.StreamerID + ", Account " + rec.account1.Name + " does not allow Arbitrage" );
							rec.Parent.UIPost( o => { rec.Parent.txtLog.AppendText( "SEND TRADES: ABORTED - Streamer: " + cs.StreamerID + ", Account " + rec.account1.Name + " does not allow Arbitrage" ); } , null );
							return null;
						}
					}
				}

				if ( rec.order2 != null )
				{
					cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( rec.account2 ) as Streamer.Streamer;
					if ( cs != null )
					{
						if ( cs.CryptoAllowArbitrage == false )
						{
							MTError.AddError( MTErrorObj.ErrorTypes.Warning , MTErrorObj.Severities.Medium , MTErrorObj.Actions.ShowToUser , "Streamer: " + cs.StreamerID + ", Account " + rec.account2.Name + " does not allow Arbitrage" , null , null , null );
							Trace.WriteLine( "ARBITRAGE: SEND TRADES: ABORTED - Streamer: " + cs.StreamerID + ", Account " + rec.account2.Name + " does not allow Arbitrage" );
							rec.Parent.UIPost( o => { rec.Parent.txtLog.AppendText( "SEND TRADES: ABORTED - Streamer: " + cs.StreamerID + ", Account " + rec.account2.Name + " does not allow Arbitrage" ); } , null );
							return null;
						}
					}
				}
				
				Trace.WriteLine( "ARBITRAGE: SEND TRADES: Proceeding - INIT BALANCES: " + acctInfo );

				// The running check is repeated under the lock, so two callers that both passed
				// the first check cannot both start a task.
				lock ( _sendTradesLock )
				{
					if ( _sendTradesTask != null )
						return null;
				_sendTradesTask = Task.Factory.StartNew(() => 
				{
					try
					{
						if ( rec.CancelToken.IsCancellationRequested )
							return;

						// Removing the handler before adding it keeps it attached only once, even
						// if an earlier run left it on.
						MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
						MTTradeManager.Current.CommandCompleted += TradeManager_CommandCompleted;

						if ( UseLimits ) _manageSendTradesLIMIT( rec );

						else _manageSendTradesMARKET( rec );
					}
					finally
					{
						// The finally block clears the task and detaches the handler whether the
						// run finishes, returns early or throws.
						lock ( _sendTradesLock ) _sendTradesTask = null;
						MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
					}
				} , CancellationToken.None , TaskCreationOptions.LongRunning , TaskScheduler.Default )
				.LogExceptions( "ArbitrageWindow.SendTrades" );
				}

				return _sendTradesTask;
			}
			catch ( Exception exception )
			{
				MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log , null , null , exception , null );
			}

			return null;
		}

		/// <summary>
		/// Needs both orders. The limit leg is moved into order1 so WaitForOrderLIMIT posts it
		/// first and hedges with order2; when site 1 is the limit leg, the accounts and orders are
		/// swapped. Balances of both accounts are requested only after a successful wait with no
		/// cancellation.
		/// </summary>
		private void _manageSendTradesLIMIT( SendTradesParams rec )
		{
			Streamer.Streamer cs = null;

			if ( rec.order1 == null || rec.order2 == null )
			{
				Trace.WriteLine( "ARBITRAGE: SEND TRADES: ABORTED - Streamer: " + cs?.StreamerID + ", Account " + rec.account1.Name + ": One of the orders is NULL" );
				rec.Parent.UIPost( o => { rec.Parent.txtLog.AppendText( "SEND TRADES: ABORTED - Streamer: " + cs?.StreamerID + ", Account " + rec.account1.Name + ": One of the orders is NULL" ); } , null );
				return;
			}

			// always place trade1 first ,  doing limit only orders
			if ( DoLimit[ 1 ] )
			{
				TradeAccount ta = rec.account1;
				Order o = rec.order1;
				rec.account1 = rec.account2;
				rec.order1 = rec.order2;
				rec.account2 = ta;
				rec.order2 = o;
			}

			PendingCommandFailed = false;
			if ( !WaitForOrderLIMIT( rec , rec.CancelToken ) ) return;

			if ( rec.CancelToken.IsCancellationRequested )
				return;

			cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( rec.account1 ) as Streamer.Streamer;
			if ( cs != null )
				cs.TradeReqBalances( rec.account1.AccountID , false );
			cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( rec.account2 ) as Streamer.Streamer;
			if ( cs != null )
				cs.TradeReqBalances( rec.account2.AccountID , false );
		}

		/// <summary>
		/// True when a buy limit is at or above AbortLimit, or a sell limit is at or below it.
		/// Example: with AbortLimit 100.201, a buy at 100.25 aborts and a buy at 100.10 continues.
		/// Other actions never abort.
		/// </summary>
		private bool NeedAbortTrade(OrderAction action, decimal limitPrice)
		{
			switch (action)
			{
				case OrderAction.Buy:
					if (limitPrice >= this.AbortLimit)
						return true;
					break;

				case OrderAction.Sell:
					if (limitPrice <= this.AbortLimit)
						return true;
					break;
			}

			return false;
		}

		/// <summary>
		/// Submits order1, then polls every 50 ms. Each time its transaction shows more filled
		/// quantity, a copy of order2 for the increase is sent on account2. While the resting order
		/// is accepted, a move of SiteLimitPrice away from it either modifies its price or, if the
		/// new price trips AbortLimit, cancels it. Returns true only when order1 reports Filled and
		/// no command failed.
		/// </summary>
		private bool WaitForOrderLIMIT( SendTradesParams rec , CancellationToken cancelToken )
		{
			bool completed = false;
			bool failed = false;
			DateTime cancelledDT = DateTime.MinValue;
			DateTime failedDT = DateTime.MinValue;
			bool cancelTrade = false;
			MTTradeTransaction trans = null;


			Order newOrder = null;
			string logText = null;

			TradeAccount acct = rec.account1;
			Order order = rec.order1;
			TradeLeg leg = rec.order1.GetLeg( -1 );

			double TrilCompleted = 0;
			int usePairIndex = 0;
			// After the swap in _manageSendTradesLIMIT, order1 is the limit leg's order, and this
			// index selects that site's figures.
			if ( DoLimit[ 1 ] ) usePairIndex = 1;

			// The transaction is looked up by order ID normally. After a modify, it is the first
			// transaction for the symbol with an OrderDT later than requiredMinOrderTime.
			string requiredOrderID = null;
			DateTime requiredMinOrderTime = DateTime.MinValue;


			try
			{
				try
				{
					Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( acct ) as Streamer.Streamer;
					if ( streamer == null )
					{
						Trace.WriteLine( $"ARBITRAGE: WaitForOrder: FAILED - NO STREAMER: account={rec.account1}" + $" ORDER: {rec.order1.GetDescription()}" );
						failed = true;
						return false;
					}

					if ( rec.CancelToken.IsCancellationRequested )
						return false;

					SubmitOrder( acct , order );

					logText = $"ARBITRAGE: WaitForOrder: STARTING for: account={rec.account1}" + $" ORDER: {rec.order1.GetDescription()}";
					Trace.WriteLine( logText );
					MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , order.TargetAccountID ) { OrderID = order.OrderID , Desc = logText } , false , false , false );

					DateTime waitSince = DateTime.UtcNow;

					List<MTTradeTransaction> trans_List = null;

					// The loop ends on a failed command, on Filled, 3 s after a failure, or 20 s
					// after a cancel was sent; fills seen within those windows are still hedged.
					while ( !PendingCommandFailed && !completed &&
							( !failed || failedDT == DateTime.MinValue || failedDT > DateTime.UtcNow.AddSeconds( -3 ) ) &&
							( cancelledDT == DateTime.MinValue || cancelledDT > DateTime.UtcNow.AddSeconds( -20 ) ) )
					{
						Thread.Sleep( 50 );

						if ( rec.CancelToken.IsCancellationRequested && string.IsNullOrWhiteSpace( rec.order1.OrderID ) )
							return false;

						if ( !string.IsNullOrWhiteSpace( rec.order1.OrderID ) )
						{
							trans_List = MTTradeManager.Current.GetTransactions( acct.AccountKey ).GetItems( 0 , true );
							if ( requiredMinOrderTime > DateTime.MinValue )
								trans = trans_List.FirstOrDefault( X => X.OrderDT > requiredMinOrderTime && X.Symbol == leg.Symbol );
							else
							{
								if ( requiredOrderID == null )
									requiredOrderID = order.OrderID;
								trans = trans_List.FirstOrDefault( X => X.OrderID == requiredOrderID );
							}

							if ( trans == null )
							{
								// No transaction seen for 20 s counts as a failure.
								if ( waitSince < DateTime.UtcNow.AddSeconds( -20 ) )
								{
									logText = $"ARBITRAGE: WaitForOrder: ABORT - cannot find a transaction for 20 sec. : account={acct}"
										+ $" OrderID={order.OrderID} ORDER: {order.GetDescription()}";
									failed = true;
									if ( failedDT == DateTime.MinValue )
										failedDT = DateTime.UtcNow;
								}
							}
							else
							{
								// Once found, the transaction's own ID is followed from then on,
								// and the 20 s clock restarts.
								requiredOrderID = trans.OrderID;
								requiredMinOrderTime = DateTime.MinValue;
								waitSince = DateTime.UtcNow;

								double trilComp = trans.FilledQTY;
								bool accepted = false;
								switch ( trans.StatusID )
								{
									case OrderStatus.Received:
									case OrderStatus.PartiallyFilled:
									case OrderStatus.DoneForDay:
									case OrderStatus.Calculated:
										accepted = true;
										// Accepted orders are rechecked against AbortLimit, which
										// CalcArbitrage keeps updating, until a cancel has been
										// sent.
										if ( cancelledDT == DateTime.MinValue )
											cancelTrade = NeedAbortTrade( leg.Action , leg.LimitPrice );
										break;

									case OrderStatus.Expired:
									case OrderStatus.Stopped:
									case OrderStatus.Rejected:
									case OrderStatus.Suspended:
									case OrderStatus.Canceled:
										if ( failedDT == DateTime.MinValue )
										{
											failedDT = DateTime.UtcNow;
											failed = true;

											MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log ,
																$"Order FAILED. Order Status={trans.StatusID}: {acct.AccountKey} => {order.GetDescription()}" , null , null , null );
											logText = $"ARBITRAGE: ORDER FAILED: Status={trans.StatusID}: {acct.AccountKey} => {order.GetDescription()}";
											Trace.WriteLine( logText );
											MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , order.TargetAccountID ) { OrderID = order.OrderID , Desc = logText } , false , false , false );
										}
										break;

									case OrderStatus.Filled:
										logText = $"ARBITRAGE: ORDER FILLED trans.FilledQTY={trans.FilledQTY} for: account={acct.AccountKey}"
											+ $" OrderID={order.OrderID} ORDER: {order.GetDescription()}, completed={completed}, failed={failed}"
											+ $" lastTrans={(trans != null ? trans.GetDescription( ) : null)}"
											+ $", trans.RemainingQTY={trans.RemainingQTY}"
											+ $" FILLS={(trans != null ? trans.GetFillDesc( ) : null)}";
	                                    Trace.WriteLine(logText);
										MTTradeManager.Current.TradeLog.AddItem(new MTTradeLogRec(acct.SiteID, order.TargetAccountID) { OrderID = order.OrderID, Desc = logText }, false, false, false);
										completed = true;

										// On Filled, the order quantity is used when it exceeds
										// the reported fill, so the hedge covers the full leg.
										if (trilComp < trans.QTY)
											trilComp = trans.QTY;
										break;
								}

								// Only the increase is hedged. Example: fills of 0.3 and then 0.5
								// send hedges of 0.3 and 0.2.
								if ( trilComp > TrilCompleted )
								{
									rec.hadTrades = true; // lets reflect that we did a trade

									double qty1 = ( trilComp - TrilCompleted );

									newOrder = new Order();
									rec.order2.CopyDef( newOrder );
									newOrder.GetLeg( -1 ).Quantity = (decimal)qty1;

									logText = $"ARBITRAGE: FILLED QTY Increased - Pending QTY={qty1}. Submitting new order for: account={acct.AccountKey}" + $" ORDER: {newOrder.GetDescription()}, completed={completed}, failed={failed} ), trans.RemainingQTY={trans.RemainingQTY}"
											+ $" FILLS={trans.GetFillDesc( )}";
									Trace.WriteLine( logText );
									MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , newOrder.TargetAccountID ) { OrderID = newOrder.OrderID , Desc = logText } , false , false , false );
									
									SubmitOrder( rec.account2 , newOrder );
									newOrder = null;
									TrilCompleted = trilComp;
								}


								bool needModify = false;

								// Reprices only an accepted, not cancelled, not fully hedged order
								// whose price differs from the latest SiteLimitPrice, and only
								// when the market moved away: higher for a buy, lower for a sell.
								if (cancelledDT == DateTime.MinValue &&
									accepted &&
									leg.LimitPrice != (decimal)SiteLimitPrice[usePairIndex] &&
									(decimal)TrilCompleted < leg.Quantity && !cancelToken.IsCancellationRequested)
								{
									bool res = false;
									switch(Action[usePairIndex])
									{
										case OrderAction.Buy:
											res = (leg.LimitPrice < (decimal)this.SiteLimitPrice[usePairIndex]);
											break;

										case OrderAction.Sell:
											res = (leg.LimitPrice > (decimal)this.SiteLimitPrice[usePairIndex]);
											break;
									}

									if (res)
									{
										cancelTrade = true;

										// If the new price would trip AbortLimit the order is
										// cancelled; otherwise a ModifyOrder2 at the new price is
										// built.
										bool needAbort = NeedAbortTrade(Action[usePairIndex], (decimal)SiteLimitPrice[usePairIndex]);
										logText = $"ARBITRAGE: NEED TO DO NEW ORDER: NeedAbortTrade={needAbort}, current Action={leg.Action}, QTY={trans.RemainingQTY}, " +
													$" Limit={leg.LimitPrice}, this.SiteLimitPrice={(decimal)SiteLimitPrice[usePairIndex]}";
										Trace.WriteLine( logText );
										MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , order.TargetAccountID ) { OrderID = order.OrderID , Desc = logText } , false , false , false );

										if (!needAbort)
										{
											cancelTrade = false;
											newOrder = new Order( TradeCommandType.ModifyOrder2 , trans , true );
											rec.order1.CopyDef( newOrder );
											newOrder.TargetAccountID = order.TargetAccountID;
											TradeLeg leg2 = newOrder.GetLeg( -1 );
											leg2.Action = Action[ usePairIndex ];
											leg2.LimitPrice = (decimal)SiteLimitPrice[ usePairIndex ];

											if ( leg2.Quantity > 0 )
											{
												needModify = true;
												// TrilCompleted restarts at 0, so the replacement
												// transaction's FilledQTY is counted from zero.
												TrilCompleted = 0;
											}
										}
									}
								}
								// A cancellation request cancels the resting order once.
								if ( cancelledDT == DateTime.MinValue && cancelToken.IsCancellationRequested )
									cancelTrade = true;


								if ( cancelTrade )
								{
									logText = $"ARBITRAGE: CANCELLING ORDER AbortLimit={this.AbortLimit} trans.FilledQTY={trans.FilledQTY} for: account={acct.AccountKey}"
											+ $" ORDER: {order.GetDescription()}, completed={completed}, failed={failed}"
											+ $" lastTrans={(trans != null ? trans.GetDescription( ) : null)}"
											+ $", trans.RemainingQTY={trans.RemainingQTY}"
											+ $" FILLS={(trans != null ? trans.GetFillDesc( ) : null)} OrderID={trans.OrderID}";
									Trace.WriteLine( logText );
									MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , order.TargetAccountID ) { OrderID = trans.OrderID , Desc = logText } , false , false , false );

									cancelTrade = false;

									// The cancel is registered in PendingCommands so its
									// completion reaches TradeManager_CommandCompleted;
									// cancelledDT starts the 20 s window.
									CancelOrder command = new CancelOrder( acct.AccountID , trans.OrderID );
									PendingCommands.Add(command, (string)null);
									streamer.TradeSendCommand( command );

									cancelledDT = DateTime.UtcNow;
								}
								else if ( needModify )
								{
									// After a modify, transactions are found by time from the old
									// transaction's OrderDT, and leg and order now refer to the
									// modified order.
									cancelledDT = DateTime.MinValue;
									needModify = false;
									requiredOrderID = null;
									requiredMinOrderTime = trans.OrderDT;


									PendingCommands.Add(newOrder, (string)null);
									streamer.TradeSendCommand( newOrder );

									logText = $"ARBITRAGE: Sending MODIFY ORDER for: account={acct.AccountKey}" + $" ORDER: {newOrder.GetDescription()}, completed={completed}, failed={failed}"
											+ $" lastTrans={(trans != null ? trans.GetDescription( ) : null)}"
											+ $", trans.RemainingQTY={trans.RemainingQTY}"
											+ $" FILLS={(trans != null ? trans.GetFillDesc( ) : null)}";
									Trace.WriteLine( logText );
									MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , newOrder.TargetAccountID ) { OrderID = newOrder.OrderID , Desc = logText } , false , false , false );

									leg = newOrder.GetLeg( -1 );

									order = newOrder;
									newOrder = null;
								}
							}
						}
					}

					logText = $"ARBITRAGE: WaitForOrder: EXITED for: account={rec.account1}" + $" ORDER: {rec.order1.GetDescription()} PendingCommandFailed={PendingCommandFailed}, completed={completed}, failed={failed}, cancelledDT={cancelledDT}";
					Trace.WriteLine( logText );
					MTTradeManager.Current.TradeLog.AddItem( new MTTradeLogRec( acct.SiteID , order.TargetAccountID ) { OrderID = trans?.OrderID ?? order.OrderID , Desc = logText } , false , false , false );
				}
				catch ( OverflowException oex )
				{
					// Casting a double to decimal throws OverflowException for NaN or out-of-range
					// values, so this log includes the current AbortLimit.
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log ,
										null , null , oex , $"this.AbortLimit={AbortLimit}" );
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log ,
										$"Order ERROR: this.AbortLimit={AbortLimit} {acct.AccountKey} => {order.GetDescription()}" ,
					oex.ToString( ) , null , null );

				}
				catch ( Exception exception )
				{
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log , null , null , exception , null );
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log , "Order ERROR: " + acct.AccountKey + " => " + order.GetDescription() , exception.ToString() , null , null );
				}

				// A failure returns false. Leaving the loop without Filled and without a failed
				// command, including after a cancel, is reported as a timeout. A failed command
				// also returns false.
				if ( failed )
					return false;

				if ( !completed && !PendingCommandFailed )
				{
					Notify( rec.account1.Parent.Name + " order TIMEOUT" , order.GetDescription() + " ORDERID=" + order.OrderID );
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log , "Order TIMED OUT: " + acct.AccountKey + " => " + order.GetDescription() + " ORDERID=" + order.OrderID , null , null , null );
					return false;
				}
				{
					if ( PendingCommandFailed )
						return false;
				}

				return true;
			}
			catch ( Exception exception )
			{
				MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log , null , null , exception , null );
			}
			finally
			{
				Trace.WriteLine( $"ARBITRAGE: WaitForOrder: FINISHED for: account={acct.AccountKey}" + $" ORDER: {order.GetDescription()}, completed={completed}, failed={failed}" + $" lastTrans={(trans != null ? trans.GetDescription( ) : null)}" );
			}

			return false;
		}

		/// <summary>
		/// Puts the buy leg first and the sell second, except that a KUCOINSNAP sell leg is moved
		/// to the front, then submits and waits on each. With waitForBuy set, the second leg is
		/// sent only after the first fills; otherwise both are sent and then waited on in turn.
		/// </summary>
		private void _manageSendTradesMARKET( SendTradesParams rec )
		{
			Streamer.Streamer cs = null;

			Order firstOrder = null;
			Order secondOrder = null;

			TradeAccount firstAccount = null;
			TradeAccount secondAccount = null;

			// A null or sell order1 goes to the second slot; order2 then takes whichever slot fits
			// its action.
			if ( rec.order1?.GetLeg( -1 )?.Action == OrderAction.Buy )
			{
				firstOrder = rec.order1;
				firstAccount = rec.account1;
			}
			else
			{
				secondOrder = rec.order1;
				secondAccount = rec.account1;
			}

			if ( rec.order2?.GetLeg( -1 )?.Action == OrderAction.Buy )
			{
				firstOrder = rec.order2;
				firstAccount = rec.account2;
			}
			else if ( rec.order2 != null )
			{
				secondOrder = rec.order2;
				secondAccount = rec.account2;
			}

			// if these have had a forceful switch in the orders, they wont match up
			if ( secondOrder != null && secondAccount.SiteID == "KUCOINSNAP" )
			{
				var tmp2 = secondAccount;
				var tmp1 = secondOrder;
				secondAccount = firstAccount;
				secondOrder = firstOrder;
				firstAccount = tmp2;
				firstOrder = tmp1;
			}


			PendingCommandFailed = false;
			if ( firstOrder != null )
			{
				rec.hadTrades = true;
				SubmitOrder( firstAccount , firstOrder );
				// If the first leg does not fill in time, the method returns and the second leg is
				// never sent.
				if ( rec.waitForBuy && !WaitForOrderMARKET( firstAccount , firstOrder , rec.waitSec ) ) return;
			}

			if ( secondOrder != null )
			{
				rec.hadTrades = true;
				SubmitOrder( secondAccount , secondOrder );

				if ( firstOrder != null )
				{
					cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( firstAccount ) as Streamer.Streamer;
					if ( cs != null )
						cs.TradeReqBalances( firstAccount.AccountID , false );
				}

				DateTime t1 = DateTime.UtcNow;

				if ( !rec.waitForBuy )
				{
					if ( firstOrder != null ) WaitForOrderMARKET( firstAccount , firstOrder , rec.waitSec );
				}

				DateTime t2 = DateTime.UtcNow;
				// Time spent waiting on the first leg, in ms (ticks / 10000), is taken off the
				// budget, with a floor of 3. Example: waitSec 5000 with 1200 ms spent leaves 3800
				// for the second leg.
				rec.waitSec = (long)Math.Max( 3 , rec.waitSec - ( t2.Ticks - t1.Ticks ) / 10000 );
				WaitForOrderMARKET( secondAccount , secondOrder , rec.waitSec );

				cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( secondAccount ) as Streamer.Streamer;
				if ( cs != null )
					cs.TradeReqBalances( secondAccount.AccountID , false );
			}
			else if ( firstOrder != null )
			{
				cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( firstAccount ) as Streamer.Streamer;
				if ( cs != null )
					cs.TradeReqBalances( firstAccount.AccountID , false );
			}
		}

		/// <summary>
		/// Polls every 50 ms until the order's transaction shows Filled, a failure status, a failed
		/// command or the timeout. Transactions are requested once, after a third of the timeout;
		/// for example, after 3000 ms of a 9000 ms wait.
		/// </summary>
		private bool WaitForOrderMARKET( TradeAccount account , Order order , long timeoutMilliseconds )
		{
			bool completed = false;
			bool failed = false;
			MTTradeTransaction trans = null;

			bool requestedTransactions = false;

			try
			{
				Trace.WriteLine( $"ARBITRAGE: WaitForOrder: STARTING for: account={account.AccountKey}" + $" ORDER: {order.GetDescription()}" );

				try
				{
					Streamer.Streamer cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( account ) as Streamer.Streamer;

					DateTime waitUntil = DateTime.UtcNow.AddTicks( timeoutMilliseconds * 10000 );
					DateTime requestAfter = DateTime.UtcNow.AddTicks( timeoutMilliseconds * 10000 / 3 );

					
					while ( !PendingCommandFailed && ( !completed && !failed ) && DateTime.UtcNow < waitUntil )
					{
						Thread.Sleep( 50 );

						if ( DateTime.UtcNow > requestAfter && !requestedTransactions )
						{
							requestedTransactions = true;
							cs?.TradeReqTransactions( account.AccountID, false );
						}

						// No transaction can be matched until the order has an ID, so the loop
						// keeps waiting.
						if ( !string.IsNullOrWhiteSpace( order.OrderID ) )
						{
							List<MTTradeTransaction> list = MTTradeManager.Current.GetTransactions( account.AccountKey ).GetItems( 0 , true );
							trans = list.FirstOrDefault( X => X.OrderID == order.OrderID );

							if ( trans == null )
								continue;
							else
							{
								switch ( trans.StatusID )
								{
									case OrderStatus.Received:
									case OrderStatus.PartiallyFilled:
									case OrderStatus.DoneForDay:
									case OrderStatus.Calculated:
										continue;

									case OrderStatus.Expired:
									case OrderStatus.Stopped:
									case OrderStatus.Rejected:
									case OrderStatus.Suspended:
									case OrderStatus.Canceled:
										failed = true;
										MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log ,
															$"Order FAILED. Order Status={trans.StatusID}: {account.AccountKey} => {order.GetDescription()}" , null , null , null );
										continue;

									case OrderStatus.Filled:
										completed = true;
										break;
								}
							}
						}
					}
				}
				catch ( Exception exception )
				{
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log , null , null , exception , null );
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log , "Order ERROR: " + account.AccountKey + " => " + order.GetDescription() , exception.ToString() , null , null );
				}

				if ( failed )
					return false;

				if ( !completed && !PendingCommandFailed )
				{
					Notify( account.Parent.Name + " order TIMEOUT" , order.GetDescription() + " ORDERID=" + order.OrderID );
					MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.Medium , MTErrorObj.Actions.Log , "Order TIMED OUT: " + account.AccountKey + " => " + order.GetDescription() + " ORDERID=" + order.OrderID , null , null , null );
					return false;
				}
				{
					if ( PendingCommandFailed )
						return false;
				}

				return true;
			}
			catch ( Exception exception )
			{
				MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.Log , null , null , exception , null );
			}
			finally
			{
				Trace.WriteLine( $"ARBITRAGE: WaitForOrder: FINISHED for: account={account.AccountKey}" + $" ORDER: {order.GetDescription()}, completed={completed}, failed={failed}" + $" lastTrans={(trans != null ? trans.GetDescription( ) : null)}" );
			}

			return false;
		}

		/// <summary>
		/// Sets the target account and adds the order to PendingCommands before sending it, so its
		/// completion is recognised. With no streamer, nothing is sent. Exceptions are shown to the
		/// user rather than rethrown.
		/// </summary>
		private void SubmitOrder( TradeAccount account , Order order )
		{
			try
			{
				Trace.WriteLine( "ARBITRAGE: SubmitOrder: STARTING NEW ORDER: account=" + account.AccountKey + " ORDER: " + order.GetDescription() );
				Streamer.Streamer cs = MTSettings.CurrentApp.StreamSys.GetTradeStreamer( account ) as Streamer.Streamer;
				if ( cs != null )
				{
					order.TargetAccountID = account.AccountID;


					PendingCommands.Add(order, (string)null);
					cs.TradeSendCommand( order );
				}

			}
			catch ( Exception exception )
			{
				MTError.AddError( MTErrorObj.ErrorTypes.Error , MTErrorObj.Severities.High , MTErrorObj.Actions.ShowToUser , null , null , exception , null );

			}
			finally
			{

				Trace.WriteLine( "ARBITRAGE: SubmitOrder: FINISHED NEW ORDER: account=" + account.AccountKey + " ORDER: " + order.GetDescription() + " OrderID=" + order.OrderID );
			}
		}

		private void Notify( string title , string content )
		{
			// i can only do this reentrantly because we are queing to another thread, please dont change
			MTDelayedAction.DelayedAction( 100 , new Action( ( ) =>
			{
				// The notification stays 60 s and hides over 400 ms.
				int delay = 60000;
				TBNotifyEventGeneral evt = new TBNotifyEventGeneral()
				{
					NotifyTitle = title ,
					NotifyContent = content ,
					DelayStaying = delay ,
					DelayHiding = 400
				};
				MTSettings.CurrentApp.NotifyManager.AddEvent( evt );
			} ) , "ARBITRAGE: Notify" , default , false );
		}

		/// <summary>
		/// Reacts only to unhandled completions of commands in PendingCommands. Cancel and
		/// status-request completions are written to debug output only at logging level 1. Their
		/// failures are ignored. Other failures are marked handled and shown in a dialog posted to
		/// Parent, and an Error type also sets PendingCommandFailed.
		/// </summary>
		private void TradeManager_CommandCompleted( object sender , TradeCmdNotifyEventArgs args )
		{
			if ( args == null || args.Handled ) return;

			var cmd = args.Command;
			if ( cmd == null || !PendingCommands.Contains( cmd.CommandID ) )
				return;

			if ( MTLogging.Level( 1 ) ||
				 ( cmd.CommandType != TradeCommandType.CancelOrder &&
				 cmd.CommandType != TradeCommandType.ReqTransactions &&
				 cmd.CommandType != TradeCommandType.OrderMassStatusRequest ) )
			{
				string text = Serializer.Serialize( cmd , true );
				text = $"ARBITRAGE: TRADE COMMAND COMPLETED: cmd.Success={args.IsSuccess}, cmd.ErrorDisplay={args.EventText} \r\n{text}\r\n\r\n";
				System.Diagnostics.Debug.WriteLine( text );
			}
			if ( !args.IsSuccess )
			{
				string desc = null;

				switch ( cmd.CommandType )
				{
					case TradeCommandType.MarketOrder:
					case TradeCommandType.IOC:
					case TradeCommandType.ModifyOrder:
						desc = cmd.GetDescription();

						break;

					case TradeCommandType.ReqTransactions:
					case TradeCommandType.OrderMassStatusRequest:
					case TradeCommandType.CancelOrder:
						return;
				}

				args.Handled = true;

				Parent.UIPost( a =>
				{
					string kind = null;
					var iconKind = PRIRONOR.TaskDialog.eSysIcons.None;
					switch ( args.EventType )
					{
						case MTErrorObj.ErrorTypes.Note:
							kind = "NOTE";
							break;

						case MTErrorObj.ErrorTypes.Info:
							kind = "Info";
							break;

						case MTErrorObj.ErrorTypes.Warning:
							kind = "Warning";
							iconKind = PRIRONOR.TaskDialog.eSysIcons.Warning;
							break;

						case MTErrorObj.ErrorTypes.Error:
							iconKind = PRIRONOR.TaskDialog.eSysIcons.Error;
							kind = "Problem";
							// This is set inside the UI post, so the wait loop sees it only after
							// the UI thread has run this callback.
							PendingCommandFailed = true;
							break;
					}

					DialogResult ret = TaskDialog.TaskDialog.ShowTaskDialogBox( Parent ,
						 kind + " - " + cmd.GetCommandActionDesc() + " with " + MTSettings.CurrentApp.GetSiteShortName( args.StreamerID ) ,
						 args.EventText , desc , null , null , null , null , null ,
						 TaskDialog.eTaskDialogButtons.OK , iconKind , iconKind , 1 , null );
				} , null );
			}
		}


	}
}
