using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// "Paintbar Manager": the paintbars the user may see (Indicator.AvailablePaintbars without the
	/// hidden ones), kept current through the list's ItemsChanged. New, Edit (or a double click),
	/// Copy and Delete act on the selected paintbar through MTSettings.ShowPaintbarEditor and
	/// App.DeletePaintbarDefinition. One instance at a time: it is MTSettings.CurrentPaintbarList
	/// while open and releases the start-once gate of MTSettings.ShowPaintbarList when created.
	/// </summary>
	public class PaintbarListWindow : MTContentWindow
	{
		private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.LeftToRight };
		private readonly Button btnNew = new Button { Text = "New" };
		private readonly Button btnEdit = new Button { Text = "Edit" };
		private readonly Button btnCopy = new Button { Text = "Copy" };
		private readonly Button btnDelete = new Button { Text = "Delete" };

		/// <summary>The colour set of the chart that opened the list; editors opened from here use it.</summary>
		public string ParentChartColorSetID { get; set; } = "DEFAULT";

		public PaintbarListWindow() : this((MTLayoutBase)null) { }

		public PaintbarListWindow(MTLayoutBase _layout) : base(_layout)
		{
			Text = "Paintbar Manager";
			list.Columns.Add("Name", 220);
			list.Columns.Add("ID", 160);
			list.Columns.Add("Description", 300);
			list.DoubleClick += (s, e) => EditSelected(false);
			list.SelectedIndexChanged += (s, e) => UpdateButtons();
			btnNew.Click += (s, e) => MTSettings.ShowPaintbarEditor(null, false, ParentChartColorSetID).LogExceptions("PaintbarListWindow.New");
			btnEdit.Click += (s, e) => EditSelected(false);
			btnCopy.Click += (s, e) => EditSelected(true);
			btnDelete.Click += (s, e) => DeleteSelected();
			buttons.Controls.AddRange(new Control[] { btnNew, btnEdit, btnCopy, btnDelete });
			Controls.Add(list);
			Controls.Add(buttons);
			list.BringToFront();

			MTSettings.CurrentPaintbarList = this;
			System.Threading.Interlocked.Exchange(ref MTSettings.CurrentPaintbarEditorStarting, 0);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Indicator.AvailablePaintbars.ItemsChanged += AvailablePaintbars_ItemsChanged;
			FillList();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Indicator.AvailablePaintbars.ItemsChanged -= AvailablePaintbars_ItemsChanged;
			if (MTSettings.CurrentPaintbarList == this)
				MTSettings.CurrentPaintbarList = null;
			base.OnFormClosed(e);
		}

		private void AvailablePaintbars_ItemsChanged(object sender, ValueChangedEventArgs<string> e)
		{
			UIPost(a => FillList(), null);
		}

		private string SelectedID => list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag as string : null;

		private void FillList()
		{
			if (IsDisposed) return;
			string selected = SelectedID;
			list.BeginUpdate();
			try
			{
				list.Items.Clear();
				foreach (PaintbarFileHeader pb in Indicator.AvailablePaintbars.Where(X => X != null && !X.DoNotShow).OrderBy(X => X.Name ?? X.ID))
				{
					var item = new ListViewItem(new[] { pb.Name ?? pb.ID, pb.ID, pb.Description ?? "" }) { Tag = pb.ID };
					list.Items.Add(item);
					if (pb.ID == selected) item.Selected = true;
				}
			}
			finally
			{
				list.EndUpdate();
			}
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			string id = SelectedID;
			btnEdit.Enabled = btnCopy.Enabled = id != null;
			// global paintbars are deleted by core developers only (App.DeletePaintbarDefinition)
			btnDelete.Enabled = id != null && (MTSettings.IsCoreDeveloper || !id.Contains(MTSettings.PaintbarGlobalIDPrefixes));
		}

		private void EditSelected(bool copy)
		{
			string id = SelectedID;
			if (id == null) return;
			MTSettings.ShowPaintbarEditor(id, copy, ParentChartColorSetID).LogExceptions("PaintbarListWindow.Edit");
		}

		private void DeleteSelected()
		{
			string id = SelectedID;
			if (id == null) return;
			if (MessageBox.Show(this, $"Delete the paintbar '{list.SelectedItems[0].Text}'?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			App.DeletePaintbarDefinition(id);
		}
	}
}
