using System;
using System.Collections.Generic;
using System.Linq;
using C1.Win.C1Ribbon;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR.Arbitrage
{
	public partial class ArbitrageWindow
	{
		/// <summary>
		/// One account row of the ribbon: the site it stands for, the account chosen for that site
		/// (its combo box) and the labels its currency balances are shown in. While an account is
		/// chosen, the trading manager keeps it started and its balance changes update the labels.
		/// </summary>
		public class AccountControls
		{
			private readonly ArbitrageWindow Parent;
			private readonly RibbonComboBox Combo;
			private readonly string ComboLabel;
			private MTTradeBalances _balances = null;

			/// <summary>The balance labels; the last two are the currency name and its total.</summary>
			public List<RibbonLabel> LabelCurrency { get; private set; }

			/// <summary>The site of the row, null while the row is free.</summary>
			public string SiteID { get; private set; }

			/// <summary>The symbol traded on the site.</summary>
			public string Symbol { get; private set; }

			public AccountControls(ArbitrageWindow parent, RibbonComboBox combo, RibbonLabel[] labels)
			{
				Parent = parent;
				Combo = combo;
				ComboLabel = combo.Label;
				LabelCurrency = new List<RibbonLabel>(labels ?? new RibbonLabel[0]);
				Combo.SelectedIndexChanged += Combo_SelectedIndexChanged;
			}

			/// <summary>Binds the row to a site (its accounts fill the combo, accountKey chosen when given), or frees it for null.</summary>
			public void SetSite(SiteSettingsGeneric site, string accountKey, bool sync)
			{
				SiteID = site?.ID;
				Combo.Label = site == null ? ComboLabel : site.IDDisplay;
				if (site == null)
				{
					Combo.Items.Clear();
					Rehook();
					return;
				}
				Parent.PopulateAccounts(Combo, site.ID, accountKey, sync);
			}

			public void SetSymbol(string systemSymbol)
			{
				Symbol = systemSymbol;
				Combo.ToolTip = string.IsNullOrWhiteSpace(systemSymbol) ? null : systemSymbol;
			}

			/// <summary>The account chosen for the row's site; null while the row is free or has none.</summary>
			public TradeAccount GetTradeAccount()
			{
				if (SiteID == null) return null;
				return Combo.SelectedItem?.Tag as TradeAccount;
			}

			/// <summary>Stops following the account's balances (when the window closes).</summary>
			public void Disconnect()
			{
				Combo.SelectedIndexChanged -= Combo_SelectedIndexChanged;
				if (_balances != null) _balances.ItemsChanged -= Parent._currentBalances_ItemsChanged;
				_balances = null;
			}

			private void Combo_SelectedIndexChanged(object sender, EventArgs e)
			{
				Rehook();
			}

			/// <summary>Follows the balances of the account now chosen and shows them.</summary>
			private void Rehook()
			{
				if (_balances != null) _balances.ItemsChanged -= Parent._currentBalances_ItemsChanged;
				_balances = null;
				TradeAccount ta = GetTradeAccount();
				if (ta != null && MTTradeManager.Current != null)
				{
					MTTradeManager.Current.TradeAccountStart(ta.AccountKey);
					_balances = MTTradeManager.Current.GetBalances(ta.AccountKey);
					if (_balances != null) _balances.ItemsChanged += Parent._currentBalances_ItemsChanged;
				}
				if (Parent.DelayedActionBalances != null) Parent.DelayedActionBalances.ActionDelayedRestart(Parent.UpdateCurrencies, false);
			}
		}
	}
}
