using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using PRIRONOR.HTTPServer;
using PRIRONOR.APIServer;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;

using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using System.Net;
using PRIRONOR.Config;
using static PRIRONOR.Util.WinAPI;

namespace PRIRONOR
{
	public partial class App : IActionQueue, IMainApp
	{
		#region [ Properties ]

		public TBNotifyManager NotifyManager
		{
			get
			{
				if (_notifyManager == null)
				{
					// Only the thread whose CompareExchange stores its instance starts it and
					// wires the alert callbacks. A thread that loses the race drops its own
					// instance and returns the stored one.
					if (Interlocked.CompareExchange(ref _notifyManager, new TBNotifyManager(), null) == null)
					{
						_notifyManager.Start();
						TBNotifyWinAlert.GetPortfolios = MTSettings.GetPortfoliosWithSymbol;
						TBNotifyWinAlert.GetUsedLinkGroups = MTSettings.SymbolLinkMgr.GetSubscribedGroups;
					}
				}
				return _notifyManager;
			}
		}

		#endregion
		/// <summary>
		/// Returns the streamer ID with the highest SmartPriority among the candidates gathered by
		/// the first stage that finds one, or null when none qualify. Later stages run only while
		/// candidateFound is still false.
		/// </summary>
		public string FindStreamer(MTSymbol searchSymbol, StreamerSymbolSubType subType, string currentStreamerID, bool ActiveOnly = false, bool NoLogin=false)
		{
			Dictionary<string, SmartSourcePriority> sourceCandidates = new Dictionary<string, SmartSourcePriority>();
			Dictionary<string, SmartSourcePriority> fallbackCandidates = new Dictionary<string, SmartSourcePriority>();
			bool candidateFound = false;

			SymbolType searchSymbolType = MTSymbolContract.GetSymbolType(searchSymbol?.Symbol);
			// An option whose stored flags mark it as exchange-level is treated as OPTIONEXCHANGE.
			// The exchange code embedded in the symbol is then returned directly as the streamer
			// ID.
			if (searchSymbolType == SymbolType.Option)
			{
				var symbolData= SDATA.FindSymbolItem(searchSymbol, true);
				if (symbolData!=null && symbolData.SymbolFlags.HasFlag(SymbolDataFlag.OPTIONEXCHANGE))
					searchSymbolType = SymbolType.OPTIONEXCHANGE;
			}

			if(searchSymbolType == SymbolType.OPTIONEXCHANGE)
			{
				var x = MTSymbolContract.GetSymbolExchange(searchSymbol.Symbol);
				if(!string.IsNullOrWhiteSpace(x))
					return x;
			}
			////////////////////////////////////////////////////////
			//First - Look for an open portfolio of the idea type.
			//If it has our symbol, use its streamer. The active one gets priority.
			if (!candidateFound && subType == StreamerSymbolSubType.INDEX)
			{
				List<IQuoteWindow> matchingPorts = FindOpenPort(null, searchSymbol?.Symbol, true);
				if (matchingPorts != null && matchingPorts.Count > 0)
				{
					//Pick highest priority one
					matchingPorts = matchingPorts.OrderByDescending(X => ChartSubRec.GetPortSubPriority(X)).ToList();
					foreach (var win in matchingPorts)
					{
						if (searchSymbol != null && win is PortfolioWindow && ((PortfolioWindow)win).ShowIndexPanel)
						{
							List<string> indexSymbols = (win as PortfolioWindow).GetIndexSymbols();
							if (indexSymbols.Contains(searchSymbol.Symbol))
							{
								string streamerID = (win as PortfolioWindow).IndexStreamerID;
								var streamerObj = StreamSys.GetStreamer(streamerID, null, null, true, null, true);
								if (streamerObj != null)
								{
									bool pCheck = true;
									if (streamerObj.State == StreamerStates.INIT_FAILED || streamerObj.State == StreamerStates.ERRORED)
										pCheck = false;
									else if (GetSite(streamerID)?.Supports(searchSymbolType) != true)
										pCheck = false;
									else if (ExcludeStreamer(streamerID, subType, searchSymbolType))
										pCheck = false;

									if (pCheck)
									{
										sourceCandidates[streamerID] = streamerObj.SmartPriority;
										// With a null symbol this stays false, so the window's own
										// streamer below is still checked. Candidates from both
										// checks then compete on priority.
										candidateFound = searchSymbol != null;
									}
								}
							}
						}
						if (win.CurrentStreamer == null)
							continue;

						if (win.CurrentStreamer.State == StreamerStates.INIT_FAILED ||
							win.CurrentStreamer.State == StreamerStates.ERRORED
							)
						{
							continue;

						}
						else if (GetSite(win.StreamerID)?.Supports(searchSymbolType) != true)
						{
							continue;
						}
						else if (ExcludeStreamer(win.StreamerID, subType, searchSymbolType))
						{
							continue;
						}
						else
						{
							sourceCandidates[win.StreamerID] = win.CurrentStreamer.SmartPriority;
							candidateFound = true;
							// Only the first usable window counts, because the list is ordered by
							// port subscription priority, highest first.
							break;
						}
					}
				}
			}

			if (!candidateFound && !string.IsNullOrWhiteSpace(currentStreamerID) && searchSymbol != null)
			{
				Streamer.Streamer win = MTSettings.CurrentApp.StreamSys.GetStreamer(currentStreamerID,null,null,true, "FindStreamer", false);
				StreamerSymbolSubTypeFlags subTypeIndex = StreamerSymbolSubTypeFlags.LAST_OR_BETTER | StreamerSymbolSubTypeFlags.REALTIME_PUBLIC;
				switch (subType)
				{
					case StreamerSymbolSubType.QUOTE: subTypeIndex |= StreamerSymbolSubTypeFlags.NOT_DELAYED_QUOTE; break;
					case StreamerSymbolSubType.CANDLES:
					case StreamerSymbolSubType.OPTION:
					case StreamerSymbolSubType.OPTIONEXCHANGE:
					case StreamerSymbolSubType.INDEXEXCHANGE:
					case StreamerSymbolSubType.OPTIONCHAIN:
					case StreamerSymbolSubType.OPTIONEXPIRATIONS:
						subTypeIndex |= StreamerSymbolSubTypeFlags.QUOTE_OR_BETTER | StreamerSymbolSubTypeFlags.TRADE_OR_BETTER;
						break;
				}
				if (win != null && win.HasSubSymbol(searchSymbol.Symbol, subTypeIndex) && win.SiteConfig.Supports(subType) && !ExcludeStreamer(win.StreamerID, subType, searchSymbolType))
				{
					candidateFound = true;
					sourceCandidates[win.StreamerID] = win.SmartPriority;
				}
			}

			////////////////////////////////////////////////////////
			//Second - Look for an active streamer of the right type that handles our symbol
			//Check Active only for now
			if (!candidateFound && searchSymbol!=null)
			{
				//Look for an actrively full quoting stream
				List<Streamer.Streamer> matchingStreamer = FindActiveStreamer(searchSymbol.Symbol, subType);
				if (matchingStreamer != null && matchingStreamer.Count > 0)
				{
					foreach (var streamer in matchingStreamer)
					{
						if (streamer.State == StreamerStates.INIT_FAILED || 
							streamer.State == StreamerStates.ERRORED ||
							ExcludeStreamer(streamer.StreamerID, subType, searchSymbolType))
							continue;

						// A streamer with negative priority is still recorded, but it does not end
						// the search. The exception is an INDEX request on a streamer that already
						// carries the symbol as realtime public.
						if (streamer.SmartPriority >= 0 || (subType == StreamerSymbolSubType.INDEX && streamer.HasSubSymbol(searchSymbol.Symbol, StreamerSymbolSubTypeFlags.REALTIME_PUBLIC)))
							candidateFound = true;
						sourceCandidates[streamer.StreamerID] = streamer.SmartPriority;
						fallbackCandidates[streamer.StreamerID] = streamer.SmartPriority;
					}
				}
			}

			if(ActiveOnly)
			{
				if (!candidateFound)
				{
					List<Streamer.Streamer> matchingStreamer = FindActiveStreamer(null, subType);   //We don't care about the symbol -just any active streamer.
					if (matchingStreamer != null && matchingStreamer.Count > 0)
					{

						// The first active streamer is seeded as a fallback before filtering, so
						// it is recorded even if every streamer is later skipped.
						if(fallbackCandidates.Count == 0)
							fallbackCandidates[matchingStreamer[0].StreamerID] = matchingStreamer[0].SmartPriority;
						foreach (var streamer in matchingStreamer)
						{
							if (streamer.State == StreamerStates.INIT_FAILED ||
								streamer.State == StreamerStates.ERRORED ||
								streamer.State == StreamerStates.MISSING_P3)
								continue;

							if (streamer.SmartPriority == SmartSourcePriority.Never)
								continue;

							if (!(GetSite(streamer.StreamerID)?.Supports(searchSymbolType) ?? false))
								continue;

							if (ExcludeStreamer(streamer.StreamerID, subType, searchSymbolType))
								continue;

							sourceCandidates[streamer.StreamerID] = streamer.SmartPriority;
							candidateFound = true;
						}
					}
				}
			}
			else
			{
				// Step 3: Try to find an open port that is actively streaming, possibly with the searchSymbol. Typically a stock chart in charting platform
				if (!candidateFound && searchSymbol!=null)
				{
					//I have a symbol, look for an open port
					var matchingPorts = FindOpenPort(searchSymbol.Symbol, subType);
					if (matchingPorts != null && matchingPorts.Count > 0)
					{
						string fallbackedStreamerID = null;
						SmartSourcePriority fallbackedPriority = 0;
						foreach (var port in matchingPorts)
						{
							if (port.CurrentStreamer == null)
								continue;
							if (port.CurrentStreamer.State == StreamerStates.INIT_FAILED ||
								port.CurrentStreamer.State == StreamerStates.ERRORED)
							{
								// A failed or errored streamer is remembered and used only if no
								// healthy window is found. Unsupported or excluded windows stop
								// the loop at once.
								fallbackedStreamerID = port.StreamerID;
								fallbackedPriority = port.CurrentStreamer.SmartPriority;
								continue;

							}
							if (GetSite(port.StreamerID)?.Supports(searchSymbolType) != true)
							{
								// This stops the search rather than skipping ahead, so windows
								// later in the list are never tried once one window is unsupported
								// or excluded.
								break;
							}
							else if (ExcludeStreamer(port.StreamerID, subType, searchSymbolType))
							{
								break;
							}
							else
							{
								sourceCandidates[port.StreamerID] = port.CurrentStreamer.SmartPriority;
								fallbackCandidates[port.StreamerID] = port.CurrentStreamer.SmartPriority;
								candidateFound = true;
								break;
							}
						}
						if (!candidateFound && fallbackedStreamerID!=null)
						{
							if (GetSite(fallbackedStreamerID)?.Supports(searchSymbolType) != true)
							{
							}
							else if (ExcludeStreamer(fallbackedStreamerID, subType, searchSymbolType))
							{
							}
							else
							{
								sourceCandidates[fallbackedStreamerID] = fallbackedPriority;
								candidateFound = true;
							}
						}
					}
				}

				//Third, Try to find any open active streamer, and check to see if the search symbol is in the list of supported symbols of that symbol type
				if (!candidateFound)
				{
					//We have nothing active.  Maybe an open port?
					var matchingPorts = FindOpenPort(null, subType);
					if (matchingPorts != null && matchingPorts.Count > 0)
					{
						foreach (var port in matchingPorts)
						{
							if (port.CurrentStreamer == null || 
								port.CurrentStreamer.State == StreamerStates.INIT_FAILED ||
								port.CurrentStreamer.State == StreamerStates.ERRORED ||
								port.CurrentStreamer.SmartPriority == SmartSourcePriority.Never
								)
								continue;

							// With no symbol there is no type to check against, so only the
							// exclusion rules apply.
							if ((searchSymbol == null || GetSite(port.StreamerID)?.Supports(searchSymbolType) == true) && !ExcludeStreamer(port.StreamerID, subType, searchSymbolType))
							{
								sourceCandidates[port.StreamerID] = port.CurrentStreamer.SmartPriority;  //This will be introduce our search symbol into the workspace
								fallbackCandidates[port.StreamerID] = port.CurrentStreamer.SmartPriority;
								candidateFound = true;
							}
						}
					}
				}

				//Third - Go look for an a streamer that can handle the subtype, and that can support the symbol.
				if (!candidateFound)
				{
					List<Streamer.Streamer> matchingStreamer = FindActiveStreamer(null, subType);   //We don't care about the symbol -just any active streamer.
					if (matchingStreamer != null && matchingStreamer.Count > 0)
					{

						if (fallbackCandidates.Count == 0)
							fallbackCandidates[matchingStreamer[0].StreamerID] = matchingStreamer[0].SmartPriority;
						foreach (var streamer in matchingStreamer)
						{
							if (streamer.State == StreamerStates.INIT_FAILED ||
								streamer.State == StreamerStates.ERRORED ||
								streamer.State == StreamerStates.MISSING_P3)
								continue;

							if (streamer.SmartPriority == SmartSourcePriority.Never)
								continue;

							if (!(GetSite(streamer.StreamerID)?.Supports(searchSymbolType) ?? false))
								continue;

							if (ExcludeStreamer(streamer.StreamerID, subType, searchSymbolType))
								continue;

							sourceCandidates[streamer.StreamerID] = streamer.SmartPriority;
							candidateFound = true;
						}
					}
				}

				//Fourth - Go look for a non-active streamer
				if (!candidateFound)
				{
					List<string> nonActiveStreamer = FindNonActiveStreamer(subType, searchSymbolType);
					if (nonActiveStreamer != null)
					{
						foreach (string streamerID in nonActiveStreamer)
						{
							if(MTSettings.Sites.ContainsKey(streamerID))
							{ 
								var si = MTSettings.Sites[streamerID];
								if (si.SmartPriority == SmartSourcePriority.Never)
									continue;
								if (ExcludeStreamer(streamerID, subType, searchSymbolType))
									continue;

								bool fCheck = false;
								// In NoLogin mode a configured site qualifies only when the
								// credentials its login type needs are filled in. Unknown login
								// types pass.
								if (NoLogin)
								{
									//Look for a public streamer
									var ssg = MTSettings.CurrentApp.GetSite(si.NodeID);
									if (ssg != null)
									{
										switch (ssg.GetLoginType(false))
										{
											case SiteLoginType.AT_AND_AS:
											case SiteLoginType.URL_AT_AND_AS:
												fCheck = !string.IsNullOrWhiteSpace(si.Username);
												break;
											case SiteLoginType.PARTNER_ID_DASH_AT_DASH_KEY:
											case SiteLoginType.CLIENTID_AND_SECRET:
											case SiteLoginType.CLIENTID_SECRET_MULTIPOINT:
												fCheck = !string.IsNullOrWhiteSpace(si.AS) && !string.IsNullOrWhiteSpace(si.AT);
												break;
											default:
												fCheck = true;
												break;
										}
									}
								}
								else
									fCheck = true;

								if (fCheck)
								{
									// An earlier stage may already have recorded this site ID, so
									// the entry is set rather than added.
									sourceCandidates[streamerID] = si.SmartPriority;
									candidateFound = true;
								}
							}
						}

						//Now look for any public streamers in the nonActive list
						if (!candidateFound)
						{
							foreach (string streamerID in nonActiveStreamer)
							{
								var site = GetSite(streamerID);
								if (site != null && site.LoginType == SiteLoginType.None)
								{
									if (ExcludeStreamer(streamerID, subType, searchSymbolType))
										continue;

										// Zero marks the lowest priority. The loop breaks after
										// the first public site, so at most one entry is added
										// here.
										sourceCandidates[streamerID] = 0;   //Minium priority level
									candidateFound = true;
									break;
								}
							}

						}
					}
				}
			}

			string streamerSrc;
			if (sourceCandidates.Count > 0)
			{
				//Sort by priority value
				streamerSrc = sourceCandidates.OrderByDescending(X => X.Value).First().Key;
			}
			else
				streamerSrc = null;
			return streamerSrc;
		}

