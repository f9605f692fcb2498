/*
 * Manages the hotkey editor's list of actions. The Add context menu builds a new command panel
 * from a fixed JSON template for each action kind. The section menu copies a section's JSON to the
 * clipboard, or pastes clipboard JSON back in after ValidateJSON has checked it. ValidateJSON
 * returns either JSON text or an error message, and TreeMenuClick tells the two apart by a leading
 * "{". The shared _commandSections list is what AlreadyHasOrder scans and what the global checkbox
 * updates. After each structural change the code resizes the flow panel, refreshes the bottom
 * buttons and revalidates the hotkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

using Newtonsoft.Json.Linq;

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor
    {
        /// <summary>
        /// Any change to the enabled flag or the description only refreshes the bottom buttons; it
        /// does not revalidate the hotkey.
        /// </summary>
        private void cbEnabled_ValueChanged(Object sender, EventArgs e)
        {
            DoBottomButtons();
        }
        private void txtDesc_TextChanged(Object sender, EventArgs e)
        {
            DoBottomButtons();
        }
        /// <summary>
        /// Shared value-changed handler: every sender gets hotkey validation and a button refresh,
        /// but only cbGlobal triggers the extra panel updates below.
        /// </summary>
        private void cbChartI_ValueChanged(Object sender, EventArgs e)
        {
            try
            {
                ValidateTheHotKey();
                DoBottomButtons();
                // The sender is compared by reference, so only the cbGlobal control itself reaches
                // this branch.
                if  ( sender == cbGlobal)
                {
                    if ( cbGlobal.Checked)
                    {
                        // Checking cbGlobal pushes the global mode into every existing command
                        // panel. Unchecking it skips this loop and leaves the panels as they are.
                        foreach ( CommandPanel P in _commandSections)
                        {
                            P.MakeGlobal();
                        }
                    }
                    // IsDirty and the resize run whether cbGlobal was checked or unchecked; the
                    // resize handler is called directly with a null sender.
                    IsDirty();
                    HotkeyEditor_Resize(null, EventArgs.Empty);
                }
            }
            catch (Exception E)
            {
                // Any exception from validation or the panel updates is logged as a low-severity
                // error instead of propagating out of the UI event.
                MTErrorObj er = new(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, E);
                MTError.AddError(er);
            }
        }
        private void txtTreeEdit_TextChanged(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Detects an existing order action by a case-insensitive substring search over the closed
        /// captions of the command panels, not by their Action field.
        /// </summary>
        public bool AlreadyHasOrder()
        {
            // Check already only one order per hotkey
            foreach ( CommandPanel P in _commandSections)
            {
                // The match is on a substring, so "Action: ChangeOrder" lowercases to "action:
                // changeorder" and also returns true, as does "Action: Order (Disabled)".
                if ( P.CaptionClosed.ToLower().Contains("order")) return true;
            }
            return false;
        }
        /// <summary>
        /// Creates one command panel for action kind S from a JSON template. It adds the panel to
        /// the flow panel and to _commandSections, themes and sizes it, then queues expansion and
        /// hotkey validation.
        /// </summary>
        private void AddMenuClick(string S)
        {
            CommandPanel newTree;
            string templ = "";
            if ( cbSavedOrder.Checked)
            {
                if (!CanBeSavedOrder(S))
                {
                }
            }

            // With saved-order mode on, a second Order under the account's hotkey restriction
            // opens the access prompt and returns before any panel is created. For example, one
            // order panel plus a click on Order gives the prompt and no new panel.
            if ( S== "Order" && cbSavedOrder.Checked && AlreadyHasOrder() && MTSettings.ACCOUNT_RestrictHotkeys)
            {
                MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.ChangeSavedOrderHotkeys, null, null, false, true, false, true);
                return;
            }
            // Each case only sets templ, and the shared code after the switch turns it into a
            // panel. The "?" values are carried into the panel exactly as written here.
            switch (S)
            {
                case "TradeQty":
                    {
                        templ = @"{""Command"":
                                          { ""TradeQty"": ""DefaultQty"" }
                                        }";
                    }
                    break;
                case "Account":
                    {
                        templ = @"{""Command"":
                                          { 
                                            ""Account"": ""?""
                                          }
                                        }";
                    }
                    break;
                case "Delay":
                    {
                        templ = @"{""Command"":
                                          { 
                                            ""Delay"": ""?""
                                          }
                                        }";
                    }
                    break;

                case "ChangeOrder":
                    {
                        templ = @"{""Command"":
                                          { ""ChangeOrder"": {
                                            ""AppliesTo"": ""Selected"",
                                            ""NewPrice"": ""+0"",
                                            ""NewQty"": ""+0"",
                                            ""NewSpInst"": """",
                                            ""NewTIF"": """",
                                            ""NewTIFDate"": """",
                                            ""AllLegs"": false,
                                            ""Send"": true}
                                          }
                                        }";
                    }
                    break;
                case "Cancel":
                    {
                        templ = @"{""Command"":
                                          { ""Cancel"": {
                                            ""Symbol"": ""Default"",
                                            ""Unsent"": ""UnderMouse"",
                                            ""Open"": ""UnderMouse""}
                                          }
                                        }";
                    }
                break;
                case "Hotkey":
                    {
                        templ = @"{""Command"":
                                          { ""Hotkey"": {
                                            ""Enabled"": ""true"",
                                            ""Hotkey"": ""--None--""}
                                          }
                                        }";
                    }
                    break;
                case "Flatten":
                    {
                        templ = @"{""Command"":
                                          { ""Flatten"": {
                                            ""Account"": ""Default"",
                                            ""Symbol"": ""Default"",
                                            ""Position"": ""Both""}
                                          }
                                        }";
                    }
                    break;
                // The Order template starts with Drop true, Send false and a single Limit leg.
                case "Order":
                    {
                        // The ConditionalType key is written into the Order template only when
                        // conditional orders are shown; otherwise the template leaves it out.
                        if (MTSettings.ShowOrdersConditional)
                        {
                            templ = @"{""Command"":
                                          { 
                                         
                                            ""Order"": {
                                                 ""Drop"": true,
                                                 ""Send"": false,
                                                 ""ConditionalType"": ""None"",
                                            ""Legs"": [
                                                {
                                                ""OrderType"": ""Limit"",
                                                ""Action"": ""?"",
                                                ""Quantity"": ""Default"",
                                                ""LimitPrice"": ""?"",
                                                }
                                            ]
                                            }
                                          }
                                        }";
                        }
                        else
                        {
                            templ = @"{""Command"":
                                          { 
                                         
                                            ""Order"": {
                                                 ""Drop"": true,
                                                 ""Send"": false,
                                            ""Legs"": [
                                                {
                                                ""OrderType"": ""Limit"",
                                                ""Action"": ""?"",
                                                ""Quantity"": ""Default"",
                                                ""LimitPrice"": ""?"",
                                                }
                                            ]
                                            }
                                          }
                                        }";
                        }
                    }
                    break;
                case "ChartParameter":
                    {
                        templ = @"{""Command"":
                                          { ""ChartParameter"": {
                                            ""ChartType"": ""NoChange"",
                                          }
                                        } }";
                    }
                    break;
                case "SymbolLink":
                    {
                        templ = @"{""Command"":
                                          { ""SymbolLink"": {
                                            ""Symbol"": ""Default"",
                                            ""Group"": ""Blue"",
                                          }
                                        } }";

                    }
                    break;
                case "RouteCycle":
                    {
                        templ = @"{""Command"":
                                          { ""RouteCycle"": {
                                            ""RouteList"": ""?"",
                                          }
                                        } }";
                    }
                    break;
            }

            // The panel is filled from the parsed template before it is placed in flowPanel and
            // given the colours of sectionVars.
            newTree = new CommandPanel();
            newTree.btRemoveVars.Tag = "DONT";
            // J3 has the shape {"Command": {...}}, which is the form Populate receives here and in
            // the paste path.
            JObject J3 = JSONUtil.JObjectParse(templ);
            newTree.Populate(this, J3);
            flowPanel.Controls.Add(newTree);
            newTree.BackColor = sectionVars.BackColor;
            newTree.ForeColor = sectionVars.ForeColor;
            newTree.panTop.BackColor = sectionVars.panTop.BackColor;
            newTree.CaptionOpened = "Action";

            // Command is normally an object. If it is an array, its first element is used instead,
            // so the action name still comes from the first action.
            JObject WhoCare1 = J3["Command"] as JObject;
            if ( J3["Command"] is JArray && (J3["Command"] as JArray).Count>0) WhoCare1 = (J3["Command"] as JArray)[0] as JObject;
            string sAction = GetNameForAction(WhoCare1);
            // The editor-level sCommand is overwritten with the name of the action just added, for
            // example "Cancel".
            sCommand = sAction;
            // The closed caption uses the form "Action: <name>", with " (Disabled)" appended when
            // the disable box is checked. AlreadyHasOrder and the Copy tooltip both read this
            // caption.
            newTree.CaptionClosed = "Action: " + sAction + (newTree.cbDisable.Checked ? " (Disabled)" : "");
            newTree.Action = sAction;
            // Adding the panel here makes it visible to AlreadyHasOrder and to the global-mode
            // loop in cbChartI_ValueChanged.
            _commandSections.Add(newTree);

            base.SetTheme(newTree, true);
            // Expansion is posted through UIPost rather than run inline, so it happens after the
            // theming and resizing steps below.
            UIPost(a =>
            {
                newTree.ExpandIt();
            }, "PopVars");
            newTree.RolledUp = false;
            base.ForceReapplyVisualStyleOrTheme(HotkeyEditorVisualStyle);

            ResizeFlowPanel();
            // The opened height is recorded after ResizeFlowPanel, once the panel has been laid
            // out in the flow panel.
            newTree.OpenedHeight = newTree.AutoSize;

            newTree.MakeLastNodeVisible();

            // Hotkey validation is also posted, so it runs after the new panel is fully set up.
            UIPost(a =>
            {
                ValidateTheHotKey();
            }, "PopVars");
        }


        /// <summary>
        /// Lazily creates one shared context menu. Its items are rebuilt on every Opening, and it
        /// is re-skinned on every read of the property.
        /// </summary>
        public MTThemedContextMenu AddMenu
        {
            get
            {
                // The menu object and its Opening handler are created only once. Later reads reuse
                // the same instance.
                if (_addMenu == null)
                {
                    _addMenu = new MTThemedContextMenu();
                    // The handler is attached once but runs each time the menu opens, so the item
                    // list is always the fixed set of eleven actions.
                    _addMenu.Opening += (sender, e) =>
                    {
                        // Clearing first stops items from piling up across openings; each item's
                        // Click handler calls AddMenuClick with the same string as its text.
                        _addMenu.Items.Clear();

                        // Orders always present
                        ToolStripMenuItem tck = new ToolStripMenuItem("Order");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Order");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("Cancel");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Cancel");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("ChangeOrder");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("ChangeOrder");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("Flatten");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Flatten");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("TradeQty");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("TradeQty");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("Account");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Account");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("Delay");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Delay");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("ChartParameter");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("ChartParameter");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("Hotkey");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("Hotkey");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("SymbolLink");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("SymbolLink");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                        tck = new ToolStripMenuItem("RouteCycle");
                        tck.Click += (send, args) =>
                        {
                            AddMenuClick("RouteCycle");
                        };
                        tck.Enabled = true;
                        _addMenu.Items.Add(tck);
                    };

                    // This blank item gives the menu content before its first opening. The Opening
                    // handler clears it along with everything else.
                    _addMenu.Items.Add(new ToolStripMenuItem());
                }
                // SkinIt runs on every read of the property, not just at creation, so the current
                // theme is applied each time.
                _addMenu.SkinIt();
                return _addMenu;
            }
        }
        /// <summary>
        /// Checks clipboard text for one of two section kinds. It returns normalized JSON text on
        /// success and an error message otherwise. With IsVars false the text must hold a single
        /// action; with IsVars true it must hold simple properties and conditionals. Any parse or
        /// access exception becomes "Invalid JSON".
        /// </summary>
        private string ValidateJSON(string S, bool IsVars)
        {
            try
            {
                JObject JSON = JSONUtil.JObjectParse(S);

                if (!IsVars)
                {
                    // The Disabled flag is read and then removed from the working copy, so it does
                    // not count as a second child. For example, {"Disabled":true,"Cancel":{...}}
                    // passes the one-child check.
                    bool bDis = JSONUtil.GetJPropertyBoolean(JSON, "Disabled", false);
                    if (JSON.ContainsKey("Disabled")) JSON.Remove("Disabled");
                    // Children() counts the top-level properties, so an action object with two
                    // actions is rejected here.
                    if (JSON.Children().Count() > 1) return "The action object has to have at most one action child.";
                    // An empty object leaves First null, so this access throws and the catch
                    // returns "Invalid JSON".
                    if (JSON.First.Type != JTokenType.Property)
                    {

                    }
                    if (JSON.First is not JProperty) return "The action object child has to be a property object";
                    JProperty P = JSON.First as JProperty;
                    string S2 = P.Name;
                    // The lookup uses the lowercased action name.
                    if (!CommandPanel.BaseTags.Contains(S2.ToLower())) return "Invalid action '" + S2 + "'";
                    // From here on every action value has to be an object, except the
                    // scalar-valued TradeQty, Account and Delay.
                    if (P.Value is not JObject && S2 != "TradeQty" && S2 != "Account" && S2 != "Delay") return "Action property value has to be an object";
                    // JO collects the normalized action, with defaults filled in for missing
                    // fields; its text is what the action branch returns.
                    JObject JO = new JObject();

                    switch (S2)
                    {
                        case "TradeQty":
                            {
                                // These scalar lookups read the top-level property, whose value
                                // may be a scalar.
                                JO["TradeQty"] = JSONUtil.GetJPropertyString(JSON, "TradeQty", "DefaultQty");
                            }
                            break;
                        case "Account":
                            {
                                JO["Account"] = JSONUtil.GetJPropertyString(JSON, "Account", "---");
                            }
                            break;
                        case "Delay":
                            {
                                JO["Delay"] = JSONUtil.GetJPropertyString(JSON, "Delay", "0");
                            }
                            break;
                        case "ChartParameter":
                            {
                                // Each object-valued action is rebuilt from only its known keys;
                                // any other keys in the pasted object are dropped from JO.
                                if (JSON["ChartParameter"] is not JObject) return "ChartParameter has to be an object";
                                JObject JC = JSON["ChartParameter"] as JObject;
                                JObject J2 = new JObject();
                                J2["ChartType"] = JSONUtil.GetJPropertyString(JC, "ChartType", "Candle");
                                JO["ChartParameter"] = J2;
                            }
                            break;
                        case "SymbolLink":
                            {
                                if (JSON["SymbolLink"] is not JObject) return "SymbolLink has to be an object";
                                JObject JC = JSON["SymbolLink"] as JObject;
                                JObject J2 = new JObject();
                                J2["Symbol"] = JSONUtil.GetJPropertyString(JC, "Symbol", "Default");
                                J2["Group"] = JSONUtil.GetJPropertyString(JC, "Group", "Blue");
                            }
                            break;
                        #region RouteCycle
                        case "RouteCycle":
                            {
                                if (JSON["RouteCycle"] is not JObject) return "RouteCycle has to be an object";
                                JObject JC = JSON["RouteCycle"] as JObject;
                                JObject J2 = new JObject();
                                J2["RouteList"] = JSONUtil.GetJPropertyString(JC, "RouteList", "?");
                            }
                            break;
                        #endregion
                        // Missing ChangeOrder fields default to "Selected", "+0", "+0" and three
                        // empty strings. Send defaults to false here, while the add-menu template
                        // sets it to true.
                        case "ChangeOrder":
                            {
                                if (JSON["ChangeOrder"] is not JObject) return "ChangeOrder has to be an object";
                                JObject JC = JSON["ChangeOrder"] as JObject;
                                JObject J2 = new JObject();
                                J2["AppliesTo"] = JSONUtil.GetJPropertyString(JC, "AppliesTo", "Selected");
                                J2["NewPrice"] = JSONUtil.GetJPropertyString(JC, "NewPrice", "+0");
                                J2["NewQty"] = JSONUtil.GetJPropertyString(JC, "NewQty", "+0");
                                J2["NewSpInst"] = JSONUtil.GetJPropertyString(JC, "NewSpInst", "");
                                J2["NewTIF"] = JSONUtil.GetJPropertyString(JC, "NewTIF", "");
                                J2["NewTIFDate"] = JSONUtil.GetJPropertyString(JC, "NewTIFDate", "");
                                // AllLegs and Send are read as booleans and stored as JSON
                                // booleans, while the Hotkey Enabled value below stays a string.
                                J2["AllLegs"] = JSONUtil.GetJPropertyBoolean(JC, "AllLegs", false);
                                J2["Send"] = JSONUtil.GetJPropertyBoolean(JC, "Send", false);
                                JO["ChangeOrder"] = J2;

                            }
                            break;
                        case "Flatten":
                            {
                                if (JSON["Flatten"] is not JObject) return "Flatten has to be an object";
                                JObject JC = JSON["Flatten"] as JObject;
                                JObject J2 = new JObject();
                                // Missing Flatten fields default to "?", while the add-menu
                                // template uses "Default" and "Both".
                                J2["Symbol"] = JSONUtil.GetJPropertyString(JC, "Symbol", "?");
                                J2["Account"] = JSONUtil.GetJPropertyString(JC, "Account", "?");
                                J2["Position"] = JSONUtil.GetJPropertyString(JC, "Position", "?");
                                JO["Flatten"] = J2;

                            }
                            break;
                        case "Cancel":
                            {
                                if (JSON["Cancel"] is not JObject) return "Cancel has to be an object";
                                JObject JC = JSON["Cancel"] as JObject;
                                JObject J2 = new JObject();
                                J2["Symbol"] = JSONUtil.GetJPropertyString(JC, "Symbol", "Default");
                                J2["Unsent"] = JSONUtil.GetJPropertyString(JC, "Unsent", "UnderMouse");
                                J2["Open"] = JSONUtil.GetJPropertyString(JC, "Open", "UnderMouse");
                                JO["Cancel"] = J2;
                            }
                            break;
                        case "Hotkey":
                            {
                                if (JSON["Hotkey"] is not JObject) return "Hotkey has to be an object";
                                JObject JC = JSON["Hotkey"] as JObject;
                                JObject J2 = new JObject();
                                J2["Enabled"] = JSONUtil.GetJPropertyString(JC, "Enabled", "true");
                                J2["Hotkey"] = JSONUtil.GetJPropertyString(JC, "Hotkey", "--None--");
                                JO["Hotkey"] = J2;
                            }
                            break;
                        #region Order
                        // Order is checked rather than rebuilt. The JSON variable is pointed at
                        // the inner Order object, and JO stays empty, so a valid Order returns
                        // "{}".
                        case "Order":
                            {
                                JSON = JSON["Order"] as JObject;
                                if (JSON == null) return "Tag 'Order' has to be an object";
                                foreach (JToken T in JSON.Children())
                                {
                                    if (T is JProperty)
                                    {
                                        P = T as JProperty;
                                        if (P.Name != "Legs")
                                        {
                                            // Apart from Legs, only the five listed keys are
                                            // accepted, and each of them must pass
                                            // IsSimpleProperty.
                                            if (P.Name != "ActiveSection" && P.Name != "Account" && P.Name != "Drop" &&
                                                P.Name != "Send" && P.Name != "ConditionalType") return "Unexpected Tag '" + P.Name + "'";
                                            if (!IsSimpleProperty(P)) return "Tag '" + P.Name + "' has to be a simple property";

                                        }
                                        else
                                        {
                                            // Legs must be an array. ValidateOrderJSON checks each
                                            // element, and its first non-empty message is
                                            // returned.
                                            if (P.Value.Type != JTokenType.Array) return "Invalid Legs: has to be array";
                                            JArray leg2 = P.Value as JArray;

                                            foreach (JToken J2 in leg2)
                                            {
                                                string check = ValidateOrderJSON(J2);
                                                if (!string.IsNullOrEmpty(check)) return check;
                                            }

                                        }
                                    }
                                    else return "Invalid JSON";
                                }
                            }
                            break;
                            #endregion
                    }
                    // The returned text always starts with "{", which is how TreeMenuClick
                    // recognises success.
                    return JO.ToString();
                }

                // Vars mode: each top-level property is an IF-style conditional, an "If" array of
                // conditionals, or a simple value.
                foreach (JToken J1 in JSON.Children())
                {
                    if (J1 is JProperty)
                    {
                        JProperty P = J1 as JProperty;
                        // A property whose name passes IsIfName and whose value is an object is
                        // replaced in place by the checked version from ValidateConditionalJSON.
                        if (HotkeyEditorTrees.IsIfName(P.Name) && P.Value is JObject)
                        {
                            // IF, IF_2...: one conditional each (the editor's own Copy writes these).
                            string res = ValidateConditionalJSON(P.Value, out JToken Checked);
                            if (!string.IsNullOrEmpty(res)) return res;
                            P.Value = Checked;
                        }
                        else if (P.Name != "If")
                        {
                            if (!IsSimpleProperty(P)) return "tag '" + P.Name + "' has to be a simple property";
                        }
                        else
                        {
                            // An "If" property must be an array. Each element is validated, and
                            // the array is rebuilt from the checked tokens in the same order.
                            if (P.Value.Type != JTokenType.Array) return "Invalid If: has to be array";
                            JArray JA = P.Value as JArray;
                            JArray JA1 = new JArray();
                            foreach (JToken T in JA)
                            {
                                string res = ValidateConditionalJSON(T, out JToken Checked);
                                if (!string.IsNullOrEmpty(res)) return res;
                                JA1.Add(Checked);

                            }
                            P.Value = JA1;
                        }
                    }
                    else return "Invalid JSON";
                }
                // The possibly rewritten vars object is returned, and the paste path wraps it as
                // {"Vars": ...}.
                return JSON.ToString();
            }
            catch (Exception)
            {
                // Parse failures and any exception thrown while checking end up as this same
                // message.
                return "Invalid JSON";
            }
        }
        /// <summary>
        /// Returns the first key of the action object that is not "Disabled", or null for a null or
        /// empty object. For example, {"Disabled":true,"Flatten":{...}} gives "Flatten".
        /// </summary>
        private string GetNameForAction(JObject JSON)
        {
            // should only be on property ( except for disabled)
            if (JSON == null) return null;
            foreach (KeyValuePair<string, JToken> KV in JSON)
            {
                // Disabled is skipped because it sits beside the action key and is not an action
                // of its own.
                if (KV.Key == "Disabled") continue;
                return KV.Key;
            }
            return null;
        }
        /// <summary>
        /// Handles the Copy and Paste commands of a section's menu. Copy serializes the vars
        /// section or a command panel. Paste validates the clipboard, then refills that same
        /// section in place rather than adding a new one.
        /// </summary>
        private void TreeMenuClick(string Act, SectionPanel P)
        {
            if (Act == "Copy")
            {
                // The vars section and command panels build their JSON differently. Any other
                // SectionPanel is cast to CommandPanel, and the cast yields null.
                string sCopyItOut =P ==sectionVars ? GetJSONForVars().ToString(Newtonsoft.Json.Formatting.Indented) : ((P as CommandPanel).GetJSON()).ToString(Newtonsoft.Json.Formatting.Indented);
                Clipboard.SetText(sCopyItOut);
                // Clearing _HelpToolTip before reading HelpToolTip gets a tooltip with the plain,
                // non-balloon style set below.
                _HelpToolTip = null;
                HelpToolTip.RoundedCorners = false;
                HelpToolTip.IsBalloon = false;
                // The text after the first ":" of the closed caption is used, so "Action: Cancel
                // (Disabled)" reports "Copied Cancel (Disabled) to clipboard".
                String s = P.CaptionClosed.SubstringAfter(":").Trim();
                string S = "Copied " + s + " to clipboard";
                // The tooltip is centred horizontally: a form 600 wide and a message 200 wide give
                // x = 300 - 100 = 200. It shows at half the form's height for 3000 ms.
                HelpToolTip.Show(S, this, Convert.ToInt32(this.Width / 2 - S.Measure(this.Font).Width / 2f),  this.Height / 2, 3000);

            }
            if (Act == "Paste")
            {
                string sPasteIn = Clipboard.GetText();
                // The vars section is validated in vars mode; every other panel is validated as a
                // single action.
                string sJSON = ValidateJSON(sPasteIn, P == sectionVars);
                // Error messages never start with "{", so this test separates valid JSON from a
                // message, including the "{}" that a valid Order returns.
                if (!string.IsNullOrEmpty(sJSON) && sJSON.StartsWith("{")) // since can be an error message
                {
                    if (P == sectionVars)
                    {
                        // The normalized vars text is wrapped under a Vars key, which is the shape
                        // PopulateVars reads.
                        JObject jPaste = JSONUtil.JObjectParse("{\"Vars\": " + sJSON + "}");
                        PopulateVars(jPaste);
                        sectionVars.OpenedHeight = sectionVars.AutoSize;
                        ColorThings(sectionVars);
                        ResizeFlowPanel();
                        DoBottomButtons();
                        ValidateTheHotKey();

                    }
                    else
                    {
                        CommandPanel newTree = P as CommandPanel;

                        // The raw clipboard text is wrapped here, not sJSON. The Disabled flag,
                        // which ValidateJSON removes from its result, is still present in this
                        // text.
                        sPasteIn = "{\"Command\": " + sPasteIn + "}";
                        JObject jPaste = JSONUtil.JObjectParse(sPasteIn);
                        JObject WhoCare = jPaste["Command"] as JObject;
                        // Disabled is copied into the panel's checkbox and then removed, so
                        // Populate only sees the action key.
                        var disa = WhoCare != null && JSONUtil.GetJPropertyBoolean(WhoCare, "Disabled", false);
                        newTree.cbDisable.Checked = disa;
                        // With Disabled removed, GetNameForAction below finds the real action
                        // name.
                        if (WhoCare != null) WhoCare.Remove("Disabled");
                        newTree.Populate(this, jPaste);
                        newTree.CaptionOpened = "Action";
                        newTree.CaptionClosed = "Action";

                        // As in AddMenuClick, an array Command falls back to its first element for
                        // the caption and Action.
                        JObject WhoCare1 = jPaste["Command"] as JObject;
                        if ( jPaste["Command"] is JArray && (jPaste["Command"] as JArray).Count>0) WhoCare1 = (jPaste["Command"] as JArray)[0] as JObject;
                        string sAction = GetNameForAction(WhoCare1);
                        newTree.CaptionClosed = "Action: " + sAction + (newTree.cbDisable.Checked ? " (Disabled)" : "");
                        newTree.Action = sAction;

                        // Sizes are recomputed after Populate because the pasted action can have a
                        // different number of fields than before.
                        newTree.OpenedHeight = newTree.AutoSize;
                        ResizeFlowPanel();
                        DoBottomButtons();
                        ValidateTheHotKey();
                        // Expansion is posted so it runs after the resize and validation above.
                        UIPost(a =>
                        {
                            newTree.ExpandIt();
                        }, "PopVars");
                    }
                    
                }
                else
                {
                    // On failure, sJSON holds the message. It is shown centred the same way as the
                    // copy notice, but for 5000 ms.
                    _HelpToolTip = null;
                    HelpToolTip.RoundedCorners = false;
                    HelpToolTip.IsBalloon = false;
                    HelpToolTip.Show(sJSON,this, Convert.ToInt32(this.Width / 2 - sJSON.Measure(this.Font).Width / 2f), this.Height / 2, 5000);
                }
            }
        }
    }
}
