/*
 * Handles the buttons, grid selection and help icon of a symbol list, and paints a summary panel
 * for the last symbol. Ad hoc entry parses each typed symbol with an optional volume or dollar
 * threshold. It updates records already in this.Symbols, adds the rest, then calls Populate and
 * refreshes the stream subscription. The On, Off, Clear, Set and Delete handlers change the
 * IQXPRec held in each selected row's UserData, and all of them except Clear and Set then
 * resubscribe. The paint handler keeps a cached bitmap that it redraws only when it is created,
 * resized or flagged. Each drawn element's bounds go into its ColorSet entry's Detect slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using C1.Win.C1FlexGrid;

namespace PRIRONOR.ChartPattern
{
	public partial class IQXPWindow : MTContentWindow, ISharableObject
	{
		private void btAddHoc_Click(object sender, EventArgs e)
		{
			try
			{
				// A null text box becomes empty. Upper-casing happens before parsing, so "aapl:$5"
				// and "AAPL:$5" are treated the same. The box is cleared straight away, even if a
				// later step throws.
				List<string> Symbols = MTUtil.ParseSymbolsToArray((txtAdHoc.Text ?? "").ToUpperInvariant()).ToList();
				txtAdHoc.Text = "";

				CultureInfo ci = CultureInfo.InvariantCulture;
				List<decimal> SymVols = new List<decimal>();
				List<bool> SymDollarVols = new List<bool>();
				// Each branch below adds exactly one item to both side lists, which keeps them
				// index-aligned with Symbols.
				for (int I = 0; I < Symbols.Count; I++)
				{
					string Symbol = Symbols[I];
					int Index = Symbol.LastIndexOf(':');
					// No colon, a leading colon or a trailing colon means there is no threshold
					// part. For example "AAPL" and "AAPL:" keep the default volume and mode, and
					// "AAPL:" stays as the symbol text. The default is dollars whenever the volume
					// radio button is unchecked.
					if (Index <= 0 || Index == Symbol.Length - 1)
					{
						SymVols.Add(numVol.Value);
						SymDollarVols.Add(!rbVolume.Checked);
						continue;
					}

					// Splits at the last colon. "AAPL:$2.5" gives Sym "AAPL" and Num "$2.5"; the
					// "$" sets Dollars and leaves "2.5".
					string Sym = Symbol.Substring(0, Index);
					string Num = Symbol.Substring(Index + 1);
					decimal NumVal = 0;
					bool Dollars = false;
					if (Num.StartsWith("$"))
					{
						Dollars = true;
						Num = Num.Substring(1);
					}
					// Parsing uses the invariant culture, so "." is always the decimal separator
					// whatever the app culture is. NumberStyles.Float also accepts exponents, so
					// "1E3" gives 1000. Only a successful parse replaces the entry with the part
					// before the colon.
					if (Decimal.TryParse(Num, NumberStyles.Float, ci, out NumVal))
					{
						Symbols[I] = Sym;
						SymVols.Add(NumVal);
						SymDollarVols.Add(Dollars);
						continue;
					}

					// If we couldn't parse into a double, that's OK, but use the whole string as a symbol

					SymVols.Add(numVol.Value);
					SymDollarVols.Add(!rbVolume.Checked);
				}


				// First, find and remove all symbols that already exist
				for (int I = Symbols.Count - 1; I >= 0; I--)
				{
					if (this.Symbols.ContainsKey(Symbols[I]))
					{
						IQXPRec Rec = this.Symbols[Symbols[I]];
						Rec.Vol = SymVols[I];
						Rec.DollarVolume = SymDollarVols[I];
						this.Symbols[Symbols[I]] = Rec;
						Symbols.RemoveAt(I);
						SymVols.RemoveAt(I);
						SymDollarVols.RemoveAt(I);
						continue;
					}
				}

				// Now any remaining symbols are new symbols
				for (int I = 0; I < Symbols.Count; I++)
				{
					// New records get the parsed threshold through the constructor, and the dollar
					// flag is set separately just after.
					IQXPRec Rec = new IQXPRec(Symbols[I], true, SymVols[I]);
					Rec.DollarVolume = SymDollarVols[I];
					this.Symbols.Add(Symbols[I], Rec);
				}

				// The grid is rebuilt from this.Symbols. The subscription is refreshed only while
				// quotes are active.
				Populate();

				if (_quotesActive)
					StreamSubscribe(ForceReconnect: false);
			}
			catch (Exception E)
			{
				// Any failure in parsing or updating is shown to the user and not rethrown.
				MTErrorObj Err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, E);
				MTError.AddError(Err);
			}
		}

		/// <summary>
		/// Sets On for each selected row that carries an IQXPRec and mirrors the value into the
		/// colOn cell. Rows without a record are skipped. Unlike ad hoc entry, the resubscribe here
		/// does not depend on _quotesActive.
		/// </summary>
		private void butOn_Click(object sender, EventArgs e)
		{
			foreach (Row Row in Grid.Rows.Selected)
			{
				IQXPRec Rec = Row.UserData as IQXPRec;
				if (Rec != null)
				{
					Rec.On = true;
					Row[colOn] = Rec.On;
				}
			}

			Grid.Refresh();
			OnGridChanged();
			StreamSubscribe(ForceReconnect: false);
		}

		/// <summary>
		/// Mirror of butOn_Click: clears On on the selected records and their colOn cells, then
		/// notifies and resubscribes the same way.
		/// </summary>
		private void butOff_Click(object sender, EventArgs e)
		{
			foreach (Row Row in Grid.Rows.Selected)
			{
				IQXPRec Rec = Row.UserData as IQXPRec;
				if (Rec != null)
				{
					Rec.On = false;
					Row[colOn] = Rec.On;
				}
			}

			Grid.Refresh();
			OnGridChanged();
			StreamSubscribe(ForceReconnect: false);
		}

		/// <summary>
		/// Zeroes Asks, Bids and Mid on the selected records only. No cell is written, and neither
		/// OnGridChanged nor StreamSubscribe is called.
		/// </summary>
		private void butClear_Click(object sender, EventArgs e)
		{
			foreach (Row Row in Grid.Rows.Selected)
			{
				IQXPRec Rec = Row.UserData as IQXPRec;
				if (Rec != null)
					Rec.Asks = Rec.Bids = Rec.Mid = 0;
			}

			Grid.Refresh();
		}

		/// <summary>
		/// With nothing selected it does nothing. A single row is deleted without asking; two or
		/// more rows need confirmation.
		/// </summary>
		private void btDel_Click(object sender, EventArgs e)
		{
			int SelCnt = Grid.Rows.Selected.Count;
			if (SelCnt == 0)
				return;

			if (SelCnt > 1)
			{
				string Message = $"You're about to delete {SelCnt} of the selected symbols. Continue?";
				DialogResult Result = TaskDialog.TaskDialog.ShowTaskDialogBox(
						null,        // owner
						"Removing symbols",          // title
						Message,   // content
						null,   // expanded information
						null,   // footer text
						null,   // check box text
						null,   // verification text
						null,   // radio button 1 text
						null,   // radio button 2 text
						TaskDialog.eTaskDialogButtons.YesNo,
						TaskDialog.eSysIcons.Warning,
						TaskDialog.eSysIcons.Warning,
						0, null);
				// Only an explicit No cancels; any other dialog result goes ahead with the
				// deletion.
				if (Result == DialogResult.No)
					return;
			}

			List<string> Symbols = new List<string>();
			// EndUpdate sits in finally so grid redrawing resumes even if a row removal throws.
			// Symbols are only collected here and are removed from the dictionary after the grid
			// pass.
			this.Grid.BeginUpdate();
			try
			{
				foreach (Row Row in Grid.Rows.Selected)
				{
					if (Row.UserData is IQXPRec Rec)
					{
						Symbols.Add(Rec.Symbol);
						Grid.Rows.Remove(Row);

					}
				}
			}
			finally
			{
				this.Grid.EndUpdate();
			}

			// Removal is by symbol key. Populate and StreamSubscribe then bring the grid and
			// subscriptions in line with what remains.
			foreach (string Symbol in Symbols)
				this.Symbols.Remove(Symbol);

			Populate();
			StreamSubscribe(ForceReconnect: false);
		}


		/// <summary>
		/// Sends the selected symbol to the link group only when a link color is set and exactly
		/// one row is selected. Multi-selection sends nothing.
		/// </summary>
		private void Grid_SelChange(object sender, EventArgs e)
		{
			if (this.SymbolLinkColor != MTLinkColor.None && Grid.Rows.Selected.Count == 1)
			{
				Row Row = Grid.Rows.Selected[0];
				IQXPRec Rec = Row.UserData as IQXPRec;
				if (Rec != null)
				{
					MTSettings.SymbolLinkMgr.SetGroupSymbol(this.SymbolLinkColor, new MTSymbol(Rec.Symbol), "IQXP.SelChanged");
				}
			}
		}

		/// <summary>
		/// Applies the current default threshold and mode to every selected record and writes the
		/// formatted value into colVol. Columns are then auto-resized because the new text can be
		/// wider than before.
		/// </summary>
		private void btSetSelected_Click(object sender, EventArgs e)
		{
			foreach (Row Row in Grid.Rows.Selected)
			{
				IQXPRec Rec = Row.UserData as IQXPRec;
				string Str = numVol.Value.NiceFormat(null, true);
				if (Rec != null)
				{
					Rec.Vol = numVol.Value;
					Rec.DollarVolume = !rbVolume.Checked;
					Row[colVol] = Str;
				}
			}

			AutoResizeAllColumns();
			Grid.Refresh();
		}

		/// <summary>
		/// The balloon opens on mouse down and picHelp_MouseUp hides it, so the help is visible
		/// only while the button is held. The 99999 duration keeps it from timing out first.
		/// </summary>
		private void picHelp_MouseDown(object sender, MouseEventArgs e)
		{
			string Msg = "Enter one or more symbols, separated by comma or space. \r\n\r\n" +
				"Each symbol may contain its own volume or amount threshold, like this: \r\n\r\n" +
				"<b>SYMBOL:100</b> or <b>SYMBOL:$100</b> - where <b>100</b> or <b>$100</b> is the volume or amount threshold. \r\n" +
				"If you don't specify the threshold in the symbol, the default one will be used.";
			if (!string.IsNullOrEmpty(Msg))
			{
				// The tooltip renders markup, so line breaks become <BR>. "\r\n" is replaced first
				// so that each pair yields one <BR> rather than two.
				Msg = Msg.ReplaceAll("\r\n", "<BR>").ReplaceAll("\r", "<BR>").ReplaceAll("\n", "<BR>");
				Msg = "<table border=0><tr><td>" + Msg + "</td></tr></table>";
				DescToolTip.BackgroundGradient = BackgroundGradient.None;
				// Colors are copied from the grid on every show, so the balloon follows the grid's
				// current colors.
				DescToolTip.BackColor = Grid.BackColor;
				DescToolTip.ForeColor = Grid.ForeColor;
				DescToolTip.BorderColor = Grid.ForeColor;
				DescToolTip.IsBalloon = true;
				DescToolTip.Show(Msg, picHelp, e.Location, 99999);
			}
		}


		/// <summary>
		/// The tooltip is created and configured lazily on first access. A failure is logged, not
		/// thrown, and _DescToolTip keeps whatever was assigned before the failure. Once the
		/// constructor has succeeded, later reads do not retry the setup.
		/// </summary>
		public C1SuperTooltip DescToolTip
		{
			get
			{
				if (_DescToolTip == null)
				{
					try
					{
						_DescToolTip = new C1SuperTooltip();
						_DescToolTip.InitialDelay = 0;
						_DescToolTip.ReshowDelay = 700;
						_DescToolTip.UseFading = false;
						_DescToolTip.AutomaticDelay = 0;
						_DescToolTip.AutoPopDelay = 50;
						_DescToolTip.HitTestVisible = true;
						_DescToolTip.IsBalloon = true;
						_DescToolTip.RoundedCorners = true;

						_DescToolTip.UseFading = false;

						_DescToolTip.MaximumWidth = 500;
					}
					catch (Exception err)
					{
						MTErrorObj MTErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, err);
						MTError.AddError(MTErr);
					}
				}
				return _DescToolTip;
			}
		}

		private void picHelp_MouseUp(object sender, MouseEventArgs e)
		{
			DescToolTip.Hide();
		}


		/// <summary>
		/// Draws the last symbol's summary into MainBMP and copies it to the panel. The bitmap is
		/// recreated, with the old one disposed, whenever the panel's client size changes.
		/// </summary>
		private void panLast_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if (ColorSet == null)
					ColorSet = new IQXPColorSet();

				if (MainBMP == null)
				{
					MainBMP = new Bitmap((Int32)panLast.ClientRectangle.Width, (Int32)panLast.ClientRectangle.Height);
					NewBMP = true;
				}
				else if (MainBMP.Width != panLast.ClientRectangle.Width || MainBMP.Height != panLast.ClientRectangle.Height)
				{
					if (MainBMP != null)
						MainBMP.Dispose();
					MainBMP = new Bitmap((Int32)panLast.ClientRectangle.Width, (Int32)panLast.ClientRectangle.Height);
					NewBMP = true;
				}

				// A full redraw happens only for a new bitmap or when NeedToRedrawMainBMP is set;
				// otherwise the cached image is reused. Both flags are cleared only after a redraw
				// succeeds, so a throw means the next paint retries.
				if (NewBMP || NeedToRedrawMainBMP)
				{
					using (Graphics MainGR = Graphics.FromImage(MainBMP))
					{
						MainGR.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						int Wid, Hgt;
						// The top band takes two thirds of the height and is split at half width,
						// with a 5 px gap. For example, a 300x150 panel gives LeftTop
						// (5,5,145,95), RightTop (150,5,145,95), LeftBottom (5,100,150,45) and
						// RightBottom (150,100,145,45).
						Wid = panLast.Width;
						Hgt = panLast.Height;

						int TopBoxHeight = Hgt * 2 / 3;
						int LeftBoxWidth = Wid / 2;
						int FrameGap = 5;

						Rectangle LeftTop = new Rectangle(FrameGap, FrameGap, LeftBoxWidth - FrameGap, TopBoxHeight - FrameGap);
						Rectangle RightTop = new Rectangle(LeftBoxWidth, FrameGap, Wid - FrameGap - LeftBoxWidth, TopBoxHeight - FrameGap);
						Rectangle LeftBottom = new Rectangle(FrameGap, TopBoxHeight, LeftBoxWidth, Hgt - FrameGap - TopBoxHeight);
						Rectangle RightBottom = new Rectangle(LeftBoxWidth, TopBoxHeight, Wid - FrameGap - LeftBoxWidth, Hgt - FrameGap - TopBoxHeight);
						//------------------ Color 0, overall backgroung -----------------------
						int Num = 0;
						IQXPColor Color = ColorSet.Items[Num];
						Rectangle Rect = new Rectangle(0, 0, Wid, Hgt);
						// The background uses a vertical gradient between item 0's two colors. The
						// sound volume graphic is drawn near the lower left in a blend of item
						// 10's color and the gradient's end color.
						using (LinearGradientBrush Brush = new LinearGradientBrush(new Rectangle(0, 0, Wid, Hgt), ColorSet.Items[0].Colors[0], ColorSet.Items[0].Colors[1], LinearGradientMode.Vertical))
						{
							MainGR.FillRectangle(Brush, Rect);
							Color.Detect[0] = Rect;

							System.Drawing.Color c1 = ColorSet.Items[10].Colors[0].Fade(ColorSet.Items[0].Colors[1], 0.5);
							MTUtil.DrawVolume(MainGR, c1, ColorSet.Items[0].Colors[1], 13, Hgt - 40, SoundVolume, GraphLinePoints: 2);
						}

						//------------------ Color 1, Separators -----------------------
						Num = 1;
						Color = ColorSet.Items[Num];
						// Separators are 2 px bars. Each Detect rectangle is inflated by 3 px on
						// every side, so a thin line gets an 8 px wide target.
						Rect = new Rectangle(FrameGap, FrameGap, Wid - FrameGap - FrameGap, 2);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[0] = Rect;

						Rect = new Rectangle(FrameGap, Hgt - FrameGap - 1, Wid - FrameGap - FrameGap, 2);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[1] = Rect;

						Rect = new Rectangle(FrameGap, TopBoxHeight, Wid - FrameGap - FrameGap, 2);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[2] = Rect;

						Rect = new Rectangle(FrameGap, FrameGap, 2, Hgt - FrameGap - FrameGap);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[3] = Rect;

						Rect = new Rectangle(Wid - FrameGap - 1, FrameGap, 2, Hgt - FrameGap - FrameGap);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[4] = Rect;

						Rect = new Rectangle(LeftBoxWidth, FrameGap, 2, TopBoxHeight - FrameGap);
						MainGR.FillRectangle(Color.Brushes[0], Rect);
						Rect.Inflate(3, 3); Color.Detect[5] = Rect;

						//--------------------- Color 2, Last Symbol Text, Left, Top, Text ------------------
						Num = 2;
						Color = ColorSet.Items[Num];
						Rect = LeftTop;
						Rect.Height = Rect.Height / 2;
						// Inset by 1/12 of the width on each side. The symbol font is fitted to
						// MaxSymString only for a new bitmap or a missing font, not to the current
						// symbol.
						int Pad = Rect.Width / 12;
						Rect.X = Rect.X + Pad; Rect.Width = Rect.Width - 2 * Pad;
						if (NewBMP || Color.Font == null)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, MaxSymString, 999);
						}

						string Numeric = LastSymbol;
						SizeF Size = Numeric.Measure(MainGR, Color.Font);
						MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.X, Rect.Center().Y - Size.Height / 2));

						Color.Detect[0] = new RectangleF(Rect.X, Rect.Center().Y - Size.Height / 2, Size.Width, Size.Height);

						// Max caps the price font at 80% of the symbol font. The same chain caps
						// percent change at 80% of change, total volume at 80% of last size, and
						// the labels at 70% of the high/low values.
						float Max = Color.Font.Size;
						// With no last symbol the values are skipped, but fonts and Detect
						// rectangles are still computed.
						bool DontPaint = string.IsNullOrEmpty(LastSymbol);

						//--------------------- Color 3, Last Price (and change), Left, Top, Lower Part ------------------
						Double NumVal = LastSymbolInfo.Last;
						Num = 3;
						Color = ColorSet.Items[Num];
						Rect = LeftTop;
						Rect.Y = Rect.Height / 2;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "0,000.000", Max * 8 / 10);
						}

						Numeric = NumVal.NiceFormat(null, true, double.MaxValue);

						// DecPos counts the digits after the decimal separator. Padding from
						// DigitSpace then makes prices with 0 to 2 decimals occupy the width of 3.
						// For example, "12.5" has DecPos 4-1-2 = 1 and gets 2 pad characters. "12"
						// has DecPos 0 and gets a space, standing in for the separator, plus 3.
						int DecPos = Numeric.IndexOf(MTSettings.AppCulture.NumberFormat.NumberDecimalSeparator);
						if (DecPos == -1)
							DecPos = 0;
						else
							DecPos = Numeric.Length - 1 - DecPos;
						if (DecPos == 0)
							Numeric = Numeric + " " + DigitSpace.Substring(0, 3);
						else if (DecPos < 3)
							Numeric += DigitSpace.Substring(0, 3 - DecPos);
						SizeF PriceSize = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.Right - PriceSize.Width, Rect.Center().Y - Size.Height / 2));

						Color.Detect[0] = new RectangleF(LeftTop.Right - PriceSize.Width, Rect.Center().Y - Size.Height / 2, PriceSize.Width, Size.Height);

						NumVal = LastSymbolInfo.Change;

						//--------------------- Color 6, Change sign and value, Right, Top, Top Part ------------------
						Num = 6;
						Color = ColorSet.Items[Num];
						Rect = RightTop;
						Rect.Height = Rect.Height / 2;
						Pad = Rect.Width / 12;
						Rect.X = Rect.X + Pad; Rect.Width = Rect.Width - 2 * Pad;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "-000.000", 999);
							// Fits the change text, then narrows the box by half a letter height
							// and fits again to leave room at the right edge.
							float Extra = "A".Measure(MainGR, Color.Font).Height;
							Rect.Width = Rect.Width - Convert.ToInt32(Extra / 2);
							Color.SetFontSize(MainGR, panLast.Font, Rect, "-000.000", 999);
						}
						Numeric = NumVal.NiceFormat(null, true, double.MaxValue);
						// Zero counts as positive: it gets "+" and brush 0, while negative values
						// use brush 1.
						if (NumVal >= 0)
							Numeric = "+" + Numeric;
						float X1 = Convert.ToSingle(Rect.X);
						if (X1 < Rect.X) X1 = (float)Rect.X;

						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, NumVal >= 0 ? Color.Brushes[0] : Color.Brushes[1], new PointF(X1, Rect.Center().Y - Size.Height / 2));

						Color.Detect[0] = new RectangleF(X1, Rect.Center().Y - Size.Height / 2, Size.Width, Size.Height);


						float SizeY = Size.Height;
						float Max2 = Color.Font.Size;

						NumVal = LastSymbolInfo.ChangePT;

						//--------------------- Color 7, Change percent and sign, Right, Top, Bottom Part ------------------
						Num = 7;
						Color = ColorSet.Items[Num];
						Rect = RightTop;
						Rect.Y = Rect.Height / 2;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "-00.00%", Max2 * 8 / 10);
						}
						// Two decimals in the app culture, with "%" counted as a trailing digit,
						// hence 4 - PosDec. For example, "+1.23%" has PosDec 6-1-2 = 3 and gets 1
						// pad character.
						Numeric = NumVal.ToString("#0.00", MTSettings.AppCulture) + "%";
						if (NumVal >= 0)
							Numeric = "+" + Numeric;
						int PosDec = Numeric.IndexOf(MTSettings.AppCulture.NumberFormat.NumberDecimalSeparator);
						if (PosDec == -1)
							PosDec = 0;
						else
							PosDec = Numeric.Length - 1 - PosDec;
						if (PosDec == 0)
							Numeric = Numeric + " " + DigitSpace.Substring(0, 3);
						else
							Numeric += DigitSpace.Substring(0, 4 - PosDec);

						SizeF PctSize = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, NumVal >= 0 ? Color.Brushes[0] : Color.Brushes[1], new PointF(Rect.Right - PctSize.Width, Rect.Center().Y - Size.Height / 2));

						Color.Detect[0] = new RectangleF(Rect.Right - PctSize.Width, Rect.Center().Y - Size.Height / 2, PctSize.Width, Size.Height);

						//--------------------- Color 8, Up and Down Arrows, Right, Top ------------------
						Num = 8;
						Color = ColorSet.Items[Num];
						char TickType = LastSymbolInfo.TickType;

						// Arrow height is two thirds of the change text height, capped at 90, and
						// the half-width is a third of that. For example, SizeY 30 gives 20 and
						// about 6.7. Each arrow is three triangles in different shades. Tick types
						// other than 'U' and 'D' draw nothing and leave Detect[0] as it was.
						float HalfArrowHeight = Math.Min(90, SizeY * 2 / 3);
						float HalfArrowWidth = HalfArrowHeight / 3;
						float ArrowCenter = Rect.Right - 2 * HalfArrowWidth;
						float HalfArrowY = RightTop.Center().Y / 2;
						if (TickType == 'U')
						{
							PointF A1 = new PointF(ArrowCenter - HalfArrowWidth, HalfArrowY + HalfArrowHeight / 2);
							PointF A2 = new PointF(ArrowCenter + HalfArrowWidth, HalfArrowY + HalfArrowHeight / 2);
							PointF A3 = new PointF(ArrowCenter, HalfArrowY + HalfArrowHeight / 2 - HalfArrowWidth);
							PointF A4 = new PointF(ArrowCenter, HalfArrowY + HalfArrowHeight / 2 - HalfArrowWidth * 3);
							if (!DontPaint)
							{

								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(26, 89, 0)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A1, A3, A2 });
								}
								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(0, 204, 69)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A1, A4, A3 });
								}
								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(58, 153, 0)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A2, A4, A3 });
								}
							}
							Color.Detect[0] = new RectangleF(A1.X, A4.Y, HalfArrowWidth * 2, HalfArrowHeight);
						}
						else if (TickType == 'D')
						{
							PointF A1 = new PointF(ArrowCenter - HalfArrowWidth, HalfArrowY - HalfArrowHeight / 2);
							PointF A2 = new PointF(ArrowCenter + HalfArrowWidth, HalfArrowY - HalfArrowHeight / 2);
							PointF A3 = new PointF(ArrowCenter, HalfArrowY - HalfArrowHeight / 2 + HalfArrowWidth);
							PointF A4 = new PointF(ArrowCenter, HalfArrowY - HalfArrowHeight / 2 + HalfArrowWidth * 3);
							if (!DontPaint)
							{
								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(254, 53, 0)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A1, A3, A2 });
								}
								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(255, 24, 0)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A1, A4, A3 });
								}
								using (SolidBrush Brush = new SolidBrush(System.Drawing.Color.FromArgb(146, 13, 2)))
								{
									MainGR.FillPolygon(Brush, new PointF[] { A2, A4, A3 });
								}
							}
							Color.Detect[0] = new RectangleF(A1.X, A1.Y, HalfArrowWidth * 2, HalfArrowHeight);
						}

						//--------------------- Color 9, Last Trade Size, Left, Bottom, Top Part ------------------
						NumVal = LastSymbolInfo.LastVol;
						Num = 9;
						Color = ColorSet.Items[Num];
						Rect = LeftBottom;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "00,000", 999);
						}
						Numeric = NumVal.NiceFormat(null, true, double.MaxValue);
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.Right - Size.Width, Rect.Center().Y - Size.Height / 3));

						Color.Detect[0] = new RectangleF(Rect.Right - Size.Width, Rect.Center().Y - Size.Height / 3, Size.Width, Size.Height);


						float MaxV = Color.Font.Size;


						//--------------------- Color 10, Last Volume of the day, Left, Bottom, Bottom Part ------------------
						NumVal = LastSymbolInfo.TotVolume;
						Num = 10;
						Color = ColorSet.Items[Num];
						Rect = LeftBottom;
						Rect.Y = Rect.Top + Rect.Height / 2;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							// The total volume font is fitted to a ten-digit sample and capped at
							// 80% of the last size font.
							Color.SetFontSize(MainGR, panLast.Font, Rect, "2,000,000,000", MaxV * 8 / 10);
						}
						Numeric = NumVal.NiceFormat(null, true, double.MaxValue);
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.Right - Size.Width, Rect.Center().Y - Size.Height / 2));

						Color.Detect[0] = new RectangleF(Rect.Right - Size.Width, Rect.Center().Y - Size.Height / 2, Size.Width, Size.Height);


						//--------------------- Color 12, Last Day's High Price, Right, Bottom, Top Part ------------------
						Num = 12;
						Color = ColorSet.Items[Num];
						Rect = RightBottom;
						// Values sit in the right half of RightBottom: high in the upper half and
						// low in the lower half. The left half holds their labels.
						Rect.Width = Rect.Width / 2;
						Rect.X = Rect.X + Rect.Width;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "0,000.000", 999);
						}
						Numeric = LastSymbolInfo.High.NiceFormat(null, true, double.MaxValue);
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.X, Rect.Center().Y - Size.Height / 4));

						Color.Detect[0] = new RectangleF(Rect.X, Rect.Center().Y - Size.Height / 4, Size.Width, Size.Height);



						// Y11 and Y22 are the vertical centers of the high and low values. The
						// labels below are centered on them, so the values must be drawn before
						// the labels.
						float Y11 = Color.Detect[0].Y + Color.Detect[0].Height / 2;

						//--------------------- Color 12, Last Day's Low Price, Right, Bottom, Bottom Part ------------------
						Rect.Y = RightBottom.Top + RightBottom.Height / 2;
						Numeric = LastSymbolInfo.Low.NiceFormat(null, true, double.MaxValue);
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[1], new PointF(Rect.X, Rect.Center().Y - Size.Height / 2));

						Color.Detect[1] = new RectangleF(Rect.X, Rect.Center().Y - Size.Height / 2, Size.Width, Size.Height);

						float Y22 = Color.Detect[1].Y + Color.Detect[1].Height / 2;


						// MaxHL caps the label font at 70% of the value font.
						float MaxHL = Color.Font.Size;

						//--------------------- Color 11, "High" Text, Right, Bottom, Top Part ------------------
						Num = 11;
						Color = ColorSet.Items[Num];
						Rect = RightBottom;
						Rect.Width = Rect.Width / 2;
						Rect.Height = Rect.Height / 2;
						if (NewBMP)
						{
							Color.SetFontSize(MainGR, panLast.Font, Rect, "High:", MaxHL * 7 / 10);
						}
						Numeric = "High:";
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.Right - Size.Width, Y11 - Size.Height / 2));

						Color.Detect[0] = new RectangleF(Rect.Right - Size.Width, Y11 - Size.Height / 2, Size.Width, Size.Height);

						//--------------------- Color 11, "Low" Text, Right, Bottom, Bottom Part ------------------
						Numeric = "Low:";
						Size = Numeric.Measure(MainGR, Color.Font);
						if (!DontPaint)
							MainGR.DrawString(Numeric, Color.Font, Color.Brushes[0], new PointF(Rect.Right - Size.Width, Y22 - Size.Height / 2));

						Color.Detect[1] = new RectangleF(Rect.Right - Size.Width, Y22 - Size.Height / 2, Size.Width, Size.Height);
					}
					NeedToRedrawMainBMP = false;
					NewBMP = false;
				}
				// The cached bitmap is copied unscaled on every paint. Paint errors are only
				// logged.
				e.Graphics.DrawImageUnscaled(MainBMP, new Point(0, 0));

			}
			catch (Exception err)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, err);
			}
		}
	}
}
