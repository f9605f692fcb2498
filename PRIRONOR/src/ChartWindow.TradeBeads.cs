/*
 * Drives the chart-trading ribbon and the trade beads, which are saved price levels kept in a
 * fixed-size TradeBeads array where a price of 0 marks an empty slot. Trade ticket settings,
 * cached per symbol type and account, decide which special-instruction and routing choices the
 * ribbon combos offer; the matching getters turn the combo text back into enum flags or a route.
 * Prices are snapped to a tick increment taken from the symbol, custom price bands and
 * PlacingOrderTickSize. Bead arrays are stored per symbol in SharedTradeBeads and kept in step
 * through SubAndNotify subscriptions. Mouse hit-testing in DetectTradeBead sets hover fields that
 * Overlay_PaintTradeBeads reads when it paints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Newtonsoft.Json;

using C1.Win.Calendar;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1Sizer;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;




using RegWin;


using PRIRONOR.StoredData;

using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{

	public partial class ChartWindow 
	{
		#region Trade Handling

		/// <summary>
		/// Rebuilds the special-instruction combo: "-None-" first, then each single flag the
		/// settings allow in enum order, then "AON Day" and "AON NotHeld" when both parts are
		/// allowed. A previous choice is reselected if it is still offered. For example,
		/// instructions AON|Day give four items and the combo stays visible.
		/// </summary>
		private void TradePopulateSpInst()
		{
			MTTradeTicketSettings settings = CurrentTradeTicketSettings;
			if (settings == null)
				return;

			OrderSpInstructions instructions = settings.SpInstructions;
			RibbonComboBox rib = ribTradeSpInst;
			// Read before the items are cleared, because GetRibTradeSpInst parses the combo's
			// current text and falls back to the layout order's leg.
			OrderSpInstructions oldValue = GetRibTradeSpInst(false);

			int selectInd = 0;
			((System.Collections.CollectionBase)rib.Items).Clear();
			rib.Items.Add("-None-");
			int n = 1;
			OrderSpInstructions[] Values = (OrderSpInstructions[])Enum.GetValues(typeof(OrderSpInstructions));
			foreach (var value in Values)
			{
				// Keeps only flags fully contained in the allowed set, so a multi-bit value
				// appears only when every one of its bits is allowed.
				if (value != OrderSpInstructions.None && (instructions & value) == value)
				{
					rib.Items.Add(EnumUtil.GetEnumString(value));
					if (value == oldValue)
						selectInd = n;
					n += 1;
				}
			}

			if ((instructions & (OrderSpInstructions.AON | OrderSpInstructions.Day)) == (OrderSpInstructions.AON | OrderSpInstructions.Day))
			{
				rib.Items.Add(string.Format("{0} {1}", OrderSpInstructions.AON, OrderSpInstructions.Day));
				if (oldValue == (OrderSpInstructions.AON | OrderSpInstructions.Day))
					selectInd = n;
				n += 1;
			}
			if ((instructions & (OrderSpInstructions.AON | OrderSpInstructions.NotHeld)) == (OrderSpInstructions.AON | OrderSpInstructions.NotHeld))
			{
				rib.Items.Add(string.Format("{0} {1}", OrderSpInstructions.AON, OrderSpInstructions.NotHeld));
				if (oldValue == (OrderSpInstructions.AON | OrderSpInstructions.NotHeld))
					selectInd = n;
			}

			if (oldValue == OrderSpInstructions.None)
				selectInd = 0;
			if (selectInd >= 0 && rib.Items.Count > 0)
				rib.SelectedIndex = selectInd;

			// n is one more than the number of single-flag entries added, so the combo is hidden
			// when no single flag is offered.
			if (n <= 1)
			{
				rib.Visible = false;
			}
			else {
				rib.Visible = true;
			}
		}

		/// <summary>
		/// Rebuilds the routing combo from the settings' routing options and tries to keep the
		/// route from the layout order's last leg.
		/// </summary>
		private void TradePopulateRoute()
		{
			MTTradeTicketSettings settings = CurrentTradeTicketSettings;
			if (settings == null)
				return;

			List<string> options = settings.RoutingOptions;
			RibbonComboBox rib = ribTradeRoute;
			string oldValue = (CurrentLayoutOrder == null) ? GetRibTradeRoute() : CurrentLayoutOrder.GetLeg(-1).Routing;

			// The combo accepts typed text when ad hoc routing is allowed or there are no options;
			// otherwise only listed routes can be picked.
			if (settings.AllowAdHocRouting || settings.RoutingOptions == null || settings.RoutingOptions.Count == 0)
				ribTradeRoute.DropDownStyle = RibbonComboBoxStyle.DropDown;
			else
				ribTradeRoute.DropDownStyle = RibbonComboBoxStyle.DropDownList;

			int selectInd = -1;
			((System.Collections.CollectionBase)rib.Items).Clear();
			int n = 0;
			// With routing off or no option list, the combo stays empty and n stays 0, which hides
			// it below.
			if (settings.AllowRouting && options != null)
			{
				foreach (string value in options)
				{
					rib.Items.Add(value);
					if (value == oldValue)
						selectInd = n;
					n += 1;
				}
				// selectInd stays -1 when oldValue is not in the list. Ad hoc routing then keeps
				// oldValue as free text; otherwise, or with no old route, the first one is chosen.
				if (selectInd >= 0 && rib.Items.Count > 0)
					rib.SelectedIndex = selectInd;
				else {
					if (settings.AllowAdHocRouting && !string.IsNullOrEmpty(oldValue))
						rib.Text = oldValue;
					else if (rib.Items.Count > 0)
						rib.SelectedIndex = 0;
				}
			}

			// A single route is still selected but hidden, and GetRibTradeRoute then returns null
			// because it only reads a visible combo.
			if (n <= 1)
			{
				rib.Visible = false;
			}
			else {
				rib.Visible = true;
			}
		}

		/// <summary>
		/// Returns Day when the combo is hidden, blank, or its text does not map to an
		/// OrderTimeInForce value.
		/// </summary>
		private OrderTimeInForce GetRibTradeTIF()
		{
			RibbonComboBox rib = ribTradeTIF;
			OrderTimeInForce tmp = OrderTimeInForce.Day;
			if (rib.Visible && !string.IsNullOrWhiteSpace(rib.Text))
			{
				object x = EnumUtil.GetStringEnum(typeof(OrderTimeInForce), rib.Text);
				if (x is OrderTimeInForce)
					tmp = (OrderTimeInForce)x;
			}
			return tmp;
		}

		private string GetRibTradeRoute()
		{
			RibbonComboBox rib = ribTradeRoute;
			string tmp = null;
			if (rib.Visible && !string.IsNullOrWhiteSpace(rib.Text))
				tmp = rib.Text;
			return tmp;
		}

		/// <summary>
		/// A visible combo with text other than "-None-" wins: the text is split on spaces and each
		/// word that maps to a flag is ORed in. "AON Day" therefore returns AON|Day, and unknown
		/// words are skipped. In every other case the layout order's last-leg value is returned, or
		/// None when CtrlOnly is true.
		/// </summary>
		private OrderSpInstructions GetRibTradeSpInst(bool CtrlOnly = false)
		{
			RibbonComboBox rib = ribTradeSpInst;
			OrderSpInstructions tmp = OrderSpInstructions.None;
			if (!CtrlOnly && CurrentLayoutOrder != null)
				tmp = CurrentLayoutOrder.GetLeg(-1).SpInstructions;
			if (rib.Visible && !string.IsNullOrWhiteSpace(rib.Text))
			{
				// The "-None-" entry falls back to the layout order's leg value (or None when
				// CtrlOnly is set) instead of being parsed.
				if (!rib.Text.Contains("-None-"))
				{
					OrderSpInstructions x = OrderSpInstructions.None;
					string[] flags = rib.Text.Split(' ');
					foreach (string flag in flags)
					{
						object y = EnumUtil.GetStringEnum(typeof(OrderSpInstructions), flag);
						if (y is OrderSpInstructions)
							x |= (OrderSpInstructions)y;
					}
					return x;
				}
			}
			return tmp;
		}

		/// <summary>
		/// Works only when position P/L is shown and a first position capsule exists. The try block
		/// swallows any failure while reading the list, which leaves posA null and ends the call.
		/// </summary>
		public void CheckPositionCalcs()
		{
			if (!this.TradeShowPosPL)
				return;

			MTTradePosition posA = null;
			try
			{
				if (VTR.PosCapsuleList.Count == 0)
					return;
				posA = VTR.PosCapsuleList[0].Position;
			}
			catch (Exception)
			{
				//nothing
			}
			if (posA == null)
				return;

			if (MTLogging.Level(11))
				Trace.WriteLine($"ChartWindow.Trade.CheckPositionCalcs Called. {VTR.PosCapsuleList?.Count ?? 0}, form={SafeText} from: \r\n{MiscUtil.StackTrace}");

			// The delegate goes through ActionDelayedRestart so that repeated calls can share one
			// delayed run. posA is captured now and checked inside the loop.
			DelayedActionCheckCalcs.ActionDelayedRestart(delegate
			{
				if (IsDisposed || IsClosed)
					return;

				if (MTLogging.Level(11))
					Trace.WriteLine($"ChartWindow.Trade.UpdateCalcFields START. {VTR.PosCapsuleList?.Count ?? 0}, form={SafeText}");

				// 20000 ms times 10,000 ticks per millisecond is 200,000,000 ticks, a 20-second
				// limit.
				const long TIMEOUT_TICKS = 20000 * TimeSpan.TicksPerMillisecond;
				long startTimeoutTicks = DateTime.UtcNow.Ticks;
				bool TimedOut = false;

				while (!IsClosed)
				{
					CurrentPositions.UpdateCalcFields(CurrentTransactions, QuoteSiteID, Symbol, Account.PLCalcMethod);
					// Stops once the chart shows a different symbol, since further recalculation
					// would not concern the captured position.
					if (posA.Symbol != Symbol?.Symbol)
						break;
					// A nonzero CalcDayPaid is treated as the signal that the calculation has
					// produced a result.
					if (posA.CalcDayPaid != 0)
						break;

					TimedOut = (DateTime.UtcNow.Ticks - startTimeoutTicks) > TIMEOUT_TICKS;
					if (TimedOut)
						break;

					// Sleep blocks the thread running this delegate for 100 ms between
					// recalculations; the chart refresh below is posted through UIPost rather than
					// called directly.
					System.Threading.Thread.Sleep(100);
					// A window closed during the wait returns at once, with no refresh and no
					// invalid-symbol check.
					if (IsClosed)
						return;
				}
				if (MTLogging.Level(11))
					Trace.WriteLine($"ChartWindow.Trade.UpdateCalcFields END. {VTR.PosCapsuleList?.Count ?? 0}, form={SafeText}");

				// A timeout only adds a detailed log line at level 10; the refresh and the symbol
				// check still run.
				if (TimedOut)
				{
					if (MTLogging.Level(10))
					{
						StringBuilder sb = new StringBuilder("ChartWindow.Trade CheckPositionCalcs TIMED OUT. ");

						sb.Append("form=" + SafeText);
						sb.AppendLine();
						sb.AppendLine($"	POS: CalcCompleted={posA.CalcCompleted} Desc: {posA.ToString()}");
						Trace.WriteLine(sb.ToString());
					}
				}

				UIPost((SendOrPostCallback)RefreshAllCharts, 0, MTErrorObj.Actions.Log);
				CheckPositionsInvalidSymbols(new List<MTTradePosition> { posA }, QuoteSiteID);

			}, false);
		}

		/// <summary>
		/// This is the current trade ticket settings.  This is for the symbol and account that this chart screen belongs to.
		/// This returns null if there are any problems.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MTTradeTicketSettings CurrentTradeTicketSettings
		{
			// Returns null in the designer, with no account, or when no trade streamer is found. A
			// fetched result is cached only when the streamer is a Streamer in Active state or
			// later, so settings read earlier are fetched again on the next call.
			get {
				if (DesignTimeHelper.IsInDesignMode)
					return null;

				if (Account == null)
					return null;

				SymbolType st = SymbolType.Any;
				//StrSymbol contains our complete Symbol in this case

				st = MTSymbolContract.GetSymbolType(StrSymbol);

				MTTradeTicketSettings tmp = null;

				//*** TEMP CACHE meant to only beat currTradeSettings calls on tick based charts
				bool needsFullLoad =
					(_lastSettings == null || st != _lastSettingsSymbolType || Account.AccountKey != _lastSettingsAccountKey);

				if (needsFullLoad)
				{
					IBaseStreamer ss = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null, false, false);
					if (ss != null)
					{
						tmp = ss.GetTradeTicketSettings(Account.AccountID, st);
						if (ss is PRIRONOR.Streamer.Streamer && (long)(ss as PRIRONOR.Streamer.Streamer).State >= (long)StreamerStates.Active)
						{
							_lastSettings = tmp;
							_lastSettingsSymbolType = st;
							_lastSettingsAccountKey = AccountKey;
						}
					}
				}
				else {
					tmp = _lastSettings;
				}
				return tmp;
			}
		}

		/// <summary>
		/// Holds the current Order Layout information for this Symbol and account.  This will always have a valid value after we create the object
		/// </summary>
		public Order CurrentLayoutOrder
		{
			// The getter adds a leg to an empty order, so the GetLeg(-1) calls in this code always
			// have a leg to read.
			get {
				if (_currentLayoutOrder.Count == 0)
					_currentLayoutOrder.AddLeg();
				return _currentLayoutOrder;
			}
			set {
				// Null is replaced by a new Stock order with one leg, so the property never hands
				// back a null order.
				if (value == null)
				{
					_currentLayoutOrder = new Order(TradeCommandType.Stock);
					_currentLayoutOrder.AddLeg();
				}
				else {
					_currentLayoutOrder = value;
					if (_currentLayoutOrder.Count == 0)
						_currentLayoutOrder.AddLeg();
				}
			}
		}

		/// <summary>
		/// Converts through double, so the result carries the double overload's rounding.
		/// </summary>
		private decimal GetAdjustedPrice(decimal value, int AdjustUpDown = 0)
		{
			double val = Convert.ToDouble(value);
			val = GetAdjustedPrice(val, AdjustUpDown);
			return Convert.ToDecimal(val);
		}

		/// <summary>
		/// Get the adjusted price...basically round to the nearest penny.  If this is
		/// a nanny symbol, then use the nanny increment
		/// </summary>
		/// <param name="value"></param>
		public double GetAdjustedPrice(double value, int AdjustUpDown = 0, double inc = double.MinValue)
		{
			// double.MinValue is a sentinel and is returned unchanged; an inc of double.MinValue
			// means the increment is derived from the symbol.
			if (value == double.MinValue)
				return value;

			return GetAdjustedPriceBasedOnPrice(value, value, AdjustUpDown, inc);
		}

		private double GetAdjustedPriceBasedOnPrice(double value, double BasedOn, int AdjustUpDown = 0, double inc = double.MinValue)
		{
			double retVal;
			// The increment starts as the smaller of the symbol's MinTickSize and the custom band
			// increment. When no bands are set that is 0, and the tick-size step raises it to
			// PlacingOrderTickSize. For example, with MinTickSize 0.01, no bands and tick 0.01,
			// inc becomes 0.01.
			if (inc == double.MinValue)
			{
				inc = (double)Math.Min(ChartData.Symbol.MinTickSize, Convert.ToDouble(GetCustomPriceIncrement(BasedOn)));
				if (inc > value)
					inc = value / 10000;
				if (PlacingOrderTickSize > 0)
				{
					inc = Math.Round(inc / PlacingOrderTickSize) * PlacingOrderTickSize;
					if (inc == 0 || inc < PlacingOrderTickSize)
						inc = PlacingOrderTickSize;
				}
				// Used when the order tick is coarse compared with the price, or for a US stock
				// under 1. Here inc becomes value/10000 snapped to a step chosen by price band.
				// For example, value 2.0 with tick 0.25 gives PLACE 0.01 and inc 0.0002, which
				// rounds to 0 and so becomes 0.01.
				if (PlacingOrderTickSize > value / 10 || (value < 1 && IsUSStockSymbol))
				{
					double PLACE = PlacingOrderTickSize;
					if (value > 10)
						PLACE = .1;
					else if (value > 1)
						PLACE = .01;
					else if (value > .1)
						PLACE = .0001;
					else if (value > .01)
						PLACE = .0001;
					else if (value > .001)
						PLACE = .00001;
					else if (value > .0001)
						PLACE = .000001;
					else if (value > .00001)
						PLACE = .0000001;
					else if (value > .000001)
						PLACE = .00000001;
					else if (value > .0000001)
						PLACE = .000000001;
					else if (value > .00000001)
						PLACE = .0000000001;
					else if (value > .000000001)
						PLACE = .00000000001;
					else if (value > .0000000001)
						PLACE = .000000000001;
					else if (value > .00000000001)
						PLACE = .0000000000001;
					inc = value / 10000;
					inc = Math.Round(inc / PLACE) * PLACE;
					if (inc == 0 || inc < PLACE)
						inc = PLACE;
				}
			}
			inc = StreamerMinTickSize(ChartData?.Symbol, inc);
			// Rounds to the nearest multiple of inc. For example, 25.373 with inc 0.01 gives
			// 25.37, and AdjustUpDown 1 then moves it up to 25.38.
			retVal = Math.Round(value / inc) * inc;
			// The 0.999999 and 1.000001 factors leave a price that is already on a tick unmoved
			// despite floating-point error.
			if (AdjustUpDown == 1 && retVal < value * 0.999999)
				retVal += inc;
			else if (AdjustUpDown == -1 && retVal > value * 1.000001)
				retVal -= inc;
			return retVal;
		}

		/// <summary>
		/// Returns the increment of the first level strictly above value, or zero when no bands are
		/// set. For example, with levels {1, 10, int.MaxValue} and increments {0.0001, 0.01, 0.01},
		/// value 0.5 gives 0.0001, while 1 and 5 give 0.01.
		/// </summary>
		private decimal GetCustomPriceIncrement(double value)
		{
			if (_incValue == null || _incValue.Length == 0)
				return decimal.Zero;
			for (int n = 0; n < _incLevel.Length; n++)
			{
				if ((decimal)value < _incLevel[n])
				{
					return _incValue[n];
				}
			}
			return _incValue[_incValue.Length - 1];
		}

		/// <summary>
		/// Levels that parse to zero or less are skipped, and for a repeated level the first entry
		/// wins. An empty or all-invalid list leaves the existing bands unchanged.
		/// </summary>
		private void SetCustomPriceIncrements(List<KeyVal> custInc)
		{
			if (custInc == null || custInc.Count == 0)
				return;
			SortedDictionary<decimal, decimal> sdIncs = new SortedDictionary<decimal, decimal>();
			decimal lev;
			lev = default(decimal);
			decimal inc;
			inc = default(decimal);
			for (int n = 0; n < custInc.Count; n++)
			{
				lev = custInc[n].K.TryParse(decimal.Zero, null);
				inc = custInc[n].V.TryParse(decimal.Zero, null);
				if (lev > decimal.Zero && !sdIncs.ContainsKey(lev))
					sdIncs.Add(lev, inc);
			}
			if (sdIncs.Count == 0)
				return;
			KeyValuePair<decimal, decimal> kvp = sdIncs.Last<KeyValuePair<decimal, decimal>>();
			// Adds an int.MaxValue level with the last increment, so prices above every configured
			// level still fall in a band.
			if (kvp.Key < int.MaxValue)
				sdIncs.Add(int.MaxValue, kvp.Value);
			_incLevel = sdIncs.Keys.ToArray();
			_incValue = sdIncs.Values.ToArray();
		}

		public double PlacingOrderTickSize {
			get {
				// For crypto, the increment is derived from the symbol's last price and the stored
				// value is ignored.
				if (IsCryptoCurrency && ChartData != null && (MTSymbol)ChartData.Symbol != null)
					return MTUtil.CryptoTradeIncrement(ChartData.Symbol.Last, 0);
				return _placingOrderTick;
			}
			set {
				double v = 0.0;
				// Zero is stored as 0.01.
				if (value == 0.0)
					v = 0.01;
				else
					v = value;
				string s = v.ToString("#####0.###########", MTSettings.AppCulture);
				int len = s.Length;
				int decPlace = s.IndexOf(".");
				if (decPlace > -1)
				{
					decPlace++;
					// Walks past digits 0, 2 and 5 after the decimal point; len becomes the index
					// of the first other digit, or stays the full length. For example, 0.01 stops
					// at '1' with len 3, giving "###,###,###,##0.#####". For 0.25 len stays 4 and
					// the format is the same.
					while (decPlace < s.Length)
					{
						if (s[decPlace] != '0' && s[decPlace] != '2' && s[decPlace] != '5')
							break;
						decPlace++;
					}
					if (decPlace < s.Length)
						len = decPlace;
				}
				if (len > 4)
					PlacingOrderFormat = "###,###,###,##0.00" + "########".Substring(0, Math.Min(8, s.Length - 4)) + "###";
				else if (len > 2)
					PlacingOrderFormat = "###,###,###,##0." + "#####".Substring(0, Math.Min(5, s.Length - 2)) + "###";
				else
					PlacingOrderFormat = "###,###,###,##0.###";
				if (_placingOrderTick != v && MTLogging.Level(10))
					Trace.WriteLine("CHART TRADING - " + StrSymbol + ": PlacingOrderTickSize=" + v.ToString(MTSettings.PriceCryptoFormat) + " PlacingOrderFormat=" + PlacingOrderFormat, "~INF~");
				_placingOrderTick = v;
			}
		}

		public string PlacingOrderDragID {
			get {
				return _PlacingOrderDragID;
			}
			set {
				_PlacingOrderDragID = value;
			}
		}

		public bool PlacingOrderDraggingCapsule {
			get {
				return _PlacingOrderGraggingCapsule;
			}
			set {
				_PlacingOrderGraggingCapsule = value;
			}
		}

		/// <summary>
		/// Holds TRADEBEADS_MAX slots; slot n is shown to the user as number n+1.
		/// </summary>
		private TradeBead[] TradeBeads {
			get {
				return _tradeBeads;
			}
			set {
				_tradeBeads = value;
			}
		}

		/// <summary>
		/// Returns every slot's price, including 0 for empty slots.
		/// </summary>
		private double[] GetTradeBeadValues()
		{
			double[] vals = new double[TRADEBEADS_MAX];
			for (int n = 0; n < TRADEBEADS_MAX; n++)
				vals[n] = TradeBeads[n].Price;
			return vals;
		}

		private int TotTradeBeads()
		{
			int cnt = 0;
			for (int n = 0; n < TRADEBEADS_MAX; n++)
				if (TradeBeads[n].Price != 0)
					cnt++;
			return cnt;
		}

		/// <summary>
		/// Beads count as shown only when the layout flag is set and trading is enabled; the setter
		/// changes only the flag.
		/// </summary>
		public bool ShowTradeBeads {
			get {
				return (LayoutFlags & ChartLayoutFlags.ShowTradeBeads) != 0 && TradingEnabled;
			}
			set {
				if (value)
					LayoutFlags |= ChartLayoutFlags.ShowTradeBeads;
				else
					LayoutFlags &= ~ChartLayoutFlags.ShowTradeBeads;
			}
		}

		/// <summary>
		/// The setter calls SetOverFontNormal(true) because on-axis mode changes the padding given
		/// to each chart.
		/// </summary>
		public bool ShowTradeBeadsOnAxis {
			get {
				return ShowTradeBeads && ((LayoutFlags & ChartLayoutFlags.ShowTradeBeadsOnAxis) != 0) && TradingEnabled;
			}
			set {
				if (value)
					LayoutFlags |= ChartLayoutFlags.ShowTradeBeadsOnAxis;
				else
					LayoutFlags &= ~ChartLayoutFlags.ShowTradeBeadsOnAxis;
				SetOverFontNormal(true);
			}
		}

		//reason is going to start tracing the from and to
		protected void ResetTradeBeads(int From, string oldSymbol, string newSymbol = null, bool saveExisting = false, bool ForNotify = false)
		{
			// Does nothing unless beads are shown and trading is on, and symbol names starting
			// with "SymbolLink" are ignored. With saveExisting, the current array is stored under
			// the old key before being replaced. The key is the symbol itself when beads are
			// shared, otherwise the first item of the drawing symbol.
			if (!ShowTradeBeads || !TradingEnabled)
				return;
			if (MTSettings.IsDevEnvironment)
				Trace.WriteLine($"**** BEADS ResetTradeBeads from={From} Switching from {oldSymbol} to {newSymbol} ForNotify={ForNotify}, Price[0]={TradeBeads[0].Price}");

			//saveExisting is used for when the symbol is changing and we want to save the old, not used when removing subscribe

			bool share = MTSettings.TRADE_ShareTradeBeads;

			TradeBead[] val;
			if (oldSymbol != null && !oldSymbol.StartsWith("SymbolLink"))
			{
				if (!ForNotify)
					SubAndNotify.Current.Unsubscribe(BEADS_SENDER, oldSymbol, BeadsNotifyCallback);
				if (saveExisting)
				{
					string symbol = share ? oldSymbol : GetDrawingSymbol(ForTradeBeads: oldSymbol).Item1;
					SharedTradeBeads[symbol] = TradeBeads;
				}
				SubAndNotify.Current.Unsubscribe(BEADS_SENDER, oldSymbol, BeadsNotifyCallback);
			}

			if (newSymbol != null && !newSymbol.StartsWith("SymbolLink"))
			{
				string symbol = share ? newSymbol : GetDrawingSymbol(ForTradeBeads: newSymbol).Item1;
				if (SharedTradeBeads.TryGetValue(symbol, out val))
				{
					// ToArray gives this chart its own array, so reassigning its slots does not
					// change the stored entry until it is saved again.
					TradeBeads = val.ToArray();
				}
				else
				{
					TradeBeads = new TradeBead[TRADEBEADS_MAX];
				}

				// The subscription lets BeadsNotifyCallback hear about bead changes that other
				// windows announce for the new symbol.
				SubAndNotify.Current.Subscribe(BEADS_SENDER, newSymbol, BeadsNotifyCallback);
			}
		}

		/// <summary>
		/// Turning beads on loads the stored beads for the current symbol without saving anything.
		/// UpdateTradeBeads then recomputes padding and reloads the charts.
		/// </summary>
		private void ribTradeBeads_Click(object sender, EventArgs e)
		{
			ShowTradeBeads = !ShowTradeBeads;
			ribTradeBeads.Pressed = ShowTradeBeads;
			if (ShowTradeBeads)
				ResetTradeBeads(8, null, Symbol.Symbol, false);
			UpdateTradeBeads();
		}

		public void SetOverFontNormal(bool ForceIt = false)
		{
			// Rebuilds the font only when it is missing, its size has changed, or ForceIt is set.
			// The padding values below are recomputed only in that case.
			if (OverFontNormal == null || OverFontNormal.Size != SizeIt.Font.Size || ForceIt)
			{
				OverFontNormal = Paintbox.Font(SizeIt.Font.Name, SizeIt.Font.Size);

				if (ShowTradeBeads && OverFontNormal != null)
					TradeBeadsPadding = Convert.ToInt32($"  15:3,000.12".Measure(OverFontNormal).Width + BeadCancel.Width);
				else
					TradeBeadsPadding = 0;

				if (Charts != null)
				{
					foreach (ChartInfo chartInfo in Charts)
					{
						if (ShowTradeBeadsOnAxis)
							chartInfo.TheChart.Chart.PAD_FOR_BEADS = 0;
						else
							chartInfo.TheChart.Chart.PAD_FOR_BEADS = TradeBeadsPadding;
					}
				}

				//Some symbols don't have any interest during trading hours, in that case don't show this tree
				//2024-09-04 - don't show the interest tree if this is a non-US stock symbol
				if (ShowInterestTree && OverFontNormal != null && IsUSStockSymbol)
				{
					// Reserves twice the width of "100,000" on the right for the interest tree;
					// otherwise 3 pixels.
					InterestTreePaddingOnRight = Convert.ToInt32($"100,000".Measure(OverFontNormal).Width) * 2;
				}
				else
					InterestTreePaddingOnRight = 3;
				if (Charts != null)
				{
					foreach (ChartInfo chartInfo in Charts)
					{
						chartInfo.TheChart.Chart.PAD_ON_THE_RIGHT = InterestTreePaddingOnRight;
					}
				}
			}
		}

		/// <summary>
		/// Returns until the window is loaded. The cancel bitmap is created before
		/// SetOverFontNormal because that method measures its width.
		/// </summary>
		private void UpdateTradeBeads(bool UpdateCharts = true)
		{
			if (!IsLoaded)
				return;

			if (BeadCancel == null)
				BeadCancel = new Bitmap(Properties.Resources.DeleteSmall);

			SetOverFontNormal(true);

			if (UpdateCharts)
				LoadAndSetupCharts(false);
		}

		/// <summary>
		/// Always returns -1; its results are left in the CurrentTradeBead, CurrentTradeBeadCancel,
		/// CurrentTradeBeadLineClick and BeadArrowUnderMouse fields, which are reset first.
		/// </summary>
		private int DetectTradeBead(int x, int y)
		{
			CurrentTradeBead = -1;
			CurrentTradeBeadCancel = -1;
			CurrentTradeBeadLineClick = 0;
			BeadArrowUnderMouse = false;

			// BeadOnAxisArrow is the rectangle drawn on the last paint, so the arrow only responds
			// while it is visible.
			if (BeadOnAxisArrow.Contains(x, y))
			{
				BeadArrowUnderMouse = true;
			}

			// Beads along the top right
			BeadAreaUnderMouse = x >= TradeBeadsLeftX && x <= TradeBeadsRightX;
			for (int n = 0; n < TRADEBEADS_MAX; n++)
			{
				if (TradeBeads[n].Price != 0.0)
				{
					// When touch areas overlap, the highest slot index wins. The right-most
					// BeadCancel.Width pixels of a bead are its cancel zone.
					if (TradeBeads[n].Touch.Contains(x, y))
					{
						CurrentTradeBead = n;
						if (TradeBeads[n].Touch.Right - x <= BeadCancel.Width)
							CurrentTradeBeadCancel = n;
					}
				}
			}

			// Trading level lines on the chart
			if (x > TradeBeadLineX - 10 && x <= TradeBeadLineX + 40)
			{
				Steema.TeeChart.Axis axisValue = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
				double value = axisValue.CalcPosPoint(y);
				double inc = this.PlacingOrderTickSize;
				if (IsCryptoCurrency) inc = MTUtil.CryptoTradeIncrement(axisValue.Maximum, 0);
				value = GetAdjustedPrice(value, 0, inc);
				CurrentTradeBeadLineClick = value;
			}

			return -1;
		}

		/// <summary>
		/// Paints the cancel icon on the hovered bead, then either the drag marker with its "n:
		/// price" label or the hover marker at the snapped price, then the on-axis toggle arrow.
		/// </summary>
		private void Overlay_PaintTradeBeads(Graphics g)
		{
			string format;
			if (IsCryptoCurrency) format = MTSettings.PriceCryptoFormat;
			else format = MTSettings.PriceFormat;

			if (CurrentTradeBead != -1)
			{
				Rectangle touch = TradeBeads[CurrentTradeBead].Touch;
				g.DrawImage(BeadCancel, new System.Drawing.Point(touch.Right - BeadCancel.Width + 1, touch.Center().Y - BeadCancel.Height / 2));
			}

			// Trade bead level lines
			if (IsDraggingBead != -1 && CurrentTradeBeadDragY != 0)
			{
				using (var pen = new Pen(ChartColors.Text, 2))
				{
					SmoothingMode hold = g.SmoothingMode;
					g.SmoothingMode = SmoothingMode.AntiAlias;
					Steema.TeeChart.Axis axisValue = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
					int y = axisValue.CalcYPosValue(CurrentTradeBeadDragY);
					double value = CurrentTradeBeadDragY;
					g.DrawEllipse(pen, TradeBeadLineX - 3, y - 3, 6, 6);

					string strValue = value.ToString(format);
					strValue = $"{IsDraggingBead + 1}: {strValue}";
					var vs = new ChartInfo.IndValueShown(value, strValue,
						new Point(TradeBeadLineX, y), new Rectangle(),
						Color.Black, ChartColors.Text);
					SizeF sizeValue = strValue.Measure(OverFontNormal);
					int wd = Convert.ToInt32(sizeValue.Width);
					int ht = Convert.ToInt32(sizeValue.Height);
					vs.LabelPos = new Rectangle(TradeBeadLineX + 6, y - ht / 2, wd, ht);
					vs.IndColor = ChartColors.Text;
					vs.Index = IsDraggingBead;
					Charts[0].ShowValue(g, OverFontNormal, TradeBeadLineX + 5, y, strValue, ChartColors.Text);
					g.SmoothingMode = hold;
				}
			}
			else if (CurrentTradeBeadLineClick != 0)
			{
				using (var pen = new Pen(ChartColors.Text, 2))
				{
					SmoothingMode hold = g.SmoothingMode;
					g.SmoothingMode = SmoothingMode.AntiAlias;
					Steema.TeeChart.Axis axisValue = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
					int y = axisValue.CalcYPosValue(CurrentTradeBeadLineClick);
					g.DrawEllipse(pen, TradeBeadLineX - 3, y - 3, 6, 6);
					g.SmoothingMode = hold;
				}
			}

			// Cleared on each paint and set again only when the bead area is hovered, which keeps
			// DetectTradeBead's arrow test in step with what is on screen.
			BeadOnAxisArrow = new Rectangle();
			if (BeadAreaUnderMouse)
			{
				// The arrow points right when beads sit in the top-right area and left when they
				// are on the axis.
				if (!ShowTradeBeadsOnAxis)
				{
					int x = TradeBeadsRightX - 10;
					int y = TradeBeadTopY + 5;
					using (var pen = new Pen(ChartColors.Text, 2))
					{
						SmoothingMode hold = g.SmoothingMode;
						g.SmoothingMode = SmoothingMode.AntiAlias;
						Point[] pts = { new Point(x, y), new Point(x + 10, y), new Point(x + 10 - 5, y - 5), new Point(x + 10, y), new Point(x + 10 - 5, y + 5), new Point(x + 10, y) };
						g.DrawLines(pen, pts);
						g.SmoothingMode = hold;
						BeadOnAxisArrow = new Rectangle(x, y - 5, 10, 10);
					}
				}
				else
				{
					int x = TradeBeadsRightX - 10;
					int y = TradeBeadTopY + 5;
					using (var pen = new Pen(ChartColors.Text, 2))
					{
						SmoothingMode hold = g.SmoothingMode;
						g.SmoothingMode = SmoothingMode.AntiAlias;
						Point[] pts = { new Point(x + 10, y), new Point(x, y), new Point(x + 5, y - 5), new Point(x, y), new Point(x + 5, y + 5), new Point(x, y) };
						g.DrawLines(pen, pts);
						g.SmoothingMode = hold;
						BeadOnAxisArrow = new Rectangle(x, y - 5, 10, 10);
					}
				}
			}
		}

		/// <summary>
		/// Saves the current beads under the current symbol and reloads a copy. When beads are
		/// shared, other subscribers are then told, with this window's WinID as the source.
		/// </summary>
		private void SetCurrentBeadsAndNotify()
		{
			ResetTradeBeads(7, Symbol.Symbol, Symbol.Symbol, true, true);
			if (MTSettings.TRADE_ShareTradeBeads)
				SubAndNotify.Current.OnSubNotify(BEADS_SENDER, Symbol.Symbol, WinID);
		}

		#endregion
	}
}
