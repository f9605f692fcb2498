/*
 * Drives the Level II window's trade ticket: it reacts to completed trade commands, merges
 * incoming orders into the current order, fills order defaults, and keeps the window and its link
 * group on the order's symbol. Incoming orders go through SendToTradeTicket or the trading toggle
 * into SetOrder. SetOrder merges them into CurrentOrder according to OrderUpdateType flags,
 * applies account defaults or rounds prices, syncs the symbol through SetTradeSymbol, and ends
 * with ReloadOrder, which posts a ticket layout to the UI thread. When account defaults cannot be
 * set yet, SetOrder subscribes to quote data for the leg's symbol, and
 * SetOrder_QuotePanel_DataChanged retries for up to five seconds. The _inSetOrder flag and the
 * delayedSetOrderDefault fields are state shared across these calls.
 */
using PRIRONOR.Properties;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class LevelIIWindow : PRIRONOR.Trading.TradeWindowBase, PRIRONOR.Trading.ITradeTicketParent, PRIRONOR.Shared.IMTData, ISharableObject
	{
		/// <summary>
		/// args are Command.CommandID, AccountKey, EventText (error message or description on success)
		/// </summary>
		private void TradeManager_CommandCompleted(object sender, TradeCmdNotifyEventArgs args)
		{
			// Events another handler has already taken are skipped, and so are commands this
			// window did not issue, because only IDs held in PendingCommands are processed.
			if (args == null || args.Handled)
			{
				return;
			}
			ITradeCommand command = args.Command;
			if (command == null || !PendingCommands.Contains(command.CommandID))
			{
				return;
			}
			// Routine Positions, Balances and Status commands are traced only when logging level 1
			// is on; every other command type is always traced.
			if (MTLogging.Level(1) || (command.CommandType != TradeCommandType.Positions && command.CommandType != TradeCommandType.Balances && command.CommandType != TradeCommandType.Status))
			{
				string text = Serializer.Serialize(command, true, false);
				text = string.Format("TRADE COMMAND COMPLETED: cmd.Success={0}, cmd.ErrorDisplay={1} \r\n{2}\r\n\r\n", args.IsSuccess, args.EventText, text);
				Trace.WriteLine(text);
			}
			// On failure, New, Edit and Cancel commands add their order description as dialog
			// detail, and status polls fail silently. Other command types still show the dialog,
			// without a description.
			if (!args.IsSuccess)
			{
				string description = null;
				switch (command.CommandType)
				{
				case TradeCommandType.New:
				case TradeCommandType.Edit:
				case TradeCommandType.Cancel:
					description = command.GetDescription();
					break;
				case TradeCommandType.Status:
				case TradeCommandType.Positions:
				case TradeCommandType.Balances:
					return;
				}
				// Handled is set before posting, so a repeat delivery of the same event stops at
				// the first check.
				args.Handled = true;
				UIPost(delegate
				{
					// The window can close between the post and its execution on the UI thread, so
					// the dialog is skipped in that case.
					if (base.IsClosed || base.IsDisposed)
					{
						return;
					}
					string caption = null;
					// The icon starts as Information. An event type not listed below leaves the
					// caption null, so the title begins with " - ".
					eSysIcons icon = eSysIcons.Information;
					switch (args.EventType)
					{
					case MTErrorObj.ErrorTypes.Note:
						caption = "NOTE";
						break;
					case MTErrorObj.ErrorTypes.Info:
						caption = "Info";
						break;
					case MTErrorObj.ErrorTypes.Warning:
						caption = "Warning";
						icon = eSysIcons.Warning;
						break;
					// Error-type events open a dialog with the error icon.
					case MTErrorObj.ErrorTypes.Error:
						caption = "Problem";
						icon = eSysIcons.Error;
						break;
					}
					// The title reads like "Warning - <command action> with <site short name for
					// the event's streamer>".
					PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, caption + " - " + command.GetCommandActionDesc() + " with " + MTSettings.CurrentApp.GetSiteShortName(args.StreamerID), args.EventText, description, null, null, null, null, null, eTaskDialogButtons.OK, icon, icon, 1, null, false);
				});
			}
			else
			{
				UIPost(delegate
				{
					if (base.IsClosed || base.IsDisposed)
					{
						return;
					}
					try
					{
						if (MTSettings.TRADE_ShowSuccessSubmit)
						{
							string orderAction = null;
							switch (command.CommandType)
							{
							case TradeCommandType.New:
								orderAction = "NEW";
								break;
							case TradeCommandType.Edit:
								orderAction = "EDIT";
								break;
							case TradeCommandType.Cancel:
								orderAction = "CANCEL";
								break;
							}
							PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, string.Format("Submit Order Notification - {0}", "ChartPattern Trader"), string.Format("Your {0} order has been successfully submitted.", orderAction), command.GetDescription(), null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true), null, null, eTaskDialogButtons.OK, eSysIcons.Information, eSysIcons.Information, 1, null, false);
							// VerificationChecked reflects the "Do not prompt again" box; turning
							// the setting off suppresses every later success dialog.
							if (PRIRONOR.TaskDialog.TaskDialog.VerificationChecked)
							{
								MTSettings.TRADE_ShowSuccessSubmit = false;
							}
						}
						// Clearing the ticket after a successful submit is controlled by the
						// TRADE_ClearOnSubmit setting.
						if (MTSettings.TRADE_ClearOnSubmit)
						{
							ClearOrder();
						}
					}
					catch (Exception exc)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, exc);
					}
				});
				// Auto-hide runs outside the posted delegate, on the thread that raised the event.
				if (TradeTicketAutoHide)
				{
					SetTradeShowTicket(false, false);
				}
			}
		}

		private void TradeUpdateDefaults(bool UpdateQTY)
		{
			try
			{
				// Nothing happens while trading is disabled; otherwise the work is posted to the
				// UI thread.
				if (!TradingEnabled)
				{
					return;
				}
				UIPost(delegate
				{
					if (base.IsClosed || base.IsDisposed)
					{
						return;
					}
					_tradeUpdateDefaults(UpdateQTY);
				}, null, MTErrorObj.Actions.Log);
			}
			catch (Exception exc)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, exc);
			}
		}

		private void _tradeUpdateDefaults(bool SymbolChange)
		{
			// InTradeUpdateDefaults stays true for the whole body, and the finally block resets it
			// even when an exception is thrown.
			InTradeUpdateDefaults = true;
			try
			{
				TradeLeg tradeLeg = CurrentOrder?.GetLeg(0);
				// A quantity is filled only for an existing first leg whose quantity is zero, and
				// only when TRADE_DoNotDefaultQTY is set. It uses the layout's TradeQuantity, or 0
				// when the layout is not an MTLayoutLevelII.
				if (tradeLeg != null && tradeLeg.Quantity == 0m && MTSettings.TRADE_DoNotDefaultQTY)
				{
					tradeLeg.Quantity = (_layoutParams as MTLayoutLevelII)?.TradeQuantity ?? 0m;
				}
			}
			catch (Exception exc)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, exc);
			}
			finally
			{
				InTradeUpdateDefaults = false;
			}
		}

		private void ribCBTradingEnable_Click(object sender, EventArgs e)
		{
			TradingEnabled = ribCBTradingEnable.Checked;
			UpdateL1Height();
			UpdateTradeNotice();
			// Enabling trading seeds a fresh one-leg order for the window's symbol.
			// IsUpdateOnlyOneLeg makes SetOrder replace CurrentOrder with it, and UpdateLink false
			// leaves the link group untouched.
			if (TradingEnabled)
			{
				Order order = new Order();
				TradeLeg tradeLeg = order.AddLeg();
				tradeLeg.Symbol = base.StrSymbol;
				OrderUpdateType updateType = OrderUpdateType.IsUpdateOnlyOneLeg;
				SetOrder(order, updateType, false);
			}
			UpdateLocateReserveButton();
		}

		private void UpdateLocateReserveButton()
		{
			// The locate/reserve button is visible only while trading is enabled and its Update
			// call has produced a picture for the current symbol and account.
			if (TradingEnabled)
			{
				btLocateReserve.Symbol = base.StrSymbol;
				btLocateReserve.Account = Account?.AccountKey;
				btLocateReserve.Update();
				btLocateReserve.Visible = btLocateReserve.pic != null;
			}
			else
			{
				btLocateReserve.Visible = false;
			}
		}

		public Cursor MakeLockedCursor()
		{
			// Composites the default cursor with the trade-lock badge. For example, a 32x32 cursor
			// and a 16x16 badge give a 48x40 bitmap with the badge drawn at (8, 24), and the
			// hotspot is copied from the default cursor. On any exception the error is logged and
			// the plain arrow cursor is returned.
			float scalingFactor = WinAPI.GetScalingFactor(base.Handle);
			Bitmap original = null;
			try
			{
				Cursor defaultCursor = Cursors.Default;
				Point hotspot = Point.Empty;
				Size size = new Size(1, 1);
				Bitmap tradelocked = Resources.tradelock;
				// Both bitmaps are set to 96 DPI so that DrawImage places and sizes the badge in
				// pixels, not by its stored resolution.
				tradelocked.SetResolution(96f, 96f);
				size.Height = defaultCursor.Size.Height + tradelocked.Height / 2;
				hotspot.Y = defaultCursor.HotSpot.Y;
				size.Width = defaultCursor.Size.Width + tradelocked.Width;
				hotspot.X = defaultCursor.HotSpot.X;
				original = new Bitmap(size.Width, size.Height);
				original.SetResolution(96f, 96f);
				using (Graphics graphics = Graphics.FromImage(original))
				{
					graphics.Clear(Color.Transparent);
					defaultCursor.Draw(graphics, new Rectangle(0, 0, defaultCursor.Size.Width, defaultCursor.Size.Height));
					graphics.DrawImage(tradelocked, defaultCursor.Size.Width / 4, defaultCursor.Size.Height - tradelocked.Size.Height / 2);
				}
				// At a scaling factor of 1.5 the example 48x40 bitmap is resized to 32x26, since
				// integer casts truncate 26.67. The unscaled bitmap is disposed right after the
				// resize.
				if (scalingFactor != 1f)
				{
					Bitmap original2 = original;
					original = (Bitmap)original2.Resize((int)((float)original2.Width / scalingFactor), (int)((float)original2.Height / scalingFactor));
					original2.Dispose();
				}
				// The composed bitmap is disposed once the cursor has been built from its icon
				// handle.
				IntPtr hicon = WinAPI.GetHicon(original, hotspot);
				Cursor result = new Cursor(hicon);
				original.Dispose();
				return result;
			}
			catch (Exception exc)
			{
				MTErrorObj obj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
				MTError.AddError(obj);
				return Cursors.Arrow;
			}
		}

		/// <summary>
		/// Always reports false, and assignments are ignored.
		/// </summary>
		public bool ShowConditionals
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		/// <summary>
		/// Always reports false, ignores assignments, and is hidden from the designer and from
		/// serialization.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowHalfX2
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public Order CurrentOrder
		{
			// The getter always hands back at least one leg: an order with no legs gets an empty
			// leg added before it is returned.
			get
			{
				if (_currentOrder.Count == 0)
				{
					_currentOrder.AddLeg();
				}
				return _currentOrder;
			}
			set
			{
				// Assigning null installs a new New-type order with one leg on the window symbol,
				// without touching the balances panel. A non-null order is adopted as is, and the
				// balances panel and positions follow its GetLeg(-1) symbol.
				if (value == null)
				{
					_currentOrder = new Order(TradeCommandType.New);
					_currentOrder.AddLeg().Symbol = base.StrSymbol;
				}
				else
				{
					_currentOrder = value;
					TradeLeg tradeLeg = _currentOrder.GetLeg(-1);
					if (tradeLeg != null)
					{
						balancesPanel.Symbol = tradeLeg.Symbol;
						UpdatePositions();
					}
				}
			}
		}

		/// <summary>
		/// True only after the orderTypePanel getter has created the panel.
		/// </summary>
		private bool orderTypePanelCreated => _orderTypePanel != null;

		/// <summary>
		/// This code is optimized to initialize only when used.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private OrderTypePanel orderTypePanel
		{
			get
			{
				// The panel is built on first access, docked at the top of panelMain and kept
				// hidden with order types off. Saved-order buttons follow
				// ACCOUNT_AllowSavedOrders, and a layout pass is posted so panel positions account
				// for the new control.
				if (_orderTypePanel == null)
				{
					_orderTypePanel = new OrderTypePanel();
					_orderTypePanel.Dock = DockStyle.Top;
					_orderTypePanel.Location = new Point(0, 73);
					_orderTypePanel.Name = "orderTypePanel";
					_orderTypePanel.Size = new Size(772, 16);
					_orderTypePanel.TabStop = false;
					_orderTypePanel.AdvancedOrderTypeChanged += OrderTypePanel_AdvancedOrderTypeChanged;
					_orderTypePanel.ShowSavedOrderButtons = MTSettings.ACCOUNT_AllowSavedOrders;
					_orderTypePanel.ShowOrderTypes = false;
					_orderTypePanel.Visible = false;
					panelMain.Controls.Add(_orderTypePanel);
					UIPost(delegate
					{
						UpdatePanelPositions();
					});
				}
				return _orderTypePanel;
			}
		}

		private void OrderTypePanel_AdvancedOrderTypeChanged(object sender, OrderTypePanel.CMBClickEventArgs e)
		{
			// Saved-order choices made on the panel are passed straight to DoSavedOrders.
			DoSavedOrders(e.SavedOrderAction, e.SavedOrderID);
		}

		public void SetTradeSymbol(string value, string oldValue = null, bool UpdateLink = true)
		{
			// The balances panel is updated even for a blank symbol, but a blank symbol stops here
			// before any link or position update.
			balancesPanel.Symbol = value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return;
			}
			// In a link group with UpdateLink set, the symbol is pushed when the group has none,
			// or when it differs from the group's symbol and is a real change from oldValue.
			// Example: group AAPL, old AAPL, new MSFT pushes; with oldValue null it does not.
			if (base.SymbolLinkColor != 0)
			{
				MTSymbol groupSymbol = MTSettings.SymbolLinkMgr.GetGroupSymbol(base.SymbolLinkColor);
				if (UpdateLink && (groupSymbol == null || (groupSymbol.Symbol != value && oldValue != null && value != oldValue)))
				{
					MTSettings.SymbolLinkMgr.SetGroupSymbol(base.SymbolLinkColor, new MTSymbol(value), "LevelIIWindow.Trade.SetTradeSymbol", 0.0);
				}
			}
			UpdatePositions();
		}

		public void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, bool UpdateLink = true)
		{
			// With trading enabled here, the ticket is shown and loaded; otherwise the order goes
			// to the application-wide trade ticket.
			if (TradingEnabled)
			{
				SetTradeShowTicket(true, false);
				SetOrder(newOrder, updateType, UpdateLink);
			}
			else
			{
				MTSettings.SendToTradeTicket(newOrder, updateType, null, false);
			}
		}

		public void SetOrder(Order newOrder, OrderUpdateType updateType, bool UpdateLink = true)
		{
			// Re-entrancy guard: a call made while another SetOrder is running on this window is
			// dropped, not queued.
			if (_inSetOrder)
			{
				return;
			}
			_inSetOrder = true;
			try
			{
				// Returns inside the try still run the finally block, so _inSetOrder is always
				// cleared.
				if (base.IsClosed || base.IsDisposed)
				{
					return;
				}
				if (newOrder == null || newOrder.Count < 1)
				{
					if (MTLogging.Level(10))
					{
						Trace.WriteLine("LevelIIWindow.SetOrder ABORTED - neworder=" + ((newOrder == null) ? "NULL" : newOrder.Count.ToString()) + " form=" + base.SafeText);
					}
					return;
				}
				if (MTLogging.Level(10))
				{
					Trace.WriteLine($"LevelIIWindow.SetOrder(newOrder={newOrder.GetDescription()}, updateType={updateType}, UpdateLink={UpdateLink}) START form={base.SafeText}");
				}
				// The order's identifiers are cleared before it is loaded, so the ticket never
				// carries the source order's OrderID or ClientOrderID.
				newOrder.OrderID = null;
				newOrder.ClientOrderID = null;
				// A single-leg order is forced to be unconditional. A conditional multi-leg order
				// sent as a one-leg update gets IsConditional added to updateType.
				if (newOrder.Count == 1)
				{
					newOrder.ConditionalType = OrderConditionalType.None;
				}
				else if (newOrder.ConditionalType != OrderConditionalType.None && (updateType & OrderUpdateType.IsUpdateOnlyOneLeg) != 0)
				{
					updateType |= OrderUpdateType.IsConditional;
				}
				// Selecting the ticket's first control and then the previously active one moves
				// focus away and back, which raises the active control's focus-leave events before
				// the order changes.
				Control activeControl = TradeUC?.ActiveControl;
				if (activeControl != null)
				{
					TradeUC.Controls[0]?.Select();
					activeControl.Select();
				}
				string oldValue = null;
				// The peg flag starts from IsTurnOFFPrice1Peg2 and is forced on by a symbol change
				// or by an IsBuySell update.
				bool TurnOFFPricePeg = (updateType & OrderUpdateType.IsTurnOFFPrice1Peg2) == OrderUpdateType.IsTurnOFFPrice1Peg2;
				PRIRONOR.Trading.IOrderLeg iOrderLeg = null;
				// One-leg mode replaces CurrentOrder with newOrder entirely. The old leg's symbol
				// is kept as oldValue, and the price peg is turned off when the symbols differ.
				if ((updateType & OrderUpdateType.IsUpdateOnlyOneLeg) == OrderUpdateType.IsUpdateOnlyOneLeg)
				{
					TradeLeg tradeLeg = newOrder.GetLeg(-1);
					iOrderLeg = CurrentOrder.GetLeg(-1);
					if (iOrderLeg != null)
					{
						oldValue = iOrderLeg.Symbol;
					}
					if (tradeLeg != null && iOrderLeg != null && iOrderLeg.Symbol != tradeLeg.Symbol)
					{
						if (TradeUC != null)
						{
							TradeUC.TurnOffPricePeg();
						}
						TurnOFFPricePeg = true;
					}
					CurrentOrder = newOrder;
					iOrderLeg = tradeLeg;
				}
				else
				{
					// Merge mode copies only the fields named in updateType onto the existing leg.
					// It returns early, with the guard still reset, if the current order has no
					// leg.
					iOrderLeg = CurrentOrder.GetLeg(-1);
					if (iOrderLeg == null)
					{
						return;
					}
					oldValue = iOrderLeg.Symbol;
					TradeLeg tradeLeg2 = newOrder.GetLeg(-1);
					if (oldValue != tradeLeg2.Symbol)
					{
						if (tradeLeg2.Symbol != null || (updateType & OrderUpdateType.IsSymbol) != 0)
						{
							if (TradeUC != null)
							{
								TradeUC.TurnOffPricePeg();
							}
							TurnOFFPricePeg = true;
						}
						if ((updateType & OrderUpdateType.IsSide) > 0)
						{
							iOrderLeg.Action = tradeLeg2.Action;
						}
						// When the symbol itself is being changed, the leg's type, TIF, quantity,
						// prices, display size, routing and instructions are reset so that values
						// from the old symbol are not carried over.
						if ((updateType & OrderUpdateType.IsSymbol) > 0)
						{
							iOrderLeg.OrderType = OrderType.None;
							iOrderLeg.TIF = OrderTimeInForce.None;
							iOrderLeg.Quantity = 0m;
							iOrderLeg.LimitPrice = 0m;
							iOrderLeg.LimitPriceType = OrderPriceType.None;
							iOrderLeg.StopPriceType = OrderPriceType.None;
							iOrderLeg.DisplaySize = null;
							iOrderLeg.Routing = "";
							(iOrderLeg as TradeLeg)._spInstructions = null;
						}
					}
					// Masking each enum value with updateType picks out the flags that are set,
					// and the matching case copies that one field from the incoming leg. Changes
					// to updateType made inside the loop apply to later iterations.
					OrderUpdateType[] oValues = (OrderUpdateType[])Enum.GetValues(typeof(OrderUpdateType));
					foreach (OrderUpdateType oType in oValues)
					{
						switch (updateType & oType)
						{
						case OrderUpdateType.IsBuySell:
							iOrderLeg.StopPrice = tradeLeg2.StopPrice;
							iOrderLeg.StopPriceType = tradeLeg2.StopPriceType;
							iOrderLeg.LimitPrice = tradeLeg2.LimitPrice;
							iOrderLeg.LimitPriceType = tradeLeg2.LimitPriceType;
							TurnOFFPricePeg = true;
							break;
						case OrderUpdateType.IsQuantity:
						case OrderUpdateType.IsPositionQuantity:
							// Quantity is copied only when closing a position, on an IsAction
							// update, or when the symbol changed. Otherwise both quantity flags
							// are removed, so a same-symbol IsQuantity update keeps the ticket's
							// quantity and _lastUpdateType does not report it.
							if ((updateType & (OrderUpdateType.IsClosePosition | OrderUpdateType.IsAction)) != 0 || oldValue != tradeLeg2.Symbol)
							{
								iOrderLeg.Quantity = tradeLeg2.Quantity;
							}
							else
							{
								updateType &= ~(OrderUpdateType.IsQuantity | OrderUpdateType.IsPositionQuantity);
							}
							break;
						case OrderUpdateType.IsSymbol:
							iOrderLeg.Symbol = tradeLeg2.Symbol;
							break;
						case OrderUpdateType.IsAction:
							iOrderLeg.Action = tradeLeg2.Action;
							break;
						case OrderUpdateType.IsOrderType:
							iOrderLeg.OrderType = tradeLeg2.OrderType;
							break;
						case OrderUpdateType.IsRouting:
							iOrderLeg.Routing = tradeLeg2.Routing;
							break;
						case OrderUpdateType.IsConditionalLogic:
							(iOrderLeg as TradeLeg)._spInstructions = tradeLeg2._spInstructions;
							break;
						case OrderUpdateType.IsTIF:
							iOrderLeg.TIF = tradeLeg2.TIF;
							break;
						case OrderUpdateType.IsTIFDate:
							iOrderLeg.TIFDate = tradeLeg2.TIFDate;
							break;
						}
					}
				}
				// The final updateType, after the additions and removals above, is recorded on the
				// order.
				CurrentOrder._lastUpdateType = updateType;
				// The window switches to the order's symbol when it is non-blank and differs.
				if (iOrderLeg.Symbol != base.StrSymbol && !string.IsNullOrWhiteSpace(iOrderLeg.Symbol))
				{
					SetSymbol(new MTSymbol(iOrderLeg.Symbol), true);
				}
				// With an account, defaults use the quote site only while quotes are active, plus
				// the ticket's peg mode, or 0 when there is no ticket. A false result starts the
				// delayed retry below.
				if (Account != null)
				{
					string grp = null;
					if (QuotesActive)
					{
						grp = base.QuoteSiteID;
					}
					TradeAccount account = Account;
					Order currentOrder = CurrentOrder;
					string siteID = grp;
					int limitPricePegMode;
					if (TradeUC == null)
					{
						limitPricePegMode = 0;
					}
					else
					{
						PricePegMode pricePegMode = TradeUC.GetLimitPricePegMode();
						limitPricePegMode = (int)pricePegMode;
					}
					if (!account.SetOrderDefaults(currentOrder, siteID, (PricePegMode)limitPricePegMode, false))
					{
						// Any earlier pending subscription is removed first, through the same
						// mechanism L1SubType selects, so at most one delayed-default subscription
						// is active.
						if (!string.IsNullOrWhiteSpace(delayedSetOrderDefaultSymbol))
						{
							if (MTLogging.Level(10))
							{
								Trace.WriteLine("LevelIIWindow.Trade: DELAYED SetOrderDefaultSymbol UN-SUBSCRIBE: 1 Streamer=" + CurrentStreamer?.StreamerID + ", Symbol=" + delayedSetOrderDefaultSymbol + " form=" + base.SafeText);
							}
							if (L1SubType == StreamerSymbolSubType.CF_QUOTESTRING_NotifyMode)
							{
								MTSettings.CurrentApp.SDATA.Unsubscribe(delayedSetOrderDefaultSymbol, SetOrder_QuotePanel_DataChanged);
							}
							else
							{
								NotifySubManager.Current.Unsubscribe(delayedSetOrderDefaultStreamer, delayedSetOrderDefaultSymbol, typeof(SymbolData), SetOrder_QuotePanel_DataChanged);
							}
							delayedSetOrderDefaultStreamer = null;
						}
						delayedSetOrderDefaultSymbol = CurrentOrder?.GetLeg(-1)?.Symbol;
						if (!string.IsNullOrWhiteSpace(delayedSetOrderDefaultSymbol))
						{
							if (MTLogging.Level(10))
							{
								Trace.WriteLine("LevelIIWindow.Trade: DELAYED SetOrderDefaultSymbol SUBSCRIBE: Streamer=" + CurrentStreamer?.StreamerID + ", Symbol=" + delayedSetOrderDefaultSymbol + " form=" + base.SafeText);
							}
							// The retry window is five seconds. The streamer is remembered so that
							// the later unsubscribe targets the same streamer that was subscribed.
							delayedSetOrderDefaultTTL = DateTime.UtcNow.AddSeconds(5.0);
							delayedSetOrderDefaultStreamer = CurrentStreamer;
							if (L1SubType == StreamerSymbolSubType.CF_QUOTESTRING_NotifyMode)
							{
								MTSettings.CurrentApp.SDATA.Subscribe(delayedSetOrderDefaultSymbol, SetOrder_QuotePanel_DataChanged);
							}
							else
							{
								NotifySubManager.Current.Subscribe(CurrentStreamer, delayedSetOrderDefaultSymbol, typeof(SymbolData), SetOrder_QuotePanel_DataChanged, false);
							}
						}
					}
				}
				else
				{
					// Without an account, prices are only rounded for the symbol. num is -1 for a
					// bid-sourced update and 1 for an ask-sourced one; for a last-price update it
					// is 1 on buy and -1 on sell; otherwise it is 0.
					MTSymbolContract mTSymbolContract = new MTSymbolContract(iOrderLeg.Symbol);
					int num = 0;
					if ((updateType & (OrderUpdateType.IsBuySell | OrderUpdateType.IsBidPrice)) == (OrderUpdateType.IsBuySell | OrderUpdateType.IsBidPrice))
					{
						num = -1;
					}
					else if ((updateType & (OrderUpdateType.IsBuySell | OrderUpdateType.IsAskPrice)) == (OrderUpdateType.IsBuySell | OrderUpdateType.IsAskPrice))
					{
						num = 1;
					}
					else if ((updateType & (OrderUpdateType.IsBuySell | OrderUpdateType.IsLastPrice)) == (OrderUpdateType.IsBuySell | OrderUpdateType.IsLastPrice))
					{
						num = ((!iOrderLeg.IsBuy) ? ((!iOrderLeg.IsSell) ? num : (-1)) : 1);
					}
					iOrderLeg.LimitPrice = MTUtil.PriceRound(iOrderLeg.LimitPrice, num, mTSymbolContract);
					iOrderLeg.StopPrice = MTUtil.PriceRound(iOrderLeg.StopPrice, num, mTSymbolContract);
				}
				if (iOrderLeg != null)
				{
					SetTradeSymbol(iOrderLeg.Symbol, oldValue, UpdateLink);
				}
				// The layout is always refreshed after a successful merge, with the final peg flag
				// and updateType.
				ReloadOrder(TurnOFFPricePeg, UpdateLink, updateType);
			}
			catch (Exception exc)
			{
				// Failures are logged only and never shown to the user.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
			}
			finally
			{
				if (MTLogging.Level(10))
				{
					Trace.WriteLine($"LevelIIWindow.SetOrder(newOrder={newOrder?.GetDescription()}, updateType={updateType}, UpdateLink={UpdateLink}) FINISH form={base.SafeText}");
				}
				_inSetOrder = false;
			}
		}

		private void SetOrder_QuotePanel_DataChanged(IMTData dataSource, EventArgs e)
		{
			// After the five-second window expires, the next update removes the subscription and
			// clears the pending symbol without applying defaults.
			if (DateTime.UtcNow > delayedSetOrderDefaultTTL)
			{
				if (!string.IsNullOrWhiteSpace(delayedSetOrderDefaultSymbol))
				{
					if (MTLogging.Level(10))
					{
						Trace.WriteLine("LevelIIWindow.Trade: DELAYED SetOrderDefaultSymbol UN-SUBSCRIBE: 2 Streamer=" + CurrentStreamer?.StreamerID + ", Symbol=" + delayedSetOrderDefaultSymbol + " form=" + base.SafeText);
					}
					if (L1SubType == StreamerSymbolSubType.CF_QUOTESTRING_NotifyMode)
					{
						MTSettings.CurrentApp.SDATA.Unsubscribe(delayedSetOrderDefaultSymbol, SetOrder_QuotePanel_DataChanged);
					}
					else
					{
						NotifySubManager.Current.Unsubscribe(delayedSetOrderDefaultStreamer, delayedSetOrderDefaultSymbol, typeof(SymbolData), SetOrder_QuotePanel_DataChanged);
					}
					delayedSetOrderDefaultStreamer = null;
					delayedSetOrderDefaultSymbol = null;
				}
				return;
			}
			SymbolData symbolData = dataSource as SymbolData;
			if (MTLogging.Level(10))
			{
				Trace.WriteLine($"SetOrder_QuotePanel_DataChanged: Symbol=={dataSource.Symbol} QuoteLast={symbolData?.Last}");
			}
			// Defaults are retried only for the pending symbol, and only once at least one of bid,
			// ask or last is non-zero.
			if (!(symbolData == null || symbolData.Symbol != delayedSetOrderDefaultSymbol) && !(symbolData.Bid == 0.0 && symbolData.Ask == 0.0 && symbolData.Last == 0.0))
			{
				bool flag = false;
				TradeLeg tradeLeg = CurrentOrder.GetLeg(-1);
				if (tradeLeg != null)
				{
					// The quantity is zeroed so the defaults can fill it. Example: 100 becomes 0;
					// if the defaults set 200, the leg keeps 200 and waiting stops; if they leave
					// 0, the 100 is restored and listening continues until the window expires.
					decimal quantity = tradeLeg.Quantity;
					tradeLeg.Quantity = 0m;
					string siteID = null;
					if (QuotesActive)
					{
						siteID = base.QuoteSiteID;
					}
					Account.SetOrderDefaults(CurrentOrder, siteID, PricePegMode.None, false);
					if (tradeLeg.Quantity == 0m)
					{
						tradeLeg.Quantity = quantity;
					}
					else
					{
						flag = true;
					}
					// The ticket is reloaded as a quantity update, without turning off the peg or
					// pushing the symbol link.
					ReloadOrder(TurnOFFPricePeg: false, UpdateLink: false, OrderUpdateType.IsQuantity);
				}
				// Only a successful quantity default ends the subscription early; otherwise it
				// lasts until the TTL check above.
				if (flag && !string.IsNullOrWhiteSpace(delayedSetOrderDefaultSymbol))
				{
					if (MTLogging.Level(10))
					{
						Trace.WriteLine("LevelIIWindow.Trade: DELAYED SetOrderDefaultSymbol UN-SUBSCRIBE: 33333333 Streamer=" + CurrentStreamer?.StreamerID + ", Symbol=" + delayedSetOrderDefaultSymbol + " form=" + base.SafeText);
					}
					if (L1SubType == StreamerSymbolSubType.CF_QUOTESTRING_NotifyMode)
					{
						MTSettings.CurrentApp.SDATA.Unsubscribe(delayedSetOrderDefaultSymbol, SetOrder_QuotePanel_DataChanged);
					}
					else
					{
						NotifySubManager.Current.Unsubscribe(delayedSetOrderDefaultStreamer, delayedSetOrderDefaultSymbol, typeof(SymbolData), SetOrder_QuotePanel_DataChanged);
					}
					delayedSetOrderDefaultStreamer = null;
					delayedSetOrderDefaultSymbol = null;
				}
			}
		}

		/// <summary>
		/// Reloads the current order back into the order ticket
		/// </summary>
		private void ReloadOrder(bool TurnOFFPricePeg, bool UpdateLink, OrderUpdateType updateType = OrderUpdateType.None)
		{
			try
			{
				if (TradeUC != null)
				{
					// Each post carries the value of the ticket's layout counter after an atomic
					// increment, so later reloads pass higher numbers to LayoutTicket than earlier
					// ones still waiting in the UI queue.
					long localInstance = Interlocked.Increment(ref TradeUC._layoutTicketInstance);
					UIPost(delegate
					{
						TradeUC.LayoutTicket(localInstance, TurnOFFPricePeg, updateType);
					});
				}
			}
			catch (Exception exc)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc);
			}
		}
	}
}
