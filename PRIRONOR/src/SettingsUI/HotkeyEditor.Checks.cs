/*
 * Part of the hotkey editor. It keeps the main panel laid out under the warning bar, collects the
 * global-hotkey warnings into lists, and counts the red errors on every tree node to show or hide
 * that bar. It also checks pasted JSON for Order legs and If conditionals and builds the Vars JSON
 * one tree node at a time. The Copy/Paste menu serves action sections, and export and import write
 * or read a hotkey file holding the name, description, button text and saved-order flag. Import
 * checks the file first and refills the sections with Loading set, so the change handlers skip
 * their work, then validates again. HotkeyExpressionEditor is a separate small window that edits
 * one expression and reports its result once through a callback.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// The hotkey editor's layout handlers, warnings, JSON checks used by paste, the copy/paste
    /// menu and import/export.
    /// </summary>
    public partial class HotkeyEditor
    {
        /// <summary>Lower-case names of variables whose value depends on the account (see AccountSpecificIdentifiers).</summary>
        private static HashSet<string> _accountSpecificIdentifiers;

        /// <summary>
        /// Backing field of provider; it is filled on first use and, being static, shared by every
        /// editor afterwards.
        /// </summary>
        private static CodeDomProvider _provider;
        /// <summary>Checks variable names for C# identifier syntax.</summary>
        private static CodeDomProvider provider => _provider ?? (_provider = CodeDomProvider.CreateProvider("CSharp"));

        #region layout
        /// <summary>Places the main panel below the warning bar and fills the rest of the window.</summary>
        private void HotkeyEditor_Resize(object sender, EventArgs e)
        {
            // Resize can fire before the panels exist, so nothing happens until mainPan has been
            // made.
            if (mainPan == null) return;
            // A hidden warning bar gives a top of 0, so the main panel fills the whole client
            // area; e.g. a bar ending at 30 in a window 400 high leaves 370, and the height never
            // goes below 0.
            int top = (panTop != null && panTop.Visible) ? panTop.Bottom : 0;
            mainPan.SetBounds(0, top, ClientSize.Width, Math.Max(0, ClientSize.Height - top));
        }

        private void mainPan_Resize(object sender, EventArgs e)
        {
            // The flow panel is resized only once it holds sections.
            if (flowPanel == null || flowPanel.Controls.Count == 0) return;
            ResizeFlowPanel();
        }

        /// <summary>A click outside the trees closes the inline editor, keeping its text.</summary>
        private void sectionVars_MouseDown(object sender, MouseEventArgs e)
        {
            HideTreeEditor(true);
            // The editor of every action section is closed as well, not only the variables
            // section's.
            foreach (CommandPanel p in _commandSections) p.HideTreeEditor(true);
        }
        #endregion

        #region warnings
        /// <summary>The action needs parameters that a global hotkey has to set explicitly.</summary>
        private void TabHasErrors(string action)
        {
            // Each list is kept free of repeats by hand: an empty name, or one already present, is
            // not added.
            if (!string.IsNullOrEmpty(action) && !sGlobalAction.Contains(action)) sGlobalAction.Add(action);
        }

        /// <summary>A parameter that a global hotkey has to set.</summary>
        private void Req(string what)
        {
            // Same rule as the action list: empty or repeated parameters are skipped.
            if (!string.IsNullOrEmpty(what) && !sGlobalParam.Contains(what)) sGlobalParam.Add(what);
        }

        /// <summary>The action does nothing in a global hotkey.</summary>
        private void WarnTab(string action)
        {
            // Same rule: empty or repeated action names are skipped.
            if (!string.IsNullOrEmpty(action) && !sGlobalNoAction.Contains(action)) sGlobalNoAction.Add(action);
        }

        /// <summary>
        /// Shows the bar at the top when some field has an error (red underline): the hotkey
        /// will not run until it is corrected. Warnings (orange, a leading "!") do not count.
        /// </summary>
        public void DoWarning()
        {
            if (labWarning == null || panTop == null) return;
            // A node can carry two error texts, and each non-empty one without a leading "!"
            // counts, so a single node can add two errors.
            int errors = 0;
            List<TreeNode> all = new List<TreeNode>();
            if (Tree != null) all.AddRange(HotkeyEditorTrees.AllNodes(Tree.Nodes));
            foreach (CommandPanel p in _commandSections) all.AddRange(HotkeyEditorTrees.AllNodes(p.Tree.Nodes));
            foreach (TreeNode n in all)
            {
                if (n.Tag is HotkeyNodeTag tag)
                {
                    if (!string.IsNullOrEmpty(tag.sError1) && !tag.sError1.StartsWith("!")) errors++;
                    if (!string.IsNullOrEmpty(tag.sError2) && !tag.sError2.StartsWith("!")) errors++;
                }
            }
            // An error count takes precedence. The saved-order message appears only with no
            // errors, the box ticked and more than one Order section, e.g. two of them.
            string text = null;
            if (errors > 0)
                text = string.Format(MTTranslate.Main.GetMiscString("HOTEDIT_HASERRORS", "This hotkey has {0} error(s), underlined in red. Hover over them for details."), errors);
            else if (cbSavedOrder != null && cbSavedOrder.Checked && _commandSections.Count(p => p.Action == "Order") > 1)
                text = MTTranslate.Main.GetMiscString("HOTEDIT_SAVEDONEORDER", "A saved order can only have one Order action.");
            bool show = !string.IsNullOrEmpty(text);
            if (show) labWarning.Text = text;
            // The layout is redone only when the bar's visibility changes, since that moves the
            // main panel; a new text alone leaves the layout as it is.
            if (panTop.Visible != show)
            {
                panTop.Visible = show;
                HotkeyEditor_Resize(this, EventArgs.Empty);
            }
        }
        #endregion

        #region JSON checks (paste)
        private static bool IsSimpleProperty(JProperty p)
        {
            // Only a plain JSON value counts as simple; objects and arrays do not.
            return p != null && p.Value is JValue;
        }

        private static readonly HashSet<string> LegProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Symbol", "Account", "Action", "Quantity", "Type", "OrderType", "LimitPrice", "StopPrice", "TIF", "TIFDate", "Route",
            "SpInst", "DisplaySize", "TrailAmount", "TrailPercent", "Position", "XOnChart", "Exchange", "Comment", "Drop", "Send",
            "OCA", "Parent", "ConditionalType", "Price", "ActiveSection", "Destination", "Note", "Peg", "Offset"
        };

        /// <summary>A leg of an Order action: an object of simple properties, or nested Legs. Returns an error text or null.</summary>
        private string ValidateOrderJSON(JToken leg)
        {
            // Checking stops at the first error and returns its text; null means this leg and all
            // its nested legs passed.
            if (!(leg is JObject jo)) return "Invalid Leg: has to be an object";
            foreach (JProperty p in jo.Properties())
            {
                // Legs is the only property allowed a non-simple value: it has to be an array, and
                // each element is checked as a leg in turn, so {"Legs":[{"Symbol":"X"}]} passes
                // while {"Legs":{}} fails.
                if (p.Name == "Legs")
                {
                    if (!(p.Value is JArray legs)) return "Invalid Legs: has to be array";
                    foreach (JToken l in legs)
                    {
                        string err = ValidateOrderJSON(l);
                        if (!string.IsNullOrEmpty(err)) return err;
                    }
                    continue;
                }
                if (!IsSimpleProperty(p)) return "Leg tag '" + p.Name + "' has to be a simple property";
            }
            return null;
        }

        /// <summary>
        /// A conditional of the Vars: {"Condition": expr, "THEN": {vars}, "ELSE": {vars}}. The
        /// checked copy keeps only those three (tag names in any case are accepted).
        /// </summary>
        private string ValidateConditionalJSON(JToken token, out JToken Checked)
        {
            // Checked stays null on every error return and is set only when the whole conditional
            // has passed.
            Checked = null;
            if (!(token is JObject jo)) return "Invalid If: each condition has to be an object";
            JObject result = new JObject();
            foreach (JProperty p in jo.Properties())
            {
                // Tag names are compared upper-cased, so "then" and "Then" both match; the copy
                // stores THEN and ELSE upper-cased.
                string name = p.Name.ToUpperInvariant();
                if (name == "CONDITION")
                {
                    if (!IsSimpleProperty(p)) return "Condition has to be a simple property";
                    // The condition is stored as text whatever its simple type, e.g. the number 1
                    // becomes "1".
                    result["Condition"] = p.Value.ToString();
                }
                else if (name == "THEN" || name == "ELSE")
                {
                    if (!(p.Value is JObject branch)) return name + " has to be an object";
                    JObject checkedBranch = new JObject();
                    foreach (JProperty bp in branch.Properties())
                    {
                        // A property with an If name may hold one conditional or an array of them,
                        // and each one is checked by this same method, so conditionals can nest to
                        // any depth.
                        if (HotkeyEditorTrees.IsIfName(bp.Name) || bp.Name == "If")
                        {
                            if (bp.Value is JArray arr)
                            {
                                JArray inner = new JArray();
                                foreach (JToken t in arr)
                                {
                                    string e2 = ValidateConditionalJSON(t, out JToken c2);
                                    if (!string.IsNullOrEmpty(e2)) return e2;
                                    inner.Add(c2);
                                }
                                checkedBranch[bp.Name] = inner;
                            }
                            else
                            {
                                string e2 = ValidateConditionalJSON(bp.Value, out JToken c2);
                                if (!string.IsNullOrEmpty(e2)) return e2;
                                checkedBranch[bp.Name] = c2;
                            }
                        }
                        else if (!IsSimpleProperty(bp)) return "tag '" + bp.Name + "' has to be a simple property";
                        else checkedBranch[bp.Name] = bp.Value.DeepClone();
                    }
                    result[name] = checkedBranch;
                }
                else return "Unexpected Tag '" + p.Name + "' in If";
            }
            // THEN and ELSE are optional, but a Condition is required.
            if (result["Condition"] == null) return "If without a Condition";
            Checked = result;
            return null;
        }

        /// <summary>
        /// Whether a saved-order hotkey may have this action: all but SavedOrderSectionNotAllowed
        /// (ChangeOrder, which needs an existing order).
        /// </summary>
        private bool CanBeSavedOrder(string action)
        {
            // Only the one action named by SavedOrderSectionNotAllowed is refused; every other
            // name passes.
            return action != SavedOrderSectionNotAllowed;
        }

        /// <summary>
        /// Matches an optional sign, a number with optional decimals or a bare decimal part, and an
        /// optional percent, with spaces allowed between them; "+ 0.05", "12." and ".5%" match,
        /// "Bid+0.05" does not.
        /// </summary>
        private static readonly Regex LiteralPrice = new Regex(@"^\s*[+-]?\s*(\d+(\.\d*)?|\.\d+)\s*%?\s*$", RegexOptions.Compiled);

        /// <summary>
        /// A price field given as a bare number or offset ("12.5", "+0.05", "-1%") rather than an
        /// expression over quote variables; the caller then checks whether it is an offset.
        /// </summary>
        private static bool ByPosition(string expr)
        {
            // Null or empty text is never a literal price.
            return !string.IsNullOrEmpty(expr) && LiteralPrice.IsMatch(expr);
        }
        #endregion

        #region variables JSON
        /// <summary>Adds one top-level node of the variables tree to the Vars JSON: a variable, or an IF with its branches.</summary>
        private void LookForLegs(TreeNode node, JObject jBase)
        {
            // A missing node or target adds nothing.
            if (node == null || jBase == null) return;
            string tag = GetTag(node);
            if (tag == "IF")
            {
                // The IF node is cloned into a separate tree's collection, so that ToJSON_Vars
                // converts this node alone and the real tree is left untouched.
                TreeNodeCollection one = new TreeView().Nodes;
                one.Add((TreeNode)node.Clone());
                JObject part = HotkeyEditorTrees.ToJSON_Vars(one);
                JToken cond = part["IF"];
                if (cond == null) return;
                // Several IF nodes need distinct keys, so the first free name among IF, IF_2, IF_3
                // and so on is taken; e.g. with IF and IF_2 used, the next one is IF_3.
                int n = 1;
                string name = "IF";
                while (jBase[name] != null) name = "IF_" + (++n);
                jBase[name] = cond;
            }
            else if (node.Text.Contains(":"))
            {
                jBase[GetVarName(node.Text, true)] = GetExpression(node.Text, true);
            }
        }
        #endregion

        #region header handlers
        private void txtButtonText_TextChanged(object sender, EventArgs e)
        {
            // Loading is set while the sections are filled in bulk, and the handlers skip the
            // button refresh then.
            if (Loading) return;
            DoBottomButtons();
        }

        private void cpButton_ValueChanged(object sender, EventArgs e)
        {
            if (Loading) return;
            DoBottomButtons();
        }

        private void cbSavedOrder_CheckedChanged(object sender, EventArgs e)
        {
            if (Loading) return;
            if (cbSavedOrder.Checked)
            {
                // Only distinct names are kept, so two sections of one refused action are listed
                // once in the tooltip.
                List<string> refused = _commandSections.Where(p => !string.IsNullOrEmpty(p.Action) && !CanBeSavedOrder(p.Action)).Select(p => p.Action).Distinct().ToList();
                if (refused.Count > 0)
                {
                    // The tooltip only warns: the box stays ticked and the sections are kept.
                    HelpToolTip.Show(MTTranslate.Main.GetMiscString("HOTEDIT_SAVEDACTIONS", "A saved order cannot have these actions: ") + string.Join(", ", refused),
                        this, new Point(cbSavedOrder.Left, cbSavedOrder.Bottom + 20), 5000);
                }
            }
            // Validation and the button refresh run on both ticking and unticking.
            ValidateTheHotKey();
            DoBottomButtons();
        }
        #endregion

        #region copy / paste menu
        /// <summary>Copy and Paste of a section's JSON (TreeMenuPanel is the section it opened on).</summary>
        private MTThemedContextMenu TreeMenu
        {
            get
            {
                // The menu is built once and then reused; TreeMenuPanel tells the handlers which
                // section was right-clicked.
                if (_treeMenu == null)
                {
                    _treeMenu = new MTThemedContextMenu();
                    _treeMenu.Items.Add(MTTranslate.Main.GetMiscString("HOTEDIT_COPY", "Copy"), null, (s, e) => { if (TreeMenuPanel != null) TreeMenuClick("Copy", TreeMenuPanel); });
                    _treeMenu.Items.Add(MTTranslate.Main.GetMiscString("HOTEDIT_PASTE", "Paste"), null, (s, e) => { if (TreeMenuPanel != null) TreeMenuClick("Paste", TreeMenuPanel); });
                    _treeMenu.Opening += (s, e) =>
                    {
                        // Paste is offered only when the clipboard holds something that looks like JSON.
                        string clip = null;
                        // Clipboard access can throw while another process holds the clipboard;
                        // the exception is swallowed, and then Paste is disabled.
                        try { clip = Clipboard.ContainsText() ? Clipboard.GetText() : null; } catch { }
                        // Index 1 is the Paste item added above; it is enabled only for text that
                        // starts with an opening brace after any leading spaces.
                        _treeMenu.Items[1].Enabled = !string.IsNullOrWhiteSpace(clip) && clip.TrimStart().StartsWith("{");
                    };
                }
                return _treeMenu;
            }
        }

        /// <summary>Opens the Copy/Paste menu for an action section (right click on its tree).</summary>
        public void ShowTreeMenu(SectionPanel panel, Control on, Point location)
        {
            // An open inline edit is ended first, keeping its text, so Copy sees the typed value.
            HideTreeEditor(true);
            TreeMenuPanel = panel;
            TreeMenu.Show(on, location, ToolStripDropDownDirection.BelowRight);
        }
        #endregion

        #region import / export
        private void butExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Every inline editor is closed with its text saved before GenerateJSON runs, so a
                // value still being typed goes into the export.
                foreach (CommandPanel p in _commandSections) p.HideTreeEditor(true);
                HideTreeEditor(true);
                JObject hotkey = GenerateJSON();
                // PreProcessAccounts gets false here, while import passes true to it on a copy of
                // the file's JSON.
                PreProcessAccounts(hotkey, false);
                JObject file = new JObject
                {
                    ["Name"] = txtName.Text,
                    ["Description"] = txtDesc.Text,
                    ["ButtonText"] = txtButtonText.Text,
                    ["SavedOrder"] = cbSavedOrder.Checked,
                    ["Hotkey"] = hotkey
                };
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Filter = "Hotkey (*.json)|*.json|All files (*.*)|*.*";
                    // A blank name falls back to Hotkey, and invalid file-name characters become
                    // underscores, e.g. "Buy/Sell" gives "Buy_Sell.json".
                    dlg.FileName = MakeFileName(string.IsNullOrWhiteSpace(txtName.Text) ? "Hotkey" : txtName.Text) + ".json";
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    File.WriteAllText(dlg.FileName, file.ToString(Newtonsoft.Json.Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                // A failure while building or writing the file is logged and shown, and the editor
                // is left as it was.
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static string MakeFileName(string s)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        /// <summary>
        /// Replaces the variables and actions with those of an exported file (or a bare
        /// {"Vars","Command"} JSON). The name and description are taken only when empty here.
        /// </summary>
        private void butImport_Click(object sender, EventArgs e)
        {
            try
            {
                string text;
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = "Hotkey (*.json)|*.json|All files (*.*)|*.*";
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    text = File.ReadAllText(dlg.FileName);
                }
                JObject file = JObject.Parse(text);
                // A file without a Hotkey object is taken as a bare hotkey JSON, so both exported
                // files and plain hotkey JSON load.
                JObject hotkey = file["Hotkey"] as JObject ?? file;
                if (hotkey["Command"] == null && hotkey["Vars"] == null)
                {
                    MessageBox.Show(this, MTTranslate.Main.GetMiscString("HOTEDIT_IMPORTBAD", "This file has no hotkey in it."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (hotkey["Vars"] is JObject vars)
                {
                    // A result that starts with a brace counts as passing; an empty result or any
                    // other text is shown as the error.
                    string check = ValidateJSON(vars.ToString(), true);
                    if (string.IsNullOrEmpty(check) || !check.StartsWith("{"))
                    {
                        MessageBox.Show(this, check ?? "Invalid JSON", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                // In a global-variables editor any Command in the file is dropped, and only Vars
                // are used.
                if (IsGlobalVars) hotkey.Remove("Command");
                // For a saved-order hotkey with restricted hotkey rights, the access prompt is
                // shown and the import stops before anything changes.
                if (cbSavedOrder.Checked && MTSettings.ACCOUNT_RestrictHotkeys)
                {
                    MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.ChangeSavedOrderHotkeys, null, null, false, true, false, true);
                    return;
                }
                // The work is done on a deep copy, so PreProcessAccounts leaves the parsed file
                // alone; its Name and Description are read further down.
                JObject jo = (JObject)hotkey.DeepClone();
                PreProcessAccounts(jo, true);
                // Open inline edits are closed with their text discarded, since the sections are
                // about to be replaced.
                foreach (CommandPanel p in _commandSections) p.HideTreeEditor(false);
                HideTreeEditor(false);
                // Loading holds off the change handlers during the refill, and the finally block
                // clears it even if populating throws.
                Loading = true;
                try
                {
                    PopulateVars(jo);
                    PopulateCommands(jo);
                    sectionVars.OpenedHeight = sectionVars.AutoSize;
                    ColorThings(sectionVars);
                    foreach (CommandPanel cp in _commandSections)
                    {
                        cp.OpenedHeight = cp.AutoSize;
                        ColorThings(cp);
                    }
                    // The name, description and button text from the file fill only empty fields,
                    // so anything already typed is kept.
                    if (string.IsNullOrEmpty(txtName.Text) && file["Name"] != null) txtName.Text = (string)file["Name"];
                    if (string.IsNullOrEmpty(txtDesc.Text) && file["Description"] != null) txtDesc.Text = (string)file["Description"];
                    if (string.IsNullOrEmpty(txtButtonText.Text) && file["ButtonText"] != null) txtButtonText.Text = (string)file["ButtonText"];
                }
                finally
                {
                    Loading = false;
                }
                ForceDirty = true;
                // The layout, validation and button refresh run after Loading is cleared, so they
                // see the new sections.
                ResizeFlowPanel();
                ValidateTheHotKey();
                DoBottomButtons();
            }
            catch (Exception ex)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex));
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion
    }

    /// <summary>
    /// A small window for editing a hotkey expression: a text box, the variables and functions
    /// that can be used (double click inserts one), and optionally a list of fixed values.
    /// AfterEditing gets the new text, or "nochange" when cancelled.
    /// </summary>
    public class HotkeyExpressionEditor : Form
    {
        private readonly TextBox txtExpr;
        private readonly ListView lvVars;
        private readonly ComboBox cmbItems;
        private readonly Action<string> afterEditing;
        /// <summary>
        /// Set by whichever comes first of OK, Cancel, Ctrl+Enter or closing the window, so
        /// afterEditing is called once.
        /// </summary>
        private bool done;

        private HotkeyExpressionEditor(Action<string> afterEditing, string text, List<string> comboItems, List<LookupSymbols.SymbolItem> passList)
        {
            this.afterEditing = afterEditing;
            Text = MTTranslate.Main.GetMiscString("HOTEDIT_EXPRESSION", "Expression");
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // Placement is manual because ShowEditor sets Location itself.
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            KeyPreview = true;
            Size = new Size(520, 360);
            MinimumSize = new Size(300, 200);

            txtExpr = new TextBox { Multiline = true, Text = text ?? "", Dock = DockStyle.Top, Height = 60, ScrollBars = ScrollBars.Vertical, Font = new Font(FontFamily.GenericMonospace, 10f) };
            cmbItems = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Visible = comboItems != null && comboItems.Count > 0 };
            if (comboItems != null)
            {
                cmbItems.Items.AddRange(comboItems.Cast<object>().ToArray());
                // The current text preselects the matching fixed value, ignoring case; text with
                // no match leaves the list unselected.
                int i = comboItems.FindIndex(s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) cmbItems.SelectedIndex = i;
                // Only a choice the user commits copies the value into the text box; the
                // preselection above does not.
                cmbItems.SelectionChangeCommitted += (s, e) => txtExpr.Text = cmbItems.SelectedItem as string ?? "";
            }
            lvVars = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            lvVars.Columns.Add("Name", 150);
            lvVars.Columns.Add("Description", 330);
            if (passList != null)
            {
                // Symbols repeated without regard to case are listed once, the first of each, and
                // the list is sorted by symbol.
                foreach (var item in passList.GroupBy(p => p.Symbol, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).OrderBy(p => p.Symbol, StringComparer.OrdinalIgnoreCase))
                    lvVars.Items.Add(new ListViewItem(new[] { item.Symbol, item.Name ?? "" }));
            }
            lvVars.DoubleClick += (s, e) => InsertSelected();

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            Button btOK = new Button { Text = "OK", Width = 75, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            Button btCancel = new Button { Text = "Cancel", Width = 75, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            Button btInsert = new Button { Text = MTTranslate.Main.GetMiscString("HOTEDIT_INSERT", "Insert"), Width = 75, Left = 6, Top = 5 };
            bottom.Controls.AddRange(new Control[] { btInsert, btOK, btCancel });
            // On each resize, OK and Cancel are kept at the right edge: Cancel sits 81 pixels in
            // from it and OK a further 81.
            bottom.Resize += (s, e) => { btCancel.Left = bottom.Width - 81; btOK.Left = bottom.Width - 162; btOK.Top = btCancel.Top = 5; };
            btInsert.Click += (s, e) => InsertSelected();
            btOK.Click += (s, e) => Finish(txtExpr.Text);
            btCancel.Click += (s, e) => Finish("nochange");
            // With no accept button, Enter adds a line in the multi-line box; Ctrl+Enter finishes
            // instead, which KeyPreview lets the form see.
            AcceptButton = null;
            CancelButton = btCancel;

            // Under docking, the control added last is placed first: the bottom bar takes the
            // bottom, the text box the top, the combo goes just under it, and the list fills what
            // remains.
            Controls.Add(lvVars);
            Controls.Add(cmbItems);
            Controls.Add(txtExpr);
            Controls.Add(bottom);
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter && e.Control) { Finish(txtExpr.Text); e.Handled = true; }
            };
            FormClosed += (s, e) => { if (!done) { done = true; afterEditing?.Invoke("nochange"); } };
        }

        private void InsertSelected()
        {
            if (lvVars.SelectedItems.Count == 0) return;
            string name = lvVars.SelectedItems[0].Text;
            // The name replaces any selected text at the caret, and the caret then sits just after
            // it, e.g. inserting Bid at position 4 leaves the caret at 7.
            int pos = txtExpr.SelectionStart;
            txtExpr.SelectedText = name;
            txtExpr.Focus();
            txtExpr.SelectionStart = pos + name.Length;
            txtExpr.SelectionLength = 0;
        }

        private void Finish(string result)
        {
            // A second Finish, or the FormClosed handler after Close, does nothing more once a
            // result has been given.
            if (done) return;
            done = true;
            afterEditing?.Invoke(result);
            Close();
        }

        /// <summary>Shows the editor at a screen point (kept on screen), owned by the given window.</summary>
        public static void ShowEditor(Form owner, Action<string> AfterEditing, string text, List<string> comboItems, Point screenPoint, List<LookupSymbols.SymbolItem> passList)
        {
            HotkeyExpressionEditor ed = new HotkeyExpressionEditor(AfterEditing, text, comboItems, passList);
            Rectangle area = Screen.FromPoint(screenPoint).WorkingArea;
            // The window is kept inside the working area of the screen that holds the point, moved
            // left or up when it would run past the right or bottom edge; e.g. a 520-wide editor
            // at x 1700 on a 1920-wide screen starts at 1400.
            int x = Math.Max(area.Left, Math.Min(screenPoint.X, area.Right - ed.Width));
            int y = Math.Max(area.Top, Math.Min(screenPoint.Y, area.Bottom - ed.Height));
            ed.Location = new Point(x, y);
            ed.Show(owner);
            ed.txtExpr.Focus();
            // The caret goes to the end of the text, ready for appending.
            ed.txtExpr.SelectionStart = ed.txtExpr.TextLength;
        }
    }
}
