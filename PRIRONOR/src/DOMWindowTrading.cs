/*
 * Connects the DOM window's ribbon trading controls to order creation. The route,
 * special-instruction and time-in-force comboboxes are filled from the account's trade ticket
 * settings, cached per symbol type and account, and are read back when a new trade capsule is
 * built. Several options are bits of LayoutFlags exposed as bool properties. Turning on
 * auto-transmit requires an access check, a trading permission check, an optional authentication
 * prompt and a disclaimer before the flag is set. New capsules are added to the shared capsule
 * list under its lock and can be submitted at once when auto-transmit is on.
 */
using C1.Win.C1Ribbon;
using DevComponents.DotNetBar;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Numerics;
using System.Text;
using System.Windows.Forms;

namespace PRIRONOR
{
	public partial class DOMWindow
	{
		private void ribCBShowRouting_Click(object sender, EventArgs e)
		{
			TradeShowRouting = ribCBShowRouting.Checked;
			UpdateBusinessLogic();
		}
		/// <summary>
		/// The checkbox is cleared when the property is still false after the assignment.
		/// </summary>
		private void ribCBTradingModifyOnClick_Click(object sender, EventArgs e)
		{
			TRADE_ModifyOnClick = ribCBTradingModifyOnClick.Checked;
			if (!TRADE_ModifyOnClick) ribCBTradingModifyOnClick.Checked = false;
		}
		/// <summary>
		/// If the setter refuses, or goes async to wait for authentication, the flag is still off
		/// and the checkbox is cleared. This handler does not recheck it later.
		/// </summary>
		private void ribCBTradingArm_Click(object sender, EventArgs e)
		{
			TradeAutoTransmit = ribCBTradingArm.Checked;
			if (!TradeAutoTransmit) ribCBTradingArm.Checked = false;
		}


		/// <summary>
		/// Decides which of the route and special-instruction boxes is shown and whether TIF is
		/// editable, using the order type of the current layout order's first leg. It does nothing
		/// when there is no such leg.
		/// </summary>
		private void UpdateBusinessLogic()
		{
			TradeLeg leg = CurrentLayoutOrder?.GetLeg(0);
			if (leg == null) return;


			//all
			bool enableTif = true, enableSp = true;
			// Market, MOC, MarketML, MOO and LOO disable both TIF and special instructions. The
			// other listed types disable only special instructions, and any unlisted type leaves
			// both enabled.
			switch (leg.OrderType)
			{
				case OrderType.Market:
				case OrderType.MOC:
				case OrderType.MarketML:
					enableTif = false;
					enableSp = false;
					break;
				case OrderType.Limit:
				case OrderType.StopMarket:
				case OrderType.StopLimit:
					enableSp = false;
					break;
				case OrderType.MTL:
				case OrderType.StopLimitML:
				case OrderType.LimitML:
				case OrderType.LimitSL:
				case OrderType.MarketWithProtection:
					enableSp = false;
					break;
				case OrderType.MOO:
				case OrderType.LOO:
					enableTif = false;
					enableSp = false;
					break;
			}

			// The route box wins when routing is requested, special instructions are off or have
			// fewer than two entries, and there is more than one route. For example, a Limit order
			// with 3 routes shows the route box. Otherwise special instructions show if they have
			// more than one entry; failing that, the route box hides and the special-instruction
			// box follows enableSp.
			if ((TradeShowRouting || !enableSp || ribTradeSpInst.Items.Count < 2) && ribTradeRoute.Items.Count > 1)
			{
				ribTradeSpInst.Visible = false;
				ribTradeRoute.Visible = true;
			}
			else if (ribTradeSpInst.Items.Count > 1)
			{
				ribTradeSpInst.Visible = true;
				ribTradeRoute.Visible = false;
			}
			else
			{
				ribTradeRoute.Visible = false;
				ribTradeSpInst.Visible = enableSp;
				ribTradeSpInst.Enabled = enableSp;
			}

			if (ribTradeTIF.Items.Count > 0)
			{
				ribTradeTIF.Enabled = enableTif;
			}
		}


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MTTradeTicketSettings CurrentTradeTicketSettings
		{
			get
			{
				// Returns null in the designer or when there is no account.
				if (DesignTimeHelper.IsInDesignMode) return null;
				if (Account == null) return null;
				SymbolType symbolType = MTSymbolContract.GetSymbolType(StrSymbol);
				MTTradeTicketSettings settings = null;
				// Settings are re-fetched when nothing is cached or the symbol type or account key
				// has changed. They are cached only once the trade streamer is a Streamer that is
				// logged in or further along, so settings read earlier are fetched again on the
				// next read.
				if (_lastSettings == null || symbolType != _lastSettingsSymbolType || Account.AccountKey != _lastSettingsAccountKey)
				{
					var streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
					if (streamer != null)
					{
						settings = streamer.GetTradeTicketSettings(Account.AccountID, symbolType);
						if (streamer is Streamer.Streamer && (int)(streamer as Streamer.Streamer).State >= (int)StreamerStates.LoggedIn)
						{
							_lastSettings = settings;
							_lastSettingsSymbolType = symbolType;
							_lastSettingsAccountKey = AccountKey;
						}
					}
				}
				else settings = _lastSettings;
				return settings;
			}
		}


