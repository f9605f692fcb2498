/*
 * Shows a window for watching the price gap for a symbol between two trading sites. It has a
 * ribbon with three account rows, a pair grid of buy and sell prices with profit columns, and
 * trade, withdraw and trigger controls. The constructor builds the controls under the shared C1
 * lock, picks the order of the balance currencies, seeds USD values and creates the three account
 * rows; OnLoad then fills the trading sites. AccountControlsSet and AccountControlsClear bind
 * account rows to sites and free them again, and UpdateCurrencies sums each currency's balance
 * across the rows into shared arrays. Site feeds are shared by reference count through GetSite and
 * StopSite.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using PRIRONOR.RegWin;
using PRIRONOR.Util;
using C1.Win;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.Calendar;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.Arbitrage;

namespace PRIRONOR.Arbitrage
{
	public partial class ArbitrageWindow : MTContentWindow
	{
		/// <summary>
		/// Shows at least two and at most six decimals with thousands separators, so 1234.5 shows
		/// as "1,234.50" and 0.12345678 as "0.123457".
		/// </summary>
		private const string PRICE_FORMAT = "###,###,##0.00####";
		private C1.Win.C1Ribbon.RibbonTab ribTabData;
		private C1.Win.C1Ribbon.RibbonTopToolBar ribbonTopToolBar1;
		private C1.Win.C1Ribbon.RibbonBottomToolBar ribbonBottomToolBar1;
		private C1.Win.C1Ribbon.RibbonTopToolBar ribbonTopToolBar2;
		private C1.Win.C1Ribbon.RibbonBottomToolBar ribbonBottomToolBar2;
		private C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;
		private C1.Win.C1Ribbon.RibbonGroup ribGroupLayouts;
		private C1.Win.C1Ribbon.RibbonSplitButton ribSettingsLoad;
		private C1.Win.C1Ribbon.RibbonSplitButton ribSettingsSave;
		private C1.Win.C1Ribbon.RibbonGroup ribGrpTrade;
		private System.Windows.Forms.Label labelSymbol;
		private C1.Win.C1Input.C1Button btStart;
		private C1.Win.C1Input.C1Button btStop;
		private C1.Win.C1FlexGrid.C1FlexGrid SiteGrid;
		private BaseGrid PairGrid;
		private PRIRONOR.Trading.MTNumericEdit l2Delay;
		private System.Windows.Forms.Label label1;
		private C1.Win.C1Input.C1Button btTriple;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.TextBox txtOrders;
		private System.Windows.Forms.TextBox textQty;
		private System.Windows.Forms.Label label2;
		private C1.Win.C1Ribbon.RibbonComboBox ribCmbAccount1;
		private C1.Win.C1Ribbon.RibbonToolBar ribToolbarAcct1;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT11;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT12;
		private C1.Win.C1Ribbon.RibbonToolBar ribToolbarAcct2;
		private C1.Win.C1Ribbon.RibbonComboBox ribCmbAccount2;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT21;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT22;
		private C1.Win.C1Ribbon.RibbonToolBar ribToolbarAcct3;
		private C1.Win.C1Ribbon.RibbonComboBox ribCmbAccount3;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT31;
		private C1.Win.C1Ribbon.RibbonLabel ribLabT32;
		private System.Windows.Forms.ComboBox txtSymbol;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txtSite1TradeQTY;
		private System.Windows.Forms.Label labSite1QTY;
		private System.Windows.Forms.Label labSite1Action;
		private System.Windows.Forms.Label labSite1Name;
		private System.Windows.Forms.Label labSite1USDValue;
		private System.Windows.Forms.Label labSite1BTCValue;
		private System.Windows.Forms.Label labSite1TransferQTY;
		private System.Windows.Forms.TextBox txtSite1EstTransferQTY;
		private System.Windows.Forms.Label labSite1TransferCurrency;
		private System.Windows.Forms.Label labSite1ActionCurrency;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox txtSite2TradeQTY;
		private System.Windows.Forms.Label labSite2QTY;
		private System.Windows.Forms.Label labSite2Action;
		private System.Windows.Forms.Label labSite2Name;
		private System.Windows.Forms.Label labSite2USDValue;
		private System.Windows.Forms.Label labSite2BTCValue;
		private System.Windows.Forms.Label labSite2TransferQTY;
		private System.Windows.Forms.TextBox txtSite2EstTransferQTY;
		private System.Windows.Forms.Label labSite2TransferCurrency;
		private System.Windows.Forms.Label labSite2ActionCurrency;
		private MTC1Button btTRADE;
		public System.Windows.Forms.TextBox txtLog;
		private C1.Win.C1SplitContainer.C1SplitContainer splitContainer;
		private C1.Win.C1SplitContainer.C1SplitterPanel splitterPanel1;
		private C1.Win.C1SplitContainer.C1SplitterPanel splitterPanel2;
		private MTC1Button btWithdraw1;
		private MTC1Button btWithdraw2;
		private System.Windows.Forms.Panel panTrigger;
		private C1CheckBox cbTriggerArmed;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textTriggerPercent;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labSite1Transfer;
		private System.Windows.Forms.Label labSite2Transfer;
		private System.Windows.Forms.Label labAverage;
		private System.Windows.Forms.Label label5;
		private C1.Win.C1Input.C1Button btCalcProfit;
		private C1.Win.C1Ribbon.RibbonGroup ribbonGroupSettings;
		private C1.Win.C1Ribbon.RibbonCheckBox ribCBAllowInceasing;
		private C1.Win.C1Input.C1Button c1Button1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox txtTripleSetup;
		private C1.Win.C1Input.C1Button c1Button2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtBTCQty;
		private System.Windows.Forms.TextBox txtTripleSite;
		private System.Windows.Forms.Label label8;
		private C1.Win.C1Input.C1Button c1Button3;
		private C1.Win.C1Ribbon.RibbonButton ribBTArbDetailWin;
		private C1.Win.C1Input.C1CheckBox cbLimit;
		private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar1;
		private C1.Win.C1Ribbon.RibbonCheckBox ribCBWait;
		private C1.Win.C1Ribbon.RibbonNumericBox ribNumWaitSec;
		private C1.Win.C1Ribbon.RibbonLabel ribLab11;
		private C1.Win.C1Ribbon.RibbonLabel ribLab12;
		private C1.Win.C1Ribbon.RibbonLabel ribLab13;
		private C1.Win.C1Ribbon.RibbonLabel ribLab21;
		private C1.Win.C1Ribbon.RibbonLabel ribLab22;
		private C1.Win.C1Ribbon.RibbonLabel ribLab23;
		private C1.Win.C1Ribbon.RibbonLabel ribLab31;
		private C1.Win.C1Ribbon.RibbonLabel ribLab32;
		private C1.Win.C1Ribbon.RibbonLabel ribLab33;
		private C1.Win.C1Ribbon.RibbonGroup ribbonGroupTotals;
		private C1.Win.C1Ribbon.RibbonToolBar ribTBTotals1;
		private C1.Win.C1Ribbon.RibbonToolBar ribTBTotals2;
		private C1.Win.C1Ribbon.RibbonToolBar ribTBTotals3;
		private C1.Win.C1Ribbon.RibbonButton ribBTAccountRefresh1;
		private C1.Win.C1Ribbon.RibbonButton ribBTAccountRefresh2;
		private C1.Win.C1Ribbon.RibbonButton ribBTAccountRefresh3;
		private C1.Win.C1Ribbon.RibbonCheckBox ribCBAllowNegative;
		private C1.Win.C1Ribbon.RibbonToolBar ribbonToolBar2;
		private C1.Win.C1Ribbon.RibbonButton ribBTRecordTotalsQTY;
		private C1.Win.C1Input.C1CheckBox cbReloadTrigger;
		private C1.Win.C1Ribbon.RibbonLabel ribLab14;
		private C1.Win.C1Ribbon.RibbonLabel ribLab24;
		private C1.Win.C1Ribbon.RibbonLabel ribLab34;

		/// <summary>
		/// Adds nothing to the base tooltips.
		/// </summary>
		public override void SetMenuActionToolTips()
		{
			base.SetMenuActionToolTips();
		}

		/// <summary>
		/// Chains to the layout constructor with a null layout.
		/// </summary>
		public ArbitrageWindow()
		: this(null)
		{
		}

		private Color _initSendTradesColor = Color.PaleGreen;
		private Color _initWithdrawColor = Color.Pink;
		/// <summary>
		/// Holds the three ribbon account rows built in AccountControlsSetup. A row with a null
		/// SiteID is free to be bound to a site.
		/// </summary>
		private List<AccountControls> AccountControlList = new List<AccountControls>();
		/// <summary>
		/// Holds five currency codes whose order sets which balance label and which total row shows
		/// each currency. The three quantity arrays below are indexed in the same order.
		/// </summary>
		private readonly string[] balanceCurrencies = null;
		private readonly double[] balanceCurrencyQTYAvailable = null;
		private readonly double[] balanceCurrencyQTYTotal = null;
		private readonly double[] savedCurrencyQTY = null;
		private int colProfitPTIndex = 0;
		private int colProfitUSDIndex = 0;
		private int colActiveIndex = 0;
		private int colSymbolIndex = 0;
		private int colSite1Index = 0;
		private int colSite2Index = 0;
		private int colSite1PriceBuy = 0;
		private int colSite1PriceSell = 0;
		private int colSite2PriceBuy = 0;
		private int colSite2PriceSell = 0;
		private int colProfitNoSpread = 0;
		private float _fontSizeIncrease = 0f;
		private double SplitterRatio = 50.0d;
		private double TriggerPercent = 0.2;
		private string CurrentSymbol = null;
		private List<string> SelectedSiteIDs = new List<string>();
		/// <summary>
		/// Each entry pairs a site ID with an account key.
		/// </summary>
		private List<KeyVal> SelectedSiteAccountKeys = null; // list of Keyvals, K=siteID, V=accountKey
		private List<ArbPairBase> SelectedPairs = null;
		public bool IgnoreCMBSiteChange = false;
		private Color altColor = Color.LightGray;
		private long nextUSDCurrencyUpdate = 0L;
		private bool InLoadSettings = false;
		public ArbDetail DetailWindow = null;
		public ArbSendTradeLimit SendTradeWindow = null;
		private ArbPair SelectedPair = null;
		private bool WasTriggerBeforeTrade = false;

		/// <summary>
		/// Provides a cancellation token for arbitrage work on other threads.
		/// </summary>
		private System.Threading.CancellationTokenSource ArbCancelTokenSource = new System.Threading.CancellationTokenSource();

		private System.ComponentModel.IContainer components = null;

		public ArbitrageWindow(MTLayoutBase _layout)
		: base(_layout)
		{
			// Exits the monitor in the finally block, so the shared C1 lock is released even if
			// InitializeComponent throws.
			ShowTranslucency = true;
			bool useC1Lock = MTManagedWindow.UseC1Lock;
			if (useC1Lock)
				System.Threading.Monitor.Enter(MTManagedWindow.C1Lock);
			try
			{
				InitializeComponent();
				this.ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.OptRisk };
				Ribbon.Minimized = false;
			}
			finally
			{
				if (useC1Lock)
					System.Threading.Monitor.Exit(MTManagedWindow.C1Lock);
			}

			// When the machine ID matches this value, LTC and NEO swap places, which changes which
			// account row shows each of them.
			if (MTSettings.MachineID == "YOUR_MACHINE_ID")
				balanceCurrencies = new string[] { "BTC", "ETH", "NEO", "LTC", "BNB" };
			else
				balanceCurrencies = new string[] { "BTC", "ETH", "LTC", "NEO", "BNB" };

			// Fills the AAA to DDD placeholders in the trade group caption with the first four
			// currencies; BNB, the fifth, is not named there.
			ribGrpTrade.Text = ribGrpTrade.Text.Replace("AAA", balanceCurrencies[0]).Replace("BBB", balanceCurrencies[1]).Replace("CCC", balanceCurrencies[2]).Replace("DDD", balanceCurrencies[3]);
			// Sized five to match balanceCurrencies, so the arrays share one index per currency.
			balanceCurrencyQTYAvailable = new double[5];
			balanceCurrencyQTYTotal = new double[5];
			savedCurrencyQTY = new double[5];
			UpdateDisplayFormats();
			OnTop = true;

			// In the designer, the window stops here, before it subscribes to settings events or
			// touches trade data.
			if (DesignTimeHelper.IsInDesignMode)
				return;

			MTSettings.TradeSites.ValueChanged += TradeSites_ValueChanged;

			// Initialize Value for currencies (used for USD calculations)
			CurrencyUSD.AddIfNotExists("BTC", 10000);
			// AddIfNotExists keeps a value that is already present, so these figures only fill
			// gaps. BNB gets no seed.
			CurrencyUSD.AddIfNotExists("ETH", 1000);
			CurrencyUSD.AddIfNotExists("LTC", 150);
			CurrencyUSD.AddIfNotExists("NEO", 150);

			// Must run after balanceCurrencies is set, because it writes those names into the
			// total labels.
			AccountControlsSetup();
			TimeConvert = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			MTSettings.DisplayTimeZoneIDChanged += MTSettings_DisplayTimeZoneIDChanged;
			MTSettings.TypeFormatChanged += MTSettings_TypeFormatChanged;
			MTSettings.AppCultureChanged += MTSettings_AppCultureChanged;

			SiteGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
			SiteGrid.Styles.ParseString(Properties.Resources.ListGridStyles);

			PairGrid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;

			// Track l2Delay_ValueChanged event
			l2Delay.ValueChanged += L2Delay_ValueChanged;

			// Accepts only quote-grid rows as drops. Drops land from row 1 onward, below the
			// header row, at an insert point. Only column 0 can start a drag, and rows can be
			// dragged out to a trash can.
			DDManager = new MTDragDropManager(this);
			DDManager.PermittedDropTypes = new string[] { "PRIRONOR.QuoteGridRows" };
			DDManager.AllowRowDragging = true;
			DDManager.AllowColDragging = false;
			DDManager.MinDropRow = 1;
			DDManager.MaxDropRow = int.MaxValue - 1000;
			DDManager.UseInsertPoint = true;
			DDManager.UseTrashCanRows = true;
			DDManager.MaxDragColumn = 0;
		}

		private void AccountControlsSetup()
		{
			// Each row gets its site and account combo plus six labels. The first four show
			// per-currency balances, the fifth a currency name and the sixth that currency's
			// total.
			AccountControlList.Add(new AccountControls(this, ribCmbAccount1, new C1.Win.C1Ribbon.RibbonLabel[] { ribLab11, ribLab12, ribLab13, ribLab14, ribLabT11, ribLabT12 }));
			AccountControlList.Add(new AccountControls(this, ribCmbAccount2, new C1.Win.C1Ribbon.RibbonLabel[] { ribLab21, ribLab22, ribLab23, ribLab24, ribLabT21, ribLabT22 }));
			AccountControlList.Add(new AccountControls(this, ribCmbAccount3, new C1.Win.C1Ribbon.RibbonLabel[] { ribLab31, ribLab32, ribLab33, ribLab34, ribLabT31, ribLabT32 }));

			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < AccountControlList[i].LabelCurrency.Count; j++)
				{
					AccountControlList[i].LabelCurrency[j].Text = "";
				}
				// Index Count-2 is the fifth label, so row 0 is titled with the first currency,
				// row 1 with the second and row 2 with the third. UpdateCurrencies puts the
				// matching total in the sixth label.
				AccountControlList[i].LabelCurrency[AccountControlList[i].LabelCurrency.Count - 2].Text = balanceCurrencies[i];
			}
		}

		/// <summary>
		/// Binds the site to an account row when Selected and frees its row when not, then always
		/// sets the row's symbol. An unbound site that is being selected takes the first free row.
		/// If no row is free, nothing changes.
		/// </summary>
		private void AccountControlsSet(SiteSettingsGeneric site, bool Selected, string systemSymbol, string accountKey = null, bool sync = false, bool updatedSelected = true, bool setAccounts = true)
		{
			if (site == null)
				return;

			AccountControls accountControls = AccountControlsGetRec(site.ID);
			if (accountControls == null)
			{
				if (!Selected)
					return;

				// When every row is taken, the site is silently left unbound.
				accountControls = AccountControlList.FirstOrDefault(X => X.SiteID == null);
				if (accountControls == null)
					return;
			}

			// A row already bound to the site keeps its chosen account unless the accounts are to be set.
			if (setAccounts || accountControls.SiteID != site.ID || !Selected)
				accountControls.SetSite(Selected ? site : null, accountKey, sync);
			accountControls.SetSymbol(systemSymbol);
			if (updatedSelected)
				UpdateSelectedSites();
		}

		/// <summary>
		/// Makes room for the pair's two sites. Rows that are free or already hold Site1 or Site2
		/// count as usable. If two rows are usable, nothing is changed and false is returned.
		/// Otherwise rows holding other sites are freed until two are usable. For example, with
		/// rows holding A, B and C and a pair (A, D), the count starts at 1, B's row is freed, the
		/// loop stops and true is returned.
		/// </summary>
		private bool AccountControlsClear(ArbPair pair)
		{
			int Count = 0;
			foreach (AccountControls A in AccountControlList)
			{
				if ((A.SiteID == null) || (A.SiteID == pair.Site1ID) || (A.SiteID == pair.Site2ID))
					Count++;
			}

			if (Count >= 2)
				return false;

			foreach (AccountControls A in AccountControlList)
			{
				if ((A.SiteID != null) && ((A.SiteID != pair.Site1ID) && (A.SiteID != pair.Site2ID)))
				{
					A.SetSite(null, null, true);
					A.SetSymbol(null);
					Count++;
					if (Count >= 2)
						break;
				}
			}
			UpdateSelectedSites();
			return true;
		}

		/// <summary>
		/// Returns null once the window is closed or disposed, or when no row holds the site.
		/// </summary>
		private TradeAccount AccountControlsGetTradeAccount(string siteID)
		{
			if (IsClosed || IsDisposed)
				return null;

			AccountControls accountControls = AccountControlsGetRec(siteID);
			if (accountControls == null)
				return null;

			return accountControls.GetTradeAccount();
		}

		private AccountControls AccountControlsGetRec(string siteID)
		{
			// Passing a null site ID matches the first free row.
			AccountControls accountControls = AccountControlList.FirstOrDefault(X => X.SiteID == siteID);
			return accountControls;
		}

		private List<string> AccountControlGetAllSiteIDs()
		{
			// Keeps row order, with null for each free row.
			return AccountControlList.Select(act => act.SiteID).ToList();
		}

		/// <summary>
		/// Rebuilds every balance label and both ribbon totals from scratch. On any exception the
		/// labels may be half updated, and the error is only logged.
		/// </summary>
		private void UpdateCurrencies()
		{
			try
			{
				// Clear all currency totals so we can recalculate
				for (int i = 0; i < balanceCurrencyQTYAvailable.Length; i++)
				{
					balanceCurrencyQTYAvailable[i] = 0;
					balanceCurrencyQTYTotal[i] = 0;
				}

				// Adds each account's Available and Total for each currency into the shared
				// arrays. The arrays are therefore per-currency sums over all three rows, not
				// per-account figures.
				for (int accountIndex = 0; accountIndex < AccountControlList.Count; accountIndex++) // For each Account Symbol pair in Ribbon Bar
				{
					AccountControls ac = AccountControlList[accountIndex];
					TradeAccount ta = ac.GetTradeAccount();
					if (ta == null)
					{
						// Blanks only the four balance labels and keeps the currency name and
						// total labels.
						for (int i = 0; i < ac.LabelCurrency.Count - 2; i++)
						{
							ac.LabelCurrency[i].Text = string.Empty;
						}
					}
					else
					{
						for (int i = 0; i < balanceCurrencies.Length; i++) // For each currency (balance line) associated with the trade account
						{
							CryptoBalanceResult bal = MTTradeManager.Current.CryptoGetBalance(balanceCurrencies[i], ta.AccountKey);
							if (bal != null)
							{
								balanceCurrencyQTYAvailable[i] += bal.Available;
								balanceCurrencyQTYTotal[i] += bal.Total;

								// BNB is still added to the totals; it just gets no label.
								if (balanceCurrencies[i] != "BNB") // This is a little fudge to hide the BNB COMM balance
								{
									string str = bal.Available.ToString(PRICE_FORMAT);
									// Hold is added in brackets with up to four decimals only when
									// it is above 0.0001. For example, 1.5 available with 0.25
									// held shows as "1.50(0.25)".
									if (bal.Hold > 0.0001)
										str += "(" + bal.Hold.ToString("###,###,##0.00##") + ")";
									if (i < ac.LabelCurrency.Count)
										ac.LabelCurrency[i].Text = str;
								}
							}
						}
					}
				}
				// Row i's last label shows the summed available quantity of currency i, matching
				// the name written in AccountControlsSetup.
				for (int i = 0; i < 3; i++)
				{
					AccountControlList[i].LabelCurrency[AccountControlList[i].LabelCurrency.Count - 1].Text = balanceCurrencyQTYAvailable[i].ToString(PRICE_FORMAT);
				}

				double totalUSD = 0, profit = 0;
				// Fills the total USD value and the profit shown in the two group captions with
				// the integer format.
				GetBalancesProfitTotal(out totalUSD, out profit);
				ribbonGroupTotals.Text = "Total: " + totalUSD.ToString(MTSettings.IntegerFormat);
				ribbonGroupSettings.Text = "Profit: " + profit.ToString(MTSettings.IntegerFormat);
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(err);
			}
		}
		private MTDelayedAction DelayedActionUI = null;
		private MTDelayedAction DelayedActionBalances = null;
		/// <summary>
		/// Maps a currency code to its USD value. The constructor seeds it with AddIfNotExists.
		/// </summary>
		public TDictionary<string, double> CurrencyUSD = new TDictionary<string, double>();

		private void _currentBalances_ItemsChanged(object sender, EventArgs e)
		{
			// Passes UpdateCurrencies to the delayed action rather than calling it directly.
			DelayedActionBalances.ActionDelayedRestart(UpdateCurrencies, false);
		}

		// l2Delay_ValueChanged event
		private void L2Delay_ValueChanged(object sender, EventArgs e)
		{
			// A decimal-to-int cast drops any fraction. The value is stored on ArbPair and also
			// pushed to every pair that is already started.
			ArbPair.defaultL2Delay = (int)l2Delay.GetValue(500m);

			foreach (ArbPair pair in StartedPairs)
			{
				pair.UpdateL2Delay(ArbPair.defaultL2Delay);
			}
		}

		/// <summary>
		/// Rebuilds the pair grid's columns and records each column's index in the col* fields used
		/// to address cells. On errors other than InvalidOperationException, the error is also
		/// shown to the user when callCount is above 0. EndUpdate runs in finally, so redrawing
		/// resumes even after a failure.
		/// </summary>
		private void PopulatePairColumns(int callCount = 0)
		{
			PairGrid.BeginUpdate();
			try
			{
				// Clear all grid elements
				PairGrid.Clear(ClearFlags.All);
				PairGrid.Cols.Count = 1;

				int Count = 14;

				PairGrid.Cols.Count = Count;
				PairGrid.Rows.Count = 1;
				// The first two columns, the active flag and the symbol, stay fixed while the rest
				// scroll.
				PairGrid.Cols.Fixed = 2;
				PairGrid.Rows.Fixed = 1;
				PairGrid.AllowResizing = AllowResizingEnum.Columns;

				for (int i = 0; i < Count; i++)
				{
					Column C = PairGrid.Cols[i];
					C.AllowResizing = true;
					C.AllowSorting = false;
					C.AllowEditing = false;
					switch (i)
					{
						case 0:
							C.Name = "ACTIVE"; C.Caption = "A"; C.AllowSorting = false; C.Width = 14;
							colActiveIndex = C.Index;
							break;
						case 1:
							C.Name = "SYMBOL"; C.Caption = "Symbol"; C.AllowSorting = true; C.Width = 80;
							C.ImageAlign = ImageAlignEnum.RightCenter;
							colSymbolIndex = C.Index;
							C.Style.Font = new System.Drawing.Font(C.Style.Font, FontStyle.Bold);
							break;
						case 2:
							C.Name = "SITEID1"; C.Caption = "SiteID 1"; C.Width = 85; colSite1Index = C.Index; break;
						case 3:
							C.Name = "BUYPRICE1"; C.Caption = "Buy Pr. 1"; C.Width = 60; colSite1PriceBuy = C.Index; break;
						case 4:
							C.Name = "SELLPRICE1"; C.Caption = "Sell Pr. 1"; C.Width = 60; colSite1PriceSell = C.Index; break;
						case 5:
							C.Name = "SITEID2"; C.Caption = "SiteID 2"; C.Width = 85; colSite2Index = C.Index; break;
						case 6:
							C.Name = "BUYPRICE2"; C.Caption = "Buy Pr. 2"; C.Width = 60; colSite2PriceBuy = C.Index; break;
						case 7:
							C.Name = "SELLPRICE2"; C.Caption = "Sell Pr. 2"; C.Width = 60; colSite2PriceSell = C.Index; break;
						case 8:
							C.Name = "QTY"; C.Caption = "QTY"; C.Width = 30; break;
						case 9:
							C.Name = "PROFITPT"; C.Caption = "Profit %"; C.Width = 40; colProfitPTIndex = C.Index; break;
						case 10:
							C.Name = "PROFITUSD"; C.Caption = "$"; C.Width = 50; colProfitUSDIndex = C.Index; break;
						case 11:
							C.Name = "METHOD"; C.Caption = "Method"; C.Width = 200; break;
						case 12:
							C.Name = "PROFNOSPREAD"; C.Caption = "Pot."; C.Width = 40; colProfitNoSpread = C.Index; break;
						case 13:
							// Adds a one-pixel trailing column after Pot.
							C.Name = "DUMMY"; C.Caption = " "; C.Width = 1; break;
					}
				}

			}
			catch (InvalidOperationException ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(err);
			}
			catch (Exception ex)
			{
				MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
				if (callCount > 0)
				{
					actions |= (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
				}
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex);
				MTError.AddError(err);
			}
			finally
			{
				PairGrid.EndUpdate();
			}
		}

		private bool PairsRestored = false;

		ArbTriple Triple;

		protected override void OnLoad(EventArgs e)
		{
			// Fills the trading sites before base.OnLoad runs.
			PopulateTradingSites();
			base.OnLoad(e);
			if (DesignTimeHelper.IsInDesignMode)
				return;

			// Sets the button colours only at run time, after the design-mode check.
			btTRADE.BackColor = _initSendTradesColor;
			btWithdraw1.BackColor = _initWithdrawColor;
			btWithdraw2.BackColor = _initWithdrawColor;

		}

		private float FontSizeIncrease
		{
			get
			{
				return _fontSizeIncrease;
			}
			set
			{
				_fontSizeIncrease = value;
			}
		}

		private Snapshot[] Before = new Snapshot[2] { null, null };
		private Snapshot[] After = new Snapshot[2] { null, null };
		private int beforeROW = 0;
		private Snapshot[] Difference = new Snapshot[2] { null, null };
		private Snapshot FinalCombined = null;


		private double _balanceFudgeFactor = 0.985;

		List<SiteSettingsGeneric> sites = null;

		/// <summary>
		/// Shares one ArbSite per site ID and upper-cased symbol, so "btcusd" and "BTCUSD" share
		/// one. Each call adds one to UseCount, whether it creates the site or finds it, and each
		/// caller must balance it with StopSite. A blank symbol returns null without counting. An
		/// exception is logged, shown to the user and also returns null.
		/// </summary>
		private ArbSite GetSite(string siteID, string symbol)
		{
			if (string.IsNullOrWhiteSpace(symbol))
				return null;

			try
			{
				symbol = symbol.ToUpper();
				ArbSite site = StartedSites.FirstOrDefault(X => X.SiteID == siteID && X.Symbol == symbol);
				if (site == null)
				{
					site = new ArbSite(siteID, symbol);
					StartedSites.Add(site);
				}
				site.UseCount++;
				return site;
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex);
				return null;
			}
		}

		private void StopSite(string siteID, string symbol)
		{
			if (string.IsNullOrWhiteSpace(symbol))
				return;

			try
			{
				symbol = symbol.ToUpper();
				ArbSite site = StartedSites.FirstOrDefault(X => X.SiteID == siteID && X.Symbol == symbol);
				if (site == null)
					return;

				// With two pairs on the same site and symbol, UseCount goes from 2 to 1 and the
				// site keeps running. Only the last StopSite stops it and removes it from
				// StartedSites. An unknown site or blank symbol changes nothing.
				site.UseCount--;
				if (site.UseCount == 0)
				{
					site.Stop(false);
					StartedSites.Remove(site);
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}

		/// <summary>
		/// Holds pending trade commands and is public to callers outside the window.
		/// </summary>
		public MTTradeCommandList PendingCommands = new MTTradeCommandList();
		bool PendingCommandFailed = false;

		string lastSentCommand = null;
		string lastSentClientOrderID = null;
		double TriggerPercentage = 999999;
		FIFOQueue MovingAverage = new FIFOQueue(2);
		bool IsTriggerOn = false;
		string TriggerSite1Action = "";
		string TriggerSite2Action = "";

		MTDragDropManager DDManager = null;
		private int gridCBCol = 0;
		private int gridTextCol = 1;
		bool IgnoreCMBChange = true;

		/// <summary>
		/// Only GetSite adds to this list and only StopSite removes from it, under their use
		/// counts.
		/// </summary>
		List<ArbSite> StartedSites = new List<ArbSite>();
		/// <summary>
		/// L2Delay_ValueChanged pushes the new delay to each pair in this list.
		/// </summary>
		List<ArbPair> StartedPairs = new List<ArbPair>();

		private TimeConverter TimeConvert = null;
		private int? TimeConvertIndex = null;
		private string PriceFormat = null;
		private string IntFormat = null;
		private string TimeFormat = null;

		private int numSitesPopulated = 0;
		private bool savedBalancesLoadNeeded = false;
		private Snapshot RecordedPairBalances = null;

	}
}
