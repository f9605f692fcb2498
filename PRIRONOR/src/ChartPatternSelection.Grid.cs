/*
 * Shows candle pattern selection settings in a window and lets the user edit them. Populate copies
 * a selection's values into the combo boxes and color pickers and fills one grid row per pattern
 * definition. gridPat_OwnerDrawCell paints each row with a checkbox, shape previews, pattern
 * pictures with wrapped description text, and a bull/bear label. The previews read per-pattern
 * shape and color arrays and fall back to the window-wide bull/bear defaults. Clicks and the bulk
 * helpers edit the check cells, the bull/bear cells or those arrays. Grid row i stands for pattern
 * i-1 in the pattern list and in all four arrays, so their order and length must match.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.Charting;
using static PRIRONOR.Charting.PaintbarBase;

namespace PRIRONOR
{
	public partial class ChartPatternSelection : MTManagedWindow
	{
		/// <summary>
		/// Rebuilds every control and the grid from Selection, and returns at once if the window is
		/// already disposed or closed. The four override arrays are read only after
		/// Selection.ListsToArrays runs.
		/// </summary>
		private void Populate()
		{
			if (IsDisposed || IsClosed) return;
			var Patterns = CandlePatternDefinition.Patterns;
			Selection.ListsToArrays();
			ColorsBull = Selection.ColorArrayBull;
			ColorsBear = Selection.ColorArrayBear;
			ShapesBull = Selection.ShapeArrayBull;
			ShapesBear = Selection.ShapeArrayBear;
			ChartColors = MTSettings.CurrentApp.GetChartColorSet(ParentColorSet);
			// A bull color that resolves to Color.Empty under the parent color set is replaced by
			// the chart's annotation color; the bear color gets no such fallback.
			if (Selection.ColorBull.GetColor(ParentColorSet) == Color.Empty) Selection.ColorBull = (MTColor)ChartColors.Annotations;
			PatColorBull.ValueColor = Selection.ColorBull;
			PatColorBear.ValueColor = Selection.ColorBear;
			// The shape combos hold the shape's numeric byte value, which the cell painter parses
			// back with Convert.ToInt32.
			cmbShapeBull.Text = ((byte)Selection.ShapeBull).ToString();
			cmbShapeBear.Text = ((byte)Selection.ShapeBear).ToString();
			cmbPlace.Text = EnumUtil.GetEnumString(Selection.Place);
			cmbSize.Text = Selection.MaxSize.ToString();
			int ix;
			// Each lookup uses the setting's text form, and a value not in the list (-1) selects
			// the first entry, e.g. a TrendLength whose text is not listed shows item 0.
			ix = cmbTrendLength.IndexOf(Selection.TrendLength.ToString());
			cmbTrendLength.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbRangeAveragePeriod.IndexOf(Selection.RangeAveragePeriod.ToString());
			cmbRangeAveragePeriod.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbDojiPercent.IndexOf(Selection.DojiPercent.ToString());
			cmbDojiPercent.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbLongWickPercent.IndexOf(Selection.LongWickPercent.ToString());
			cmbLongWickPercent.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbSmallWickPercent.IndexOf(Selection.SmallWickPercent.ToString());
			cmbSmallWickPercent.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbShortPercent.IndexOf(Selection.ShortPercent.ToString());
			cmbShortPercent.SelectedIndex = (ix == -1) ? 0 : ix;
			ix = cmbNearPercent.IndexOf(Selection.NearPercent.ToString());
			cmbNearPercent.SelectedIndex = (ix == -1) ? 0 : ix;
			// Repainting stays suspended while the grid is refilled; EndUpdate sits in finally so
			// an exception cannot leave it suspended.
			Grid.BeginUpdate();
			Grid.Clear(ClearFlags.All);
			try {
				Grid[0, COL_OnOff] = "Select";
				Grid[0, COL_ShowAs] = "Show As";
				Grid[0, COL_Desc] = "Candle Pattern";
				Grid[0, COL_BullBear] = "Bull/Bear";
				// One header row plus one row per pattern, so row i holds Patterns[i-1].
				Grid.Rows.Count = Patterns.Count + 1;
				int i = 1;
				Row R;
				foreach (CandlePatternDefinition def in Patterns)
				{
					R = Grid.Rows[i];
					R.HeightDisplay = 66;
					int ix2;
					// ix2 >= 0 means the pattern is in the saved selection; the same index is used
					// in Selection.BullBear, so the two lists must be parallel.
					ix2 = Selection.Selected.IndexOf(def.Name);
					Grid.Rows[i].UserData = def.Name;
					Grid[i, COL_OnOff] = (ix2 >= 0);
					Grid[i, COL_ShowAs] = def.Name;
					Grid[i, COL_Desc] = def;
					// Neither direction shows "-", a pattern that is both shows its saved choice
					// or "Both" when unselected, and a single-direction pattern shows a fixed
					// label.
					if (!def.Attrib.Bullish & !def.Attrib.Bearish) Grid[i, COL_BullBear] = "-";
					else if (def.Attrib.Bullish & def.Attrib.Bearish)
					{
						Grid[i, COL_BullBear] = (ix2 >= 0) ? Selection.BullBear[ix2] : "Both";
					}
					else if (def.Attrib.Bullish) Grid[i, COL_BullBear] = "Bull"; else Grid[i, COL_BullBear] = "Bear";
					i++;
				}
			} catch (Exception e) {
				// Errors are always logged and are shown to the user only while the window is
				// still open.
				MTErrorObj.Actions eact = MTErrorObj.Actions.Log;
				if (!IsDisposed & !IsClosed) {
					eact = eact | MTErrorObj.Actions.ShowToUser;
					if (MTSettings.IsDeveloper) eact = eact | MTErrorObj.Actions.Log;
				}
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, eact, null, null, e, null);
				MTError.AddError(err);
			} finally {
				Grid.EndUpdate();
			}
			ResizeColumns();
		}

		/// <summary>
		/// The check, show-as and bull/bear columns get fixed or measured widths, and the
		/// description column takes what is left.
		/// </summary>
		protected void ResizeColumns()
		{
			Grid.Cols[COL_OnOff].Width = (int)"SelectW".Measure(Grid.Font).Width;
			Grid.Cols[COL_BullBear].Width = (int)"Bull/Bear".Measure(Grid.Font).Width + 18;
			Grid.Cols[COL_ShowAs].Width = 94;
			// Example: a grid 800 wide with "SelectWWW" measuring 70 and "Bull/Bear" measuring 55
			// gives 800 - 70 - 100 - 55 = 575.
			Grid.Cols[COL_Desc].Width = (Grid.Width - (int)"SelectWWW".Measure(Grid.Font).Width) - 100 - (int)"Bull/Bear".Measure(Grid.Font).Width;
		}

		// Write the given text with the specified brush and font in the rect given.
		// The text will be wrapped and centered vertically in the rectangle given.
		// Text lines may be separated by "\r\n"
		private void WrapText(Graphics G, string S, Font font, Brush brush, RectangleF rect)
		{
			// Lines are stacked one pixel closer than the measured "W" height, and a line may
			// measure up to 8% wider than the rectangle before breaking, e.g. 216 for a 200-wide
			// rect.
			float LineHeight = G.MeasureString("W", font).Height-1;
			float MaxWidth = rect.Width*1.08f;
			float SpaceWidth = G.MeasureString(" ", font).Width;
			int NLines = 0;
			float Xpos = rect.Left;
			float Width = 0;
			// After this, a forced break leaves a trailing '\r' on the last word of its line,
			// which the loop reads as end-of-line; the two space passes shrink runs of up to four
			// spaces to one.
			S = S.Replace("\r\n", "\r ");
			S = S.Replace("  ", " ");
			S = S.Replace("  ", " ");
			string[] Words = S.Split(' ');
			List<string> LinesOut = new List<string>();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int I = 0; I < Words.Length;)
			{
				string Word = Words[I];
				bool EOL = false;
				// "a\r\n\r\nb" becomes the words "a\r", "\r", "b": the bare "\r" yields an empty
				// line, which later counts as half a line.
				if (Word.Length > 0 && Word[Word.Length-1] == '\r') {EOL = true; Word = Word.Substring(0,Word.Length-1);}
				else if (I == Words.Length-1) EOL = true;
				float Wwidth = G.MeasureString(Word, font).Width;
				if (Width + SpaceWidth + Wwidth > MaxWidth) {
					// A word that overflows an empty line is forced onto it anyway, so the loop
					// cannot retry it forever.
					if (sb.Length < 2) {
						sb.Append(Word);
						I++;
					}
					LinesOut.Add(sb.ToString());
					sb.Clear();
					Width = 0;
				}
				else {
					if (sb.Length != 0) sb.Append(" ");
					sb.Append(Word);
					Width = Width+SpaceWidth+Wwidth;
					if (EOL) {
						LinesOut.Add(sb.ToString());
						sb.Clear();
						Width = 0;
					}
					I++;
				}
			}
			float totalHeight = 0;
			foreach (string S1 in LinesOut)
			{
				// Empty or single-space lines add half a line height, giving paragraph gaps half
				// the normal spacing.
				if (S1 == " " | S1 == "") totalHeight += LineHeight/2; else totalHeight += LineHeight;
			}
			// The block is centered vertically but never starts above the rectangle's top.
			float Ypos = rect.Top + (rect.Height/2) - (totalHeight/2);
			if (Ypos < rect.Top) Ypos = rect.Top;
			foreach (string S2 in LinesOut)
			{
				// A line that would reach past the bottom is skipped rather than clipped, though
				// Ypos still advances.
				if (Ypos+LineHeight <= rect.Bottom-1) G.DrawString(S2, font, brush, new PointF(rect.Left, Ypos));
				if (S2 == " " | S2 == "") Ypos+=LineHeight/2; else Ypos+=LineHeight;
			}
		}

		/// <summary>
		/// e.Handled becomes true only at the end, so on the header row, a null cell or a caught
		/// exception the grid draws the cell itself.
		/// </summary>
		private void gridPat_OwnerDrawCell(object sender, OwnerDrawCellEventArgs e)
		{
			try {
				var G = e.Graphics;
				e.Handled = false;
				if (e.Row == 0) return;
				if (Grid[e.Row,e.Col] == null) return;
				if (e.Col == COL_OnOff)
				{
					var checkX = (bool)Grid[e.Row,e.Col];
					var img = checkX ? BoxChecked : BoxUnchecked;
					int X1 = (e.Bounds.Width - img.Width)/2;
					int Y1 = (e.Bounds.Height - img.Height)/2;
					G.DrawImage(img, e.Bounds.Left+X1, e.Bounds.Top+Y1);
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Bottom, e.Bounds.Right, e.Bounds.Bottom);
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top);
				}
				else if (e.Col == COL_ShowAs)
				{
					var pat = (CandlePatternDefinition)Grid[e.Row,COL_Desc];
					var label = (string)Grid[e.Row,e.Col];
					// Single-direction and neutral patterns get one 30x30 preview box; patterns
					// that are both get two 24x24 boxes.
					if (!pat.Attrib.Bearish || !pat.Attrib.Bullish)
					{
						int X1 = e.Bounds.Left + e.Bounds.Width/2;
						int Y1 = e.Bounds.Top + e.Bounds.Height/2;
						Rectangle SDrawArea = new Rectangle(X1-15,Y1-15,30,30);
						Pen P = Paintbox.Pen(System.Drawing.Color.Black);
						Brush brush = Paintbox.Brush(ChartColors.Back);
						G.FillRectangle(brush, SDrawArea);
						G.DrawRectangle(P, SDrawArea);
						int ix = e.Row - 1;
						PBShape sh;
						MTColor cl;
						// A pattern that is not bearish, including a neutral one, uses the bull
						// shape and color.
						if (!pat.Attrib.Bearish)
						{
							// A zero shape or empty color in the per-pattern arrays means no
							// override, so the bull combo's shape and picker color are used
							// instead.
							sh = (ShapesBull[ix] == 0) ? (PBShape)(byte)(Convert.ToInt32(cmbShapeBull.Text)) : ShapesBull[ix];
							cl = (ColorsBull[ix].IsEmpty) ? PatColorBull.ValueColor : ColorsBull[ix];
						}
						else
						{
							sh = (ShapesBear[ix] == 0) ? (PBShape)(byte)(Convert.ToInt32(cmbShapeBear.Text)) : ShapesBear[ix];
							cl = (ColorsBear[ix].IsEmpty) ? PatColorBear.ValueColor : ColorsBear[ix];
						}
						Color c = cl.GetColor(ParentColorSet);
						Font font = null;
						DrawPBShape(false, G, SDrawArea, sh, c, X1, Y1, 18, 18, ref font);
					}
					else
					{
						// Only i = -1 (bull, left) and i = +1 (bear, right) are drawn; centers 14
						// px either side of the middle with half-width 12 leave a 4 px gap.
						for (int i = -1; i <= +1; i++) {
							if (i == 0) continue;
							int X1 = e.Bounds.Left + (e.Bounds.Width/2) + (i*14);
							int Y1 = e.Bounds.Top + e.Bounds.Height/2;
							Rectangle SDrawArea = new Rectangle(X1-12,Y1-12,24,24);
							Pen P = Paintbox.Pen(System.Drawing.Color.Black);
							Brush brush = Paintbox.Brush(ChartColors.Back);
							G.FillRectangle(brush, SDrawArea);
							G.DrawRectangle(P, SDrawArea);
							int ix = e.Row - 1;
							PBShape sh;
							MTColor cl;
							if (i == -1)
							{
								sh = (ShapesBull[ix] == 0) ? (PBShape)(byte)(Convert.ToInt32(cmbShapeBull.Text)) : ShapesBull[ix];
								cl = (ColorsBull[ix].IsEmpty) ? PatColorBull.ValueColor : ColorsBull[ix];
							}
							else
							{
								sh = (ShapesBear[ix] == 0) ? (PBShape)(byte)(Convert.ToInt32(cmbShapeBear.Text)) : ShapesBear[ix];
								cl = (ColorsBear[ix].IsEmpty) ? PatColorBear.ValueColor : ColorsBear[ix];
							}
							Color c = cl.GetColor(ParentColorSet);
							Font font = null;
							DrawPBShape(false, G, SDrawArea, sh, c, X1, Y1, 14, 14, ref font);
						}
					}
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Bottom, e.Bounds.Right, e.Bounds.Bottom);
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top);
				}
				else if (e.Col == COL_Desc)
				{
					var pat = (CandlePatternDefinition)Grid[e.Row, e.Col];
					int X1 = 0;
					int Wid1 = 0;
					// Pictures are laid out left to right: bear, a silver separator 3 px past it,
					// bull, then the general picture. X1 tracks the left offset for the text.
					if (pat.picbear != null) {
						int Yc1 = (e.Bounds.Height - pat.picbear.Height) / 2;
						// When ShouldBrightenImage is set, the result of ChangeColor(Black, White)
						// is drawn instead of the stored picture.
						var bmp = MTRibbonForm.ShouldBrightenImage ? pat.picbear.ChangeColor(Color.Black, Color.White) : pat.picbear;
						G.DrawImage(bmp, e.Bounds.Left+X1, e.Bounds.Top+Yc1, pat.picbear.Width,pat.picbear.Height);
						Yc1 = e.Bounds.Top + Yc1 + pat.picbear.Height - 1;
						G.DrawLine(Paintbox.Pen(Color.Silver),
								e.Bounds.Left+X1+pat.picbear.Width+3,
								Yc1-4,
								e.Bounds.Left+X1+pat.picbear.Width+3,
								Yc1-pat.picbear.Height+4);
						Wid1 = pat.picbear.Width;
						X1 = X1 + Wid1 + 6;
					}
					if (pat.picbull != null) {
						int Yc1 = (e.Bounds.Height - pat.picbull.Height) / 2;
						var bmp = MTRibbonForm.ShouldBrightenImage ? pat.picbull.ChangeColor(Color.Black, Color.White) : pat.picbull;
						G.DrawImage(bmp, e.Bounds.Left+X1, e.Bounds.Top+Yc1, pat.picbull.Width,pat.picbull.Height);
						Wid1 = pat.picbull.Width;
						X1 = X1 + Wid1;
					}
					if (pat.pic != null) {
						int Yc1 = (e.Bounds.Height - pat.pic.Height) / 2;
						var bmp = MTRibbonForm.ShouldBrightenImage ? pat.pic.ChangeColor(Color.Black, Color.White) : pat.pic;
						G.DrawImage(bmp, e.Bounds.Left+X1, e.Bounds.Top+Yc1,pat.pic.Width,pat.pic.Height);
						Wid1 = pat.pic.Width;
						// After the general picture, the text start moves by twice its width plus
						// 6, e.g. 86 px for a 40-wide picture.
						X1 = X1 + Wid1+Wid1+6;
					}
					StringBuilder D = new StringBuilder(pat.Description);
					// The first "<br>" is overwritten in place with two CRLF pairs, a paragraph
					// gap, and later ones become single breaks that WrapText honours.
					int ix = pat.Description.IndexOf("<br>");
					D[ix] = '\r'; D[ix+1] = '\n'; D[ix+2] = '\r'; D[ix+3] = '\n';
					D.Replace("<br>","\r\n");
					StringFormat SF = new StringFormat(StringFormat.GenericDefault);
					SF.LineAlignment = StringAlignment.Center;
					using (SolidBrush myBrush = IsThemed ? new SolidBrush(ThemeTextColor) : new SolidBrush(Color.Black))
					{
						// The text area starts 2 px past the pictures and fills the rest of the
						// cell with a 2 px margin.
						WrapText(G,
								D.ToString(),
								Grid.Font,
								myBrush,
								new RectangleF(e.Bounds.Left+X1+2, e.Bounds.Top+2, e.Bounds.Width-X1-3, e.Bounds.Height-4));
					}
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Bottom, e.Bounds.Right, e.Bounds.Bottom);
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top);
				}
				else
				{
					// For patterns that are both, which Grid_MouseClick cycles, a triangle
					// pointing left is drawn before the label and one pointing right after its
					// measured width.
					var pat = (CandlePatternDefinition)Grid[e.Row, COL_Desc];
					int X1 = e.Bounds.Left+6;
					int Yc1 = e.Bounds.Top + (e.Bounds.Height/2);
					if (pat.Attrib.Bullish & pat.Attrib.Bearish)
					{
						Point[] _pt = new Point[3] {
							new Point(X1 + 5, Yc1 - 5),
							new Point(X1 + 5, Yc1 + 5),
							new Point(X1, Yc1) };
						G.FillPolygon(Paintbox.SolidBrush(Color.Black), _pt);
					}
					string label = (string)Grid[e.Row,e.Col];
					StringFormat SF = new StringFormat(StringFormat.GenericDefault);
					SF.LineAlignment = StringAlignment.Center;
					using (SolidBrush myBrush = IsThemed ? new SolidBrush(ThemeTextColor) : new SolidBrush(Color.Black))
					{
						G.DrawString(label,
									Grid.Font,
									myBrush,
									new RectangleF(X1+5, e.Bounds.Top+2, e.Bounds.Right-X1-12, e.Bounds.Height-4),
									SF);
					}
					X1 += (int)label.Measure(Grid.Font).Width + 5;
					if (pat.Attrib.Bullish & pat.Attrib.Bearish)
					{
						Point[] _pt = new Point[3] {
							new Point(X1, Yc1 - 5),
							new Point(X1, Yc1 + 5),
							new Point(X1 + 5, Yc1) };
						G.FillPolygon(Paintbox.SolidBrush(Color.Black), _pt);
					}
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Bottom, e.Bounds.Right, e.Bounds.Bottom);
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left, e.Bounds.Top, e.Bounds.Right, e.Bounds.Top);
					// This column also gets a silver line one pixel left of its left edge.
					G.DrawLine(Paintbox.Pen(System.Drawing.Color.Silver), e.Bounds.Left-1, e.Bounds.Top, e.Bounds.Left-1, e.Bounds.Bottom);
				}
				e.Handled = true;
			} catch (Exception err) {
				MTErrorObj.Actions eact = MTErrorObj.Actions.Log;
				if (!IsDisposed & !IsClosed) {
					eact = eact | MTErrorObj.Actions.ShowToUser;
					if (MTSettings.IsDeveloper) eact = eact | MTErrorObj.Actions.Log;
				}
				MTErrorObj eto = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, eact, null, null, err, null);
				MTError.AddError(eto);
			}
		}

		private void ChartPatternSelection_Resize(object sender, EventArgs e)
		{
			ResizeColumns();
		}
		
		/// <summary>
		/// With all false, only visible rows change; the grid is refreshed once after the loop
		/// rather than per row.
		/// </summary>
		private void SetPatternSelectionAll(bool all, bool value)
		{
			try {
				for (int i = Grid.Rows.Fixed; i < Grid.Rows.Count; i++) {
					if (all || Grid.Rows[i].Visible) SetPatternSelection(i,value);
				}
				Grid.Refresh();
			} catch (Exception e) {
				MTErrorObj.Actions eact = MTErrorObj.Actions.Log;
				if (!IsDisposed & !IsClosed) {
					eact = eact | MTErrorObj.Actions.ShowToUser;
					eact = eact | MTErrorObj.Actions.Log;
				}
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, eact, null, null, e, null);
				MTError.AddError(err);
			}
		}
		
		/// <summary>
		/// Clearing a row's shapes to 0 and colors to empty makes its previews fall back to the
		/// combo and picker defaults. Grid_SelChange is then invoked directly.
		/// </summary>
		private void SetPatternDefaultAll(bool all)
		{
			for (int i = Grid.Rows.Fixed; i < Grid.Rows.Count; i++) {
				if (all || Grid.Rows[i].Visible) {
					ColorsBull[i-1] = new MTColor();
					ShapesBull[i-1] = 0;
					ColorsBear[i-1] = new MTColor();
					ShapesBear[i-1] = 0;
				}
			}
			Grid.Refresh();
			Grid_SelChange(Grid, new EventArgs());
		}
		
		private void SetPatternSelection(int row, bool value)
		{
			Grid[row,COL_OnOff] = value;
		}
		
		/// <summary>
		/// Populate fills every data row's check cell with a bool, so this cast holds for data
		/// rows.
		/// </summary>
		private bool GetPatternSelection(int row)
		{
			return (bool)Grid[row,COL_OnOff];
		}
		
		private void Grid_MouseClick(object sender, MouseEventArgs e)
		{
			try {
				HitTestInfo ht = Grid.HitTest(e.Location);
				int row = ht.Row;
				int col = ht.Column;
				// Clicks on header rows or outside any column are ignored.
				if (row < Grid.Rows.Fixed || col < 0) return;
				if (col == COL_OnOff) {
					SetPatternSelection(row,!GetPatternSelection(row));
				}
				else if (col == COL_BullBear) {
					string s = (string)Grid[row,col];
					// Row row-1 in the pattern list, the same mapping Populate uses.
					CandlePatternDefinition pat = CandlePatternDefinition.Patterns[row-1];
					if (pat.Attrib.Bullish && pat.Attrib.Bearish) {
						// The cycle is Bear → Bull → Both → Bear; single-direction patterns keep
						// their fixed label.
						if (s == "Bear") s = "Bull";
						else if (s == "Bull") s = "Both";
						else if (s == "Both") s = "Bear";
						Grid[row,col] = s;
					}
				}
			} catch (Exception ex) {
				MTErrorObj.Actions eact = MTErrorObj.Actions.Log;
				if (!IsDisposed & !IsClosed) {
					eact = eact | MTErrorObj.Actions.ShowToUser;
					eact = eact | MTErrorObj.Actions.Log;
				}
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, eact, null, null, ex, null);
				MTError.AddError(err);
			}
		}
	}
}
