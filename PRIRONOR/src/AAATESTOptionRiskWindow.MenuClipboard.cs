/*
 * Keeps the option risk grid, its OptionRiskInfo rows, the quote streams and the option chain in
 * step with what the user does. Grid edits are written back through ReadGridRow, which returns
 * true only when a row changed so that callers know to run Populate and redraw. Grid_MouseDown
 * records the pressed cell, and Grid_MouseClick acts only when the release lands on that same
 * cell. The grid's right-click menu, MainAction's keyboard actions and the clipboard methods all
 * reach the same Cut, Copy, Paste and SelectAll. A symbol change resubscribes quotes and requests
 * a chain that OnReceivedOptionChain loads into CurrentChainSymbols.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class AAATESTOptionRiskWindow : global::PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
	{
		#region Ribbon

		#region Constructor

		#endregion

		#region Grid Read Write

		// A true value means a change was detected
		private bool ReadGridRow(int rowNum)
		{
			// Writes the row's cells into its OptionRiskInfo only when at least one compared field
			// differs, then rebuilds its symbol. It returns true only in that case. Failed casts
			// from cells holding unexpected types are logged and give false.
			try
			{
				// Fixed header rows and out-of-range indices have no OptionRiskInfo; with one
				// fixed row, rowNum 0 returns false at once.
				if (rowNum < Grid.Rows.Fixed || rowNum >= Grid.Rows.Count)
					return false;

				Row row = Grid.Rows[rowNum];
				PRIRONOR.Shared.OptionRiskInfo ORI = GetRowOptionRiskInfo(row);
				if (ORI == null)
					return false;

				bool enabled;
				bool buy;
				int qty;
				double price;
				// The defaults below are kept for non-option rows; they are never compared or
				// written back, because both checks below are guarded by IsOption.
				bool call = false;
				double strike = 0;
				DateTime exp = DateTime.MinValue;
				enabled = (bool)row["RowChecked"];
				buy = (string)row["BUYSELL"] == "Buy";
				// The quantity cell holds a double and is truncated to int, so 2.9 becomes 2.
				qty = (int)(double)row["QUANTITY"];
				price = (double)row["PRICE"];
				if (ORI.IsOption)
				{
					call = (string)row["CALLPUT"] == "Call";
					// A strike cell that is not a double, such as an empty one, reads as 0.
					strike = (row["STRIKEPRICE"] is double) ? (double)row["STRIKEPRICE"] : 0;
					// An empty expiry cell maps to DateTime.MinValue, the same value used for
					// non-option rows.
					exp = (row["EXPDATE"] == null) ? DateTime.MinValue : (DateTime)row["EXPDATE"];
				}
				// While ORATradingEnabled is true, the price column is neither compared nor
				// written, so grid price edits leave AtPrice as it was.
				if (ORI.Enabled != enabled || ORI.BuySell != buy || ORI.Qty != qty || (!ORATradingEnabled && ORI.AtPrice != price)
					|| (ORI.IsOption && (ORI.Call != call || ORI.Strike != strike || ORI.Exp != exp)))
				{
					ORI.Enabled = enabled;
					ORI.BuySell = buy;
					ORI.Qty = qty;
					if (!ORATradingEnabled)
						ORI.AtPrice = price;
					if (ORI.IsOption)
					{
						ORI.Call = call;
						ORI.Strike = strike;
						ORI.Exp = exp;
					}
					// Runs after every field is assigned, so the rebuilt symbol reflects the new
					// side, strike and expiry together.
					ORI.UpdateSymbol();
					return true;
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
			return false;
		}

		#endregion

		#region Events

		/// <summary>
		/// Quotes are resubscribed on every call, even for the same symbol. Option rows, the chart
		/// and the chain request are reset only on a real change outside settings loading.
		/// </summary>
		protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
		{
			base.OnSymbolChanged(oldSymbol, newSymbol);
			StreamUnsubscribe();

			// Zeroing spot and yield stops the previous symbol's values from showing until new
			// quotes arrive.
			SpotValue = 0;
			ribYield.Value = 0;
			if (QuotesActive)
				StreamSubscribe(false, false);
			ribTxtSymbol.Text = newSymbol.Symbol;

			if (!InLoadSettings && oldSymbol != newSymbol)
			{
				Opt.Clear();
				SyncSymbols();
				Populate();
				ResetTheChart();
				// The chain comes from the quote streamer when OPT_ChainUseQuoteSource is set,
				// otherwise from the default option source. The ID is passed by ref to the
				// request.
				string streamerID = (MTSettings.OPT_ChainUseQuoteSource) ? StreamerID : MTSettings.DefaultOptionSourceID;
				MTSettings.OptionChains.RequestOptionChain(newSymbol.Symbol, new OptionChainNotifyHandler(OnReceivedOptionChain), ref streamerID, false);
			}
			quotePanel.CurrentStreamer = CurrentStreamer;
			// The quote panel is cleared only when the symbol really changed; otherwise it keeps
			// its data.
			if (oldSymbol == newSymbol)
			{
				// just update the symbol - keep the other stuff
				quotePanel.Symbol = newSymbol.Symbol;
			}
			else
			{
				quotePanel.Clear();
				quotePanel.Symbol = newSymbol.Symbol;
			}
		}

		/// <summary>
		/// Drops a cached chain that belongs to another symbol. It then ignores notifications for
		/// anything but the current StrSymbol, such as a late reply for a previous symbol.
		/// </summary>
		private void OnReceivedOptionChain(OptionChainNotifyEventArgs args)
		{
			if (CurrentChain?.Symbol != StrSymbol)
				CurrentChain = null;

			if (args.Symbol != StrSymbol)
				return;

			// Clearing first keeps root symbols from accumulating across replies; if no chain is
			// returned, the list stays empty.
			CurrentChainSymbols.Clear();

			CurrentChain = MTSettings.OptionChains.GetOptionChain(args.Symbol, true);
			List<string> list = CurrentChain?.GetRootSymbols();
			if (list != null)
				CurrentChainSymbols.AddRange(list);
		}
		#endregion

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// The delayed actions are cancelled only when no handler has vetoed the close.
			if (e.Cancel) return;
			_delayedActionCancel.Cancel();
		}
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unhooks settings and trade-manager events and stops streams. Any failure is logged
			// with the CLEANUP tag, and the finally block still lets the base class finish
			// closing.
			try
			{
				try
				{
					if (LEDUpdater != null)
					{
						LEDUpdater.Dispose();
					}
					MTSettings.DisplayTimeZoneIDChanged -= MTSettings_DisplayTimeZoneIDChanged;
					MTSettings.TypeFormatChanged -= MTSettings_TypeFormatChanged;
					MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;
					PRIRONOR.Trading.MTTradeManager.Current.CommandCompleted -= TradeManager_CommandCompleted;
					StreamUnsubscribe();
				}
				catch (Exception cleanupException)
				{
					MTErrorObj.ErrorTypes outException = MTErrorObj.ErrorTypes.Error;
					MTErrorObj.Severities outException1 = MTErrorObj.Severities.High;
					MTErrorObj.Actions outException2 = MTErrorObj.Actions.Log;
					Exception cleanupException1 = cleanupException;
					MTError.AddError(outException, outException1, outException2, string.Format("OptionRiskWindow - Cleanup onFormClosed - Streamer Unsubscribe. Form: {0}", Name), null, cleanupException1, "CLEANUP");
				}
			}
			finally
			{
				base.OnFormClosed(e);
			}
		}

		/// <summary>
		/// Override this method in derived classes to indicate the Menu Action ids which should be excluded from the PopupMenu.
		/// This prevents interference between Menu Action ids and keybord shortcut keys.
		/// </summary>
		public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
		{
			get
			{
				// A fresh list is built on each get, so callers may modify it freely.
				List<MTShortcuts.Action> items = new List<MTShortcuts.Action>();
				items.Add(MTShortcuts.Action.Global_HistData);
				return items;
			}
		}

		public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols, List<MTShortcuts.Action> ExcludeItems = null)
		{
			try
			{
				// The grid's own menu is built only while Grid_MouseClick has set
				// InRightClickMenu; otherwise the base menu is used.
				if (Grid.InRightClickMenu)
				{
					// A window with no real symbol gets an empty grid menu.
					if (StrSymbol == "**NA**") return;

					MTShortcuts selectedShortcuts = MTSettings.KeyboardShortcuts;
					ToolStripMenuItem item = null;
					// A row-level action needs at least one option entry and a current grid row
					// inside the data rows.
					bool hasSelection = Opt.Count > 0 && Grid.Row >= Grid.Rows.Fixed && Grid.Row < Grid.Rows.Count;
					item = new ToolStripMenuItem("Add Option");
					item.Image = ribBtAddOption.SmallImage;
					item.Enabled = true;
					item.Click += (sender, e) => AddOptionRow();
					menu.Items.Add(item);

					item = new ToolStripMenuItem("Add Underlying");
					item.Image = ribBtAddStock.SmallImage;
					// Disabled once any non-option row exists, so the menu cannot add a second
					// underlying.
					item.Enabled = !Opt.Exists(X => !X.IsOption);
					item.Click += (sender, e) => AddStockRow();
					menu.Items.Add(item);

					menu.Items.Add(new ToolStripSeparator());

					item = new ToolStripMenuItem("Remove Row");
					item.Image = ribBtRemoveRow.SmallImage;
					item.Enabled = hasSelection;
					item.Click += (sender, e) => RemoveRow();
					menu.Items.Add(item);

					menu.Items.Add(new ToolStripSeparator());

					item = new ToolStripMenuItem() { Text = "Cut", Name = "Cut", Tag = MTShortcuts.Action.Reserved_EditCut };
					// The displayed shortcut comes from the user's keyboard shortcut settings,
					// matching what MainAction handles for the same action.
					SetToolStripMenuItemShortcut(item, selectedShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditCut));
					item.Enabled = hasSelection;
					item.Click += (sender, e) => Cut();
					menu.Items.Add(item);

					item = new ToolStripMenuItem() { Text = "Copy", Name = "Copy", Tag = MTShortcuts.Action.Reserved_EditCopy };
					SetToolStripMenuItemShortcut(item, selectedShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditCopy));
					item.Enabled = true;
					item.Click += (sender, e) => Copy();
					menu.Items.Add(item);

					item = new ToolStripMenuItem() { Text = "Paste", Name = "Paste", Tag = MTShortcuts.Action.Reserved_EditPaste };
					SetToolStripMenuItemShortcut(item, selectedShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditPaste));
					item.Enabled = true;
					item.Click += (sender, e) => Paste();
					menu.Items.Add(item);

					item = new ToolStripMenuItem() { Text = "Select All", Name = "Select All", Tag = MTShortcuts.Action.Reserved_EditSelectAll };
					SetToolStripMenuItemShortcut(item, selectedShortcuts.GetActionKey(MTShortcuts.Action.Reserved_EditSelectAll));
					item.Enabled = Opt.Count > 0;
					item.Click += (sender, e) => SelectAll();
					menu.Items.Add(item);
				}
				else
				{
					base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
			}
		}

		private void Grid_MouseDown(object sender, MouseEventArgs e)
		{
			HitTestInfo ht = Grid.HitTest(e.Location);
			// The hit row is stored in X and the column in Y; Grid_MouseClick compares against
			// them.
			_gridClickLocation = new Point(ht.Row, ht.Column);
		}

		private void Grid_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				HitTestInfo ht = Grid.HitTest(e.Location);
				switch (e.Button)
				{
					case MouseButtons.Right:
						{
							// Header and outline areas get no menu. Elsewhere the flag is set
							// around Show so the grid menu is built, and reset in finally even if
							// showing throws.
							ActiveControl = Grid;
							switch (ht.Type)
							{
								case HitTestTypeEnum.ColumnHeader:
								case HitTestTypeEnum.OutlineBar:
								case HitTestTypeEnum.OutlineTree:
									break;
								default:
									Grid.InRightClickMenu = true;
									try { if (MainPopupMenu != null) MainPopupMenu.Show(Grid, e.Location); }
									finally { Grid.InRightClickMenu = false; }
									break;
							}
						}
						break;
					case MouseButtons.Left:
						if (ht.Row < Grid.Rows.Fixed || ht.Row >= Grid.Rows.Count)
							return;
						// A press and release on different cells, such as a drag, does nothing
						// further.
						if (ht.Row == _gridClickLocation.X && ht.Column == _gridClickLocation.Y && ht.Column >= 0 && ht.Column < Grid.Cols.Count)
						{
							string colName = Grid.Cols[ht.Column].Name;
							switch (colName)
							{
								// Removes the clicked row after a Yes/No confirmation; holding
								// only Shift skips the prompt.
								case "COMMAND":
									{
										bool doIt = true;
										if (ModifierKeys != Keys.Shift)
											doIt = (TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Remove selected row", "ChartPattern Trader"),
												"Remove the selected row?", null, null, null, null, null, null,
												TaskDialog.eTaskDialogButtons.YesNoCustom, TaskDialog.eSysIcons.Question) == DialogResult.Yes);
										if (doIt)
											RemoveRow(ht.Row);
									}
									return;
								case "TRD_COMMAND":
									{
										// Sends a one-leg order carrying just the row's symbol and
										// quantity to the trade ticket as a Replace; a row with a
										// blank symbol is ignored.
										PRIRONOR.Shared.OptionRiskInfo ORI = GetRowOptionRiskInfo(ht.Row);
										if (ORI == null)
											return;
										string symbol = ORI.Symbol;
										if (string.IsNullOrWhiteSpace(symbol)) return;
										PRIRONOR.Trading.Order ORI_Order = new PRIRONOR.Trading.Order();
										PRIRONOR.Trading.TradeLeg leg = ORI_Order.AddLeg();
										leg.Symbol = symbol;
										leg.Quantity = ORI.Qty;
										PRIRONOR.Trading.OrderUpdateType tt = PRIRONOR.Trading.OrderUpdateType.Replace;
										MTSettings.SendToTradeTicket(ORI_Order, tt, null, false);
									}
									return;
								// Flips Buy and Sell in the selected cell and leaves other values
								// unchanged. The row is then reread, and Populate runs only when
								// something changed.
								case "BUYSELL":
									// Toggle
									switch ((string)Grid[Grid.RowSel, Grid.ColSel])
									{
										case "Buy":
											Grid[Grid.RowSel, Grid.ColSel] = "Sell";
											break;
										case "Sell":
											Grid[Grid.RowSel, Grid.ColSel] = "Buy";
											break;
									}
									Grid.Invalidate(Grid.RowSel, Grid.ColSel);
									if (ReadGridRow(Grid.RowSel))
										Populate();
									break;
								case "CALLPUT":
									// Toggle
									if (GetRowOptionRiskInfo(Grid.Row)?.IsOption == true)
									{
										if (Grid.RowSel != 0)
										{
											switch ((string)Grid[Grid.RowSel, Grid.ColSel])
											{
												case "Call":
													Grid[Grid.RowSel, Grid.ColSel] = "Put";
													break;
												case "Put":
													Grid[Grid.RowSel, Grid.ColSel] = "Call";
													break;
											}
											if (ReadGridRow(Grid.RowSel))
												Populate();
										}
									}
									break;
								default:
									break;
							}
						}
						else
						{
							return;
						}
						// Reached after BUYSELL, CALLPUT and other columns, but not after COMMAND
						// or TRD_COMMAND, which return earlier. The row is reread and the chart
						// redrawn.
						ReadGridRow(Grid.RowSel);
						ResetTheChart();
						break;
				}
			}
			catch (Exception Ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, Ex, null);
				MTError.AddError(err);
			}
		}
		#region Many

		// ReSharper disable once CognitiveComplexity
		// ReSharper disable once CyclomaticComplexity
		public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
		{
			// Returns true for each action handled here. Actions not handled here, including the
			// explicit Reserved_EditDelete and MTWindows cases, go to the base class.
			switch (menuAction)
			{
				case MTShortcuts.Action.Many_ChangeSource:
					ribCmbSource.DroppedDown = true;
					// If the drop-down did not open, switching ribbon tabs away and back lets the
					// second attempt open it.
					if (!ribCmbSource.DroppedDown)
					{
						// We did attempt to bring up the security master dropdown, but the window was not active, so it was brought to the front instead.  
						// Now we need to get it dropped down as well.
						RibbonTab temp = Ribbon.SelectedTab;
						Ribbon.SelectedTab = ribTabData;
						Ribbon.SelectedTab = temp;
						ribCmbSource.DroppedDown = true;
					}
					return true;
				case MTShortcuts.Action.Many_ToggleStreamer:
					if (ribToggleStart.Visible)
					{
						ribToggleStart.Pressed = !ribToggleStart.Pressed;
						ribToggleStart_Click(ribToggleStart, new EventArgs());
					}
					return true;
				case MTShortcuts.Action.Many_ManualRefresh:
					if (ribBtManualRefresh.Visible)
					{
						ribBtManualRefresh_Click(ribBtManualRefresh, new EventArgs());
					}
					return true;
				case MTShortcuts.Action.OptRisk_ZoomIn:
				case MTShortcuts.Action.OptRisk_ZoomIn1:
				case MTShortcuts.Action.OptRisk_ZoomIn2:
				case MTShortcuts.Action.OptRisk_ZoomIn3:
					{
						// Zooming in shrinks the radius by 2% of spot, clamped to 5%–95% of spot
						// and to at least MINSPAN/2. With spot 100, radius 20 becomes 18, while
						// radius 5 stays 5. With spot 0 the result is MINSPAN/2.
						double spot = SpotValue;
						PriceRadius = Math.Max(MINSPAN / 2,
							Math.Min(spot * 0.95,
								Math.Max(spot * 0.05, PriceRadius - spot * 0.02)));
					}
					ResetTheChart();
					return true;
				case MTShortcuts.Action.OptRisk_ZoomOut:
				case MTShortcuts.Action.OptRisk_ZoomOut1:
				case MTShortcuts.Action.OptRisk_ZoomOut2:
				case MTShortcuts.Action.OptRisk_ZoomOut3:
				case MTShortcuts.Action.OptRisk_ZoomOut4:
				case MTShortcuts.Action.OptRisk_ZoomOut5:
					{
						// Zooming out uses the same clamps but grows the radius by 2% of spot, so
						// with spot 100 a radius of 94 stops at 95.
						double spot = SpotValue;
						PriceRadius = Math.Max(MINSPAN / 2,
							Math.Min(spot * 0.95,
								Math.Max(spot * 0.05, PriceRadius + spot * 0.02)));
					}
					ResetTheChart();
					return true;
				case MTShortcuts.Action.OptRisk_ScrollLeft:
				case MTShortcuts.Action.OptRisk_ScrollLeft_1:
					// While a text edit is in progress, returns false and leaves spot unchanged.
					if (EditingTextSoNoNewSymbol)
						return false;
					// Scrolling left moves a tenth of the radius and rounds to cents: spot 100
					// with radius 20 becomes 98. When the old spot minus the radius is below 0.01
					// (spot 15, radius 20), spot snaps to 0.01.
					double spotVal = SpotValue;
					spotVal -= (PriceRadius * 3.0 / 30.0);
					if (SpotValue - PriceRadius < 0.01)
						spotVal = 0.01;
					spotVal = (Math.Round(spotVal / 0.01) * 0.01);
					SpotValue = spotVal;
					ResetTheChart();
					return true;
				case MTShortcuts.Action.OptRisk_ScrollRight:
				case MTShortcuts.Action.OptRisk_ScrollRight_1:
					if (EditingTextSoNoNewSymbol)
						return false;
					var spotVl = SpotValue;
					// Scrolling right uses the same step and cent rounding, with no upper bound.
					spotVl += (PriceRadius * 3.0 / 30.0);
					spotVl = (Math.Round(spotVl / 0.01) * 0.01);
					SpotValue = spotVl;
					ResetTheChart();
					return true;
				case MTShortcuts.Action.Reserved_EditCut:
					Cut();
					return true;
				case MTShortcuts.Action.Reserved_EditCopy:
					Copy();
					return true;
				case MTShortcuts.Action.Reserved_EditPaste:
					Paste();
					return true;
				case MTShortcuts.Action.Reserved_EditSelectAll:
					SelectAll();
					return true;
				case MTShortcuts.Action.Reserved_EditDelete:
				case MTShortcuts.Action.MTWindows_Current:
				case MTShortcuts.Action.MTWindows_List:
					break;
			}
			return base.MainAction(menuAction, Symbols);
		}

		#endregion

		#region Internal Implementation

		#endregion

		#endregion

		#region Rare Events

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool result = false;
			// With ORA trading on and the price editor focused, arrow and plus/minus keys return
			// false so the editor receives them. A bare Shift press takes the normal path.
			if (ORATradingEnabled && ActiveControl == numPrice && keyData != (Keys.ShiftKey | Keys.Shift))
			{
				// Override +/- for NumericEdit
				switch (keyData)
				{
					case Keys.Left:
					case Keys.Right:
					case Keys.Add:
					case Keys.Subtract:
					case Keys.Oemplus:
					case Keys.OemMinus:
					case Keys.Oemplus | Keys.Shift:
						return false;
					default:
						// these routines mess with NumericEdit1's EditingTextSoNoNewSymbol property.  This causes problems trying to put value, symbols etc into this control.
						// Unfortunately we need to override ctl+v sometimes; to get numbers into and out of Valid_Symbols.
						bool tempEditingTextSoNoNewSymbol = EditingTextSoNoNewSymbol;      //save value
						result = base.ProcessCmdKey(ref msg, keyData);
						EditingTextSoNoNewSymbol = tempEditingTextSoNoNewSymbol;           // restore value
						break;
				}
			}
			else
			{
				result = base.ProcessCmdKey(ref msg, keyData);
			}
			return result;
		}
		#endregion

		#region IMange2

		/// <summary>
		/// Override and specify 'data' with the formatting required to copy the data you want (move/delete it afterwards if required)
		/// </summary>
		/// <param name="data"></param>
		protected override void CopyData(DataObject data)
		{
			// The grid's drag data is produced by GridGetDragData from the grid and the caller's
			// DataObject.
			data = GridGetDragData(Grid, true, data);
		}

		public void Copy()
		{
			Copy(false, this.Text, MTSettings.ImageMark);
		}

		/// <summary>
		/// Sets the copied text to the clipboard
		/// </summary>
		/// <returns></returns>
		public bool CopyText()
		{
			DataObject data = null;
			try
			{
				// A null drag result returns false without touching the clipboard. SetDataObject
				// keeps the data after exit and retries 5 times, 100 ms apart.
				data = GridGetDragData(Grid, true, null);
				if (data == null)
					return false;
				Clipboard.SetDataObject(data, true, 5, 100);
			}
			catch (Exception)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					"The requested Clipboard operation did not succeed");
				// The trace records the selected row range and a short stack to help find which
				// copy failed.
				Trace.WriteLine(string.Format("OptionRiskWindow.Copy - ERROR: rows {0}-{1} Stack Trace: \r\n{2}", Grid.Selection.TopRow,
					Grid.Selection.BottomRow, MiscUtil.GetStackTrace(10)));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cut the selected text.  Copy it to the clipboard and then remove it.
		/// </summary>
		/// <returns></returns>
		public virtual bool Cut()
		{
			// Rows are removed only when the clipboard copy succeeded, so a failed copy never
			// loses data.
			if (!CopyText())
				return false;
			RemoveRow();
			return true;
		}

		/// <summary>
		/// Paste the pasted text into the active window
		/// </summary>
		/// <returns></returns>
		public bool Paste()
		{
			// The paste goes through the custom grid drop handler at the current row; the method
			// returns true whatever the outcome.
			DDManager.OnPaste(Grid, CustonGridDropHandler,Grid.Row);
			return true;
		}

		/// <summary>
		/// Select all text
		/// </summary>
		public void SelectAll()
		{
			// With no data rows there is nothing to select. Otherwise Row and RowSel span from the
			// first data row to the last, forming the selection range.
			if (Grid.Rows.Count <= Grid.Rows.Fixed)
				return;
			int topRow = Grid.Rows.Fixed;
			int bottomRow = Grid.Rows.Count - 1;
			topRow = Math.Min(topRow, Grid.Rows.Count - 1);
			bottomRow = Math.Max(bottomRow, Grid.Rows.Fixed);
			Grid.Row = topRow;      // updating Selection
			Grid.RowSel = bottomRow;  // updating Selection
		}

		#endregion

		#region DragDropManager2

		protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
		{
			// Short-circuit chain: an earlier true result skips both handlers. ProcessShortcuts
			// always returns false, so after a font change the key still reaches
			// ProcessShowTypedSymbol, which rejects Control keys.
			bool result = ExistingResult;
			result = result || ProcessShortcuts(keyData);
			result = result || ProcessShowTypedSymbol(keyData);     // these must be last or many keys wont work
			return result;
		}

		/// <summary>
		/// check for a key that starts a new symbol
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		private bool ProcessShowTypedSymbol(Keys keyData)
		{
			bool result = false;
			string key = WinAPI.VirtualKeyToChar(keyData);

			// Alt or Control combinations never start a symbol, and no symbol starts while text is
			// being edited.
			if (!EditingTextSoNoNewSymbol && 0 == (keyData & Keys.Alt) && 0 == (keyData & Keys.Control) &&
				MTUtil.IsValidSymbolStart(key))
			{
				result = true;
				ShowTypedSymbol(key);
			}
			return result;
		}

		/// <summary>
		/// Show the dropdown that allows complex symbols / symbol lookup
		/// </summary>
		/// <param name="startSymbol">The initial symbol</param>
		private void ShowTypedSymbol(string startSymbol)
		{
			// Only the first symbol parsed from the uppercased entry is applied; blank or
			// unparsable entries are ignored, and the bool argument is unused.
			Action<string, bool> action = delegate(string symbol, bool dummy)
			{
				if (string.IsNullOrWhiteSpace(symbol)) return;
				List<string> symbols = MTUtil.ParseSymbolsToArray(symbol.ToUpperInvariant()).ToList();
				if (symbols == null || symbols.Count < 1)
					return;
				ChangeSymbol(symbols[0]);
			};
			// Simplest way to get a message box close to this window's center
			Point loc = Location;
			// Moves the origin from the window's top-left to 30 pixels above and left of its
			// centre, which places the dialog near the middle.
			loc.X += Width / 2 - 30;
			loc.Y += Height / 2 - 30;
			// The entry is limited to uppercase letters, takes a single symbol and can show the
			// option chain; lookups use LookupSource.
			TextEntrySelector.ShowCustText(this, startSymbol, action, loc, $"New {DisplayType} Symbol",
				$"Enter the new <A href=\"HELP:symbology\">symbol</A> for this {DisplayType} window", "Symbol:", null,
				"ABCDEFGHIJKLMNOPQRSTUVWXYZ", TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.SingleSymbol | TextEntrySelector.EntryType.ShowOptionChain,
				DialogResult.OK, LookupSource);
		}

		protected bool ProcessShortcuts(Keys keyData)
		{
			switch (keyData)
			{
				// Font size manipulation
				case Keys.Control | Keys.Add:
				case Keys.Control | Keys.Oemplus:
				case Keys.Control | Keys.Shift | Keys.Oemplus:
					// Each press grows or shrinks the grid font by half a point.
					GridFontChange(0.5f);
					break;
				case Keys.Control | Keys.Subtract:
				case Keys.Control | Keys.OemMinus:
				case Keys.Control | Keys.Shift | Keys.OemMinus:
					GridFontChange(-0.5f);
					break;
				default:
					return false;
			}
			return false;
		}

		#endregion
	}
}
