/*
 * Edits a working copy of one stored alert at a time, held in Editing. LoadEditing fills the
 * controls under the Loading guard so the change handlers stay quiet. A new category refills the
 * symbol and type choices. A new type may convert the alert to another class and swaps the type
 * panel. ApplyEditing checks the inputs, writes the panel's values and then the notification
 * settings into Editing, stores it in MTSettings.Alerts, saves, and continues on a fresh copy.
 * Changes to the alert collection refill the list. In paintbar dialog mode the passed alert is
 * edited in place and nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
	/// <summary>
	/// The alert editor: the list of the user's alerts on the left; on the right what the selected
	/// alert watches (category, symbols, type), the panel of its type (AlertEditBase) and how it
	/// notifies. Apply stores the alert in MTSettings.Alerts, which starts or restarts it.
	/// Opened once (MTSettings.ShowAlertEditor); built with a paintbar alert it is a dialog that
	/// edits only that alert's notification.
	/// </summary>
	public class AlertEditor : MTManagedWindow
	{
		/// <summary>
		/// The order here is the item order of cbCategory; a category not listed loads as "Single
		/// symbol".
		/// </summary>
		private static readonly KeyValuePair<string, MTAlertCategory>[] Categories =
		{
			new KeyValuePair<string, MTAlertCategory>("Single symbol", MTAlertCategory.SingleSymbol),
			new KeyValuePair<string, MTAlertCategory>("Several symbols", MTAlertCategory.MultiSymbol),
			new KeyValuePair<string, MTAlertCategory>("Portfolio", MTAlertCategory.Portfolio),
			new KeyValuePair<string, MTAlertCategory>("All symbols", MTAlertCategory.Global),
			new KeyValuePair<string, MTAlertCategory>("Trade fills", MTAlertCategory.TradeFills),
		};

		/// <summary>
		/// Read by InitializeComponent for the size and for which controls are added, so the
		/// paintbar constructor sets it first.
		/// </summary>
		private readonly bool PaintbarDialog = false;
		/// <summary>
		/// A copy of a stored alert, or a new alert not yet stored; in dialog mode it is the passed
		/// instance itself.
		/// </summary>
		private MTAlertBase Editing = null;
		/// <summary>
		/// Kept while the selected type uses the same panel class, and replaced otherwise.
		/// </summary>
		private AlertEditBase TypePanel = null;
		/// <summary>
		/// True while code fills the controls; the category and type handlers return early so
		/// loading does not convert or reset the alert.
		/// </summary>
		private bool Loading = false;

		private readonly ListView lvAlerts = new ListView() { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		private readonly Button btNew = new Button() { Text = "New" };
		private readonly Button btDelete = new Button() { Text = "Delete" };
		private readonly Panel panRight = new Panel() { AutoScroll = true };
		private readonly ComboBox cbCategory = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly ComboBox cbSymbols = new ComboBox();
		private readonly ComboBox cbType = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly Panel panType = new Panel() { BorderStyle = BorderStyle.FixedSingle };
		private readonly CheckBox cbEnabled = new CheckBox() { Text = "Enabled" };
		private readonly CheckBox cbPopup = new CheckBox() { Text = "Popup window" };
		private readonly CheckBox cbFlash = new CheckBox() { Text = "Flash window" };
		private readonly CheckBox cbLog = new CheckBox() { Text = "Write to alert log" };
		private readonly CheckBox cbSound = new CheckBox() { Text = "Play sound" };
		private readonly CheckBox cbSpeech = new CheckBox() { Text = "Speak" };
		private readonly CheckBox cbShare = new CheckBox() { Text = "Email to:" };
		private readonly TextBox txtShareTo = new TextBox();
		private readonly TextBox txtNote = new TextBox();
		/// <summary>
		/// Auto-clear time in seconds, from 0 up to one day.
		/// </summary>
		private readonly NumericUpDown numAutoClear = new NumericUpDown() { Maximum = 86400, Minimum = 0 };
		private readonly Button btApply = new Button() { Text = "Apply" };
		private readonly Button btOK = new Button() { Text = "OK" };
		private readonly Button btClose = new Button() { Text = "Close" };
		private readonly Label lblStatus = new Label() { AutoSize = false, ForeColor = Color.DarkRed };

		public AlertEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A dialog for one paintbar or scan alert: only its notification is edited, in place.
		/// </summary>
		public AlertEditor(MTAlertPaintbar alert)
		{
			// Set before InitializeComponent, which reads it for the layout.
			PaintbarDialog = true;
			InitializeComponent();
			Editing = alert;
			LoadEditing();
		}

		/// <summary>
		/// In dialog mode the list, New, Delete, Apply and the category, symbol and type rows are
		/// not added. The right panel starts at x 0, and the category and type handlers are not
		/// attached.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			Text = "Alert Editor";
			Name = "AlertEditor";
			ClientSize = PaintbarDialog ? new Size(470, 330) : new Size(900, 560);
			StartPosition = FormStartPosition.CenterScreen;

			lvAlerts.Columns.Add("On", 35);
			lvAlerts.Columns.Add("Symbol", 80);
			lvAlerts.Columns.Add("Alert", 300);
			lvAlerts.SetBounds(6, 6, 420, ClientSize.Height - 46);
			lvAlerts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			lvAlerts.SelectedIndexChanged += LvAlerts_SelectedIndexChanged;
			btNew.SetBounds(6, ClientSize.Height - 34, 75, 26);
			btDelete.SetBounds(86, ClientSize.Height - 34, 75, 26);
			btNew.Anchor = btDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btNew.Click += (s, e) => NewAlert(null);
			btDelete.Click += BtDelete_Click;

			int left = PaintbarDialog ? 0 : 432;
			panRight.SetBounds(left, 0, ClientSize.Width - left, ClientSize.Height - 40);
			panRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			int y = 6;
			if (!PaintbarDialog)
			{
				foreach (var c in Categories) cbCategory.Items.Add(c.Key);
				AddRow("Watch:", cbCategory, ref y);
				AddRow("Symbols:", cbSymbols, ref y);
				AddRow("Alert type:", cbType, ref y);
				panType.SetBounds(6, y, 450, 150);
				panRight.Controls.Add(panType);
				y += 156;
				cbCategory.SelectedIndexChanged += CbCategory_SelectedIndexChanged;
				cbType.SelectedIndexChanged += CbType_SelectedIndexChanged;
			}
			cbEnabled.SetBounds(10, y, 120, 20); panRight.Controls.Add(cbEnabled);
			cbPopup.SetBounds(140, y, 140, 20); panRight.Controls.Add(cbPopup);
			cbFlash.SetBounds(290, y, 140, 20); panRight.Controls.Add(cbFlash); y += 24;
			cbLog.SetBounds(10, y, 130, 20); panRight.Controls.Add(cbLog);
			cbSound.SetBounds(140, y, 140, 20); panRight.Controls.Add(cbSound);
			cbSpeech.SetBounds(290, y, 140, 20); panRight.Controls.Add(cbSpeech); y += 26;
			cbShare.SetBounds(10, y, 90, 20); panRight.Controls.Add(cbShare);
			txtShareTo.SetBounds(106, y, 340, 21); panRight.Controls.Add(txtShareTo); y += 28;
			AddRow("Clear after seconds (0 = never):", numAutoClear, ref y);
			txtNote.Multiline = true;
			AddRow("Note:", txtNote, ref y, 50);
			lblStatus.SetBounds(10, y, 440, 36); panRight.Controls.Add(lblStatus);

			btApply.SetBounds(ClientSize.Width - 250, ClientSize.Height - 34, 75, 26);
			btOK.SetBounds(ClientSize.Width - 168, ClientSize.Height - 34, 75, 26);
			btClose.SetBounds(ClientSize.Width - 86, ClientSize.Height - 34, 75, 26);
			btApply.Anchor = btOK.Anchor = btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btApply.Click += (s, e) => ApplyEditing();
			btOK.Click += (s, e) => { if (ApplyEditing()) { DialogResult = DialogResult.OK; Close(); } };
			btClose.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

			if (!PaintbarDialog)
			{
				Controls.Add(lvAlerts); Controls.Add(btNew); Controls.Add(btDelete);
				Controls.Add(btApply);
			}
			Controls.Add(panRight); Controls.Add(btOK); Controls.Add(btClose);
			AcceptButton = btOK; CancelButton = btClose;
			ResumeLayout(false);
		}

		private void AddRow(string label, Control ctl, ref int y, int height = 21)
		{
			var lbl = new Label() { Text = label, AutoSize = false, TextAlign = ContentAlignment.MiddleRight };
			// The label stays one row high even for the taller note box, so it lines up with the
			// box's top.
			lbl.SetBounds(6, y, 180, height > 21 ? 21 : height);
			ctl.SetBounds(190, y, 256, height);
			panRight.Controls.Add(lbl); panRight.Controls.Add(ctl);
			y += height + 6;
		}

		/// <summary>Return in a drop-down list is the list's (it picks the entry); elsewhere it presses OK.</summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Walks down through nested containers, such as panRight, to the control that really
			// has focus.
			Control focused = ActiveControl;
			while (focused is ContainerControl inner && inner.ActiveControl != null) focused = inner.ActiveControl;
			// Returning false leaves Return to the combo box instead of triggering the accept
			// button.
			if (keyData == Keys.Return && focused is ComboBox) return false;
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Starts the editor on its own thread; it shows initialAlertID ("NEW" or null with a
		/// symbol starts a new alert for that symbol).
		/// </summary>
		public static bool CreateInThread(string initialAlertID, string initialSymbol)
		{
			// The layout object carries the initial ID and symbol to the new window, where OnLoad
			// reads them back as PassedParamObj.
			var layout = new MTLayoutAlertEditor() { InitialAlertID = initialAlertID, InitialSymbol = initialSymbol };
			bool started = CreateInThread(typeof(AlertEditor), null, false, true, layout);
			// Clears the starting marker, as OnLoad does once the window is up, so it does not
			// stay set when no window was created.
			if (!started) Interlocked.Exchange(ref MTSettings.CurrentAlertEditorStarting, 0);
			return started;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// A paintbar dialog neither registers as the editor nor follows the alert collection.
			if (PaintbarDialog) return;

			MTSettings.CurrentAlertEditor = this;
			Interlocked.Exchange(ref MTSettings.CurrentAlertEditorStarting, 0);

			var alerts = MTSettings.Alerts;
			// Without an alert collection only the message is shown: New, Apply and OK are
			// disabled and no alert is loaded.
			if (alerts == null)
			{
				lblStatus.Text = "Alerts are available once you are signed in.";
				btNew.Enabled = btApply.Enabled = btOK.Enabled = false;
				return;
			}
			// Removed again in OnFormClosed.
			alerts.Items.ValueChanged += Items_ValueChanged;
			FillList();

			var layout = PassedParamObj as MTLayoutAlertEditor;
			LoadAlert(layout?.InitialAlertID, layout?.InitialSymbol);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (!PaintbarDialog)
			{
				var alerts = MTSettings.Alerts;
				if (alerts != null) alerts.Items.ValueChanged -= Items_ValueChanged;
				// Cleared only when it still refers to this window.
				if (MTSettings.CurrentAlertEditor == this) MTSettings.CurrentAlertEditor = null;
			}
			base.OnFormClosed(e);
		}

		private void Items_ValueChanged(object sender, ValueChangedEventArgs<string> e)
		{
			// The list is rebuilt through UIPost rather than inside the collection's event.
			UIPost((a) => FillList(), null);
		}

		private void FillList()
		{
			var alerts = MTSettings.Alerts;
			if (alerts == null || IsDisposed) return;

			// The selection is kept by ID. Reselecting the edited alert's item triggers
			// LvAlerts_SelectedIndexChanged, which returns because the ID matches Editing.
			string selectedID = Editing?.ID;
			lvAlerts.BeginUpdate();
			lvAlerts.Items.Clear();
			// Works on a snapshot, sorted by symbols and then by ID.
			foreach (var a in alerts.ToList().OrderBy(X => X.GetSymbols()).ThenBy(X => X.ID))
			{
				var item = new ListViewItem(a.Enabled ? "on" : "off") { Tag = a.ID };
				item.SubItems.Add(a.AlertCategory == MTAlertCategory.Global ? "GLOBAL" : a.GetSymbols());
				item.SubItems.Add(a.GetDesc());
				lvAlerts.Items.Add(item);
				if (a.ID == selectedID) item.Selected = true;
			}
			lvAlerts.EndUpdate();
		}

		/// <summary>
		/// Shows an alert by ID, or starts a new one ("NEW" or no ID) for the symbol.
		/// </summary>
		public void LoadAlert(string alertID, string symbol)
		{
			var alerts = MTSettings.Alerts;
			if (alerts == null) return;

			// An empty ID or "NEW" looks nothing up. The cases below try, in order: a stored
			// alert, a new alert (for "NEW" or a given symbol), the first listed alert, and
			// finally a new alert.
			MTAlertBase alert = string.IsNullOrWhiteSpace(alertID) || alertID == "NEW" ? null : alerts[alertID];
			if (alert != null)
			{
				// Works on a copy, so the stored alert changes only through Apply.
				Editing = alert.Copy();
				LoadEditing();
				foreach (ListViewItem item in lvAlerts.Items) item.Selected = (string)item.Tag == alert.ID;
			}
			else if (alertID == "NEW" || !string.IsNullOrWhiteSpace(symbol))
				NewAlert(symbol);
			else if (lvAlerts.Items.Count > 0)
				lvAlerts.Items[0].Selected = true;
			else
				NewAlert(null);
		}

		private void NewAlert(string symbol)
		{
			// New alerts start as single-symbol PriceUpDown alerts with a popup, then take the
			// collection's defaults. The symbol is trimmed and upper-cased.
			var alert = MTAlerts.NewAlert(MTAlertCategory.SingleSymbol);
			alert.AlertType = MTAlertType.PriceUpDown;
			alert.Notify_PopupWindow = true;
			MTSettings.Alerts?.SetAlertDefaults(alert);
			if (!string.IsNullOrWhiteSpace(symbol)) alert.SetSymbols(symbol.Trim().ToUpperInvariant());
			Editing = alert;
			// No list item is selected while an unstored alert is shown; the list handler ignores
			// an empty selection.
			foreach (ListViewItem item in lvAlerts.SelectedItems) item.Selected = false;
			LoadEditing();
		}

		private void LvAlerts_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lvAlerts.SelectedItems.Count == 0) return;
			string id = (string)lvAlerts.SelectedItems[0].Tag;
			// Selecting the alert already being edited keeps its unapplied changes.
			if (Editing != null && Editing.ID == id) return;
			var alert = MTSettings.Alerts?[id];
			if (alert == null) return;
			Editing = alert.Copy();
			LoadEditing();
		}

		private void LoadEditing()
		{
			if (Editing == null) return;
			// The finally block resets the guard even if loading throws.
			Loading = true;
			try
			{
				lblStatus.Text = "";
				if (!PaintbarDialog)
				{
					int c = Array.FindIndex(Categories, X => X.Value == Editing.AlertCategory);
					cbCategory.SelectedIndex = c < 0 ? 0 : c;
					FillSymbolChoices();
					cbSymbols.Text = Editing.GetSymbols() ?? "";
					FillTypes();
					ShowTypePanel(false);
				}
				cbEnabled.Checked = Editing.Enabled;
				cbPopup.Checked = Editing.Notify_PopupWindow;
				cbFlash.Checked = Editing.Notify_FlashWindow;
				// The log box is the inverse of Notify_OmitLog.
				cbLog.Checked = !Editing.Notify_OmitLog;
				cbSound.Checked = Editing.Notify_AudioCust;
				cbSpeech.Checked = Editing.Notify_Speech;
				cbShare.Checked = Editing.Notify_Share;
				txtShareTo.Text = Editing.AlertShare?.AddressTO ?? "";
				// Clamped to the box's range: 100,000 seconds shows as 86,400, and negative values
				// show as 0.
				numAutoClear.Value = (decimal)Math.Min((double)numAutoClear.Maximum, Math.Max(0, Editing.NotifyAutoClearSeconds));
				txtNote.Text = Editing.Note ?? "";
			}
			finally
			{
				Loading = false;
			}
		}

		/// <summary>
		/// With no category selected, SingleSymbol is used.
		/// </summary>
		private MTAlertCategory UICategory => cbCategory.SelectedIndex < 0 ? MTAlertCategory.SingleSymbol : Categories[cbCategory.SelectedIndex].Value;

		private void FillSymbolChoices()
		{
			cbSymbols.Items.Clear();
			// Only portfolios and trade fills offer choices; other categories take free text, and
			// the Global category disables the box.
			switch (UICategory)
			{
				case MTAlertCategory.Portfolio:
					if (MTSettings.Portfolios != null)
						foreach (var p in MTSettings.Portfolios.Values) cbSymbols.Items.Add(p.PortID);
					break;
				case MTAlertCategory.TradeFills:
					// "GLOBAL" comes first, then every account key of every trade site.
					cbSymbols.Items.Add("GLOBAL");
					if (MTSettings.TradeSites != null)
						foreach (var site in MTSettings.TradeSites.Values)
							foreach (var acct in site.Accounts) cbSymbols.Items.Add(acct.AccountKey);
					break;
			}
			cbSymbols.Enabled = UICategory != MTAlertCategory.Global;
		}

		private void FillTypes()
		{
			cbType.Items.Clear();
			// A type matches if it equals the alert's type or shares its master type. With no
			// match the first type is selected, and with no types nothing is.
			var types = MTAlerts.GetTypes(UICategory) ?? new List<MTAlertType>();
			foreach (var t in types) cbType.Items.Add(new TypeItem(t));
			var master = MTAlertBase.GetAlertMasterType(Editing.AlertType);
			int i = types.FindIndex(X => X == master || X == Editing.AlertType || MTAlertBase.GetAlertMasterType(X) == master);
			cbType.SelectedIndex = i < 0 ? (types.Count > 0 ? 0 : -1) : i;
		}

		private class TypeItem
		{
			public readonly MTAlertType Type;
			public TypeItem(MTAlertType type) { Type = type; }
			/// <summary>
			/// The combo shows the type's enum string.
			/// </summary>
			public override string ToString() => Type.GetEnumString();
		}

		private void CbCategory_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The refill runs under Loading, so selecting the first type does not fire the type
			// handler partway through; that handler is called once at the end.
			if (Loading || Editing == null) return;
			Loading = true;
			try
			{
				FillSymbolChoices();
				FillTypes();
			}
			finally { Loading = false; }
			CbType_SelectedIndexChanged(sender, e);
		}

		/// <summary>
		/// A new type loads its panel; the alert keeps what the panels share.
		/// </summary>
		private void CbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignored while loading, or when no type item is selected.
			if (Loading || Editing == null || !(cbType.SelectedItem is TypeItem ti)) return;
			var prevType = Editing.AlertType;
			// The class changes and defaults are applied only when the master type changes; within
			// one master type only the panel is reloaded.
			if (MTAlertBase.GetAlertMasterType(prevType) != MTAlertBase.GetAlertMasterType(ti.Type))
			{
				Editing = ConvertClass(Editing, ti.Type);
				// Set after the conversion so the new instance carries the chosen type;
				// SetAlertDefaults gets the previous type.
				Editing.AlertType = ti.Type;
				MTSettings.Alerts?.SetAlertDefaults(Editing, prevType);
			}
			ShowTypePanel(true);
		}

		/// <summary>
		/// The alert as an instance of the class its type keeps (MTAlerts.GetAlertClassType).
		/// </summary>
		private static MTAlertBase ConvertClass(MTAlertBase alert, MTAlertType newType)
		{
			Type cls = MTAlerts.GetAlertClassType(newType);
			// The alert is returned unchanged when it already has the right class.
			if (alert.GetType() == cls) return alert;
			var converted = (MTAlertBase)Activator.CreateInstance(cls);
			alert.CopyTo(converted);
			// The ID is copied explicitly so Apply replaces the stored entry of the same key
			// rather than adding one.
			converted.ID = alert.ID;
			return converted;
		}

		private void ShowTypePanel(bool typeUpdate)
		{
			// The panel class comes from the selected type, or from the alert's own type when
			// nothing is selected.
			Type panelType = MTAlertBase.GetAlertEditType(cbType.SelectedItem is TypeItem ti ? ti.Type : Editing.AlertType);
			if (TypePanel == null || TypePanel.GetType() != panelType)
			{
				// The old panel is removed and disposed before its replacement is added.
				panType.Controls.Clear();
				TypePanel?.Dispose();
				TypePanel = (AlertEditBase)Activator.CreateInstance(panelType);
				TypePanel.Location = new Point(0, 0);
				panType.Controls.Add(TypePanel);
			}
			TypePanel.LoadValues(Editing, typeUpdate);
		}

		/// <summary>
		/// Checks and stores the alert being edited. False (with the reason shown) when it
		/// cannot be stored.
		/// </summary>
		private bool ApplyEditing()
		{
			if (Editing == null) return false;
			lblStatus.Text = "";

			if (!PaintbarDialog)
			{
				var alerts = MTSettings.Alerts;
				if (alerts == null) return false;

				var category = UICategory;
				string symbols = cbSymbols.Text.Trim();
				// Only symbol categories are upper-cased; portfolio IDs and account keys keep
				// their case.
				if (category == MTAlertCategory.SingleSymbol || category == MTAlertCategory.MultiSymbol) symbols = symbols.ToUpperInvariant();
				// Every category except Global needs a symbol, portfolio or account.
				if (category != MTAlertCategory.Global && string.IsNullOrWhiteSpace(symbols))
				{
					lblStatus.Text = category == MTAlertCategory.Portfolio ? "Choose a portfolio for the alert." : category == MTAlertCategory.TradeFills ? "Choose a trade account for the alert." : "Enter a symbol for the alert.";
					return false;
				}
				// A single-symbol alert is rejected when the text parses to more than one symbol.
				if (category == MTAlertCategory.SingleSymbol && MTUtil.ParseSymbolsToArray(symbols).Length > 1)
				{
					lblStatus.Text = "A single symbol alert takes one symbol.";
					return false;
				}

				Editing.AlertCategory = category;
				Editing.SetSymbols(symbols);
				// The panel shows Editing (the type's class was set when the type was chosen), so
				// its values go straight into it.
				if (TypePanel != null && TypePanel.CurrentAlert == Editing) TypePanel.Apply();

				// Plan limit on active alerts: counted with this one when it is enabled and new or
				// was paused.
				var stored = alerts[Editing.ID];
				// An enabled alert that is new, or was stored disabled, counts toward the plan
				// limit. For example, with 4 enabled alerts the check asks for 5. If access is
				// refused, Editing keeps the category, symbols and panel values already written
				// but nothing is stored.
				if (cbEnabled.Checked && (stored == null || !stored.Enabled))
				{
					int active = alerts.ToList().Count(X => X.Enabled) + 1;
					if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.AccessAlert, active, 1)) return false;
				}
			}

			Editing.Enabled = cbEnabled.Checked;
			Editing.Notify_PopupWindow = cbPopup.Checked;
			Editing.Notify_FlashWindow = cbFlash.Checked;
			Editing.Notify_OmitLog = !cbLog.Checked;
			Editing.Notify_AudioCust = cbSound.Checked;
			Editing.Notify_Speech = cbSpeech.Checked;
			// Email sharing is on only when the box is checked and an address is given.
			Editing.Notify_Share = cbShare.Checked && !string.IsNullOrWhiteSpace(txtShareTo.Text);
			if (Editing.Notify_Share)
			{
				// An existing share is reused; otherwise a text share is created. The send account
				// defaults to the user's email when it is empty.
				var share = Editing.AlertShare ?? new ShareAction() { Flags = ShareFlags.Text };
				share.ShareType = ShareTypes.Email;
				share.AddressTO = txtShareTo.Text.Trim();
				if (string.IsNullOrWhiteSpace(share.SendAccount)) share.SendAccount = MTSettings.AppUserEmail;
				Editing.AlertShare = share;
			}
			Editing.NotifyAutoClearSeconds = (double)numAutoClear.Value;
			Editing.Note = string.IsNullOrWhiteSpace(txtNote.Text) ? null : txtNote.Text;

			// The dialog changes the passed alert in place and leaves storing it to its caller.
			if (PaintbarDialog) return true;

			// Stored under its ID, so an alert with the same ID is replaced.
			MTSettings.Alerts[Editing.ID] = Editing;
			// Further edits go to a copy, so the stored alert changes only on the next Apply.
			Editing = Editing.Copy();
			// The list and controls are refreshed from the new copy before the status is set,
			// since LoadEditing clears the status text.
			MTSettings.SaveAsync();
			FillList();
			LoadEditing();
			lblStatus.Text = "Saved.";
			return true;
		}

		private void BtDelete_Click(object sender, EventArgs e)
		{
			var alerts = MTSettings.Alerts;
			// Only stored alerts can be deleted; a new, unsaved alert is ignored.
			if (alerts == null || Editing == null || !alerts.ContainsKey(Editing.ID)) return;
			if (MessageBox.Show(this, "Delete this alert?\r\n" + Editing.GetDesc(), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

			alerts.Remove(Editing.ID);
			MTSettings.SaveAsync();
			// With Editing cleared FillList selects nothing. LoadAlert(null, null) then selects
			// the first listed alert, whose handler loads a copy, or starts a new alert when the
			// list is empty.
			Editing = null;
			FillList();
			LoadAlert(null, null);
		}
	}
}
