/*
 * Handles the DOM window's ribbon controls: start/stop quotes, symbol entry, data source, color
 * scheme, font size, sort, the panels menu, saving defaults, focus tracking for numeric spin
 * editors, and the settings launcher. Most handlers check the input and pass it on to window
 * members such as SetQuotesActive, ChangeSymbol, SetColorScheme or the StreamerID setter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using C1.Framework;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1FlexGrid;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.TaskDialog;
using PRIRONOR.Shared;
using C1.Win.C1Command;
using System.CodeDom;
using PRIRONOR.RScriptBase;
using PRIRONOR.Properties;
using System.Runtime.CompilerServices;

namespace PRIRONOR
{
    public partial class DOMWindow
    {
        private void ribToggleStart_Click(Object sender, EventArgs e)
        {
            if (ribToggleStart.Pressed)
            {

                // Pressing START with no source unpresses the button, shows an error dialog and
                // returns without changing the quote state.
                if (String.IsNullOrWhiteSpace(StreamerID))
                {
                    ribToggleStart.Pressed = false;

                    string mainInstruction = string.Format("No Data Soure selected.");
                    string content = string.Format("You do not have a Data Soure selected. Please select the data source from the SOURCE dropdown list on the DOM window ribbon, then try clicking START again");
                    TaskDialog.TaskDialog.ShowTaskDialogBox(this, Title: string.Format("DOM - no source - {0}", "ChartPattern Trader"), 
                        MainInstruction: mainInstruction, 
                        Content: content,
                        Buttons: eTaskDialogButtons.OK,
                        MainIcon: eSysIcons.Error,
                        FooterIcon: eSysIcons.Error);
                    
                    return;
                }

                ((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("STOP", "STOP", true);
            }
            else
            {
                ((RibbonButton)ribToggleStart).Text = MTTranslate.Main.GetMiscString("START", "START", true);                
            }

            // Quotes start or stop to match the button state after the text has been switched.
            SetQuotesActive(ribToggleStart.Pressed, true);
        }

        private void ribTxtSymbol_ChangeCommitted(Object sender, EventArgs e)
        {
            try
            {
                // The symbol is uppercased with the invariant culture. If ChangeSymbol rejects it,
                // the box goes back to the current symbol.
                if (!ChangeSymbol(ribTxtSymbol.Text.ToUpperInvariant()))
                    ribTxtSymbol.Text = StrSymbol;            
            }
            catch (Exception ex)
            {
                MTError.AddError(act: MTErrorObj.Actions.Shutdown, exception: ex);
            }
        }

        private void ribCmbSource_SelectedIndexChanged(Object sender, EventArgs e)
        {
            int iSel = ribCmbSource.SelectedIndex;

            // Returns when IgnoreCMBChange is set or nothing is selected. The ID check below also
            // stops the round trip started when OnStreamerIDChanged sets the selection.
            if (IgnoreCMBChange || iSel < 0)
                return;

            SiteSettingsGeneric cssg = ribCmbSource.Items[iSel].Tag as SiteSettingsGeneric;

            if (cssg == null || cssg.ID == StreamerID)
            {
                return;
            }

            if (MTLogging.Level(LogLevels.Info))
                Debug.WriteLine("DOM - ribCmbSource_SelectedIndexChanged Changing StreamerID from " + StreamerID + " to " + cssg.ID);

            // The chosen source becomes this window's streamer and is saved as the last L2 source.
            StreamerID = cssg.ID;
            MTSettings.LastL2SourceID = cssg.ID;
        }

        private void ribColors_Click(Object sender, EventArgs e)
        {
            if (sender is RibbonToggleButton)
                (sender as RibbonToggleButton).Pressed = true;   //Pressing a toggle does it once, pressing again does a spin up chnage of event

            // Each scheme is stored in the item's Tag. Picking the scheme already in use does
            // nothing.
            ColorScheme cs = (sender as RibbonItem).Tag as ColorScheme;
            if (cs == null || cs.ID == ColorSchemeID)
                return;

            if (MTLogging.Level(LogLevels.Info))
                Debug.WriteLine("DOM - ribColors_SelectedIndexChanged Changing ColorSchemeID from " + ColorSchemeID + " to " + cs.ID);

            SetColorScheme(cs.ID);
        }

        private void ribBtFontGrow_Click(Object sender, EventArgs e)
        {
            // Grow and shrink pass +0.5 and -0.5 to GridFontChange.
            GridFontChange(0.5f);
        }

        private void ribBtFontShrink_Click(Object sender, EventArgs e)
        {
            GridFontChange(-0.5f);
        }

        private void ribSortTime_PressedButtonChanged(Object sender, EventArgs e)
        {
            // The redraw is skipped until the window is loaded.
            if (IsLoaded)
            {
                RedrawDepth();
            }
        }

        private void ribMenuPanels_DropDown(Object sender, EventArgs e)
        {
            // Each time the menu opens, every toggle's pressed state is set from the current panel
            // visibility. Items whose names are not listed are left as they are.
            foreach (RibbonToggleButton ribb in ribMenuPanels.Items)
            {
                switch (ribb.Name)
                {
                    case "SOURCE":
                        ribb.Pressed = ShowSiteName;
                        break;
                    case "LEVELI":
                        ribb.Pressed = ShowLevelI;
                        break;
                    case "IMB":
                        ribb.Pressed = ShowImbalance;
                        break;
                    case "QTYTABS":
                        ribb.Pressed = ShowQTYTabs;
                        break;
                    case "VOLUMETOTALS":
                        ribb.Pressed = ShowVolumeTotals;
                        break;
                    case "BALANCES":
                        ribb.Pressed = ShowBalances;
                        break;
                    case "ORDERTYPES":
                        ribb.Pressed = ShowOrderTypes;
                        break;
                }
            }
        }

        private void ribSetDefault_Click(Object sender, EventArgs e)
        {
            MTSettings.SaveFormDefault(this);
        }

        private void ribItem_GotFocus(Object sender, EventArgs e)
        {
            // EditingTextSoNoNewSymbol stays true while a ribbon item has focus. For a numeric
            // editor, the control and its text box handle are also kept.
            EditingTextSoNoNewSymbol = true;

            if (sender is MTRibNumericEdit)
            {
                NumSpinControl = sender as MTRibNumericEdit;
                NumSpinHandle = NumSpinControl.TextBox.Handle;
            }
            else
            {
                NumSpinControl = null;
                NumSpinHandle = IntPtr.Zero;
            }
        }
        private void ribItem_LostFocus(Object sender, EventArgs e)
        {
            EditingTextSoNoNewSymbol = false;

            // Both spin references are cleared when focus leaves, so no stale handle is kept.
            NumSpinControl = null;
            NumSpinHandle = IntPtr.Zero;
        }

        private void ribbonGroup3_DialogLauncherClick(object sender, EventArgs e)
        {
            // Show Settings and Jump to Sources Configure
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure), StreamerID);
        }

        
    
    }
}
