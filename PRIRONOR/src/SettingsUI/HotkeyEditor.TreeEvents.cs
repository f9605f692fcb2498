/*
 * Paints the hotkey tree of variables and conditionals, handles mouse input on it, and runs its
 * in-place editor. Tree_DrawNode draws each row and stores hit-test x ranges on the node's
 * HotkeyNodeTag: the error squiggles, the plus box, and the boundary between name and expression.
 * The mouse handlers read those ranges back to show help tooltips, add an ELSE row, or open the
 * txtTreeEdit overlay over the name or the expression. HideTreeEditor commits that edit, either
 * renaming a variable across every panel or rewriting the expression, and then revalidates.
 * Reordering, deleting and panel moves rearrange nodes or controls and then refresh layout and
 * buttons.
 */
using C1.Win.C1Ribbon;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : MTManagedWindow, IContentWin
    {
		//     ===========================================================================
		private void Tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			// do our own node-painting.
			//
			try
			{
				// VAR and COND rows keep "name:expression" in their text; GetVarName and
				// GetExpression split it, and HideTreeEditor rebuilds it the same way.
				string sInfo = e.Node.Text;
				HotkeyNodeTag tag;
				// A node without a HotkeyNodeTag gets a throwaway tag, so the coordinates written
				// below are lost and that row cannot be hit-tested later.
				if (e.Node.Tag is HotkeyNodeTag) tag = e.Node.Tag as HotkeyNodeTag;
				else tag = new HotkeyNodeTag(sInfo);

				Graphics g = e.Graphics;
				Rectangle r = e.Bounds;						// clicable area
				if (r.X < 1) return;			// this fixes a treeview bug where 1st time thru collapsed nodes aren't drawn correctly

				string sVar = GetVarName(sInfo, true);
				string sExp = GetExpression(sInfo, true);
				Color bk = e.Node.IsSelected ? sectionVars.TopColor : Tree.BackColor;
				// minvarwidth is measured once from the tree font and then reused, both as the
				// minimum name column for VAR rows and as the width of the name edit box.
				if (minvarwidth == 0) minvarwidth = Convert.ToInt32("A long variable".Measure(Tree.Font).Width);
				using (SolidBrush brbk = new SolidBrush(bk))
				{
					using (SolidBrush brfk = new SolidBrush(Tree.ForeColor))
					{
						using (Font fnb = new Font(Tree.Font.FontFamily, Tree.Font.Size, FontStyle.Bold))
						{
							using (Font fni = new Font(Tree.Font.FontFamily, Tree.Font.Size, FontStyle.Underline))
							{
								using (Pen pnfk = new Pen(Tree.ForeColor))
								{
									//== keep track of draw coords for clicking
									//
									tag.LeftX = r.X;
									tag.StartX = r.X;
									tag.TopX = r.Y;
									// Every hotspot is reset on each paint so a cleared error or a
									// removed plus box stops raising tooltips; the zeroed [0,0]
									// ranges only match at p.X == 0, which Tree_MouseMove rejects.
									tag.HintX2 = tag.HintX1 = tag.RedLineX4 = tag.RedLineX3 = tag.RedLineX2 = tag.RedLineX1 = 0;
									if (tag.Which == "COND")
									{
										int x1 = r.X;
										int x2 = x1 + Convert.ToInt32(g.MeasureString(sVar, Tree.Font).Width) + 6;
										// RightX records the natural end of the name before any
										// widening, so double-click hit-testing uses the unwidened
										// boundary.
										tag.RightX = x2;
										// ShowTreeEditor sets ForceRightX while the name is being
										// edited. For example, a 50 px name at r.X=20 gives x2=76,
										// but a ForceRightX of 130 moves the expression to 130,
										// clear of the edit box.
										if (tag.ForceRightX > x2) x2 = tag.ForceRightX;		// expanding var
										int x3 = x2 + Convert.ToInt32(g.MeasureString(sExp, fnb).Width) + 6;
										// The fill starts at x=0 across the full tree width, so
										// the selection colour covers the indentation area too.
										g.FillRectangle(brbk, new Rectangle(0, r.Top, Tree.Width - 2, r.Height));
										g.DrawString(sVar, Tree.Font, brfk, new Point(x1, r.Y));
										g.DrawString(sExp, fnb, brfk, new Point(x2, r.Y));
										g.DrawRectangle(pnfk, new Rectangle(r.X, r.Y, x3 - r.X, r.Height - 2));
										if (!string.IsNullOrEmpty(tag.sError2))
										{
											// The squiggle is at least 20 px wide, so an empty or
											// very short expression still shows a mark that can be
											// hovered.
											if (x3 - x2 < 20) x3 = x2 + 20;
											MTUtil.DrawSquigglyRedLine(g, x2, x3, r.Bottom - 4);
											// These x ranges are what Tree_MouseMove compares
											// against to show the error tooltip.
											tag.RedLineX3 = x2;
											tag.RedLineX4 = x3;
										}
									}
									else if (tag.Which == "VAR")
									{
										int x1 = r.X;
										// The name column is never narrower than minvarwidth, so
										// short names leave their expressions lined up. With
										// minvarwidth 90 and a 40 px name, x2 = r.X + 96.
										int x2 = x1 + Math.Max(minvarwidth, Convert.ToInt32(g.MeasureString(sVar, fni).Width)) + 6;
										int x2b = x2;
										tag.RightX = x2b;
										if (tag.ForceRightX > x2b) x2b = tag.ForceRightX;		// expanding var
										int x3 = x2b + Convert.ToInt32(g.MeasureString(sExp, fnb).Width);
										g.FillRectangle(brbk, new Rectangle(0, r.Top, Tree.Width - 2, r.Height));
										g.DrawString(sVar, fni, brfk, new Point(x1, r.Y));
										if (!string.IsNullOrEmpty(tag.sError1))
										{
											// Only the squiggle end is widened here; RightX was
											// already stored from the unwidened x2.
											if (x2 - r.X < 20) x2 = r.X + 20;
											// An sError1 that starts with "!" selects the
											// alternate squiggle style passed as the trailing true
											// argument.
											if (tag.sError1.StartsWith("!"))
											{
												MTUtil.DrawSquigglyRedLine(g, r.X, x2, r.Bottom - 4, true);          // orange sq line
											}
											else MTUtil.DrawSquigglyRedLine(g, r.X, x2, r.Bottom - 4);
											tag.RedLineX1 = r.X;
											tag.RedLineX2 = x2;
										}
										// The expression starts at x2b, which may have been pushed
										// right by ForceRightX.
										g.DrawString(sExp, fnb, brfk, new Point(x2b, r.Y));
										if (!string.IsNullOrEmpty(tag.sError2))
										{
											if (x3 - x2b < 20) x3 = x2b + 20;
											MTUtil.DrawSquigglyRedLine(g, x2b, x3, r.Bottom - 4);
											tag.RedLineX3 = x2b;
											tag.RedLineX4 = x3;
										}
									}
									else
									{
										// Any other row (IF, THEN, ELSE, headings) is drawn as
										// plain text, and its fill starts at x=1.
										g.FillRectangle(brbk, new Rectangle(1, r.Top, Tree.Width - 2, r.Height));
										g.DrawString(sInfo, Tree.Font, brfk, new Point(r.X, r.Y));
										// An AddPlus row gets a plus box after its text. The box
										// bounds serve as the click area for adding ELSE and as
										// the hint-tooltip range.
										if (tag.AddPlus)
										{
											int xx = r.X + Convert.ToInt32(g.MeasureString(sInfo, Tree.Font).Width);
											xx += 12;
											int yy = r.Top + (r.Height / 2) - 2;
											// The box size is kept even, for example height 18 or
											// 19 gives ww = 18 - 6 = 12, centred on xx.
											int ww = (r.Height / 2) * 2 - 6;
											// draw it as an open square plus-sign
											g.DrawLine(pnfk, xx - 3, yy, xx + 3, yy);
											g.DrawLine(pnfk, xx, yy - 3, xx, yy + 3);
											g.DrawRectangle(pnfk, new Rectangle(xx - ww / 2, yy - ww / 2, ww, ww));
											// LeftX is overwritten here, so on AddPlus rows only
											// the box itself reacts to clicks.
											tag.LeftX = xx - ww / 2;
											tag.RightX = xx + ww / 2;
											tag.HintX1 = xx - ww / 2;
											tag.HintX2 = xx + ww / 2;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception x)
			{
				// Painting failures are only logged, while the click handlers use ShowToUser.
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}

		//     ===========================================================================
		private void Tree_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// The position is mapped through screen coordinates, so it stays correct whichever
				// control raised the event.
				Point p = Tree.PointToClient((sender as Control).PointToScreen(e.Location));
				TreeNode tn = Tree.GetNodeAt(p);
				// A tooltip that belongs to another node is hidden as soon as the pointer reaches
				// a different row.
				if (tn != HelpToolTipNode && HelpToolTipShown) HelpToolTipHide();
				if (tn == null)
				{
					delPic.Visible = false;
				}
				else
				{
					string sWhich = GetTag(tn);
					HotkeyNodeTag tag = tn.Tag is HotkeyNodeTag ? tn.Tag as HotkeyNodeTag : new HotkeyNodeTag("-");
					// delPic sits just left of the row's painted start (StartX from the last
					// paint). Tree.Top is added because delPic is positioned outside the tree's
					// own coordinates.
					delPic.Location = new Point(tag.StartX - 3 - delPic.Width, Tree.Top + tn.Bounds.Top);
					delPic.Tag = tn;
					// THEN and COND rows never offer the delete picture; delPic.Tag carries the
					// hovered node to delPic_Click.
					delPic.Visible = sWhich != "THEN" && sWhich != "COND";
					delPic.BringToFront();
				}
				if (tn != null)
				{
					if (tn.Tag != null && tn.Tag is HotkeyNodeTag)
					{
						HotkeyNodeTag tag = tn.Tag as HotkeyNodeTag;
						// X of 0 is skipped because it would fall inside every zeroed hotspot
						// range.
						if (p.X == 0) return;
						// The name squiggle is checked first, then the expression squiggle, then
						// the plus-box hint; the offsets position the tooltip.
						if (p.X >= tag.RedLineX1 && p.X <= tag.RedLineX2)
						{
							HelpToolTipShowForNode(tn, tag.RedLineX1 + 10);
						}
						else if (p.X >= tag.RedLineX3 && p.X <= tag.RedLineX4)
						{
							HelpToolTipShowForNode(tn, tag.RedLineX3 + 10);
						}
						else if (p.X >= tag.HintX1 && p.X <= tag.HintX2)
						{
							HelpToolTipShowForNode(tn, tag.HintX1 + 2, true);
						}
					}
				}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}


		private void Tree_MouseLeave(object sender, EventArgs e)
		{
			try
			{
				Point p = Tree.PointToClient(Cursor.Position);
				// Only a real exit clears delPic.Tag, so a later click on delPic cannot act on a
				// row the pointer has left.
				if (Tree.ClientRectangle.Contains(p)) return;               // ignore this bogus MouseLeave event
				delPic.Visible = false;
				delPic.Tag = null;
				// ...don't hide Help...
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}

		}
		//     ===========================================================================
		private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				// Any open edit is committed before the selection changes what the buttons apply
				// to.
				HideTreeEditor();
				TreeNode tn = Tree.SelectedNode;
				bool bUp = true;
				bool bDn = true;
				string sWhich = GetTag(tn);
				btAddSimple.Enabled = sWhich != "IF" && sWhich != "COND";			// sep if
				// These rows have fixed positions, so both move buttons are disabled.
				if(sWhich == "THEN" || sWhich == "ELSE" || sWhich == "COND" || sWhich == "Conditionals")
				{
					bUp = false;
					bDn = false;
				}
				else if (sWhich == "VAR" || sWhich == "COND" || sWhich == "IF")
				{
					// Nodes move only within their own sibling list. A top-level node can move
					// down only when the next top-level node is a VAR.
					bUp = tn.Index > 0;			// cant move COND:EXP past 1st VAR
					if (tn.Parent != null) bDn = tn.Index < tn.Parent.Nodes.Count - 1;
					else
					{
						bDn = false;
						if (tn.Index < Tree.Nodes.Count - 1 && GetTag(Tree.Nodes[tn.Index + 1]) == "VAR") bDn = true;
					}
				}
				btUp.Visible = true; btDn.Visible = true;
				btUp.Enabled = bUp; btDn.Enabled = bDn;
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void btUp_Click(object sender, EventArgs e)
		{
			try
			{
				// Returning while disabled enforces the limits computed in Tree_AfterSelect, which
				// keep Insert(i - 1) in range.
				if (!btUp.Enabled) return;
				HideTreeEditor();
				TreeNode tn = Tree.SelectedNode;
				int i = tn.Index;
				if (tn.Parent == null)
				{
					// Removing first and then inserting at i-1 swaps the node with its previous
					// sibling; a node at index 2 ends up at index 1.
					Tree.Nodes.RemoveAt(i);
					Tree.Nodes.Insert(i - 1, tn);
				}
				else
				{
					TreeNode pn = tn.Parent;
					pn.Nodes.RemoveAt(i);
					pn.Nodes.Insert(i - 1, tn);
				}
				// Reselecting restores the selection lost by the removal and raises AfterSelect,
				// which recomputes the move buttons.
				Tree.SelectedNode = tn;
				ForceDirty = true;
				DoBottomButtons();
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void btDn_Click(object sender, EventArgs e)
		{
			try
			{
				if (!btDn.Enabled) return;
				HideTreeEditor();
				TreeNode tn = Tree.SelectedNode;
				int i = tn.Index;
				if (tn.Parent == null)
				{
					Tree.Nodes.RemoveAt(i);
					// After RemoveAt(i), inserting at i+1 places the node after its old next
					// sibling: with A,B,C and B at 1, removal gives A,C and insertion gives A,C,B.
					Tree.Nodes.Insert(i + 1, tn);
				}
				else
				{
					TreeNode pn = tn.Parent;
					pn.Nodes.RemoveAt(i);
					pn.Nodes.Insert(i + 1, tn);
				}
				Tree.SelectedNode = tn;
				ForceDirty = true;
				DoBottomButtons();
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void Tree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			// Collapse is always cancelled, which keeps every node visible; the height code sizes
			// the tree from GetNodeCount(true) times ItemHeight.
			e.Cancel = true;
		}
		//     ===========================================================================
		public void MovePanel(CommandPanel pan, int dir)
		{
			try
			{
				// dir steps to the neighbouring panel. A neighbour outside the list throws, and
				// the exception is caught and logged.
				int n = _commandSections.IndexOf(pan);
				CommandPanel p = _commandSections[n];
				_commandSections[n] = _commandSections[n + dir];
				_commandSections[n + dir] = p;

				// i know, its a hack, bleh!
				for (n = flowPanel.Controls.Count - 1; n >= 0; n--)
				{
					// Trailing CommandPanel controls are stripped from the end of flowPanel up to
					// the first non-panel control, then re-added in list order.
					if (!(flowPanel.Controls[n] is CommandPanel)) break;
					flowPanel.Controls.Remove(flowPanel.Controls[n]);
				}
				foreach (Control q in _commandSections) flowPanel.Controls.Add(q);
				ResizeFlowPanel();
				DoBottomButtons();
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void delPic_Click(object sender, MouseEventArgs e)
		{
			try
			{
				HideTreeEditor();
				// The Tag is null after a genuine MouseLeave, so a click then does nothing.
				if (delPic.Tag == null || !(delPic.Tag is TreeNode)) return;
				TreeNode tn = delPic.Tag as TreeNode;
				TreeNode pn = tn.Parent;
				if (pn == null)
				{
					Tree.Nodes.Remove(tn);
				}
				else
				{
					pn.Nodes.Remove(tn);
				}
				// The tree is resized to fit all rows, for example 7 nodes at 18 px give a height
				// of 129.
				Tree.Size = new Size(sectionVars.Width, (Tree.GetNodeCount(true)) * Tree.ItemHeight + 3);
				sectionVars.OpenedHeight = sectionVars.AutoSize;
				ValidateTheHotKey();
				ResizeFlowPanel();
				Tree.Invalidate();
				DoBottomButtons();

			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void Tree_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				HideTreeEditor();
				if (e.Button == MouseButtons.Right)
				{
					// TreeMenuPanel records which panel the context menu will act on.
					TreeMenuPanel = sectionVars;
					TreeMenu.Show(Tree, e.Location, ToolStripDropDownDirection.BelowRight);
					return;
				}
				else if (e.Button == MouseButtons.Left)
				{
					TreeNode tn = Tree.GetNodeAt(e.Location);
					Tree.SelectedNode = tn;
					string sWhich = GetTag(tn);
					HotkeyNodeTag tag = tn.Tag as HotkeyNodeTag;
					// The strict bounds mean a click exactly on the box edge does not add ELSE.
					bool bAddElse = tag != null && tag.AddPlus && e.Location.X < tag.RightX && e.Location.X > tag.LeftX;
					if (bAddElse)
					{
						TreeNode tn2 = new TreeNode("ELSE");
						tn2.Tag = new HotkeyNodeTag("ELSE");
						Tree.Height += Tree.ItemHeight;
						// ELSE is appended as the last child of the plus row's parent.
						tn.Parent.Nodes.Add(tn2);
						Tree.SelectedNode = tn2;
						Tree.Size = new Size(sectionVars.Width, (Tree.GetNodeCount(true)) * Tree.ItemHeight + 3);
						sectionVars.OpenedHeight = sectionVars.AutoSize;
						ResizeFlowPanel();
						ValidateTheHotKey();
						Tree.Invalidate();
					}
					else
					{
						// Just clicking on "Then:" will add a sibling
						//
						if (sWhich == "THEN" || sWhich == "ELSE")
						{
							// Clicking an empty THEN or ELSE row queues an Add Simple through
							// UIPost instead of calling it directly.
							if (tn.Nodes != null && tn.Nodes.Count == 0)
							{
								UIPost((obj) => { btAddSimple_Click(btAddSimple, new EventArgs()); });
							}
						}
					}
					HelpToolTipHide();
					// A single left click is also routed to the double-click handler, so one click
					// opens the editor on VAR and COND rows.
					Tree_MouseDoubleClick(Tree, e);
				}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		private void Tree_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			try
			{
				HideTreeEditor();
				TreeNode tn = Tree.SelectedNode;
				string sWhich = GetTag(tn);
				// Only VAR and COND rows can be edited.
				if (sWhich != "VAR" && sWhich != "COND") return;

				HotkeyNodeTag tag = tn.Tag as HotkeyNodeTag;
				// The name area runs from LeftX to the natural name end RightX, as recorded at the
				// last paint.
				if (tag.Which == "VAR" && e.Location.X >= tag.LeftX && e.Location.X < tag.RightX)	// dbl-clicking on Variable name
				{
					ShowTreeEditor(tn, 1);
				}
				else if (tag.Which == "VAR" && e.Location.X >= tag.RightX)							// dbl-clicking on Variable exp
				{
					ShowTreeEditor(tn, 2);
				}
				else
				{
					// Conditionals:cond the click on the right side of Conditional: is in the tag.RightX area and the tag.Which is COND
					ShowTreeEditor(tn, 2);
				}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}

		//     ===========================================================================
		private void VScroll_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				// For global variables the first control is collapsed to zero height.
				if (IsGlobalVars) flowPanel.Controls[0].Height = 0;
				// The first control is shifted up by the scroll value and each visible control is
				// stacked 4 px below the previous one. With scroll 100 and a first control 300 px
				// high, the next control is placed at 204.
				flowPanel.Controls[0].Top = -VScroll.Value;
				int yy = flowPanel.Controls[0].Bottom;
				for (int w = 1; w < flowPanel.Controls.Count; w++) if (flowPanel.Controls[w].Visible)
					{
						flowPanel.Controls[w].Top = yy + 4;
						yy = flowPanel.Controls[w].Bottom;
					}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			try
			{
				if (VScroll.Visible)
				{
					// With the standard 120 wheel delta, one notch gives clicks = 1, which scrolls
					// 24 px up, and -240 scrolls 48 px down. The value is clamped to Maximum -
					// LargeChange, the highest value a ScrollBar reaches by dragging.
					int clicks = Convert.ToInt32((double)e.Delta / (double)SystemInformation.MouseWheelScrollDelta);
					VScroll.Value = Math.Max(VScroll.Minimum, Math.Min(VScroll.Maximum - VScroll.LargeChange, VScroll.Value - clicks * 24));
				}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		//     ===========================================================================
		public void HideTreeEditor(bool SaveIt = true)
		{
			try
			{
				btEdit.Visible = false;
				// Nothing happens unless the box is visible, so the repeated calls from every
				// handler do nothing after the first.
				if (txtTreeEdit.Visible)
				{
					TreeNode tn = txtTreeEdit.Tag as TreeNode;			// could be null
					if (tn != null)
					{
						HotkeyNodeTag tag = tn.Tag as HotkeyNodeTag;	// restore eownlargement of text boxes
						// Clearing ForceRightX lets the next paint return the row to its natural
						// layout after a name edit.
						if (tag != null) tag.ForceRightX = 0;
					}
					if (SaveIt)
					{
						bool bNoChanges = false;
						string sText = TrimText(txtTreeEdit.Text);
						if (tn != null)
						{
							// ShowingTreeEditor is 1 while the name is edited and 2 while the
							// expression is edited.
							if (ShowingTreeEditor == 1)
							{
								// Empty text leaves the old name in place. GetAllNodes refreshes
								// the node lists used for uniqueness and renaming.
								if (!string.IsNullOrEmpty(sText))
								{
									GetAllNodes();
									string oldText = GetVarName(tn.Text, true);
									sText = MakeUniqueVarName(tn, sText);			// always make unique...allows rename of dup always
									if (oldText != sText)
									{
										// rename this variable and all vars mentioned in expressions
										bool bRenamed = ReplaceAllVars(tn, VarsNodeList, oldText, sText, false);
										if (bRenamed)
										{
											// now refresh the watch var registrations
											foreach (CommandPanel pan in _commandSections) ReplaceAllVars(null, pan.VarsNodeList, oldText, sText, true);
										}
									}
									else bNoChanges = true;
								}
							}
							else
							{
								if (!string.IsNullOrEmpty(sText))
								{
									// The row text is rebuilt as name + ":" + expression; an
									// unchanged expression counts as no change.
									if (GetExpression(tn.Text, true) != sText) tn.Text = GetVarName(tn.Text, true) + ":" + sText;
									else bNoChanges = true;
								}
							}
						}
						// bNoChanges is set only when the text matched, so empty text or a missing
						// node still leads to revalidation.
						if (!bNoChanges)
						{
							ValidateTheHotKey();		// also redraw the tree and resize etc.
						}
					}
					txtTreeEdit.Visible = false;
				}
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
		public List<LookupSymbols.SymbolItem> GetPassList()
		{
			// The constructor copies HotkeyRun.PasteVarNameDesc, which maps names to their
			// descriptions.
			Dictionary<string, string> passList = new Dictionary<string, string>(HotkeyRun.PasteVarNameDesc);	// , Desc
			// The list starts with VarNames, then adds the paste names, the fixed built-ins, and
			// one "group:" entry for each MTLinkColor name except LAST, sorted alphabetically.
			List<LookupSymbols.SymbolItem> passList2 = new List<LookupSymbols.SymbolItem>(VarNames);

			foreach (KeyValuePair<string, string> p in passList) passList2.Add(new LookupSymbols.SymbolItem(p.Key, "", p.Value));
			passList2.Add(new LookupSymbols.SymbolItem("Default", "", "Default value from the hotkey's window for some parameters"));
			passList2.Add(new LookupSymbols.SymbolItem("CurrentSpInst", "", "the Special Instructions setting on the current order being modified (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("CurrentTIF", "", "the TIF (Time in Force) setting on the current order being modified (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderPrice", "", "the Price on the current order being modified (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderType", "", "the Type of the current order being modified (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderQty", "", "the Quantity on the current order being modified (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderIsBuy", "", "true if the current order being modified is a BUY order (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderIsSell", "", "true if the current order being modified is a SELL order (for ChangeOrder only)"));
			passList2.Add(new LookupSymbols.SymbolItem("OrderIsUnsent", "", "true if the current order being modified has not been sent to broker yet (for ChangeOrder only)"));

			string[] nms = System.Enum.GetNames(typeof(MTLinkColor));
			Array.Sort(nms);
			for (int i = 0; i < nms.Length; i++)
			{
				if (nms[i] != "LAST") passList2.Add(new LookupSymbols.SymbolItem("group:" + nms[i], "", "Symbol associated with " + nms[i] + " colored group"));
			}
			return passList2;
		}
		private void ShowTreeEditor(TreeNode node, int which)
		{
			try
			{
				txtTreeEdit.BackColor = InputBackColor;
				txtTreeEdit.ForeColor = InputForeColor;
				if (which == 1)
				{
					// Name editing gets an empty lookup list, and expression editing gets the full
					// list from GetPassList.
					txtTreeEdit.ForceLookup = new List<LookupSymbols.SymbolItem>();
					txtTreeEdit.FromHotkeyEditor = true;
				}
				else
				{
					txtTreeEdit.ForceLookup = GetPassList();
					txtTreeEdit.FromHotkeyEditor = true;
				}
				HotkeyNodeTag tag;

				// Every other panel's editor is closed first, so only one overlay is open at a
				// time.
				foreach (CommandPanel pan in _commandSections) pan.HideTreeEditor();
				tag = node.Tag as HotkeyNodeTag;
				ShowingTreeEditor = which;
				if (which == 1)
				{
					// ForceRightX is set to the box's right edge + 6, so the next paint moves the
					// expression past the name box.
					txtTreeEdit.Width = minvarwidth + 2;
					txtTreeEdit.Text = GetVarName(node.Text, true);
					txtTreeEdit.Location = new Point(tag.LeftX, tag.TopX - 2);
					(node.Tag as HotkeyNodeTag).ForceRightX = txtTreeEdit.Right + 6;		// grow for conditionals
					btEdit.Visible = false;
				}
				else
				{
					// The expression box starts at RightX and its width is capped at 240 and at
					// the space left for btEdit. With a 400 px tree, RightX 120 and a 24 px
					// btEdit, the width is min(240, 254) = 240.
					txtTreeEdit.Width = Math.Min(240, Tree.Width - tag.RightX - 2 - btEdit.Width);
					txtTreeEdit.Text = GetExpression(node.Text, true);
					txtTreeEdit.Location = new Point(tag.RightX, tag.TopX - 2);
					btEdit.Height = txtTreeEdit.Height;
					// Tree.Top is added because btEdit is placed in coordinates offset from the
					// text box's by the tree's top.
					btEdit.Location = new Point(txtTreeEdit.Left + txtTreeEdit.Width - 1, txtTreeEdit.Top + Tree.Top);
					btEdit.BorderColor = btAddCond.BorderColor;
					btEdit.BorderStyle = BorderStyle.FixedSingle;
					btEdit.Visible = true;
					btEdit.BringToFront();
					(node.Tag as HotkeyNodeTag).ForceRightX = 0;
				}
				// The Tag links the box back to its node so HideTreeEditor knows which row to
				// update.
				txtTreeEdit.Tag = node;
				// A TIFDate expression shows a date-format watermark.
				if (GetExpression(node.Text, true) == "TIFDate") txtTreeEdit.Watermark = "yyyy-mm-dd";
				else txtTreeEdit.Watermark = null;
				txtTreeEdit.SelectAll();
				txtTreeEdit.Visible = true;
				// The node is scrolled into view before focus moves to the box.
				MakeNodeVisible(node, VarsNodeList);
				txtTreeEdit.Focus();
			}
			catch (Exception x)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
					null, null, x, null);
				MTError.AddError(err);
			}
		}
	}
}
