/*
 * Keeps the Level II window's docked panels in the order set by the ticket-position setting,
 * recolors the window on theme changes, routes key presses to font-size shortcuts and a symbol
 * entry popup, runs saved-order actions from the ribbon dropdown and paints LULD bands in the
 * grid. UpdatePanelPositions first asks IsPanelOrderValid and only re-docks and reorders when the
 * current dock styles or child order differ. Keys flow from CustProcessCmdKey through
 * ProcessShortcuts and ProcessShowTypedSymbol to ShowTypedSymbol, whose callback ends in
 * ChangeSymbol. Saved-order actions flow from ribBtSavedOrders_Click into DoSavedOrders, then
 * either to SaveSavedOrder, HotkeyEditor and SaveHotKeyFromEditor, or to JSONPaste.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using C1.C1Preview;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1Themes;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.Charting;
using PRIRONOR.SettingsUI;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Emit;
using System.Text;
using System.Xml.Serialization;
using C1.Win.C1Command;
using PRIRONOR.HelpProvider;
using DevComponents.DotNetBar;
using Newtonsoft.Json;
using C1.Win.C1List;

namespace PRIRONOR
{
    /// <summary>
    /// Summary description for LevelIIWindow.
    /// </summary>
    public partial class LevelIIWindow : PRIRONOR.Trading.TradeWindowBase, PRIRONOR.Trading.ITradeTicketParent, PRIRONOR.Shared.IMTData, ISharableObject
    {
        /// <summary>
        /// The child index sequence set here decides the stacking order of panels that share a dock
        /// edge. IsPanelOrderValid walks the very same sequence, so any panel added, removed or
        /// reordered here must be changed there too, or the check will never match and the layout
        /// reruns on every call.
        /// </summary>
        private void UpdatePanelPositions()
        {
            // if panel order is valid, OR the user check box override its so check the box
            if (IsPanelOrderValid()) return;
            // Layout is suspended so the many Dock and SetChildIndex changes below cause one
            // layout pass, done by ResumeLayout(false) followed by PerformLayout at the end.
            SuspendLayout();
            if (MTSettings.TRADE_L2_TicketOnButtom)
            {
                // TRADE ON BUTTOM 
                panTradeTicketUC.Dock = DockStyle.Bottom;
                qtyPanel.Dock = DockStyle.Bottom;
                if (orderTypePanelCreated) orderTypePanel.Dock = DockStyle.Bottom;
                balancesPanel.Dock = DockStyle.Bottom;
                // The panels get consecutive indexes starting right after panGraph, each ++i
                // taking the next slot. For example, with panGraph at 2 and no imbalances panel,
                // splitLevel1 goes to 3, panSource to 4 and balancesPanel to 5.
                var i = panelMain.Controls.GetChildIndex(panGraph);  
                // Optional panels only take a slot once they have been created, so the indexes
                // stay consecutive either way. The imbalances panel is reordered but its Dock is
                // not set in this method.
                if (imbalancesPanelCreated) panelMain.Controls.SetChildIndex(imbalancesPanel, ++i);  
                panelMain.Controls.SetChildIndex(splitLevel1, ++i); 
                panelMain.Controls.SetChildIndex(panSource, ++i);   
                panelMain.Controls.SetChildIndex(balancesPanel, ++i);  
                if (orderTypePanelCreated) panelMain.Controls.SetChildIndex(orderTypePanel, ++i); 
                panelMain.Controls.SetChildIndex(qtyPanel, ++i);
                panelMain.Controls.SetChildIndex(panTradeTicketUC, ++i);
                panelMain.Controls.SetChildIndex(labelTradeNotice, ++i);

            }
            else
            {
                // TRADE ON TOP
                panTradeTicketUC.Dock = DockStyle.Top;
                balancesPanel.Dock = DockStyle.Top;
                if (orderTypePanelCreated) orderTypePanel.Dock = DockStyle.Top;
                qtyPanel.Dock = DockStyle.Top;
                // Top mode uses the reverse sequence, with the trade notice and ticket directly
                // after panGraph and the information panels after them.
                var i = panelMain.Controls.GetChildIndex(panGraph);
                panelMain.Controls.SetChildIndex(labelTradeNotice, ++i);   
                panelMain.Controls.SetChildIndex(panTradeTicketUC, ++i);   
                panelMain.Controls.SetChildIndex(qtyPanel, ++i);   
                if (orderTypePanelCreated) panelMain.Controls.SetChildIndex(orderTypePanel, ++i);   
                panelMain.Controls.SetChildIndex(balancesPanel, ++i);   
                if (imbalancesPanelCreated) panelMain.Controls.SetChildIndex(imbalancesPanel, ++i);   
                panelMain.Controls.SetChildIndex(splitLevel1, ++i);   
                panelMain.Controls.SetChildIndex(panSource, ++i);
               
            }
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Returns true only when every ticket-related panel has the dock edge chosen by the
        /// setting and the children after panGraph appear in exactly the order UpdatePanelPositions
        /// would give them. It stops at the first mismatch.
        /// </summary>
        private bool IsPanelOrderValid()
        {
            DockStyle dtx = MTSettings.TRADE_L2_TicketOnButtom ? DockStyle.Bottom : DockStyle.Top;
            // The dock styles are checked before the order. For example, with the bottom setting
            // and qtyPanel docked Top, it returns false without reading any index. The order-type
            // panel is only checked once it has been created.
            if (panTradeTicketUC.Dock != dtx || balancesPanel.Dock != dtx || qtyPanel.Dock != dtx || (orderTypePanelCreated && orderTypePanel.Dock != dtx)) return false;
            else
            {
                if (MTSettings.TRADE_L2_TicketOnButtom)
                {
                    var i = panelMain.Controls.GetChildIndex(panGraph);                
                    // Each ++i reads the next position after panGraph, skipping the slot of an
                    // optional panel that does not exist, just as UpdatePanelPositions does.
                    if (imbalancesPanelCreated && panelMain.Controls[++i] != imbalancesPanel) return false;
                    if (panelMain.Controls[++i] != splitLevel1) return false; 
                    if (panelMain.Controls[++i] != panSource) return false; 
                    if (panelMain.Controls[++i] != balancesPanel) return false; 
                    if (orderTypePanelCreated && panelMain.Controls[++i] != orderTypePanel) return false; 
                    if (panelMain.Controls[++i] != qtyPanel) return false;
                    if (panelMain.Controls[++i] != panTradeTicketUC) return false;
                    if (panelMain.Controls[++i] != labelTradeNotice) return false;
                    
                }
                else
                {
                    var i = panelMain.Controls.GetChildIndex(panGraph);
                    if (panelMain.Controls[++i] != labelTradeNotice) return false; 
                    if (panelMain.Controls[++i] != panTradeTicketUC) return false; 
                    if (panelMain.Controls[++i] != qtyPanel) return false; 
                    if (orderTypePanelCreated && panelMain.Controls[++i] != orderTypePanel) return false; 
                    if (panelMain.Controls[++i] != balancesPanel) return false; 
                    if (imbalancesPanelCreated && panelMain.Controls[++i] != imbalancesPanel) return false; 
                    if (panelMain.Controls[++i] != splitLevel1) return false; 
                    if (panelMain.Controls[++i] != panSource) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Diagnostic dump to Trace listing each child of panelMain with its collection position,
        /// child index and name, for checking the order that UpdatePanelPositions produced.
        /// </summary>
        private void LogPanels()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < panelMain.Controls.Count; i++)
            {
                var c = panelMain.Controls[i];
                int childIndex = panelMain.Controls.GetChildIndex(c);
                sb.AppendLine($"\t#{i}  \tCHILDINDEX={childIndex} \tName={c.Name}");
            }
            Trace.WriteLine($"LEVEL II PANELS:\r\n{sb}");
        }

        protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            // The work is posted with UIPost, and the closed or disposed check runs inside the
            // callback because the window can close between posting and running.
            UIPost((state) =>
            {
                if (IsClosed || IsDisposed) return;
                // The base theme handling runs first, and the window-specific recoloring below is
                // applied after it.
                base.OnVisualThemeChanged(NewStyle);
                UpdateTradeNotice();
                balancesPanel.RecolorPanel();
                qtyPanel.UpdateTabs(true);

                RestoreButtonColors(panTradeTicketUC);
                if (orderTypePanelCreated) orderTypePanel.UpdateButtonColors();
                BorderColor = GetAccountKeyColor(AccountKey);

                // Both callbacks give a number per ribbon item, with 0 for any item they do not
                // name. Only the reverse-trade button gets a value from the second callback.
                UpdateRibbonItems((theme, item) =>
                {
                    if (item == ribBtAddOption) return 99.0d;
                    if (item == ribBtFontGrow || item == ribBtFontShrink || item == ribMenuPanels) return 0.99d;
                    if (item == ribBTTradeReverse) return 0.7d;
                    return 0d;
                }, (theme, item) =>
                {
                    if (item == ribBTTradeReverse) return 0.7d;
                    return 0d;
                });

                // lastSymData is null until symbol data has arrived, and then the change label
                // keeps its color. Only Change > 0 picks the positive color, so a change of
                // exactly 0 gets the negative one.
                if (lastSymData != null)
                {
                    if (!IsThemed) labelValChange.ForeColor = lastSymData.Change > 0.0 ? Grid.stylePositiveValue.GetForeColor() : Grid.styleNegativeValue.GetForeColor();
                    else labelValChange.ForeColor = lastSymData.Change > 0.0 ? MTThemes.GetColor(Theme_Color.mtPositiveChange) : MTThemes.GetColor(Theme_Color.mtNegativeChange);
                }

                // The color scheme is reapplied last, after all the theme-based colors above have
                // been set.
                SetColorScheme(ColorSchemeID);
            }, null);
        }


        private void UpdateLevelIColors()
        {
            if (!IsThemed)
            {
                splitLevel1.BackColor = Grid.Styles.EmptyArea.GetBackColor();
                splitLevel1.ForeColor = Grid.Styles.EmptyArea.GetForeColor();
                splitLevel1.Panel1.BackColor = Grid.Styles.EmptyArea.GetBackColor();
                splitLevel1.Panel2.BackColor = Grid.Styles.EmptyArea.GetBackColor();
                splitLevel1.Panel1.ForeColor = Grid.Styles.EmptyArea.GetBackColor();
                splitLevel1.Panel2.ForeColor = Grid.Styles.EmptyArea.GetForeColor();
                foreach (Control child in splitLevel1.Panel1.Controls)
                {
                    child.ForeColor = splitLevel1.ForeColor;
                    child.BackColor = splitLevel1.BackColor;
                }
                foreach (Control child in splitLevel1.Panel2.Controls)
                {
                    child.ForeColor = splitLevel1.ForeColor;
                    child.BackColor = splitLevel1.BackColor;
                }
                Color To = Color.Empty;

                // The sign is read from the label's displayed text, so "-1.25" gets the negative
                // color and "0.00", having no '-', gets the positive one.
                if (!IsThemed) To = labelValChange.Text.Contains("-") ? Grid.styleNegativeValue.GetForeColor() : Grid.stylePositiveValue.GetForeColor();
                else To = labelValChange.Text.Contains("-") ? MTThemes.GetColor(Theme_Color.mtNegativeChange) : MTThemes.GetColor(Theme_Color.mtPositiveChange);
                labelValChange.ForeColor = To;



                // The position label uses the short colors when its text contains '-' and the long
                // colors otherwise, which includes a flat position of 0.
                To = labelValPosQTY.Text.Contains("-") ? TradeQTYTabs.POS_ShortForeColor : TradeQTYTabs.POS_LongForeColor;
                Color From = labelValPosQTY.Text.Contains("-") ? TradeQTYTabs.POS_ShortBackColor : TradeQTYTabs.POS_LongBackColor;
                labelValPosQTY.BackColor = From;
                labelValPosQTY.ForeColor = To;
            }
        }

        /// <summary>
        /// The checks are joined with ||, so once one handler reports the key as processed the
        /// later ones are not called. ProcessShortcuts always returns false, so the typed-symbol
        /// check still runs after a font shortcut, but it rejects any key with Control held.
        /// </summary>
        protected bool CustProcessCmdKey(ref Message msg, Keys keyData, bool ExistingResult)
        {
            bool processed = ExistingResult;
            processed = processed || ProcessShortcuts(keyData);
            processed = processed || ProcessShowTypedSymbol(keyData);
            return processed;
        }

        private bool ProcessShowTypedSymbol(Keys keyData)
        {
            bool processed = false;
            // The key is turned into its character string, which IsValidSymbolStart then judges.
            string keyStr = keyData.VirtualKeyToChar();
            // The popup needs all of these: no text editing in progress, no Alt or Control
            // modifier, a valid symbol start character, and no main-action shortcut that claims
            // the key. That shortcut call comes last, so it only runs when the cheaper tests pass.
            if (!EditingTextSoNoNewSymbol &&
                ((keyData & Keys.Alt) != Keys.Alt) &&
                ((keyData & Keys.Control) != Keys.Control) &&
                MTUtil.IsValidSymbolStart(keyStr) &&
                !ProcessMainActionShortcuts(keyData, true, null, null)
            )
            {

                bool allowSymbolEdit = true;
                // Inside the trade ticket, combo boxes and numeric editors (quantity, prices) keep
                // their own typing. This way, typing in those fields does not pop up symbol entry.
                if (ActiveControl == TradeUC && TradeUC?.ActiveControl != null)
                {
                    // if its on trade ticket UC, numbers are not allowed.  need to display OC.
                    if (TradeUC.ActiveControl is C1Combo ||
                        TradeUC.ActiveControl?.Parent is C1Combo) allowSymbolEdit = false;
                    else if (TradeUC.ActiveControl is MTNumericEdit) allowSymbolEdit = false;

                }
                // processed is true only when the popup is shown. Otherwise the key goes on to the
                // focused control.
                if (allowSymbolEdit) { processed = true; ShowTypedSymbol(keyStr); }//<-- allow numbers and '.' and stock names to show symbol dialog
            }
            return processed;
        }

        /// <summary>
        /// Shows the symbol dialog with a typed character.  The symbol entered can be multiple symbols or basket or symbol spaces etc.
        /// </summary>
        /// <param name="startSymbol"></param>
        private void ShowTypedSymbol(string startSymbol)
        {
            // Callback run by the text entry popup. Its bool argument is ignored. Blank input does
            // nothing. The text is uppercased and parsed, and only the first parsed symbol is
            // applied, so an entry of "msft aapl" ends in ChangeSymbol("MSFT") when the parser
            // splits on the space.
            Action<string, bool> DoEnter = (symbol, dt) =>
            {
                if (string.IsNullOrWhiteSpace(symbol)) return;
                // This handles spaces, semicolons, #symboltype# as well as baskets
                List<string> symbols = MTUtil.ParseSymbolsToArray(symbol.ToUpperInvariant()).ToList();
                // When parsing yields no symbols the window keeps its current symbol.
                if (symbols == null || symbols.Count < 1) return;
                ChangeSymbol(symbols[0]);
            };
            // The popup is placed near the middle of the window, offset 30 pixels up and left. For
            // example, Location (100,200) with size 400x300 gives (270,320).
            var pt = Location;
            pt.X += (Width / 2) - 30;
            pt.Y += (Height / 2) - 30;
            // The title and prompt are built from DisplayType, and the popup takes uppercase
            // input, a single symbol and an option-chain choice, with LookupSource for symbol
            // lookup.
            TextEntrySelector.ShowCustText(
                this, 
                startSymbol,
                DoEnter, 
                pt, 
                $"New {DisplayType} Symbol", 
                $"Enter the new <A href=\"HELP:symbology\">symbol</A> for this {DisplayType} window", 
                "Symbol:", 
                null, 
                "ABCDEFGHIJKLMNOPQRSTUVWZYZ",
                TextEntrySelector.EntryType.UpperCase | TextEntrySelector.EntryType.SingleSymbol | TextEntrySelector.EntryType.ShowOptionChain, 
                DialogResult.OK, 
                LookupSource,
                false
            );
        }

        /// <summary>
        /// Process the hot key shortcuts
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected bool ProcessShortcuts(Keys keyData)
        {
            // Each zoom shortcut changes the grid font by half a point. The Shift variants are
            // listed so the same keys still work when Shift is held.
            switch (keyData)
            {
                case Keys.Control | Keys.Add:                   // CTRL-PLUS
                case Keys.Control | Keys.Oemplus:               // CTRL-PLUS
                case Keys.Control | Keys.Shift | Keys.Oemplus:  // CTRL-SHIFT-PLUS
                    GridFontChange(.5f, false);
                    break;
                case Keys.Control | Keys.Subtract:              // CTRL-MINUS
                case Keys.Control | Keys.OemMinus:              // CTRL-MINUS
                case Keys.Control | Keys.Shift | Keys.OemMinus: // CTRL-SHIFT-MINUS
                    GridFontChange(-.5f, false);
                    break;
            }
            // Returns false even when a zoom shortcut ran, so callers still pass the key to the
            // next handler.
            return false;
        }

        /// <summary>
        /// Remove the specified StreamerID, if present.
        /// </summary>
        /// <param name="streamerID">The StreamerID to remove</param>
        public override void RemoveStreamerID(string streamerID, StreamerSymbolSubTypeFlags subType = StreamerSymbolSubTypeFlags.SubTypeAll)
        {
            // Only requests that include the RequestFlagPQuote bit are handled. StreamerID is
            // cleared only when it matches, but the sources are repopulated on the UI thread
            // either way.
            if ((subType & StreamerSymbolSubTypeFlags.RequestFlagPQuote) == 0) return;
            if (StreamerID == streamerID) StreamerID = null;
            UIPost(PopulateSources, null);
        }


        private void ribBtHotkeys_Click(object sender, EventArgs e)
        {
            // The hotkeys settings panel is shown alone unless the full settings window, with its
            // menu, is already open.
            SettingsWindow.ShowOnlyThePanel = MTSettings.IsSettingsWindowOpen == false || MTSettings.IsSettingsWindowOpenWithNoMenu == true;
            MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys), null);
        }

        /// <summary>
        /// Save a hotkey from the editor
        /// </summary>
        /// <param name="key"></param>
        /// <param name="RemoveForm"></param>
        /// <returns></returns>
        public string SaveHotKeyFromEditor(MTHotkeyRec key, bool RemoveForm)
        {
            // Records whose ID contains ":nosave" are not stored, but the editor can still be
            // dropped from OpenedEditors and the ID is still returned.
            if (!key.UniqueID.Contains(":nosave"))
            {
                // IDs starting with "new" are the temporary ones SaveSavedOrder gives to orders
                // that have not been saved yet.
                if (key.UniqueID.StartsWith("new"))
                {
                    key.UniqueID = null; key.UniqueID = key.UniqueID; // After nulling it wont get saved generated
                }
                // The recalculation after adding makes a new or changed hotkey take part in key
                // matching.
                MTSettings.Hotkeys.AddItem(key, true);
                MTSettings.Hotkeys.RecalcActiveKeys();
            }
            // The removal uses the ID as it stands after the step above.
            if (RemoveForm) OpenedEditors.Remove(key.UniqueID);
            return key.UniqueID;
        }

        /// <summary>
        /// Save the this tradeUC as a saved order and optionally open a window on it
        /// </summary>
        /// <param name="orderID">ID of order</param>
        private void SaveSavedOrder(string orderID, string orderName, bool EditOnly)
        {
            // With EditOnly the stored record is loaded by ID. Otherwise a hotkey record is built
            // from the ticket's CurrentOrder and QuoteLast, and the ticket then adds its own
            // saved-order data. The two BuildOrder calls bracket that capture.
            if (TradeUC == null) return;
            MTHotkeyRec newHotKey;
            if (EditOnly)
            {
                newHotKey = MTSettings.Hotkeys.GetItem(orderID);
            }
            else
            {
                TradeUC.BuildOrder(true);
                newHotKey = MTSettings.Hotkeys.MakeHotkeyFromOrder(orderID, null, CurrentOrder, QuoteLast);
                TradeUC.UpdateSavedOrder(newHotKey);
                TradeUC.BuildOrder(false);
            }
            // The editor receives the result of Copy() rather than the record taken from
            // MTSettings.Hotkeys. Edits are stored only through the SaveHotKeyFromEditor callback.
            newHotKey = newHotKey.Copy();
            // Unsaved orders get sequential temporary IDs such as "new0" and then "new1", taken
            // from the newcount counter, which SaveHotKeyFromEditor recognizes by the "new"
            // prefix.
            if (orderID == null) newHotKey.UniqueID = "new" + (newcount++);
            // open a window on it
            HotkeyEditor.CreateInThread(MTSettings.Hotkeys, newHotKey, MTSettings.Hotkeys.GlobalVars, SaveHotKeyFromEditor, false, this);
            // AddIfNotExist keeps a single entry even when the same ID is opened in an editor
            // again.
            OpenedEditors.AddIfNotExist(newHotKey.UniqueID);
        }

      

        /// <summary>
        /// Handle all dropdown hotkey processings
        /// </summary>
        private void DoSavedOrders(StoredOrderDropdownActions action, string ID)
        {
            // Each dropdown action maps to one case. Drop and Send rewrite the stored order's JSON
            // text, parse it back into the record and then paste it into the ticket, while Default
            // pastes it unchanged.
            switch (action)
            {
                case StoredOrderDropdownActions.New: // Just save a new hotkey from current settings
                    SaveSavedOrder(null, null, false);
                    break;
                case StoredOrderDropdownActions.Drop: // Modify all the hotkey items in the ITS description to drop instead of send
                    var chghktmp = MTSettings.Hotkeys.GetItem(ID);
                    if (chghktmp != null)
                    {
                        // The replacements match the exact text of the JSON's ToString output,
                        // with one space after the colon and the value as a quoted string. A
                        // property written as a bare boolean such as "Send": true is not matched.
                        // Every listed Send mode becomes "false", and "Drop" turns "true".
                        var js = chghktmp.JSON.ToString();
                        js = js.Replace(@"""Send"": ""true""", @"""Send"": ""false""");
                        js = js.Replace(@"""Send"": ""CancelThenSend""", @"""Send"": ""false""");
                        js = js.ReplaceAll(@"""Send"": ""CancelBuysThenSend""", @"""Send"": ""false""");
                        js = js.ReplaceAll(@"""Send"": ""CancelSellsThenSend""", @"""Send"": ""false""");
                        js = js.Replace(@"""Send"": ""CancelStopsThenSend""", @"""Send"": ""false""");
                        js = js.ReplaceAll(@"""Send"": ""CancelBuyStopsThenSend""", @"""Send"": ""false""");
                        js = js.ReplaceAll(@"""Send"": ""CancelSellStopsThenSend""", @"""Send"": ""false""");
                        js = js.Replace(@"""Drop"": ""false""", @"""Drop"": ""true""");
                        // The rewritten JSON is assigned back to the record that GetItem returned
                        // before it is pasted.
                        chghktmp.JSON = JSONUtil.JObjectParse(js);
                        if (chghktmp != null)
                            JSONPaste(chghktmp.JSON.ToString(), false, true, chghktmp.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Send: // Modify all the hotkey items in the ITS description to send
                    var chgtmp = MTSettings.Hotkeys.GetItem(ID);
                    if (chgtmp != null)
                    {
                        // This mirrors the Drop case: every listed Send mode, including "false",
                        // becomes "true", and "Drop" turns "false".
                        var js = chgtmp.JSON.ToString();
                        js = js.Replace(@"""Send"": ""false""", @"""Send"": ""true""");
                        js = js.Replace(@"""Send"": ""CancelThenSend""", @"""Send"": ""true""");
                        js = js.ReplaceAll(@"""Send"": ""CancelBuysThenSend""", @"""Send"": ""true""");
                        js = js.ReplaceAll(@"""Send"": ""CancelSellsThenSend""", @"""Send"": ""true""");
                        js = js.ReplaceAll(@"""Send"": ""CancelStopsThenSend""", @"""Send"": ""true""");
                        js = js.ReplaceAll(@"""Send"": ""CancelBuyStopsThenSend""", @"""Send"": ""true""");
                        js = js.ReplaceAll(@"""Send"": ""CancelSellStopsThenSend""", @"""Send"": ""true""");
                        js = js.Replace(@"""Drop"": ""true""", @"""Drop"": ""false""");
                        chgtmp.JSON = JSONUtil.JObjectParse(js);
                        if (chgtmp != null)
                            JSONPaste(chgtmp.JSON.ToString(), false, true, chgtmp.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Save: // Save the current ticket over the saved order
                    SaveSavedOrder(ID, null, false);
                    break;
                case StoredOrderDropdownActions.Default: // Paste the saved order as it is
                    var deftmp = MTSettings.Hotkeys.GetItem(ID);
                    if (deftmp != null)
                        JSONPaste(deftmp.JSON.ToString(), false, true, deftmp.UniqueID);
                    break;
                case StoredOrderDropdownActions.Delete: // Delete the saved order after confirmation
                    var deltmp = MTSettings.Hotkeys.GetItem(ID);
                    if (deltmp != null)
                    {
                        // Only OK removes the saved order. Cancel or closing the dialog leaves it
                        // in place.
                        DialogResult answer = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Delete Saved Order", "Delete Saved Order named \"" + deltmp.ShortDesc + "\"?", "", null, null, null, null, null,
                            PRIRONOR.TaskDialog.eTaskDialogButtons.OKCancel, PRIRONOR.TaskDialog.eSysIcons.Warning, PRIRONOR.TaskDialog.eSysIcons.Question, 1, null, false);
                        if (answer == DialogResult.OK)
                        {
                            MTSettings.Hotkeys.Remove(ID);
                        }
                    }
                    break;
                case StoredOrderDropdownActions.Edit: // Edit a particular hotkey item
                    SaveSavedOrder(ID, null, true);
                    break;
            }

        }

        private void ribBtSavedOrders_Click(object sender, EventArgs e)
        {
            // The dropdown result is ignored, and only the chosen action and stored order ID are
            // passed on.
            StoredOrderDropdown.ShowStoredOrders(this, (dltResult, actions, storedOrderID) =>
            {
                DoSavedOrders(actions, storedOrderID);

            }, StoredOrderDropdownActions.Base, default(Point), ToolStripDropDownDirection.BelowRight
            );
        }

        private void ribCBShowOpenOrders_CheckedChanged(object sender, EventArgs e)
        {
            // The flag works as a reentrancy guard. It is cleared while ShowOpenOrders is set, so
            // if that setter changes the checkbox and raises this event again, the nested call
            // does nothing. While code elsewhere holds it false, checkbox changes are ignored.
            if (Do_ribCBShowOpenedOrdersChecked)
            {
                Do_ribCBShowOpenedOrdersChecked = false;
                ShowOpenOrders = ribCBShowOpenOrders.Checked;
                Do_ribCBShowOpenedOrdersChecked = true;
            }
        }

        /// <summary>
        /// Toggles a 200 ms timer that traces the focused control's type and name on each tick. A
        /// second click stops and disposes it. The timer is created in the components container, so
        /// it is also disposed along with that container.
        /// </summary>
        private void ribBtTEST_Click(object sender, EventArgs e)
        {
            if (TESTtimer == null)
            {
                TESTtimer = new System.Windows.Forms.Timer(components);
                TESTtimer.Interval = 200;
                TESTtimer.Tick += (object source, EventArgs args) => {
                    Trace.WriteLine("*** FOCUS = " + ActiveControl?.GetType()?.FullName + " " + ActiveControl?.Name + " "); };
                TESTtimer.Enabled = true;
            }
            else
            {
                TESTtimer.Stop();
                TESTtimer.Dispose();
                TESTtimer = null;
            }
        }
        /// <summary>
        /// Paints an LULD band over grid cell R, with a vertical gradient and the centered text
        /// "LULD" plus the price. Bid selects the scheme's low-band colors and any other value the
        /// high-band colors. Back and Fore are only used by the solid-fill branch.
        /// </summary>
        void DrawLULD(Color Back, Color Fore, bool Bid, Graphics G, Rectangle R, Double Price)
        {
            // The gradient rectangle starts 3 pixels above the cell and is 3 taller, while only R
            // is filled. For R at Y=50 with height 20, the gradient spans Y=47 to 70, so the fill
            // shows its lower part.
            Rectangle rHeader = R;
            rHeader.Y -= 3;
            rHeader.Height = R.Height + 3;
            // LULDFont caches a bold copy of the grid font and is rebuilt, with the old one
            // disposed, when the grid font size changes. Only the size is compared, so a change of
            // family alone keeps the cached font.
            if (LULDFont == null || LULDFont.Size != Grid.Font.Size)
            {
                if (LULDFont != null) LULDFont.Dispose();
                LULDFont = new Font(Grid.Font, FontStyle.Bold);
            }
            // The Graphics object belongs to the grid's painting, so its smoothing mode is saved
            // here and restored at the end.
            SmoothingMode OldAntiAlias = G.SmoothingMode;
            G.SmoothingMode = MTSettings.DoAntialiasing;
            const bool POINTGRADIANT = false;
            if (!POINTGRADIANT)
            {
                // From2 and To2 are shades made with Fade from the scheme's back color, and To is
                // the scheme's fore color, which also colors the text.
                Color From = Bid ? Grid.CurrentColorScheme.LULDLowBack : Grid.CurrentColorScheme.LULDHighBack;
                Color To2 = From.Fade(Color.White, .20);
                Color From2 = From.Fade(Color.Black, .50);
                Color To = Bid ? Grid.CurrentColorScheme.LULDLowFore : Grid.CurrentColorScheme.LULDHighFore;
                Color TextColor = To;

                using (LinearGradientBrush br = new LinearGradientBrush(rHeader, To, From2, LinearGradientMode.Vertical))
                {
                    using (Pen p = new Pen(To, 2))
                    {
                        using (Pen pf = new Pen(Color.Black, 1))
                        {
                            using (SolidBrush sbf = new SolidBrush(TextColor))
                            {
                                // The blend overrides the two colors given to the brush
                                // constructor. It runs from To at the top, through To2 at one
                                // third, to From2 at the bottom.
                                ColorBlend cb = new ColorBlend();
                                cb.Positions = new float[] { 0f, 1f / 3f, 1f };
                                cb.Colors = new Color[] { To, To2, From2 };
                                br.InterpolationColors = cb;
                                G.FillRectangle(br, R);

                                // The price uses the window's PriceFormat and the application
                                // culture.
                                string text = $"LULD {Price.ToString(PriceFormat, MiscUtil.AppCulture)}";
                                // The centering offset comes from the text's size in Grid.Font.
                                // For example, a 100-pixel-wide cell with 60-pixel text puts the
                                // text 20 pixels from the left edge.
                                SizeF sz = text.Measure(G, Grid.Font);
                                G.DrawString(text, LULDFont, sbf, R.Left + (R.Width - sz.Width) / 2, R.Top + (R.Height - sz.Height) / 2);
                            }
                        }
                    }
                }
            }
            else
            {
                Color TextColor = Fore;
                using (SolidBrush sb = new SolidBrush(Back))
                {
                    using (Pen p = new Pen(Fore, 2))
                    {
                        using (Pen pf = new Pen(Color.Black, 1))
                        {
                            using (SolidBrush sbf = new SolidBrush(TextColor))
                            {
                                G.FillRectangle(sb, R);
                                string text = $"LULD {Price.ToString(PriceFormat, MiscUtil.AppCulture)}";
                                SizeF sz = text.Measure(G, Grid.Font);
                                G.DrawString(text, LULDFont, sbf, R.Left + (R.Width - sz.Width) / 2, R.Top + (R.Height - sz.Height) / 2);
                            }
                        }
                    }
                }
            }
            // The smoothing mode saved at the start is restored here.
            G.SmoothingMode = OldAntiAlias;
        }
    }
}
