/*
 * Runs the hotkey editor window's keyboard navigation, dirty tracking, help tooltips and its
 * Apply, OK, Cancel, Reset and close flow. The edited state lives in the controls (name, button
 * text and color, descriptions, window-type checkboxes, the variables tree and the command
 * panels). GenerateJSON and MakeHotkeyRec turn that state into JSON and a hotkey record, and
 * IsDirty compares them with CurrentKey, which DoBottomButtons uses to enable Apply and Reset.
 * Saving goes through SaveHotkeyHandler, whose returned ID replaces CurrentKey.UniqueID, and
 * discard paths tag the ID with ":nosave". ForceClose and CloseWithPrejudice let the close paths
 * skip prompting, and CloseAsync performs a deferred close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using C1.Win.C1Input;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.TaskDialog;
using C1.Win.C1SuperTooltip;
using static PRIRONOR.Util.MTTranslate;
using static PRIRONOR.Shared.LookupSymbols;
using static PRIRONOR.Trading.HotkeyRun;

namespace PRIRONOR.SettingsUI {
	public partial class HotkeyEditor : MTManagedWindow, IContentWin {
		/// <summary>
		/// Escape cancels the in-tree editor, Enter commits it unless its popup is open, and Tab or
		/// Shift+Tab commit it and move to another node; after these branches every key is also
		/// offered to each command panel.
		/// </summary>
		private void HotkeyEditor_KeyDown(object sender, KeyEventArgs e) {
			try {
				if(e.KeyData == Keys.Escape && txtTreeEdit.Visible) {
					HideTreeEditor(false);
					Tree.Refresh();
					e.Handled = true;
					e.SuppressKeyPress = true;
				} else if(e.KeyData == Keys.Enter && txtTreeEdit.Visible) {
					if(!txtTreeEdit.PopupShowing) {
						HideTreeEditor(true);
						e.Handled = true;
						e.SuppressKeyPress = true;
					}
				} else if(e.KeyData == Keys.Tab && txtTreeEdit.Visible) {
					// With the popup open, Tab selects the first row if none is selected (prevrow
					// -1) and accepts it; if HitReturn accepts, the key is consumed and the editor
					// stays open.
					if(txtTreeEdit.Visible && txtTreeEdit.PopupShowing) {
						if(txtTreeEdit.popup.prevrow == -1) txtTreeEdit.popup.MoveDown();
						if(txtTreeEdit.popup.HitReturn()) {
							e.Handled = true;
							e.SuppressKeyPress = true;
							return;
						}
					}
					HideTreeEditor(true);
					GetAllNodes();
					var Tagg = txtTreeEdit.Tag as TreeNode;
					// On a VAR node shown at position 1, Tab moves to position 2 of the same node;
					// otherwise it searches forward (direction 1) for the next COND or VAR node,
					// opening a VAR at position 1 and a COND at position 2.
					if(GetTag(Tagg) == "VAR" && ShowingTreeEditor == 1) ShowTreeEditor(Tagg, 2);
					else {
						var newNode = FindNode(Tree, Tagg, "COND", "VAR", 1);
						if(newNode != null) ShowTreeEditor(newNode, GetTag(newNode) == "VAR" ? 1 : 2);
					}
					e.Handled = true;
					e.SuppressKeyPress = true;
				} else if(e.KeyData == (Keys.Shift | Keys.Tab) && txtTreeEdit.Visible) {
					HideTreeEditor(true);
					GetAllNodes();
					var Tagg = txtTreeEdit.Tag as TreeNode;
					// Reverse of Tab: position 2 of a VAR goes back to position 1 of the same
					// node, otherwise FindNode searches backward (-1) and opens the found node at
					// position 2.
					if(GetTag(Tagg) == "VAR" && ShowingTreeEditor == 2) ShowTreeEditor(Tagg, 1);
					else {
						var newNode = FindNode(Tree, Tagg, "COND", "VAR", -1);
						if(newNode != null) ShowTreeEditor(newNode, GetTag(newNode) == "VAR" ? 2 : 2);
					}
					e.Handled = true;
					e.SuppressKeyPress = true;
				}
				// This loop runs after the tree-editor branches, so a key can be handled by both;
				// any panel returning true marks the key handled, and the remaining panels are
				// still asked.
				foreach(CommandPanel panel in _commandSections) {
					if(panel.HandleKey(e.KeyData)) {
						e.Handled = true;
						e.SuppressKeyPress = true;
					}
				}
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, ex);
				MTError.AddError(e1);
			}
		}

		// generate the entire JSON file from the state of this hotkey
		private JObject GenerateJSON() {
			// Vars are included only while the variables section is visible, so after the
			// variables are removed the JSON has no "Vars" key.
			JObject VarJSON = null;
			if(sectionVars.Visible)
				VarJSON = GetJSONForVars();
			var CommandJSONS = new List<JObject>();
			foreach(var panel in _commandSections) {
				CommandJSONS.Add(panel.GetJSON());
			}
			var fj = new JObject();

			if(VarJSON != null) fj["Vars"] = VarJSON;

			JArray CJ = new JArray();
			foreach(var jj in CommandJSONS) CJ.Add(jj);

			// One panel is stored as an object, e.g. {"Command": {...}}, while three panels give
			// an array of three objects; with no panels an empty array is stored.
			if(CJ.Count == 1) fj["Command"] = CJ[0]; else fj["Command"] = CJ;

			return fj;
		}

		// Is the editor different from the original hotkey?
		// this will always return false once a forced close has started
		private bool IsDirty() {
			if(ForceClose) return false;
			// The same PreProcessAccounts pass with false runs in MakeHotkeyRec, so the JSON
			// compared here has the form that would be saved.
			DirtyJSON = GenerateJSON();
			PreProcessAccounts(DirtyJSON, false);
			// A null description on the key compares equal to an empty text box.
			if(txtName.Text != (CurrentKey.ShortDesc ?? "")) return true;
			if(txtButtonText.Text != (CurrentKey.ButtonText ?? "")) return true;
			if((Color)cpButton.ValueColor != CurrentKey.ButtonColor) return true;
			if(txtDesc.Text != (CurrentKey.LongDesc ?? "")) return true;
			if(cbEnabled.Checked != CurrentKey.Enabled) return true;
			if(cbSavedOrder.Checked != CurrentKey.IsSavedOrder) return true;

			// get the bitflags for active windows based on CheckBoxes
			MTHotkeyWinType type = MTHotkeyWinType.None;
			if(cbChartI.Checked) type |= MTHotkeyWinType.IIChart;
			if(cbChartH.Checked) type |= MTHotkeyWinType.TickChart;
			if(cbDOM.Checked) type |= MTHotkeyWinType.DOM;
			if(cbLevel2.Checked) type |= MTHotkeyWinType.Level2;
			if(cbTicket.Checked) type |= MTHotkeyWinType.TicketWin;
			if(cbView.Checked) type |= MTHotkeyWinType.ViewWin;
			if(cbGlobal.Checked) type |= MTHotkeyWinType.Anywhere;
			// Besides checking for changes, this updates layout: checking Global hides the
			// per-window boxes and moves Global to the first box's left edge, and unchecking it
			// restores cbGlobalPos. This runs only when none of the field checks above returned
			// early.
			cbChartI.Visible = cbChartH.Visible = cbDOM.Visible = cbLevel2.Visible = cbTicket.Visible = cbView.Visible = !cbGlobal.Checked;
			cbGlobal.Location = cbGlobal.Checked ? new Point(cbChartI.Left, cbGlobal.Top) : cbGlobalPos;
			// Structural comparison of the token trees, not reference equality.
			if(!JToken.DeepEquals(CurrentKey.JSON, DirtyJSON)) return true;
			if(type != CurrentKey.ActiveWinType) return true;
			return false;
		}

		private void btRemoveVars_Click(object sender, EventArgs e) {
			try {
				// Any open tree edit is committed before the confirmation prompt.
				HideTreeEditor(true);

				delPic.Visible = false;
				string message = MTTranslate.Main.GetMiscString("HOTEDIT_DELETEVARSCONFIRM", "Are you sure you want to delete the variables/conditionals from this hotkey?");
				var dr = TaskDialog.TaskDialog.ShowTaskDialogBox(null, this.Text, message, null, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Warning);
				Activate();
				if(dr != DialogResult.Yes) {
					return;
				}
				// On Yes the tree is emptied, so GetNodeCount returns 0 and the tree height
				// becomes 3. The section is then hidden and butVariables shown again, which drops
				// "Vars" from GenerateJSON.
				Tree.Nodes.Clear();
				Tree.Size = new Size(sectionVars.Width, Tree.GetNodeCount(true) * Tree.ItemHeight + 3);
				sectionVars.OpenedHeight = sectionVars.AutoSize;
				ValidateTheHotKey();
				sectionVars.Visible = false;
				butVariables.Visible = true;
				ResizeFlowPanel();
				mainPan_Resize(null, EventArgs.Empty);
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.None, null, null, ex);
				MTError.AddError(e1);
			}
		}
		/// <summary>
		/// The panel is removed from both the flow panel and _commandSections before it is
		/// disposed; revalidation and DoBottomButtons then reflect the missing command.
		/// </summary>
		public void RemoveSection(CommandPanel sect) {
			CommandPanel old = sect;
			flowPanel.Controls.Remove(sect);
			_commandSections.Remove(sect);
			ResizeFlowPanel();
			old.Dispose();
			ValidateTheHotKey();
			DoBottomButtons();
		}

		/// <summary>
		/// Created on first access and reused afterwards. The images named here are referenced by
		/// the img tags HelpToolTipShow builds, and setup failures are logged, not thrown.
		/// </summary>
		public C1SuperTooltip HelpToolTip {
			get {
				if(_HelpToolTip == null) {
					try {
						_HelpToolTip = new C1SuperTooltip();
						_HelpToolTip.InitialDelay = 0;
						_HelpToolTip.ReshowDelay = 700;
						_HelpToolTip.UseFading = false;
						_HelpToolTip.AutomaticDelay = 0;
						_HelpToolTip.AutoPopDelay = 50;
						_HelpToolTip.HitTestVisible = true;
						_HelpToolTip.IsBalloon = false;
						_HelpToolTip.RoundedCorners = true;
						_HelpToolTip.UseFading = false;
						_HelpToolTip.MaximumWidth = 500;
						_HelpToolTip.Images.Add("whiteX", Properties.Resources.whitecirclex);
						_HelpToolTip.Images.Add("blackX", Properties.Resources.blackcirclex);
						_HelpToolTip.Images.Add("copySmall", Properties.Resources.CopySmall);
						_HelpToolTip.BackColor = MainBackColor;
						_HelpToolTip.ForeColor = MainForeColor;
						_HelpToolTip.BorderColor = MainForeColor;
						_HelpToolTip.LinkClicked += _HelpToolTip_LinkClicked;
						MTRibbonForm.ThemeTheControl(this, _HelpToolTip);
					} catch(Exception ex) {
						MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
						MTError.AddError(e);
					}
				}
				return _HelpToolTip;
			}
		}

		private void _HelpToolTip_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e) {
			try {
				// The "exit" and "copy" hrefs come from the markup HelpToolTipShow builds when
				// AddX is true; copy puts the plain value, not the markup, on the clipboard.
				if(e.HRef == "exit") HelpToolTipHide();
				if(e.HRef == "copy") Clipboard.SetText(ErrorToolTipText);
				Activate();
			} catch(Exception ex) {
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
			}
		}

		public void HelpToolTipHide() {
			// Checks the backing field so hiding never creates the tooltip.
			if(_HelpToolTip != null) {
				HelpToolTip.Hide();
				HelpToolTipShown = false;
			}
		}
		/// <summary>
		/// Text priority: TextOverride (placed at XX); then the hint when ShowHint is set; then
		/// errors, with both joined by &lt;BR&gt; at LeftX, only sError1 at LeftX, or only sError2
		/// at RightX.
		/// </summary>
		public void HelpToolTipShowForNode(TreeNode node, int XX = -1, bool ShowHint = false, string TextOverride = null) {
			if(!(node.Tag is HotkeyNodeTag tag)) {
				HelpToolTipHide();
				return;
			}
			string errorText = null;
			int x = 0;

			// Hint on mouseover
			if(!string.IsNullOrEmpty(TextOverride)) {
				errorText = TextOverride;
				x = XX;
			} else {
				if(ShowHint) {
					// Returns without hiding, so a tooltip already shown stays up when the node
					// has no hint.
					if(string.IsNullOrEmpty(tag.Hint)) return;
					errorText = tag.Hint;
				} else if(tag.sError1 != null && tag.sError2 != null) {
					errorText = tag.sError1 + "<BR>" + tag.sError2;
					x = tag.LeftX;
				} else if(tag.sError1 != null) {
					errorText = tag.sError1;
					x = tag.LeftX;
				} else if(tag.sError2 != null) {
					errorText = tag.sError2;
					x = tag.RightX;
				} 
			}
			if(string.IsNullOrEmpty(errorText)) {
				HelpToolTipHide();
				return;
			}
			// Any XX other than -1 overrides the chosen x position.
			if(XX != -1) x = XX;
			// Nothing is redrawn when the same text is already shown for the same node.
			if(HelpToolTipShown && HelpToolTipNode == node && HelpToolTipText == errorText) return;
			HelpToolTipText = errorText;
			HelpToolTipNode = node;
			// Shown as a balloon without the X. For example, node top 40 and x 100 give (106, 45),
			// and HelpToolTipShow subtracts 5, placing it at Y 40.
			HelpToolTipShow(errorText, node.TreeView, new Point(x + 6, node.Bounds.Top + 5), false, true);
		}

		// show a balloon with an X that can close it
		private void HelpToolTipShow(string value, Control HintControl, Point location = default, bool AddX = false, bool IsBalloon = false) {
			// Counts both kinds of line break plus one; only non-balloon tooltips use it, to lift
			// the tooltip above the point. For example "a<BR>b" at text height 15 raises it 30,
			// then 5 more.
			int lines = value.Count("\r\n") + value.Count("<BR>") + 1;
			var size = value.Measure(HelpToolTip.Font);
			string s = "<table border=0><tr><td>{0}</td><td width=6></td><td width=20>{1}</td><td width=6> </td><td width=20>{2}</td></tr></table>";
			// With AddX the value sits in a table beside copy and close icons whose links are
			// handled by _HelpToolTip_LinkClicked; otherwise the raw value is shown.
			if(AddX) s = string.Format(s, value, "<a href=\"copy\"><img src=\"copySmall\"></a>", "<a href=\"exit\"><img src=\"whiteX\"></a>"); else {
				s = value;
			}
			ErrorToolTipText = value;
			// When MTRibbonForm.IsATheme is true the black close icon is used instead of the white
			// one.
			if(MTRibbonForm.IsATheme) s = s.Replace("whiteX", "blackX");
			// HelpToolTipTokenSource is dereferenced without a null check, so it must already hold
			// a source before the first call.
			HelpToolTipTokenSource.Cancel();
			HelpToolTipTokenSource = new CancellationTokenSource();
			if(!IsBalloon) location.Y -= lines * Convert.ToInt32(size.Height);
			location.Y -= 5;
			HelpToolTip.IsBalloon = IsBalloon;
			HelpToolTip.BackColor = this.BackColor;
			HelpToolTip.BackgroundGradient = BackgroundGradient.None;
			HelpToolTipShown = true;
			// The last argument is the display duration, 60000 ms.
			HelpToolTip.Show(s, HintControl, location, 60000);
			HelpToolTip.UseFading = false;
		}

		private void Tree_MouseHover(object sender, EventArgs e) {
		}

		private void butVariables_Click(object sender, EventArgs e) {
			// Open tree edits in all panels are committed before the variables section appears.
			foreach(var p in _commandSections) p.HideTreeEditor(true);
			sectionVars.Visible = true;
			butVariables.Visible = false;
			btUp.Enabled = false;
			btDn.Enabled = false;
			ResizeFlowPanel();
		}


		public void ResizeFlowPanel() {
			flowPanel_Resize(flowPanel, EventArgs.Empty);
		}

		private void butCommand_Click(object sender, EventArgs e) {
			foreach(var p in _commandSections) p.HideTreeEditor(true);
			AddMenu.Show(butCommand, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
		}

		/// <summary>
		/// While Loading nothing changes. ForceDirty short-circuits IsDirty, skipping its layout
		/// updates. OK and Cancel are always enabled, and Apply and Reset only when dirty.
		/// </summary>
		public void DoBottomButtons() {
			if(Loading) return;
			bool dirty = ForceDirty || IsDirty();
			btApply.Enabled = dirty;
			btOK.Enabled = true;
			btCancel.Enabled = true;
			btReset.Enabled = dirty;
			DoWarning();
		}
		private void btCancel_Click(object sender, EventArgs e) {
			try {
				foreach(var p in _commandSections) p.HideTreeEditor(true);
				// remove any unsaved hotkey (it will be returned as null FromJson), message to update settings list needs to go through
				// ignore any changes and exit
				bool Diff = false;
				if(IsDirty()) {
					Diff = true;
					string message = CurrentKey.UniqueID.StartsWith("new") ? MTTranslate.Main.GetMiscString("HOTEDIT_DISCARDNEW", "Discard this new hotkey?") : MTTranslate.Main.GetMiscString("HOTEDIT_NOTSAVED", "Your changes have not been saved. Discard changes?");
					var dr = TaskDialog.TaskDialog.ShowTaskDialogBox(null, this.Text, message, null, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Warning);
					Activate();
					if(dr == DialogResult.No) {
						return;
					}
				}
				// ForceClose makes any later IsDirty return false during closing.
				ForceClose = true;
				// The suffix is added before the call and again to the returned ID, so the ID
				// carries ":nosave" after the call whatever the handler returns.
				CurrentKey.UniqueID += ":nosave";
				CurrentKey.UniqueID = SaveHotkeyHandler(CurrentKey, true);
				CurrentKey.UniqueID += ":nosave";
				// After a discard prompt the close is deferred through CloseAsync; otherwise
				// CloseWithPrejudice makes OnFormClosing return without asking.
				if(Diff) {
					CloseAsync("btCancel_Click");
				} else {
					CloseWithPrejudice = true;
					this.Close();
				}
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(e1);
			}
		}

		private void btReset_Click(object sender, EventArgs e) {
			// ignore any changes and reload the variables
			foreach(var p in _commandSections) p.HideTreeEditor(true);
			// A null sender resets without prompting, even when nothing changed.
			if(sender == null || IsDirty()) {
				DialogResult dr;
				if(sender == null) dr = DialogResult.Yes;
				else dr = TaskDialog.TaskDialog.ShowTaskDialogBox(null, this.Text, MTTranslate.Main.GetMiscString("HOTEDIT_RESETCONFIRM", "Resetting will remove all changes and go back to the original hotkey. Reset?"), null, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Warning);
				Activate();
				if(dr == DialogResult.Yes) {
					PopulateHeader();
					// Works on a deep copy so the preprocessing with true and the repopulation
					// leave CurrentKey.JSON, which IsDirty compares against, unchanged.
					JObject json = (JObject)CurrentKey.JSON.DeepClone();
					PreProcessAccounts(json, true);
					PopulateVars(json);
					PopulateCommands(json);
					sectionVars.OpenedHeight = sectionVars.AutoSize;
					foreach(var p in _commandSections) {
						p.OpenedHeight = p.AutoSize;
					}
					sectionVars.OpenedHeight = sectionVars.AutoSize;
					ColorThings(sectionVars);
					foreach(var p in _commandSections) {
						p.OpenedHeight = p.AutoSize;
						ColorThings(p);
					}
					ResizeFlowPanel();
					DoBottomButtons();
					ValidateTheHotKey();
					// Focus and selection of the name box are posted to run later.
					UIPost(d => { txtName.SelectAll(); txtName.Focus(); });
				}
			}
		}

		/// <summary>
		/// With IntoCurrent true the controls are written into CurrentKey itself; with false into
		/// CurrentKey.Copy(). The window types are rebuilt from None with the same flags IsDirty
		/// uses.
		/// </summary>
		private MTHotkeyRec MakeHotkeyRec(bool IntoCurrent = true) {
			var ret = IntoCurrent ? CurrentKey : CurrentKey.Copy();
			var json = GenerateJSON();
			PreProcessAccounts(json, false);
			ret.JSON = json;
			ret.ShortDesc = txtName.Text;
			ret.ButtonText = txtButtonText.Text;
			ret.ButtonColor = (Color)cpButton.ValueColor;
			ret.LongDesc = txtDesc.Text;
			ret.Enabled = cbEnabled.Checked;
			ret.IsSavedOrder = cbSavedOrder.Checked;
			ret.ActiveWinType = MTHotkeyWinType.None;
			if(cbChartI.Checked) ret.ActiveWinType |= MTHotkeyWinType.IIChart;
			if(cbChartH.Checked) ret.ActiveWinType |= MTHotkeyWinType.TickChart;
			if(cbDOM.Checked) ret.ActiveWinType |= MTHotkeyWinType.DOM;
			if(cbLevel2.Checked) ret.ActiveWinType |= MTHotkeyWinType.Level2;
			if(cbTicket.Checked) ret.ActiveWinType |= MTHotkeyWinType.TicketWin;
			if(cbView.Checked) ret.ActiveWinType |= MTHotkeyWinType.ViewWin;
			if(cbGlobal.Checked) ret.ActiveWinType |= MTHotkeyWinType.Anywhere;
			return ret;
		}

		private void Apply() {
			CurrentKey = MakeHotkeyRec();
		}
		private void btApply_Click(object sender, EventArgs e) {
			try {
				foreach(var p in _commandSections) p.HideTreeEditor(true);
				Apply();
				// ForceDirty is cleared before DoBottomButtons, so Apply and Reset follow IsDirty
				// against the newly applied key; the handler is called with false and the window
				// stays open.
				ForceDirty = false;
				// save changes IO
				CurrentKey.UniqueID = SaveHotkeyHandler(CurrentKey, false);
				DoBottomButtons();
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(e1);
			}
		}
		protected override void OnFormClosing(FormClosingEventArgs e) {
			// Closes started by IsClosing, by CloseWithPrejudice or by the owner closing skip the
			// save prompt.
			if(IsClosing) CloseWithPrejudice = true;
			base.OnFormClosing(e);
			if(CloseWithPrejudice || e.CloseReason == CloseReason.FormOwnerClosing) CloseWithPrejudice = true;
			try {
				foreach(var p in _commandSections) p.HideTreeEditor(true);
				// if we're forcing close do not bother asking (we already did so)
				if(CloseWithPrejudice) return;
				string message = CurrentKey.UniqueID.StartsWith("new") ? string.Format(MTTranslate.Main.GetMiscString("HOTEDIT_SAVENEWX", "Save this new {0}?"), NameIt) : string.Format(MTTranslate.Main.GetMiscString("HOTEDIT_SAVECHANGES", "Save changes to this {0}?"), NameIt);
				// For global variables this message replaces the hotkey wording.
				if(IsGlobalVars) message = MTTranslate.Main.GetMiscString("HOTEDIT_SAVEGLOBALVARS", "Save these Global Variables?");
				if(IsDirty()) {
					var dr = TaskDialog.TaskDialog.ShowTaskDialogBox(null, this.Text, message, null, null, null, null, null, null, eTaskDialogButtons.YesNoCancel, eSysIcons.Warning, eSysIcons.Warning);
					Activate();
					// Cancel keeps the window open. Yes applies the controls into CurrentKey, and
					// No tags the ID with ":nosave".
					if(dr == DialogResult.Cancel) {
						e.Cancel = true;
						return;
					}
					if(dr == DialogResult.Yes) Apply();
					if(dr == DialogResult.No) CurrentKey.UniqueID += ":nosave";
					// After Yes or No this close is cancelled and rescheduled through CloseAsync,
					// which sets CloseWithPrejudice so the rerun does not prompt again.
					e.Cancel = true;
					CloseAsync("FormClosing");
					CurrentKey.UniqueID = SaveHotkeyHandler(CurrentKey, true);
				} else {
					// removes the meaning of the new in the key
					CurrentKey.UniqueID += ":nosave";
					// trigger the selection etc
					SaveHotkeyHandler(CurrentKey, true);
				}
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(e1);
			}
		}
		private void CloseAsync(string source = null) {
			MTDelayedAction.DelayedAction(100, () => {
				// The action runs after 100 ms on SyncContext and does nothing if the window has
				// already closed or been disposed.
				if(this.IsClosed || this.IsDisposed) return;
				CloseWithPrejudice = true;
				Close();
				// For hotkeys that are not saved orders, an open settings window is brought to the
				// front; the posted action rechecks that it is still open.
				if(!IsSavedOrder && MTSettings.IsSettingsWindowOpen) {
					MTSettings.CurrentSettingsWindow.UIPost(d => {
						if(!MTSettings.IsSettingsWindowOpen) return;
						MTSettings.CurrentSettingsWindow.UpdateTopmost();
						MTSettings.CurrentSettingsWindow.BringToFront(true);
					});
				}
			}, "HotkeyEditor.CloseAsync: "+ source, SyncContext);
		}
		// apply the changes, save and close
		private void btOK_Click(object sender, EventArgs e) {
			try {
				foreach(var p in _commandSections) p.HideTreeEditor(true);
				// Commits the panels' and the window's own tree editors so their text is included
				// before Apply. Because Apply makes CurrentKey match the controls, OnFormClosing
				// then finds no change and takes its no-prompt branch.
				HideTreeEditor(true);
				Apply();
				CurrentKey.UniqueID = SaveHotkeyHandler(CurrentKey, true);
				this.Close();
			} catch(Exception ex) {
				MTErrorObj e1 = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(e1);
			}
		}

		private void btEdit_Click(object sender, EventArgs e) {
			popExpEditor(txtTreeEdit);
		}
		public void popExpEditor(PRIRONOR.MTLookup.MTSymbolTextBox ctrl, List<string> ComboItems = null) {
			// The callback writes the edited text back unless the editor returns "nochange".
			Action<string> AfterEditing = GotText => {
				if(GotText != "nochange") ctrl.Text = GotText;
			};
			Dictionary<string, string> d = new Dictionary<string, string>(HotkeyRun.PasteVarNameDesc);
			foreach(var v in VarNames) if(!d.ContainsKey(v.Symbol)) d.Add(v.Symbol, v.Name);
			// The editor opens at the screen position of the control's bottom-left corner.
			HotkeyExpressionEditor.ShowEditor(this, AfterEditing, ctrl.Text, ComboItems, ctrl.PointToScreen(new Point(0, ctrl.Height)), GetPassList());
		}
		private void btUp_ForeColorChanged(object sender, EventArgs e) {
		}

		private void txtName_TextChanged(object sender, EventArgs e) {
			// For example, NameIt "Hotkey" and name "Buy" give the title Hotkey Editor: "Buy",
			// which also feeds the closed caption of the header section.
			Text = string.Format(MTTranslate.Main.GetMiscString("WINTITLE_HOTKEYEDIT", "{0} Editor"), NameIt)+": \"" + txtName.Text + "\"";
			sectionHead.CaptionClosed = "Header : " + Text;
			DoBottomButtons();
		}
	}
}
