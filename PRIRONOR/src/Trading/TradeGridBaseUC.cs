/*
 * Provides the shared base for trading grids: filtering, refresh, account-change and sharing hooks
 * are left to subclasses, while the base implements order cancellation, forced layout repopulation
 * and text sharing. Cancelling runs in order through a trading-allowed check, an optional
 * confirmation dialog and an authentication prompt, and only then builds a CancelOrder for the
 * parent window's account. The parent comes from MTParent, cast to TradeWindowBase or
 * TradeAccountView depending on the member. Filter redirection is a counter that callers raise and
 * lower in pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;

using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using System.Threading;
using PRIRONOR.Config;
using C1.Win.C1Command;
using System.Drawing.Drawing2D;
using PRIRONOR.HelpProvider;

namespace PRIRONOR.Trading
{
	public abstract class TradeGridBaseUC : BaseQuoteGridUC, ITradeBaseUC, ISharableObject
	{
		public abstract bool HasSymbol(string searchSymbol);
		public abstract IEnumerable<MTSymbol> GetSymbols();
		public abstract void ApplyFilter(List<Row> filterRows = null);
		public abstract bool IsFiltered { get; }
		public abstract void FilterClear();
		public abstract void RefreshData(bool manualRefresh = true);
		public abstract bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount);
		public abstract void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount);

		/// <summary>
		/// Compared with the parent TradeAccountView's own timestamp; MinValue makes any parent
		/// timestamp newer, so the next forced load always reruns.
		/// </summary>
		DateTime LastPopulateEverythingNeeded = DateTime.MinValue;

		/// <summary>
		/// Starts at 1 because the constructor sets AllowFilterRedirect to true once.
		/// </summary>
		long _allowFilterRedirectCount = 0;

		public TradeGridBaseUC()
		{
			AllowFilterRedirect = true;
		}

		/// <summary>
		/// Reruns Parent_LayoutLoaded only when the parent is a TradeAccountView whose timestamp is
		/// newer than this grid's, then stamps UtcNow so repeated calls skip until the parent
		/// changes again.
		/// </summary>
		public virtual void ForceParentLayoutLoaded(object sender, EventArgs e) {
			if (MTParent is TradeAccountView && (MTParent as TradeAccountView).LastPopulateEverythingNeeded > LastPopulateEverythingNeeded) {
				Parent_LayoutLoaded(sender, e);
				LastPopulateEverythingNeeded = DateTime.UtcNow;
			}
		}

		public override void SetColorScheme(string colorSchemeID)
		{
			// A different scheme resets the timestamp so the next ForceParentLayoutLoaded
			// repopulates under the new colours.
			if (Grid.ColorSchemeID != colorSchemeID) LastPopulateEverythingNeeded = DateTime.MinValue;
			base.SetColorScheme(colorSchemeID);
		}

		/// <summary>
		/// Each true adds one and each false removes one, so nested disable/enable pairs balance;
		/// the value reads true only while the count is positive.
		/// </summary>
		public bool AllowFilterRedirect {
			get {
				return _allowFilterRedirectCount > 0;
			}
			set {
				if (value) Interlocked.Increment(ref _allowFilterRedirectCount);
				else Interlocked.Decrement(ref _allowFilterRedirectCount);
			}
		}

		public abstract void OnParentFormClosed();

		/// <summary>
		/// When true, cancelling targets GetLastOpenOrder instead of the selected orders and skips
		/// the confirmation dialog.
		/// </summary>
		public bool LastOpen = false;

		protected virtual List<MTTradeTransaction> GetSelectedCancelOrders() { return null; }

		protected virtual List<MTTradeTransaction> GetLastOpenOrder() { return null; }

		public void CancelSelected() {
			if (!TradeAccount.AllowTrading(TradeParent.Account, "Cancelling Orders")) return;
			List<MTTradeTransaction> openOrders = LastOpen ? GetLastOpenOrder()  : GetSelectedCancelOrders();
			if (openOrders == null) return;

			DialogResult showConfirmMsgDlg = DialogResult.Yes;
			bool AskMessage = false;
			// Confirmation is asked only for selected orders and only while TRADE_ConfirmSubmit is
			// on; ticking "Do not prompt again" turns that setting off.
			if (LastOpen) showConfirmMsgDlg = DialogResult.Yes;
			else if (MTSettings.TRADE_ConfirmSubmit) {
				AskMessage = true;
				showConfirmMsgDlg = TaskDialog.TaskDialog.ShowTaskDialogBox(this, string.Format("Cancel Orders - {0}", "ChartPattern Trader"), string.Format("Confirm canceling the selected order(s)", "ChartPattern Trader"), "Do you want to cancel the selected order(s)?", null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), null, null, eTaskDialogButtons.YesNo, eSysIcons.Question, eSysIcons.Information);
				if (TaskDialog.TaskDialog.VerificationChecked) MTSettings.TRADE_ConfirmSubmit = false;
			}
			if (showConfirmMsgDlg != DialogResult.Yes) return;
			// A true result ends this method and leaves the cancel to the _cancelSelected
			// callback; otherwise the cancel runs directly as authenticated.
			if (TradingAuthPrompt.ShowTradeAuth(this, TradeParent.Account, _cancelSelected, default(Point), ToolStripDropDownDirection.BelowLeft, AskMessage)) return;
			_cancelSelected(true);
		}

		private void _cancelSelected(bool Authenticated) { 
			try
			{
				if (!Authenticated) return;

				// The orders are fetched again here rather than passed in, so the callback path
				// uses whatever is selected when it runs.
				List<MTTradeTransaction> openOrders = LastOpen ? GetLastOpenOrder() : GetSelectedCancelOrders();
				if (openOrders == null) return;

				List<string> cancelID = (from MTTradeTransaction order in openOrders select order.OrderID).ToList();

				CancelOrder co = new CancelOrder(TradeParent.Account.AccountID, cancelID);

				IBaseStreamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(TradeParent.Account);
				if (tradeStreamer == null) return;

				// The command is recorded as pending only once a trade streamer exists, and before
				// it is sent.
				TradeParent.PendingCommands.Add(co);
				tradeStreamer.TradeSendCommand(co);
			}
			catch (ArgumentException exc)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc, null);
			}
			catch (Exception exc)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, exc, null);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MTShortcuts.Action DefaultMenuAction { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TradeWindowBase TradeParent { 
			get {
				return MTParent as TradeWindowBase;
			}
		}

		public virtual void SuspendUpdates() { }
		public virtual void ResumeUpdates() { }
		public virtual bool UpdatesSuspended { get {  return false; } }

		/// <summary>
		/// Whenever a parent window exists, its account key replaces any key the caller passed.
		/// </summary>
		protected override void SendToTradeTicket(Order newOrder, OrderUpdateType updateType, string targetAccountKey = null) {
			if (TradeParent != null)
				targetAccountKey = TradeParent.AccountKey;
			base.SendToTradeTicket(newOrder, updateType, targetAccountKey);
		}

		public bool IsClosed { get {
				// With no parent the grid reports itself open.
				if (MTParent == null) return false;
				return MTParent.IsClosed;
		} }

		public virtual ShareFlags SupportedSharing {
			get {
				return ShareFlags.Text | ShareFlags.TextDelimiter | ShareFlags.SelectedText | ShareFlags.TextHeaders;
			}
		}

		/// <summary>
		/// Sharing is text only here, so no image is produced.
		/// </summary>
		public Image GetShareImage(ShareAction shareParams) { return null; }

		public virtual string GetShareText(ShareAction shareParams) {
			// Copies either the selection or the whole grid, depending on the SelectedText flag.
			return Grid.CopyText(shareParams.TextDelimiter, shareParams.Flags.HasFlag(ShareFlags.SelectedText), shareParams.IsSetTextHeaders);
		}

		public virtual string ShareContentIdentifier => "";
		public virtual string ShareCaptionText => null;
		public abstract string ShareFileBaseName { get; }

	}
}