		/// <summary>
		/// True when there is no current streamer; otherwise the streamer decides.
		/// </summary>
		private bool AllowDOMCustPriceInc => CurrentStreamer == null || CurrentStreamer.AllowDOMCustPriceInc;

		/// <summary>
		/// Each bool option maps to one LayoutFlags bit. Assigning the current value returns early,
		/// true sets the bit, and false clears it.
		/// </summary>
		public bool TradeRememberOrderTypes
		{
			get { return (LayoutFlags & DOMLayoutFlags.TradeRememberOrderTypes) > 0; }
			set
			{
				if (TradeRememberOrderTypes == value) return;
				if (value) LayoutFlags |= DOMLayoutFlags.TradeRememberOrderTypes;
				else LayoutFlags &= ~DOMLayoutFlags.TradeRememberOrderTypes;
			}
		}

		public bool TRADE_ModifyOnClick
		{
			get { return (LayoutFlags & DOMLayoutFlags.TradeModifyOnClick) > 0; }
			set
			{
				if (TRADE_ModifyOnClick == value) return;
				if (value) LayoutFlags |= DOMLayoutFlags.TradeModifyOnClick;
				else LayoutFlags &= ~DOMLayoutFlags.TradeModifyOnClick;
			}
		}

		public bool TradeAutoTransmit
		{
			get { return (LayoutFlags & DOMLayoutFlags.TradeAutoTransmit) > 0; }
			set
			{
				// Turning off clears the flag at once. Turning on stops without setting it when
				// the access prompt or the trading permission check fails.
				if (TradeAutoTransmit == value) return;
				if (value)
				{
					if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.OrdersTrade)) return;
					if (!TradeAccount.AllowTrading(Account, "Auto-Transmit Orders")) return;

					//takes into account the setting at that moment
					if (MTSettings.TradingAuthFreq != SecurityAuthFreq.EveryTransaction &&
						TradingAuthPrompt.ShowTradeAuth(this, Account, _enableTradeAutoTransmit)) return; //we go async

					//otherwise just do the whole thing
					_enableTradeAutoTransmit(true);
				}
				else LayoutFlags &= ~DOMLayoutFlags.TradeAutoTransmit;
			}
		}

		/// <summary>
		/// Used both as the authentication prompt's callback and on the direct path. It sets the
		/// flag only when authenticated and the user answers Yes to the disclaimer; any other
		/// answer or an exception leaves it off.
		/// </summary>
		private void _enableTradeAutoTransmit(bool Authenticated)
		{
			if (!Authenticated) return;

			try
			{
				var result = DialogResult.Yes;


				StringBuilder disclaimer = new StringBuilder();
				disclaimer.AppendFormat("Please be aware that activating DOM Trading AUTO-TRANSMIT will enable you to create and transmit an order using a single mouse click.");
				disclaimer.AppendLine();
				disclaimer.AppendLine();
				disclaimer.AppendFormat("Under the terms of the {0} User Agreement, you are responsible for ALL Orders entered in your account. ", Brand.LegalOwner);
				disclaimer.AppendFormat("If you submit an order accidentally or erroneously because of this feature, or for any other reason, you bear sole responsibility for any resulting trade.  ");
				disclaimer.AppendFormat("UNDER NO CIRCUMSTANCES will {0} be liable for erroneous, accidental, or any other trades.", Brand.LegalOwner);
				disclaimer.AppendLine();
				disclaimer.AppendLine();
				disclaimer.AppendFormat("CLICK \"Yes\" if you agree or \"No\" if you disagree.");

				string Extra = null;
				result = TaskDialog.TaskDialog.ShowTaskDialogBox(this, "DOM TRADING - Enable Auto-Transmit - " + Brand.LegalOwner, disclaimer.ToString(), Extra);

				if (result != DialogResult.Yes) return;

				LayoutFlags |= DOMLayoutFlags.TradeAutoTransmit;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}

		/// <summary>
		/// Rebuilds the special-instruction box with "-None-" at index 0, then each enum value
		/// other than None whose bits are all allowed by the settings. The two ISOWhole
		/// combinations follow when both of their bits are allowed. For example, allowed A and B
		/// with current B give -None-, A, B and index 2.
		/// </summary>
		private void TradePopulateSpInst()
		{
			if (CurrentTradeTicketSettings == null) return;

			var TheSpInst = CurrentTradeTicketSettings.SpInstructions;
			var cboSpInst = ribTradeSpInst;
			var SpInst = GetRibTradeSpInst();
			int Index = 0;

			cboSpInst.Items.Clear();
			cboSpInst.Items.Add("-None-");

			int ItemCount = 1;
			foreach (OrderSpInstructions eachType in (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions)))
			{
				if (eachType == OrderSpInstructions.None || ((TheSpInst & eachType) != eachType)) continue;

				cboSpInst.Items.Add(eachType.GetEnumString());

				if (eachType == SpInst) Index = ItemCount;
				ItemCount++;
			}
			if ((TheSpInst & (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOParticipate)) == (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOParticipate))
			{
				// Combination entries are two enum names joined by a space, so GetRibTradeSpInst
				// can split them and OR them back together.
				cboSpInst.Items.Add(OrderSpInstructions.ISOWhole + " " + OrderSpInstructions.IISOParticipate);
				if (SpInst == (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOParticipate)) Index = ItemCount;
				ItemCount++;
			}
			if ((TheSpInst & (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOAggressive)) == (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOAggressive))
			{
				cboSpInst.Items.Add(OrderSpInstructions.ISOWhole + " " + OrderSpInstructions.IISOAggressive);
				if (SpInst == (OrderSpInstructions.ISOWhole | OrderSpInstructions.IISOAggressive)) Index = ItemCount;
			}

			if (SpInst == OrderSpInstructions.None) Index = 0;
			if (Index >= 0 && cboSpInst.Items.Count > 0) cboSpInst.SelectedIndex = Index;

			if (ItemCount <= 1) cboSpInst.Visible = false;
			else cboSpInst.Visible = true;
		}

		/// <summary>
		/// Rebuilds the route box from the routing options. The box is editable text when ad hoc
		/// routing is allowed or there are no options, otherwise a fixed list.
		/// </summary>
		private void TradePopulateRoute()
		{
			if (CurrentTradeTicketSettings == null) return;

			var routingOptions = CurrentTradeTicketSettings.RoutingOptions;
			var cboRoute = ribTradeRoute;
			// The route to reselect comes from the current layout order's leg, or else from the
			// box itself before it is cleared.
			var Route = CurrentLayoutOrder == null ? GetRibTradeRoute() : CurrentLayoutOrder.GetLeg(-1).Routing;
			int Index = -1;
			if (CurrentTradeTicketSettings.AllowAdHocRouting || CurrentTradeTicketSettings.RoutingOptions == null || CurrentTradeTicketSettings.RoutingOptions.Count == 0)
				ribTradeRoute.DropDownStyle = RibbonComboBoxStyle.Default;
			else ribTradeRoute.DropDownStyle = RibbonComboBoxStyle.DropDownList;

			cboRoute.Items.Clear();

			int ItemCount = 0;
			if (CurrentTradeTicketSettings.AllowRouting && routingOptions != null)
			{
				foreach (var eachRoute in routingOptions)
				{
					cboRoute.Items.Add(eachRoute);

					if (eachRoute == Route) Index = ItemCount;
					ItemCount++;
				}

				// Reselects the matching route; failing that, it keeps an ad hoc route as text or
				// falls back to the first option. When routing is not allowed, the box stays empty
				// and hidden.
				if (Index >= 0 && cboRoute.Items.Count > 0) cboRoute.SelectedIndex = Index;
				else
				{
					if (CurrentTradeTicketSettings.AllowAdHocRouting && !string.IsNullOrEmpty(Route)) cboRoute.Text = Route;
					else if (cboRoute.Items.Count > 0) cboRoute.SelectedIndex = 0;
				}
			}

			if (ItemCount <= 1) cboRoute.Visible = false;
			else cboRoute.Visible = true;
		}

		/// <summary>
		/// Lists each TIF value whose bits overlap the allowed mask and selects the current TIF
		/// after GetClosestTIF adjusts it. The box hides when nothing is allowed.
		/// </summary>
		private void TradePopulateTIF()
		{
			if (CurrentTradeTicketSettings == null) return;

			var TheTIF = CurrentTradeTicketSettings.TIF;
			var cboTIF = ribTradeTIF;
			var TIF = MTTradeTicketSettings.GetClosestTIF(TheTIF, GetRibTradeTIF());
			int Index = 0;

			cboTIF.Items.Clear();

			int ItemCount = 0;
			foreach (OrderTimeInForce eachType in (OrderTimeInForce[])Enum.GetValues(typeof(OrderTimeInForce)))
			{
				if ((TheTIF & eachType) == 0) continue;

				cboTIF.Items.Add(eachType.GetEnumString());

				if (eachType == TIF) Index = ItemCount;
				ItemCount++;
			}

			if (Index >= 0 && cboTIF.Items.Count > 0) cboTIF.SelectedIndex = Index;
			cboTIF.Visible = ItemCount > 0;
		}

		/// <summary>
		/// Returns the typed or selected route, or null when the box is hidden or blank.
		/// </summary>
		private string GetRibTradeRoute()
		{
			var cboRoute = ribTradeRoute;
			string Route = null;
			if (cboRoute.Visible)
			{
				if (!string.IsNullOrWhiteSpace(cboRoute.Text)) Route = cboRoute.Text;
			}

			return Route;
		}

		/// <summary>
		/// Starts from the layout order leg's instructions unless CtrlOnly is set. A visible box
		/// not showing None overrides them: its text is split on spaces and each word that parses
		/// is ORed in, so "ISOWhole IISOParticipate" gives both flags.
		/// </summary>
		private OrderSpInstructions GetRibTradeSpInst(bool CtrlOnly = false)
		{

			var cboSpInst = ribTradeSpInst;
			OrderSpInstructions SpInst = OrderSpInstructions.None;
			if (!CtrlOnly && CurrentLayoutOrder != null) SpInst = CurrentLayoutOrder.GetLeg(-1).SpInstructions;
			if (cboSpInst.Visible)
			{
				if (!string.IsNullOrWhiteSpace(cboSpInst.Text) && !cboSpInst.Text.Contains("None"))
				{
					OrderSpInstructions wdSpInst = OrderSpInstructions.None;
					var splArray = cboSpInst.Text.Split(' ');
					foreach (var str in splArray)
					{
						var Sp = EnumUtil.GetStringEnum(typeof(OrderSpInstructions), str);
						if (Sp is OrderSpInstructions) wdSpInst |= (OrderSpInstructions)Sp;
					}
					return wdSpInst;
				}
			}
			return SpInst;
		}

		/// <summary>
		/// Day by default, replaced by the layout order leg's TIF, then by a value parsed from the
		/// visible box.
		/// </summary>
		private OrderTimeInForce GetRibTradeTIF()
		{

			var cboTIF = ribTradeTIF;
			OrderTimeInForce TIF = OrderTimeInForce.Day;
			if (CurrentLayoutOrder != null) TIF = CurrentLayoutOrder.GetLeg(-1).TIF;
			if (cboTIF.Visible)
			{
				if (!string.IsNullOrWhiteSpace(cboTIF.Text))
				{
					var xTIF = EnumUtil.GetStringEnum(typeof(OrderTimeInForce), cboTIF.Text);
					if (xTIF is OrderTimeInForce) TIF = (OrderTimeInForce)xTIF;
				}
			}
			return TIF;
		}

		/// <summary>
		/// Returns the first client-only capsule on the given side whose price matches under
		/// SameDouble, searched while holding the list lock.
		/// </summary>
		private TradeCapsule UnsentOrderAtPrice(decimal Price, bool Buy)
		{
			lock (VTR.TradeCapsuleList)
			{
				return VTR.TradeCapsuleList.Find(a => a.IsClientOnly && a.BuySide == Buy && Shared.MTUtil.SameDouble((double)Price, a.Price));
			}
		}

		public bool TradeClearCSOrder
		{
			get { return (LayoutFlags & DOMLayoutFlags.TradeClearCSOrder) > 0; }
			set
			{
				if (TradeClearCSOrder == value) return;
				if (value) LayoutFlags |= DOMLayoutFlags.TradeClearCSOrder;
				else LayoutFlags &= ~DOMLayoutFlags.TradeClearCSOrder;
			}
		}

		/// <summary>
		/// Builds a capsule at Price, either from the ribbon controls or by copying FromLeg. It
		/// returns null when the capsule would be listed but no symbol data is loaded, because
		/// position pricing needs the last price.
		/// </summary>
		private TradeCapsule CreateNewTradeCapsule(decimal Price, bool Buy, OrderType OType, bool AddToList = true, bool AutoTransmitIfSet = true, PricePegMode Peg = PricePegMode.None, TradeLeg FromLeg = null)
		{
			if (AddToList && lastSymData == null) return null;
			TradeCapsule newCap = new TradeCapsule();
			newCap.SubmitOrder = new Order(TradeCommandType.SingleOrder);
			if (FromLeg == null)
			{
				newCap.Action = Buy ? OrderAction.Buy : OrderAction.Sell;
				newCap.Peg = Peg;
				TradeLeg leg = newCap.SubmitOrder.AddLeg();
				leg.Action = newCap.Action;
				leg.SpInstructions = GetRibTradeSpInst();
				var route = GetRibTradeRoute();
				if (!string.IsNullOrWhiteSpace(route)) leg.Routing = route;
				leg.TIF = GetRibTradeTIF();
				switch (leg.TIF)
				{
					case OrderTimeInForce.GTC:
					case OrderTimeInForce.GTD:
					case OrderTimeInForce.IOC:
					case OrderTimeInForce.AllOrNone:
						// These TIFs get an expiry MaxTIFDays after the current UTC date,
						// truncated to midnight; for example, MaxTIFDays 90 gives the date 90 days
						// ahead.
						leg.TIFDate = DateTime.UtcNow.AddDays(CurrentTradeTicketSettings.MaxTIFDays).Date;
						break;
				}
				leg.OrderType = OType;
				leg.Quantity = (decimal)TheQty;
				leg.Symbol = StrSymbol;

				UpdateNewOrderDetails(newCap); //! must happen after leg is set

				// The client-side order ID is the current local time in ticks.
				newCap.OrderID = DateTime.Now.Ticks.ToString();
				newCap.Price = (double)Price;
				newCap.Qty = (double)leg.Quantity;
				newCap.FilledQty = 0;
				newCap.XPos = 0;
				newCap.XPixPos = 0;
				switch (OType)
				{
					case OrderType.StopMarket:
					case OrderType.StopLimit:
						newCap.Price2 = newCap.Price;
						break;
				}

				// The position price starts at Price and is recalculated against the listed
				// capsules and the last price when the capsule is added.
				newCap.PositionPrice = newCap.Price;
				if (AddToList)
				{
					UpdateCapsuleOrderType(newCap, OType);
					newCap.CalcPositionPrice(VTR.TradeCapsuleList, lastSymData.Last, lastSymData.Last, MinTickSize, true);
				}

				if (AddToList)
				{
					// Adding to the list and any auto-submit happen under the list lock.
					// Submitting needs the caller's permission, the auto-transmit flag and
					// CanTransmit.
					lock (VTR.TradeCapsuleList)
					{
						VTR.AddTradeCap(newCap);
						if (MTLogging.Level(10)) Trace.WriteLine($"DOMWindow.Trade - CreateNewTradeCapsule Symbol={StrSymbol}, AccountKey={AccountKey}, cap.Qty={newCap.Qty}, cap.Price={newCap.Price}RIB.QTY={ribTradeQty.Text}, SafeText={SafeText}");
						if (AutoTransmitIfSet && TradeAutoTransmit && newCap.CanTransmit) SubmitOrder(newCap);
					}
				}
			}
			else // we have an Order
			{
				newCap.Peg = Peg;
				// Copies the given leg and takes its action instead of the Buy argument; only the
				// symbol is replaced with this window's.
				TradeLeg leg = newCap.SubmitOrder.AddLeg(FromLeg);
				newCap.Action = leg.Action;
				leg.Symbol = StrSymbol; //existing leg has a symbol, but we're only updating the qty in DOM. so, need to pass new Sym

				UpdateNewOrderDetails(newCap); //! must happen after leg is set

				newCap.OrderID = DateTime.Now.Ticks.ToString();
				newCap.Price = (double)Price;
				newCap.Qty = (double)leg.Quantity;
				newCap.FilledQty = 0;
				newCap.XPos = 0;
				newCap.XPixPos = 0;
				// On this path MarketWithProtection also copies Price into Price2.
				switch (OType)
				{
					case OrderType.StopMarket:
					case OrderType.StopLimit:
					case OrderType.MarketWithProtection:
						newCap.Price2 = newCap.Price;
						break;
				}
				newCap.PositionPrice = newCap.Price;
				if (AddToList)
				{
					UpdateCapsuleOrderType(newCap, OType);
					newCap.CalcPositionPrice(VTR.TradeCapsuleList, lastSymData.Last, lastSymData.Last, MinTickSize, true);
				}

				if (AddToList)
				{
					lock (VTR.TradeCapsuleList)
					{
						VTR.AddTradeCap(newCap);
						if (MTLogging.Level(10)) Trace.WriteLine($"DOMWindow.Trade - CreateNewTradeCapsule Symbol={StrSymbol}, AccountKey={AccountKey}, cap.Qty={newCap.Qty}, cap.Price={newCap.Price}RIB.QTY={ribTradeQty.Text}, SafeText={SafeText}");
						if (AutoTransmitIfSet && TradeAutoTransmit && newCap.CanTransmit) SubmitOrder(newCap);
					}
				}
			}

			return newCap;
		}
	}
}
