using C1.C1Preview;
using PRIRONOR.Shared;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using	System.Drawing.Printing;

namespace PRIRONOR
{
    /// <summary>
    /// Render table that carries per-column widths, a font size and an optional image grid
    /// alongside the cells, so the print preview can lay out rows with pictures.
    /// </summary>
    public class MTRenderTable : RenderTable
	{
		public double[] ColWidths = null;
		public float fontsize;
		public System.Drawing.Image[,] Images = null;
		public int HasPressure;
		public int HasTrend;
		public int HasChart;
		public MTRenderTable() { }
		public MTRenderTable(int r, int c) : base(r,c) { }
	}
	/// <summary>
	/// The print preview of a window's printout (MTSettings.ShowPrintPreview): the pages of the
	/// document, with Print, zoom and the printer's page setup. The progress window of the
	/// generation is closed once the preview shows.
	/// </summary>
	public class MTPrintPreview : PRIRONOR.RegWin.MTManagedWindow
	{
		private readonly C1PrintDocument Doc;
		private readonly PrintDocument PrintDoc;
		private readonly PrintPreviewControl Preview = new PrintPreviewControl() { Dock = DockStyle.Fill, UseAntiAlias = true };
		private readonly ToolStrip Tools = new ToolStrip() { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
		private ProgressWindow ProgressWin;

		public MTPrintPreview(C1PrintDocument doc, ProgressWindow progressWin)
		{
			Doc = doc;
			ProgressWin = progressWin;
			Text = string.IsNullOrWhiteSpace(doc?.DocumentName) ? "Print Preview" : "Print Preview - " + doc.DocumentName;
			ClientSize = new System.Drawing.Size(800, 900);
			StartPosition = FormStartPosition.CenterScreen;

			PrintDoc = doc.MakePrintDocument();
			var saved = MTSettings.GetPrintSettings(doc.DocumentName ?? "");
			if (saved != null)
			{
				if (!string.IsNullOrWhiteSpace(saved.PrinterName)) PrintDoc.PrinterSettings.PrinterName = saved.PrinterName;
				PrintDoc.DefaultPageSettings.Landscape = saved.Landscape;
			}
			Preview.Document = PrintDoc;

			var btPrint = new ToolStripButton("Print...");
			btPrint.Click += BtPrint_Click;
			var btSetup = new ToolStripButton("Page Setup...");
			btSetup.Click += BtSetup_Click;
			var btZoomIn = new ToolStripButton("Zoom +");
			btZoomIn.Click += (s, e) => { Preview.AutoZoom = false; Preview.Zoom = Math.Min(4, Preview.Zoom * 1.25); };
			var btZoomOut = new ToolStripButton("Zoom -");
			btZoomOut.Click += (s, e) => { Preview.AutoZoom = false; Preview.Zoom = Math.Max(0.1, Preview.Zoom / 1.25); };
			var btClose = new ToolStripButton("Close");
			btClose.Click += (s, e) => Close();
			Tools.Items.AddRange(new ToolStripItem[] { btPrint, btSetup, new ToolStripSeparator(), btZoomIn, btZoomOut, new ToolStripSeparator(), btClose });

			Controls.Add(Preview);
			Controls.Add(Tools);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			ProgressWin?.EndDisplay();
			ProgressWin = null;
		}

		private void BtSetup_Click(object sender, EventArgs e)
		{
			using (var dlg = new PageSetupDialog() { Document = PrintDoc })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					Preview.InvalidatePreview();
					SaveSettings();
				}
			}
		}

		private void BtPrint_Click(object sender, EventArgs e)
		{
			using (var dlg = new PrintDialog() { Document = PrintDoc, UseEXDialog = true })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				SaveSettings();
				PrintDoc.Print();
			}
		}

		private void SaveSettings()
		{
			MTSettings.SavePrintSettings(Doc?.DocumentName ?? "", new MTPrintPreviewSettings()
			{
				PrinterName = PrintDoc.PrinterSettings.PrinterName,
				Landscape = PrintDoc.DefaultPageSettings.Landscape,
				Paper = PrintDoc.DefaultPageSettings.PaperSize?.Kind ?? PaperKind.Letter,
				FontSize = Doc?.DefaultFont?.Size ?? 9,
			});
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (MTSettings.CurrentPrintPreview == this) MTSettings.CurrentPrintPreview = null;
			PrintDoc.Dispose();
			base.OnFormClosed(e);
		}
	}

	/// <summary>
	/// Marked serializable so the chosen printer, orientation, paper and font size can be persisted
	/// between sessions.
	/// </summary>
	[Serializable]
	public class MTPrintPreviewSettings
	{
		public string PrinterName { get; set; }
		public bool Landscape { get; set; }
		public PaperKind Paper { get; set; }
		public double FontSize { get; set; }
	}
}
