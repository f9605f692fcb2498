/*
 * Builds one row per public static, readable and writable MTSettings property of a category, plus
 * any named extras. Each row's editor is chosen by the property's type and attributes, and types
 * without an editor are skipped. LoadValues fills the editors and records each row's Loaded value.
 * ReadEditor turns an editor back into a value of the property's type, and dirtiness is whether
 * any row differs from Loaded. Apply writes only the changed rows, stops at the first setter that
 * throws, then reloads. The subclasses only pick the category, the title and any extra properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// A page of the MTSettings properties of one [Category], each shown as its [MTProperty]
	/// says (check box, number within [MTDisplayMinMax], choice of [MTDisplayValues] or enum
	/// values, text). Apply writes the changed values back through the properties, which keep
	/// them in the user config.
	/// </summary>
	public class SettingsPropertyPage : SettingsPageBase
	{
		/// <summary>
		/// Loaded is the value as last loaded, compared with ReadEditor's result both for dirtiness
		/// and in Apply.
		/// </summary>
		private class PropRow
		{
			public PropertyInfo Prop;
			public Control Editor;
			public object Loaded;
		}

		private readonly List<PropRow> Rows = new List<PropRow>();

		/// <summary>
		/// With no category, the page is empty and titled "Settings".
		/// </summary>
		public SettingsPropertyPage() : this(null, null) { }

		/// <param name="category">The [Category] of the properties shown.</param>
		/// <param name="extraProperties">MTSettings properties shown as well, by name.</param>
		protected SettingsPropertyPage(string category, string title, params string[] extraProperties)
		{
			Text = title ?? category ?? "Settings";
			if (category == null) return;

			var props = typeof(MTSettings).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(p => p.CanRead && p.CanWrite && (p.GetCustomAttribute<CategoryAttribute>()?.Category == category || extraProperties.Contains(p.Name)))
				.ToList();

			int y = 8;
			SuspendLayout();
			foreach (var p in props)
			{
				var attr = p.GetCustomAttribute<MTPropertyAttribute>();
				string label = attr?.DisplayText ?? p.Name;
				Control editor = MakeEditor(p, attr);
				// A property whose type has no editor gets no row.
				if (editor == null) continue;

				// A check box carries its own label. Other editors get a label on the left and sit
				// at x 396.
				if (editor is CheckBox cb)
				{
					cb.Text = label;
					cb.SetBounds(10, y, 600, 22);
				}
				else
				{
					var lbl = new Label() { Text = label, AutoSize = false, TextAlign = ContentAlignment.MiddleLeft };
					lbl.SetBounds(10, y, 380, 22);
					Controls.Add(lbl);
					editor.SetBounds(396, y, editor is TextBox ? 260 : 160, 22);
				}
				if (!string.IsNullOrWhiteSpace(attr?.TooltipText)) new ToolTip().SetToolTip(editor, attr.TooltipText);
				Controls.Add(editor);
				Rows.Add(new PropRow() { Prop = p, Editor = editor });
				y += 28;
			}
			ResumeLayout(false);
			// Runs after all rows exist, so every editor is filled with Loading raised.
			LoadValues();
		}

		private Control MakeEditor(PropertyInfo p, MTPropertyAttribute attr)
		{
			Type t = p.PropertyType;
			var values = p.GetCustomAttribute<MTDisplayValuesAttribute>()?.DisplayValues;
			Control c;
			if (t == typeof(bool))
			{
				var cb = new CheckBox();
				cb.CheckedChanged += Editor_Changed;
				c = cb;
			}
			else if (t.IsEnum)
			{
				var cmb = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
				// Distinct drops repeated values that several names of the enum share.
				foreach (var v in Enum.GetValues(t).Cast<object>().Distinct()) cmb.Items.Add(new EnumChoice((Enum)v));
				cmb.SelectedIndexChanged += Editor_Changed;
				c = cmb;
			}
			else if ((t == typeof(string) || t == typeof(int)) && values != null && values.Length > 0)   // a number's choices are by index
			{
				var cmb = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
				cmb.Items.AddRange(values);
				cmb.SelectedIndexChanged += Editor_Changed;
				c = cmb;
			}
			else if (t == typeof(string))
			{
				var tb = new TextBox();
				tb.TextChanged += Editor_Changed;
				c = tb;
			}
			else if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(ushort) || t == typeof(double) || t == typeof(float) || t == typeof(decimal))
			{
				var mm = p.GetCustomAttribute<MTDisplayMinMaxAttribute>();
				bool whole = t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(ushort);
				var num = new NumericUpDown()
				{
					Minimum = mm?.MinValue ?? (t == typeof(ushort) ? 0 : -1000000000m),
					Maximum = mm?.MaxValue ?? 1000000000m,
					DecimalPlaces = whole ? 0 : 2,
				};
				if (t == typeof(ushort)) num.Maximum = Math.Min(num.Maximum, ushort.MaxValue);
				if (mm != null && mm.Increment > 0) num.Increment = mm.Increment;
				else if (!whole) num.Increment = 0.25m;
				num.ValueChanged += Editor_Changed;
				c = num;
			}
			else return null;
			return c;
		}

		private class EnumChoice
		{
			public readonly Enum Value;
			public EnumChoice(Enum value) { Value = value; }
			public override string ToString() => Value.GetEnumString();
		}

		private bool Loading = false;

		private void Editor_Changed(object sender, EventArgs e)
		{
			if (Loading) return;
			// Recomputed over all rows, so editing a value back to what was loaded clears the
			// dirty state.
			SetDirty(Rows.Any(r => !Equals(r.Loaded, ReadEditor(r))));
		}

		private void LoadValues()
		{
			Loading = true;
			try
			{
				foreach (var r in Rows)
				{
					object v = null;
					// A getter that throws leaves the row's value null.
					try { v = r.Prop.GetValue(null); } catch (Exception) { }
					r.Loaded = v;
					switch (r.Editor)
					{
						case CheckBox cb: cb.Checked = v is bool b && b; break;
						case NumericUpDown num:
							decimal d = v == null ? 0m : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
							// Out-of-range values are clamped. Loaded is then re-read through
							// ReadEditor, which gives the clamped value in the property's own
							// type. That way Equals compares like with like, and a stored 5 shown
							// as a minimum of 10 is not counted as a change.
							num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, d));
							r.Loaded = ReadEditor(r);
							break;
						case ComboBox cmb:
							cmb.SelectedIndex = -1;
							for (int i = 0; i < cmb.Items.Count; i++)
							{
								object item = cmb.Items[i] is EnumChoice ec ? ec.Value : cmb.Items[i];
								// Matches either the item or its index. A stored int 2 selects the
								// third display value.
								if (Equals(item, v) || Equals(i, v)) { cmb.SelectedIndex = i; break; }
							}
							break;
						case TextBox tb: tb.Text = v as string ?? ""; break;
					}
				}
			}
			finally
			{
				Loading = false;
			}
			SetDirty(false);
		}

		private object ReadEditor(PropRow r)
		{
			Type t = r.Prop.PropertyType;
			switch (r.Editor)
			{
				case CheckBox cb: return cb.Checked;
				// Converts the decimal back to the property's type, so an int property yields a
				// boxed int.
				case NumericUpDown num: return Convert.ChangeType(num.Value, t, CultureInfo.InvariantCulture);
				case ComboBox cmb:
					if (cmb.SelectedItem is EnumChoice ec) return ec.Value;
					if (t == typeof(int)) return cmb.SelectedIndex;
					// No selection keeps the loaded value, so it is not counted as a change.
					return cmb.SelectedItem ?? r.Loaded;
				case TextBox tb: return tb.Text;
			}
			return r.Loaded;
		}

		public override bool Apply()
		{
			foreach (var r in Rows)
			{
				object v = ReadEditor(r);
				if (Equals(v, r.Loaded)) continue;
				try
				{
					// Rows before a failing one have already been written. Reflection wraps a
					// setter's exception, hence the use of InnerException in the message.
					r.Prop.SetValue(null, v);
				}
				catch (Exception ex)
				{
					LastError = $"{r.Prop.Name}: {(ex.InnerException ?? ex).Message}";
					return false;
				}
			}
			// Reloads so that Loaded holds what the properties return after the writes.
			LoadValues();
			return base.Apply();
		}
	}

	/// <summary>General application settings.</summary>
	public class SettingsAppGeneral : SettingsPropertyPage
	{
		public SettingsAppGeneral() : base("AppGeneral", "General") { }
	}

	/// <summary>Look of the application.</summary>
	public class SettingsAppAppearance : SettingsPropertyPage
	{
		public SettingsAppAppearance() : base("AppAppearance", "Appearance") { }
	}

	/// <summary>Automatic backup of the settings.</summary>
	public class SettingsAppBackup : SettingsPropertyPage
	{
		// what the backup holds (MTSettings.AUTOBACKUP_Content), from the export's choices
		private readonly CheckedListBox lstContent = new CheckedListBox() { CheckOnClick = true };

		public SettingsAppBackup() : base("AppBackup", "Backup")
		{
			var lbl = new Label() { Text = "Backup content:" };
			// Placed 8 px below the lowest control the base constructor added.
			lbl.SetBounds(10, Controls.Cast<Control>().Max(X => X.Bottom) + 8, 380, 22);
			lstContent.SetBounds(396, lbl.Top, 260, 200);
			// A choice is checked when all of its bits are in the stored content.
			foreach (var c in SettingsExport.Choices) lstContent.Items.Add(c.Key, (MTSettings.AUTOBACKUP_Content & c.Value) == c.Value);
			lstContent.ItemCheck += (s, e) => SetDirty(true);
			Controls.AddRange(new Control[] { lbl, lstContent });
		}

		public override bool Apply()
		{
			ExportContent content = MTSettings.AUTOBACKUP_Content;
			// Each choice's bits are set or cleared by its box, and any other bits of the stored
			// value are kept. Item i corresponds to Choices[i].
			for (int i = 0; i < lstContent.Items.Count; i++) content = lstContent.GetItemChecked(i) ? content | SettingsExport.Choices[i].Value : content & ~SettingsExport.Choices[i].Value;
			MTSettings.AUTOBACKUP_Content = content;
			// base.Apply then writes the category's own rows and marks the page clean.
			return base.Apply();
		}
	}

	/// <summary>The local HTTP and WebSocket API.</summary>
	public class SettingsAppAPI : SettingsPropertyPage
	{
		/// <summary>
		/// The three named properties join the AppAPI category's rows even when they are outside
		/// that category.
		/// </summary>
		public SettingsAppAPI() : base("AppAPI", "API", nameof(MTSettings.APIWSEnabled), nameof(MTSettings.APIWSPort), nameof(MTSettings.APIWSAllowLocal)) { }
	}

	/// <summary>General chart settings.</summary>
	public class SettingsChartsGeneral : SettingsPropertyPage
	{
		public SettingsChartsGeneral() : base("ChartsGeneral", "Charts - General") { }
	}

	/// <summary>What charts show and in which colours and styles.</summary>
	public class SettingsChartsDisplay : SettingsPropertyPage
	{
		public SettingsChartsDisplay() : base("ChartsDisplay", "Charts - Display") { }
	}

	/// <summary>Option chain sources and display.</summary>
	public class SettingsSourcesOptionChains : SettingsPropertyPage
	{
		public SettingsSourcesOptionChains() : base("SourcesOptionChains", "Option Chains") { }
	}

	/// <summary>Trading settings (TRADE_*) and how often the trading password is asked for.</summary>
	public class SettingsTradingGeneral : SettingsPropertyPage
	{
		public SettingsTradingGeneral() : base("TradingGeneral", "Trading - General", nameof(MTSettings.TradingAuthFreq)) { }
	}
}
