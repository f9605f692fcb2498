using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// One choice of a tile popup: the text shown and the value handed on when it is picked.
	/// </summary>
	public class TilePopupItem
	{
		public string Text { get; }
		public object Value { get; }
		public Color BackColor { get; }
		public Color ForeColor { get; }

		public TilePopupItem(string text, object value, Color backColor, Color foreColor)
		{
			Text = text;
			Value = value;
			BackColor = backColor;
			ForeColor = foreColor;
		}

		public override string ToString() => Text;
	}

	/// <summary>
	/// A small list that drops down from a dashboard tile (or a backfill button): the user picks
	/// one entry, the popup closes and the entry's value goes to the action. It closes without a
	/// choice when it loses the focus or on Escape.
	/// </summary>
	public class TilePopupUC : Form
	{
		private readonly ListBox list = new ListBox();
		private readonly Action<object> onSelect;
		private bool picked = false;

		public string Kind { get; }

		protected TilePopupUC(string title, string kind, IEnumerable<TilePopupItem> items, Action<object> onSelect)
		{
			this.onSelect = onSelect;
			Kind = kind;
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			KeyPreview = true;
			list.Dock = DockStyle.Fill;
			list.IntegralHeight = false;
			foreach (TilePopupItem item in items) list.Items.Add(item);
			if (list.Items.Count > 0)
			{
				TilePopupItem first = (TilePopupItem)list.Items[0];
				if (first.BackColor != Color.Empty) list.BackColor = first.BackColor;
				if (first.ForeColor != Color.Empty) list.ForeColor = first.ForeColor;
			}
			list.Click += (s, e) => Pick();
			Controls.Add(list);
			ClientSize = new Size(260, Math.Min(400, Math.Max(3, list.Items.Count) * list.ItemHeight + 8));
			KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Escape) Close();
				else if (e.KeyCode == Keys.Enter) Pick();
			};
			Deactivate += (s, e) => { if (!picked) Close(); };
		}

		private void Pick()
		{
			if (!(list.SelectedItem is TilePopupItem item)) return;
			picked = true;
			Close();
			onSelect?.Invoke(item.Value);
		}

		/// <summary>
		/// Shows the popup at a screen point; null when there is nothing to choose.
		/// </summary>
		public static Form ShowTilePopup(Control owner, string title, Point screenLocation, string kind, List<TilePopupItem> items, Action<object> onSelect)
		{
			if (items == null || items.Count == 0) return null;
			var popup = new TilePopupUC(title, kind, items, onSelect);
			Rectangle wa = Screen.FromPoint(screenLocation).WorkingArea;
			popup.Location = new Point(Math.Max(wa.Left, Math.Min(screenLocation.X, wa.Right - popup.Width)), Math.Max(wa.Top, Math.Min(screenLocation.Y, wa.Bottom - popup.Height)));
			popup.Show(owner?.FindForm());
			return popup;
		}
	}
}
