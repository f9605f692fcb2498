/*
 * Builds C1 print documents from application windows and shows them in a preview window that can
 * zoom, page through, set up and print them. The static render methods add a bold title and then
 * either a captured picture of the window or a table of a grid's visible cells to the document,
 * and finally generate it; the capture and the grid rendering run inside the window's UISend
 * callback. MTPrintPreview takes an already generated document and makes a System.Drawing.Printing
 * document from it. It applies any printer name and orientation saved under the document's name
 * and shows one page image at a time. Page setup and printing save the current printer settings
 * back under that name through MTSettings.
 */
using C1.C1Preview;
using PRIRONOR.Shared;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using	System.Drawing.Printing;

namespace PRIRONOR
{
    /// <summary>
    /// A RenderTable that also carries column widths, a font size, an image grid and three integer
    /// markers; RenderGrid sets ColWidths from the grid's display widths and sets fontsize.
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
	/// document, page by page, with Print, zoom and the printer's page setup. The progress window of the
	/// generation is closed once the preview shows.
	/// </summary>
	public class MTPrintPreview : PRIRONOR.RegWin.MTManagedWindow
	{
		private readonly C1PrintDocument Doc;
		/// <summary>
		/// Made from Doc once in the constructor and disposed when the form closes; the page setup
		/// and print dialogs edit its settings directly.
		/// </summary>
		private readonly PrintDocument PrintDoc;
		// The pages are pictures the document draws itself: the preview of System.Drawing.Printing needs an installed printer.
		private readonly PictureBox Preview = new PictureBox() { SizeMode = PictureBoxSizeMode.Zoom };
		private readonly Panel Pane = new Panel() { Dock = DockStyle.Fill, AutoScroll = true, BackColor = SystemColors.AppWorkspace };
		private readonly ToolStripLabel PageText = new ToolStripLabel();
		private int PageNo;
		/// <summary>
		/// Scale applied to the page image's pixel size; the zoom buttons multiply or divide it by
		/// 1.25 within 0.1 to 4, so 0.75 becomes 0.9375 and then 1.171875.
		/// </summary>
		private double Zoom = 0.75;
		private readonly ToolStrip Tools = new ToolStrip() { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
		/// <summary>
		/// Held only until the form is first shown, then ended and cleared.
		/// </summary>
		private ProgressWindow ProgressWin;

		public MTPrintPreview(C1PrintDocument doc, ProgressWindow progressWin)
		{
			Doc = doc;
			ProgressWin = progressWin;
			Text = string.IsNullOrWhiteSpace(doc?.DocumentName) ? "Print Preview" : "Print Preview - " + doc.DocumentName;
			ClientSize = new System.Drawing.Size(800, 900);
			StartPosition = FormStartPosition.CenterScreen;

			PrintDoc = doc.MakePrintDocument();
			// Settings are keyed by document name, with an empty key when there is none; only a
			// non-blank printer name and the orientation are applied here, and the document is
			// regenerated so its pages follow them.
			var saved = MTSettings.GetPrintSettings(doc.DocumentName ?? "");
			if (saved != null)
			{
				if (!string.IsNullOrWhiteSpace(saved.PrinterName)) PrintDoc.PrinterSettings.PrinterName = saved.PrinterName;
				PrintDoc.DefaultPageSettings.Landscape = saved.Landscape;
				Doc.Generate();
			}
			// Runs before the toolbar is built; PageText is a field, so it already exists.
			ShowPage(0);

			var btPrint = new ToolStripButton("Print...");
			btPrint.Click += BtPrint_Click;
			var btSetup = new ToolStripButton("Page Setup...");
			btSetup.Click += BtSetup_Click;
			var btZoomIn = new ToolStripButton("Zoom +");
			btZoomIn.Click += (s, e) => { Zoom = Math.Min(4, Zoom * 1.25); ShowPage(PageNo); };
			var btZoomOut = new ToolStripButton("Zoom -");
			btZoomOut.Click += (s, e) => { Zoom = Math.Max(0.1, Zoom / 1.25); ShowPage(PageNo); };
			var btPrev = new ToolStripButton("< Page");
			btPrev.Click += (s, e) => ShowPage(PageNo - 1);
			var btNext = new ToolStripButton("Page >");
			btNext.Click += (s, e) => ShowPage(PageNo + 1);
			var btClose = new ToolStripButton("Close");
			btClose.Click += (s, e) => Close();
			Tools.Items.AddRange(new ToolStripItem[] { btPrint, btSetup, new ToolStripSeparator(), btPrev, PageText, btNext, new ToolStripSeparator(), btZoomIn, btZoomOut, new ToolStripSeparator(), btClose });

			Pane.Controls.Add(Preview);
			// Pane (Fill) goes in before Tools (Top) so the toolbar docks first and the pane takes
			// the remaining area rather than sliding under it.
			Controls.Add(Pane);
			Controls.Add(Tools);
		}

		/// <summary>
		/// Shows the page (from 0; kept within the document's pages) at the zoom.
		/// </summary>
		private void ShowPage(int page)
		{
			// Out-of-range requests are clamped, so with 3 pages a request for page 5 shows page 2
			// and a request for -1 shows page 0; with no pages the result is 0.
			PageNo = Math.Max(0, Math.Min(Doc.PageCount - 1, page));
			// Each call makes a new page image, so the previous one is disposed first.
			Preview.Image?.Dispose();
			Preview.Image = Doc.MakePageImage(PageNo);
			// The box is sized from the image's pixels times Zoom and the panel scrolls when it is
			// larger; 850×1100 at 0.75 gives 637×825 after truncation.
			Preview.Size = new System.Drawing.Size((int)(Preview.Image.Width * Zoom), (int)(Preview.Image.Height * Zoom));
			PageText.Text = $"Page {PageNo + 1} of {Doc.PageCount}";
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The progress window stays up until the first page is actually visible.
			ProgressWin?.EndDisplay();
			ProgressWin = null;
		}

		private void BtSetup_Click(object sender, EventArgs e)
		{
			using (var dlg = new PageSetupDialog() { Document = PrintDoc })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					// Regenerates so the pages follow the new settings, then redraws the current
					// page, which is clamped again if the page count shrank.
					Doc.Generate();
					ShowPage(PageNo);
					SaveSettings();
				}
			}
		}

