/*
 * Window event handlers turn user actions and trade-manager events into changes to the current
 * order, the window layout and saved hotkeys. A balance click or the quantity panel sets
 * CurrentQTY, while quote-price clicks and drag-drops each build a new one-leg Order and hand it
 * to SetOrder with flags naming which fields to apply. Completed trade commands are matched
 * against PendingCommands and reported through UIPost, either as an error tooltip or as a task
 * dialog. Saved orders go out to a HotkeyEditor under a temporary "new" ID, and the editor calls
 * SaveHotKeyFromEditor back to store the key and drop it from OpenedEditors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1Ribbon;
using C1.Win.C1FlexGrid;
using PRIRONOR;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.SettingsUI;
using Newtonsoft.Json;
using PRIRONOR.Trading;
using PRIRONOR.TaskDialog;
using DynamicExpresso;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// TradeTicketWindow displays assets that can be traded and executes TradeTickets
	/// </summary>
	public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
	{
		private void BalancesPanel_BalanceClick(object sender, BalalncePanelClickedEventArgs e)
		{
			double currencyAmount = 0, currentPrice = 0, result = 0; TradeLeg leg = null;
			try
			{
				if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine(string.Format("TradeTicketWindow.BalancesPanel_BalanceClick - Key={0}, Value={1} Symbol={2} on {3}", e.Key, e.Value, balancesPanel.Symbol, SafeText));
				// Negative balances are ignored, so the quantity is left as it was.
				if (e.Value < 0) return;

				currencyAmount = e.Value;
				leg = CurrentOrder?.GetLeg(-1);
				// A non-market leg is priced at its own limit price; otherwise, or when that limit
				// is zero, the larger of the last and ask quotes is used.
				if (leg != null && leg.OrderType != OrderType.Market) currentPrice = (double)leg.LimitPrice;
				if (currentPrice == 0) currentPrice = Math.Max(quotePanel.QuoteLast, quotePanel.QuoteAsk);
				// When no positive price is found, result stays 0 and the handler returns without
				// touching the quantity.
				if (currentPrice > 0) result = currencyAmount / currentPrice;

				// divide and truncate
				MTSymbolContract cont = new MTSymbolContract(leg?.Symbol);
				// Example: a 1000 balance at price 30 gives about 33.3 units; with a cost
				// multiplier of 1 that value goes to MTUtil.MTTruncate(result, 0) to set
				// CurrentQTY.
				result = result / cont.CostMultiplier;
				if (result == 0 || Math.Abs((double)CurrentQTY - result) < 0) return;
				CurrentQTY = (decimal)MTUtil.MTTruncate(result, 0);
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
			finally
			{
				if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine(string.Format("TradeTicketWindow.BalancesPanel_BalanceClick FINISHED - currencyAmount={0}, currentPrice={1} newQTY={2} CurrentQTY={3} OrderType={4} leg.LimitPrice={5} on {6}", currencyAmount, currentPrice, result, CurrentQTY, leg?.OrderType, leg?.LimitPrice, SafeText));
			}
		}

		private void quotePanel_QuotePriceClicked(object sender, Trading.QuotePriceClickedEventArgs e)
		{
			if (MTLogging.Level(10))
			{
				decimal qty = default(decimal); string fieldValue = null;
				if (CurrentOrder != null) qty = CurrentOrder.GetLeg(-1).Quantity;
				if (CurrentUC is Trading.TradeTicketUC) {
					fieldValue = (CurrentUC as Trading.TradeTicketUC).numQTY.Text;
				}
				System.Diagnostics.Debug.WriteLine(string.Format("TradeTicketWindow.QuotePriceClicked (QTY CHANGING): Symbol={0} PriceType={1}, Price={2}, current QTY={3}, QTY Field={4}", Symbol, e.PriceType, e.Price, qty, fieldValue));
			}

			Order o = new Order();
			int OrderT = 0;
			// The BidX2 or AskX2 flag in the clicked price type picks -1 or 1 as the direction
			// argument for PriceRound; any other click passes 0.
			if ((e.PriceType & OrderUpdateType.BidX2) == OrderUpdateType.BidX2) OrderT = -1;
			else if ((e.PriceType & OrderUpdateType.AskX2) == OrderUpdateType.AskX2) OrderT = 1;
			MTSymbol sym = Symbol;
			// A non-blank symbol on the sending panel takes precedence over the window's own
			// symbol.
			if (!string.IsNullOrWhiteSpace((sender as IMTData).Symbol)) sym = new MTSymbol((sender as IMTData).Symbol);
			if (sym == null) return;
			var cont = new MTSymbolContract(sym);

			var tl = o.AddLeg();
			tl.Symbol = sym.Symbol;
			tl.LimitPrice = MTUtil.PriceRound((decimal)e.Price, OrderT, cont);

			// The clicked price type is combined with BidAskLast so SetOrder applies the new limit
			// price along with the quote fields.
			SetOrder(o, e.PriceType | OrderUpdateType.BidAskLast, false);
		}

		private void Tabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index changes raised while visible tabs are being rebuilt are ignored so SelectTab
			// is not run mid-update.
			if (InUpdateVisibleTabs) return;
			SelectTab(Tabs.SelectedIndex);
		}

		private void ribTxt_GotFocus(object sender, EventArgs e)
		{
			// The flag stays set only while the ribbon text box has focus, and the LostFocus
			// handler clears it.
			EditingTextSoNoNewSymbol = true;
		}

		private void ribTxt_LostFocus(object sender, EventArgs e)
		{
			EditingTextSoNoNewSymbol = false;
		}

		private void ribBtFontGrow_Click(object sender, EventArgs e)
		{
			// Grid font grows or shrinks in 0.5 steps per click.
			GridFontChange(+0.5f, false);
		}

		private void ribBtFontShrink_Click(object sender, EventArgs e)
		{
			GridFontChange(-0.5f, false);
		}

		private void MTSettings_TradeSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Don't draw UI on another thread
			UIPost((a) => { UpdateTradeNotice(); }, null, 0);
		}

		private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
		{
			// Events already handled by another listener are skipped.
			if (args == null || args.Handled) return;
			ITradeCommand cmd = args.Command;
			// Only commands this window submitted, as tracked in PendingCommands, are reported
			// here.
			if (cmd == null || !this.PendingCommands.Contains(cmd.CommandID)) return;

			// Because && binds tighter than ||, the command is logged at log level 1 or above, or
			// whenever it is not a CallPut, OptionChain or ReloadConfig command.
			if (MTLogging.Level(1) || cmd.CommandType != TradeCommandType.CallPut && cmd.CommandType != TradeCommandType.OptionChain && cmd.CommandType != TradeCommandType.ReloadConfig)
			{
				string text = Serializer.Serialize(cmd, true, false);
				text = string.Format("TRADE COMMAND COMPLETED: (TradeTicketWindow) cmd.Success={0}, cmd.ErrorDisplay={1} \r\n{2}\r\n\r\n", args.IsSuccess, args.EventText, text);
				System.Diagnostics.Debug.WriteLine(text);
			}

			if (!args.IsSuccess)
			// Show Error Dialog box -Submit for cancel, edit, and new order
			{
				string moreText = null;
				switch (cmd.CommandType)
				{
					case TradeCommandType.NewOrder:
					case TradeCommandType.ModifyOrder:
					case TradeCommandType.CancelOrder:
						moreText = cmd.GetDescription();
						break;
					case TradeCommandType.ReloadConfig:
					case TradeCommandType.OptionChain:
					case TradeCommandType.CallPut:
						// Failures of these three command types return before Handled is set, so
						// no dialog appears and the event stays unhandled.
						return;
				}

				// Handled is set before the UI work is posted so later listeners skip this
				// failure.
				args.Handled = true;
				UIPost((a) =>
				{
					string caption = null;
					var iconType = eSysIcons.None;
					switch (args.EventType)
					{
						case MTErrorObj.ErrorTypes.Info: caption = "NOTE"; break;
						case MTErrorObj.ErrorTypes.Verbose: caption = "Info"; break;
						case MTErrorObj.ErrorTypes.Warning: caption = "Warning"; iconType = eSysIcons.Warning; break;
						case MTErrorObj.ErrorTypes.Error: iconType = eSysIcons.Error; caption = "Problem"; break;
					}

					// Error uses tooltip
					if (args.EventType == MTErrorObj.ErrorTypes.Error)
					{
						// Error events show an HTML-encoded tooltip for 30000 ms instead of a
						// dialog; the other event types get a task dialog whose caption and icon
						// come from the switch above.
						ErrorTooltipShow(UrlHelper.HtmlEncode(args.EventText), 0, 30000);
					}
					else
					{
						var result = TaskDialog.TaskDialog.ShowTaskDialogBox(this, caption + " - " + cmd.GetCommandActionDesc() + " with " + MTSettings.CurrentApp.GetSiteShortName(args.StreamerID),
							args.EventText, moreText, null, null, null, null, null,
							eTaskDialogButtons.OK, iconType, iconType, 1, null, false);
					}
				}, null, 0);
			}
			else
			// CommandCompleted was a success, clear the order
			{
				UIPost((a) =>
				{
					try
					{
						if (MTSettings.TRADE_ShowSuccessSubmit)
						{
							string typestr = null;
							switch (cmd.CommandType)
							{
								case TradeCommandType.NewOrder: typestr = "NEW"; break;
								case TradeCommandType.ModifyOrder: typestr = "EDIT"; break;
								case TradeCommandType.CancelOrder: typestr = "CANCEL"; break;
							}
							var result = TaskDialog.TaskDialog.ShowTaskDialogBox(this, string.Format("Submit Order Notification - {0}", "BriroVia Trader"),
								string.Format("Your {0} order has been successfully submitted.", typestr),
								cmd.GetDescription(), null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null,
								eTaskDialogButtons.OK, eSysIcons.None, eSysIcons.None, 1, null, false);
							// Ticking the verification box turns the success notice off for later
							// submissions.
							if (TaskDialog.TaskDialog.VerificationChecked) MTSettings.TRADE_ShowSuccessSubmit = false;
						}
						if (MTSettings.TRADE_ClearOnSubmit) ClearOrder();
						if (MTSettings.TRADE_ShowTransactionsAfterSubmit)
						{
							TradeAccountView.CreateInThread(typeof(TradeAccountView), AccountKey, TradeAccountView.AccountTab.Transactions, false, null, null, false, true);
						}
					}
					catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
				}, null, 0);
			}
		}

		private void Window_DragDrop(object sender, DragEventArgs e)
		{
			// Formats are checked in this order and only the first one present is used; each one
			// builds a fresh single-leg order from the first dropped item only.
			if (e.Data.GetDataPresent("PRIRONOR.TradePositions"))
			{
				e.Effect = DragDropEffects.None;
				List<MTTradePosition> pos = (List<MTTradePosition>)e.Data.GetData("PRIRONOR.TradePositions");
				if (pos != null && pos.Count > 0)
				{
					Order ord = new Order();
					TradeLeg tl = ord.AddLeg();

					MTTradePosition p = pos[0];
					tl.Symbol = p.Symbol;
					// The quantity is the absolute position size, so a short of -100 yields a
					// 100-share Cover order for a stock.
					tl.Quantity = Math.Abs((decimal)p.QTY);
					tl.CostMultiplier = p.CostMultiplier;
					// The order closes the position: stocks with cover or sell and everything else
					// with buy-to-close or sell-to-close, based on whether the position is short.
					if (p.SymbolType == SymbolType.Stock)
					{
						if (p.IsShort) tl.Action = OrderAction.Cover;
						else tl.Action = OrderAction.Sell;
					}
					else
					{
						if (p.IsShort) tl.Action = OrderAction.BuyClose;
						else tl.Action = OrderAction.SellClose;
					}

					// Symbol, bid/ask and action are always applied; the last price is added only
					// when cached symbol data has a positive Last, which then also becomes the
					// limit price.
					OrderUpdateType WhatToUpdate = OrderUpdateType.Symbol | (OrderUpdateType.BidPrice | OrderUpdateType.AskPrice) | OrderUpdateType.Action;
					SymbolData d = SData.Current.FindSymbolItem(tl.Symbol, true);
					if (d != null && d.Last > 0)
					{
						tl.LimitPrice = (decimal)d.Last;
						WhatToUpdate = WhatToUpdate | OrderUpdateType.LastPrice;
					}
					SetOrder(ord, WhatToUpdate, true);
				}
			}
			else if (e.Data.GetDataPresent("PRIRONOR.TradeTransactions"))
			{
				e.Effect = DragDropEffects.None;
				List<MTTradeTransaction> data = null;
				object o = e.Data.GetData("PRIRONOR.TradeTransactions");
				if (o is string) data = Serializer.Deserialize<List<MTTradeTransaction>>((string)o, false);

				if (data != null && data.Count > 0)
				{
					var item = data[0];
					// The full stored transaction replaces the dragged copy when the trade manager
					// has it.
					var full = MTTradeManager.Current.GetTransactionItem(item.SiteID, item.OrderID);
					if (full != null) item = full;
					Order ord = new Order(TradeCommandType.NewOrder, item, false);
					// Order and client order IDs are cleared so the copied order carries no
					// identity of the existing one.
					ord.OrderID = null;
					ord.ClientOrderID = null;

					TradeLeg tl = ord.GetLeg(-1);
					// Quantity is made positive from the transaction's QTY.
					tl.Quantity = Math.Abs((decimal)item.QTY);
					OrderUpdateType WhatToUpdate = OrderUpdateType.Legs | OrderUpdateType.RawFields;
					SetOrder(ord, WhatToUpdate, true);
				}
			}
			else if (e.Data.GetDataPresent("PRIRONOR.MTSymbols"))
			{
				e.Effect = DragDropEffects.None;
				List<MTSymbol> sl = (List<MTSymbol>)e.Data.GetData("PRIRONOR.MTSymbols");
				if (sl != null && sl.Count > 0)
				{
					Order o = new Order();
					TradeLeg tl = o.AddLeg();
					tl.Symbol = sl[0].Symbol;
					OrderUpdateType WhatToUpdate = OrderUpdateType.Legs | OrderUpdateType.RawFields;
					SetOrder(o, WhatToUpdate, true);
				}
			}
			else if (e.Data.GetDataPresent("Text"))
			{
				// Plain text is the only dropped format given a Copy effect here; the application
				// formats set None.
				e.Effect = DragDropEffects.Copy;
				string str = ((string)e.Data.GetData("Text")).Trim().ToUpperInvariant();

				// get the first symbol from the array and remove quotes, etc
				var sl = MTUtil.ParseSymbolsToArray(str.ToUpperInvariant()).ToList();
				if (sl != null && sl.Count > 0)
				{
					Order o = new Order();
					TradeLeg tl = o.AddLeg();
					// Only the first parsed symbol is used, after conversion through
					// ConvertExternalSymbol.
					tl.Symbol = MTUtil.ConvertExternalSymbol(sl[0]);
					OrderUpdateType WhatToUpdate = OrderUpdateType.Legs | OrderUpdateType.RawFields;
					SetOrder(o, WhatToUpdate, true);
				}
			}
		}

		private void Window_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = true;
		}

		private void Window_DragLeave(object sender, EventArgs e)
		{
		}

		private void Window_DragOver(object sender, DragEventArgs e)
		{
			// Must list the same formats as DragDrop and DragEnter; anything else shows a Move
			// effect.
			if (e.Data.GetDataPresent("PRIRONOR.TradePositions") || e.Data.GetDataPresent("PRIRONOR.TradeTransactions") || e.Data.GetDataPresent("PRIRONOR.MTSymbols") || e.Data.GetDataPresent("Text")) e.Effect = DragDropEffects.Copy;
			else e.Effect = DragDropEffects.Move;
		}

		private void Window_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("PRIRONOR.TradePositions") || e.Data.GetDataPresent("PRIRONOR.TradeTransactions") || e.Data.GetDataPresent("PRIRONOR.MTSymbols") || e.Data.GetDataPresent("Text")) e.Effect = DragDropEffects.Copy;
			else e.Effect = DragDropEffects.Move;
		}


		private void ribCBShowBalances_Click(object sender, EventArgs e)
		{
			// The Tabs top is recorded before the panel is toggled, and the window height changes
			// by how far Tabs moved, so the tab area keeps its size.
			var Y = Tabs.Location.Y;
			balancesPanel.Visible = ribCBShowBalances.Checked;
			Height += (Tabs.Location.Y - Y);
			UpdatePanelPositions();
		}

		private void ribCBShowQuote_Click(object sender, EventArgs e)
		{
			var Y = Tabs.Location.Y;
			quotePanel.Visible = ribCBShowQuote.Checked;
			Height += (Tabs.Location.Y - Y);
			UpdatePanelPositions();
		}

		private void ribCBShowHalfX2_Click(object sender, EventArgs e)
		{
			ShowHalfX2 = ribCBShowHalfX2.Checked;
			(CurrentUC as TradeTicketCompactUC)?.ForceResize();
		}

		private void ribCBShowCancelAll_Click(object sender, EventArgs e)
		{
			ShowCancelAll = ribCBShowCancelAll.Checked;
			(CurrentUC as TradeTicketCompactUC)?.ForceResize();
		}

		private void ribCBShowDisplaySize_Click(object sender, EventArgs e)
		{
			ShowDisplaySize = ribCBShowDisplaySize.Checked;
			// The display-size change is pushed to the current control before the compact ticket,
			// if that is what is shown, is resized.
			CurrentUC.UpdateDisplaySize();
			(CurrentUC as TradeTicketCompactUC)?.ForceResize();
		}

		private void ribBtClear_Click(object sender, EventArgs e)
		{
			ClearOrder();
		}

		private void ribBtSettings_Click(object sender, EventArgs e)
		{
			MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsTradingGeneral));
		}

		private void ribCBShowQTYTabs_Click(object sender, EventArgs e)
		{
			var Y = Tabs.Location.Y;
			qtyPanel.Visible = ribCBShowQTYTabs.Checked;
			Height += (Tabs.Location.Y - Y);
			UpdatePanelPositions();
		}

		private void qtyPanel_ValueChanged(object sender, EventArgs e)
		{
			if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine(string.Format("TradeTicketWindow.qtyPanel_ValueChanged - CurrentQTY={0}, qtyPanel.CurrentValue={1} on {2}", CurrentQTY, qtyPanel.CurrentValue, SafeText
				));
			// A value already equal to CurrentQTY within 1e-9 is not written back.
			if (Math.Abs((double)CurrentQTY - qtyPanel.CurrentValue) < 0.000000001) return;
			// The range check keeps the double-to-decimal cast from throwing OverflowException on
			// values outside decimal's range.
			if (qtyPanel.CurrentValue < (double)decimal.MaxValue && qtyPanel.CurrentValue > (double)decimal.MinValue) CurrentQTY = (decimal)qtyPanel.CurrentValue;
		}

		/// <summary>
		/// Save the key from the one passed through the Editor, deserialized will have a good object
		/// </summary>
		/// <param name="key">Local copy, deserialized will have a good object</param>
		/// <param name="RemoveForm">Remove Form as edit window, true on OnExit, false on OnItemSelected and OnChange</param>
		/// <returns></returns>
		public string SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm)
		{
			// Save the key
			if (!key.UniqueID.Contains(":nosave"))
			{
				// Keys whose UniqueID contains ":nosave" are not stored, but the editor entry can
				// still be removed below.
				if (key.UniqueID.StartsWith("new"))
				{
					key.UniqueID = null;
					key.UniqueID = key.UniqueID;
				}
				MTSettings.Hotkeys.AddItem(key, true);
				MTSettings.Hotkeys.RecalcActiveKeys();
			}

			// The editor entry is removed only when RemoveForm is true; the ID removed is the
			// key's UniqueID after the save above.
			if (RemoveForm) OpenedEditors.Remove(key.UniqueID);

			return key.UniqueID;
		}

		private void Hotkeys_ItemsChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Save saved order for later use
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="orderName"></param>
		/// <param name="EditOnly"></param>
		private void SaveSavedOrder(string orderID, string orderName, bool EditOnly)
		{
			// Without a current ticket control nothing is built or edited.
			if (CurrentUC == null) return;
			MTHotkeyRec key;
			// In edit-only mode the stored hotkey is reopened unchanged; otherwise a new key is
			// built from the current order.
			if (EditOnly) key = MTSettings.Hotkeys.GetItem(orderID);
			else
			{

				// The order is rebuilt with true before capture, filled into the key via
				// UpdateSavedOrder, then rebuilt with false.
				CurrentUC.BuildOrder(true);
				key = MTSettings.Hotkeys.MakeHotkeyFromOrder(orderID, null, CurrentOrder, QuoteLast);
				CurrentUC.UpdateSavedOrder(key);
				CurrentUC.BuildOrder(false);
			}

			// The editor works on a copy, so the stored hotkey changes only when
			// SaveHotKeyFromEditor adds the edited key.
			key = key.Copy();
			// A null orderID gets a temporary "new" plus counter ID, which SaveHotKeyFromEditor
			// recognises by its prefix.
			if (orderID == null) key.UniqueID = "new" + (newcount++);
			HotkeyEditor.CreateInThread(MTSettings.Hotkeys, key, MTSettings.Hotkeys.GlobalVars, SaveHotKeyFromEditor, false, this);
			OpenedEditors.AddIfNotExist(key.UniqueID);
		}

		public override void ShowHotkeyResult(string sHotkeyID, string sError, string sReqID, int duration, bool OK = false)
		{
			// Handle Error
			if (!string.IsNullOrEmpty(sError))
			{
				// Handle Error
				ErrorTooltipShow(sError, 0, MTSettings.TRADE_ErrorTooltipDuration * 1000);
				// A toast note is shown as well, only for errors that IsToastNoteError accepts; an
				// empty error shows nothing.
				if (IsToastNoteError(sError)) ShowToastNote(sHotkeyID, StrSymbol, sError);
			}
		}

		public override string JSONPaste(string strPaste, bool isPaste = false, bool isSavedOrder = false, string hotkeyID = null)
		{
			try { 
			// Any error text from the base paste is shown as a tooltip after a 200 delay argument,
			// for the configured duration in seconds times 1000.
			string sError = base.JSONPaste(strPaste, isPaste, isSavedOrder, hotkeyID);
			if (!string.IsNullOrEmpty(sError))
			{
				ErrorTooltipShow(sError, 200, MTSettings.TRADE_ErrorTooltipDuration * 1000);
			}
			}
			catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex); }
			// The method returns null in every case, including after a logged exception, so
			// callers get no error text back.
			return null;
		}
	}
}
