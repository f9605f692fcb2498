/*
 * Builds and maintains the application menu of a C1 ribbon, and turns its clicks into application
 * actions such as saving and loading layouts, export and import, data clearing, help, restart and
 * exit. The constructor and every drop-down of the menu call CreateAppMenu, which is guarded by
 * the Created flag so the left and bottom panes are filled only once until Dispose clears them.
 * The right pane and the Load/Save split buttons are refilled from the recent-layout settings each
 * time they open. All plain buttons share one click handler that dispatches on the item's Name. A
 * change of the ribbon's visual style triggers Dispose, so the next drop-down rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;
using System.IO;
using System.Diagnostics;
using PRIRONOR.HelpProvider;
using System.Media;
using PRIRONOR.Shared;
using System.Drawing.Imaging;
using PRIRONOR.RegWin;
using PRIRONOR.TaskDialog;

namespace PRIRONOR
{
    internal class RibbonAppMenuHandler
    {
        /// <summary>
        /// True while the menu items built by CreateAppMenu exist; Dispose resets it so the next
        /// drop-down builds them again.
        /// </summary>
        private bool Created = false;
        private RibbonApplicationMenu _appMenu = null;
        /// <summary>
        /// Tracks whether Parent_VisualStyleChanged is attached to the parent ribbon, so repeated
        /// right-pane rebuilds attach it only once and Dispose can detach it.
        /// </summary>
        private bool StyleSubscribed = false;

        /// <summary>
        /// Throws ArgumentNullException for a null menu; otherwise hooks the drop-down event before
        /// building the items, so a later Dispose is undone when the menu next opens.
        /// </summary>
        public RibbonAppMenuHandler(RibbonApplicationMenu appMenu)
        {
            if (appMenu == null)
            {
                throw new ArgumentNullException("appMenu");
            }
            this._appMenu = appMenu;
            _appMenu.DropDown += new EventHandler(_appMenu_DropDown);
            CreateAppMenu();
        }

        /// <summary>
        /// Runs on every opening of the menu: CreateAppMenu only rebuilds after a Dispose, but the
        /// right pane is always refilled so it reflects the current recent-layout list, using list
        /// items that carry pin and delete buttons.
        /// </summary>
        private void _appMenu_DropDown(object sender, EventArgs e)
        {
            CreateAppMenu();
            CreateRecentLayoutList(_appMenu.RightPaneItems, true, "Recent Layouts", RecentLayout_Click, "RIGHTPane:");
        }

        /// <summary>
        /// Does nothing unless the items were built; it disposes the items of all three panes and
        /// detaches the style handler, and the finally block clears Created even when disposal
        /// throws, so the next drop-down rebuilds the menu. Errors are only recorded through
        /// MTError and are not shown to the user.
        /// </summary>
        public void Dispose()
        {
            if (Created && _appMenu != null)
            {
                try
                {
                    _appMenu.LeftPaneItems.ClearAndDisposeItems();
                    _appMenu.RightPaneItems.ClearAndDisposeItems();
                    _appMenu.BottomPaneItems.ClearAndDisposeItems();
                    // Only a C1Ribbon parent was ever given the style handler, so only then is
                    // there something to detach.
                    if (_appMenu != null && _appMenu.Parent is C1Ribbon)
                    {
                        C1Ribbon rb = _appMenu.Parent as C1Ribbon;
                        rb.VisualStyleChanged -= Parent_VisualStyleChanged;
                        StyleSubscribed = false;
                    }
                }
                catch (Exception exError)
                {
                    MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, exError);
                    MTError.AddError(er);
                }
                finally
                {
                    Created = false;
                }
            }
        }

        /// <summary>
        /// Returns at once if the items already exist. The Name given to each button is the key
        /// that AppMenuButton_Click and Recents_DropDown switch on, so renaming an item without
        /// changing those switches leaves its click with no effect.
        /// </summary>
        public void CreateAppMenu()
        {
            if (Created)
                return;
            _appMenu.LeftPaneItems.BeginUpdate();
            try
            {
                // Set before any item is added, so a nested call made while the panes are being
                // filled returns at once.
                Created = true;
                RibbonButton rb = null;
                RibbonSplitButton rsb = null;
                RibbonMenu menu = null;
                string AppName = "ChartPattern Trader";

                _appMenu.DropDownWidth = 400;

                //Layout Library -----------------------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("LAYOUTLIB", English: "Layout Library ..."));
                // Each item is labelled through MTTranslate with an English fallback; only the
                // Name is fixed.
                rb.Name = "LayoutLibrary";
                rb.Click += AppMenuButton_Click;
                _appMenu.LeftPaneItems.Add(rb);

                //Load Layout -----------------------------
                rsb = new RibbonSplitButton();
                // Clicking the main part opens a file dialog; its drop-down holds recent layouts
                // that load without a dialog. The list is filled now and refilled by
                // Recents_DropDown each time it opens.
                rsb.Name = "LoadLayout";
                rsb.Text = MTTranslate.Main.GetMiscString("LOADLAYOUT", English: "Load Layout");
                rsb.Click += AppMenuButton_Click;
                rsb.DropDown += Recents_DropDown;
                _appMenu.LeftPaneItems.Add(rsb);
                // The Load and Save lists use different name prefixes, so the same recent entry
                // with NodeID 7 is named "RLOAD:7" here and "RSAVE:7" under Save Layout.
                CreateRecentLayoutList(rsb.Items, false, rsb.Text, RecentLayoutLoad_Click, "RLOAD:");

                //Save Layout -----------------------------
                rsb = new RibbonSplitButton();
                // Choosing a recent entry here overwrites that file directly through
                // RecentLayoutSave_Click, with no dialog.
                rsb.Name = "SaveLayout";
                rsb.Text = MTTranslate.Main.GetMiscString("SAVELAYOUT", English: "Save Layout");
                rsb.Click += AppMenuButton_Click;
                rsb.DropDown += Recents_DropDown;
                _appMenu.LeftPaneItems.Add(rsb);
                CreateRecentLayoutList(rsb.Items, false, rsb.Text, RecentLayoutSave_Click, "RSAVE:");

                //------------------------------------------------------------------------
                _appMenu.LeftPaneItems.Add(new RibbonSeparator());
                //------------------------------------------------------------------------

                //Export/Backup  -----------------------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("EXPORTBACKUP", English: "Export/Backup"));
                rb.Name = "Export";
                rb.Click += AppMenuButton_Click;
                _appMenu.LeftPaneItems.Add(rb);

                //Import/Restore  -----------------------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("IMPORTRESTORE", English: "Import/Restore"));
                rb.Name = "Import";
                rb.Click += AppMenuButton_Click;
                _appMenu.LeftPaneItems.Add(rb);

                //------------------------------------------------------------------------
                _appMenu.LeftPaneItems.Add(new RibbonSeparator());
                //------------------------------------------------------------------------

                //Clear All Data Menu ------------------------- 
                menu = new RibbonMenu();
                // Left empty here; ClearAll_DropDown fills it the first time it opens.
                menu.Name = "ClearAllData";
                menu.Text = MTTranslate.Main.GetMiscString("CLEARALLDATA", English: "Clear All Data");
                menu.DropDown += ClearAll_DropDown;
                _appMenu.LeftPaneItems.Add(menu);

                //------------------------------------------------------------------------
                _appMenu.LeftPaneItems.Add(new RibbonSeparator());
                //------------------------------------------------------------------------

                //Login/Feedback Split -----------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("APPLOGIN", English: "App Login"));
                // The description shows the account user name as it is when the menu is built, and
                // it is not refreshed until the menu is rebuilt after Dispose.
                rb.Name = "App_Login";
                rb.Description = MTSettings.AppAccount.Username;
                rb.Click += AppMenuButton_Click;
                rb.CanBeAddedToQat = false;
                _appMenu.LeftPaneItems.Add(rb);

                //Settings -------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("SETTINGS", English: "Settings"));
                rb.Name = "Settings";
                // The large gear image is shrunk by one pixel in each dimension, e.g. a 32 x 32
                // resource becomes 31 x 31.
                rb.LargeImage = Properties.Resources.gearLarge.Resize(Properties.Resources.gearLarge.Width - 1, Properties.Resources.gearLarge.Height - 1);
                rb.SmallImage = new Bitmap(Properties.Resources.GearSmall16);
                rb.Click += AppMenuButton_Click;
                _appMenu.LeftPaneItems.Add(rb);

                //------------------------------------------------------------------------
                _appMenu.LeftPaneItems.Add(new RibbonSeparator());
                //------------------------------------------------------------------------

                //Help -------------
                rsb = new RibbonSplitButton();
                // The split button's own click opens program help, and its items are added first,
                // so the whole group goes into the left pane last.
                rsb.Name = "Help";
                rsb.Text = MTTranslate.Main.GetMiscString("HELP", English: "Help");
                rsb.LargeImage = Properties.Resources.Help32;
                rsb.Click += AppMenuButton_Click;

                //Help  --> Program Help
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("VIEWPROGHELP", English: "View Program Help"));
                rb.Name = "Help_Help";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("VIEWPROGHELPDESC", English: "Get help using {0}"), AppName);
                rb.Click += AppMenuButton_Click;
                rsb.Items.Add(rb);

                //BUILDER Mode
                if (MTSettings.IsCoreDeveloper || HelpSystem.Current.BuilderEnabled)
                {
                    rb = new RibbonButton($"Help BUILDER Mode");
                    rb.Name = "Help_BuilderMode";
                    rb.Description = $"Help Builder mode";
                    rb.Click += AppMenuButton_Click;
                    if (HelpSystem.Current.BuilderEnabled)
                        rb.SmallImage = new Bitmap(Properties.Resources.CheckGreen2);
                    rsb.Items.Add(rb);
                }

                //Help --> Support Forums
                string forumUri = null;
                if(!string.IsNullOrWhiteSpace(forumUri))
                {
                    rb = new RibbonButton(MTTranslate.Main.GetMiscString("SUPPORTFORUMS", English: "Support Forums"));
                    rb.Name = "Help_Forums";
                    rb.Description = string.Format(MTTranslate.Main.GetMiscString("GOTOFORUMS", English: "Go to the Community Forums for {0}"), AppName);
                    rb.Click += AppMenuButton_Click;
                    rsb.Items.Add(rb);
                }

                //Help --> Check for Updates
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("CHECKFORUPDATES", English: "Check for Updates"));
                rb.Name = "Help_CheckUpdates";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("CHECKFORUPDATESDESC", English: "Check online for available {0} updates"), AppName);
                rb.Click += AppMenuButton_Click;
                rsb.Items.Add(rb);

                //Help --> Email Support
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("EMAILSUPPORT", English: "Email to Support"));
                rb.Name = "Help_EmailSupport";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("EMAILSUPPORTDESC", English: "Email {0} Support team"), AppName);
                rb.Click += AppMenuButton_Click;
                rsb.Items.Add(rb);

                //Help --> Send Support Log
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("SENDLOGSSETTINGS", English: "Send Log/Settings to Support"));
                rb.Name = "Help_SendLog";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("SENDLOGSSETTINGSDESC", English: "Send exported settings + Log file to {0} support"), AppName);
                rb.Click += AppMenuButton_Click;
                rsb.Items.Add(rb);

                //Help --> Tip of the Day
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("TIPOFTHEDAY", English: "Tip of the Day"));
                rb.Name = "Help_TipOfTheDay";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("TIPOFTHEDAYDESC", English: "Show the {0} Tip of the Day"), AppName);
                rb.Click += AppMenuButton_Click;
                rsb.Items.Add(rb);

                // Help --> About
                rb = new RibbonButton(string.Format(MTTranslate.Main.GetMiscString("ABOUTAPP", English: "About {0}"), AppName));
                rb.Name = "Help_About";
                rb.Description = string.Format(MTTranslate.Main.GetMiscString("ABOUTAPPDESC", English: "Information about {0}"), AppName);
                rb.LargeImage = Properties.Resources.Info;
                rb.Click += AppMenuButton_Click;
                rb.CanBeAddedToQat = false;
                rsb.Items.Add(rb);

                // Added only after all of its sub-items, so the Help group ends up at the bottom
                // of the left pane.
                _appMenu.LeftPaneItems.Add(rsb); //Add Help last

                //Bottom Pane -----------------
                //Restart -------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("RESTART", English: "Restart"));
                // Restart and Exit sit in the bottom pane and are among the few commands still
                // allowed while a layout reload is running.
                rb.Name = "Restart";
                rb.SmallImage = new Bitmap(Properties.Resources.RefreshBlue);
                rb.Click += AppMenuButton_Click;
                _appMenu.BottomPaneItems.Add(rb);

                //Exit -------------
                rb = new RibbonButton(MTTranslate.Main.GetMiscString("EXIT", English: "Exit"));
                rb.Name = "Exit";
                rb.SmallImage = new Bitmap(Properties.Resources.CloseSmall);
                rb.Click += AppMenuButton_Click;
                _appMenu.BottomPaneItems.Add(rb);
            }
            finally
            {
                _appMenu.LeftPaneItems.EndUpdate();
            }
        }

        /// <summary>
        /// Fills the Clear All Data menu only when it is empty, so the options are read from
        /// settings once per menu build; Dispose empties the menu, and the next build reads them
        /// again.
        /// </summary>
        private void ClearAll_DropDown(object sender, EventArgs e)
        {
            if (sender is RibbonDropDownBase)
            {
                var parentItem = sender as RibbonDropDownBase;
                RibbonItemCollection pi = parentItem.Items;
                if (pi.Count == 0)
                    CreateClearDataMenu(pi, ClearAllData_Click, MTTranslate.Main.GetMiscString("CLEARDATALLSYMBOLS", English: "Clear Data on ALL symbols"));
            }
        }

        /// <summary>
        /// Refreshes a Load or Save split button's recent list each time it opens, with a header
        /// that differs from the one used at build time. Any other sender name is ignored.
        /// </summary>
        private void Recents_DropDown(object sender, EventArgs e)
        {
            if (sender is RibbonSplitButton)
            {
                RibbonSplitButton rsb = sender as RibbonSplitButton;
                switch (rsb.Name)
                {
                    case "SaveLayout":
                        CreateRecentLayoutList(rsb.Items, false, MTTranslate.Main.GetMiscString("SAVELAYOUTAS", English: "Save Layout As ..."), RecentLayoutSave_Click, "RSAVE:");
                        break;
                    case "LoadLayout":
                        CreateRecentLayoutList(rsb.Items, false, MTTranslate.Main.GetMiscString("LOAD_RECENTLAYOUTS", English: "Load: Recent Layouts"), RecentLayoutLoad_Click, "RLOAD:");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds one recent-layout list in the given panel. The ribbon's parent window, when it
        /// is an MTContentWindow, has its quick access toolbar updates paused while the items are
        /// replaced and then reloads them, since clearing the panel disposes items the toolbar may
        /// refer to. With allowListItems each entry becomes a list item with a name label, a pin
        /// toggle and a delete button; without it each entry is a plain button. Each item's Tag
        /// holds its RecentFileItem, which every click handler reads back.
        /// </summary>
        private void CreateRecentLayoutList(RibbonItemCollection panel, bool allowListItems, string panelHeader, EventHandler ClickEventHandler, string buttonNamePrefix = null)
        {
            MTContentWindow p = null;
            // Only a window found as the ribbon's own parent takes part in pausing the toolbar;
            // otherwise p stays null and the panel is rebuilt without pausing.
            if (this._appMenu.Parent is C1.Win.C1Ribbon.C1Ribbon)
                p = (this._appMenu.Parent as C1.Win.C1Ribbon.C1Ribbon).Parent as MTContentWindow;

            panel.BeginUpdate();
            bool PauseUpdate = false;
            try
            {
                string type = null;
                string qat = null;
                if (p != null)
                {
                    type = p.GetType().FullName;
                    qat = MTSettings.GetQATItems(type);
                    p.PauseQATUpdates(true);
                    // Remembered so the finally block resumes updates only when they were paused,
                    // even if the rebuild throws.
                    PauseUpdate = true;
                }
                panel.ClearAndDisposeItems();

                // Fixed text width for the entry labels; each label may grow to at most 187.
                int w = 182;
                List<RecentFileItem> li;
                if (allowListItems)
                {
                    // Only list-item panels are refilled on every opening, so this is where the
                    // style handler is attached, once, to let a style change force a full rebuild.
                    if (!StyleSubscribed && _appMenu != null && _appMenu.Parent is C1Ribbon)
                    {
                        C1Ribbon rb = _appMenu.Parent as C1Ribbon;
                        rb.VisualStyleChanged += Parent_VisualStyleChanged;
                        StyleSubscribed = true;
                    }
                    RibbonListItem li1 = new C1.Win.C1Ribbon.RibbonListItem(new RibbonLabel(panelHeader));
                    // The header row is a list item so it can share the list-item panel, and it is
                    // marked not selectable so it cannot be picked like a layout entry.
                    li1.AllowSelection = false;
                    panel.Add(li1);
                    panel.Add(new C1.Win.C1Ribbon.RibbonListItem(new RibbonSeparator()));
                }
                else
                {
                    RibbonLabel li1 = new RibbonLabel(panelHeader);
                    panel.Add(li1);
                    panel.Add(new RibbonSeparator());
                }

                // Entries appear in the order returned by the settings; when the list is empty the
                // panel holds only the header and separator.
                li = MTSettings.GetRecentFiles(MTSettings.RecentFileType.Layout);
                foreach (var item in li)
                {
                    if (allowListItems)
                    {
                        RibbonListItem l = new RibbonListItem();
                        l.Name = string.Format("{0}{1}", buttonNamePrefix, item.NodeID);
                        l.Tag = item;
                        l.ToolTip = item.FilePath;
                        RibbonLabel lbl = new RibbonLabel(item.Name);
                        lbl.MinTextWidth = w;
                        lbl.MaxTextWidth = w + 5;
                        l.Items.Add(lbl);
                        RibbonToggleButton tb = new RibbonToggleButton();
                        tb.AllowSelection = true;
                        // A pinned entry shows one of two pinned images chosen by
                        // ShouldBrightenImage, and an unpinned entry shows the unpinned image. The
                        // choice is made when the item is built, which is why a style change leads
                        // to a rebuild.
                        tb.SmallImage = item.Pinned ? (MTRibbonForm.ShouldBrightenImage ? new Bitmap(Properties.Resources.pin16x16) : new Bitmap(Properties.Resources.pinned2)) : new Bitmap(Properties.Resources.unpinned);
                        tb.Pressed = item.Pinned;
                        tb.ToolTip = recentPinTooltip;
                        l.Items.Add(tb);
                        // Pin and delete buttons have their own handlers and find their entry
                        // through the parent list item's Tag, not through their own.
                        tb.Click += pinRecentLayout_Click;
                        RibbonButton btn = new RibbonButton();
                        btn.SmallImage = new Bitmap(Properties.Resources.DeleteSmall);
                        btn.AllowSelection = true;
                        btn.Click += delRecentLayout_Click;
                        btn.ToolTip = recentDelTooltip;
                        l.Items.Add(btn);
                        // The handler sits on the whole list item, so a click anywhere on the row
                        // outside the pin and delete buttons opens the layout.
                        l.Click += ClickEventHandler;
                        panel.Add(l);
                    }
                    else
                    {
                        RibbonButton b = new RibbonButton();
                        b.Name = string.Format("{0}{1}", buttonNamePrefix, item.NodeID);
                        b.Tag = item;
                        b.Text = item.Name;
                        b.ToolTip = item.FilePath;
                        b.Click += ClickEventHandler;
                        panel.Add(b);
                    }
                }
            }
            finally
            {
                // EndUpdate and resuming the toolbar run even if reading the recent files fails.
                // Toolbar settings are reloaded with true after the rebuild.
                panel.EndUpdate();
                if (PauseUpdate)
                {
                    p.PauseQATUpdates(false);
                    p.LoadQATSettings(true);
                }
            }
        }

        /// <summary>
        /// Public and static, so other ribbons can build the same clear-data choices. It replaces
        /// the panel's items with an optional header, then one button per intraday clear option,
        /// whose key goes into the button's Tag and Name, e.g. key 2 gives Name "Clear2". An option
        /// whose text is "---" becomes a separator instead of a button. Any failure is shown to the
        /// user, and EndUpdate still runs.
        /// </summary>
        public static void CreateClearDataMenu(RibbonItemCollection panel, EventHandler ClickEventHandler, string HeaderText, bool defaultAll = false, C1Ribbon Ribbon = null)
        {
            panel.BeginUpdate();
            try
            {
                panel.ClearAndDisposeItems();
                // A null or blank header adds neither a label nor its separator.
                if (!string.IsNullOrWhiteSpace(HeaderText))
                {
                    panel.Add(new RibbonLabel(HeaderText));
                    panel.Add(new RibbonSeparator());
                }
                // One variable is reused for each new button; every pass of the loop assigns a
                // fresh RibbonButton to it before use.
                RibbonButton li1 = null;
                var op = MTSettings.ClearDataIntradayOptions;
                foreach (var item in op)
                {
                    if (item.Value == "---")
                    {
                        panel.Add(new RibbonSeparator());
                        continue;
                    }
                    li1 = new RibbonButton();
                    li1.Tag = item.Key;
                    li1.Text = item.Value;
                    li1.Name = string.Format("Clear{0}", item.Key);
                    // The buttons may not be added to the quick access toolbar, and they are not
                    // selectable when placed inside list items.
                    li1.SelectableInListItem = false;
                    li1.CanBeAddedToQat = false;
                    // With defaultAll and a ribbon to take the font from, the key 0 option is
                    // drawn in bold in the ribbon's font family and size. Without a ribbon no
                    // option is bolded.
                    if (item.Key == 0 & defaultAll && Ribbon != null)
                    {
                        li1.Font = new Font(Ribbon.Font.FontFamily, Ribbon.Font.Size, FontStyle.Bold);
                    }
                    li1.Click += ClickEventHandler;
                    panel.Add(li1);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
            finally
            {
                panel.EndUpdate();
            }
        }


        /// <summary>
        /// Reads the option key back from the clicked item's Tag, accepting either a number or a
        /// numeric string, e.g. "3" becomes 3. Any other Tag, an unparsable string or a sender that
        /// is not a RibbonItem leaves data untouched. Errors from clearing are shown to the user.
        /// </summary>
        private void ClearAllData_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem ri = sender as RibbonItem;
                if (ri == null) return;
                int abc = 0;
                if (ri.Tag is string)
                {
                    if (!int.TryParse((string)ri.Tag, out abc))
                        return;
                }
                else if (ri.Tag is int)
                {
                    abc = (int)ri.Tag;
                }
                else
                    return;
                MTSettings.ClearAllData(abc);
            }
            catch (Exception exError)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, exError);
            }
        }


        /// <summary>
        /// A new visual style forces a teardown; the next drop-down rebuilds every item, so
        /// style-dependent images are chosen again.
        /// </summary>
        private void Parent_VisualStyleChanged(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Dispatches every plain menu button by its Name. While a layout reload is in progress,
        /// all commands except Restart, Exit, forum, email support and program help are refused
        /// with a beep, so layout and data commands cannot start mid-reload.
        /// </summary>
        private void AppMenuButton_Click(object sender, EventArgs e)
        {
            string btn = (sender as RibbonItem).Name;
            if (MTLogging.Level(10))
                Trace.WriteLine("AppMenuButton_Click - Sender: " + btn);
            switch (btn)
            {
                // These names fall through to the shared break and so skip the reload check.
                case "Restart":
                case "Exit":

                case "Help_Forums":
                case "Help_EmailSupport":
                case "Help":
                case "Help_Help":
                    break;
                default:
                    if (MTSettings.CurrentApp.InLayoutReload)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine("AppMenuButton_Click - Sender: " + btn + " ABORTED. InLayoutReload");
                        SystemSounds.Beep.Play();
                        return;
                    }
                    break;
            }
            switch (btn)
            {
                case "LayoutLibrary":
                    LayoutLibrarySelector.Show(_appMenu.Ribbon.Parent as Form, Control.MousePosition);
                    break;
                case "SaveLayout":
                    SaveLayout();
                    break;
                case "LoadLayout":
                    LoadLayout();
                    break;
                case "Export":
                    MTSettings.ShowExport();
                    break;
                case "Import":
                    MTSettings.ShowImport(null);
                    break;
                // Print names are accepted but do nothing.
                case "Print":
                case "Print_Print":
                case "Print_PrintSetup":
                case "Print_PrintPreview":
                    break;

                case "App_Login":
                    MTSettings.CurrentApp.AddAction(ActionCommand.LoginToCloud, null);
                    break;
                case "Settings":
                    MTSettings.ShowSettingsWindow();
                    break;

                case "Help":
                case "Help_Help":
                    HelpSystem.Current.ProcessRequestClient(null);
                    break;
                case "Help_BuilderMode":
                    // The same condition that decides whether the item is shown is checked again
                    // before toggling the mode, then the check image is set or removed to match
                    // the new state.
                    if (MTSettings.IsCoreDeveloper || HelpSystem.Current.BuilderEnabled)
                    {
                        HelpSystem.Current.BuilderEnabled = !HelpSystem.Current.BuilderEnabled;
                        if (sender is RibbonButton)
                        {
                            if (HelpSystem.Current.BuilderEnabled)
                                (sender as RibbonButton).SmallImage = new Bitmap(Properties.Resources.CheckGreen2);
                            else
                                (sender as RibbonButton).SmallImage = null;
                        }
                    }
                    break;
                case "Help_Forums":
                    MTSettings.OpenExternal(null);
                    break;
                case "Help_EmailSupport":
                    try
                    {
                        // Builds a mailto link to the support address, with a fixed subject and a
                        // body holding a separator line followed by the system information,
                        // URL-encoded. Any failure, including opening the mail client, is shown to
                        // the user at medium severity.
                        string mailto = string.Format("mailto:{0}?subject={1}%20Support%20Request&body={2}", MTSettings.SupportEmail, "ChartPattern Trader", UrlHelper.UrlPathEncode(String.Format("{0}{1}{2}", "\r\n\r\n---------------------------------------\r\n", MTSettings.GetSystemInfo(), ""), false));
                        MTSettings.OpenExternal(mailto);
                    }
                    catch (Exception exError)
                    {
                        MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, exError);
                        MTError.AddError(er);
                    }
                    break;
                case "Help_SendLog":
                    // The send-log window is created on its own thread through MTManagedWindow
                    // rather than on the menu's thread.
                    MTManagedWindow.CreateInThread(typeof(SendExportFile), null, false, true, null);
                    break;
                case "Help_CheckUpdates":
                    // Places the update check one third of the way into the owner form, then pulls
                    // it back so a 450-pixel square stays within the screen's working area.
                    // Example: a form at X 1600 that is 900 wide gives X 1900; with a working-area
                    // right edge of 1920, 1900 + 450 exceeds it, so X becomes 1470. Only the right
                    // and bottom edges are checked.
                    Form par = _appMenu.Ribbon.Parent as Form;
                    Point loc = par.Location;
                    loc.X += par.Width / 3;
                    loc.Y += par.Height / 3;
                    Screen s = Screen.FromControl(par);
                    if (loc.X + 450 > s.WorkingArea.Right)
                        loc.X = s.WorkingArea.Right - 450;
                    if (loc.Y + 450 > s.WorkingArea.Bottom)
                        loc.Y = s.WorkingArea.Bottom - 450;
                    MTSettings.CheckUpdates(loc);
                    break;
                case "Help_TipOfTheDay":
                    MTSettings.ShowTipOfTheDayWindow();
                    break;
                case "Help_About":
                    MTSettings.ShowAboutWindow();
                    break;

                case "Restart":
                    MTSettings.CurrentApp.AppRestart("RibbonAppMenu.Restart");
                    break;
                case "Exit":
                    MTSettings.CurrentApp.AppShutdown("RibbonAppMenu.Exit");
                    break;
            }
        }

        /// <summary>
        /// Asks for a target file and saves the current layout to it. Only the first dialog of the
        /// session starts in the user save folder; after any confirmed dialog the initial folder is
        /// left unset. Other windows are disabled through AllWindowsEnable while the dialog is
        /// open, and re-enabled in finally even if ShowDialog throws. On OK the path is added to
        /// the recent layouts.
        /// </summary>
        private void SaveLayout()
        {
            using (SaveFileDialog SaveDialog = new SaveFileDialog())
            {
                SaveDialog.DefaultExt = "layout";
                SaveDialog.Filter = String.Format("Layout Files (*.{0})|*.{0}|All files (*.*)|*.*", "layout");
                SaveDialog.AddExtension = true;
                SaveDialog.FilterIndex = 1;
                SaveDialog.RestoreDirectory = false;
                SaveDialog.OverwritePrompt = true;
                if (MTSettings.FileDlgFirstTime)
                {
                    SaveDialog.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult DialogResult = DialogResult.Cancel;
                long winId = 0;
                // When the ribbon's form is not an MTManagedWindow, the id passed to
                // AllWindowsEnable stays 0.
                var win = _appMenu.Ribbon.FindForm() as MTManagedWindow;
                if (win != null)
                    winId = win.WinID;
                MTManagedWindow.RegWinManager.AllWindowsEnable(winId, false, false);
                try
                {
                    DialogResult = SaveDialog.ShowDialog();
                }
                finally
                {
                    MTManagedWindow.RegWinManager.AllWindowsEnable(winId, true);
                }
                if (DialogResult == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false;
                    SaveLayout(SaveDialog.FileName);
                    MTSettings.RecentFileAdd(MTSettings.RecentFileType.Layout, SaveDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Saves directly to the given path. It beeps and returns while a layout reload runs, and
        /// any error is only logged with the file name and message, so callers never see an
        /// exception.
        /// </summary>
        private void SaveLayout(string FileName)
        {
            try
            {
                if (MTSettings.CurrentApp.InLayoutReload)
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("SaveLayout ABORTED. InLayoutReload (" + FileName + ")");
                    SystemSounds.Beep.Play();
                    return;
                }
                MTSettings.CurrentApp.SaveLayout(FileName);
            }
            catch (Exception ex)
            {
                MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log,
                    string.Format(MTTranslate.Main.GetMiscString("UNABLETOSAVELAYOUTS", English: "Unable to save the current layout to file \"{0}\".  An error occurred: {1}"), FileName, ex.Message), null, ex);
                MTError.AddError(er);
            }
        }

        /// <summary>
        /// Same dialog handling as SaveLayout, with an open dialog; the recent list is updated by
        /// _loadLayout after the load attempt rather than here.
        /// </summary>
        private void LoadLayout()
        {
            using (OpenFileDialog OpenDialog = new OpenFileDialog())
            {
                OpenDialog.AddExtension = true;
                OpenDialog.DefaultExt = "layout";
                OpenDialog.Filter = String.Format("Layout Files (*.{0})|*.{0}|All files (*.*)|*.*", "layout");
                OpenDialog.FilterIndex = 1;
                OpenDialog.RestoreDirectory = false;
                if (MTSettings.FileDlgFirstTime)
                {
                    OpenDialog.InitialDirectory = MTSettings.UserSavePath;
                }
                DialogResult DialogResult = DialogResult.Cancel;
                long winId = 0;
                var win = _appMenu.Ribbon.FindForm() as MTManagedWindow;
                if (win != null)
                    winId = win.WinID;
                MTManagedWindow.RegWinManager.AllWindowsEnable(winId, false, false);
                try
                {
                    DialogResult = OpenDialog.ShowDialog();
                }
                finally
                {
                    MTManagedWindow.RegWinManager.AllWindowsEnable(winId, true);
                }
                if (DialogResult == DialogResult.OK)
                {
                    MTSettings.FileDlgFirstTime = false;
                    LoadLayout(OpenDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Beeps instead of loading while a reload is already running. Otherwise the load is queued
        /// through MTDelayedAction with a delay of 20, labelled with the file name, so the menu
        /// click returns before the layout is replaced.
        /// </summary>
        private void LoadLayout(string FileName)
        {
            if (MTSettings.CurrentApp.InLayoutReload)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine("LoadLayout ABORTED. InLayoutReload (" + FileName + ")");
                SystemSounds.Beep.Play();
            }
            else
                MTDelayedAction.DelayedAction(20, () =>
                {
                    // Runs later, after the delay, so a reload flag set between the check above
                    // and this call is not checked again here.
                    _loadLayout(FileName);
                }, "RibbonAppMenuHandler.LoadLayout(" + FileName + ")");
        }

        //Load the layout from the file
        private bool _loadLayout(string FileName)
        {
            bool l = false;
            try
            {
                if (MTSettings.CurrentApp.LoadLayout(FileName))
                    l = true;
                else
                {
                    var res = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - {1}", "ChartPattern Trader", MTTranslate.Main.GetMiscString("UNABLETOLOADCAP", English: "Unable to load Layout")),
                        MTTranslate.Main.GetMiscString("LAYOUTCOULDNOTLOAD", English: "The specified layout could not be loaded"), string.Format(MTTranslate.Main.GetMiscString("UNABLETOLOADPROMPT", English: "Unable to load the layout from file: \"{0}\""), FileName), null, null, null, null, null,
                        eTaskDialogButtons.OKCancel, eSysIcons.Warning, eSysIcons.Information);
                }
            }
            catch (FileNotFoundException ex)
            {
                MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                    string.Format(MTTranslate.Main.GetMiscString("UNABLETOLOADNOTATLOCATION", English: "Unable to load the layout file \"{0}\".  The file is no longer at the specified location."), FileName), null, ex);
                MTError.AddError(er);
            }
            catch (Exception ex)
            {
                MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser,
                    string.Format(MTTranslate.Main.GetMiscString("UNABLETOLOADERROR", English: "Unable to load the layout file \"{0}\".  An error occurred: {1}"), FileName, ex.Message), null, ex);
                MTError.AddError(er);
            }
            if (l)
                MTSettings.RecentFileAdd(MTSettings.RecentFileType.Layout, FileName);
            else
                MTSettings.RecentFileDeleteByFilename(MTSettings.RecentFileType.Layout, FileName);
            return l;
        }

        /// <summary>
        /// Handler for right-pane entries; a sender whose Tag is not a RecentFileItem is ignored,
        /// otherwise the entry's path is loaded through the reload check and delay in LoadLayout.
        /// </summary>
        private void RecentLayout_Click(object sender, EventArgs e)
        {
            RecentFileItem li = (sender as RibbonItem).Tag as RecentFileItem;
            if (li == null)
                return;
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("RecentLayout_Click - Sender: {0}, {1}", sender, li.Name));
            LoadLayout(li.FilePath);
        }
        /// <summary>
        /// Overwrites the recent entry's file without a dialog, then marks the entry as just used.
        /// The last-used update happens even when SaveLayout returns early during a reload.
        /// </summary>
        private void RecentLayoutSave_Click(object sender, EventArgs e)
        {
            RecentFileItem li = (sender as RibbonItem).Tag as RecentFileItem;
            if (li == null)
                return;
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("RecentLayoutSave_Click - Sender: {0}, {1}", sender, li.Name));
            SaveLayout(li.FilePath);
            MTSettings.RecentFileUpdateLastUsed(MTSettings.RecentFileType.Layout, li.NodeID);
        }
        /// <summary>
        /// Handler for the Load Layout split button's entries; it behaves like RecentLayout_Click.
        /// </summary>
        private void RecentLayoutLoad_Click(object sender, EventArgs e)
        {
            RecentFileItem li = (sender as RibbonItem).Tag as RecentFileItem;
            if (li == null)
                return;
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("RecentLayoutLoad_Click - Sender: {0}, {1}", sender, li.Name));
            LoadLayout(li.FilePath);
        }
        /// <summary>
        /// Read each time an item is built, so the text follows the current translation.
        /// </summary>
        private static string recentPinTooltip
        {
            get
            {
                return MTTranslate.Main.GetMiscString("PINNINGLAYOUTDESC", English: "Pinning the layout makes it stay on top of the list");
            }
        }
        private static string recentDelTooltip
        {
            get
            {
                return MTTranslate.Main.GetMiscString("REMOVELAYOUTDESC", English: "Remove the layout from the Recent list (This does NOT delete the layout)");
            }
        }

        /// <summary>
        /// Called after the toggle has changed state, so Pressed is the new pin state. The image is
        /// switched to match, and the flag is written to the entry in the parent list item's Tag
        /// and saved to settings under its NodeID. Senders that are not toggle buttons, or whose
        /// parent has no RecentFileItem, are ignored.
        /// </summary>
        private void pinRecentLayout_Click(object sender, EventArgs e)
        {
            RibbonToggleButton button = sender as RibbonToggleButton;
            if (button == null)
                return;
            RecentFileItem li = ((button.Parent as RibbonItem).Tag as RecentFileItem);
            if (li == null)
                return;
            Trace.WriteLine(string.Format("pinRecentLayout_Click - Sender: {0}, {1}", sender, li.Name));
            if (button.Pressed)
            {
                button.SmallImage = MTRibbonForm.ShouldBrightenImage ? new Bitmap(Properties.Resources.pin16x16) : new Bitmap(Properties.Resources.pinned2);
            }
            else
            {
                button.SmallImage = new Bitmap(Properties.Resources.unpinned);
            }
            li.Pinned = button.Pressed;
            (button.Parent as RibbonItem).Tag = li;
            MTSettings.RecentFilePin(MTSettings.RecentFileType.Layout, li.NodeID, li.Pinned);
        }

        /// <summary>
        /// Removes the entry from the saved recent layouts by NodeID and takes its row out of the
        /// right pane at once, without rebuilding the list. Only the right pane builds rows with
        /// delete buttons, which is why the removal targets RightPaneItems. The layout file itself
        /// is left in place.
        /// </summary>
        private void delRecentLayout_Click(object sender, EventArgs e)
        {
            RibbonItem li = (sender as RibbonItem).Parent as RibbonItem;
            RecentFileItem ii = li.Tag as RecentFileItem;
            if (ii == null)
                return;
            Trace.WriteLine(string.Format("delRecentLayout_Click - Sender: {0}, {1}", sender, ii.Name));
            MTSettings.RecentFileDelete(MTSettings.RecentFileType.Layout, ii.NodeID);
            _appMenu.RightPaneItems.Remove(li);
        }
    }
}
