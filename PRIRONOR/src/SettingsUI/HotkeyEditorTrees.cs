using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// The hotkey editor's trees and the JSON they stand for. An action's tree has one node per
    /// property: "Name: value" for a value, "Name" with child nodes for an object, and for the
    /// order's Legs one "LEG0", "LEG1", ... node per leg. The variables tree has "name: expression"
    /// nodes (VAR) and IF nodes holding a condition (COND "Condition: expression") and THEN and
    /// ELSE branches of variables; in JSON an IF is {"IF": {"Condition": ..., "THEN": {...},
    /// "ELSE": {...}}} (later ones IF_2, IF_3, ...), in the order they stand.
    /// </summary>
    public static class HotkeyEditorTrees
    {
        /// <summary>Fills a tree with an action's JSON (its properties, in order).</summary>
        public static void FillFromJSON(TreeView tree, JObject json)
        {
            tree.BeginUpdate();
            try
            {
                tree.Nodes.Clear();
                if (json != null) AddProperties(tree.Nodes, json);
            }
            finally
            {
                tree.EndUpdate();
            }
        }

        private static void AddProperties(TreeNodeCollection nodes, JObject obj)
        {
            foreach (JProperty p in obj.Properties())
            {
                if (p.Value is JObject child)
                {
                    TreeNode n = new TreeNode(p.Name) { Tag = new HotkeyNodeTag(p.Name, false) };
                    AddProperties(n.Nodes, child);
                    nodes.Add(n);
                }
                else if (p.Value is JArray arr)
                {
                    TreeNode n = new TreeNode(p.Name) { Tag = new HotkeyNodeTag(p.Name, false) };
                    string prefix = p.Name == "Legs" ? "LEG" : "";
                    for (int i = 0; i < arr.Count; i++)
                    {
                        string label = prefix.Length > 0 ? prefix + i : "[" + i + "]";
                        if (arr[i] is JObject item)
                        {
                            TreeNode itemNode = new TreeNode(label) { Tag = new HotkeyNodeTag(label, false) };
                            AddProperties(itemNode.Nodes, item);
                            n.Nodes.Add(itemNode);
                        }
                        else
                            n.Nodes.Add(new TreeNode(label + ": " + ValueText(arr[i])) { Tag = new HotkeyNodeTag("PROP", false) });
                    }
                    nodes.Add(n);
                }
                else
                    nodes.Add(new TreeNode(p.Name + ": " + ValueText(p.Value)) { Tag = new HotkeyNodeTag("PROP", false) });
            }
        }

        private static string ValueText(JToken v) => v == null || v.Type == JTokenType.Null ? "" : v.Type == JTokenType.String ? (string)v : v.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>The JSON of an action's tree.</summary>
        public static JObject ToJSON(TreeNodeCollection nodes)
        {
            JObject obj = new JObject();
            foreach (TreeNode n in nodes)
            {
                string name = HotkeyEditor.GetVarName(n.Text, true);
                if (n.Nodes.Count == 0 && n.Text.Contains(":"))
                    obj[name] = HotkeyEditor.GetExpression(n.Text, true);
                else if (n.Nodes.Count > 0 && n.Nodes.Cast<TreeNode>().All(c => c.Text.StartsWith("LEG") || c.Text.StartsWith("[")))
                {
                    JArray arr = new JArray();
                    foreach (TreeNode c in n.Nodes)
                        arr.Add(c.Nodes.Count > 0 ? (JToken)ToJSON(c.Nodes) : HotkeyEditor.GetExpression(c.Text, true));
                    obj[name] = arr;
                }
                else
                    obj[name] = ToJSON(n.Nodes);
            }
            return obj;
        }

        /// <summary>Fills the variables tree from the Vars JSON.</summary>
        public static void FillFromJSON_Vars(TreeView tree, JObject vars, string rootName)
        {
            tree.BeginUpdate();
            try
            {
                tree.Nodes.Clear();
                if (vars != null) AddVars(tree.Nodes, vars);
            }
            finally
            {
                tree.EndUpdate();
            }
        }

        private static void AddVars(TreeNodeCollection nodes, JObject vars)
        {
            foreach (JProperty p in vars.Properties())
            {
                if (p.Name == "If" && p.Value is JArray conds)
                {
                    // The older form: an array of conditionals, each shown as its own IF.
                    JObject one = new JObject();
                    int k = 0;
                    foreach (JToken c in conds) if (c is JObject co) one[k++ == 0 ? "IF" : "IF_" + k] = co;
                    AddVars(nodes, one);
                    continue;
                }
                if (IsIfName(p.Name) && p.Value is JObject cond)
                {
                    TreeNode ifNode = new TreeNode("IF") { Tag = new HotkeyNodeTag("IF", false) };
                    ifNode.Nodes.Add(new TreeNode("Condition: " + ValueText(cond["Condition"])) { Tag = new HotkeyNodeTag("COND", false) });
                    TreeNode thenNode = new TreeNode("THEN") { Tag = new HotkeyNodeTag("THEN", false) };
                    if (cond["THEN"] is JObject t) AddVars(thenNode.Nodes, t);
                    ifNode.Nodes.Add(thenNode);
                    if (cond["ELSE"] is JObject e)
                    {
                        TreeNode elseNode = new TreeNode("ELSE") { Tag = new HotkeyNodeTag("ELSE", false) };
                        AddVars(elseNode.Nodes, e);
                        ifNode.Nodes.Add(elseNode);
                    }
                    nodes.Add(ifNode);
                }
                else
                    nodes.Add(new TreeNode(p.Name + ": " + ValueText(p.Value)) { Tag = new HotkeyNodeTag("VAR", false) });
            }
        }

        /// <summary>Whether a Vars property is an IF (IF, IF_2, IF_3, ...).</summary>
        public static bool IsIfName(string name) => name == "IF" || (name.StartsWith("IF_") && int.TryParse(name.Substring(3), out int _));

        /// <summary>The Vars JSON of the variables tree's nodes.</summary>
        public static JObject ToJSON_Vars(TreeNodeCollection nodes)
        {
            JObject vars = new JObject();
            int ifCount = 0;
            foreach (TreeNode n in nodes)
            {
                string tag = HotkeyEditor.GetTag(n);
                if (tag == "IF")
                {
                    JObject cond = new JObject();
                    foreach (TreeNode c in n.Nodes)
                    {
                        string ctag = HotkeyEditor.GetTag(c);
                        if (ctag == "COND") cond["Condition"] = HotkeyEditor.GetExpression(c.Text, true);
                        else if (ctag == "THEN" || ctag == "ELSE") cond[ctag] = ToJSON_Vars(c.Nodes);
                    }
                    ifCount++;
                    vars[ifCount == 1 ? "IF" : "IF_" + ifCount] = cond;
                }
                else if (n.Text.Contains(":"))
                    vars[HotkeyEditor.GetVarName(n.Text, true)] = HotkeyEditor.GetExpression(n.Text, true);
            }
            return vars;
        }

        /// <summary>Every node of a tree, depth first.</summary>
        public static List<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            List<TreeNode> list = new List<TreeNode>();
            foreach (TreeNode n in nodes)
            {
                list.Add(n);
                list.AddRange(AllNodes(n.Nodes));
            }
            return list;
        }
    }
}
