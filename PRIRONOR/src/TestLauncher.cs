using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// A developer's launcher (dashboard "TESTLauncher" tile): every content window type of the
	/// program under its display name (App.GetTypeDesc), opened for the symbol typed above the
	/// list (none for "**NA**" windows) through MTContentWindow.CreateInThread, as a new instance.
	/// </summary>
	public class TestLauncher : MTContentWindow
	{
		private readonly TextBox txtSymbol = new TextBox { Dock = DockStyle.Top };
		private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
		private readonly Button btnOpen = new Button { Dock = DockStyle.Bottom, Text = "Open" };

		private class TypeItem
		{
			public Type Type;
			public string Desc;
			public override string ToString() => Desc == Type.FullName ? Desc : $"{Desc}  ({Type.Name})";
		}

		public TestLauncher() : this((MTLayoutBase)null) { }

		public TestLauncher(MTLayoutBase _layout) : base(_layout)
		{
			Text = "Test Launcher";
			txtSymbol.Text = "AAPL";
			list.DoubleClick += (s, e) => OpenSelected();
			btnOpen.Click += (s, e) => OpenSelected();
			Controls.Add(list);
			Controls.Add(txtSymbol);
			Controls.Add(btnOpen);
			// docked below the ribbon, the text filling what is left
			txtSymbol.BringToFront();
			list.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			var types = typeof(MTContentWindow).Assembly.GetTypes()
				.Where(T => T.IsSubclassOf(typeof(MTContentWindow)) && !T.IsAbstract && T != typeof(TestLauncher)
					&& T.GetConstructor(new[] { typeof(MTLayoutBase) }) != null)
				.Select(T => new TypeItem() { Type = T, Desc = MTSettings.CurrentApp?.GetTypeDesc(T) ?? T.FullName })
				.OrderBy(X => X.Desc);
			list.Items.AddRange(types.ToArray<object>());
		}

		private void OpenSelected()
		{
			var item = list.SelectedItem as TypeItem;
			if (item == null) return;
			string symbol = txtSymbol.Text.Trim().ToUpperInvariant();
			MTContentWindow.CreateInThread(item.Type, new MTSymbol(symbol.Length == 0 ? "**NA**" : symbol), true, null, null, false, true);
		}
	}
}
