/*
 * Sets up and lays out a hotkey editor window: it loads one hotkey's settings into the header
 * controls, a variables tree and command panels, colours everything from the theme, and keeps the
 * stacked sections scrollable. OnLoad positions the window, moves buttons and the tree's inline
 * editor into place and then calls Populate. Populate works on a deep copy of the hotkey JSON
 * whose account strings have been rewritten through Tradeaccounts. flowPanel_Resize,
 * MakeNodeVisible and the add-button handlers share the VScroll bar and the tree's node list. New
 * variables and IF blocks are placed in the tree by the tags that GetTag reads.
 */
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using C1.Win.C1Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace PRIRONOR.SettingsUI
{
    public partial class HotkeyEditor : MTManagedWindow, IContentWin
        //==========================================
    {

        #region Variable Declarations
        //======================================================================
        //----------------------------------------------------------------------
        private Point cbGlobalPos;
        /// <summary>
        /// Copies CurrentKey into the header controls. Text fields are filled only for a single
        /// hotkey, not for the global-variables editor. Each window-type checkbox is ticked when
        /// its bit is set in the ActiveWinType flags; for example DOM|Ticket ticks only cbDOM and
        /// cbTicket.
        /// </summary>
        private void PopulateHeader()
        //---------------------------------
        {
            cpButton.ValueColor=CurrentKey.ButtonColor;
            if (IsGlobalVars) Text="Global Variables for All Hotkeys"; 
            else
            {
                Text=NameIt+" Editor: \""+txtName.Text+"\"";
                txtName.Text=CurrentKey.ShortDesc;
                txtButtonText.Text=CurrentKey.ButtonText;
                txtDesc.Text=CurrentKey.LongDesc;
            }
            AddCaptionPrefix();
            cbEnabled.Checked=CurrentKey.Enabled;
            cbSavedOrder.Checked=CurrentKey.IsSavedOrder;
            cbChartI.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.ChartIntraDay)!=0);
            cbChartH.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.ChartHistorical)!=0);
            cbDOM.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.DOM)!=0);
            cbLevel2.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.Level2)!=0);
            cbTicket.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.Ticket)!=0);
            cbView.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.LightTicket)!=0);
            cbGlobal.Checked=((CurrentKey.ActiveWinType&MTHotkeyWinType.Global)!=0);
        }

        /// <summary>
        /// Recursively applies the theme colours to a control and all of its children. Each control
        /// is enabled while it is recoloured and its previous Enabled state is put back afterwards,
        /// except a HotkeyButton, which always ends up enabled. Hotkey buttons take the alternate
        /// background, text boxes take the input colours, and everything else takes the main
        /// colours.
        /// </summary>
        public void ColorThings(Control Ctrl)
        //------------------------------------------------------------
        {
            bool prevenabled=Ctrl.Enabled;
            Ctrl.Enabled=true; // temporarily
            if (Ctrl is HotkeyButton)
            {
                HotkeyButton hb=(HotkeyButton)Ctrl;
                prevenabled=true;
                Ctrl.BackColor=AltBackColor;
                hb.ButtonEnabledColor=MainForeColor;
                // The disabled colour is MainForeColor passed through Fade with AltBackColor and a
                // factor of 0.5.
                hb.ButtonDisabledColor=MainForeColor.Fade(AltBackColor, 0.5); 
                Ctrl.ForeColor=MainForeColor;
                hb.BorderColor=MainForeColor;
            }
            else if (Ctrl is C1TextBox || Ctrl is TextBox)
            {
                Ctrl.BackColor=InputBackColor;
                Ctrl.ForeColor=InputForeColor;
            }
            else
            {
                Ctrl.BackColor=MainBackColor;
                Ctrl.ForeColor=MainForeColor;
            }
            foreach (Control ChildCtrl in Ctrl.Controls) ColorThings(ChildCtrl);
            Ctrl.Enabled=prevenabled;
        }
        /// <summary>
        /// Walks a JSON tree depth first and swaps every string property value through the
        /// Tradeaccounts pairs. KeyToAccount maps Item1 to Item2, and false maps back. Strings that
        /// sit directly in an array are not properties, so they are left unchanged.
        /// </summary>
        private void PreProcessAccounts(JToken tok, bool KeyToAccount)
        //---------------------------------------------------------
        {
            if (tok.Type==JTokenType.Object)
            {
                foreach (JToken t in ((JObject)tok).Children()) PreProcessAccounts(t, KeyToAccount);
            }
            else if (tok.Type==JTokenType.Array)
            {
                foreach (JToken t in (JArray)tok) PreProcessAccounts(t, KeyToAccount);
            }
            else if (tok.Type==JTokenType.Property)
            {
                JProperty jp=((JProperty)tok);  
                if (jp.Value.Type==JTokenType.Object)
                {
                    PreProcessAccounts(((JObject)jp.Value), KeyToAccount);
                }
                else if (jp.Value.Type==JTokenType.Array)
                {
                    PreProcessAccounts(((JArray)jp.Value), KeyToAccount);
                }
                else if (jp.Value.Type==JTokenType.String)
                {
                    string nvalue=(string)jp.Value;
                    // A value wrapped in single quotes is matched without its quotes and
                    // surrounding spaces and is then wrapped again. For example, "'A1'" with the
                    // pair ("A1","X9") becomes "'X9'".
                    bool quoted=(nvalue.StartsWith("'")&&nvalue.EndsWith("'"));
                    if (quoted) nvalue=nvalue.Trim(new char[] { '\'', ' ' });
                    // The loop keeps running after a match, so a later pair can map the value that
                    // was just substituted.
                    foreach (Tuple<string, string> kvp in Tradeaccounts)
                    {
                        if (KeyToAccount)
                        {
                            if (nvalue==kvp.Item1) nvalue=kvp.Item2;
                        }
                        else
                        {
                            if (nvalue==kvp.Item2) nvalue=kvp.Item1;
                        }
                    }
                    if (quoted) nvalue="'"+nvalue+"'";
                    jp.Value=nvalue;
                }
            }
        }
        /// <summary>
        /// Fills every section of the editor. Loading stays true for the whole pass and is reset in
        /// finally, even when an exception is logged. DoBottomButtons runs after that in all cases.
        /// </summary>
        private void Populate()
        //---------------------
        {
            Loading=true;
            try
            {
                // The theme colours must be read before ColorThings runs further down, because
                // ColorThings reads these fields.
                MainBackColor=MTThemes.GetColor(HotkeyEditorVisualStyle, Theme_Color.MainBackColor);
                AltBackColor=MTThemes.GetColor(HotkeyEditorVisualStyle, Theme_Color.AltBackColor);
                MainForeColor=MTThemes.GetColor(HotkeyEditorVisualStyle, Theme_Color.MainForeColor);
                InputBackColor=MTThemes.GetColor(HotkeyEditorVisualStyle, Theme_Color.InputBackColor);
                InputForeColor=MTThemes.GetColor(HotkeyEditorVisualStyle, Theme_Color.InputForeColor);
                ButtonBackColor=AltBackColor;
                ButtonForeColor=MainForeColor;

                if (string.IsNullOrEmpty(CurrentKey.ShortDesc)) sectionHead.CaptionClosed="Header";
                else sectionHead.CaptionClosed="Header : "+CurrentKey.ShortDesc;
                sectionHead.CaptionOpened="Header";
                sectionHead.RolledUp=sectionHead.RolledUp; // to force populating caption
                sectionVars.RolledUp=sectionVars.RolledUp; // to force populating caption

                PopulateHeader();

                Tree.ShowLines=true;

                // The deep copy lets the account rewriting change only the copy, while
                // CurrentKey.JSON keeps its original strings.
                JObject jo=(JObject)CurrentKey.JSON.DeepClone();
                PreProcessAccounts(jo, true);
                PopulateVars(jo);
                PopulateCommands(jo);
                // OpenedHeight is taken after PopulateVars and PopulateCommands have filled the
                // sections, so it reflects their content.
                sectionVars.OpenedHeight=sectionVars.AutoSize;

                ColorThings(sectionVars);

                foreach (CommandPanel cp in _commandSections)
                {
                    cp.OpenedHeight=cp.AutoSize;
                    ColorThings(cp);
                }

                ResizeFlowPanel();

                ValidateTheHotKey();
            }
            catch (Exception ex)
            {

                MTErrorObj errobj=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(errobj);
            }
            finally
            {
                Loading=false;
            }
            DoBottomButtons();
        }

        /// <summary>
        /// The window is centred on the settings window when this is not a saved order and that
        /// window is open, otherwise on ParentRect. For example, a centre of (500,400) and a
        /// 300x200 editor give a location of (350,300).
        /// </summary>
        protected override void OnLoad(EventArgs e)
        //-------------------------------------------
        {
            // The checkbox location is recorded before base.OnLoad runs.
            cbGlobalPos=cbGlobal.Location;

            base.OnLoad(e);
            Point loc=Point.Empty;
            if (!IsSavedOrder&&MTSettings.IsSettingsWindowOpen)
            {
                Rectangle r=new Rectangle(MTSettings.CurrentSettingsWindow.Location,MTSettings.CurrentSettingsWindow.Size);
                loc=r.Center();
                loc.X-=(Width/2);
                loc.Y-=(Height/2);
            }
            else if (!ParentRect.IsEmpty)
            {
                loc=ParentRect.Center();
                loc.X-=(Width/2);
                loc.Y-=(Height/2);
            }
            // If the computed point is on no screen, it is raised or moved right only as far as
            // the top-left of that screen's working area. It is never moved left or up.
            if (!WinAPI.IsVisibleOnAnyScreen(loc))
            {
                Screen scr=Screen.FromPoint(loc);
                if (loc.Y<scr.WorkingArea.Top) loc.Y=scr.WorkingArea.Top;
                if (loc.X<scr.WorkingArea.Left) loc.X=scr.WorkingArea.Left;
            }
            // An empty point means no centring rule applied, so the designer location is kept. A
            // computed point of exactly (0,0) is treated the same way.
            if (!loc.IsEmpty) Location=loc;

            // Only the last of these buttons is added with true, and it is added only for the
            // per-hotkey editor.
            sectionVars.AddItem(btAddCond, false);
            sectionVars.AddItem(btAddSimple, false);
            sectionVars.AddItem(btUp, false);
            sectionVars.AddItem(btDn, false);
            if (!IsGlobalVars) sectionVars.AddItem(btRemoveVars, true);
            if (IsGlobalVars)
            {
                // NO COMMANDS FOR GLOBAL VARS EDITOR
                butCommand.Visible=false;
                butVariables.Visible=false;
                sectionVars.Caption="Global Variables";
                sectionVars.CaptionClosed="Global Variables";
                sectionVars.CaptionOpened="Global Variables";
                sectionVars.RollupPic.Visible=false;
            }

            btUp.BringToFront();
            btDn.BringToFront();
            // The inline edit box is reparented into the tree and hidden, so it can be shown over
            // a node later.
            PRIRONOR.MTLookup.MTSymbolTextBox t = txtTreeEdit;
            t.Parent.Controls.Remove(t);
            Tree.Controls.Add(t);
            t.Visible=false;
            txtTreeEdit=t;

            btUp.Enabled=false;
            btDn.Enabled=false;

            Populate();
            DoWarning();
            HotkeyEditor_Resize(this, EventArgs.Empty);

            // When the translation builder is on, the window's strings are gathered and saved
            // first. Then the controls and the three watermarks, which the container pass does not
            // cover, are translated.
            if (MTTranslate.Enabled)
            {
                if (MTTranslate.BuilderEnabled)
                {
                    MTTranslateGather.MainGather.ProcessContainer(this);
                    MTSettings.Translate.Save(true);
                }
                MTTranslate.Main.TranslateContainer(this, MTLanguages.Current);
                txtButtonText.Watermark=MTTranslate.Main.GetMiscString("txtButtonText.Watermark", txtButtonText.Watermark, true);
                txtDesc.Watermark=MTTranslate.Main.GetMiscString("txtDesc.Watermark", txtDesc.Watermark, true);
                txtName.Watermark=MTTranslate.Main.GetMiscString("txtName.Watermark", txtName.Watermark, true);
            }
        }

        /// <summary>
        /// Validates again once the window is visible, repaints the tree and command panels, and
        /// focuses the name field. Activation is posted rather than done directly. When a settings
        /// window exists and this is not a saved order, the settings window first updates its
        /// topmost state on its own queue. That callback then posts activation back to this window,
        /// so the editor is activated after that update.
        /// </summary>
        protected override void OnShown(EventArgs e)
        //-------------------------------------------
        {
            base.OnShown(e);

            ValidateTheHotKey();

            Tree.Refresh();
            foreach (CommandPanel cp in _commandSections) { cp.Refresh(); }
            txtName.SelectAll();
            txtName.Focus();
            if (MTLogging.Level(10)) Trace.WriteLine($"HotkeyEditor.OnShown START WinID={WinID} ({GetType()}, {Handle:X}) ", "~INF~");
            if (!IsSavedOrder&&MTSettings.CurrentSettingsWindow!=null)
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"HotkeyEditor.OnShown START SETTINGS.UpdateTopmost WinID={WinID} ({GetType()}, {Handle:X}) ", "~INF~");
                SettingsWindow sw=MTSettings.CurrentSettingsWindow;
                sw.UIPost((a) => 
                {
                    try
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"HotkeyEditor.OnShown IN POST SETTINGS.UpdateTopmost WinID={WinID} ({GetType()}, {Handle:X}) ", "~INF~");
                        MTSettings.CurrentSettingsWindow.UpdateTopmost(null);
                        UIPost((b)=>
                        {
                            try
                            {
                                if(MTLogging.Level(10)) Trace.WriteLine($"HotkeyEditor.OnShown IN POST 1 ACITIVATE WinID={WinID} ({GetType()}, {Handle:X}) ", "~INF~");
                                Activate();
                                BringToFront(true);
                            }
                            catch (Exception ex) { MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null)); }
                        }, null, MTErrorObj.Actions.None);
                    }
                    catch (Exception ex) { MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null)); }
                }, null, MTErrorObj.Actions.None);
            }
            else
            {
                UIPost((a)=>
                {
                    if (MTLogging.Level(10)) Trace.WriteLine($"HotkeyEditor.OnShown IN POST 2 ACITIVATE WinID={WinID} ({GetType()}, {Handle:X}) ", "~INF~");
                    Activate();
                    BringToFront(true);
                }, null, MTErrorObj.Actions.None);
            }

        }
        /// <summary>
        /// Stacks the visible flow-panel controls from the first control's current Top, with a
        /// 4-pixel gap, and then decides whether the scrollbar is needed. The first control's Top
        /// goes negative while scrolled, so it acts as the scroll offset.
        /// </summary>
        public void flowPanel_Resize(object sender, EventArgs e)
        //------------------------------------------------------
        {
            try
            {
                if (IsGlobalVars) sectionHead.Visible=false;
                int dJMLTop=flowPanel.Controls[0].Top; // hack work around for an over sensitive flow.Panel Resize trap
                int JMLprev=dJMLTop;
                int useAutoSize=0, i=-1;
                bool first=true;
                foreach (Control ctrl in flowPanel.Controls)
                {
                    i++;
                    if (!ctrl.Visible) continue;
                    if (ctrl is SectionPanel)
                    {
                        useAutoSize=(ctrl as SectionPanel).AutoSize;
                        (ctrl as SectionPanel).SectionPanel_Resize(ctrl, EventArgs.Empty);
                    }
                    if (ctrl is CommandPanel)
                    {
                        CommandPanel cp=(ctrl as CommandPanel);
                        // The up button is hidden on the first visible command panel and the down
                        // button on the last control by index. Both are hidden while a panel is
                        // rolled up.
                        cp.btUp.VisibleOnCaption=(!cp.RolledUp&&!first);
                        cp.btDn.VisibleOnCaption=(!cp.RolledUp&&i<flowPanel.Controls.Count-1);
                        cp.btRemoveVars.VisibleOnCaption=true;
                        cp.SectionPanel_Resize(ctrl, EventArgs.Empty);
                        first=false;
                    }
                    ctrl.Top=JMLprev;
                    ctrl.Left=1;
                    // first turns false on the first command panel before this line runs. With a
                    // 400-pixel panel, the sections above the first command panel get 395 and the
                    // command panels get 398.
                    ctrl.Width=flowPanel.Width-5+(first ? 0 : 3);
                    JMLprev=ctrl.Top+ctrl.Height+4;
                }
                // The layout is re-examined when the content runs past the bottom or the first
                // control's Top is below 3.
                if (JMLprev>flowPanel.Height||dJMLTop<3)
                {
                    try
                    {
                        // If the content height fits the panel, the stack is rebuilt from Top 3,
                        // the scrollbar is hidden and the panel is widened over the scrollbar's
                        // space.
                        if (JMLprev-dJMLTop<flowPanel.Height)
                        {
                            JMLprev=3;
                            foreach (Control ctrl in flowPanel.Controls)
                            {
                                if (!ctrl.Visible) continue;
                                if (ctrl is SectionPanel) useAutoSize=(ctrl as SectionPanel).AutoSize;
                                ctrl.Top=JMLprev;
                                ctrl.Left=2;
                                ctrl.Width=flowPanel.Width-4;
                                JMLprev=ctrl.Top+ctrl.Height+4;
                            }
                            VScroll.Minimum=0;
                            VScroll.Maximum=100;
                            VScroll.Visible=false;
                            flowPanel.Width=VScroll.Right-flowPanel.Left;
                        }
                        else
                        {
                            // Otherwise the scrollbar spans the content height, one page equals
                            // the visible height, and Value follows the current offset. For
                            // example, a first Top of -120 gives Value 120, clamped to the range.
                            VScroll.Minimum=0;
                            VScroll.LargeChange=flowPanel.Height;
                            VScroll.Maximum=JMLprev-dJMLTop;
                            VScroll.Visible=true;
                            flowPanel.Width=VScroll.Left-flowPanel.Left;
                            VScroll.Value=Math.Max(0, Math.Min(VScroll.Maximum, -dJMLTop));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    try
                    {
                        VScroll.Visible=false;
                        flowPanel.Width=VScroll.Right-flowPanel.Left;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                // If the content no longer needs scrolling but is still shifted up,
                // ResizeFlowPanel runs again to bring it back down.
                if (!VScroll.Visible&&dJMLTop<0) ResizeFlowPanel();

                btUp.Visible=Tree.Visible&&!sectionVars.RolledUp;
                btDn.Visible=Tree.Visible&&!sectionVars.RolledUp;
                btAddSimple.Visible=Tree.Visible&&!sectionVars.RolledUp;
                btAddCond.Visible=Tree.Visible&&!sectionVars.RolledUp;
            }
            catch (Exception ex)
            {
                MTErrorObj errobj=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(errobj);
            }
        }



        /// <summary>
        /// Makes a VAR node's name unique among its siblings only, by appending the lowest counter
        /// that is not taken. The node's text is rewritten as name:expression when a counter is
        /// added. Returns null for nodes that are not VAR.
        /// </summary>
        public string MakeUniqueVarName(TreeNode node, string newname=null)
        //-----------------------------------------------------------------
        {
            System.Windows.Forms.TreeNodeCollection nodes=(node.Parent==null ? Tree.Nodes : node.Parent.Nodes);



            if (GetTag(node)!="VAR") return null;
            string newVarName=(newname==null ? GetVarName(node.Text, true) : newname);
            string seekVarName=newVarName.ToLower();
            int knt=0;
            while (true)
            {
                bool gotone=false;
                foreach(TreeNode node2 in nodes) // find unique name first, among these nodes only
                {
                    // Each sibling's name is compared with the lowercased candidate. For example,
                    // "Qty" beside "qty" and "qty1" tries qty1 and then qty2, and ends as "Qty2".
                    if (node2!=node&&GetTag(node2)=="VAR"&&GetVarName(node2.Text, false)==seekVarName.ToLower())
                    {
                        knt++;
                        seekVarName=(newVarName.ToLower()+knt.ToString());
                        gotone=true;
                        break;
                    }
                }
                if (!gotone) break;
            }
            if (knt>0)
            {
                newVarName+=knt;
                node.Text=newVarName+":"+GetExpression(node.Text, true);
            }
            return newVarName;
        }
        /// <summary>
        /// Returns the node's HotkeyNodeTag.Which. Nodes without one are identified by their text,
        /// such as the untagged "Conditionals" group node.
        /// </summary>
        public static string GetTag(TreeNode node)
        //------------------------------------------
        {
            if (node.Tag==null||!(node.Tag is HotkeyNodeTag)) return node.Text;
            return (node.Tag as HotkeyNodeTag).Which;
        }
        /// <summary>
        /// Scrolls the flow panel so that the node's row lies between two item heights from the top
        /// and the panel's bottom. This runs only while the scrollbar is shown. At most two passes
        /// are made, because a resize can move the row again.
        /// </summary>
        public void MakeNodeVisible(TreeNode node, List<TreeNode> list)
        {
            TreeView tv=node.TreeView;
            if (VScroll.Visible)
            {
            GetAllNodes();
            int idx=list.IndexOf(node);
            for (int divs=1;divs<3;divs++)
            {
                // The row's vertical centre is its list index plus half, times ItemHeight, offset
                // by the tree's Top and converted into flow-panel coordinates.
                int tY=Convert.ToInt32((idx+0.5)*tv.ItemHeight)+tv.Top;
                Point pt=tv.PointToScreen(new Point(0, tY));
                pt=flowPanel.PointToClient(pt);
                if (pt.Y>=tv.ItemHeight*2&&pt.Y<=flowPanel.Height)
                return;

                ResizeFlowPanel();

                // Value shifts by the overshoot. For example, with ItemHeight 16 and a row at Y
                // 10, Value drops by 22, clamped to the scrollbar range.
                if (pt.Y<tv.ItemHeight*2) VScroll.Value=Math.Max(VScroll.Minimum, Math.Min(VScroll.Maximum, VScroll.Value+pt.Y-tv.ItemHeight*2));
                else VScroll.Value=Math.Max(VScroll.Minimum, Math.Min(VScroll.Maximum, VScroll.Value+pt.Y-flowPanel.Height));
                flowPanel.Invalidate();
            }
            }


        }
        /// <summary>
        /// Adds a VAR node named VarName plus a running counter. With no selection it goes first.
        /// After a selected VAR it becomes the next sibling. Under a selected THEN or ELSE it
        /// becomes the first child. Any other child selection, such as COND or IF, returns without
        /// adding.
        /// </summary>
        private void btAddSimple_Click(object sender, EventArgs e)
        //-------------------------------------------------------
        {
            try
            {
                if (!btAddSimple.Enabled) return;
                string newName="VarName"+VarNameKnt++;

                TreeNode newNode=new TreeNode();
                newNode.Text=newName+": Value";
                newNode.Tag=new HotkeyNodeTag("VAR", false);

                if (Tree.SelectedNode==null)
                {
                    Tree.Nodes.Insert(0, newNode);
                }
                else if (Tree.SelectedNode.Parent==null)
                {
                    string tag=GetTag(Tree.SelectedNode);
                    if (tag=="VAR")
                    {
                        Tree.Nodes.Insert(Tree.SelectedNode.Index+1, newNode);
                        Tree.Height+=Tree.ItemHeight;
                    }
                    else
                    {
                        // A top-level non-VAR selection inserts the new node before the first
                        // top-level non-VAR node, which keeps top-level variables ahead of the
                        // group nodes.
                        foreach (TreeNode node in Tree.Nodes)
                        {
                            if (GetTag(node)!="VAR")
                            {
                                Tree.Nodes.Insert(node.Index, newNode);
                                Tree.Height+=Tree.ItemHeight;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    string tag=GetTag(Tree.SelectedNode);
                    if (tag=="VAR")
                    {
                        Tree.SelectedNode.Parent.Nodes.Insert(Tree.SelectedNode.Index+1, newNode);
                        Tree.Height+=Tree.ItemHeight;
                    }
                    else if (tag=="THEN"||tag=="ELSE")
                    {
                        Tree.SelectedNode.Nodes.Insert(0, newNode);
                        Tree.Height+=Tree.ItemHeight;
                    }
                    else
                    {
                        return;
                    }
                }
                Tree.Refresh();

                // The tree is resized to fit every expanded node plus 3 pixels, and then the
                // section height, validation and scrolling are updated in that order.
                Tree.SelectedNode=newNode;
                MakeUniqueVarName(newNode);
                Tree.Size=new Size(sectionVars.Width, Tree.GetNodeCount(true)*Tree.ItemHeight+3);
                sectionVars.OpenedHeight=sectionVars.AutoSize;
                ValidateTheHotKey();
                MakeNodeVisible(Tree.SelectedNode, VarsNodeList);
                ResizeFlowPanel();
            }
            catch (Exception ex)
            {
                MTErrorObj errobj=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(errobj);
            }
        }
        /// <summary>
        /// Flattens the nodes into the list in pre-order, with each parent before its children.
        /// </summary>
        private void Traverse(TreeNodeCollection nodes, List<TreeNode> list)
        //------------------------------------------------------------------
        {
          foreach (TreeNode node in nodes)
          {
            list.Add(node);
            Traverse(node.Nodes, list);
          }
        }
        /// <summary>
        /// Searches VarsNodeList in a circle from startnode's index, or from 0 when startnode is
        /// absent, stepping by Dir and wrapping at either end. It returns the first node whose tag
        /// is Find or Find2. The search stops with null after twice the list length, and NotThisOne
        /// skips the start node.
        /// </summary>
        private TreeNode FindNode(TreeView tree, TreeNode startnode, string Find, string Find2, int Dir, bool NotThisOne=false)
        //------------------------------------------------------------------
        {
            GetAllNodes();
            int Ptr=(startnode==null ? -1 : VarsNodeList.IndexOf(startnode));
            if (Ptr==-1) Ptr=0;
            if (VarsNodeList.Count==0) return null;

            int Kicks=Ptr;
            int dud=0;
            while (dud<VarsNodeList.Count*2)
            {
                if (VarsNodeList[Kicks]==startnode&NotThisOne)
                {
                    Kicks+=Dir;
                    if (!(Kicks<VarsNodeList.Count)) Kicks=0;
                    if (Kicks<0) Kicks=(VarsNodeList.Count-1);
                    dud++;
                    continue;
                }
                string tagg=GetTag(VarsNodeList[Kicks]);
                if (tagg==Find||tagg==Find2) return VarsNodeList[Kicks];
                Kicks+=Dir;
                if (!(Kicks<VarsNodeList.Count)) Kicks=0;
                if (Kicks<0) Kicks=(VarsNodeList.Count-1);
                dud++;
            }
            return null;
        }
        /// <summary>
        /// Builds an IF node with COND, THEN and ELSE children and places it. If an earlier IF
        /// exists, the new node goes right after it. Otherwise it becomes the first child of a
        /// Conditionals node found backward and then forward. If none exists, a new Conditionals
        /// root is appended.
        /// </summary>
        private void btAddCond_Click(object sender, EventArgs e)
        //-----------------------------------------------------
        {
            try
            {
                if (!btAddCond.Enabled) return;
                TreeNode COND=new TreeNode("IF");
                COND.Tag=new HotkeyNodeTag("IF", false);
                COND.Nodes.Add(new TreeNode("Condition: Boolean Expression"));
                COND.Nodes[0].Tag=new HotkeyNodeTag("COND", false);
                COND.Nodes.Add(new TreeNode("THEN"));
                COND.Nodes[1].Tag=new HotkeyNodeTag("THEN", false);
                COND.Nodes.Add(new TreeNode("ELSE"));
                COND.Nodes[2].Tag=new HotkeyNodeTag("ELSE", false);

                Tree.BeginUpdate();
                try
                {
                    TreeNode startnode=Tree.SelectedNode;
                    TreeNode found=FindNode(Tree, startnode,  "IF", "", -1, false);
                    if (found==null) found=FindNode(Tree, startnode,  "Conditionals", "", -1, false);
                    if (found==null) found=FindNode(Tree, startnode,  "Conditionals", "", 1, false);
                    if (found==null)
                    {
                        found=new TreeNode("Conditionals");
                        found.Nodes.Add(COND);
                        Tree.Nodes.Add(found);
                    }
                    else if (GetTag(found)=="Conditionals") found.Nodes.Insert(0, COND);
                    else found.Parent.Nodes.Insert(found.Index+1, COND);


                    // Selecting THEN before calling the add handler gives the new branch one
                    // starter variable. The IF node is then selected again.
                    Tree.SelectedNode=COND.Nodes[1];
                    this.btAddSimple_Click(btAddSimple, EventArgs.Empty);
                    Tree.SelectedNode=COND;
                    Tree.ExpandAll();
                    Tree.Size=new Size(sectionVars.Width, Tree.GetNodeCount(true)*Tree.ItemHeight+3);
                    sectionVars.OpenedHeight=sectionVars.AutoSize;
                    ValidateTheHotKey();
                }
                finally
                {
                    // EndUpdate is in finally, so painting resumes even if building the tree
                    // throws.
                    Tree.EndUpdate();
                }
                ResizeFlowPanel();
            }
            catch (Exception ex)
            {
                MTErrorObj errobj=new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(errobj);
            }
        }
        //----------------------------------------------------------------------
        #endregion
        //======================
    }
}
