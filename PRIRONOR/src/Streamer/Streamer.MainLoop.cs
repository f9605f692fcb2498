/*
 * Runs a streamer's worker loop, which repeats until _killit is set and on each pass dispatches on
 * _state. Stopped and Paused pause the streamer or retry it now and then. Stopping checks site
 * restrictions and hands login to the streamer script. SettingUpConnection and Connecting open the
 * connection, and SettingUpSubscription pushes subscription changes and round-robins backfill,
 * chain, full-quote, news-story and snapshot requests while reading the stream. Exceptions within
 * a pass are logged and the loop goes on, except a thread abort, which ends it, and the finally
 * block marks the streamer Dead however the loop exits.
 */
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.TaskbarNotifier;

namespace PRIRONOR.Streamer
{
	public partial class Streamer : IStreamer
	{
		/// <summary>
		/// the main loop of the streamer
		/// </summary>
		void Main()
		{
			// Pass counter that paces the loop: DoEvents runs every 10th pass and the 1 ms sleep
			// every 5th, so at iCount 20 both fire.
			long iCount = 0;
			// Makes the "skipped" and "skip reset" trace lines print once per change between the
			// two cases rather than on every pass.
			bool bPrintSubChanges = false;

			if (MTLogging.Level(10)) Trace.WriteLine(string.Format("STREAMER.MAIN started - StreamerID={0}, InstanceID={1}", StreamerID, InstanceID), "~INF~");

			try
			{
				try
				{
					while (!_killit)
					{
						// Wraps to 0 instead of overflowing so the modulo checks keep working.
						if (iCount == long.MaxValue) iCount = 0; else iCount++;
						if (iCount % 10 == 0) DoEvents();

						try
						{
							// let's go do stuff
							if (ForTrading && !TradeStreamRequired(StreamerSymbolSubTypeFlags.None) && StreamerScript.LoggedIn && _state > StreamerStates.Starting)
							{ // process dll level trade commands that do not need the trade stream
								// Trade commands run here only when no trade stream is required,
								// the script is logged in and the state is past Starting; with a
								// trade stream they run in SettingUpSubscription instead.
								DoTradeCommands();
							}

							if (supportsFundData) DoFundDataRequests();

							// While _pauseit is reset the status is SelfPaused and the thread
							// waits up to 100 ms; if it is still reset and the state is not Paused
							// the rest of the pass is skipped, but the Paused state falls through
							// so its timed retry can still run.
							if (!_pauseit.IsSet)
							{
								// self pause...
								Status = StreamerStatus.SelfPaused;
								if (!_pauseit.Wait(100))
								{ // wait for pauseIt to be set
									if (_state != StreamerStates.Paused) continue;
								}
							}

							// Cleared on every pass; if it is set again during the pass, the check
							// after the switch skips the sleep.
							_boolpauseit = false;

							// Reads _state once so the switch works on a single value even if
							// _state changes during the pass.
							var iState = _state;

							switch (iState)
							{
								case StreamerStates.Stopped:
									Pause();

									break;
								case StreamerStates.Paused:
									// try once every 30 minutes
									if (HasConnected && System.DateTime.UtcNow.Ticks > _lastFailedRetryTime + (30 * TimeSpan.TicksPerMinute))
									{
										_lastFailedRetryTime = System.DateTime.UtcNow.Ticks;
										Resume();
									}
									
									break;
								case StreamerStates.Stopping:
									var reqPermissions = GetRequiredUserPermissions();

									// When the account restricts this site for the required
									// permissions, the streamer pauses instead of logging in; the
									// site ID is recorded only when the prompt returns false, and
									// a recorded site is not prompted again.
									if (MTSettings.ACCOUNT_RestrictSites(reqPermissions, this.StreamerID))
									{
										if (!restrictedPromptedSites.Contains(StreamerID))
											if (!MTSettings.ACCOUNT_AccessPrompt(MTSettings.CurrentApp.Logo.Dashboard, PRIRONOR.Util.ServerShared.LoginFlags.SiteRestricted, null, null, siteID: StreamerID))
												restrictedPromptedSites.AddIfNotExist(StreamerID);

										Pause();
										break;
									}

									// Moves to Starting before the login call; the Starting case
									// does nothing, so later passes idle there until the state is
									// moved on.
									State = StreamerStates.Starting;

									if ((StreamerScript as IOAuthStreamerScript)?.IsOAUTH??false)
									{
										// An OAuth login needs CK, CS and AT; if any is blank the
										// script is told an OAuth login is needed and no login is
										// started.
										if (string.IsNullOrWhiteSpace(UserSiteInfo.CK) || string.IsNullOrWhiteSpace(UserSiteInfo.CS)
											|| string.IsNullOrWhiteSpace(UserSiteInfo.AT))
										{
											ScriptNotify(StreamerNotify.OauthLoginNeeded);
										}
										else
										{
											string wow = wow = MTSettings.CryptUserInfo(UserSiteInfo);
											if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID}, Starting Login ForQuotes={ForQuotes} {wow}", "~INF~");

											(StreamerScript as IOAuthStreamerScript).StartLogin(UserSiteInfo.CK, UserSiteInfo.CS, UserSiteInfo.AT, UserSiteInfo.AS);
										}
									}
									else
									{
										// handoff to the streamer script.. and get out of here.
										if (MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID}, Starting Login ForQuotes={ForQuotes} {MTSettings.CryptUserInfo(UserSiteInfo)}", "~INF~");
										CheckCUSTStreamer(StreamerID);
										StreamerScript.StartLogin(Username, Password, ExtraField);
									}

									break;
								case StreamerStates.Starting:

									break;
								case StreamerStates.SettingUpConnection:
									_symlist.IdleToAdd(StreamerSymbolSubType.Any);

									// When trading and the subscribed types need no trade stream,
									// no connection is set up and the state stays in
									// SettingUpConnection.
									if (IsTrading && !TradeStreamRequired(_symlist.GetSubscribedTypes())) break; // simulate
									try
									{
										// Only a true result advances to Connecting; a false
										// result or an exception leaves the state unchanged, so
										// the next pass tries again.
										if (StreamerScript.SetUpConnection())
										{
											State = StreamerStates.Connecting;
										}
									}
									catch (ThreadAbortException) { }
									catch (Exception exp) {
										ScriptNotify(StreamerNotify.Connecting_Error);

										MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exp, StreamerID);
									}
									break;
								case StreamerStates.Connecting:
									// StreamIn is pumped on each pass; once Connected,
									// HasConnected enables the 30-minute retry, and the state
									// advances only if it is still Connecting.
									StreamerScript.StreamIn();
									if (StreamerScript.Connected)
									{
										HasConnected = true;
										if (State == StreamerStates.Connecting) State = StreamerStates.SettingUpSubscription;
									}
									// Cleared on every pass in Connecting, under the
									// L1OtherSymbolsAndData lock.
									lock (L1OtherSymbolsAndData)
									{ // clear out Symbol-Data from Legacy Indices
									    L1SymbolsAndData.Clear();
									    L1OtherSymbolsAndData.Clear();
									}
									break;
								case StreamerStates.SettingUpSubscription:
									try
									{
										if (ForTrading && TradeStreamRequired(StreamerSymbolSubTypeFlags.None)) DoTradeCommands();

										// The trade commands may change the state, so the rest is
										// skipped if it did.
										if (_state != StreamerStates.SettingUpSubscription) break;

										// Subscription work runs at most once per 0.2 s (2,000,000
										// ticks); Math.Abs makes a backwards clock jump count as
										// elapsed too.
										if (Math.Abs(System.DateTime.UtcNow.Ticks - _lastSubChanges) > TimeSpan.TicksPerSecond * 0.2)
										{
											if (StreamerScript.NumActiveControlRequests < StreamerScript.MaxConcurrentControlRequests)
											{
												if (bPrintSubChanges && MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} MAIN SUB CHANGES SKIP RESET: NumActiveControlRequests={StreamerScript.NumActiveControlRequests} < MaxConcurrentControlRequests={StreamerScript.MaxConcurrentControlRequests}", "~INF~");

												bPrintSubChanges = false;

												_lastSubChanges = System.DateTime.UtcNow.Ticks;

												#region DO Subscribe Changes
												DoStreamingSubChanges();
												#endregion

												// Eight slots run in a rotation offset by
												// _lastSnapSent: slots 4 to 7 call backfills,
												// chains, full quotes and news stories, and slots 0
												// to 3 request L1, News, NewsStory and FundData
												// snapshots. nSnapSentMor keeps the loop index after
												// the last slot that did work and becomes the next
												// offset; with offset 0, stopping after i=1 starts
												// the next round at slot 2.
												int nSnapSentMor = -1;
												int nChoices = 8;
												for (int i = 0; i < nChoices; i++)
												{
													if (_state != StreamerStates.SettingUpSubscription) break;
													// The rotation stops as soon as the state changes or
													// the script has no free control-request slots.
													if (StreamerScript.NumActiveControlRequests >= StreamerScript.MaxConcurrentControlRequests) break;
													var fSnapProcessed = false;
													switch ( (i + _lastSnapSent) % nChoices) {
														case 4:
															DoBackfills();
															fSnapProcessed = true;
															nSnapSentMor = i + 1;
															break;
														case 5:
															DoChainRequests();
															fSnapProcessed = true;
															nSnapSentMor = i + 1;
															break;
														case 6:
															DoFullQuotes();
															fSnapProcessed = true;
															nSnapSentMor = i + 1;
															break;
														case 7:
															DoNewsStoryRequests();
															fSnapProcessed = true;
															nSnapSentMor = i + 1;
															break;
													}
													// Slots 4 to 7 always count as done, whether or not
													// they sent anything.
													if (fSnapProcessed) continue;
													if (StreamerScript is ISnapshotStreamerScript) {
														// scriptPos is used to keep round robins going even
														// when (for example) a streamer supports all snap types
														// fall through means that nothing was actaully sent out,
														// so nothing has to be throttled.
														var snapstreamer = StreamerScript as ISnapshotStreamerScript;
														var subType = StreamerSymbolSubType.Any;
														var subTypeCheck = StreamerSymbolSubTypeFlags.None;
														switch ( (i + _lastSnapSent) % nChoices) {
															case 0:
																subType = StreamerSymbolSubType.L1;
																subTypeCheck = StreamerSymbolSubTypeFlags.L1;
																break;
															case 1:
																subType = StreamerSymbolSubType.News;
																subTypeCheck = StreamerSymbolSubTypeFlags.News;
																break;
															case 2:
																subType = StreamerSymbolSubType.NewsStory;
																subTypeCheck = StreamerSymbolSubTypeFlags.NewsStory;
																break;
															case 3:
																subType = StreamerSymbolSubType.FundData;
																subTypeCheck = StreamerSymbolSubTypeFlags.FundData;
																break;
														}
														// A snapshot slot counts as used when the script
														// supports that type and is not throttling it, even
														// if its list turns out to be empty.
														if ((snapstreamer.SupportedSnapTypes & subTypeCheck) > 0 && !StreamerScript.Throttle(subType)) {
															nSnapSentMor = i + 1;
															if (_symlist.GetSnapshotListCount(subType) > 0) {
																// On inactivity the script is notified and the break
																// ends the whole rotation for this pass.
																if (InactivityLoginNeeded) {
																	if (MTLogging.Level(10)) MTError.WriteLine(MTErrorObj.ErrorTypes.Error, $"STREAMER.Main(): InactivityLoginNeeded!! LastActivityTimeTicks={StreamerScript.LastActivityTimeTicks}  InactivityLoginTime={StreamerScript.InactivityLoginTime}", null, this.StreamerID);
																	ScriptNotify(StreamerNotify.InactivityLogout);
																	break;
																}
																// Takes at most the script's per-request symbol
																// limit for this type.
																List<StreamerSymbol> tempSymList = _symlist.GetSnapshotList(subType, StreamerScript.GetMaxSymbolsPerRequest(subType));
																// Unless L1 is subscribed separately with L2, L1
																// entries whose symbol also has an L2 sub with the
																// same SubID are dropped; walking backwards keeps
																// indices valid during RemoveAt, and an empty result
																// moves to the next slot with no request.
																if (subType == StreamerSymbolSubType.L1 && !UseSeparateL1SubWithL2) {
																	for (int j=tempSymList.Count-1; j>=0; j--) {
																		if (tempSymList[j].Sub == StreamerSymbolSubType.L1) {
																			if (_symlist.HasSubSymbol((tempSymList[j] as MTSymbol).Symbol,StreamerSymbolSubTypeFlags.L2,tempSymList[j].SubID)) {
																				tempSymList.RemoveAt(j);
																			}
																		}
																	}
																	if (tempSymList.Count == 0) continue;
																}
																// MAIN THE SNAP REQ
																snapstreamer.RequestSnapshot(subType, tempSymList);
															}
														}
													}
												}
												if (nSnapSentMor >= 0) _lastSnapSent = nSnapSentMor;
											} else {
												if (!bPrintSubChanges && MTLogging.Level(10)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} MAIN SUB CHANGES SKIPPED: NumActiveControlRequests={StreamerScript.NumActiveControlRequests} < MaxConcurrentControlRequests={StreamerScript.MaxConcurrentControlRequests}", "~INF~");

												bPrintSubChanges = true;

											}
										}

										// The stream is read on every pass in this state, whether
										// or not the subscription work ran.
										StreamerScript.StreamIn();
									}
									catch (ThreadAbortException exp) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exp, StreamerID); }
									catch (Exception exp) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exp, StreamerID); }
									break;
								default:

									MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, $"UNKNOWN STREAMER STATE = {(long)_state} in StreamerID={StreamerID}, InstanceID={InstanceID}  - killing streamer", null, null, "STREAMER"));

									// An unknown state ends the loop, after a critical error is
									// logged.
									_killit = true;

									break;
							}

							if (_killit || _boolpauseit) continue;

							// Sleeping 1 ms on every 5th pass yields the CPU without slowing every
							// pass.
							if (iCount % 5 == 0) Thread.Sleep(1);
						}
						catch (ThreadAbortException exp)
						{
							MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, exp, $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()");
							// A thread abort within a pass leaves the loop, while IO and other
							// exceptions are logged and the loop goes on.
							break;
						}
						catch (IOException exp)
						{
							MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exp, $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()");
						}
						catch (Exception exp) {
							MTErrorObj.Actions errorAction = MTErrorObj.Actions.Log;
							// Other errors are shown to the user only when no layout reload is in
							// progress and there is no dashboard logo.
							if (!MTSettings.CurrentApp.InLayoutReload && (MTSettings.CurrentApp.Logo?.Dashboard == null)) errorAction |= MTErrorObj.Actions.ShowToUser;
							MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, errorAction, null, null, exp);
						}
					}
				}
				catch (System.Threading.ThreadAbortException exp) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, exp, $"StreamerID={StreamerID}, InstanceID={InstanceID}: Main()"); }
			}
			finally
			{
				// Runs however the loop ended, including after a thread abort.
				Status = StreamerStatus.Dead;
				{
					if (MTLogging.Level(1)) Trace.WriteLine($"StreamerID={StreamerID}, InstanceID={InstanceID} killed", "~INF~");
				}

			}
		}
	}
}
