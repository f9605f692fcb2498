/*
 * Keeps the trade ticket's working order, the symbol it trades, its per-symbol-type tabs, the
 * shown position and the compact font size in step. SetOrder merges an incoming order into
 * CurrentOrder according to the OrderUpdateType flags, then applies account defaults or tick
 * rounding. It hands the symbol to SetTradeSymbol, which updates the quote and balances panels,
 * picks the tab and pushes the symbol to the link group. ReloadOrder then posts a LayoutTicket
 * call for the current user control to the UI thread. Tab controls are built by reflection from
 * each page's Tag type, and LoadUC and UnloadUC keep OpenUCList and the CurrentQTYChanged
 * subscription paired. Quote panel notifications stay paused while the symbol changes and are
 * released once the layout has been posted.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using C1.Win.C1Ribbon;
using C1.Win.C1List;
using C1.Win.C1Command;
using C1.Win.C1Input;
using System.Data;
using System.Threading;
using C1.Win.C1FlexGrid;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using static PRIRONOR.RegWin.MTManagedWindow;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime;
using C1.Win.Calendar;
using C1.Framework;
using System.Xml.Serialization;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.RegWin;
using PRIRONOR.Config;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR.Trading
{
	public partial class TradeTicketWindow : TradeWindowBase, ITradeTicketParent
	{
		/// <summary>
		/// Fetched lazily for AccountKey on first read and subscribed to change events; while
		/// AccountKey is blank or the manager returns null it stays null, so later reads try again.
		/// The setter acts only on null, unsubscribing and dropping the cached object so the next
		/// read fetches afresh; assigning a non-null value is ignored.
		/// </summary>
		public MTTradePositions CurrentPositions
		{
			get
			{
				if (_currentPositions == null && !string.IsNullOrWhiteSpace(AccountKey))
				{
					_currentPositions = MTTradeManager.Current.GetPositions(AccountKey);
					if (_currentPositions != null) _currentPositions.ItemsChangedDetailed += Positions_ItemsChangedDetailed;
				}
				return _currentPositions;
			}
			set
			{
				if (value == null && _currentPositions != null)
				{
					_currentPositions.ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
					_currentPositions = null;
				}
			}
		}
		private void Positions_ItemsChangedDetailed(object sender, ItemChangedDetailedArgs args)
		{
			// The subscription lives on the positions object, so events can still arrive after the
			// form is disposed; the handler then detaches itself through the sender and stops.
			if (IsDisposed)
			{
				(sender as MTTradePositions).ItemsChangedDetailed -= Positions_ItemsChangedDetailed;
				return;
			}
			if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.Positions_ItemsChangedDetailed RECEIVED args={args}, form={SafeText}");
			// The args are passed on so UpdatePositions can skip changes that belong to other
			// symbols.
			UpdatePositions(args);
		}
		//******************************************************************************
		//******************************************************************************
		private void UpdatePositions(ItemChangedDetailedArgs posArgs = null)
		{
			// Shows the position for the last leg's symbol in qtyPanel and falls back to 0
			// quantity at 0 paid when nothing is found. With no args the position is searched by
			// symbol. With args, a single-item change for another symbol returns early without
			// touching the panel, and otherwise the item is taken by PosItemID.
			bool positionFound = false;
			string orderSymbol = CurrentOrder.GetLeg(-1)?.Symbol;
			if (!string.IsNullOrEmpty(orderSymbol))
			{
				// On crypto sites the match is a containment test on the event symbol, and only
				// Crypto and CryptoFut contracts read a balance, whose Available amount is shown
				// with a paid value of 0; other contract types end at 0/0.
				if (IsCryptoSite)
				{
					MTSymbolContract contract = new MTSymbolContract(orderSymbol);
					if (posArgs != null && !posArgs.IsMultiItem && !posArgs.Symbol.Contains(contract.Symbol))
						return;
					switch (contract.SymbolType)
					{
						case SymbolType.Crypto:
						case SymbolType.CryptoFut:
							CryptoBalanceResult balance = MTTradeManager.Current.CryptoGetBalance(contract.Symbol, AccountKey);
							if (balance != null)
							{
								qtyPanel.UpdatePosition(balance.Available, 0);
								positionFound = true;
							}
							break;
					}
				}
				else
				{
					MTTradePosition position = null;
					if (posArgs != null)
					{
						if (!posArgs.IsMultiItem && posArgs.Symbol != orderSymbol)
							return;
						position = CurrentPositions.GetItemByItemID(posArgs.PosItemID);
					}
					else
						position = CurrentPositions?.Items.FirstOrDefault(X => X.Symbol == orderSymbol);
					if (position != null)
					{
						qtyPanel.UpdatePosition(position.QTY, position.Paid);
						positionFound = true;
					}
				}
			}
			if (!positionFound)
				qtyPanel.UpdatePosition(0, 0);
			if (MTLogging.Level(10) && MTSettings.IsCoreDeveloper && posArgs != null) Trace.WriteLine($"TradeTicketWindow.UpdatePositions Updating POS to {qtyPanel.CurrentPositionQTY} @ {qtyPanel.CurrentPositionPAID}, form={SafeText}");
		}
		//******************************************************************************
		//******************************************************************************
		public MTDelayedAction DelayedActionFontChange
		{
			get
			{
                // CompareExchange keeps a single MTDelayedAction when getters race; only the call
                // that installed it sets the sync context and error action, so a losing thread's
                // instance is discarded unconfigured.
                if (_delayedActionFontChange == null && Interlocked.CompareExchange(ref _delayedActionFontChange, new MTDelayedAction(200, $"{nameof(LevelIIWindow)}.{nameof(DelayedActionFontChange)}"), null) == null)
                {
                    _delayedActionFontChange.GetSyncContext = GetSyncContext;
                    _delayedActionFontChange.ErrorAction = Actions.Log;
                }
                return _delayedActionFontChange;
			}
		}
		//******************************************************************************
		//******************************************************************************
		public void GridFontChange(float ChangeAmount, bool sync = false)
		{
			// Font zoom applies only to the compact layout. The new size is checked against 5..40
			// before anything changes: base 9 plus increase 2 plus change 1 gives 12 and is
			// accepted, while a size of 40 plus 1 gives 41 and the call returns.
			if (!ShowCompact) return;
			float newFontSize = BaseFontSize + FontSizeIncrease + ChangeAmount;
			if (newFontSize < 5 || newFontSize > 40)
				return;
			// FontSizeIncrease is updated when the action runs, not when it is created, so the
			// bound check above reads the value as it stood at call time.
			Action action = () =>
			{
				FontSizeIncrease += ChangeAmount;
				qtyPanel.Font = new Font(qtyPanel.Font.FontFamily,FontSizeIncrease + BaseFontSize);
				qtyPanel.UpdateTabs(true);
				// User controls are rescaled only when a current one exists; null entries in
				// OpenUCList are skipped.
				if (CurrentUC == null)
					return;
				foreach (TradeTicketBaseUC UC in OpenUCList)
				{
					if (UC == null)
						continue;
					UC.ChangeFontSize(BaseFontSize + FontSizeIncrease);
				}
			};
			// With sync the change runs at once; otherwise it is handed to DelayedActionFontChange
			// through ActionDelayedRestart.
			if (sync) action();
			else DelayedActionFontChange.ActionDelayedRestart(action, false);
		}
		//******************************************************************************
		//******************************************************************************
		public void SetOrder(Order newOrder, OrderUpdateType updateType, bool UpdateLink = true)
		{
			try
			{
				// Does nothing on a closed or disposed form, or when the order is null or has no
				// legs.
				if (IsClosed || IsDisposed) return;
				if (newOrder == null || newOrder.Count < 1)
				{
					if(MTLogging.Level(10)) Trace.WriteLine("TradeTicketWindow.SetOrder ABORTED - neworder=" + ((newOrder == null) ? "NULL" : newOrder.Count.ToString()) + " form=" + SafeText);
					return;
				}
				if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.SetOrder(newOrder={newOrder.GetDescription()}, updateType={updateType}, UpdateLink={UpdateLink}) START form={SafeText}");
				// Order identifiers are cleared so the ticket does not carry the IDs of the order
				// it was given.
				newOrder.OrderID = null;
				newOrder.ClientOrderID = null;
				// A single-leg order is forced to non-conditional. A multi-leg conditional order
				// received with the Conditionals flag also gains ConditionalScope.
				if (newOrder.Count == 1)
					newOrder.ConditionalType = OrderConditionalType.None;
				else if (newOrder.ConditionalType != OrderConditionalType.None && (updateType & OrderUpdateType.Conditionals) > 0)
					updateType |= OrderUpdateType.ConditionalScope;
				// Focus moves to the first child and back, so the active control loses and regains
				// focus before its values are replaced.
				if (CurrentUC?.ActiveControl is Control activeControl) {
					(CurrentUC?.Controls[0])?.Select();
					activeControl.Select();
				}
				string oldSymbol = null;
				// NeedRefresh starts from the FullRefresh flag and is forced on by a symbol or
				// price change; it reaches ReloadOrder as the price-peg switch.
				bool NeedRefresh = (updateType & OrderUpdateType.FullRefresh) == OrderUpdateType.FullRefresh;
				IOrderLeg currentLeg = null;
				// With the Conditionals flag the whole incoming order replaces CurrentOrder;
				// otherwise the current last leg is edited field by field below.
				if ((updateType & OrderUpdateType.Conditionals) == OrderUpdateType.Conditionals)
				{
					TradeLeg newLeg = newOrder.GetLeg(-1);
					currentLeg = CurrentOrder.GetLeg(-1);
					if (currentLeg != null)
						oldSymbol = currentLeg.Symbol;
					if(newLeg != null && currentLeg != null)
						if (currentLeg.Symbol != newLeg.Symbol) {
							CurrentUC?.TurnOffPricePeg();
							NeedRefresh = true;
						}
                    // adjust newOrder to update point values and restored point values
                    if (newOrder.Count > 1)
                    {
                        var newLegs = newOrder.GetLegs();
                        var baseprice = 0.0M;
                        // For multi-leg orders, absolute limit and stop prices on the legs after
                        // the first, where the price type is None, are rewritten as offsets from a
                        // base price. That base is the streamer's Last for the first leg's symbol
                        // when the parser asks for it, else the parsed value. With base 100.00, a
                        // limit of 101.50 becomes 1.50 OffsetPoints. If the base stays 0, nothing
                        // is converted.
                        if (HotkeyRun.ORDERPARSE_NeedBasePrice(newOrder))
                        {
                            var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(AccountKey) as Streamer.Streamer;
                            var symdata = HotkeyRun.GetL1Data(streamer, newLegs[0].Symbol);
                            if(symdata != null)
                                baseprice = Convert.ToDecimal(symdata.Last);

                        }
                        else
                            baseprice = HotkeyRun.ORDERPARSE_GetBasePrice(newOrder);
                        if(baseprice != 0.0M)
                        for (var i = 1; i < newLegs.Count; i++)
                        {
                            // Only order types that carry a limit have their limit converted, and
                            // only stop-bearing types have their stop converted; a zero price is
                            // left alone.
                            if (newLegs[i].LimitPrice != 0.0M && newLegs[i].LimitPriceType == OrderPriceType.None)
                                switch(newLegs[i].OrderType)
                                {
                                    case OrderType.Limit:
                                    case OrderType.StopLimit:
                                    case OrderType.TradeTheBid:
                                        newLegs[i].LimitPrice = newLegs[i].LimitPrice - baseprice;
                                        newLegs[i].LimitPriceType = OrderPriceType.OffsetPoints;
                                        break;
                                    default:
                                        break;
                                }
                            if (newLegs[i].StopPrice != 0.0M && newLegs[i].StopPriceType == OrderPriceType.None)
                                switch (newLegs[i].OrderType)
                                {
                                    case OrderType.StopMarket:
                                    case OrderType.StopLimit:
                                    case OrderType.TradeTheBid:
                                        newLegs[i].StopPrice = newLegs[i].StopPrice - baseprice;
                                        newLegs[i].StopPriceType = OrderPriceType.OffsetPoints;
                                        break;
                                    default:
                                        break;
                                }

                        }
                    }
                    CurrentOrder = newOrder;
					currentLeg = newLeg;
				}
				else
				{
					// Edits the existing last leg in place and returns if there is none.
					currentLeg = CurrentOrder.GetLeg(-1);
					if (currentLeg == null)
						return;
					oldSymbol = currentLeg.Symbol;
					TradeLeg newLeg = newOrder.GetLeg(-1);
						// A new non-blank symbol turns off the price peg and forces a refresh.
						// SymbolAction copies the side. Symbol resets type, TIF, quantity, prices,
						// display size, routing and special instructions so nothing from the old
						// symbol carries over.
						if (oldSymbol != newLeg.Symbol && !string.IsNullOrWhiteSpace(newLeg.Symbol)) {
							CurrentUC?.TurnOffPricePeg();
							NeedRefresh = true;
							if ((updateType & OrderUpdateType.SymbolAction) > 0)
								currentLeg.Action = newLeg.Action;
							if ((updateType & OrderUpdateType.Symbol) > 0) {
								currentLeg.OrderType = OrderType.None;
								currentLeg.TIF = OrderTimeInForce.Day;
								currentLeg.Quantity = 0;
								currentLeg.LimitPrice = 0;
								currentLeg.LimitPriceType = OrderPriceType.None;
								currentLeg.StopPrice = 0;
								currentLeg.StopPriceType = OrderPriceType.None;
								currentLeg.DisplaySize = null;
								currentLeg.Routing = "";
								(currentLeg as TradeLeg)._spInstructions = null;
							}
						}
					// Masks updateType with each distinct enum value, so a case runs when that
					// masking yields exactly its flag.
					OrderUpdateType[] updateTypes = ((OrderUpdateType[])Enum.GetValues(typeof(OrderUpdateType))).Distinct().ToArray();
					foreach (OrderUpdateType checkUT in updateTypes)
					{
						OrderUpdateType levelUT;
						switch (levelUT = updateType & checkUT)
						{
							case OrderUpdateType.QuantityRefresh:
							case OrderUpdateType.QTY:
								// Quantity is copied only when the Action flag is set or the
								// symbol changed. Otherwise both quantity bits are removed from
								// updateType, which later iterations, _lastUpdateType and
								// ReloadOrder all see: Price|QTY on the same symbol ends as Price
								// with the quantity kept.
								if ((updateType & OrderUpdateType.Action) != 0 || oldSymbol != newLeg.Symbol)
									currentLeg.Quantity = newLeg.Quantity;
								else
									updateType &= ~(OrderUpdateType.QTY | OrderUpdateType.QuantityRefresh);
								break;
							case OrderUpdateType.Symbol:
								currentLeg.Symbol = newLeg.Symbol;
								break;
							case OrderUpdateType.Action:
								currentLeg.Action = newLeg.Action;
								break;
							// Copies both the stop and the limit together with their types, and
							// forces a refresh.
							case OrderUpdateType.Price:
								currentLeg.StopPrice = newLeg.StopPrice;
								currentLeg.StopPriceType = newLeg.StopPriceType;
								currentLeg.LimitPrice = newLeg.LimitPrice;
								currentLeg.LimitPriceType = newLeg.LimitPriceType;
								NeedRefresh = true;
								break;
							case OrderUpdateType.OrderType:
								currentLeg.OrderType = newLeg.OrderType;
								break;
							case OrderUpdateType.Routing:
								currentLeg.Routing = newLeg.Routing;
								break;
							case OrderUpdateType.SpInst:
								(currentLeg as TradeLeg)._spInstructions = (newLeg as TradeLeg)._spInstructions;
								break;
							case OrderUpdateType.TIF:
								currentLeg.TIF = newLeg.TIF;
								break;
							case OrderUpdateType.TIFDate:
								currentLeg.TIFDate = newLeg.TIFDate;
								break;
							default:
								break;
						}
					}
				}
				// Records the effective flags after any quantity bits were dropped or
				// ConditionalScope was added.
				CurrentOrder._lastUpdateType = updateType;
				// Symbol history is updated only for a non-blank symbol that differs from
				// StrSymbol.
				if (currentLeg.Symbol != StrSymbol && !string.IsNullOrWhiteSpace(currentLeg.Symbol))
				{
					UpdateSymbolHistory(new MTSymbol(currentLeg.Symbol));
				}

				// If SetOrderDefaults returns false, the symbol is saved and a quote handler
				// retries for up to 5 seconds once data arrives. Unsubscribing first keeps
				// repeated SetOrder calls from registering the handler twice.
				if (Account != null)
				{
					if (!Account.SetOrderDefaults(CurrentOrder, null, CurrentUC?.GetLimitPricePegMode() ?? PricePegMode.None, false)) {
						delayedSetOrderDefaultSymbol = CurrentOrder?.GetLeg(-1)?.Symbol;
						if (!string.IsNullOrWhiteSpace(delayedSetOrderDefaultSymbol))
                        {
							delayedSetOrderDefaultTTL = DateTime.UtcNow.AddSeconds(5);
							quotePanel.DataChanged -= SetOrder_QuotePanel_DataChanged;
							quotePanel.DataChanged += SetOrder_QuotePanel_DataChanged;
						}
                    }
				}
				else
				{
					// Without an account, limit and stop are rounded to the contract by PriceRound
					// with a direction taken from the price source: Price with BidPrice gives -1,
					// with AskPrice gives 1, with LastPrice follows the leg's side, otherwise 0.
					MTSymbolContract contract = new MTSymbolContract(currentLeg.Symbol);
					int dir = 0;
					if ((updateType & (OrderUpdateType.Price | OrderUpdateType.BidPrice)) == (OrderUpdateType.Price | OrderUpdateType.BidPrice))
						dir = -1;
					else if ((updateType & (OrderUpdateType.Price | OrderUpdateType.AskPrice)) == (OrderUpdateType.Price | OrderUpdateType.AskPrice))
						dir = 1;
					else if ((updateType & (OrderUpdateType.Price | OrderUpdateType.LastPrice)) == (OrderUpdateType.Price | OrderUpdateType.LastPrice))
					{
						if (currentLeg.IsBuy)
							dir = 1;
						else if (currentLeg.IsSell)
							dir = -1;
					}
					currentLeg.LimitPrice = MTUtil.PriceRound(currentLeg.LimitPrice, dir, contract);
					currentLeg.StopPrice = MTUtil.PriceRound(currentLeg.StopPrice, dir, contract);
				}
				// This pause is released by ReloadOrder after the layout is posted (pauseOpen
				// true); when there is no leg it is released right away. SetTradeSymbol pauses and
				// resumes on its own inside it.
				bool pauseOpen = true;
				quotePanel.PauseNotify(true);
				if (currentLeg != null) SetTradeSymbol(currentLeg.Symbol, oldSymbol, UpdateLink);
				else
				{
					pauseOpen = false;
					quotePanel.PauseNotify(false);
				}
				ReloadOrder(NeedRefresh, pauseOpen, updateType);
			}
			catch (Exception e)
			{
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, e);
			}
			finally
			{
				// Runs on every exit, including the early returns and after a logged exception.
				if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.SetOrder(newOrder={newOrder?.GetDescription()}, updateType={updateType}, UpdateLink={UpdateLink}) FINISH form={SafeText}");
			}
		}
		/// <summary>
		/// Expires once the 5-second deadline passes. It acts only when the panel shows the saved
		/// symbol with a non-zero bid, ask or last. Quantity is zeroed so SetOrderDefaults sees an
		/// empty one and is restored if the call leaves it at 0. The order is reloaded with the QTY
		/// flag and the handler detaches after one success.
		/// </summary>
		private void SetOrder_QuotePanel_DataChanged(IMTData dataSource, EventArgs e)
        {
			if (DateTime.UtcNow > delayedSetOrderDefaultTTL)
			{
				quotePanel.DataChanged -= SetOrder_QuotePanel_DataChanged;
				return;
			}
			if (MTLogging.Level(10)) Trace.WriteLine($"SetOrder_QuotePanel_DataChanged: Symbol=={dataSource.Symbol} QuoteLast=={quotePanel.QuoteLast}");
			if (quotePanel?.CurrentSymData != null && quotePanel.CurrentSymData.Symbol == delayedSetOrderDefaultSymbol &&
				(quotePanel.CurrentSymData.Bid != 0 || quotePanel.CurrentSymData.Ask != 0 || quotePanel.CurrentSymData.Last != 0))
			{
				var leg = CurrentOrder.GetLeg(-1);
                if (leg != null)
				{
					var q = leg.Quantity;
					leg.Quantity = 0;
					Account.SetOrderDefaults(CurrentOrder, null, PricePegMode.None, false);
					if (leg.Quantity == 0)
						leg.Quantity = q;
					ReloadOrder(false, false, OrderUpdateType.QTY);
				}
				quotePanel.DataChanged -= SetOrder_QuotePanel_DataChanged;
			}
		}
		void ReloadOrder(bool TurnOFFPricePeg, bool UpdateQuotePanelPause, OrderUpdateType updateType = OrderUpdateType.Default)
		{
			if (CurrentUC == null)
				return;
			// Each call raises the control's layout counter and passes the new value to
			// LayoutTicket, so every posted layout carries its own instance number.
			long localInstance = Interlocked.Increment(ref CurrentUC._layoutTicketInstance);
            if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.ReloadOrder: START: {localInstance}, CurrentOrder._lastUpdateType={CurrentOrder?._lastUpdateType}");
            try
            {
				// Whether the post fails, succeeds or throws, the quote panel pause is released
				// when UpdateQuotePanelPause is set, which balances the PauseNotify(true) taken by
				// the caller.
				if (!UIPost(a =>
				{
					CurrentUC.LayoutTicket(localInstance, TurnOFFPricePeg, updateType);
					if (UpdateQuotePanelPause)
					{
						quotePanel.PauseNotify(false);
					}
				}))
                {
					if (UpdateQuotePanelPause)
						quotePanel.PauseNotify(false);
				}
			}
			catch (Exception e)
			{
				if (UpdateQuotePanelPause)
					quotePanel.PauseNotify(false);
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, e);
			}
		}
        //******************************************************************************
        //******************************************************************************
        void ClearOrder()
		{
			if (MTLogging.Level(10)) Trace.WriteLine("TradeTicketWindow.ClearOrder() form=" + SafeText);
			// Account defaults are applied to the null order, the symbol is cleared on all panels,
			// and a reload with the price peg turned off follows.
			CurrentOrder = null;
			if (Account != null)
				Account.SetOrderDefaults(CurrentOrder, null, PricePegMode.None, false);
			SetTradeSymbol(null, null);
			ReloadOrder(true, false);
		}
		//******************************************************************************
		//******************************************************************************
		public void PauseSettingsCache(bool value)
        {
			// A counter rather than a flag, so nested pauses must be matched by the same number of
			// releases; while it is non-zero GetTicketSettings keeps using its cached settings.
			if (value)
				Interlocked.Increment(ref _pauseSettingsCache);
			else
				Interlocked.Decrement(ref _pauseSettingsCache);
        }
		public MTTradeTicketSettings GetTicketSettings(SymbolType tabSymbolType)
        {
			if (Account == null)
				return null;
			MTTradeTicketSettings settings = null;
			// The cache is reused only when the last lookup was active or caching is paused, a
			// cached value exists, the symbol type matches and the account key is unchanged;
			// otherwise settings are reloaded and the cache fields refreshed.
			if (!((_lastSettingsActive || _pauseSettingsCache != 0) && _lastSettings != null && tabSymbolType == _lastSettingsSymbolType) || Account.AccountKey != _lastSettingsAccountKey)
			{
				_lastSettingsActive = MTSettings.GetTradeTicketSettings(Account, tabSymbolType, out settings);
				_lastSettings = settings;
				_lastSettingsSymbolType = tabSymbolType;
				_lastSettingsAccountKey = AccountKey;
			}
			else
				settings = _lastSettings;
			return settings;
		}
		//******************************************************************************
		//******************************************************************************
		private int GetRequiredTabIndex(string symbol)
		{
			// Tab indexes are 0 stock, 1 option, 2 CFD and 3 any. Blank symbols give -1, and
			// compact mode or settings typed Any give 3. A contract type that the settings do not
			// enable falls back to 0; an option symbol under stock-only settings, for example,
			// returns 0. Reading the settings also sets the display size checkbox visibility.
			if (string.IsNullOrWhiteSpace(symbol))
				return -1;
			if (ShowCompact)
				return 3;
            MTTradeTicketSettings settings = GetTicketSettings(_lastSettingsSymbolType);
            var tabSymbolType = SymbolType.Any;
            if (settings != null)
            {
                tabSymbolType = settings.SymbolType;
				ribCBShowDisplaySize.Visible = settings.DisplaySizeEnabled;
            }
            if(tabSymbolType == SymbolType.Any)
            {
                return 3;
            }
			MTSymbolContract contract = new MTSymbolContract(symbol);
			if (contract.SymbolType == SymbolType.Stock && (tabSymbolType & SymbolType.Stock) > 0)
				return 0;
			if (contract.SymbolType == SymbolType.Option && (tabSymbolType & SymbolType.Option) > 0)
				return 1;
			if (contract.SymbolType == SymbolType.CFD && (tabSymbolType & SymbolType.CFD) > 0)
				return 2;
			return 0;
		}
		//******************************************************************************
		//******************************************************************************
		public void SetTradeSymbol(string value, string oldValue = null, bool UpdateLink = true)
		{
			// The finally block tells the window manager about the symbol change and resumes
			// notifications even when a blank symbol returns early.
			quotePanel.PauseNotify(true);
			try
			{
				quotePanel.Symbol = value;
				balancesPanel.Symbol = value;
				if (string.IsNullOrWhiteSpace(value))
					return;
				int requiredTab = GetRequiredTabIndex(value);
				if (requiredTab >= 0 && requiredTab != CurrentTab)
					SelectTab(requiredTab);
				MTSymbol symbol = new MTSymbol(value);
				ActiveWindowSymbol = symbol;
				if (SymbolLinkColor != MTLinkColor.None)
				{
					MTSymbol groupSymbol = MTSettings.SymbolLinkMgr.GetGroupSymbol(SymbolLinkColor);
					// The link group is updated only when UpdateLink is set, the group does not
					// already hold this symbol and the value differs from the previous one.
					if (UpdateLink && groupSymbol?.Symbol != value && value != null && value != oldValue)
					{
						MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, symbol, "TradeTicketWindow.SetTradeSymbol");
					}
				}
				SetCaption();
				UpdatePositions();
			}
			finally
			{
				MTManagedWindow.RegWinManager.WindowSymbolChanged(this);
				quotePanel.PauseNotify(false);
			}
		}
		//******************************************************************************
		//******************************************************************************
		private void SelectTab(int index)
		{
			// InSelectTab blocks re-entry while a tab is switching. An index without a page, or
			// with a page not hosted in Tabs, falls back to the first page, and an empty Tabs
			// returns.
			if (index < 0 || InSelectTab)
				return;
			InSelectTab = true;
			try
			{
                SymbolType newTabType = SymbolType.Any;
                C1DockingTabPage newPage = null;
				switch (index)
				{
					case 0:
						newPage = TabPageStock;
                        newTabType = SymbolType.Stock;
						break;
                    case 1:
                        newPage = TabPageOption;
                        newTabType = SymbolType.Option;
                        break;
                    case 2:
                        newPage = TabPageFuture;
                        newTabType = SymbolType.CFD;
                        break;
                    case 3:
						newPage = TabPageAny;
                        newTabType = SymbolType.Any;
                        break;
					default:
						break;
				}
				if (newPage == null || newPage.Parent != Tabs)
				{
					if (Tabs.TabPages.Count == 0)
						return;
					newPage = Tabs.TabPages[0];
				}
				// The page's TabIndex is used as its position in Tabs.
				if (Tabs.SelectedIndex != newPage.TabIndex)
					Tabs.SelectedIndex = newPage.TabIndex;
				// The page Tag holds the control type. An existing control of that type is kept;
				// otherwise the layout parameters of the previous tab are saved, the page is
				// unloaded and a new control is created, sized and added. The font is set both
				// before and after the control joins the page.
				Type ucType = newPage.Tag as Type;
				if (ucType != null)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.SelectTab IsLoaded={IsLoaded}, index={index}, newTabType={newTabType}, pageUCType={ucType}, page.Controls.Count={ newPage.Controls.Count} CurrentTab={CurrentTab} _lastSettingsSymbolType={_lastSettingsSymbolType}");
                    if (newPage.Controls.Count > 0 && (CurrentUC == newPage.Controls[0] || newPage.Controls[0].GetType() == ucType))
                    {
                        if (IsLoaded) OnLayoutLoaded();
                    }
                    else 
                    {
                        if(IsLoaded && !InTTOnLayoutLoaded)
                            _layoutParams = SetParams(LayoutParams, !InvokeRequired); // save the one used for previous tab

                        if (newPage.Controls.Count > 0)
                        {
							UnloadUC(newPage.TabIndex);
                        }
                        TradeTicketBaseUC newUC = LoadUC(ucType);
                        if (newUC != null)
                        {
                            newUC.TabSymbolType = newTabType;
                            newUC.ChangeFontSize(BaseFontSize + FontSizeIncrease);
                            newPage.Controls.Add(newUC);
                            newUC.ChangeFontSize(BaseFontSize + FontSizeIncrease);
                            if (IsLoaded) OnLayoutLoaded();
                        }
                    }
				}
				// CurrentUC becomes the page's first control even when the page has no Tag type.
				if (newPage.Controls.Count > 0)
					CurrentUC = newPage.Controls[0] as TradeTicketBaseUC;
				qtyPanel.UpdateTabs(true);
			}
			finally
			{
				InSelectTab = false;
			}
		}
		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited indexes. Each control is detached
		/// from the quantity event and OpenUCList, unloaded, removed and then disposed.
		/// </summary>
		private void UnloadUC(int tabIndex)
		{
			C1DockingTabPage UCTab = Tabs.TabPages[tabIndex];
			for (int cIndex = UCTab.Controls.Count - 1; cIndex >= 0; cIndex--)
			{
				TradeTicketBaseUC UC = Tabs.TabPages[tabIndex].Controls[cIndex] as TradeTicketBaseUC;
				if (UC != null)
                {
					UC.CurrentQTYChanged -= CurrentUC_CurrentQTYChanged;
					OpenUCList.Remove(UC);
					UC.Unload();
					UCTab.Controls.RemoveAt(cIndex);
					UC.Dispose();
				}
			}
		}
        //******************************************************************************
        //******************************************************************************
        private void CurrentUC_CurrentQTYChanged(object sender, EventArgs e)
		{
			// Small quantity values are allowed only for crypto symbols, and the sender's
			// CurrentQTY is mirrored into the quantity panel.
			qtyPanel.AllowSmallValues = IsCryptoCurrency;
			qtyPanel.CurrentValue = Convert.ToDouble((sender as TradeTicketBaseUC).CurrentQTY);
		}
		public bool IsCryptoCurrency
		{
			get
			{
                var symdata = quotePanel.CurrentSymData;
                if (symdata == null)
                    return false;
                return (symdata.SymbolFlags & StoredData.SymbolDataFlag.IsCryptoCurrency) != 0;
			}
		}
		//******************************************************************************
		//******************************************************************************
		private TradeTicketBaseUC LoadUC(Type ucType)
		{
			// Instantiates the type from its own assembly by full name, which needs a public
			// parameterless constructor. It returns null when creation fails or the result is not
			// a TradeTicketBaseUC, and logs exceptions. On success it docks the control and
			// registers it; the cursor is restored in all cases.
			TradeTicketBaseUC newUC = null;
			Cursor = Cursors.AppStarting;
			try
			{
				string UCName = ucType.FullName;
				object o;
				if (string.IsNullOrWhiteSpace(UCName))
					return null;
				o = ucType.Assembly.CreateInstance(UCName);
				if (o == null)
					return null;
				newUC = o as TradeTicketBaseUC;
				if (newUC == null)
					return null;
				newUC.Dock = DockStyle.Fill;
				newUC.CurrentQTYChanged += CurrentUC_CurrentQTYChanged;
				OpenUCList.Add(newUC);
			}
			catch (Exception ex)
			{
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			return newUC;
		}
		//******************************************************************************
		//******************************************************************************
		public void SetColorScheme(string colorSchemeID)
		{}
		//******************************************************************************
		//******************************************************************************
		public void FilterClear()
		{
		}
		//******************************************************************************
		//******************************************************************************
		private void BalancesPanel_CurrencyClick(object sender, BalalncePanelClickedEventArgs e)
		{
			try
			{
				if (MTLogging.Level(10)) Trace.WriteLine($"TradeTicketWindow.balancesPanel_CurrencyClick - Currency={e.Currency}, QTY={e.Quantity} on {SafeText}");
				double quantity = e.Quantity;
				// The clicked percent applies to the balance: 1000 at 50 percent gives 500. In
				// base currency that is the quantity. Otherwise it is divided by the limit price
				// for non-market legs, or else by the larger of last and ask, so 500 at 25 gives
				// 20, capped by the streamer's maximum.
				double value = quantity * e.Percent / 100;
				double newQTY = 0;
				if (e.Currency == balancesPanel.BaseCurrency)
					newQTY = value;
				else
				{
					double price = 0;
					TradeLeg leg = CurrentOrder?.GetLeg(-1);
					if (leg != null)
						if (leg.OrderType != OrderType.Market)
							price = (double)leg.LimitPrice;
					if (price == 0)
						price = Math.Max(quotePanel.QuoteLast, quotePanel.QuoteAsk);
					if (price > 0)
						newQTY = value / price;
					if (Account != null)
					{
						Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account) as Streamer.Streamer;
						if (streamer != null)
							newQTY = Math.Min(newQTY, streamer.TradeGetMaxQTY(quantity, CurrentOrder, price));
					}
				}
				// Ignores a zero result or a change under 1e-8, then truncates the new quantity to
				// 8 decimals.
				if (newQTY == 0 || Math.Abs((double)CurrentQTY - newQTY) < .00000001)  // Second check is to handle slider which cannot handle very small changes
					return;
				CurrentQTY = (decimal)MTUtil.MTTruncate(newQTY, 8);
			}
			catch (Exception ex)
			{
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex);
			}
		}

		protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
		{
			// Posted to the UI thread and skipped once the form is closed or disposed. Panels,
			// border and ribbon items are recoloured, the font buttons get their own value, and
			// every open control is switched to the new style.
			UIPost(a =>
			{
				if (IsClosed || IsDisposed)
					return;

				Recolor(NewStyle);
				UpdateTradeNotice();
                balancesPanel.RecolorPanel();
                quotePanel.RecolorPanel();
				qtyPanel.UpdateTabs(true);
				if (orderTypePanelCreated)
					orderTypePanel.UpdateButtonColors();
				BorderColor = GetAccountKeyColor(AccountKey);

				UpdateRibbonItems((theme, item) =>
				{
					if (item == ribBtFontGrow || item == ribBtFontShrink)
						return 0.99;
					else
						return 0;
				}, (theme, item) => 0);
				foreach(TradeTicketBaseUC UC in OpenUCList)
                {
					MTRibbonForm.SwitchToStyleOrTheme(UC, NewStyle);
					UC.RestoreButtonColors(UC);
				}
			}, null, Actions.Log);
		}
	}
}