		public string CryptoGetAccountNameFromDepositAddress(string currency, string address)
		{
			if (string.IsNullOrWhiteSpace(currency) || string.IsNullOrWhiteSpace(address))
				return null;

			List<Streamer.Streamer> streamerlst = MTSettings.CurrentApp.StreamSys.GetStreamerList();
			if (streamerlst == null || streamerlst.Count == 0)
				return null;

			foreach (Streamer.Streamer streamer in streamerlst)
			{
				string depositAddress = streamer.CryptoGetDepositAddress(currency);
				if (depositAddress == address)
					return (streamer.UserSiteInfo as TradeSettingsUser)?.Name ?? streamer.UserSiteInfo.NodeID;
			}
			return null;
		}

		/// <summary>
		/// Returns true iff we may not use this streamer for some reason.
		/// </summary>
		public bool ExcludeStreamer(string StreamerID, StreamerSymbolSubType subType, SymbolType symType)
		{
			if (symType == SymbolType.Stock) 
			{
				//Low quality feeds
				switch (subType)
				{
					case StreamerSymbolSubType.CANDLES:
					case StreamerSymbolSubType.OPTIONEXCHANGE:
					case StreamerSymbolSubType.OPTION:
					case StreamerSymbolSubType.INDEXEXCHANGE:
					case StreamerSymbolSubType.OPTIONCHAIN:
					case StreamerSymbolSubType.OPTIONEXPIRATIONS:
						switch (StreamerID)
						{
							case "AMTD":
							case "AMTD2":
							case "SCHWAB":
							case "GOOG":
								return true;  //Just not - not worth the trouble.  They send the wrong codes and have issues
						}
						break;
				}
			}
			switch (StreamerID)
			{
				case "ROBINHOOD":
					return true; //Cannot be used without a login.  Don't want the task bar error online
			};
			return false;	//We don't exclude any
		}