		private void BtPrint_Click(object sender, EventArgs e)
		{
			using (var dlg = new PrintDialog() { Document = PrintDoc, UseEXDialog = true })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				try
				{
					// Saved before printing, so the choices persist even when Print throws.
					SaveSettings();
					PrintDoc.Print();
				}
				// Printing needs a printer (the preview does not): where none is installed this says so
				catch (InvalidPrinterException x) { MessageBox.Show(this, x.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
			}
		}

		private void SaveSettings()
		{
			// Paper falls back to Letter when no paper size is set, and font size falls back to 9
			// when the document has no default font.
			MTSettings.SavePrintSettings(Doc?.DocumentName ?? "", new MTPrintPreviewSettings()
			{
				PrinterName = PrintDoc.PrinterSettings.PrinterName,
				Landscape = PrintDoc.DefaultPageSettings.Landscape,
				Paper = PrintDoc.DefaultPageSettings.PaperSize?.Kind ?? PaperKind.Letter,
				FontSize = Doc?.DefaultFont?.Size ?? 9,
			});
		}

		#region Rendering the windows' printouts
		/// <summary>
		/// A title line (padTop is the space above it, in millimetres).
		/// </summary>
		private static void AddTitle(C1PrintDocument doc, string title, float padTop)
		{
			var text = new RenderText(title ?? "");
			text.Style.Font = new Font(doc.DefaultFont.FontFamily, 12f, FontStyle.Bold);
			// Millimetres become points at 72 per inch over 25.4 mm, so 8 mm gives about 22.68.
			text.Style.Padding = padTop * 72f / 25.4f;
			doc.Body.Children.Add(text);
		}

		/// <summary>
		/// The window as a picture under its title.
		/// </summary>
		public static bool RenderMTContentWindowImage(MTContentWindow win, C1PrintDocument doc, float padTop, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			if (win == null || doc == null || cancelToken.IsCancellationRequested) return false;
			progressWin?.Update("Rendering the window...", 10);
			Bitmap image = null;
			// The image is captured inside the window's UISend; a null result or a cancellation
			// returns false before anything is added to the document.
			win.UISend((a) => { image = win.GetWindowImage(false); }, null);
			if (image == null || cancelToken.IsCancellationRequested) return false;
			doc.DocumentName = win.SafeText;
			AddTitle(doc, win.SafeText, padTop);
			doc.Body.Children.Add(new RenderImage(image));
			progressWin?.Update(null, 90);
			doc.Generate();
			// Generation can take time, so a cancellation during it still makes the result false.
			return !cancelToken.IsCancellationRequested;
		}

		public static bool RenderChartWindow(ChartWindow win, C1PrintDocument doc, float padTop, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			return RenderMTContentWindowImage(win, doc, padTop, progressWin, cancelToken);
		}

		public static bool RenderORAWindow(MTContentWindow win, C1PrintDocument doc, float padTop, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			return RenderMTContentWindowImage(win, doc, padTop, progressWin, cancelToken);
		}

		/// <summary>
		/// A grid's visible columns and rows as a table (the header row from the fixed row).
		/// </summary>
		private static bool RenderGrid(string title, C1.Win.C1FlexGrid.C1FlexGrid grid, C1PrintDocument doc, float fontSize, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			if (grid == null || doc == null) return false;
			// Keeps only visible columns with a non-zero width; the table's column i maps back to
			// grid column cols[i].
			var cols = Enumerable.Range(0, grid.Cols.Count).Where(c => grid.Cols[c].Visible && grid.Cols[c].Width != 0).ToList();
			// Data rows start after the fixed rows, and Max keeps the count from going negative
			// when the grid has no rows beyond them.
			var rows = Enumerable.Range(grid.Rows.Fixed, Math.Max(0, grid.Rows.Count - grid.Rows.Fixed)).Where(r => grid.Rows[r].Visible).ToList();
			// One extra table row holds the header captions.
			var table = new MTRenderTable(rows.Count + 1, cols.Count) { fontsize = fontSize, ColWidths = cols.Select(c => (double)grid.Cols[c].WidthDisplay).ToArray() };
			var font = new Font(doc.DefaultFont.FontFamily, fontSize);
			for (int i = 0; i < cols.Count; i++)
			{
				table.Cells[0, i].Text = grid.Cols[cols[i]].Caption;
				table.Cells[0, i].Style.Font = new Font(font, FontStyle.Bold);
			}
			for (int r = 0; r < rows.Count; r++)
			{
				// On cancellation the method returns before the table is added, so the document is
				// left without this grid.
				if (cancelToken.IsCancellationRequested) return false;
				// Progress is reported every 50 rows and spans 10 to 90 with integer math; row 100
				// of 200 gives 10 + 8000/200 = 50.
				if (r % 50 == 0) progressWin?.Update(null, 10 + 80 * r / Math.Max(1, rows.Count));
				for (int i = 0; i < cols.Count; i++)
				{
					table.Cells[r + 1, i].Text = grid.GetDataDisplay(rows[r], cols[i]) ?? "";
					table.Cells[r + 1, i].Style.Font = font;
				}
			}
			doc.DocumentName = title;
			AddTitle(doc, title, 8f);
			doc.Body.Children.Add(table);
			doc.Generate();
			return !cancelToken.IsCancellationRequested;
		}

		public static bool RenderLogWindow(MTContentWindow win, string name, C1.Win.C1FlexGrid.C1FlexGrid grid, MTColumns allColumns, C1PrintDocument doc, float fontSize, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			bool ok = false;
			// The result comes back through the closure and stays false if the callback never
			// runs.
			win.UISend((a) => { ok = RenderGrid(name, grid, doc, fontSize, progressWin, cancelToken); }, null);
			return ok;
		}

		public static bool RenderPortfolioWindow(MTContentWindow win, string title, BaseQuoteGridUC quoteGrid, C1PrintDocument doc, float fontSize, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			bool ok = false;
			// A null quoteGrid passes a null grid, which makes RenderGrid return false.
			win.UISend((a) => { ok = RenderGrid(title, quoteGrid?.Grid, doc, fontSize, progressWin, cancelToken); }, null);
			return ok;
		}
		#endregion

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The shared reference is cleared only when it still points at this preview.
			if (MTSettings.CurrentPrintPreview == this) MTSettings.CurrentPrintPreview = null;
			PrintDoc.Dispose();
			base.OnFormClosed(e);
		}
	}

	[Serializable]
	public class MTPrintPreviewSettings
	{
		public string PrinterName { get; set; }
		public bool Landscape { get; set; }
		public PaperKind Paper { get; set; }
		public double FontSize { get; set; }
	}
}
