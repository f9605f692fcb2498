/*
 * Drives the scanner ribbon tab of a portfolio window. It fills a combo with paintbars to choose
 * the scan, a frequency menu whose entries depend on whether historical or intraday data is
 * chosen, and an extended-hours list, and it keeps the user's choices in private fields. Selecting
 * the tab posts _setScanControls to the UI queue, which builds the lists and pushes those fields
 * back onto the ribbon controls. ScanChartFreq is shared by the frequency menu, the data-type
 * toggle and a custom-frequency drop-down; the drop-down's value is applied only when it closes
 * with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Win.C1List;
using C1.Win.C1Command;
using RegWin;
using System.ComponentModel;
using System.Diagnostics;
using C1.Win.C1Ribbon;
using System.Linq.Expressions;
using C1.Framework;
using C1.Win.C1Themes;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using PRIRONOR;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.Net.WebSockets;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Mime;
using PRIRONOR.Config;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using PRIRONOR.Charting;
using System.Speech.Synthesis;
using DynamicExpresso;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Numerics;
using C1.C1Preview;

namespace PRIRONOR
{
  public partial class PortfolioWindow : MTContentWindow, IQuoteWindow, IColorSchemeWin, ISharableObject
  {

    /// <summary>
    /// Passed to MTLogging.Level in this file to decide whether the custom-frequency drop-down
    /// writes its trace lines.
    /// </summary>
    internal const int GROUP_COUNTER_INC = 10;

    protected BaseQuoteGridUC QuoteGrid;

    #region Scanner

    private RibbonToggleButton ribScanTypeFilter;
    private RibbonComboBox ribCmbScanList;

    private RibbonCheckBox ribCBScanAutoBackfill;
    private RibbonComboBox ribScanExtendedHours;
    private RibbonMenu ribScanFreq;
    private RibbonToggleButton ribScanDataIntraday;
    private RibbonToggleButton ribScanDataHist;
    private RibbonLabel ribLabelScanChartSettingsDummy;
    private RibbonButton ribBTScanParams;
    private RibbonCheckBox ribScanHA;
    private RibbonCheckBox ribCBScanAutoRestart;

    /// <summary>
    /// PopulateScanList clears this only after a fill finishes without an exception, so a failed
    /// fill is tried again on the next call; _setScanControls sets it back to true to force a
    /// refill.
    /// </summary>
    private bool scanPopulateNeeded = true; // the list has not been filled yet

    private bool ScanHistorical; // true => Hist, false => intraday
    private bool ScanAutoBackfill;
    private bool ScanAutoRestart;
    private MTScanDisplayType _scanDisplayType;

    private readonly PRIRONOR.Shared.MTChartType ScanChartType = PRIRONOR.Shared.MTChartType.Candle;
    private PRIRONOR.Shared.ChartFrequency ScanChartFreq;
    private PRIRONOR.Shared.ChartExtendedHoursDisplay ScanShowExtendedHours;
    private bool ScanHA;
    /// <summary>
    /// ShowCustFrequency treats a Value of 0 here as no custom choice yet and asks MTSettings for
    /// the last used frequency instead.
    /// </summary>
    private PRIRONOR.Shared.ChartFrequency LastScanCustFrequency = new PRIRONOR.Shared.ChartFrequency();
    /// <summary>
    /// These two hold the frequency of the data mode being left, so PopulateRibScanFreq can restore
    /// it when the user switches back; while null, the first offered value of the new mode is used.
    /// </summary>
    private PRIRONOR.Shared.ChartFrequency _lastScanIntradayFreq;
    private PRIRONOR.Shared.ChartFrequency _lastScanHistFreq;
    /// <summary>
    /// The open custom-frequency drop-down, or null; while set, ShowCustFrequency only focuses it,
    /// and custFreqHost_FormClosed disposes and clears it.
    /// </summary>
    private WinHost custFreqHost;
    /// <summary>
    /// Working value of the custom-frequency drop-down, replaced on each ParameterChanged and
    /// applied only when the drop-down closes with OK.
    /// </summary>
    private PRIRONOR.Shared.ChartFrequency custFrequencyValue;

    /// <summary>
    /// Set in the finally block of _setScanControls, so the tab's controls are built once even if
    /// that build throws.
    /// </summary>
    private bool _scannerTabInitialized;

    public BaseGrid Grid
    {
      get
      {
        return QuoteGrid.GridControl;
      }
    }

    /// <summary>
    /// The currently selected scan ID. This is used to save window states in AutoSaveWinStates.xml.
    /// Scanners no longer have global states, so this is just here for legacy.
    /// </summary>
    public string CurrentScanID { get; set; }

    /// <summary>
    /// Last scan was started without user interaction.
    /// </summary>
    private bool ScanLastWasStarted { get; set; }

    /// <summary>
    /// True if the user can edit the current scan parameters. This is determined when
    /// the scan parameters are requested.
    /// </summary>
    public bool AllowScanParamEdit { get; }

    /// <summary>
    /// The display type for the scanner (filter or show results in grid)
    /// </summary>
    public MTScanDisplayType ScanDisplayType
    {
      // Outside grid display the stored value is ignored and Filter is reported, which is what
      // _setScanControls then shows on ribScanTypeFilter.
      get { return QuoteGrid.DisplayType == BaseQuoteGridDisplayType.Grid ? _scanDisplayType : MTScanDisplayType.Filter; }
      set { _scanDisplayType = value; }
    }

    /// <summary>
    /// Populate the scan list from the available paintbars.
    /// </summary>
    /// <remarks>
    /// This was suspiciously slow, so now a flag tells us if we have to re-populate the list.
    /// </remarks>
    private void PopulateScanList()
    {
      try
      {
        if (!scanPopulateNeeded)
          return;

        var cbx = ribCmbScanList;
        cbx.Items.Clear();
        cbx.Text = null;
        int selectedIndex = -1;

        var savedScanID = CurrentScanID;

        List<PaintbarFileHeader> paintbars = null;

        // Sort order: scans with a result first, then those with alerts, then error-free before
        // faulty ones (false sorts before true), then by name; e.g. a faulty scan with a result
        // still comes before an error-free paintbar with neither a result nor alerts.
        paintbars = Indicator.AvailablePaintbars
          .Cast<PaintbarFileHeader>()
          .OrderByDescending(pb => pb.HasScanResult)
          .ThenByDescending(pb => pb.HasAlerts)
          .ThenBy(pb => pb.HasErrors)
          .ThenBy(pb => pb.Name)
          .ToList();
        

        // When paintbars are not allowed and scans are either not allowed or limited to built-in
        // ones, entries with errors or without a scan result are left out.
        var skipPaintbars = !MTSettings.AllowPaintbars && (!MTSettings.AllowScans || MTSettings.RestrictScansToBuiltIn);

        for (int i = 0; i < paintbars.Count; i++)
        {
          var info = paintbars[i];

          if (skipPaintbars && (info.HasErrors || !info.HasScanResult))
            continue;

          var item = new RibbonButton()
          {
            Tag = info,
            Name = (info.ID),
            Text = info.Name,
            ToolTip = info.Description,
            SmallImage = info.GetFlagsImage(true, true, true, default)
          };
          
          var newIndex = cbx.Items.Add(item);

          // Matching by ID keeps the earlier choice selected across refills and gives the combo
          // that scan's image.
          if (info.ID == savedScanID)
          {
            selectedIndex = newIndex;
            cbx.SmallImage = GetScanImage(info);
          }
        }

        // If the saved ID is no longer in the list, nothing is selected and the combo stays empty
        // because its text was cleared above.
        if (selectedIndex >= 0 && cbx.Items.Count > 0)
          cbx.SelectedIndex = selectedIndex;

        // The grip handle appears only when the list is longer than the drop-down can show at
        // once.
        cbx.GripHandleVisible = cbx.Items.Count > cbx.MaxDropDownItems;

        scanPopulateNeeded = false;
      }
      catch (Exception ex)
      {
        // Errors are only logged; scanPopulateNeeded stays true, so the next call rebuilds the
        // list.
        var terr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
        MTError.AddError(terr);
      }
    }

    /// <summary>
    /// Picks the combo image for a paintbar: its flags image whenever it has a scan result or
    /// alerts, even with errors; otherwise the error triangle if it has errors, else the radar icon
    /// with a 14x14 struck-through red circle drawn at (1,1). A null header gives null.
    /// </summary>
    private Image GetScanImage(PaintbarFileHeader PB)
    {
      Image retImage = null;
      if (PB != null)
      {
        if (PB.HasErrors)
        {
          if (PB.HasScanResult || PB.HasAlerts)
            retImage = PB.GetFlagsImage(true, true, true, default);
          else
            retImage = Properties.Resources.ErrorTriangleSmall;
        }
        else
        {
          if (PB.HasScanResult || PB.HasAlerts)
          {
            retImage = PB.GetFlagsImage(true, true, true, default);
          }
          else
          {
            retImage = Properties.Resources.radar16blue.MergeWith(Properties.Resources.RedCircleLineThroughIt.Resize(14, 14), Color.Transparent, new Point(1, 1));
          }
        }
      }
      return retImage;
    }



    /// <summary>
    /// Reacts only when the chosen ID differs from CurrentScanID: it switches the ID, drops
    /// ScanIndValues so values from the previous scan are not kept, and updates the combo image and
    /// start tooltip.
    /// </summary>
    private void ribCmbScanList_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        int iIndex = ribCmbScanList.SelectedIndex;

        if (CurrentScanID != ribCmbScanList.Items[iIndex].Name)
        {
          CurrentScanID = ribCmbScanList.Items[iIndex].Name;
          ScanIndValues = null;
          ribCmbScanList.SmallImage = GetScanImage(ribCmbScanList.Items[iIndex].Tag as PaintbarFileHeader);
          UpdateScanStartTooltip();
        }

        // The item tooltip is copied only while the combo has none, so later selections keep the
        // first tooltip.
        if (string.IsNullOrWhiteSpace(ribCmbScanList.ToolTip))
          ribCmbScanList.ToolTip = ribCmbScanList.Items[iIndex].ToolTip;

        // Shows the parameters button according to AllowScanParamEdit.
        ribBTScanParams.Visible = AllowScanParamEdit;
      }
      catch (Exception ex)
      {
        var terr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
        MTError.AddError(terr);
      }
    }

    /// <summary>
    /// Opens the editor only when a scan is selected; exceptions are logged through LogExceptions,
    /// and nothing runs after the await, so ConfigureAwait(false) affects no UI code here.
    /// </summary>
    private async void ribBTEditScan_Click(object sender, EventArgs e)
    {
      if (!string.IsNullOrWhiteSpace(CurrentScanID))
        await MTSettings.ShowPaintbarEditor(CurrentScanID, false, "DEFAULT", WinCheck)
          .LogExceptions("PortfolioWindow.ribBTEditScan_Click")
          .ConfigureAwait(false);
    }

    private async void ribBTNewScan_Click(object sender, EventArgs e)
    {

      try
      {
        // A null ID asks the editor for a new paintbar instead of an existing one.
        await MTSettings.ShowPaintbarEditor(null, false, "DEFAULT", WinCheck)
          .LogExceptions("PortfolioWindow.ribBTNewScan_Click")
          .ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        PRIRONOR.Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
          MTErrorObj.Actions.ShowToUser, exception: ex);
      }
    }

    /// <summary>
    /// Rebuilding the frequency menu here also moves ScanChartFreq into the new mode's set;
    /// extended hours apply only to intraday data, so that list is hidden for historical data.
    /// </summary>
    private void ribScanData_PressedButtonChanged(object sender, EventArgs e)
    {
      ScanHistorical = ribScanDataHist.Pressed;
      PopulateRibScanFreq();
      ribScanExtendedHours.Visible = !ScanHistorical;
      ribLabelScanChartSettingsDummy.Visible = ScanHistorical;
    }

    /// <summary>
    /// These handlers only copy the checkbox state into fields that _setScanControls later pushes
    /// back onto the ribbon.
    /// </summary>
    private void ribScanHA_Click(object sender, EventArgs e)
    {
      ScanHA = ribScanHA.Checked;
    }

    private void ribCBScanAutoBackfill_Click(object sender, EventArgs e)
    {
      ScanAutoBackfill = ribCBScanAutoBackfill.Checked;
    }

    private void ribCBScanAutoRestart_Click(object sender, EventArgs e)
    {
      ScanAutoRestart = ribCBScanAutoRestart.Checked;
    }

    /// <summary>
    /// Builds the extended-hours list: a Default entry first, then each enum value from Contiguous
    /// through Max. Example: if the global setting is Contiguous, the Default entry is relabelled
    /// "Default (&lt;Contiguous text&gt;)". If ScanShowExtendedHours matches no entry, selInd stays
    /// -1 and nothing is selected.
    /// </summary>
    private void PopulateRibScanExtendedHours()
    {
      RibbonButton ribBT = null;

      var selInd = -1;
      var iDefault = -1;

      var defaultExH = MTSettings.CHART_ShowExtendedHours;

      
      try
      {
        ribScanExtendedHours.Items.Clear();

        ribBT = new RibbonButton()
        {
          Name = "Default",
          Text = "Default",
          Tag = PRIRONOR.Shared.ChartExtendedHoursDisplay.Default,
          SelectableInListItem = false
        };
        iDefault = ribScanExtendedHours.Items.Add(ribBT);
        if (ScanShowExtendedHours == PRIRONOR.Shared.ChartExtendedHoursDisplay.Default)
        {
          selInd = iDefault;
        }

        // The loop steps through the enum by increment, so every underlying value between
        // Contiguous and Max gets an entry.
        for (var ceh = PRIRONOR.Shared.ChartExtendedHoursDisplay.Contiguous; ceh <= PRIRONOR.Shared.ChartExtendedHoursDisplay.Max; ceh++)
        {
          ribBT = new RibbonButton()
          {
            Name = ceh.ToString(),
            Tag = ceh,
            SelectableInListItem = false
          };

          ribBT.Text = EnumUtil.GetEnumString(ceh);
          ribBT.ToolTip = PRIRONOR.Util.EnumUtil.GetEnumLongDescription(ceh);
          var i = ribScanExtendedHours.Items.Add(ribBT);
          if (ScanShowExtendedHours == ceh)
          {
            selInd = i;
          }

          if (defaultExH == ceh)
          {
            ((RibbonButton)ribScanExtendedHours.Items[iDefault]).Text = $"Default ({ribBT.Text})";
            ribScanExtendedHours.Items[iDefault].ToolTip = $"Default ({ribBT.ToolTip})";
          }
        }

        ribScanExtendedHours.SelectedIndex = selInd;

        ribScanExtendedHours.GripHandleVisible = ribScanExtendedHours.Items.Count > ribScanExtendedHours.MaxDropDownItems;

      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
      }
    }

        /// <summary>
        /// Rebuilds the frequency menu for the current data mode, first moving ScanChartFreq into
        /// that mode, then adding one toggle button per offered value and marking the current one.
        /// </summary>
        private void PopulateRibScanFreq()
        {
            ribScanFreq.Items.BeginUpdate();
            try
            {
                ribScanFreq.Items.Clear();

                PRIRONOR.Shared.ChartFrequency[] freqValues = null;

                if (ScanHistorical)
                {
                    // Hist Freq

                    freqValues = MTChartUtil.GetFreqDisplayHistValues(ScanChartType);
                }
                else
                {
                    // Intraday

                    freqValues = MTChartUtil.GetFreqDisplayIntradayValues(ScanChartType);
                }

                // A Tick frequency counts as intraday and any other type as historical. Example:
                // switching to historical while on a Tick frequency saves it in
                // _lastScanIntradayFreq and restores _lastScanHistFreq, or the first historical
                // value if none was saved.
                if (ScanHistorical)
                {
                    if (ScanChartFreq.FreqType == PRIRONOR.Shared.MTChartFreqType.Tick)
                    {
                        // current type is intraday, not allowed to switch to hist
                        _lastScanIntradayFreq = ScanChartFreq;
                        ScanChartFreq = _lastScanHistFreq ?? freqValues[0];
                    }
                }
                else
                {
                    if (ScanChartFreq.FreqType != PRIRONOR.Shared.MTChartFreqType.Tick)
                    {
                        // current type is hist, not allowed to switch to intraday
                        _lastScanHistFreq = ScanChartFreq;
                        ScanChartFreq = _lastScanIntradayFreq ?? freqValues[0];
                    }
                }

                string postTxt = null;
                Keys shortCut;
                foreach (var val in freqValues)
                {
                    if (ScanHistorical)
                        shortCut = MTChartUtil.GetFreqHistShortcut(val);
                    else
                        shortCut = MTChartUtil.GetFreqIntradayShortcut(val);

                    var item = new RibbonToggleButton()
                    {
                        Name = val.ToString(),
                        Tag = val,
                        SelectableInListItem = false,
                        CanDepress = true,
                        ToggleGroupName = "Freq",
                        ShortcutKeys = shortCut,
                    };

                    // A Value of 0 marks the custom entry, which opens the custom drop-down
                    // instead of setting a frequency.
                    if (val.Value == 0)
                    {
                        // Custom Frequency
                        item.Text = "Custom ...";
                        item.CanBeAddedToQat = false;
                    }
                    else
                    {
                        item.Text = val.ToString();
                    }

                    if (val.Value == 0)
                        item.ShortcutKeyDisplayString = "Ctrl+0 & Ctrl+=";

                    item.Click += RibScanFreq_Click;

                    ribScanFreq.Items.Add(item);

                    // Buttons are compared by equality with ScanChartFreq; the matching one starts
                    // pressed.
                    if (val == ScanChartFreq)
                    {
                        item.Pressed = true;
                        postTxt = item.Text;
                    }
                }

                // When no offered button matches, the current frequency is a custom one, and the
                // last used custom frequency for this mode is loaded from settings.
                if (string.IsNullOrWhiteSpace(postTxt))
                {
                    // Scan frequency not one of the offered frequencies.
                    LastScanCustFrequency = MTSettings.GetLastUsedChartFreq(ScanHistorical,
                      MTChartUtil.GetFreqType(ScanChartType), ScanChartFreq);
                    postTxt = $"{LastScanCustFrequency}";
                }

                // Sets the pressed state and the "FREQ:" summary text from ScanChartFreq.
                UpdateRibScanChartFreq();

                ribScanFreq.GripHandleVisible = ribScanFreq.Items.Count > ribScanFreq.MaxDropDownItems;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error,
                 MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
            }
            finally
            {
                // EndUpdate runs in finally so it always pairs with the BeginUpdate above, even
                // after an error.
                ribScanFreq.Items.EndUpdate();
            }
        }

        /// <summary>
        /// Handles a click on any frequency button: it keeps the clicked toggle pressed so a second
        /// click does not release it, ignores the frequency already in use, and sends the custom
        /// entry to ShowCustFrequency.
        /// </summary>
        private void RibScanFreq_Click(object sender, EventArgs e)
        {
            try
            {
                var ribBT = sender as RibbonItem;
                if (ribBT == null || !(ribBT.Tag is PRIRONOR.Shared.ChartFrequency))
                    return;

                if (ribBT is RibbonToggleButton ribTBT)
                    ribTBT.Pressed = true;

                var chartFreqVal = (PRIRONOR.Shared.ChartFrequency)ribBT.Tag;
                if (ScanChartFreq == chartFreqVal)
                    return;

                if (chartFreqVal.Value == 0)
                {
                    // Custom .....
                    ShowCustFrequency();
                    return;
                }

                SetScanChartFrequency(chartFreqVal);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error,
                 MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
            }
        }

        /// <summary>
        /// Values of 0 or below are ignored, so the custom marker never becomes the scan frequency;
        /// the result of value.Copy() is stored, not the instance passed in.
        /// </summary>
        private void SetScanChartFrequency(PRIRONOR.Shared.ChartFrequency value)
        {
            if (value.Value <= 0)
                return;

            ScanChartFreq = value.Copy();
            UpdateRibScanChartFreq();
        }

        /// <summary>
        /// Presses the button whose tagged frequency equals ScanChartFreq and releases the buttons
        /// before it, stopping at the match. Example: a match labelled "5 Min" gives the text
        /// "FREQ:5 Min"; with no match, such as a custom frequency, the frequency's own string is
        /// shown.
        /// </summary>
        private void UpdateRibScanChartFreq()
        {
            var chartFreqVal = ScanChartFreq;
            var ribSummaryTxt = "FREQ:";

            // Reset all buttons and locate the button for the frequency
            foreach (var ribItem in ribScanFreq.Items)
            {
                if (!(ribItem is RibbonToggleButton rtButton))
                    continue;

                if (rtButton.Tag is PRIRONOR.Shared.ChartFrequency freqVal && freqVal == chartFreqVal)
                {
                    rtButton.Pressed = true;
                    ribScanFreq.Text = $"{ribSummaryTxt}{rtButton.Text}";
                    return;
                }
                else
                {
                    rtButton.Pressed = false;
                }
            }

            ribScanFreq.Text = $"{ribSummaryTxt}{chartFreqVal}";
        }


        /// <summary>
        /// Opens the custom-frequency drop-down once; a second request only focuses the open one.
        /// It opens at the cursor if that lies over the grid, else 2 pixels inside the grid's
        /// top-left corner. The closing handlers, not this method, apply the result.
        /// </summary>
        private void ShowCustFrequency()
        {
            string title = $"Chart Custom {MTChartUtil.GetFreqDisplayName(ScanChartType)}";
            FormWaitCursor = true;
            try
            {
                if (custFreqHost != null)
                {
                    custFreqHost.Focus();
                    return;
                }

                WinHost.DialogButtons buttons = WinHost.DialogButtons.Default;
                // The Default value above is overwritten; the drop-down always offers OK and
                // Cancel.
                buttons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;

                var loc = Cursor.Position;
                var clientRect = QuoteGrid.RectangleToScreen(QuoteGrid.ClientRectangle);
                if (!clientRect.Contains(loc))
                {
                    loc = new Point(clientRect.Left + 2, clientRect.Top + 2);
                }

                var freqType = MTChartUtil.GetFreqType(ScanChartType);
                // Never want EOD freq type when on Hist.
                if (ScanHistorical && freqType == PRIRONOR.Shared.MTChartFreqType.EOD)
                    freqType = PRIRONOR.Shared.MTChartFreqType.Minute;

                // The drop-down starts from the last custom frequency, or from the value stored in
                // settings when none has been chosen here yet.
                custFreqHost = WinHost.OpenDropDown(this, loc, ToolStripDropDownDirection.BelowRight, typeof(ChartFreqCustSelector),
                    new object[] { (LastScanCustFrequency.Value == 0 ? MTSettings.GetLastUsedChartFreq(ScanHistorical, freqType, ScanChartFreq) : LastScanCustFrequency), freqType },
                    title, false, buttons);

                custFreqHost.ResultOnClose = DialogResult.OK;
                // OK with no change applies the value the box opened with.
                custFrequencyValue = (PRIRONOR.Shared.ChartFrequency)custFreqHost.Params[0];
                custFreqHost.ParameterChanged += custFreqHost_ParameterChanged;
                custFreqHost.FormClosed += custFreqHost_FormClosed;
                return;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error,
                 MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, exception: ex);
            }
            finally
            {
                FormWaitCursor = false;
            }
        }

        /// <summary>
        /// Tracks edits in the open drop-down: changes without a property name are logged and
        /// ignored, otherwise the first parameter becomes the working custom value.
        /// </summary>
        private void custFreqHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            var whost = sender as WinHost;
            if (whost == null)
                return;

            var parmVals = whost.Params;

            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(GROUP_COUNTER_INC))
                    Trace.WriteLine("PARAMETER CHANGED: NULL PARAM ID ", "~INF~");
                return;
            }

            if (MTLogging.Level(GROUP_COUNTER_INC))
                Trace.WriteLine($"PARAMETER CHANGED: Name=\"{e.PropertyName}\"", "~INF~");

            if (parmVals.Length >= 1)
            {
                custFrequencyValue = (PRIRONOR.Shared.ChartFrequency)parmVals[0];
            }
        }

        /// <summary>
        /// On OK the working value is saved as the last custom frequency, stored in settings for
        /// this mode and applied through SetScanChartFrequency, which still ignores a Value of 0.
        /// On any result the host is disposed and cleared so a new drop-down can open.
        /// </summary>
        private void custFreqHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (custFreqHost == null)
                return;

            if (MTLogging.Level(GROUP_COUNTER_INC))
                Trace.WriteLine($"Scan Cust Frequency - Closed with {custFreqHost.DialogResult}", "~INF~");

            if (custFreqHost.DialogResult == DialogResult.OK)
            {
                LastScanCustFrequency = custFrequencyValue;
                MTSettings.SetLastUsedChartFreq(ScanHistorical, MTChartUtil.GetFreqType(ScanChartType), custFrequencyValue);
                SetScanChartFrequency(custFrequencyValue);
            }

            custFreqHost.Dispose();
            custFreqHost = null;
        }

        /// <summary>
        /// Only the first selections do work: the build is posted to the UI queue, and the posted
        /// callback does nothing if the window has closed in the meantime.
        /// </summary>
        private void ribbonTabScanner_Select(object sender, EventArgs e)
        {
            if (_scannerTabInitialized)
                return;

            UIPost(_ =>
            {
                if (IsClosed || IsDisposed)
                    return;

                _setScanControls();

            });
        }

        // ReSharper disable once InconsistentNaming
        private void _setScanControls()
        {
            try
            {
                PopulateRibScanExtendedHours();
                PopulateRibScanFreq();

                switch (ScanDisplayType)
                {
                    case MTScanDisplayType.Filter:
                        ribScanTypeFilter.Pressed = true;
                        break;
                    case MTScanDisplayType.Display:
                        ribScanTypeFilter.Pressed = false;
                        break;
                }

                if (!String.IsNullOrWhiteSpace(CurrentScanID))
                {
                    scanPopulateNeeded = true;
                    PopulateScanList();
                }

                ribCBScanAutoBackfill.Checked = ScanAutoBackfill;
                ribCBScanAutoRestart.Checked = ScanAutoRestart;
                ribScanDataHist.Pressed = ScanHistorical;
                ribScanDataIntraday.Pressed = !ScanHistorical;
                ribScanHA.Checked = ScanHA;
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the finally block still marks the tab as set up,
                // so no further attempt is made.
                var terr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: ex);
                MTError.AddError(terr);
            }
            finally
            {
                _scannerTabInitialized = true;
            }
        }

        /// <summary>
        /// Cleared by ribCmbScanList_SelectedIndexChanged whenever a different scan is chosen.
        /// </summary>
        private PRIRONOR.Charting.IndParamValueCollection ScanIndValues;


        #endregion

    }
}
