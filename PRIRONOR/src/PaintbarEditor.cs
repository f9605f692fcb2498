using System;
using System.IO;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// "Paintbar Editor": the definition of one paintbar as the text of its .Paintbar file. The
	/// window's symbol names it (MTSettings.ShowPaintbarEditor): "NEW" starts an empty one,
	/// "COPY:id" starts from the text of paintbar id under a new ID, else the paintbar id itself.
	/// Save writes the file under the paintbar folder of its ID (global IDs only for core
	/// developers, as App.DeletePaintbarDefinition has it), reloads the paintbar list and compiles
	/// the saved paintbar, showing the compiler's errors below the text.
	/// </summary>
	public class PaintbarEditor : MTContentWindow
	{
		private readonly TextBox txtID = new TextBox { Dock = DockStyle.Top };
		private readonly TextBox txtSource = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, AcceptsReturn = true, Font = new System.Drawing.Font("Courier New", 9F) };
		private readonly TextBox txtErrors = new TextBox { Dock = DockStyle.Bottom, Height = 80, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
		private readonly Button btnSave = new Button { Text = "Save" };
		private readonly Button btnClose = new Button { Text = "Close" };
		private string loadedID;

		public PaintbarEditor() : this((MTLayoutBase)null) { }

		public PaintbarEditor(MTLayoutBase _layout) : base(_layout)
		{
			Text = "Paintbar Editor";
			btnSave.Click += (s, e) => Save();
			btnClose.Click += (s, e) => Close();
			txtSource.TextChanged += (s, e) => btnSave.Enabled = true;
			buttons.Controls.AddRange(new Control[] { btnSave, btnClose });
			Controls.Add(txtSource);
			Controls.Add(txtID);
			Controls.Add(txtErrors);
			Controls.Add(buttons);
			// docked below the ribbon, the text filling what is left
			txtID.BringToFront();
			txtSource.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LoadDefinition(Symbol?.Symbol);
		}

		private void LoadDefinition(string paintbarID)
		{
			if (string.IsNullOrWhiteSpace(paintbarID)) paintbarID = "NEW";
			bool copy = paintbarID.StartsWith("COPY:");
			string sourceID = copy ? paintbarID.Substring("COPY:".Length) : paintbarID;
			string content = "";
			if (sourceID != "NEW")
			{
				try
				{
					string path = App.GetPaintbarFilePath(sourceID, true);
					if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
						content = MTFiles.LoadAppFile(path, MTSettings.AccountCryptObj, 1, true);
				}
				catch (Exception ex)
				{
					txtErrors.Text = "Unable to read paintbar " + sourceID + ": " + ex.Message;
				}
			}
			// a new or copied paintbar is a user paintbar under a new ID
			loadedID = (sourceID == "NEW" || copy) ? null : sourceID;
			txtID.Text = loadedID ?? (sourceID == "NEW" ? "NewPaintbar" : StripGlobalPrefix(sourceID) + "_Copy");
			txtID.ReadOnly = loadedID != null;
			txtSource.Text = content;
			Text = "Paintbar Editor - " + txtID.Text;
			btnSave.Enabled = loadedID == null;
		}

		private static string StripGlobalPrefix(string id)
		{
			foreach (string prf in MTSettings.PaintbarGlobalIDPrefixes)
				if (id.StartsWith(prf)) return id.Substring(prf.Length);
			return id;
		}

		private void Save()
		{
			string id = txtID.Text.Trim();
			if (id.Length == 0 || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				txtErrors.Text = "The paintbar ID must be a valid file name.";
				return;
			}
			bool isGlobal = id.Contains(MTSettings.PaintbarGlobalIDPrefixes);
			if (isGlobal && !MTSettings.IsCoreDeveloper)
			{
				txtErrors.Text = "This paintbar cannot be changed; save it as a copy under another ID.";
				return;
			}
			string path = loadedID != null ? App.GetPaintbarFilePath(id, true) : null;
			if (string.IsNullOrWhiteSpace(path))
				path = Path.Combine(isGlobal ? MTSettings.PaintbarGlobalDefPath : MTSettings.PaintbarDefPath, id + ".Paintbar");
			if (loadedID == null && File.Exists(path)
				&& MessageBox.Show(this, $"A paintbar '{id}' exists already. Replace it?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			// a new or copied paintbar's header (a copy's is the original's) takes the ID it is saved under
			if (loadedID == null) txtSource.Text = new System.Text.RegularExpressions.Regex("<ID>.*?</ID>").Replace(txtSource.Text, m => "<ID>" + System.Security.SecurityElement.Escape(id) + "</ID>", 1);
			try
			{
				MTFiles.SaveConfigFile(path, txtSource.Text, null, true);
			}
			catch (Exception ex)
			{
				txtErrors.Text = "Unable to save: " + ex.Message;
				return;
			}
			loadedID = id;
			txtID.ReadOnly = true;
			btnSave.Enabled = false;
			Text = "Paintbar Editor - " + id;

			// re-read the headers, then check that the saved paintbar compiles
			MTSettings.CurrentApp.InitPaintbars();
			MTSettings.CurrentApp.InitPaintbarsWait();
			try
			{
				Indicator.CompilePaintbar?.Invoke(id);
				txtErrors.Text = "Saved and compiled.";
			}
			catch (Exception ex)
			{
				txtErrors.Text = "Saved; compile errors:\r\n" + ex.Message;
			}
		}
	}
}