		/// <summary>
		/// Returns a List of IQuoteWindow obj that are open and symbol exist (optional)
		/// </summary>
		public List<IQuoteWindow> FindOpenPort(string searchSymbol, StreamerSymbolSubType subType)
		{
			List<IQuoteWindow> port = new List<IQuoteWindow>();

			List<RegWindowRec> windows = MTSettings.CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(IQuoteWindow));
			// Portfolio windows are sorted to the front, so their streamers are tried first. The
			// List.Sort call is not stable, so the order among other windows is not fixed.
			windows.Sort(
				(win1, win2)=>
				{
					int x1 = win1.Type == "PRIRONOR.PortfolioWindow" ? 0 : 1;
					int x2 = win2.Type == "PRIRONOR.PortfolioWindow" ? 0 : 1;
					return x1.CompareTo(x2);
				}
				);
			foreach (RegWindowRec rw in windows)
			{
				IQuoteWindow win = rw.Win as IQuoteWindow;
				if (win == null)
					continue;

				if (win is MTManagedWindow && (((MTManagedWindow)win).IsClosed || ((Control)(((MTManagedWindow)win))).IsDisposed))
					continue;

				string streamerID = win.StreamerID;
				if(!string.IsNullOrWhiteSpace(streamerID) && (string.IsNullOrWhiteSpace(searchSymbol) || win.HasSymbol(searchSymbol)))
				{
					if(win.CurrentStreamer != null)
					{
						// A window with no live streamer is judged by its site settings instead,
						// so a configured but idle window still qualifies.
						if (win.CurrentStreamer.SiteConfig.Supports(subType))
							port.Add(win);
					}
					else
					{ 
						var siteSettings = MTSettings.CurrentApp.GetSite(streamerID);
						if(siteSettings != null && siteSettings.Supports(subType))
							port.Add(win);
					}
				}
			}
			return port;
		}

