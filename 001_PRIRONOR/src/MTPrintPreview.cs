using C1.C1Preview;
using PRIRONOR.Shared;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using C1.Util.Win;
using	System.Drawing.Printing;
using C1.Win.C1Preview;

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
