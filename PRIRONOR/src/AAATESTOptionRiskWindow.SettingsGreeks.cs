/*
 * Ribbon handlers and chart logic for an option risk window. They save and load the window's
 * settings layout through file dialogs and a recent-files list, and build a new portfolio from the
 * enabled rows of the grid. They also rebuild the profit/loss chart: ResetTheChart refreshes
 * implied volatilities and entry prices from quotes, picks a spot price, and adds one series per
 * active line by stepping the underlying price in 0.5 increments. It then resets the scroll bar,
 * redraws, and has RecalcGreeksForChart fill each x label through CalcAllGreeksForPrice. The
 * shared state is the Opt list, the chart's ten date and volatility line slots, LayoutParams and
 * the InLoadSettings flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PRIRONOR.RegWin;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using C1.Win.C1Ribbon;
using C1.Win.C1Input;
using C1.Win.C1FlexGrid;
using C1.Win.C1SuperTooltip;
using C1.Win.C1List;


namespace PRIRONOR
{
  public partial class AAATESTOptionRiskWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
    #region data

    /// <summary>
    /// Created lazily on the first get. If the constructor itself throws, the error is logged, null
    /// is returned and the next get tries again. If a later setup step throws, the partly
    /// configured tooltip is kept and returned from then on.
    /// </summary>
    public C1SuperTooltip WinToolTip
      {
      get
        {
        if (_WinToolTip == null)
          {
          try
            {
            _WinToolTip = new C1SuperTooltip();
            // Link clicks in tooltip content go to the application-wide link handler.
            _WinToolTip.LinkClicked += MTSettings.CurrentApp.LinkLabel_LinkClicked;
            _WinToolTip.InitialDelay = 0;
            _WinToolTip.ReshowDelay = 700;
            _WinToolTip.UseFading = false;
            _WinToolTip.AutomaticDelay = 0;
            _WinToolTip.AutoPopDelay = 50;
            _WinToolTip.HitTestVisible = false;
            _WinToolTip.IsBalloon = false;
            _WinToolTip.RoundedCorners = true;
            _WinToolTip.UseFading = false;
            _WinToolTip.MaximumWidth = 500;

            // Theming is applied after all the settings above, so the theme sees the configured
            // control.
            MTRibbonForm.ThemeTheControl(this, _WinToolTip);
            }
          catch (Exception Ex)
            {
            MTErrorObj Err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                MTErrorObj.Actions.Log, null, null, Ex, null);

            MTError.AddError(Err);
            }
          }

        return _WinToolTip;
        }
      }

    #endregion

    /// <summary>
    /// True when at least one entry in Opt is enabled, whether or not it is an option;
    /// ResetTheChart builds series only when this holds.
    /// </summary>
    bool HasOpt
      {
      get
        {
        return Opt.Exists(X => X.Enabled);
        }
      }


    /// <summary>
    /// Spreads numlines lines evenly over the fixed ten slots. For example, with numlines 3 over a
    /// 20-day span and volatility 0.10 to 0.30, days is 20 / 2 = 10 and vol is 0.10, so the lines
    /// fall on day 0, 10 and 20 and at 0.10, 0.20 and 0.30.
    /// </summary>
    public void InitializeChartLines(int numlines, bool IsDate, DateTime MinDate, DateTime MaxDate, double MinVol, double MaxVol)
      {
      // The check for a single line avoids dividing by zero. The integer division truncates, so a
      // 21-day span over 3 lines still steps 10 days and the last line lands on day 20.
      int days = numlines == 1 ? 0 : (MaxDate - MinDate).Days / (numlines - 1);
      double vol = numlines == 1 ? 0 : (MaxVol - MinVol) / (numlines - 1);

      // Assumes both line arrays hold at least ten entries; any numlines above ten is capped by
      // this loop, and slots at or past numlines are deactivated.
      for (int i = 0; i < 10; i++)
        {
        Chart.VolLines[i].IsDate = false;
        Chart.DateLines[i].IsDate = true;
        if (i < numlines)
          {
          Chart.VolLines[i].Volatility = MinVol;
          Chart.VolLines[i].Active = true;
          Chart.DateLines[i].Date = MinDate.AddDays(days * i);
          Chart.DateLines[i].Active = true;
          MinVol += vol;
          // Each accumulated volatility is rounded to the nearest 0.01 so that repeated
          // floating-point addition does not drift; the rounding applies to the value used by the
          // next line.
          MinVol = Math.Round(MinVol / 0.01) * 0.01;
          }
        else
          {
          Chart.VolLines[i].Active = false;
          Chart.DateLines[i].Active = false;
          }
        }
      }
    void ribSettingsLoad_Click(object sender, EventArgs e)
      {
      try
        {
        LoadOptRiskSettings();
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
        }
      }
    void ribSettingsMakePort_Click(object sender, EventArgs e)
      {
      // Callback handed to the text-entry dialog, which calls it with the entered name; the bool
      // argument is not used. A blank or whitespace name creates nothing.
      Action<string, bool> CreatePort = (name, dummy) =>
          {
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                    return;
                PortfolioSimple NewPortfolio = new PortfolioSimple(name);
                // Walks every grid row; rows for which GetRowOptionRiskInfo returns null, and
                // disabled entries, are skipped.
                for (int i = 0; i < Grid.Rows.Count; i++)
                {
                    OptionRiskInfo ORI = GetRowOptionRiskInfo(i);
                    if (ORI != null)
                    {
                        if (ORI.Enabled)
                        {
                            string OptionSymbol = ORI.Symbol;
                            PortItem item = new PortItem(OptionSymbol);
                            item.QTY = ORI.Qty;
                            item.Paid = ORI.AtPrice;
                            // Each item records the row's quantity, AtPrice as the price paid and
                            // the current UTC time as its purchase date.
                            item.PurchaseDate = DateTime.UtcNow;
                            NewPortfolio.AddSymbol(item, true);
                        }
                    }
                }
                NewPortfolio.StreamerID = StreamerID;
                NewPortfolio.QuotesActive = true;

                // The portfolio is registered and its window opened only if at least one enabled
                // row was added.
                if (NewPortfolio.Count > 0)
                {
                    MTSettings.Portfolios.Add(NewPortfolio);
                    MTContentWindow.CreateInThread(typeof(PortfolioWindow), new MTSymbol(NewPortfolio.PortID), false, null, null, false, true, false);
                }
            }
            catch (Exception Ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
            }
        };

      // Places the name dialog relative to the window's centre, 300 pixels left and 30 up, then
      // converts that point to screen coordinates.
      Point ScreenPoint = new Point();
      ScreenPoint.X = this.Width / 2 - 300;
      ScreenPoint.Y = this.Height / 2 - 30;
      ScreenPoint = this.PointToScreen(ScreenPoint);
      TextEntrySelector.ShowCustText(this, "", CreatePort, ScreenPoint,
          MTTranslate.Main.GetMiscString("NAMENEWPORTCAP", "Name the new portfolio", true), MTTranslate.Main.GetMiscString("NAMENEWPORTDESCORA", "Name the new portfolio to create from this set of options", true),
          MTTranslate.Main.GetMiscString("NAME", "Name", true) + ":", null, "ABCDEFGHIJKLMNOPQRSTUVWZYZABCDEFGHIJKWZYZABCDEFGHIJ", TextEntrySelector.EntryType.Text, DialogResult.OK, LookupSymbols.Source.TCLookup, false);
      }

    void ribSettingsSave_Click(object sender, EventArgs e)
        {
        SaveOptRiskSettings();
        }

    void ribSettingsSaveItem_Click(object sender, EventArgs e)
      {
      try
        {
        // The sender is the recent-file button built by PopulateRibOptSettings, whose Tag carries
        // the RecentFileItem; any other sender or tag is ignored.
        RibbonItem theItem = sender as RibbonItem;
        if (theItem == null) return;

        RecentFileItem Item = theItem.Tag as RecentFileItem;
        if (Item == null) return;

        SaveOptRiskSettings(Item.FilePath);
        // Re-adding the path keeps this file in the recent layout list after an overwrite.
        MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, Item.FilePath);
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
        }
      }

    void ribSettingsLoadItem_Click(object sender, EventArgs e)
      {
      try
        {
        RibbonItem theItem = sender as RibbonItem;
        if (theItem == null) return;

        RecentFileItem Item = theItem.Tag as RecentFileItem;
        if (Item == null) return;

        // A recent entry that fails to load is deleted from the list; one that loads has its
        // last-used mark updated.
        if (LoadOptRiskSettings(Item.FilePath))
          {
          Item.UpdateLastUsed();
          }
        else
          {
          MTSettings.RecentFileDelete(MTSettings.RecentFileType.OptRiskLayout, Item.NodeID);
          }
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
        }
      }

    void ribSettingsLoad_DropDown(object sender, EventArgs e)
      {
      // The sender is cast without a null check, so this handler expects to be wired only to a
      // RibbonSplitButton.
      RibbonSplitButton where = sender as RibbonSplitButton;

      // The header label is inserted after the list is populated, so the grip-handle comparison
      // counts it as one more item. With no recent files the plain open dialog is shown instead.
      PopulateRibOptSettings(where.Items, new EventHandler(ribSettingsLoadItem_Click));
      if (where.Items.Count > 0)
        {
        where.Items.Insert(0, new RibbonLabel("Recent Settings"));
        where.GripHandleVisible = where.Items.Count > where.MaxDropDownItems;
        }
      else ribSettingsLoad_Click(sender, e);

      }
    void ribSettingsSave_DropDown(object sender, EventArgs e)
      {
      RibbonSplitButton where = sender as RibbonSplitButton;

      // Same pattern as the load drop-down; with no recent files the Save As dialog opens
      // directly.
      PopulateRibOptSettings(where.Items, new EventHandler(ribSettingsSaveItem_Click));
      if (where.Items.Count > 0)
        {
        where.Items.Insert(0, new RibbonLabel("Save As ..."));
        where.GripHandleVisible = where.Items.Count > where.MaxDropDownItems;
        }
      else ribSettingsSave_Click(sender, e);
      }

    void SaveOptRiskSettings()
      {
      using (SaveFileDialog dlg = new SaveFileDialog())
        {
        dlg.DefaultExt = "layout";
        dlg.AddExtension = true;
        // This later assignment is the default extension in effect for the dialog.
        dlg.DefaultExt = "OptRiskLayout";
        dlg.Filter = string.Format("Option Risk Settings (*.{0})|*.{0}|All files (*.*)|*.*", "OptRiskLayout");
        dlg.FilterIndex = 1;
        dlg.RestoreDirectory = false;
        dlg.OverwritePrompt = true;

        // The user save path is used as the starting folder only until the first dialog ends with
        // OK, which clears FileDlgFirstTime.
        if (MTSettings.FileDlgFirstTime)
          {
          dlg.InitialDirectory = MTSettings.UserSavePath;
          }

        DialogResult result = DialogResult.Cancel;
        // Other registered windows are disabled while the modal dialog is up; the finally block
        // re-enables them even if showing the dialog throws.
        MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, false, false, false);
        try
          {
          BringToFrontSafe(false, false, false, false);
          result = dlg.ShowDialog();
          }
        finally
          {
          MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, true, false, false);
          }

        if (result == DialogResult.OK)
          {
          MTSettings.FileDlgFirstTime = false;
          SaveOptRiskSettings(dlg.FileName);
          MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, dlg.FileName);
          }
        }
      }

    public void SaveOptRiskSettings(string FileName)
      {
      // Empty or whitespace names are ignored. Otherwise the layout is serialized and written as
      // UTF-8 bytes.
      if (string.IsNullOrWhiteSpace(FileName)) return;
      MTLayoutOptionRisk OptRiskLayout = (MTLayoutOptionRisk)LayoutParams.DeepClone();       // clone the layout so the correct name can be saved in the file	
      string LayoutString = Serializer.Serialize(OptRiskLayout, false, false);

      MTFiles.SaveFileNoHeader(FileName, UTF8Encoding.UTF8.GetBytes(LayoutString), true, true);
      }

    void LoadOptRiskSettings()
      {
      // Mirrors the save dialog flow, but the file is added to the recent list only when
      // LoadOptRiskSettings reports success.
      using (OpenFileDialog dlg = new OpenFileDialog())
        {
        dlg.AddExtension = true;
        dlg.DefaultExt = "OptRiskLayout";
        dlg.Filter = string.Format("Option Risk (*.{0})|*.{0}|All files (*.*)|*.*", "OptRiskLayout");
        dlg.FilterIndex = 1;
        dlg.RestoreDirectory = false;

        if (MTSettings.FileDlgFirstTime)
          {
          dlg.InitialDirectory = MTSettings.UserSavePath;
          }

        DialogResult result = DialogResult.Cancel;
        MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, false, false, false);
        try
          {
          BringToFrontSafe(false, false, false, false);
          result = dlg.ShowDialog();
          }
        finally
          {
          MTManagedWindow.RegWinManager.AllWindowsEnable(WinID, true, false, false);
          }

        if (result == DialogResult.OK)
          {
          MTSettings.FileDlgFirstTime = false;
          if (LoadOptRiskSettings(dlg.FileName))
            {
            MTSettings.RecentFileAdd(MTSettings.RecentFileType.OptRiskLayout, dlg.FileName);
            }
          }
        }
      }

    /// <summary>
    /// Returns true only when a layout object is read from the file; a null result, a missing file
    /// or any other exception returns false. InLoadSettings stays set for the whole attempt and is
    /// cleared in finally on every path.
    /// </summary>
    bool LoadOptRiskSettings(string FileName)
      {
      try
        {
        InLoadSettings = true;
        MTLayoutOptionRisk OptRiskLayout = MTFiles.LoadObjectFile<MTLayoutOptionRisk>(FileName, null, true);

        if (OptRiskLayout != null)
          {
          // The loaded layout is cloned and given the current window placement, so loading
          // settings does not move or resize the window.
          MTLayoutOptionRisk Layout = (MTLayoutOptionRisk)OptRiskLayout.DeepClone();
          MTLayoutOptionRisk CurrentLayout = (MTLayoutOptionRisk)this.LayoutParams;
          Layout.WinPlacement = CurrentLayout.WinPlacement;

          Layout.UpdateLastUsed();
          // A layout without an underlying symbol gets the literal "**NA**". Symbol is assigned
          // before LayoutParams, and OnLayoutLoaded runs last, after both are in place.
          string OptRiskSymbol = Layout.UnderlyingSymbol ?? "**NA**";
          Symbol = new MTSymbol(OptRiskSymbol);
          LayoutParams = Layout;
          OnLayoutLoaded();
          return true;
          }
        else
          {
          DialogResult Result = TaskDialog.TaskDialog.ShowTaskDialogBox(null,
              string.Format("{0} - Unable to load the Option Risk Settings", "ChartPattern Trader"), "The specified Settings could not be loaded",
              string.Format("Unable to load the Option Risk Settings from file: \"{0}\"", FileName), null, null, null, null, null,
              TaskDialog.eTaskDialogButtons.OK, TaskDialog.eSysIcons.Information, TaskDialog.eSysIcons.Question);
          return false;
          }
        }
      catch (FileNotFoundException FNFEx)
        {
        // A missing file is reported as a medium-severity user error; every other failure is
        // reported as high severity with the exception message in the text.
        MTErrorObj Err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium,
            MTErrorObj.Actions.UserError, string.Format("Unable to load the Option Risk Settings file \"{0}\".  The file is no longer at the specified location.", FileName), null, FNFEx, null);

        MTError.AddError(Err);
        }
      catch (Exception Ex)
        {
        MTErrorObj Err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.ShowToUser,
            string.Format("Unable to load the Option Risk Settings file \"{0}\".  An error occurred: {1}", FileName, Ex.Message), null, Ex, null);

        MTError.AddError(Err);
        }
      finally
        {
        InLoadSettings = false;
        }
      return false;
      }

    void PopulateRibOptSettings(RibbonItemCollection Items, EventHandler ClickHandler)
      {
      try
        {
        List<RecentFileItem> RecentLayoutFiles = null;
        RecentLayoutFiles = MTSettings.GetRecentFiles(MTSettings.RecentFileType.OptRiskLayout);
        // Existing items are cleared only after the recent list has been fetched, so a failure
        // inside GetRecentFiles leaves the old items in place.
        Items.Clear();
        foreach (RecentFileItem Item in RecentLayoutFiles)
          {
          // Each button stores its RecentFileItem in Tag; the click handlers read it back to get
          // the path and NodeID.
          RibbonButton rb = new RibbonButton() { Name = Item.NodeID, Text = Item.Name, Tag = Item, SelectableInListItem = false, CanBeAddedToQat = false };
          rb.Click += new EventHandler(ClickHandler);
          Items.Add(rb);
          }
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.ShowToUser, null, null, Ex, null);
        }
      }

    /// <summary>
    /// Sets the scroll range to three chart widths, starting one width left of the current minimum
    /// and never below 0. Here MaximumX holds the low end and MinimumX the high end. For example,
    /// chart 80 to 120 gives Range 40, a range of 40 to 160, position 80 and page 40.
    /// </summary>
    void ResetScrollBarToChart()
      {
      if (Control.MouseButtons == MouseButtons.Left)
        return;         // don't move the chart scroll when the mouse is down - it causes issues when resizing the chart outline
      double Range = Chart.MaximumX - Chart.MinimumX;
      double MaximumX = Math.Max(0, Chart.MinimumX - Range);
      double MinimumX = MaximumX + 3.0 * Range;
      MainScrollBar.DrawNonFlush = false;
      MainScrollBar.SetRange(MaximumX, MinimumX, Chart.MinimumX, Range, false, false, false, false);
      MainScrollBar.Refresh();
      }  
    /// <summary>
    /// Sums the position's Greeks and maintenance at lab.Price for the given date. The sign is +1
    /// for buys and -1 for sells. Delta, theta and gamma are scaled by Qty times 100, vega by Qty
    /// alone, and only enabled option entries count.
    /// </summary>
    void CalcAllGreeksForPrice(DateTime DateForCalc, ref OptionsPLChart.LabelColumn lab)
      {
      // The label fields are zeroed first because the loop below only adds to them.
      lab.Delta = 0;
      lab.Theta = 0;
      lab.Gamma = 0;
      lab.Vega = 0;
      lab.Maint = 0;
      double Rate = ZeroRiskRate / 100.0;
      if (lab.Delta == 0.0)  // just to have an if...
        {
        List<OptionRiskInfo> OPTCopy = new List<OptionRiskInfo>(Opt);     // protect from changes while we loop
        foreach (OptionRiskInfo ORI in OPTCopy)
          {
          int is1 = ORI.BuySell ? 1 : -1;
          if (ORI.IsOption && ORI.Enabled)
            {
            double Volatility = ORI.Volatility;
            if (ORI.Volatility == 0) ORI.Volatility = 0.0001;
            // Converts the time to expiration into years by dividing minutes by 525600, the
            // minutes in a 365-day year. For example, 30 days is 43200 minutes, or about 0.0822
            // years.
            double DaysToExp = (ORI.Exp.Ticks - DateForCalc.Ticks) / TimeSpan.TicksPerMinute / 525600.0;
            if (ORI.Call) lab.Delta += is1 * ORI.Qty * 100 * OptionRiskInfo.blsdeltaCall(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            else lab.Delta += is1 * ORI.Qty * 100 * OptionRiskInfo.blsdeltaPut(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            if (ORI.Call) lab.Theta += is1 * ORI.Qty * 100 * OptionRiskInfo.blsthetaCall(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            else lab.Theta += is1 * ORI.Qty * 100 * OptionRiskInfo.blsthetaPut(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            lab.Gamma += is1 * ORI.Qty * 100 * OptionRiskInfo.blsgamma(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            lab.Vega += is1 * ORI.Qty * OptionRiskInfo.blsvega(lab.Price, ORI.Strike, Rate, DaysToExp, Volatility, ORI.Yield);
            // A long position's maintenance is its premium times 100 times Qty.
            if (ORI.BuySell)
              {
              double Prem = ORI.OptionPrice(lab.Price, DateForCalc, Rate);
              lab.Maint += Prem * 100 * ORI.Qty;
              }
            else
              {
              double Prem = ORI.OptionPrice(lab.Price, DateForCalc, Rate);
              // A short position takes the largest of three per-share amounts times 100 times Qty.
              // For example, with price 100, out-of-the-money 5 and premium 2 on a call, these are
              // 17, 12 and 2.5, so 1700 per contract.
              double Maint1 = (0.2 * lab.Price - ORI.OutOfTheMoney(lab.Price) + Prem) * 100 * ORI.Qty;
              double Maint2 = ORI.Call ? (0.1 * lab.Price + Prem) * 100 * ORI.Qty : (0.1 * ORI.Strike + Prem) * 100 * ORI.Qty;
              double Maint3 = (0.5 + Prem) * 100 * ORI.Qty;
              lab.Maint += Math.Max(Maint1, Math.Max(Maint2, Maint3));
              }
            }
          }
        }
      }

    void RecalcGreeksForChart()
      {
      try
        {
        // Greeks use the ribbon date unless lines step by date, in which case the selected line's
        // date is used.
        DateTime DateForCalc = ribDate.Value;
        if (LinesByDate)
          {
          DateForCalc = Chart.DateLines[SelectedLine].Date;
          }
        for (int i = 0; i < Chart.NumXLabels; i++)
          {
          try
            {
            // Each label is copied, filled by ref and stored back into XLabels, so the result
            // reaches the chart even if LabelColumn is a value type. A failure on one label is
            // logged with its index, and the other labels are still computed.
            OptionsPLChart.LabelColumn lab = Chart.XLabels[i];
            CalcAllGreeksForPrice(DateForCalc, ref lab);
            Chart.XLabels[i] = lab;
            }
          catch (Exception Ex)
            {
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log, string.Format("RecalcGreeksForChart: {0} / {1}", i, Chart.NumXLabels), null, Ex, null);
            }
          }
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.Log, null, null, Ex, null);
        }
      }

    void ResetTheChart()
      {
      // Assumed true and cleared below when the underlying or any enabled option lacks usable
      // quotes.
      HasDataToDisplayGraph = true;
      Chart.ErrorString = null;
      // The local copy converts the percentage rate to a fraction, for example 5 to 0.05, and
      // hides the property within this method.
      double ZeroRiskRate = this.ZeroRiskRate / 100.0;
      try
        {
        // With no underlying last price no series are built, but the final RedrawChart(true) still
        // runs.
        if (ChartLastPrice == 0)
          {
          if (MTLogging.Level(LogLevels.Detailed))
            Trace.WriteLine("OptionRiskWindow.ResetTheChart: NO Data - LAST");
          HasDataToDisplayGraph = false;
          }
        else
          {
          bool DataNotComplete = false;

          List<OptionRiskInfo> OPTCopy = new List<OptionRiskInfo>(Opt);     // protect from changes while we loop
          ribBtRemoveRow.Enabled = Opt.Count >0;
          // Quotes older than ten days count as missing data.
          DateTime tooOldQuote = MTSettings.UtcNowSynced.AddDays(-10);
          foreach (OptionRiskInfo ORI in OPTCopy)
            {
            if (ORI.Enabled == false)
              continue;
            SymbolData Data = ORI.SymData as SymbolData;
            ORI.Yield = (double)ribYield.Value / 100.0;
            if (ORI.IsOption)
              {
              // The break stops the pass at the first enabled option without usable data, so later
              // entries keep their previous volatility and AtPrice.
              if ((Data == null || Data.Last == 0) || Data.QuoteDate < tooOldQuote)
                {
                if (MTLogging.Level(LogLevels.Detailed))
                  Trace.WriteLine("OptionRiskWindow.ResetTheChart: NO Data - " + ORI.Symbol);
                HasDataToDisplayGraph = false;
                break;
                }
              // Implied volatility comes from the bid/ask midpoint when bid plus ask is nonzero,
              // else from the last price, else from the previous close. Bid 1.9 and ask 2.1 give
              // 2.0.
              if (Data.Bid + Data.Ask == 0)
                {
                if (Data.Last == 0)
                  ORI.Volatility = ORI.GetImpliedVolatility(ChartLastPrice, ZeroRiskRate, ORI.Yield, Data.PrevClose);
                else
                  ORI.Volatility = ORI.GetImpliedVolatility(ChartLastPrice, ZeroRiskRate, ORI.Yield, Data.Last);
                }
              else
                ORI.Volatility = ORI.GetImpliedVolatility(ChartLastPrice, ZeroRiskRate, ORI.Yield, (Data.Bid + Data.Ask) / 2.0);
              // A zero result is replaced by 0.001.
              if (ORI.Volatility == 0) ORI.Volatility = 0.001;
              }
            else
              DataNotComplete = true;
            if (ORATradingEnabled)
              {
              // With trading enabled, AtPrice follows the midpoint and is 0 when either bid or ask
              // is 0.
              if (Data == null || Data.Bid == 0 || Data.Ask == 0) ORI.AtPrice = 0;
              else
                {
                ORI.AtPrice = (Data.Bid + Data.Ask) / 2.0;
                if (ORI.AtPrice == 0)
                  ORI.AtPrice = Data.Last;
                }
              }
            }

          ribBtAddStock.Enabled = !DataNotComplete;

          Chart.XP.Clear();
          Chart.Series.Clear();
          DateTime FromDate = ribDate.Value;
          double VolChange = (double)ribVolatility.Value / 100.0;

          double PTUndSpot = SpotValue;
          // Without a spot value, the fallback averages every copied entry, enabled or not, using
          // AtPrice for stock and strike for options. Strikes 95 and 105 plus stock at 100 give
          // 100. The result is stored so later calls reuse it.
          if (PTUndSpot == 0)
            {
            double sum = 0;
            int num = 0;
            foreach (OptionRiskInfo ORI in OPTCopy)
              {
              num++;
              if (ORI.IsOption == false)
                {
                sum += ORI.AtPrice;
                }
              else
                sum += ORI.Strike;
              }

            if (num != 0)
              PTUndSpot = sum / num;
            else
              PTUndSpot = 0;
            SpotValue = PTUndSpot;
            }

          bool HasSeriesSet = false;
          OptLineDefinition[] Lines = LinesByDate ? Chart.DateLines : Chart.VolLines;

          int FirstActiveLine = -1;
          bool SelectedLineActive = false;
          int NumberOfLines = 0;
          bool ChartFirstTime = true;

          if (HasOpt)
            {
            // Only active slots count; a date line with zero ticks or a volatility line at
            // double.MinValue is skipped in the matching mode.
            for (int i = 0; i < 10; i++)
              {
              if (Lines[i].Active == false)
                continue;
              if (LinesByDate && Lines[i].Date.Ticks == 0)
                continue;
              if (!LinesByDate && Lines[i].Volatility == double.MinValue)
                continue;
              NumberOfLines++;
              if (FirstActiveLine == -1) FirstActiveLine = i;
              if (SelectedLine == i) SelectedLineActive = true;
              OptionPLSeries S = new OptionPLSeries(Lines[i], i);
              Chart.Series.Add(S);
              // PriceRadius is set once, while it is 0, to the larger of half of MINSPAN and 30%
              // of spot. A spot of 100 gives 30 when MINSPAN/2 is smaller, so the chart spans 70
              // to 130.
              if (PriceRadius == 0)
                PriceRadius = Math.Max(MINSPAN / 2.0, 0.3 * PTUndSpot);
              Chart.MinimumX = PTUndSpot - PriceRadius;
              Chart.MaximumX = PTUndSpot + PriceRadius;
              // Prices start at the radius low end, but at least 0.1, passed through Floor, and
              // step 0.5 while below spot plus radius. From 70 that gives 70, 70.5, and so on up
              // to 129.5.
              double x = Math.Max(PTUndSpot - PriceRadius, 0.1);
              x = Floor(x);

              while (x < PTUndSpot + PriceRadius)
                {
                // XP is filled only while building the first series; later series add y values for
                // the same x points.
                if (!HasSeriesSet)
                  Chart.XP.Add(x);
                double TotalValue = 0;
                foreach (OptionRiskInfo ORI in OPTCopy)
                  {
                  if (ORI.Enabled == false)
                    continue;
                  // ChartFirstTime covers only the first x point of the first series, so each
                  // symbol with an unusable volatility is added to ErrorString once.
                  if (ChartFirstTime && ORI.IsOption)
                    {
                    if (double.IsNaN(ORI.Volatility) || double.IsInfinity(ORI.Volatility) || ORI.Volatility == 0)
                      Chart.ErrorString += ORI.Symbol + " ";
                    }
                  // In date mode, volatility is shifted by the ribbon's change and P/L is taken at
                  // the line's date. In volatility mode it is shifted by the line's value at the
                  // ribbon date. Each shift is undone after its GetPL call so shifts never
                  // accumulate. Sells subtract their P/L.
                  if (LinesByDate)
                    {
                    double HoldVol = ORI.Volatility;
                    ORI.Volatility += VolChange;
                    if (ORI.BuySell)
                      TotalValue += ORI.GetPL(x, Lines[i].Date, ZeroRiskRate);
                    else
                      TotalValue -= ORI.GetPL(x, Lines[i].Date, ZeroRiskRate);
                    ORI.Volatility = HoldVol;
                    }
                  else
                    {
                    double HoldVol = ORI.Volatility;
                    ORI.Volatility += Lines[i].Volatility;
                    if (ORI.BuySell)
                      TotalValue += ORI.GetPL(x, FromDate, ZeroRiskRate);
                    else
                      TotalValue -= ORI.GetPL(x, FromDate, ZeroRiskRate);
                    ORI.Volatility = HoldVol;

                    }
                  }
                ChartFirstTime = false;

                S.YP.Add(TotalValue);
                x += 0.5;
                }
              HasSeriesSet = true;
              }
            Chart.SetMinMax();
            // When no line qualified, one line at today and volatility 0.01 is set up and the
            // method reruns. That line is active with nonzero ticks, so the rerun finds it.
            if (NumberOfLines == 0)
              {
              InitializeChartLines(1, LinesByDate, DateTime.Now.Date, DateTime.Now.Date, 0.01, 0.01);
              ResetTheChart();
              return;
              }
            }
          // An inactive selection moves to the first active line. That is -1 when no series was
          // built because HasOpt was false.
          if (!SelectedLineActive)
            SelectedLine = FirstActiveLine;
          ResetScrollBarToChart();
          RedrawChart(false);
          // Greeks are recalculated only after the series and x labels have been rebuilt and
          // redrawn.
          RecalcGreeksForChart();
          }
        RedrawChart(true);
        }
      catch (Exception Ex)
        {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
            MTErrorObj.Actions.Log, null, null, Ex, "ResetTheChart Stack Trace" + MiscUtil.StackTrace);
        }
      }

    /// <summary>
    /// Sums each entry's ExpirationPL at the given underlying price. Every entry in the passed list
    /// counts, including disabled ones, and an empty list gives 0.
    /// </summary>
    public double CalcPLValue(double UnderPrice, List<OptionRiskInfo> Opt)
      {
      double PLValue = 0;

      foreach (OptionRiskInfo Y in Opt)
        {
        PLValue += Y.ExpirationPL(UnderPrice);
        }
      return PLValue;
      }

    void MakeParamsVisByStep()
        {
        // Stepping by "+Volatility" shows the fixed-date picker; any other step shows the
        // volatility offset. This matches what ResetTheChart reads in each mode.
        if (ribStepBy.Text == "+Volatility")
          {
          ribDate.Visible = true;
          ribVolatility.Visible = false;
          }
        else
          {
          ribDate.Visible = false;
          ribVolatility.Visible = true;
          }
        }

    void ParamsMajorChange(object sender, EventArgs e)
        {
        // LinesByDate is true only for the exact text "Date". The chart is then fully rebuilt.
        LinesByDate = ribStepBy.Text == "Date";
        MakeParamsVisByStep();
        ResetTheChart();
        }

    void ParamsMinorChange(object sender, EventArgs e)
        {
        // The rate is kept as a percentage; ResetTheChart divides it by 100.
        ZeroRiskRate = (double)ribZeroRiskRate.Value;
        ResetTheChart();
        }

    void Grid_AfterEdit(object sender, RowColEventArgs e)
        {
        // The combo symbol data and the chart are refreshed only when ReadGridRow returns true.
        if (ReadGridRow(e.Row))
          {
          UpdateComboSymData();
          ResetTheChart();
          }
        }
    void Grid_ChangeEdit(object sender, EventArgs e)
      {
      }
    void Grid_LeaveEdit(object sender, RowColEventArgs e)
      {
      // Reads the row recorded in _editRow rather than a row from the event arguments, and
      // rebuilds the chart only when ReadGridRow returns true.
      if ( ReadGridRow(_editRow) ) 
        ResetTheChart();
      }

    }
    }
