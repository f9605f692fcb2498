/*
 * Draws the link arrows in the two side panels beside the price grid, and one handler serves both
 * panels by checking which one raised the event. Each link's From and To prices become pixel rows
 * through RowFromPrice, the row height and the scroll offset. Each link is then drawn either as a
 * bracket with an arrowhead or as a modify arrow, and square links get their ArrowRect click area
 * refreshed while painting.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class DOMWindow
	{
		private void panRight_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				Graphics g = e.Graphics;
				int panWidth = panLeft.Width - 1;

				Pen pn = Paintbox.Pen(Grid.Styles.EmptyArea.ForeColor);
				Brush br = Paintbox.Brush(Grid.Styles.EmptyArea.ForeColor);

				OldModifyLinkOnLeft = ModifyLinkOnLeft;
				OldModifyLinkOnRight = ModifyLinkOnRight;

				if (sender == panLeft)
				{
					// Bracket depth in pixels is 8 when there are more than two links and 10
					// otherwise. It grows by 2 for each entry and is capped at panWidth - 2, so
					// nested brackets stay apart.
					int arrowX = NumLeft > 2 ? 8 : 10;
					// Index -1 is the modify link, skipped when its From price is 0. Indices 0 to
					// NumLeft-1 are the stored links, and NumLeft is the dragged link, drawn only
					// while DraggingLink is -1.
					for (int l = -1; l < NumLeft + 1; l++)
					{
						if (l == -1 && ModifyLinkOnLeft.From == 0d) continue;
						if (l == NumLeft && DraggingLink != -1) break;
						if (l == NumLeft)
						{
							// Averages the volume background's RGB. Above 128 the drag link uses
							// blue, otherwise sky blue, and this pen and brush are also used for
							// the moving-order arrow below.
							int lum = (scheme.BackColorVol.R + scheme.BackColorVol.G + scheme.BackColorVol.B) / 3;
							pn = Paintbox.Pen(lum > 128 ? Color.Blue : Color.SkyBlue, 2);
							br = Paintbox.Brush(lum > 128 ? Color.Blue : Color.SkyBlue);
						}
						Link oneLink = l == -1 ? ModifyLinkOnLeft : l == NumLeft ? DragLeft : LinksOnLeft[l];
						// Vertical centre of the price's row: for row 7, RowHeight 20 and scroll Y
						// -100, this gives 7*20 - 100 + 10 = 50.
						int rowY1 = RowFromPrice(oneLink.From) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;
						int rowY2 = RowFromPrice(oneLink.To) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;

						if (oneLink.Square)
						{
							pn.DashStyle = oneLink.Relationship ? DashStyle.Dash : DashStyle.Solid;
							pn.Width = oneLink.Relationship ? 2 : 1;
							// On the same row the link is a straight line across the panel.
							// Otherwise it is a bracket from the edge out to arrowX and back, with
							// an arrowhead outline drawn with a solid 1 px pen.
							if (rowY1 == rowY2)
							{
								g.DrawLines(pn, new[] { new Point(panWidth, rowY1), new Point(0, rowY1) });
							}
							else
							{
								g.DrawLines(pn, new[] { new Point(panWidth, rowY1), new Point(panWidth - arrowX, rowY1), new Point(panWidth - arrowX, rowY2), new Point(panWidth, rowY2) });

								pn.DashStyle = DashStyle.Solid;
								pn.Width = 1;
								g.DrawLines(pn, new[] { new Point(panWidth, rowY2), new Point(panWidth - 4, rowY2 - 4), new Point(panWidth - 4, rowY2 + 4), new Point(panWidth, rowY2) });
							}
							g.FillPolygon(br, new[] { new Point(panWidth - 4, rowY2 - 4), new Point(panWidth - 4, rowY2 + 4), new Point(panWidth, rowY2) });
							oneLink.ArrowRect = new Rectangle(0, rowY2 - 6, panWidth, 12);
							// Only stored links are written back, so LinksOnLeft keeps the new
							// ArrowRect; the modify and drag links are not written back.
							if (l >= 0 && l < NumLeft) LinksOnLeft[l] = oneLink;
						}
						else
						{
							DrawModifyArrow(g, panWidth, panWidth, rowY1, rowY2, false, pn);
						}
						arrowX += 2;
						if (arrowX > panWidth - 2) arrowX = panWidth - 2;
					}
				}

				else if (sender == panRight)
				{
					// Mirrors the left panel: brackets open from x = 0 to the right, and the
					// dragged link is drawn only while DraggingLink is 1.
					int arrowX = NumRight > 2 ? 8 : 10;
					for (int l = -1; l < NumRight + 1; l++)
					{
						if (l == -1 && ModifyLinkOnRight.From == 0d) continue;
						if (l == NumRight && DraggingLink != 1) break;
						if (l == NumRight)
						{
							int lum = (scheme.BackColorVol.R + scheme.BackColorVol.G + scheme.BackColorVol.B) / 3;
							pn = Paintbox.Pen(lum > 128 ? Color.Blue : Color.SkyBlue, 2);
							br = Paintbox.Brush(lum > 128 ? Color.Blue : Color.SkyBlue);
						}
						Link oneLink = l == -1 ? ModifyLinkOnRight : l == NumRight ? DragRight : LinksOnRight[l];
						int rowY1 = RowFromPrice(oneLink.From) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;
						int rowY2 = RowFromPrice(oneLink.To) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;
						if (oneLink.Square)
						{
							pn.DashStyle = oneLink.Relationship ? DashStyle.Dash : DashStyle.Solid;
							pn.Width = oneLink.Relationship ? 2 : 1;
							if (rowY1 == rowY2)
							{
								g.DrawLines(pn, new[] { new Point(panWidth, rowY1), new Point(0, rowY1) });
							}
							else
							{
								g.DrawLines(pn, new[] { new Point(0, rowY1), new Point(arrowX, rowY1), new Point(arrowX, rowY2), new Point(0, rowY2) });

								pn.DashStyle = DashStyle.Solid;
								pn.Width = 1;
								g.DrawLines(pn, new[] { new Point(0, rowY2), new Point(4, rowY2 - 4), new Point(4, rowY2 + 4), new Point(0, rowY2) });
							}
							g.FillPolygon(br, new[] { new Point(4, rowY2 - 4), new Point(4, rowY2 + 4), new Point(0, rowY2) });
							oneLink.ArrowRect = new Rectangle(0, rowY2 - 6, panWidth, 12);
							if (l >= 0 && l < NumRight) LinksOnRight[l] = oneLink;
						}
						else
						{
							pn.DashStyle = oneLink.Relationship ? DashStyle.Dash : DashStyle.Solid;
							DrawModifyArrow(g, 0, panWidth, rowY1, rowY2, true, pn);
						}
						arrowX += 2;
						if (arrowX > panWidth - 2) arrowX = panWidth - 2;
					}
				}

				// While an order is being moved, an arrow runs from its position price to the
				// target price, on the left panel for buys and the right for sells. Nothing is
				// drawn when both prices map to the same row or the target is zero.
				if (MovingCap != null)
				{
					int rowY1 = RowFromPrice(MovingCap.PositionPrice) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;
					int rowY2 = RowFromPrice((double)MovingCapPrice) * Grid.RowHeight + Grid.ScrollPosition.Y + Grid.RowHeight / 2;
					if (rowY1 != rowY2 && MovingCapPrice != decimal.Zero)
					{
						if (sender == panLeft && MovingCap.BuySide) DrawModifyArrow(g, panWidth, panWidth, rowY1, rowY2, false, pn);
						else if (sender == panRight && !MovingCap.BuySide) DrawModifyArrow(g, 0, panWidth, rowY1, rowY2, true, pn);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
			}
		}
	}
}
