/*
 * Handles keyboard, ribbon, status-bar, grid and streamer events for an option chain window made
 * of a left and a right quote grid, a center grid and a quote panel. The left grid is the
 * reference for the current streamer and timeframe, and choices made in menus or on the ribbon are
 * pushed to the left grid, the right grid and the quote panel together. The window's public events
 * forward subscribers straight to the grid controls instead of keeping their own lists. Shared
 * flags tie the handlers together: LastStreamerID records which streamer has Streamer_StateChanged
 * attached, EditingTextSoNoNewSymbol stops typed keys from opening the symbol popup while a ribbon
 * field has focus, and inCurrentViewChanged stops view syncing between the grids from re-entering.
 * On close the settings handlers are detached, the LED updater is disposed and the streamer
 * subscription is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.HelpProvider;
using PRIRONOR.MTLookup;
using PRIRONOR.Properties;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;

namespace PRIRONOR;

public partial class OptionChainWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
{
	/// <summary>
	/// Clears and rebuilds the menu, so repeated calls do not pile up items. The current timeframe
	/// is the status bar's, falling back to the left grid streamer's timeframe. Timeframes in the
	/// same group as the streamer's default go at the top level, the rest are nested under "Other
	/// Timeframes", and user timeframes come last. Every item's Tag holds a timeframe ID that
	/// StatusTimeframe_Click reads.
	/// </summary>
	private void PopulateTimeframeMenu(ContextMenuStrip menu)
	{
		try
		{
			menu.Items.Clear();
			string streamerTimeframeID = null;
			string currentTimeframeID = StatusBar.TimeframeID;
			string defaultGroup = null;
			Streamer.Streamer currentStreamer = LeftGridUC.CurrentStreamer;
			if (currentStreamer != null && currentStreamer.StreamerTimeframe != (TimeFrame)null)
			{
				streamerTimeframeID = currentStreamer.StreamerTimeframe.ID;
			}
			// Called with a null ID when there is no streamer timeframe; whatever it returns
			// supplies both the default group and the name on the reset item.
			TimeFrame timeFrameOrDefault = MTUtil.GetTimeFrameOrDefault(streamerTimeframeID);
			defaultGroup = timeFrameOrDefault.Group;
			if (string.IsNullOrWhiteSpace(currentTimeframeID))
			{
				currentTimeframeID = streamerTimeframeID;
			}
			ToolStripLabel headerLabel = new ToolStripLabel(string.Format("Current Timeframe: {0}", MTUtil.GetTimeFrameOrDefault(currentTimeframeID).Name));
			headerLabel.ForeColor = MTThemes.GetColor(Theme_Color.MenuHeaderText);
			menu.Items.Add(headerLabel);
			// The reset item is only offered when the left grid has an explicit timeframe
			// override. Its Tag is the sentinel "---default---", which StatusTimeframe_Click
			// treats as "clear the override".
			if (!string.IsNullOrWhiteSpace(LeftGridUC.AutoRefreshTimeFrameID))
			{
				ToolStripMenuItem resetItem = new ToolStripMenuItem();
				resetItem.Name = "ResetToDefault";
				resetItem.Text = string.Format("Reset to Default: {0}", timeFrameOrDefault.Name);
				resetItem.Tag = "---default---";
				resetItem.Click += StatusTimeframe_Click;
				menu.Items.Add(resetItem);
				menu.Items.Add(new ToolStripSeparator());
			}
			List<ToolStripMenuItem> otherItems = new List<ToolStripMenuItem>();
			int count = MTSettings.CurrentApp.TimeFrames.Count;
			for (int i = 0; i < count; i++)
			{
				TimeFrame timeFrame = MTSettings.CurrentApp.TimeFrames[i];
				// Timeframes flagged InternalOnly are never shown.
				if (!timeFrame.InternalOnly)
				{
					ToolStripMenuItem item = new ToolStripMenuItem();
					item.Name = timeFrame.ID;
					item.Text = timeFrame.Name;
					item.Tag = timeFrame.ID;
					item.Click += StatusTimeframe_Click;
					// Exactly the item whose ID equals the current timeframe ID is checked; if
					// none matches, nothing is checked.
					item.Checked = timeFrame.ID == currentTimeframeID;
					if (timeFrame.Group == defaultGroup)
					{
						menu.Items.Add(item);
					}
					else
					{
						otherItems.Add(item);
					}
				}
			}
			if (otherItems.Count > 0)
			{
				menu.Items.Add(new ToolStripSeparator());
				ToolStripMenuItem otherItem = new ToolStripMenuItem();
				otherItem.Text = "Other Timeframes";
				otherItem.DropDownItems.AddRange(otherItems.ToArray());
				menu.Items.Add(otherItem);
			}
			// count is reused for the user timeframe list, and the separator is added only when
			// that list is non-empty.
			count = MTSettings.UserTimeFrames.Count;
			if (count > 0)
			{
				menu.Items.Add(new ToolStripSeparator());
			}
			for (int j = 0; j < count; j++)
			{
				TimeFrame userTimeFrame = MTSettings.UserTimeFrames[j];
				ToolStripMenuItem userItem = new ToolStripMenuItem();
				userItem.Name = userTimeFrame.ID;
				userItem.Text = userTimeFrame.Name;
				userItem.Tag = userTimeFrame.ID;
				userItem.Click += StatusTimeframe_Click;
				menu.Items.Add(userItem);
				userItem.Checked = userTimeFrame.ID == currentTimeframeID;
			}
		}
		catch (Exception ex)
		{
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex);
		}
	}

	/// <summary>
	/// Moves the StateChanged subscription from the previous streamer to the current one. The old
	/// handler is removed when UnsubscribeOnly is true or when StreamerID differs from
	/// LastStreamerID. A new handler is attached only when UnsubscribeOnly is false. Passing true
	/// therefore only detaches, which is how OnFormClosed uses it.
	/// </summary>
	private void GetStreamerStateUpdates(bool UnsubscribeOnly)
	{
		try
		{
			// The old streamer is found again through LastStreamerID rather than through
			// LeftGridUC.CurrentStreamer, because the grid may already point at the new one.
			if (!string.IsNullOrWhiteSpace(LastStreamerID) && (UnsubscribeOnly || LastStreamerID != StreamerID))
			{
				Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(LastStreamerID);
				if (streamer != null)
				{
					streamer.StateChanged -= Streamer_StateChanged;
				}
			}
			// Subscribes only when StreamerID is a site ID known to SiteExists; LastStreamerID
			// is updated only once a handler is actually attached.
			if (Program.CurrentApp.SiteExists(StreamerID) && !UnsubscribeOnly)
			{
				Streamer.Streamer currentStreamer = LeftGridUC.CurrentStreamer;
				if (currentStreamer != null)
				{
					currentStreamer.StateChanged += Streamer_StateChanged;
					LastStreamerID = StreamerID;
				}
			}
		}
		catch (Exception ex)
		{
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex);
		}
	}

	/// <summary>
	/// Returns true only when a typed key should open symbol entry: no ribbon text field has focus,
	/// neither Alt nor Control is held, and the character is accepted by IsValidSymbolStart. For
	/// example, pressing A with no modifiers opens the popup prefilled with "A".
	/// </summary>
	private bool ProcessShowTypedSymbol(Keys keyData)
	{
		bool result = false;
		string keyChar = WinAPI.VirtualKeyToChar(keyData);
		if (!EditingTextSoNoNewSymbol && (keyData & Keys.Alt) == 0 && (keyData & Keys.Control) == 0 && MTUtil.IsValidSymbolStart(keyChar))
		{
			result = true;
			ShowTypedSymbol(keyChar);
		}
		return result;
	}

	/// <summary>
	/// Opens a text-entry popup prefilled with the typed characters. The callback ignores its bool
	/// argument, uppercases the input, parses it into symbols and switches the window to the first
	/// one only. Blank input or an empty parse result leaves the symbol unchanged.
	/// </summary>
	private void ShowTypedSymbol(string startSymbol)
	{
		Action<string, bool> valuesProcessedCallback = delegate(string symbol, bool dummy)
		{
			if (!string.IsNullOrWhiteSpace(symbol))
			{
				List<string> list = MTUtil.ParseSymbolsToArray(symbol.ToUpperInvariant()).ToList();
				if (list != null && list.Count >= 1)
				{
					ChangeSymbol(list[0]);
				}
			}
		};
		Point location = base.Location;
		// Puts the popup 30 pixels up and left of the window centre, e.g. a window at (100,100)
		// sized 800x600 gives (470,370).
		location.X += base.Width / 2 - 30;
		location.Y += base.Height / 2 - 30;
		TextEntrySelector.ShowCustText(this, startSymbol, valuesProcessedCallback, location, string.Format("New {0} Symbol", DisplayType), string.Format("Enter the new <A href=\"HELP:symbology\">symbol</A> for this {0} window", DisplayType), "Symbol:", null, "ABCDEFGHIJKLMNOPQRSTUVWZYZ", TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.SingleSymbol | TextEntrySelector.EntryType.ShowOptionChain, DialogResult.OK, LookupSource);
	}

	/// <summary>
	/// Ctrl with plus or minus, on the numpad or the main keys and with or without Shift, changes
	/// the grid font by 0.5 in either direction. It always returns false, so the key is never
	/// reported as handled here.
	/// </summary>
	protected bool ProcessShortcuts(Keys keyData)
	{
		switch (keyData)
		{
		case Keys.Control | Keys.Add:
		case Keys.Control | Keys.Oemplus:
		case Keys.Control | Keys.Shift | Keys.Oemplus:
			GridFontChange(0.5);
			break;
		case Keys.Control | Keys.Subtract:
		case Keys.Control | Keys.OemMinus:
		case Keys.Control | Keys.Shift | Keys.OemMinus:
			GridFontChange(-0.5);
			break;
		}
		return false;
	}

	/// <summary>
	/// Asks the window's own streamer when the chain-uses-quote-source setting is on, otherwise the
	/// default option source. streamerID is passed by ref, so the status text names whatever source
	/// the request settled on. Status is set only when the request returns true, and the name stays
	/// empty if the site is unknown.
	/// </summary>
	private void RequestOptionChain(string symbol, bool BypassCache)
	{
		string streamerID = (MTSettings.OPT_ChainUseQuoteSource ? StreamerID : MTSettings.DefaultOptionSourceID);
		if (MTSettings.OptionChains.RequestOptionChain(symbol, OnReceivedOptionChain, ref streamerID, BypassCache))
		{
			string sourceName = "";
			SiteSettingsGeneric site = MTSettings.CurrentApp.GetSite(streamerID);
			if ((object)site != null)
			{
				sourceName = ((MTFileInfoHeader)site).ShortName;
			}
			SetStatus(string.Format(MTTranslate.Main.GetMiscString("OPTCHAINREQUESTING", "Requesting Option Chain for {0} from {1}", true), symbol, sourceName));
		}
	}

	/// <summary>
	/// Subscribing here is the same as subscribing to LeftGridUC.StreamerIDChanged; the right grid
	/// is not included.
	/// </summary>
	public event EventHandler StreamerIDChanged
	{
		add
		{
			LeftGridUC.StreamerIDChanged += value;
		}
		remove
		{
			LeftGridUC.StreamerIDChanged -= value;
		}
	}

	/// <summary>
	/// Attaches the handler to both grids, so it fires for changes from either side.
	/// </summary>
	public event SubChangedHandler SubChanged
	{
		add
		{
			LeftGridUC.SubChanged += value;
			RightGridUC.SubChanged += value;
		}
		remove
		{
			LeftGridUC.SubChanged -= value;
			RightGridUC.SubChanged -= value;
		}
	}

	/// <summary>
	/// Only the left grid's quote-activity changes are forwarded.
	/// </summary>
	public event EventHandler QuotesActiveChanged
	{
		add
		{
			LeftGridUC.QuotesActiveChanged += value;
		}
		remove
		{
			LeftGridUC.QuotesActiveChanged -= value;
		}
	}

	/// <summary>
	/// Short-circuits: once an earlier handler has reported the key handled, typed-symbol
	/// processing is skipped. Because ProcessShortcuts always returns false, only existingResult
	/// can cause that skip.
	/// </summary>
	protected bool OnCustProcessCmdKey(ref Message msg, Keys keyData, bool existingResult)
	{
		bool flag = existingResult || ProcessShortcuts(keyData);
		return flag || ProcessShowTypedSymbol(keyData);
	}

	/// <summary>
	/// Runs after the base layout load: starts the status bar, syncs the ribbon check boxes,
	/// replays the current symbol, pushes refresh interval and timeframe to both grids and the
	/// quote panel, then refreshes the chain ribbon controls and applies the chain type.
	/// initLayoutLoaded is set last, so it is true only if every step succeeded.
	/// </summary>
	protected override void OnLayoutLoaded()
	{
		try
		{
			base.OnLayoutLoaded();
			StatusBar.Start();
			ribCbShowStatusBar.Checked = StatusBar.Visible;
			ribCBShowNSOptions.Checked = ChainIncludeNSOptions;
			UpdateFontTootips();
			SetCaptionAsync();
			_symbolChangedHandler(null, Symbol);
			LeftGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
			// Self-assignment sends the stored timeframe ID through the property setter again; the
			// right grid gets the same treatment below.
			LeftGridUC.AutoRefreshTimeFrameID = LeftGridUC.AutoRefreshTimeFrameID;
			RightGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
			RightGridUC.AutoRefreshTimeFrameID = RightGridUC.AutoRefreshTimeFrameID;
			quotePanel.StreamRefreshInterval = StreamRefreshInterval;
			UpdateChainType();
			UpdateRibChainSpread();
			UpdateRibChainStrike();
			UpdateRibChainExpire(1);
			UpdateRibChainExpire(2);
			UpdateSide();
			SetChainType(ChainType, MTSettings.OPT_ChainAutoCollapse);
			initLayoutLoaded = true;
		}
		catch (Exception ex)
		{
			// Errors are always logged, and shown to the user only while the window is still open
			// and the application is not shutting down.
			MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
			if (!base.IsClosed && !MTSettings.CurrentApp.InShutdown)
			{
				actions |= MTErrorObj.Actions.ShowToUser;
			}
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex);
		}
	}

	/// <summary>
	/// Clearing IgnoreCMBSiteChange lets later source-combo changes reach
	/// ribCmbSource_SelectedIndexChanged. PopulateSources is posted to the UI queue rather than run
	/// inline.
	/// </summary>
	protected override void OnLoadCompleted(EventArgs e)
	{
		base.OnLoadCompleted(e);
		IgnoreCMBSiteChange = false;
		UIPost(PopulateSources, null);
		PopulateChainType();
	}

	/// <summary>
	/// The status bar is stopped only when neither the base class nor any handler cancelled the
	/// close.
	/// </summary>
	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		base.OnFormClosing(e);
		if (!e.Cancel)
		{
			StatusBar.Stop();
		}
	}

	/// <summary>
	/// Detaches the settings handlers, disposes the LED updater and drops the streamer StateChanged
	/// subscription.
	/// </summary>
	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		base.OnFormClosed(e);
		MTSettings.WindowManagementChanged -= MTSettings_WindowManagementChanged;
		MTSettings.OptChainSettingsChanged -= MTSettings_OptChainSettingsChanged;
		if (LEDUpdater != null)
		{
			LEDUpdater.Dispose();
		}
		GetStreamerStateUpdates(UnsubscribeOnly: true);
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		// Panels are resized only after loading and while the window is still open and not
		// disposed.
		if (base.IsLoaded && !base.IsClosed && !base.IsDisposed)
		{
			ResizePanels();
		}
	}

	/// <summary>
	/// Copies the underlying price from the quote panel into the current chain. For buy-writes, bid
	/// and ask are updated separately and the center grid is repainted if either changed. For other
	/// chain types the last price and its timestamp are updated and the strategy is recalculated. A
	/// zero value is never copied, so a Last of 0.0 keeps the previous price.
	/// </summary>
	private void QuotePanel_DataChanged(IMTData dataSource, EventArgs e)
	{
		if ((MTSymbol)CurrentChain == (MTSymbol)null)
		{
			return;
		}
		bool changed = false;
		if (ChainType == OptionChainType.BuyWrite)
		{
			if (CurrentChain.UnderlyingBid != ((IMTExposedSymbolData)quotePanel.CurrentSymData).Bid && ((IMTExposedSymbolData)quotePanel.CurrentSymData).Bid != 0.0)
			{
				CurrentChain.UnderlyingBid = ((IMTExposedSymbolData)quotePanel.CurrentSymData).Bid;
				changed = true;
			}
			if (CurrentChain.UnderlyingAsk != ((IMTExposedSymbolData)quotePanel.CurrentSymData).Ask && ((IMTExposedSymbolData)quotePanel.CurrentSymData).Ask != 0.0)
			{
				CurrentChain.UnderlyingAsk = ((IMTExposedSymbolData)quotePanel.CurrentSymData).Ask;
				changed = true;
			}
			if (changed)
			{
				CenterGrid.Invalidate();
			}
		}
		else if (CurrentChain.UnderlyingPrice != ((IMTExposedSymbolData)quotePanel.CurrentSymData).Last && ((IMTExposedSymbolData)quotePanel.CurrentSymData).Last != 0.0)
		{
			if (MTLogging.Level(20))
			{
				Trace.WriteLine($"OPTIONCHAINWINDOW - Updating Underlying Price for {((MTSymbol)CurrentChain).Symbol} from {CurrentChain.UnderlyingPrice} to {((IMTExposedSymbolData)quotePanel.CurrentSymData).Last}");
			}
			CurrentChain.UnderlyingPrice = ((IMTExposedSymbolData)quotePanel.CurrentSymData).Last;
			CurrentChain.UnderlyingPriceDate = quotePanel.CurrentSymData.TimeStamp;
			StrategyRecalc(CurrentChainStrategy, true);
		}
	}

	/// <summary>
	/// Pressing START with no source selected un-presses the button and shows a warning without
	/// touching the grids. When starting, refresh periods are pushed again. In every other case
	/// both grids and the quote panel are switched on or off to match the button.
	/// </summary>
	private void ribToggleStart_Click(object sender, EventArgs e)
	{
		if (ribToggleStart.Pressed && string.IsNullOrWhiteSpace(StreamerID))
		{
			ribToggleStart.Pressed = false;
			string messageText = string.Format("No Data Soure selected.");
			string heading = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the Option Chain window ribbon, then try clicking START again");
			TaskDialog.TaskDialog.ShowTaskDialogBox(null, $"Option Chain - no source - {"ChartPattern Trader"}", messageText, heading, null, null, null, null, null, eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning);
			return;
		}
		if (ribToggleStart.Pressed)
		{
			((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
			ribToggleStart.SmallImage = new Bitmap(Resources.StopSmall);
			LeftGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
			RightGridUC.UpdateStreamRefreshPeriod(StreamRefreshInterval);
		}
		else
		{
			((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("START", "START", true);
			ribToggleStart.SmallImage = new Bitmap(Resources.StartSmall);
		}
		LeftGridUC.SetQuotesActive(ribToggleStart.Pressed, true);
		RightGridUC.SetQuotesActive(ribToggleStart.Pressed, true);
		quotePanel.SetQuotesActive(ribToggleStart.Pressed, true);
	}

	/// <summary>
	/// Only a Disconnected state caused by an aborted login stops quotes, and only on the two
	/// grids; every other state change is ignored.
	/// </summary>
	private void Streamer_StateChanged(object sender, Streamer.Streamer.StateChangedEventArgs e)
	{
		StreamerStates newState = e.NewState;
		if (newState != StreamerStates.Disconnected)
		{
			return;
		}
		if (sender is Streamer.Streamer && (sender as Streamer.Streamer).LoginAborted)
		{
			LeftGridUC.QuotesActive = false;
			RightGridUC.QuotesActive = false;
		}
	}

	/// <summary>
	/// Each combo item's Tag holds a SiteSettingsGeneric. The selection changes StreamerID and the
	/// remembered option-chain source, but only when changes are not being ignored, an item is
	/// selected and its site ID differs from the current StreamerID.
	/// </summary>
	private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			int selectedIndex = ribCmbSource.SelectedIndex;
			if (!IgnoreCMBSiteChange && selectedIndex >= 0)
			{
				SiteSettingsGeneric siteSettingsGeneric = ribCmbSource.Items[selectedIndex].Tag as SiteSettingsGeneric;
				if ((object)siteSettingsGeneric != null && ((MTFileInfoHeader)siteSettingsGeneric).ID != StreamerID)
				{
					if (MTLogging.Level(GROUP_COUNTER_INC))
					{
						Trace.WriteLine($"OPTIONCHAIN - ribCmbSource_SelectedIndexChanged Changing StreamerID from {StreamerID} to {((MTFileInfoHeader)siteSettingsGeneric).ID}");
					}
					StreamerID = ((MTFileInfoHeader)siteSettingsGeneric).ID;
					MTSettings.LastOptChainSourceID = ((MTFileInfoHeader)siteSettingsGeneric).ID;
				}
			}
		}
		catch (Exception ex)
		{
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex);
		}
	}

	/// <summary>
	/// Runs later on the UI thread and brings the start button and LED subscription into line with
	/// QuotesActive and StreamerID. It returns early, leaving the button as it is, when there is no
	/// current streamer or when a snapshot streamer has a refresh interval of 99999999. The LED
	/// handler is attached only when not already subscribed, which avoids double delivery. Pressed
	/// is written only when it differs from the wanted state.
	/// </summary>
	private void QuoteGrid_QuotesActiveChanged(object sender, EventArgs e)
	{
		UIPost((SendOrPostCallback)delegate
		{
			if (!base.IsClosed && !base.IsDisposed)
			{
				if (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID))
				{
					if (CurrentStreamer == null || (LeftGridUC.IsSnapshotStreamer && StreamRefreshInterval == 99999999))
					{
						return;
					}
					if (!LEDUpdater.IsLEDChangedSubscribed)
					{
						LEDUpdater.LEDChanged += LEDUpdater_LEDChanged;
					}
					((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
					ribToggleStart.SmallImage = new Bitmap(Resources.StopSmall);
				}
				else
				{
					LEDUpdater.LEDChanged -= LEDUpdater_LEDChanged;
					((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("START", "START", true);
					ribToggleStart.SmallImage = new Bitmap(Resources.StartSmall);
				}
				if (ribToggleStart.Pressed != (QuotesActive && !string.IsNullOrWhiteSpace(StreamerID)))
				{
					ribToggleStart.Pressed = QuotesActive && !string.IsNullOrWhiteSpace(StreamerID);
				}
			}
		}, null);
	}

	private void ribTxtSymbol_ChangeCommitted(object sender, EventArgs e)
	{
		// A commit within 200 ms of the popup opening is ignored unless it carries
		// SymbolRibbonTextEventArgs. If ChangeSymbol rejects the text, the box reverts to the
		// current symbol.
		if (!((object)e is MTSymbolRibbonTextBox.SymbolRibbonTextEventArgs) && DateTime.Now.Subtract(ribTxtSymbol.PopupWasActivatedAt) < TimeSpan.FromMilliseconds(200.0))
		{
			return;
		}
		if (!ChangeSymbol(ribTxtSymbol.Text.ToUpperInvariant()))
		{
			ribTxtSymbol.Text = StrSymbol;
		}
	}

	private void ribItem_LostFocus(object sender, EventArgs e)
	{
		// Losing focus lets typed keys open the symbol popup again; gaining focus below blocks it.
		EditingTextSoNoNewSymbol = false;
	}

	private void ribItem_GotFocus(object sender, EventArgs e)
	{
		EditingTextSoNoNewSymbol = true;
	}

	private void StatusMarketCountdown_Click(object sender, EventArgs e)
	{
		TimeframeMenu.Show(Control.MousePosition);
	}

	/// <summary>
	/// The "---default---" sentinel clears the timeframe override on both grids and the quote
	/// panel. Any other non-blank Tag is applied to all three. Senders that are not menu items, or
	/// that have no string Tag, are ignored.
	/// </summary>
	private void StatusTimeframe_Click(object sender, EventArgs e)
	{
		try
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if ((object)menuItem == null)
			{
				return;
			}
			string timeframeID = menuItem.Tag as string;
			if (!string.IsNullOrWhiteSpace(timeframeID))
			{
				if (timeframeID == "---default---")
				{
					LeftGridUC.AutoRefreshTimeFrameID = null;
					RightGridUC.AutoRefreshTimeFrameID = null;
					quotePanel.AutoRefreshTimeFrameID = null;
					return;
				}
				LeftGridUC.AutoRefreshTimeFrameID = timeframeID;
				RightGridUC.AutoRefreshTimeFrameID = timeframeID;
				quotePanel.AutoRefreshTimeFrameID = timeframeID;
			}
		}
		catch (Exception ex)
		{
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex);
		}
	}

	/// <summary>
	/// The status bar shows the left grid's override, or the streamer's own timeframe when there is
	/// no override. With neither, the status bar keeps its value.
	/// </summary>
	private void QuoteGrid_AutoRefreshTimeFrameIDChanged(object sender, EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(LeftGridUC.AutoRefreshTimeFrameID))
		{
			Streamer.Streamer currentStreamer = LeftGridUC.CurrentStreamer;
			if (currentStreamer != null && currentStreamer.StreamerTimeframe != (TimeFrame)null)
			{
				StatusBar.TimeframeID = currentStreamer.StreamerTimeframe.ID;
			}
		}
		else
		{
			StatusBar.TimeframeID = LeftGridUC.AutoRefreshTimeFrameID;
		}
	}

	/// <summary>
	/// Builds the LED image at once but hands the UI update to delayedActionLED. The window state
	/// is checked again inside the delayed action because it may have closed in between. TryEnter
	/// with a 50 ms timeout skips the update if LEDLock is busy instead of blocking.
	/// </summary>
	private void LEDUpdater_LEDChanged(object sender, LEDChangedEventArgs e)
	{
		try
		{
			if (base.IsClosed || !base.IsHandleCreated || base.IsDisposed || !LEDUpdater.IsLEDChangedSubscribed)
			{
				return;
			}
			if (base.SyncContext == null || (object)StreamerLED == null)
			{
				return;
			}
			Image newImage = StreamerLED.GetImage(e.LEDType, e.FadeLevel);
			delayedActionLED.ActionDelayedRestart(delegate
			{
				try
				{
					if (!base.IsClosed && base.IsHandleCreated && !base.IsDisposed && LEDUpdater.IsLEDChangedSubscribed && Monitor.TryEnter(LEDLock, 50))
					{
						try
						{
							if ((object)LEDPicStatus == null || (RibbonItem)ribToggleStart == (RibbonItem)null)
							{
								return;
							}
							LEDPicStatus.Image = newImage;
							// The start button image follows the LED unless it is paused while
							// themed and the themed-LED setting is off.
							if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
							{
								ribToggleStart.SmallImage = newImage;
							}
						}
						finally
						{
							Monitor.Exit(LEDLock);
						}
					}
				}
				catch (Exception ex2)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex2);
				}
			});
		}
		catch (Exception ex)
		{
			MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
		}
	}

	private void QuoteGrid_UpdateRowProcessed(object sender, EventArgs e)
	{
		// Every processed row update pulses the LED.
		LEDUpdater.UpdateLED(null, true);
	}

	/// <summary>
	/// Keeps the two grids on the same view: the grid that changed saves its view, and the view is
	/// copied to the other grid, mirrored when MirrorView is set. All three grids are then
	/// repopulated. inCurrentViewChanged guards against re-entry if setting the other grid's
	/// CurrentView raises this event again. The finally block always clears that flag.
	/// </summary>
	private void QuoteGrid_CurrentViewChanged(object sender, EventArgs e)
	{
		if (inCurrentViewChanged || IsLayoutLoadPending || !base.IsLoaded || base.IsClosed || base.IsDisposed)
		{
			return;
		}
		if (!(sender is BaseQuoteGridUC baseQuoteGridUC))
		{
			return;
		}
		try
		{
			try
			{
				inCurrentViewChanged = true;
				baseQuoteGridUC.SaveView();
				if (baseQuoteGridUC == LeftGridUC)
				{
					RightGridUC.CurrentView = (MirrorView ? baseQuoteGridUC.CurrentView.Mirror() : baseQuoteGridUC.CurrentView);
				}
				else if (baseQuoteGridUC == RightGridUC)
				{
					LeftGridUC.CurrentView = (MirrorView ? baseQuoteGridUC.CurrentView.Mirror() : baseQuoteGridUC.CurrentView);
				}
				RightGridUC.RepopulateEverything();
				LeftGridUC.RepopulateEverything();
				CenterGridUC.RepopulateEverything();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Shutdown, null, null, ex);
			}
		}
		finally
		{
			inCurrentViewChanged = false;
		}
	}

	private void QuoteGrid_AfterCollapse(object sender, RowColEventArgs e)
	{
		UpdateCollapse(sender as C1FlexGrid, e);
	}

	private void QuoteGrid_StreamerIDChanged(object sender, EventArgs e)
	{
		if (MTLogging.Level(GROUP_COUNTER_INC))
		{
			// The log tag says Window_StreamerIDChanged; it is this handler.
			Trace.WriteLine($"OptionChainWindow.Window_StreamerIDChanged RECEIVED PORTSymbol={StrSymbol}, WinID={base.WinID}", "~INF~");
		}
		// Reuses the quote-activity handler to resync the start button and LED for the new
		// streamer.
		QuoteGrid_QuotesActiveChanged(sender, e);
		LeftGridUC.AutoRefreshTimeFrameID = LeftGridUC.AutoRefreshTimeFrameID;
		Streamer.Streamer currentStreamer = LeftGridUC.CurrentStreamer;
		// Refresh controls are shown only when the streamer exists and bit 1 of SupportedSnapTypes
		// is set.
		if (currentStreamer == null || ((long)currentStreamer.SupportedSnapTypes & 1L) == 0L)
		{
			ribBtManualRefresh.Visible = false;
			ribRefreshRate.Visible = false;
			ribFreqSeparator.Visible = false;
			ribStartSeparator.Visible = false;
		}
		else
		{
			ribBtManualRefresh.Visible = true;
			ribRefreshRate.Visible = true;
			ribFreqSeparator.Visible = true;
			ribStartSeparator.Visible = true;
		}
		LEDUpdater.SetStreamer(StreamerID);
		// The combo selection is moved to the new streamer's site, matched by name through
		// IndexOf. The StateChanged subscription is then moved, on the UI thread.
		UIPost((SendOrPostCallback)delegate
		{
			if (!base.IsClosed && !base.IsDisposed)
			{
				if (ribCmbSource.Items.Count > 0)
				{
					SiteSettingsGeneric selectedSite = null;
					if ((RibbonItem)ribCmbSource.SelectedItem != (RibbonItem)null)
					{
						selectedSite = ((RibbonItem)ribCmbSource.SelectedItem).Tag as SiteSettingsGeneric;
					}
					SiteSettingsGeneric site = null;
					if (StreamerID != null)
					{
						site = MTSettings.CurrentApp.GetSite(StreamerID);
					}
					if ((object)selectedSite != (object)site && (object)site != null)
					{
						if (MTLogging.Level(GROUP_COUNTER_INC))
						{
							Trace.WriteLine($"OptionChainWindow.Window_StreamerIDChanged Changing CMB Selection from {ribCmbSource.SelectedItem} to {site}, PORTSymbol={StrSymbol}, WinID={base.WinID}", "~INF~");
						}
						ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(((MTFileInfoHeader)site).Name);
					}
				}
				GetStreamerStateUpdates(UnsubscribeOnly: false);
			}
		}, null);
	}

	/// <summary>
	/// Collects the symbols of the selected row range, skipping rows whose UserData is not a
	/// QuoteRowManager, and runs the default menu action on them. Nothing happens when the
	/// selection is invalid.
	/// </summary>
	private void QuoteGrid_ItemActivate(object sender, EventArgs e)
	{
		if (sender is BaseQuoteGridUC)
		{
			BaseGrid grid = (sender as BaseQuoteGridUC).Grid;
			if (!grid.IsSelectionValid)
			{
				return;
			}
			List<MTSymbol> list = new List<MTSymbol>();
			for (int i = grid.Selection.r1; i <= grid.Selection.r2; i++)
			{
				if (grid.Rows[i].UserData is QuoteRowManager quoteRowManager)
				{
					list.Add(quoteRowManager.mtSymbol);
				}
			}
			MainAction(DefaultMenuAction, list);
		}
	}
}
