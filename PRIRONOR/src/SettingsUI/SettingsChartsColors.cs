/*
 * Keeps working copies of the user's colour sets in Sets and lists them ahead of the program's
 * sets. The chosen set's colour fields are edited in a PropertyGrid through a view built by
 * reflection. Loading is raised while the page fills the list or the name box itself, so the
 * selection and text handlers do not react to those changes. Apply writes the edited fields into
 * the stored set objects in place, matched by NodeID. It then raises a change on each stored set,
 * marks removed ones as DELETED, and saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The chart colour sets: the user's own (MTSettings.UserChartColorSets), then the program's,
	/// which are shown read only. The chosen set's colours are edited in the grid; New, Copy and
	/// Delete make the user's sets. Apply stores the list, and the charts using a set take its colours.
	/// </summary>
	public class SettingsChartsColors : SettingsPageBase
	{
		private readonly ListBox lstSets = new ListBox() { IntegralHeight = false };
		private readonly Button btNew = new Button() { Text = "New" };
		private readonly Button btCopy = new Button() { Text = "Copy" };
		private readonly Button btDelete = new Button() { Text = "Delete" };
		private readonly TextBox txtName = new TextBox();
		private readonly PropertyGrid grid = new PropertyGrid() { ToolbarVisible = false, HelpVisible = false, PropertySort = PropertySort.Alphabetical };
		/// <summary>
		/// Filled from X.Copy() of each stored set. This is the list the page edits and Apply
		/// reads, and only its members count as the user's own, editable sets.
		/// </summary>
		private List<ChartColorSet> Sets = new List<ChartColorSet>();
		private ChartColorSet Shown = null;
		/// <summary>
		/// True while the page itself changes the list or the name box, so that ShowSet and
		/// TxtName_TextChanged return without acting.
		/// </summary>
		private bool Loading = false;

		public SettingsChartsColors()
		{
			Text = "Charts - Colors";
			lstSets.SetBounds(10, 10, 220, 300);
			btNew.SetBounds(10, 316, 70, 25);
			btCopy.SetBounds(86, 316, 70, 25);
			btDelete.SetBounds(162, 316, 68, 25);
			txtName.SetBounds(240, 10, 320, 22);
			grid.SetBounds(240, 38, 320, 440);
			lstSets.SelectedIndexChanged += (s, e) => ShowSet(lstSets.SelectedItem as ChartColorSet);
			btNew.Click += (s, e) => AddSet(new ChartColorSet() { Name = "New Colors" });
			btCopy.Click += (s, e) => { if (Shown != null) { var c = Shown.Copy(); c.Name = "Copy of " + Shown.Name; AddSet(c); } };
			btDelete.Click += BtDelete_Click;
			txtName.TextChanged += TxtName_TextChanged;
			Controls.AddRange(new Control[] { lstSets, btNew, btCopy, btDelete, txtName, grid });

			var user = MTSettings.UserChartColorSets;
			// With no user sets (null, as when not signed in), the list starts empty and only the
			// program's sets show, all read only.
			Sets = user == null ? new List<ChartColorSet>() : user.Items.Select(X => X.Copy()).ToList();
			FillList(null);
		}

		private void FillList(ChartColorSet select)
		{
			Loading = true;
			try
			{
				lstSets.Items.Clear();
				// The user's sets come first, so index 0 is the first user set when there is one.
				foreach (var c in Sets.Concat(MTSettings.CurrentApp.ChartColorSets.Items)) lstSets.Items.Add(c);
			}
			finally { Loading = false; }
			// Selection happens after Loading is cleared, so SelectedIndexChanged reaches ShowSet.
			// An empty list fires no selection change, hence the direct ShowSet(null) that clears
			// the editors.
			if (select != null) lstSets.SelectedItem = select;
			else if (lstSets.Items.Count > 0) lstSets.SelectedIndex = 0;
			else ShowSet(null);
		}

		private void ShowSet(ChartColorSet c)
		{
			if (Loading) return;
			Shown = c;
			// A program set is not in Sets, so its name box and grid are read only and Delete is
			// disabled. Contains(null) is false as well.
			bool own = Sets.Contains(c);
			Loading = true;
			// Guarded so that filling the box is not taken for a rename by TxtName_TextChanged.
			try { txtName.Text = c?.Name ?? ""; }
			finally { Loading = false; }
			txtName.ReadOnly = !own;
			btDelete.Enabled = own;
			// A fresh view for each shown set. Its Changed callback marks the page dirty after
			// every grid edit.
			grid.SelectedObject = c == null ? null : new SetView() { Set = c, ReadOnly = !own, Changed = () => SetDirty(true) };
		}

		/// <summary>The opening value is the ID of the set to show.</summary>
		public override void SelectValue(object value)
		{
			// A value that matches no NodeID leaves the current selection as it is.
			var c = lstSets.Items.OfType<ChartColorSet>().FirstOrDefault(X => X.NodeID == value as string);
			if (c != null) lstSets.SelectedItem = c;
		}

		private void AddSet(ChartColorSet c)
		{
			// Takes the first USERn free both among the program's sets and in Sets. With USER1 and
			// USER2 already in Sets, the new set becomes USER3. A deleted, not yet applied set's
			// number can be taken again.
			int n = 1;
			while (MTSettings.CurrentApp.GetChartColorSet("USER" + n) != null || Sets.Any(X => X.NodeID == "USER" + n)) n++;
			c.NodeID = "USER" + n;
			Sets.Add(c);
			FillList(c);
			SetDirty(true);
		}

		private void TxtName_TextChanged(object sender, EventArgs e)
		{
			if (Loading || !Sets.Contains(Shown)) return;
			Shown.Name = txtName.Text;
			Loading = true;
			// Putting the same object back at its index makes the list show the new name. Loading
			// keeps the events this causes from re-running ShowSet.
			try { lstSets.Items[lstSets.SelectedIndex] = Shown; }
			finally { Loading = false; }
			SetDirty(true);
		}

		private void BtDelete_Click(object sender, EventArgs e)
		{
			// Remove is false for a program set or null, so nothing changes then.
			if (!Sets.Remove(Shown)) return;
			FillList(null);
			SetDirty(true);
		}

		/// <summary>
		/// A stored set that was edited takes the new colours in place, so the charts showing it
		/// repaint; a deleted one tells its charts (ChartColorSet.DELETED).
		/// </summary>
		public override bool Apply()
		{
			var user = MTSettings.UserChartColorSets;
			if (user == null) { LastError = "Colour sets are available once you are signed in."; return false; }
			var old = user.Items;
			// A stored object with the same NodeID is kept, so the charts holding it see the new
			// colours; a new set enters as a copy. The order follows Sets.
			user.Items = Sets.Select(X => old.FirstOrDefault(Y => Y.NodeID == X.NodeID) ?? X.Copy()).ToList();
			foreach (var c in user.Items)
			{
				// First always finds a match, because every item of user.Items was chosen by a
				// NodeID taken from Sets.
				var edited = Sets.First(X => X.NodeID == c.NodeID);
				// Copies every public field of ChartColorsBase, including the array fields the
				// grid does not show.
				foreach (var f in typeof(ChartColorsBase).GetFields()) f.SetValue(c, f.GetValue(edited));
				c.Name = edited.Name;
				c.OnPropertyChanged(null);
			}
			// Stored objects no longer in user.Items are the sets deleted on the page.
			foreach (var c in old.Except(user.Items)) c.OnPropertyChanged(ChartColorSet.DELETED);
			MTSettings.OnUserChartColorSetsChanged();
			MTSettings.SaveAsync();
			return base.Apply();
		}

		/// <summary>
		/// The shown set's colour fields (ChartColorsBase's), as the properties the grid edits.
		/// </summary>
		private class SetView : CustomTypeDescriptor
		{
			public ChartColorSet Set;
			public bool ReadOnly;
			public Action Changed;

			public override PropertyDescriptorCollection GetProperties() => GetProperties(null);
			/// <summary>
			/// Array fields are left out. Each remaining field becomes a FieldProperty bound to
			/// this view, and the attributes argument is ignored.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) =>
				new PropertyDescriptorCollection(typeof(ChartColorsBase).GetFields().Where(X => !X.FieldType.IsArray).Select(X => (PropertyDescriptor)new FieldProperty(X, this)).ToArray());
			/// <summary>
			/// The grid passes this view as the component. FieldProperty ignores that argument and
			/// reads and writes View.Set.
			/// </summary>
			public override object GetPropertyOwner(PropertyDescriptor pd) => this;
		}

		private class FieldProperty : PropertyDescriptor
		{
			private readonly FieldInfo Field;
			private readonly SetView View;

			public FieldProperty(FieldInfo field, SetView view) : base(field.Name, null) { Field = field; View = view; }
			public override Type ComponentType => typeof(SetView);
			public override Type PropertyType => Field.FieldType;
			public override bool IsReadOnly => View.ReadOnly;
			public override bool CanResetValue(object component) => false;
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) => false;
			public override object GetValue(object component) => Field.GetValue(View.Set);
			/// <summary>
			/// Writes straight into the working copy in Sets, then marks the page dirty.
			/// </summary>
			public override void SetValue(object component, object value) { Field.SetValue(View.Set, value); View.Changed(); }
		}
	}
}
