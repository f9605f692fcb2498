using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.C1Preview;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The hotkeys and saved orders (MTSettings.Hotkeys): listed with their keys and windows;
	/// New and Edit open the hotkey editor (which saves into MTSettings.Hotkeys itself), Delete
	/// removes one, the check box switches one on or off. Also printable.
	/// </summary>
	public class SettingsTradingHotkeys : SettingsPageBase
	{
		private readonly ListView lvKeys = new ListView() { View = View.Details, FullRowSelect = true, CheckBoxes = true, HideSelection = false };
		private readonly Button btNew = new Button() { Text = "New" };
		private readonly Button btEdit = new Button() { Text = "Edit" };
		private readonly Button btDelete = new Button() { Text = "Delete" };
		private readonly Button btPrint = new Button() { Text = "Print" };
		private bool Loading = false;
		private bool DoubleClicking = false;   // between a double click's press and release
		private MTHotkeys Hotkeys;

		public SettingsTradingHotkeys()
		{
			Text = "Trading - Hotkeys";
			lvKeys.Columns.Add("Hotkey", 220);
			lvKeys.Columns.Add("Keys", 120);
			lvKeys.Columns.Add("Windows", 140);
			lvKeys.Columns.Add("Saved order", 80);
			// Docked, so the page never outgrows the place the window gives it: under Mono a page
			// scrolled to its first control before it is shown waits for an expose that never comes.
			lvKeys.Dock = DockStyle.Fill;
			lvKeys.ItemChecked += LvKeys_ItemChecked;
			lvKeys.MouseDown += (s, e) => DoubleClicking = e.Clicks > 1;
			lvKeys.MouseUp += (s, e) => DoubleClicking = false;
			lvKeys.DoubleClick += (s, e) => EditSelected();
			var buttons = new Panel() { Dock = DockStyle.Bottom, Height = 35 };
			int x = 10;
			foreach (var b in new[] { btNew, btEdit, btDelete, btPrint })
			{
				b.SetBounds(x, 5, 75, 25);
				buttons.Controls.Add(b);
				x += 81;
			}
			btNew.Click += (s, e) => EditHotkey(new MTHotkeyRec(Guid.NewGuid().ToString("N"), "New Hotkey", new Newtonsoft.Json.Linq.JObject()));
			btEdit.Click += (s, e) => EditSelected();
			btDelete.Click += BtDelete_Click;
			btPrint.Click += (s, e) => MTSettings.ShowPrintPreview(this);
			Controls.Add(lvKeys);
			Controls.Add(buttons);

			Hotkeys = MTSettings.Hotkeys;
			if (Hotkeys != null) Hotkeys.ItemsChanged += Hotkeys_ItemsChanged;
			FillList();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (Hotkeys != null) Hotkeys.ItemsChanged -= Hotkeys_ItemsChanged;
			base.OnFormClosed(e);
		}

		private void Hotkeys_ItemsChanged(object sender, EventArgs e)
		{
			if (IsDisposed) return;
			if (InvokeRequired) BeginInvoke(new Action(FillList));
			else FillList();
		}

		private void FillList()
		{
			if (IsDisposed) return;
			Loading = true;
			try
			{
				lvKeys.Items.Clear();
				if (Hotkeys == null) return;
				lock (Hotkeys.Lock)
				{
					foreach (var rec in Hotkeys.Items.Where(X => X.UniqueID != MTHotkeyRec.GLOBALVARS_ID).OrderBy(X => X.ShortDesc))
					{
						var item = new ListViewItem(rec.ShortDesc ?? rec.UniqueID) { Tag = rec.UniqueID, Checked = rec.Enabled };
						item.SubItems.Add(string.Join(", ", rec.GetKeyTexts()));
						item.SubItems.Add(rec.ActiveWinType.ToString());
						item.SubItems.Add(rec.IsSavedOrder ? "yes" : "");
						lvKeys.Items.Add(item);
					}
				}
			}
			finally { Loading = false; }
		}

		/// <summary>
		/// Switching a hotkey on or off is stored at once, as the editor stores its edits.
		/// </summary>
		private void LvKeys_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (Loading || Hotkeys == null) return;
			if (DoubleClicking)
			{
				// a double click opens the editor: the box the list flips on it is put back
				Loading = true;
				e.Item.Checked = !e.Item.Checked;
				Loading = false;
				return;
			}
			var rec = Hotkeys.GetItem(e.Item.Tag as string);
			if (rec == null || rec.Enabled == e.Item.Checked) return;
			var copy = rec.Copy();
			copy.Enabled = e.Item.Checked;
			Hotkeys.AddItem(copy, true);
			Hotkeys.RecalcActiveKeys();
			MTSettings.SaveAsync();
		}

		private void EditSelected()
		{
			if (lvKeys.SelectedItems.Count == 0 || Hotkeys == null) return;
			var rec = Hotkeys.GetItem(lvKeys.SelectedItems[0].Tag as string);
			if (rec != null) EditHotkey(rec.Copy());
		}

		private void EditHotkey(MTHotkeyRec rec)
		{
			if (Hotkeys == null) return;
			Form owner = (Form)TopLevelControl ?? this;
			HotkeyEditor.CreateInThread(Hotkeys, rec, Hotkeys.GlobalVars, null, true, owner);
		}

		private void BtDelete_Click(object sender, EventArgs e)
		{
			if (lvKeys.SelectedItems.Count == 0 || Hotkeys == null) return;
			var item = lvKeys.SelectedItems[0];
			if (MessageBox.Show(this, $"Delete the hotkey \"{item.Text}\"?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			Hotkeys.Remove(item.Tag as string);
			Hotkeys.RecalcActiveKeys();
			MTSettings.SaveAsync();
		}

		/// <summary>
		/// The hotkey list as a table for the print preview.
		/// </summary>
		public bool RenderPrintPreview(C1PrintDocument doc, ProgressWindow progressWin, CancellationToken cancelToken)
		{
			if (Hotkeys == null) return false;
			var list = Hotkeys.Items.Where(X => X.UniqueID != MTHotkeyRec.GLOBALVARS_ID).OrderBy(X => X.ShortDesc).ToList();
			var title = new RenderText("Hotkeys");
			title.Style.Font = new Font(doc.DefaultFont.FontFamily, 14f, FontStyle.Bold);
			doc.Body.Children.Add(title);
			var table = new RenderTable(list.Count + 1, 4);
			string[] heads = { "Hotkey", "Keys", "Windows", "Enabled" };
			for (int c = 0; c < 4; c++) { table.Cells[0, c].Text = heads[c]; table.Cells[0, c].Style.Font = new Font(doc.DefaultFont, FontStyle.Bold); }
			for (int r = 0; r < list.Count; r++)
			{
				if (cancelToken.IsCancellationRequested) return false;
				table.Cells[r + 1, 0].Text = list[r].ShortDesc ?? list[r].UniqueID;
				table.Cells[r + 1, 1].Text = string.Join(", ", list[r].GetKeyTexts());
				table.Cells[r + 1, 2].Text = list[r].ActiveWinType.ToString();
				table.Cells[r + 1, 3].Text = list[r].Enabled ? "yes" : "no";
			}
			doc.Body.Children.Add(table);
			doc.Generate();
			return true;
		}

		public override void SelectValue(object value)
		{
			foreach (ListViewItem item in lvKeys.Items) item.Selected = Equals(item.Tag, value as string);
		}
	}
}
