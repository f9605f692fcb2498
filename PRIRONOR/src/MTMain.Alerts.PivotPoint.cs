/*
 * Raises alerts when a symbol's price crosses one of a set of pivot levels computed from the
 * previous session's high, low, open and close. ArmAlert seeds a per-symbol cache entry holding
 * only the current price. QuoteChanged then decides from the tick timestamp and the cached session
 * boundaries whether the levels must be rebuilt. A rebuild runs a two-day, ten-minute candle chart
 * calculation, takes a baseline price from recent ticks and derives the levels for the configured
 * pivot style. Each quote is then compared against every level to detect up or down crossings, and
 * the updated entry is written back to the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRONOR.Config;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// This handles returning TRUE and FALSE for pivot point cross up and down alerts.
	/// </summary>
	internal class MTAlertHandlerPivotPoint: MTAlertHandler
	{
		/// <summary>
		/// Set by the constructor when the definition is not an MTAlertPivotPoints; ClearCache,
		/// ArmAlert and QuoteChanged then do nothing.
		/// </summary>
		private bool ignoreThisAlert = false;

		/// <summary>
		/// Per-symbol state keyed by symbol. PerSymbol is a struct, so a value read out is a copy,
		/// and every change has to be written back with AddIfNotExistsElseUpdate or
		/// UpdateValueIfKeyExists.
		/// </summary>
		private TDictionary<string, PerSymbol> Cache = new TDictionary<string, PerSymbol>();
		/// <summary>
		/// Level labels rebuilt on every recalculation, in the same order as PerSymbol.Points, so
		/// Points[i] and PointNames[i] describe the same level. The list is held per handler, not
		/// per symbol.
		/// </summary>
		public List<string> PointNames;

		/// <summary>
		/// Struct which contains the information we need to store for each symbol
		/// </summary>
		private struct PerSymbol
		{
			/// <summary>
			/// Price from the previous evaluation, the baseline for crossing tests; 0 means no
			/// baseline, and no alert can fire.
			/// </summary>
			public double PrevPrice;
			/// <summary>
			/// Timestamp ticks of the previous evaluated quote, used to detect stepping over
			/// session boundaries.
			/// </summary>
			public long PrevDT;
			/// <summary>
			/// Computed levels: null means not yet computed, an empty array means none could be
			/// computed.
			/// </summary>
			public double[] Points;
			/// <summary>
			/// Earliest time a rebuild is due; zero ticks marks an entry that has never been
			/// rebuilt.
			/// </summary>
			public DateTime NextRecalcTime;
			/// <summary>
			/// Last session offset from the most recent rebuild; its boundaries drive the
			/// recalculation paths.
			/// </summary>
			public TimeOffset LastOffset;
            /// <summary>
            /// Tick count seen on the previous quote, used to skip quotes that bring no new tick.
            /// </summary>
            public int LastCheckedNumTicks;

			/// <summary>
			/// Seed entry made by ArmAlert: a price only, with a zero NextRecalcTime, so the first
			/// quote takes path 7 and forces a rebuild.
			/// </summary>
			public PerSymbol(double _price)
			{
				PrevPrice = _price;
				Points = null;
				NextRecalcTime = new DateTime(0L);
				PrevDT = 0L;
				LastOffset = new TimeOffset();
                LastCheckedNumTicks = 0;
			}

			public PerSymbol(long _dt, double _price, List<double> _points, DateTime _next, TimeOffset _offset)
			{
				PrevDT = _dt;
				PrevPrice = _price;
				Points = _points.ToArray();
				NextRecalcTime = _next;
				LastOffset = _offset;
                LastCheckedNumTicks = 0;
			}
		}

		/// <summary>
		/// Initializes the instance and sets the required fields
		/// </summary>
		/// <param name="newManager">The MTAlertManager that owns this handler.</param>
		/// <param name="newAlertDef">The MTAlertBase structure that contains the alert definition.</param>
		public MTAlertHandlerPivotPoint(MTAlertManager newManager, MTAlertBase newAlertDef) 
            : base(newManager, newAlertDef)
		{
			DoAsyncUpdates = true;

			// QuoteChanged casts AlertDef to MTAlertPivotPoints for the level settings, so any
			// other definition type is logged and disables this handler.
			if (!(newAlertDef is MTAlertPivotPoints))
			{
				string sAlertInfo = string.Format("Alert Info: ID={0}, internalSymbols={1}, AlertType={2}, AlertCategory={3}",
												  newAlertDef.ID, newAlertDef.internalSymbols, newAlertDef.AlertType, newAlertDef.AlertCategory);
				string sError = string.Format("Alert type ({0}) is incorrect. Should be MTAlertPivotPoints. AlertDesc={1}", 
					newAlertDef.GetType(), sAlertInfo);

                Trace.WriteLine("MTAlertHandlerPivotPoint CONSTRUCTOR ERROR: " + sError, "~ERR~");
				ignoreThisAlert = true;
			}
			else
			{
				if (newAlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
					ArmAlert(newAlertDef.GetSymbols());
			}
		}

		public override void ClearCache(string key)
		{
			if (ignoreThisAlert)
				return;
			string sKey = key;
			Cache.Remove(sKey);
		}

		/// <summary>
		/// Seeds or resets the entry for the symbol with the current action price. Any earlier
		/// levels are discarded, so the next quote rebuilds them.
		/// </summary>
		public override void ArmAlert(string key)
		{
			if (ignoreThisAlert)
				return;
			string sKey = key;
			base.ArmAlert(key);

			if (!String.IsNullOrWhiteSpace(sKey))
			{
				SymbolData sData = MTSettings.CurrentApp.SDATA.FindSymbolItem(sKey, true);

				if (sData != null)
				{
					double currentPerHour = this.ActionPrice(sData);
					Cache.AddIfNotExistsElseUpdate(sKey, new PerSymbol(currentPerHour));
				}
			}
		}

		/// <summary>
        /// <para>Called when there is a quote revived for the selected symbol.
        /// This is where we evaluate whether to perform the alert.</para>
		/// </summary>
		/// <param name="dataSource">The SymbolData instance for which the update has taken place</param>
		/// <param name="e">The SymbolDataEventArgs instance that has the details about the quote update.</param>
		/// <param name="callType">An enumeration that indiceates whether this is a manual or timer-based update.</param>
		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
            // ps stays at its default (null Points, zero times) when the symbol has no entry.
            if (ignoreThisAlert || !CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

            PerSymbol ps;
			Cache.TryGetValue(dataSource.Symbol, out ps);

			// With no ticks, the tick counter is reset so the next real tick is not mistaken for
			// one already checked.
			if (dataSource.NumTicks < 1)
			{
                ps.LastCheckedNumTicks = 0;
				Cache.UpdateValueIfKeyExists(dataSource.Symbol, ps);
				return AlertUpdateResponse.Handled;
			}

			// iPath records why a rebuild is needed: 6 no cache entry, 7 never rebuilt, 5 a
			// non-quote change, 1 past the session end and due, 2 entering the session's start, 3
			// crossing the session start, 4 crossing the session end. Zero means the cached levels
			// are reused.
			int iPath = 0;
            long tsThis = dataSource.TimeStamp.Ticks;

            if (!Cache.TryGetValue(dataSource.Symbol, out ps))
				iPath = 6;
			else if (ps.NextRecalcTime.Ticks == 0)
				iPath = 7;
			else if (e.ChangeType != SymbolDataChangeType.Quote)
				iPath = 5;
			else
			{
                // An unchanged tick count means this quote adds nothing since the last check.
                if (ps.LastCheckedNumTicks == dataSource.NumTicks)
				    return AlertUpdateResponse.Handled;

            	//BEGIN TRAPS FOR LIKELY PATHS THAT WILL REQUIRE A RECALC
                if (tsThis > ps.LastOffset.OrigTo)
				{
					// Path 1 fires only once the timestamp passes both the last offset's end and
					// the scheduled time; the extra tick of slack lets a quote stamped one tick
					// early still qualify.
					if (tsThis >= ps.NextRecalcTime.Ticks - 1L)
					{
						iPath = 1;
	
						if (MTLogging.Level(10))
						{
							Trace.WriteLine(
                                $"MTAlertHandlerPivotPoint recalc reason 1 for ID:{AlertID} symbol {dataSource.Symbol}. LastDT={new DateTime(tsThis)} LastOffset={ps.LastOffset.ForShow}", "~INF~");
						}
					}
				}
                else if (ps.PrevDT < ps.LastOffset.OrigFrom && tsThis >= ps.LastOffset.OrigFrom)
					iPath = 2;
				else if (ps.PrevDT < ps.LastOffset.OrigSessionStart && (tsThis >= ps.LastOffset.OrigSessionStart))
					iPath = 3;
				else if (ps.PrevDT <= ps.LastOffset.OrigSessionEnd && (tsThis > ps.LastOffset.OrigSessionEnd))
					iPath = 4;
				//END TRAPS
			}

			double currentPerHour = this.ActionPrice(dataSource);
			
			// A manual call that would need a rebuild returns a request for a full recalculation
			// instead. Nothing in the cache changes, so the heavy chart work is not done here.
			if (callType == AlertUpdateResponse.Manual && (iPath > 0 || ps.Points == null))
			{
				return AlertUpdateResponse.QueueFullRecalcWAlerts;
			}

			// Stored before any rebuild so the next quote's duplicate and boundary checks see this
			// tick. A rebuild overwrites PrevDT from history.
			ps.LastCheckedNumTicks = dataSource.NumTicks;
            ps.PrevDT = tsThis;

            if (iPath > 0 || ps.Points == null)
			{
				long llStart = DateTime.UtcNow.Ticks;
				#region New Calculation code for Alert Screener
				// Temporary chart used only to get per-session offsets (high, low, open, close and
				// time bounds) over two days of ten-minute candles with breaks ignored.
				var cdo = new ChartDataObject("PIVTALERT", dataSource);
				try
				{
					cdo.TimeframeID = dataSource.TimeFrameID;
					if (string.IsNullOrEmpty(cdo.TimeframeID))
						return AlertUpdateResponse.Handled;

					cdo.NeedsBidAsk = false;
					cdo.NumDays = 2;
					cdo.ChartType = MTChartType.Candlestick;
					cdo.CandleSize = TimeSpan.TicksPerMinute * 10L;
					cdo.ShowExtendedHours = ChartExtendedHoursDisplay.Automatic;
					cdo.ForceIgnoreBreaks = true;
	
					cdo.FullRecalc();
	
					TimeOffset[] Offsets = cdo.Offsets;
	
					// The last offset is the current session; its bounds feed the path checks on
					// later quotes.
					if (Offsets.Length > 0)
						ps.LastOffset = Offsets[Offsets.Length - 1];
                    ps.NextRecalcTime = new DateTime(cdo.NextFullRecalcTimeStamp);
                    // Baseline reset so that, if no suitable recent tick is found, PrevPrice stays
                    // 0 and the guard below leaves the symbol with no levels.
                    ps.PrevDT = 0L;
					ps.PrevPrice = 0.0;
	
					VirtualTicks dataView = new VirtualTicks(cdo.Symbol, SData.Current.TicksPerPage, noLocks: true);
	
					cdo.Symbol.SymbolLock.EnterReadLock();
	
					try
					{
						if (Offsets.Length > 0)
						{
							int iCurrentOffset = Offsets.Length - 1;
							// Starts at Count-2, skipping the newest tick, and stops at the first
							// tick that is not filtered or deleted. Only that tick is considered,
							// and it becomes the baseline only if it lies in the current session.
							for (int i = dataView.Count - 2; i >= 0; i--)
							{
								if (dataView[i].IsFilteredOrDeleted)
									continue;
	
								long llTickTime = dataView[i].QuoteTimeTicks;
	
								// Steps back through the offsets until the tick's time falls at or
								// after an offset's start; offset 0 is the floor.
								while (iCurrentOffset > 0 && llTickTime < Offsets[iCurrentOffset].OrigFrom)
									iCurrentOffset--;

                                if (iCurrentOffset == Offsets.Length - 1)
                                {
                                    // With no price-source flag set, the default is the last trade
                                    // constrained by the spread.
                                    MTAlertFlags sel = AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK;
                                    if (sel == MTAlertFlags.None)
                                        sel |= MTAlertFlags.BasedOnLASTInsideSpread;

                                    switch (sel)
                                    {
                                        case MTAlertFlags.BasedOnBID:
                                            ps.PrevPrice = dataView[i].Bid;
                                            break;
                                        case MTAlertFlags.BasedOnASK:
                                            ps.PrevPrice = dataView[i].Ask;
                                            break;
                                        case MTAlertFlags.BasedOnLAST:
                                            ps.PrevPrice = dataView[i].Price;
                                            break;
                                        case MTAlertFlags.BasedOnLASTInsideSpread:
                                            // Last trade clamped to the spread. When the ask is
                                            // nonzero, the min against the ask replaces the max
                                            // against the bid: bid 99.9, ask 100.1, price 100.3
                                            // gives 100.1. With ask 0, bid 99.9 and price 99.5
                                            // give 99.9.
                                            ps.PrevPrice = Math.Max(dataView[i].Bid, dataView[i].Price);
                                            if (dataView[i].Ask != 0.0F)
                                                ps.PrevPrice = Math.Min(dataView[i].Ask, dataView[i].Price);
                                            break;
                                    }
                                
                                    ps.PrevDT = dataView[i].QuoteTimeTicks;
                                }

                                break;
							}


						}
					}
					finally
					{
						cdo.Symbol.SymbolLock.ExitReadLock();
					}
	
					long llDone = DateTime.UtcNow.Ticks - llStart;
					if (MTLogging.Level(10))
					{
						Trace.WriteLine(
                           $"MTAlertHandlerPivotPoint recalc FINISHED in {llDone / TimeSpan.TicksPerMillisecond} ms. Reason {iPath} for ID:{AlertID} symbol {dataSource.Symbol}. LastDT={new DateTime(tsThis)}", 
                           "~INF~");
					}
	
					// Index of the previous session's offset, the source of the high, low, open
					// and close. Fewer than two offsets leaves no previous session.
					int iPPts = (int)Offsets.Length - 2;

					// Each of these three guards stores an empty Points array, so no alert fires,
					// and keeps the new NextRecalcTime and LastOffset, so a rebuild recurs only
					// when a path triggers.
					if (iPPts < 0)
					{
						ps.Points = new double[0];
						Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, ps);
						return AlertUpdateResponse.Handled;
					}

                    if (ps.PrevPrice == 0.0)
					{
						ps.Points = new double[0];
						Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, ps);
						return AlertUpdateResponse.Handled;
					}

					if (Offsets[iPPts].StartCandle == -1)
					{
						ps.Points = new double[0];
						Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, ps);
						return AlertUpdateResponse.Handled;
					}
	
					// Calculate pivot points
					var iRet = 0.0;
				    // The cast always succeeds here, since the constructor sets ignoreThisAlert
				    // for any other type.
				    var alertDef = AlertDef as MTAlertPivotPoints;
					var listPivotPoints = new List<double>();
					PointNames = new List<string>();

					if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_PivotPoints)
					{
						// Classic levels. With H=110, L=90 and C=100 the pivot is 100,
						// R1=2*100-90=110, S1=2*100-110=90, R2=100+20=120 and S2=100-20=80.
						iRet = (Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + Offsets[iPPts].DayClose) / 3.0;

						if (alertDef.Point_Pivot)
							listPivotPoints.Add(iRet);
						if (alertDef.Point_R1)
							listPivotPoints.Add(2 * iRet - Offsets[iPPts].DayLow);
						if (alertDef.Point_R2)
							listPivotPoints.Add((iRet + Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));
						if (alertDef.Point_R3)
							listPivotPoints.Add((2 * iRet + Offsets[iPPts].DayHigh - (2 * Offsets[iPPts].DayLow)));
						if (alertDef.Point_R4)
							listPivotPoints.Add((3 * iRet + Offsets[iPPts].DayHigh - (3 * Offsets[iPPts].DayLow)));
						if (alertDef.Point_TC)
							listPivotPoints.Add((Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow) / 2);
						if (alertDef.Point_BC)
							listPivotPoints.Add((2 * iRet) - ((Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow) / 2));
						if (alertDef.Point_S1)
							listPivotPoints.Add((2 * iRet) - Offsets[iPPts].DayHigh);
						if (alertDef.Point_S2)
							listPivotPoints.Add((iRet + Offsets[iPPts].DayLow - Offsets[iPPts].DayHigh));
						if (alertDef.Point_S3)
							listPivotPoints.Add((2 * iRet + Offsets[iPPts].DayLow - 2 * Offsets[iPPts].DayHigh));
						if (alertDef.Point_S4)
							listPivotPoints.Add((3 * iRet + Offsets[iPPts].DayLow - 3 * Offsets[iPPts].DayHigh));

						// Names are added in the same order as the values above; this order must
						// stay aligned, because alerts tag each level by its index.
						if (alertDef.Point_Pivot)
							PointNames.Add("Pivot");
						if (alertDef.Point_R1)
							PointNames.Add("Res 1");
						if (alertDef.Point_R2)
							PointNames.Add("Res 2");
						if (alertDef.Point_R3)
							PointNames.Add("Res 3");
						if (alertDef.Point_R4)
							PointNames.Add("Res 4");
						if (alertDef.Point_TC)
							PointNames.Add("TC");
						if (alertDef.Point_BC)
							PointNames.Add("BC");
						if (alertDef.Point_S1)
							PointNames.Add("Sub 1");
						if (alertDef.Point_S2)
							PointNames.Add("Sub 2");
						if (alertDef.Point_S3)
							PointNames.Add("Sub 3");
						if (alertDef.Point_S4)
							PointNames.Add("Sub 4");
					}
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots)
					{
						iRet = (Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + Offsets[iPPts].DayClose) / 3.0;

						if (alertDef.Point_Pivot)
							listPivotPoints.Add(iRet);
						if (alertDef.Point_H3)
							listPivotPoints.Add((Offsets[iPPts].DayClose + ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 1.1 / 4)));
						if (alertDef.Point_H4)
							listPivotPoints.Add((Offsets[iPPts].DayClose + ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 1.1 / 2)));
						if (alertDef.Point_L3)
							listPivotPoints.Add((Offsets[iPPts].DayClose - ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 1.1 / 4)));
						if (alertDef.Point_L4)
							listPivotPoints.Add((Offsets[iPPts].DayClose - ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 1.1 / 2)));

						if (alertDef.Point_Pivot)
							PointNames.Add("Pivot");
						if (alertDef.Point_H3)
							PointNames.Add("H3");
						if (alertDef.Point_H4)
							PointNames.Add("H4");
						if (alertDef.Point_L3)
							PointNames.Add("L3");
						if (alertDef.Point_L4)
							PointNames.Add("L4");
					}
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots)
					{
						double iDeMarks = 0.0;
						// The DeMark sum depends on how the close compares with the open. Within
						// close/1,000,000 the two count as equal. With H=110, L=90, O=95 and C=100
						// (close above open), X=220+90+100=410, High=205-90=115 and
						// Low=205-110=95.
						if (Math.Abs(Offsets[iPPts].DayClose - Offsets[iPPts].DayOpen) < (Offsets[iPPts].DayClose / 1000000.0))
							iDeMarks = Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + (Offsets[iPPts].DayClose * 2);
						else if (Offsets[iPPts].DayClose < Offsets[iPPts].DayOpen)
							iDeMarks = Offsets[iPPts].DayHigh + (Offsets[iPPts].DayLow * 2) + Offsets[iPPts].DayClose;
						else
							iDeMarks = (Offsets[iPPts].DayHigh * 2) + Offsets[iPPts].DayLow + Offsets[iPPts].DayClose;

						if (alertDef.Point_High)
							listPivotPoints.Add(iDeMarks / 2 - Offsets[iPPts].DayLow);
						if (alertDef.Point_Low)
							listPivotPoints.Add(iDeMarks / 2 - Offsets[iPPts].DayHigh);

						if (alertDef.Point_High)
							PointNames.Add("High");
						if (alertDef.Point_Low)
							PointNames.Add("Low");
					}
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots)
					{
						iRet = (Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + Offsets[iPPts].DayClose) / 3.0;

						if (alertDef.Point_Pivot)
							listPivotPoints.Add(iRet);
						if (alertDef.Point_R1)
							listPivotPoints.Add(iRet + ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 0.382));
						if (alertDef.Point_R2)
							listPivotPoints.Add(iRet + ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 0.618));
						if (alertDef.Point_R3)
							listPivotPoints.Add(iRet + (Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));
						if (alertDef.Point_S1)
							listPivotPoints.Add(iRet - ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 0.382));
						if (alertDef.Point_S2)
							listPivotPoints.Add(iRet - ((Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow) * 0.618));
						if (alertDef.Point_S3)
							listPivotPoints.Add(iRet - (Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));

						if (alertDef.Point_Pivot)
							PointNames.Add("Pivot");
						if (alertDef.Point_R1)
							PointNames.Add("Res 1");
						if (alertDef.Point_R2)
							PointNames.Add("Res 2");
						if (alertDef.Point_R3)
							PointNames.Add("Res 3");
						if (alertDef.Point_S1)
							PointNames.Add("Sub 1");
						if (alertDef.Point_S2)
							PointNames.Add("Sub 2");
						if (alertDef.Point_S3)
							PointNames.Add("Sub 3");
					}
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots)
					{
						// The pivot uses the current session's open, Offsets[iPPts+1], which is
						// the last offset, weighted twice. With H=110, L=90 and open 104, the
						// pivot is (200+208)/4=102.
						iRet = (Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + Offsets[iPPts + 1].DayOpen * 2) / 4;

						if (alertDef.Point_Pivot)
							listPivotPoints.Add(iRet);
						if (alertDef.Point_R1)
							listPivotPoints.Add(2 * iRet - Offsets[iPPts].DayLow);
						if (alertDef.Point_R2)
							listPivotPoints.Add(iRet + Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow);
						if (alertDef.Point_R3)
							listPivotPoints.Add(2 * iRet + Offsets[iPPts].DayHigh - 2 * Offsets[iPPts].DayLow);
						if (alertDef.Point_R4)
							listPivotPoints.Add(Offsets[iPPts].DayHigh + 2 * (iRet - Offsets[iPPts].DayLow) +
												(Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));
						if (alertDef.Point_S1)
							listPivotPoints.Add(2 * iRet - Offsets[iPPts].DayHigh);
						if (alertDef.Point_S2)
							listPivotPoints.Add(iRet - (Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));
						if (alertDef.Point_S3)
							listPivotPoints.Add(2 * iRet + Offsets[iPPts].DayLow - 2 * Offsets[iPPts].DayHigh);
						if (alertDef.Point_S4)
							listPivotPoints.Add(Offsets[iPPts].DayLow - 2 * (Offsets[iPPts].DayHigh - iRet) - (Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow));

						if (alertDef.Point_Pivot)
							PointNames.Add("Pivot");
						if (alertDef.Point_R1)
							PointNames.Add("Res 1");
						if (alertDef.Point_R2)
							PointNames.Add("Res 2");
						if (alertDef.Point_R3)
							PointNames.Add("Res 3");
						if (alertDef.Point_R4)
							PointNames.Add("Res 4");
						if (alertDef.Point_S1)
							PointNames.Add("Sub 1");
						if (alertDef.Point_S2)
							PointNames.Add("Sub 2");
						if (alertDef.Point_S3)
							PointNames.Add("Sub 3");
						if (alertDef.Point_S4)
							PointNames.Add("Sub 4");
					}
					else if (alertDef.PPType == MTAlertPivotPoints.PivotFlags.Type_MyPivots)
					{
						iRet = (Offsets[iPPts].DayHigh + Offsets[iPPts].DayLow + Offsets[iPPts + 1].DayOpen * 2) / 4;

						// Beyond the first levels, each further resistance or support adds or
						// subtracts one more whole range from the pivot.
						var diff = Offsets[iPPts].DayHigh - Offsets[iPPts].DayLow;

						if (alertDef.Point_Pivot)
							listPivotPoints.Add(iRet);
						if (alertDef.Point_R1)
							listPivotPoints.Add(2 * iRet - Offsets[iPPts].DayLow);
						if (alertDef.Point_R2)
							listPivotPoints.Add(iRet + diff);
						if (alertDef.Point_R3)
							listPivotPoints.Add(iRet + 2*diff);
						if (alertDef.Point_R4)
							listPivotPoints.Add(iRet + 3*diff);
						if (alertDef.Point_S1)
							listPivotPoints.Add(2 * iRet - Offsets[iPPts].DayHigh);
						if (alertDef.Point_S2)
							listPivotPoints.Add(iRet - diff);
						if (alertDef.Point_S3)
							listPivotPoints.Add(iRet - 2*diff);
						if (alertDef.Point_S4)
							listPivotPoints.Add(iRet - 3*diff);

						if (alertDef.Point_Pivot)
							PointNames.Add("Pivot");
						if (alertDef.Point_R1)
							PointNames.Add("Res 1");
						if (alertDef.Point_R2)
							PointNames.Add("Res 2");
						if (alertDef.Point_R3)
							PointNames.Add("Res 3");
						if (alertDef.Point_R4)
							PointNames.Add("Res 4");
						if (alertDef.Point_S1)
							PointNames.Add("Sub 1");
						if (alertDef.Point_S2)
							PointNames.Add("Sub 2");
						if (alertDef.Point_S3)
							PointNames.Add("Sub 3");
						if (alertDef.Point_S4)
							PointNames.Add("Sub 4");
					}
					
                    ps.Points = listPivotPoints.ToArray();
				}
				finally
				{
					// Kill and Dispose run on every exit from the rebuild, including the early
					// returns.
					if (cdo != null)
					{
						cdo.Kill();
						cdo.Dispose();
					}
				}
				#endregion
			}

			// Crossings are tested only for quote changes. Other changes still refresh PrevPrice
			// and the cache below.
			if (e.ChangeType == SymbolDataChangeType.Quote)
			{
				// A zero first level disables alerts for all levels of this symbol.
				if (ps.Points.Length > 0 && ps.Points[0] != 0.0)
				{
					for (int i = 0; i < ps.Points.Length; i++)
					{
						var iRet = ps.Points[i];

						// A strict test on the previous price and an inclusive test on the current
						// price fire once per crossing. For level 100, a move from 99.5 to 100
						// fires, and a following move from 100 to 100.2 does not.
						if (ps.PrevPrice != 0.0 && ps.PrevPrice < iRet && currentPerHour >= iRet)
						{
							if ((this.AlertDef.AlertType & MTAlertType.PivotPointUp) != 0)
							{
								if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, default(DateTime)))
								{
									if (MTLogging.Level(10))
										Debug.WriteLine(
											$"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED pivot point CROSS UP: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={iRet}, PrevPrice={ps.PrevPrice}, CurrentPrice={currentPerHour}");
									AlertManager.AlertTrigged(this, new AlertTriggerPayload()
										{
											Key = dataSource.Symbol,
											AlertType = this.AlertDef.AlertType & MTAlertType.PivotPointUp,
											Symbol = new MTSymbol(dataSource),
											TriggerValue = currentPerHour,
											TriggerQuote = dataSource.GetLastTick(),
											RefValue = iRet,
                                            Tag = this.PointNames[i]
										});
								}
							}
						}

						// Up and down are both tested for every level, so one quote can fire
						// alerts for several levels.
						if (ps.PrevPrice != 0.0 && ps.PrevPrice > iRet && currentPerHour <= iRet)
						{
							if ((this.AlertDef.AlertType & MTAlertType.PivotPointDown) != 0)
							{
								if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, default(DateTime)))
								{
									if (MTLogging.Level(10))
										Debug.WriteLine(
											$"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED pivot point CROSS DOWN: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={iRet}, PrevPrice={ps.PrevPrice}, CurrentPrice={currentPerHour}");
									AlertManager.AlertTrigged(this, new AlertTriggerPayload()
									{
										Key = dataSource.Symbol,
										AlertType = this.AlertDef.AlertType & MTAlertType.PivotPointDown,
										Symbol = new MTSymbol(dataSource),
										TriggerValue = currentPerHour,
										TriggerQuote = dataSource.GetLastTick(),
										RefValue = iRet,
										Tag = this.PointNames[i]
									});
								}
							}
						}
					}
				}
			}

			// The baseline advances to the current price on every evaluated quote. A rebuild's
			// historical baseline is used only for this quote's crossing test.
			ps.PrevPrice = currentPerHour;

			// Writes the modified struct copy back; without this, every change made to ps in this
			// call would be lost.
			Cache.AddIfNotExistsElseUpdate(dataSource.Symbol, ps);
			return AlertUpdateResponse.Handled;
		}
	}
}
