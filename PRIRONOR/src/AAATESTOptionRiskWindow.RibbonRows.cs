/*
 * Hosts the option risk window's ribbon handlers, its settings and streamer event responses, the
 * editing of its position rows and the saving of its layout. Work that touches controls from
 * settings, theme, streamer or LED events is queued with UIPost, and each queued delegate first
 * returns if the window has been closed or disposed. Adding, editing, reversing or removing rows
 * changes the Opt list and then, in that order, calls SyncSymbols (where SymData may need
 * sharing), Populate and ResetTheChart, so the grid and chart are rebuilt from the updated list.
 * GetParams copies the window state, chart lines and rows into an MTLayoutOptionRisk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Themes;
using System.Linq;
using System.ComponentModel;
using C1.Win.C1FlexGrid;
using System.Text;
using System.Diagnostics;
using System.Threading;
using Microsoft.CSharp;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.MTLookup;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using PRIRONOR.TaskDialog;

namespace PRIRONOR
{
	public partial class AAATESTOptionRiskWindow
		: TradeWindowBase, IMessageFilter
		, ISharableObject
	{
		/// <summary>
		/// Responds to a new data source: assigning AutoRefreshTimeFrameID to itself runs its
		/// setter again with the current value, and the manual refresh button, refresh rate box and
		/// both separators are shown only for a snapshot streamer.
		/// </summary>
		private void Window_StreamerIDChanged(object sender, EventArgs e)
		{
			quotePanel.AutoRefreshTimeFrameID = quotePanel.AutoRefreshTimeFrameID;

			bool res;
			ribBtManualRefresh.Visible = ribRefreshRate.Visible = ribFreqSeparator.Visible = ribStartSeparator.Visible = res = IsSnapshotStreamer;
			LEDUpdater.SetStreamer(StreamerID);
			UIPost(delegate(object A)
			       	{
			       		if (IsClosed || IsDisposed)
			       			return;
			       		SiteSettingsGeneric win = null;
			       		if ((ribCmbSource != null) && (ribCmbSource.SelectedItem != null))
			       		{
			       			win = ribCmbSource.SelectedItem.Tag as SiteSettingsGeneric;
			       		}
			       		// With no current streamer num stays null, so the source combo keeps its
			       		// current selection.
			       		SiteSettingsGeneric num = (CurrentStreamer == null) ? (SiteSettingsGeneric)null : MTSettings.CurrentApp.GetSite(StreamerID);
			       		if ((win != num) && (num != null))
			       		{
			       			if (MTLogging.Level(10))
			       				System.Diagnostics.Debug.WriteLine(
			       					string.Format("Window_StreamerIDChanged Changing CMB Selection from {0} to {1}", win, num));
			       			// Setting SelectedIndex raises ribCmbSource_SelectedIndexChanged,
			       			// which returns early when the selected tag's ID already equals
			       			// StreamerID, so this only moves the displayed selection.
			       			ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(num.Name);
			       		}
			       	}
				, null, MTErrorObj.Actions.ShowToUser);
		}

		/// <summary>
		/// Rebuilds the time converter from the newly chosen display time zone.
		/// </summary>
		void MTSettings_DisplayTimeZoneIDChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			TimeConvert = null;
			TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
		}

		private void MTSettings_AppCultureChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// SetCulture runs before UpdateDisplayFormats so the formats are rebuilt under the new
			// culture.
			UIPost(delegate(object A)
			       	{
			       		if (IsClosed || IsDisposed)
			       			return;
			       		SetCulture(MTSettings.AppCultureName, true);
			       		UpdateDisplayFormats();
			       	}, null, MTErrorObj.Actions.ShowToUser);
		}

		/// <summary>
		/// Reapplies theme-dependent look: ribbon items are updated through two per-item callbacks
		/// that return a number for ribBtAddOption, ribRecenter and the font buttons and 0 for the
		/// rest, then the scroll bar, tooltips and trade button colors follow.
		/// </summary>
		protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
		{
			UIPost(delegate(object A)
			       	{
			       		if (IsClosed || this.IsDisposed)
			       			return;
			       		UpdateRibbonItems(delegate(C1Theme theme, RibbonItem item)
			       		                  	{
			       		                  		if (item == ribBtAddOption)
			       		                  			return 99d;
			       		                  		if (item == ribRecenter)
			       		                  			return 0.9;
			       		                  		if ((item == ribBtFontGrow) || (item == ribBtFontShrink))
			       		                  			return 0.99;
			       		                  		return 0d;
			       		                  	},
			       		                  delegate(C1Theme theme, RibbonItem item)
			       		                  	{
			       		                  		if (item == ribBtAddOption)
			       		                  			return 99d;
			       		                  		return 0d;
			       		                  	});
			       		MainScrollBar.SetTheme(IsThemed);
			       		// Without a theme the cached tooltip objects are dropped; with one they
			       		// are recolored for the new style.
			       		if (!this.IsThemed)
			       			_toolTip = null;
                      else
			       			ColorToolTip(ToolTip, NewStyle);
			       		if (!this.IsThemed)
			       			_WinToolTip = null;
                      else
			       			ColorToolTip(WinToolTip, NewStyle);
			       		SetColorTradeButtons();
			       	}, null, MTErrorObj.Actions.ShowToUser);
		}

		void MTSettings_TypeFormatChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateDisplayFormats();
		}

		/// <summary>
		/// Coalesces LED updates: only the event that raises LEDUpdaterCount from 0 to 1 posts a UI
		/// update, and later events are dropped until that update resets the count. For example,
		/// three LED changes arriving before the UI thread runs produce one image refresh, which
		/// reads the LED state current at that moment.
		/// </summary>
		void LEDUpdater_LEDChanged(object sender, LEDChangedEventArgs e)
		{
			if ((!IsClosed && IsHandleCreated && !IsDisposed) && LEDUpdater.IsLEDChangedSubscribed)
			{
				SynchronizationContext currentContext = SyncContext;
				var LED = StreamerLED;
				if ((currentContext != null) && (LED != null))
				{
					if (1 == Interlocked.Increment(ref LEDUpdaterCount))
					{
						if (!UIPost(delegate(object A)
						       	{
						       		try
						       		{
						       			// State is checked again on the UI thread because the
						       			// window may close or unsubscribe between posting and
						       			// running.
						       			if (!(!IsClosed && IsHandleCreated && !IsDisposed) || !LEDUpdater.IsLEDChangedSubscribed)
						       				return;
						       			if (ribToggleStart == null)
						       				return;
						       			var image = LED.GetImage(LEDUpdater.CurrentLEDType, LEDUpdater.LEDFadeLevel);
						       			// The image is left unchanged only when the LED is paused,
						       			// the window is themed and UpdateLEDForThemed is off.
						       			if (!pauseLED || !IsThemed || MTSettings.UpdateLEDForThemed)
						       				ribToggleStart.SmallImage = image;
						       		}
						       		finally
						       		{
						       			// Resetting in finally keeps later LED events able to post
						       			// even if getting the image throws.
						       			Interlocked.Exchange(ref LEDUpdaterCount, 0);
						       		}
						       	}, null, MTErrorObj.Actions.ShowToUser))
						{
							// UI Operation did not start
							Interlocked.Exchange(ref LEDUpdaterCount, 0);
						}
					}
				}
			}
		}
		#region "Events"

		public event EventHandler QuotesActiveChanged;

		protected virtual void OnQuotesActiveChanged(EventArgs e)
		{
			if (QuotesActiveChanged != null)
				QuotesActiveChanged(this, e);
		}

		/// <summary>
		/// Occurs when StreamerID changes
		/// </summary>
		public event EventHandler StreamerIDChanged;

		/// <summary>
		/// Raises the StreamerIDChanged event
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected virtual void OnStreamerIDChanged(EventArgs e)
		{
			// The StreamerIDChanged event itself is raised synchronously on the calling thread,
			// not through the posted delegate.
			UIPost(delegate(object A)
			       	{
			       		if (IsClosed || IsDisposed)
			       			return;
			       	}, null, MTErrorObj.Actions.ShowToUser);
			if (StreamerIDChanged != null)
				StreamerIDChanged(this, e);
		}

		#endregion

		#region "Event Handlers"

		private void ribToggleStart_Click(object sender, EventArgs e)
		{
			// Starting with no data source is refused: the toggle is released, a warning is shown
			// and SetQuotesActive is not called.
			if (ribToggleStart.Pressed &&
			    string.IsNullOrWhiteSpace(StreamerID))
			{
				ribToggleStart.Pressed = false;
				string MTStr = string.Format("No Data Soure selected.");
				string MTStrEx = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the window ribbon, then try clicking START again");
				PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(null, "Option Risk Window - no source - ChartPattern Trader", MTStr, MTStrEx,
				                           null, null, null, null, null,
				                           eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning, 0, null, false);

				return;
			}
			// The button label names the action a further click would take, so a pressed toggle
			// reads STOP.
			if (ribToggleStart.Pressed)
			{
				ribToggleStart.Text = MTTranslate.Main.GetMiscString("STOP", "STOP");
			}
			else
			{
				ribToggleStart.Text = MTTranslate.Main.GetMiscString("START", "START");
			}
			
			SetQuotesActive(ribToggleStart.Pressed);
		}

		private void ribTxtSymbol_ChangeCommitted(object sender, EventArgs e)
		{
			// A commit that does not carry the symbol textbox's own event args is ignored within
			// 200 ms of the popup being activated.
			if (!(e is MTSymbolRibbonTextBox.SymbolRibbonTextEventArgs))
			{
				if (DateTime.Now - ribTxtSymbol.PopupWasActivatedAt < TimeSpan.FromMilliseconds(200))
					return;
			}
			// The symbol is uppercased before ChangeSymbol; if the change is rejected the box is
			// reset to the current symbol.
			if (!ChangeSymbol(ribTxtSymbol.Text.ToUpperInvariant()))
				ribTxtSymbol.Text = StrSymbol;
		}

		private void ribCmbSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			int idx = ribCmbSource.SelectedIndex;
			// Skips changes while IgnoreCMBChange is set, when nothing is selected, or when the
			// selected source is already current.
			if (IgnoreCMBChange || (idx < 0))
				return;
			var newItem = ribCmbSource.Items[idx].Tag as SiteSettingsGeneric;
			if ((newItem == null) || (newItem.ID == StreamerID))
				return;
			if (MTLogging.Level(10))
				System.Diagnostics.Debug.WriteLine("OptionRiskWindow - ribCmbSource_SelectedIndexChanged Changing StreamerID from " + StreamerID + " to " + newItem.ID);
			StreamerID = newItem.ID;
			MTSettings.LastL1SourceID = newItem.ID;
		}

		private void ribColors_Click(object sender, EventArgs e)
		{
			// A toggle button is kept pressed when clicked again, so one color set always shows as
			// selected.
			if (sender is RibbonToggleButton)
				(sender as RibbonToggleButton).Pressed = true;
			var newItem = (sender as RibbonItem).Tag as ChartColorSet;
			if ((newItem == null) || (newItem.NodeID == ColorSetID))
				return;
			if (MTLogging.Level(10))
				System.Diagnostics.Debug.WriteLine("OptionRiskWindow - ribColors_SelectedIndexChanged Changing ColorSchemeID from " + ColorSetID + " to " + newItem.NodeID);
			ColorSetID = newItem.NodeID;
			// The chart is redrawn only when a different color set was chosen.
			RedrawChart(true);
		}

		private void ribColors_DropDown(object sender, EventArgs e)
		{
			// The color list is filled on first drop-down only; later drop-downs reuse it.
			if (ribColors.Items.Count == 0)
				PopulateRibColors();
		}

		private void ribRefreshRate_ValueChanged(object sender, EventArgs e)
		{
			// Ignores value changes before the window is loaded, so setting the control during
			// load does not push a refresh change to the streamer.
			if (!IsLoaded)
				return;
			StreamRefreshInterval = (int)ribRefreshRate.Value;
		}

		public int StreamRefreshInterval
		{
			get { return quotePanel.StreamRefreshInterval; }
			// The streamer receives the interval read back from the quote panel after assignment,
			// together with the panel's time frame, for the StreamSubID subscription.
			set
			{
				quotePanel.StreamRefreshInterval = value;
				if (CurrentStreamer != null)
					CurrentStreamer.ChangeRefresh(StreamSubID, quotePanel.StreamRefreshInterval, quotePanel.AutoRefreshTimeFrameID);
			}
		}

		private void ribBtManualRefresh_Click(object sender, EventArgs e)
		{
			// The quote panel always refreshes; the streamer is asked to refresh only when it is a
			// snapshot streamer and exists.
			quotePanel.ForceRefresh();
			if ((!IsSnapshotStreamer) || (CurrentStreamer == null))
				return;
			CurrentStreamer?.ForceRefresh(StreamSubID);
		}

		private void ribBtFontGrow_Click(object sender, EventArgs e)
		{
			// The grid font grows or shrinks in steps of half a point.
			GridFontChange(.5f);
		}

		private void ribBtFontShrink_Click(object sender, EventArgs e)
		{
			GridFontChange(-.5f);
		}

		private void ribSetDefault_Click(object sender, EventArgs e)
		{
			MTSettings.SaveFormDefault(this);
		}

		/// <summary>
		/// Marks that a ribbon text field is being edited; for a numeric edit it also records the
		/// control and its inner text box handle, otherwise both are cleared.
		/// </summary>
		private void ribItem_GotFocus(object sender, EventArgs e)
		{
			EditingTextSoNoNewSymbol = true;
			if (sender is MTRibNumericEdit)
			{
				NumSpinControl = sender as MTRibNumericEdit;
				NumSpinHandle = NumSpinControl.TextBox.Handle;
			}
			else
			{
				NumSpinControl = null;
				NumSpinHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Clears the editing flag and the recorded numeric control and handle when the field loses
		/// focus.
		/// </summary>
		private void ribItem_LostFocus(object sender, EventArgs e)
		{
			EditingTextSoNoNewSymbol = false;
			NumSpinControl = null;
			NumSpinHandle = IntPtr.Zero;
		}

		private void ribbonGroup3_DialogLauncherClick(object sender, EventArgs e)
		{
			MTSettings.ShowSettingsWindow(typeof (SettingsSourcesConfigure), StreamerID);
		}

		#endregion

		//********************************
		//this sub adds an option row to the grid
		private void ribBtAddOption_Click(object sender, EventArgs e)
		{
			AddOptionRow();
		}
		private void ribBtAddStock_Click(object sender, EventArgs e)
		{
			AddStockRow();
		}

		private void ribBtReverse_Click(object sender, EventArgs e)
		{
			Reverse();
		}
		

		private void ribBtRemoveRow_Click(object sender, EventArgs e)
		{
			RemoveRow();
		}

		/// <summary>
		/// Flips buy/sell on every row, turning long legs short and short legs long; failures are
		/// logged rather than shown to the user.
		/// </summary>
		private void Reverse()
		{
			try
			{
				var copy = new List<OptionRiskInfo>( Opt);
				
				foreach (var O in copy)
				{
					O.BuySell = !O.BuySell;
				}
				Populate();

				ResetTheChart();
			}
			catch(Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}
		private void AddOptionRow()
		{
			Point MousePosition = System.Windows.Forms.Cursor.Position;
			string UnderlyingSymbol = StrSymbol;
			// With no underlying symbol ("**NA**") no option can be added.
			if (UnderlyingSymbol == "**NA**")
					return;

			// Only index and option-type symbols are passed to the selector; for other types it
			// opens with no underlying.
			switch (MTSymbolContract.GetSymbolType(UnderlyingSymbol))
			{
				case SymbolType.Index:
				case SymbolType.Option:
				case SymbolType.FutureOpt:
				case SymbolType.OPTFUT:
					break;
						
				default:
					UnderlyingSymbol = null;
					break;
			}
		
			// The selector runs with a callback, and the row is added when the user confirms a
			// choice in AddFromChainSelection.
			OptionSymbolSelector.Show(this, MousePosition, UnderlyingSymbol, delegate(String optionSymbol, DialogResult Dr)
			       	{
			       		AddFromChainSelection(optionSymbol, Dr);
			       	}, null, true, false);
		}

		private void EditOptionRow(int rowIndex)
		{
			Point MousePosition = System.Windows.Forms.Cursor.Position;
			string UnderlyingSymbol = StrSymbol;
			// Grid fixed (header) rows and indexes past the end are not edited.
			if ((UnderlyingSymbol != "**NA**") && (rowIndex >= Grid.Rows.Fixed) && (rowIndex < Grid.Rows.Count))
			{
				switch (MTSymbolContract.GetSymbolType(UnderlyingSymbol))
				{
					case SymbolType.Index:
					case SymbolType.Option:
					case SymbolType.FutureOpt:
                    case SymbolType.OPTFUT:
						break;
						
					default:
						UnderlyingSymbol = null;
						break;
				}
		
				// The row's current symbol and index are kept in fields so EditFromChainSelection
				// can apply the chosen symbol or fall back to the original.
				initialEditOptSymbol = GetRowOptionRiskInfo(rowIndex)?.Symbol;
				currentEditRow = rowIndex;
				OptionSymbolSelector.Show(this, MousePosition, UnderlyingSymbol, delegate(String optionSymbol, DialogResult Dr)
				       	{
				       		EditFromChainSelection(optionSymbol, Dr);
				       	}, initialEditOptSymbol, true,true);
			}
		}

		private void AddStockRow()
		{
			try
			{
				// The stock price falls back from the quote panel's last price to
				// lastSymData.Last, then to 0.
				var price = quotePanel.QuoteLast;
				if(price ==0 )
					price = lastSymData?.Last ?? 0;
				// Adds a long 100-share stock row at that price.
				Opt.Add(new OptionRiskInfo(true, 100, price) {Symbol = StrSymbol});
				SyncSymbols();
				// A zero price sets resetStockAtPrice, so the entry price can be set once a real
				// quote arrives.
				if (price == 0)
					resetStockAtPrice = true;
				Populate();
				ResetTheChart();
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e, null);
			}
		}
	
		private void RemoveRow(int? row = null)
		{
			// Defaults to the grid's current row; fixed header rows and out-of-range rows are
			// ignored.
			int R = row ?? Grid.Row;
			if ((R>= Grid.Rows.Fixed) && (R < Grid.Rows.Count))
			{
				var O = GetRowOptionRiskInfo(R);
				// Nothing is rebuilt when the row maps to no OptionRiskInfo.
				if (O != null)
				{
					Opt.Remove(O);
					SyncSymbols();
					Populate();
					ResetTheChart();
				}
			}
		}
		
		private void AddFromChainSelection(String optionSymbol, DialogResult Dr)
		{
			// Cancelled or empty selections add nothing.
			if(string.IsNullOrWhiteSpace(optionSymbol) || (Dr != DialogResult.OK))
				return;
		
			try
			{
		
				var sym = new MTSymbolContract( optionSymbol);
				// The new option takes the quantity of the first existing option row, or 1 when
				// there is none.
				int qty = Opt.FirstOrDefault(X => X.IsOption)?.Qty ?? 1;
				Opt.Add(new OptionRiskInfo(true, sym.GetSystemSymbol() , qty, 0));

				SyncSymbols();
				// Chart lines are reset when this is the only row, so they are rebuilt for the new
				// position.
				if (Opt.Count == 1)
					ResetLines();
				Populate();
				ResetTheChart();
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e, null);
			}
		}

		/// <summary>
		/// This will sync the InstanceID's of all identical symbols, in case one has been created before the other. Only unequivocally identical
		/// symbols are synced.
		/// </summary>
		private void SyncSymbols()
		{
			var Val = new List<OptionRiskInfo>(Opt);
			// Compares every pair once; in each pair with equal symbols the first non-null SymData
			// is copied to the other. For example, rows A (null), B (x) and C (y) with one symbol:
			// A gets x from B, then C gets x from A, so all three end with x.
			for (int I = 0; I < Val.Count - 1; I++)
			{
				for (int J= I + 1; J < Val.Count; J++)
				{
					if (Val[I].Symbol == Val[J].Symbol)
					{
						if (Val[I].SymData != null)
							Val[J].SymData = Val[I].SymData; 
						else if (Val[J].SymData != null)
							Val[I].SymData = Val[J].SymData;
					}
				}
			}
		}

		private void EditFromChainSelection(String optionSymbol, DialogResult Dr)
		{
			// On cancel the originally edited symbol is used instead.
			if (Dr == DialogResult.Cancel)
			{
				optionSymbol = initialEditOptSymbol;
			}
			if(string.IsNullOrWhiteSpace(optionSymbol))
				return;
		
			// The stored row is checked again because rows may have changed while the selector was
			// open.
			if (currentEditRow < Grid.Rows.Fixed || currentEditRow >= Grid.Rows.Count)
				return;
			try
			{
				var O = GetRowOptionRiskInfo(currentEditRow);
				if (O == null)
					return;
				var sym = new MTSymbolContract( optionSymbol);
				// The row is updated only when the chosen symbol differs, and strike, call/put and
				// expiry are taken from the parsed contract.
				if (sym.GetSystemSymbol() != O.Symbol)
				{
					O.Symbol = optionSymbol;
					O.Strike = (double) sym.StrikePrice;
					O.Call = sym.CallPut;
					O.Exp = sym.ExpireDate;
					// AtPrice is set to 0 so the new contract does not keep the old entry price.
					O.AtPrice = 0;
					Populate();
					ResetTheChart();
				}
			}
			catch (Exception e)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, e, null);
			}
		}

		private void UpdateComboData()
		{
			// Restarting the delayed action collapses bursts of combo quote changes into one
			// slider update, skipped if the window has closed.
			DelayedActionComboQuoteUpdate.ActionDelayedRestart(delegate()
			                       	{
			                       		if (IsClosed || IsDisposed)
			                       			return;
			                       		// The price slider spans the combo's bid to ask, converted
			                       		// to decimal with banker's rounding at 10 places.
			                       		priceSlider.Min = comboSymData.Bid.ToDecimal(MidpointRounding.ToEven, 10);
			                       		priceSlider.Max = comboSymData.Ask.ToDecimal(MidpointRounding.ToEven, 10);
			                       	}, false);
		}

		/// <summary>
		/// Builds one tab-indented line per row with its symbol and its SymData instance ID, bid
		/// and ask; rows without SymbolData show blanks.
		/// </summary>
		private string GetComboDataLog()
		{
			StringBuilder sb = new StringBuilder();
			var Copy = new List<OptionRiskInfo>(Opt);
			foreach (var O in Copy)
			{
				SymbolData SD = O.SymData as SymbolData;
				sb.AppendLine(string.Format("\tSymbol={0}, InstanceID={1}, Bid={2}, Ask={3}", O.Symbol, SD?.InstanceID, SD?.Bid, SD?.Ask));
			}
			return sb.ToString();
		}
		private void ComboSymData_DataChanged(IMTData dataSource, EventArgs e)
		{
			UpdateComboData();
		}

		private void QuoteGrid_UpdateRowProcessed(object sender, EventArgs e)
		{
			// Notifies the combo data after each processed quote grid row.
			comboSymData.Notify();
		}

		public override int DisplayGroup
		{
			get { return 30; }
		}

		public override string DisplayType
		{
			get { return "OPTRISK"; }
		}

		public static bool AllowMultipleInstancesSTRINGREF
		{
			get { return true; }
		}

		/// <summary>
		/// The window's own Symbol is saved as "**NA**" while the underlying is kept in
		/// UnderlyingSymbol.
		/// </summary>
		protected override MTLayoutBase GetParams()
		{
			var layout = (MTLayoutOptionRisk)base.GetParams();
			layout.StreamerID = StreamerID;
			layout.QuotesActive = QuotesActive;
			layout.FontSizeIncrease = FontSizeIncrease;
			layout.ColorSetID = ColorSetID;
			layout.ShowLevelI = ShowLevelI;
			layout.ViewOptions = ViewOptions;
			// SaveView runs before CurrentView is read so the stored view reflects the grid as it
			// is now.
			QuoteGrid.SaveView();
			layout.CurrentView = QuoteGrid.CurrentView;
			layout.AccountKey = AccountKey;
			layout.KeepAccountLinked = KeepAccountLinked;
			layout.SplitPosition = splitter1.SplitPosition;
			layout.UnderlyingSymbol = StrSymbol;
			layout.Symbol = new MTSymbol("**NA**");
			layout.PriceRadius = PriceRadius;
			layout.SpotPrice = SpotValue;
			layout.StepBy = ribStepBy.Text;
			layout.Volatility = (double)ribVolatility.Value;
			layout.LineDate = ribDate.Value;
			layout.ZeroRiskRate = ZeroRiskRate;
			layout.Yield = (double)ribYield.Value;
			layout.SelectedLine = SelectedLine;
			layout.LegendPos = LegendPos;
			// Volatility and date lines are copied one by one; empty slots stay null.
			layout.VolLines = new OptLineDefinition[Chart.VolLines.Length];
			layout.DateLines = new OptLineDefinition[Chart.DateLines.Length];
			for (int I = 0; I < Chart.VolLines.Length; I++)
			{
				layout.VolLines[I] = Chart.VolLines[I]?.Copy();
			}
			for (int I = 0; I < Chart.DateLines.Length; I++)
			{
				layout.DateLines[I] = Chart.DateLines[I]?.Copy();
			}
			// Rows are saved as copies; with no row list the whole layout is returned as null.
			if (Opt != null)
			{
				layout.Opt = new List<OptionRiskInfo>();
				var copy = new List<OptionRiskInfo>(Opt);
				foreach (var O in copy)
				{
					layout.Opt.Add(new OptionRiskInfo(O));
				}
			}
			else
				layout = null;
			return layout;
		}

		protected override bool OnSymbolChangedPreview(MTSymbol oldSymbol, MTSymbol newSymbol)
		{
			// When account restrictions would change the requested symbol, and it is not "**NA**",
			// the user must pass the option risk access prompt; failing it cancels the symbol
			// change.
			string restricted = MTSymbolContract.GetRestrictedSymbol(newSymbol?.Symbol, MTSettings.ACCOUNT_RestrictOptRiskSymbols);
			if ((restricted != newSymbol?.Symbol) && (newSymbol?.Symbol != "**NA**"))
			{
				if (!MTSettings.ACCOUNT_AccessPrompt(null, LoginFlags.OptionRisk, null, null, true, true, false, true, null))
					return false;
			}
			return base.OnSymbolChangedPreview(oldSymbol, newSymbol);
		}

		public void SetColorScheme(string colorSchemeID)
		{
			// An empty scheme ID falls back to the current color set when unthemed, or to the grid
			// scheme for the active visual style when themed.
			if (string.IsNullOrWhiteSpace(colorSchemeID))
				colorSchemeID = !IsThemed ? MTSettings.CurrentColors.ID : MTThemes.GetGridSchemeFromStyle(AppVisualStyle);
			QuoteGrid.SetColorScheme(colorSchemeID);
		}

	}
}