		public List<IQuoteWindow> FindOpenPort(string searchSymbol)
		{
			List<IQuoteWindow> port = new List<IQuoteWindow>();

			List<RegWindowRec> windows = MTSettings.CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(IQuoteWindow));
			foreach (RegWindowRec rw in windows)
			{
				IQuoteWindow win = rw.Win as IQuoteWindow;
				if (win == null)
					continue;

				if (string.IsNullOrWhiteSpace(searchSymbol) || win.HasSymbol(searchSymbol))
				{
					port.Add(win);

				}
			}
			return port;
		}

		/// <summary>
		/// Returns null, not an empty list, when nothing matches. Option chain windows are always
		/// left out.
		/// </summary>
		public List<IQuoteWindow> FindOpenPort(string searchStreamerID, string searchSymbol, bool ActiveOnly = false)
		{
			List<IQuoteWindow> port = new List<IQuoteWindow>();

			List<RegWindowRec> windows = MTSettings.CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(IQuoteWindow));
			port = (from rw in windows
							 where (!rw.Win.IsClosed &&
							 (searchStreamerID == null || (rw.Win as IQuoteWindow).StreamerID == searchStreamerID) &&
							 (!(rw.Win is OptionChainWindow)) &&
							 (!ActiveOnly || (rw.Win as IQuoteWindow).QuotesActive == ActiveOnly)
							 && (string.IsNullOrWhiteSpace(searchSymbol) || (rw.Win as IQuoteWindow).HasSymbol(searchSymbol)))

							 select (rw.Win as IQuoteWindow)).ToList<IQuoteWindow>();
			if (port.Count == 0)
				return null;

			return port;
		}

		public List<Streamer.Streamer> FindActiveStreamer(string searchSymbol, StreamerSymbolSubType subType)
		{
			List<Streamer.Streamer> streamer = new List<Streamer.Streamer>();

			List<Streamer.Streamer> streamerlst = MTSettings.CurrentApp.StreamSys.GetStreamerList();
			if (streamerlst == null || streamerlst.Count == 0)
				return null;

			// With a null symbol the type comes from GetSymbolType(null). Streamers are then
			// filtered by whatever that type's site support allows.
			var symType = MTSymbolContract.GetSymbolType(searchSymbol);
			foreach (Streamer.Streamer winStreamer in streamerlst)
			{
				if (!winStreamer.SiteConfig.Supports(subType) || winStreamer.StreamerID== "H.EVENTS" || !winStreamer.SiteConfig.Supports(symType))
					continue;

				// Quotes must not be delayed. Candle and option subtypes need at least quote and
				// trade data on top of last-price and realtime public data.
				var subTypeIndex = StreamerSymbolSubTypeFlags.LAST_OR_BETTER | StreamerSymbolSubTypeFlags.REALTIME_PUBLIC;
				switch (subType)
				{
					case StreamerSymbolSubType.QUOTE: subTypeIndex |= StreamerSymbolSubTypeFlags.NOT_DELAYED_QUOTE; break;
					case StreamerSymbolSubType.CANDLES: 
					case StreamerSymbolSubType.OPTIONEXCHANGE:
					case StreamerSymbolSubType.OPTION:
					case StreamerSymbolSubType.INDEXEXCHANGE:
					case StreamerSymbolSubType.OPTIONCHAIN:
					case StreamerSymbolSubType.OPTIONEXPIRATIONS:
						subTypeIndex |= StreamerSymbolSubTypeFlags.QUOTE_OR_BETTER | StreamerSymbolSubTypeFlags.TRADE_OR_BETTER; 
						break;
				}
				//Note: We can also have a closed market streamer, requesting historical data with specific start and end dates.

				if (string.IsNullOrWhiteSpace(searchSymbol) || winStreamer.HasSubSymbol(searchSymbol, subTypeIndex))
					streamer.Add(winStreamer);
			}
			if (streamer.Count == 0)
				return null;

			return streamer;
		}


		/// <summary>
		/// Pinned configured sites come first. Login-free sites that support the symbol type are
		/// used only when none of those are pinned. Returns null when the result is empty.
		/// </summary>
		public List<string> FindNonActiveStreamer(StreamerSymbolSubType subType, SymbolType symType)
		{
			List<string> streamer = new List<string>();
			List<SiteSettingsGeneric> sitelst = MTSettings.CurrentApp.GetSiteList(subType);
			List<SiteSettingsUser> configuredSites = MTSettings.Sites.Values.ToList();
			if (sitelst == null || sitelst.Count == 0)
				return null;
			// H.EVENTS is never offered as a data source. The same exclusion is made in
			// FindActiveStreamer.
			sitelst.RemoveAll(X => X.ID == "H.EVENTS");


			//First, filter for configured sites:
			streamer = (from site in sitelst
						where configuredSites.Exists(Y => Y.Pinned && Y.NodeID == site.ID)
						select site.ID).ToList();

			if(streamer == null || streamer.Count == 0)
			{
				streamer = (from site in sitelst
							where site.LoginType == SiteLoginType.None && site.Supports(symType)
							select site.ID).ToList();
			}

			if (streamer.Count == 0)
				return null;

			return streamer;
		}

		#region [ HTTP API ]

		public void API_HTTPStart()
		{
			List<string> prefixes = null;
			try
			{
				if (!MTSettings.APIHTTPEnabled)
					return;

				if(!MTSettings.APIPermittedHTTP)
				{
					if (MTLogging.Level(10))
						Trace.WriteLine("API HTTP SERVER - NOT Started. User does not have permission");
					return;
				}

				// The null check and the assignment happen under the lock, so two concurrent calls
				// cannot create two servers.
				lock(_apiLock)
				{
					if (_api_HTTPServer != null)
						return;

					_api_HTTPServer = new HttpAsyncHost(new APIHTTPHandler(), 0);

					// Loopback is always bound. LAN addresses are added only when the setting
					// allows it.
					prefixes = new List<string>() {
							string.Format("http://localhost:{0}/", MTSettings.APIHTTPPort),
							string.Format("http://127.0.0.1:{0}/", MTSettings.APIHTTPPort),
						};
					if (MTSettings.APIHTTPAllowLocal)
					{
						IPAddress[] addr = WinAPI.GetLocalIPAddresses();
						foreach(var ip in addr)
						{
							int[] parts = ip.ToString().Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToArray();
							if ((parts[0] == 10) ||
								(parts[0] == 192 && parts[1] == 168) ||
								(parts[0] == 172 && (parts[1] >= 16 && parts[1] <= 31)))
							{
								prefixes.Add(string.Format("http://{0}:{1}/", ip.ToString(), MTSettings.APIHTTPPort));
							}
						}
					}

					_api_HTTPServer.LogResponseCompletionPREFIX = "API HTTP SERVER";
					_api_HTTPServer.LogResponseCompletionLevel = 10;
					_api_HTTPServer.RunAsync(prefixes.ToArray());
				}
			}
			catch (Exception ex)
			{
				string ps = null;
				if (prefixes != null)
					ps = string.Join(" | ", prefixes);
				// The attempted prefixes are included in the error, since a failed bind usually
				// depends on which address was used.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, ex.Message + "\r\nPREFIXES: " + ps, null, ex, "PREFIXES: " + ps);
			}
		}

		public void API_HTTPStop()
		{
			lock (_apiLock)
			{
				if (_api_HTTPServer == null)
					return;

				_api_HTTPServer.Stop();
				_api_HTTPServer = null;
			}
		}

		#endregion [ HTTP API ]

		#region [ WebSockets API ]

		public void API_WSStart()
		{
			if (!MTSettings.APIWSEnabled)
				return;

			if (!MTSettings.APIPermittedWS)
			{
				if (MTLogging.Level(10))
					Trace.WriteLine("API WS SERVER - NOT Started. User does not have PRO Access");
				return;
			}

			lock (_apiLock)
			{
				// The server object is reused across restarts. Port and LAN settings are applied
				// again before every Start.
				if (APIServer == null)
					APIServer = new PRIRONOR.APIServer.APIServer();

				APIServer.Port = MTSettings.APIWSPort;
				APIServer.AllowLocalNetConnections = MTSettings.APIWSAllowLocal;

				var ret = APIServer.Start();

			}
		}

		public void API_WSStop(string Reason)
		{
			lock (_apiLock)
			{
				if (APIServer == null)
					return;

				// The reference is cleared after Stop, so the next Start builds a new server.
				APIServer.Stop(Reason);
				APIServer = null;
			}
		}

		#endregion [ WebSockets API ]




		#region [ KeyboardHook ]
		public void KeyboardHookStop(IntPtr _passedPtr = default)
		{
			lock (_hookLock)
			{
				// A handle passed in is unhooked without clearing _hookID. Otherwise the stored
				// hook is released and reset so it is not unhooked twice.
				if (_passedPtr != IntPtr.Zero)UnhookWindowsHookEx(_passedPtr);
				else if (_hookID != IntPtr.Zero)
				{
					UnhookWindowsHookEx(_hookID);
					_hookID = IntPtr.Zero;
				}
			}
		}

		static IntPtr SetHook(WinAPI.HookProcedureDelegate proc)
		{
			try
			{
				_hookIsDev = MTSettings.IsCoreDeveloper;
				using (Process curProcess = System.Diagnostics.Process.GetCurrentProcess())
				using (ProcessModule curModule = curProcess.MainModule)
				{
					// A low-level keyboard hook is global (thread ID 0) and needs the current
					// module's handle. It returns IntPtr.Zero on failure.
					return SetWindowsHookEx(WinAPI.HookType.WH_KEYBOARD_LL, proc, WinAPI.GetModuleHandle(curModule.ModuleName), 0);
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			return IntPtr.Zero;
		}
		#endregion [ KeyboardHook ]
	}
}
