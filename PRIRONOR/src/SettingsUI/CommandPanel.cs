using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// One action of a hotkey in the editor (Order, Cancel, ChangeOrder, Flatten, TradeQty,
    /// Account, Delay, ChartParameter, Hotkey, SymbolLink, RouteCycle, ...): a section whose tree
    /// holds the action's JSON, with a Disabled box and up, down and remove buttons on its
    /// caption. A value is edited in place (the node's label); GetJSON gives the action back.
    /// </summary>
    public class CommandPanel : SectionPanel
    {
        /// <summary>The action names a hotkey's commands may have (lower case).</summary>
        public static readonly List<string> BaseTags = new List<string>() {
            "order", "cancel", "changeorder", "flatten", "tradeqty", "account", "delay", "chartparameter",
            "hotkey", "symbollink", "routecycle", "symbol", "centered", "addtrendline", "setchartvar",
            "setintervar", "touchfile", "hotkeyuniqueid", "disabled", "reqid" };

        public HotkeyEditorTreeView Tree { get; private set; }
        public CheckBox cbDisable { get; private set; }
        public HotkeyButton btRemoveVars { get; private set; }
        public HotkeyButton btUp { get; private set; }
        public HotkeyButton btDn { get; private set; }

        /// <summary>The action's name (the first property of its JSON).</summary>
        public string Action { get; set; }

        /// <summary>Every node of the tree, depth first (filled by GetAllNodes).</summary>
        public List<TreeNode> VarsNodeList { get; private set; } = new List<TreeNode>();

        private HotkeyEditor Editor = null;

        public CommandPanel()
        {
            Tree = new HotkeyEditorTreeView() { Left = 2, Top = 22, ShowLines = true, FullRowSelect = true, HideSelection = false, BorderStyle = BorderStyle.None, ItemHeight = 18 };
            Tree.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(Tree);
            cbDisable = new CheckBox() { Text = "Disabled", AutoSize = true };
            cbDisable.CheckedChanged += (s, e) =>
            {
                if (CaptionClosed != null && CaptionClosed.StartsWith("Action"))
                    CaptionClosed = "Action: " + Action + (cbDisable.Checked ? " (Disabled)" : "");
            };
            btUp = new HotkeyButton() { Text = "Up", AutoSize = true };
            btDn = new HotkeyButton() { Text = "Down", AutoSize = true };
            btRemoveVars = new HotkeyButton() { Text = "Remove", AutoSize = true };
            btUp.Click += (s, e) => Editor?.MovePanel(this, -1);
            btDn.Click += (s, e) => Editor?.MovePanel(this, 1);
            btRemoveVars.Click += (s, e) => Editor?.RemoveSection(this);
            AddItem(cbDisable, false);
            AddItem(btUp, false);
            AddItem(btDn, false);
            AddItem(btRemoveVars, true);
            Resize += (s, e) => Tree.Width = Math.Max(50, ClientSize.Width - 4);
            // Right click: Copy / Paste of this action's JSON.
            Tree.MouseClick += (s, e) => { if (e.Button == MouseButtons.Right) Editor?.ShowTreeMenu(this, Tree, e.Location); };
            // A value ("Name: value") is typed in place, its name kept: a left press opens it. Mono ends an
            // open edit running the message loop (on the press, before it comes here, so its release may go
            // by in there); a press taken inside that loop, while an edit still ends, opens once it has ended.
            Tree.LabelEdit = true;
            TreeNode pressed = null;
            Tree.MouseDown += (s, e) => { TreeNode n = Tree.GetNodeAt(e.Location); if (e.Button == MouseButtons.Left && n != null && n.Nodes.Count == 0 && n.Text.Contains(":")) { if (HotkeyEditorTrees.AllNodes(Tree.Nodes).Any(x => x.IsEditing)) pressed = n; else { pressed = null; n.BeginEdit(); } } };
            Tree.BeforeLabelEdit += (s, e) => e.CancelEdit = e.Node.Nodes.Count > 0 || !e.Node.Text.Contains(":");
            Tree.AfterLabelEdit += (s, e) =>
            {
                if (e.Label == null) return;
                e.CancelEdit = true;
                e.Node.Text = HotkeyEditor.GetVarName(e.Node.Text, true) + ": " + (e.Label.Contains(":") ? HotkeyEditor.GetExpression(e.Label, true) : HotkeyEditor.TrimText(e.Label));
                Editor?.ValidateTheHotKey();
                Editor?.DoBottomButtons();
            };
            // The edit has ended (Mono keeps a new one only when this edit's end is cancelled): the value pressed meanwhile opens.
            Tree.AfterLabelEdit += (s, e) => { TreeNode n = pressed; pressed = null; if (n != null) { e.CancelEdit = true; n.BeginEdit(); } };
        }

        /// <summary>Shows an action (a {"Command": ...} wrapper gives its first command), its Disabled flag in the box.</summary>
        public void Populate(HotkeyEditor editor, JObject json)
        {
            Editor = editor;
            if (json?["Command"] is JArray arr && arr.Count > 0 && arr[0] is JObject first) json = first;
            else if (json?["Command"] is JObject single) json = single;
            JObject command = json == null ? new JObject() : (JObject)json.DeepClone();
            cbDisable.Checked = JSONUtil.GetJPropertyBoolean(command, "Disabled", false);
            command.Remove("Disabled");
            Action = command.Properties().FirstOrDefault()?.Name;
            if (editor != null) Tree.Font = editor.Font;
            HotkeyEditorTrees.FillFromJSON(Tree, command);
            GetAllNodes();
            ExpandIt();
        }

        /// <summary>The action's JSON, with "Disabled": true when the box is ticked.</summary>
        public JObject GetJSON()
        {
            JObject command = HotkeyEditorTrees.ToJSON(Tree.Nodes);
            if (cbDisable.Checked) command["Disabled"] = true;
            return command;
        }

        public void GetAllNodes()
        {
            VarsNodeList = HotkeyEditorTrees.AllNodes(Tree.Nodes);
        }

        /// <summary>Opens every node and sizes the section to show all of them.</summary>
        public void ExpandIt()
        {
            Tree.ExpandAll();
            int count = Math.Max(1, Tree.GetNodeCount(true));
            Tree.Height = count * Tree.ItemHeight + 4;
            OpenedHeight = AutoSize;
            if (!RolledUp) Height = OpenedHeight;
        }

        public void MakeLastNodeVisible()
        {
            TreeNode last = HotkeyEditorTrees.AllNodes(Tree.Nodes).LastOrDefault();
            if (last == null) return;
            last.EnsureVisible();
            Tree.SelectedNode = last;
        }

        /// <summary>
        /// A global hotkey runs where there is no window account or symbol, so the action's
        /// "Default" account and symbol become "?" for the user to fill in.
        /// </summary>
        public void MakeGlobal()
        {
            foreach (TreeNode n in HotkeyEditorTrees.AllNodes(Tree.Nodes))
            {
                string name = HotkeyEditor.GetVarName(n.Text, true);
                if ((name == "Account" || name == "Symbol") && HotkeyEditor.GetExpression(n.Text, true) == "Default")
                    n.Text = name + ": ?";
            }
            Tree.Refresh();
        }

        /// <summary>Closes the editor's cell editor (keeping what was typed when SaveIt).</summary>
        public void HideTreeEditor(bool SaveIt = true)
        {
            Editor?.HideTreeEditor(SaveIt);
        }

        /// <summary>Delete removes the selected node of this action's tree (not a top property the action needs).</summary>
        public bool HandleKey(Keys key)
        {
            if (key != Keys.Delete || !Tree.Focused || Tree.SelectedNode == null) return false;
            TreeNode n = Tree.SelectedNode;
            if (n.Parent == null && Tree.Nodes.Count == 1) return false;
            n.Remove();
            GetAllNodes();
            ExpandIt();
            return true;
        }
    }
}
