using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.StoredData;
using PRIRONOR.Shared;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using C1.Win.C1Themes;
using Newtonsoft.Json.Linq;
using PRIRONOR.Config;
using PRIRONOR.Charting;
using System.Security.Claims;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class NewsWindow : MTContentWindow, IColorSchemeWin, ISharableObject
    {
        public static bool CreateInThread(Type type, MTSymbol symbol = null, MTLinkColor callerLinkColor = MTLinkColor.None, bool newInstance = false,
            Form owner = null, MTLayoutBase layout = null, bool synced = false, bool CatchThreadExceptions = true)
        {

            MTLayoutBase passedLayout = layout;

            // see if a window of this type already exists - display it if it does - regardless of symbol
            MTSymbol startSymbol = new MTSymbol("*ALL*");
            if ((symbol != null && symbol != startSymbol) || (layout != null && layout.Symbol != startSymbol))
            {
                startSymbol = new MTSymbol("**NA-PERSYMBOLNEWS**");

                SymbolData symData = SData.Current.AddSymbolItem(symbol ?? layout.Symbol);

                MTSymbol passedSymbol = symbol;
                MTSymbol passedLayoutSymbol = layout?.Symbol;

                PRIRONOR.RegWin.RegWindowRec existingWin = null;

                bool passedIsLinked = passedSymbol?.Symbol?.StartsWith("SymbolLink") ?? false;
                string linkMatch = $"{"SymbolLink"}:{callerLinkColor}";

                List<RegWindowRec> recs = MTManagedWindow.RegWinManager.GetRegWindows(type);
                if (recs != null)
                {
                    // remove windows we don't usually reuse
                    // should be loaded - not closed or being disposed
                    // do not use *ALL* (don't replace layout to *ALL*)
                    recs.RemoveAll(X => !(X.Win is NewsWindow &&
                            !(X.Win as NewsWindow).IsClosed &&
                            !(X.Win as NewsWindow).IsDisposed &&
                            !X.Symbol.StartsWith("*ALL*")) ||
                        (passedIsLinked && !X.Symbol.StartsWith("SymbolLink")));


                    if (recs.Count > 0 && !passedIsLinked)
                    {
                        recs.RemoveAll(X => X.Symbol.StartsWith("SymbolLink") && X.Symbol != linkMatch);
                    }

                    if (recs.Count == 1)
                        existingWin = recs[0];
                    else if (recs.Count > 1)
                    {
                        existingWin = recs.FirstOrDefault(X => !X.Symbol.StartsWith("SymbolLink"));
                    }

                }

                if (existingWin != null)
                {
                    if (layout == null)
                    {
                        layout = ((NewsWindow)existingWin.Win).LayoutParams;
                        ((MTLayoutNews)layout).PassedSymbol = passedSymbol.Symbol;

                        if (callerLinkColor != MTLinkColor.None && existingWin.Symbol == linkMatch)
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(callerLinkColor, symbol);

                    }

                    ((NewsWindow)existingWin.Win).LayoutParams = layout;
                    existingWin.Context.Post(a =>
                    {
                        if (existingWin.Win.WindowState == FormWindowState.Minimized)
                            existingWin.Win.WindowState = FormWindowState.Normal;

                        existingWin.Win.BringToFront(true);
                        MTSettings.ShowWindowLocator(existingWin.Win);
                    }, null);

                    return true;
                }

                if (layout == null)
                {
                    // non-specific symbol 

                    string namedLayout = MTSettings.GetNextAvailableFormSettings(type, startSymbol);
                    layout = MTSettings.GetWindowSettings(namedLayout);

                    if (layout == null)
                    {
                        layout = MTSettings.StoredWindows[GenerateDefaultStoredID(type)].DeepClone();
                        int instanceID = MTManagedWindow.RegWinManager.GetRegWindowsNextInstance(type, startSymbol.Symbol);
                        layout.InstanceID = instanceID;
                        layout.SymbolLinkColor = MTLinkColor.None;
                    }

                }

                // layout should never be null here
                if (layout != null)
                {
                    layout.Symbol = passedLayoutSymbol ?? passedSymbol;
                }

            }

            return MTContentWindow.CreateInThread(type, symbol, newInstance, owner, layout, synced, CatchThreadExceptions, passedLayout == null);

        }

        public override string StoredID
        {
            get
            {
                if (SymbolLinkColor == MTLinkColor.None)
                {
                    if (StrSymbol=="*ALL*")
                        return GenerateStoredID(GetType(), "*ALL*", InstanceID);
                    else
                        return GenerateStoredID(GetType(), "**NA-PERSYMBOLNEWS**", InstanceID);

                }
                else
                {
                    return GenerateStoredID(GetType(), LinkedSymbol, InstanceID);
                }
            }
        }



        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        public static bool AllowMultipleInstancesSTRINGREF { get; } = true;


        #region ISharableObject Implementation

        public ShareFlags SupportedSharing
        {
            get
            {
                ShareFlags flags = ShareFlags.SupportsImage;
                CellRange selCells = HeadlineGrid.Selection;
                if (selCells.TopRow == selCells.BottomRow)
                    flags |= ShareFlags.SupportsText | ShareFlags.SupportsTextShort;
                return flags;
            }
        }

        public Image GetShareImage(ShareAction shareParams)
        {
            return GetWindowImage(shareParams.ImageIncludeChrome, null, shareParams.OmitImageMarks ? null : MTSettings.ImageMark, MTMarkLocation.TopRight, null);
        }

        public string GetShareText(ShareAction shareParams)
        {
            if (_shareItem == null)
                return null;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(_shareItem.Headline);
            sb.Append(_shareItem.Source + ": " + _shareItem.TimestampStr);
            if (!String.IsNullOrWhiteSpace(_shareItem.Symbols))
            {
                sb.Append(": ");
                sb.Append(_shareItem.Symbols);
            }
            sb.AppendLine();

            if (!String.IsNullOrWhiteSpace(_shareItem.URL))
            {
                if (_shareItem.URL.Contains("::"))
                {
                    if (!shareParams.IsSetShortText)
                    {
                        sb.AppendLine("--------------------");
                        sb.Append(_shareItem.GetStory(shareParams.ShareType));
                    }
                }
                else
                    sb.AppendLine(_shareItem.URL);
            }

            return sb.ToString();
        }

        public string ShareFileBaseName => "News";

        public string ShareContentIdentifier => StrSymbol;

        public string ShareCaptionText => _shareItem?.Headline;

        private bool _prepareShare()
        {
            CellRange selCells = HeadlineGrid.Selection;
            if (selCells.TopRow != selCells.BottomRow)
            {
                _shareItem = null;
                return true; // we are not able to share yet - just dump out
            }

            NewsItem row = GetNewsItem(selCells.TopRow, true);
            if (row == null)
                return false;

            _shareItem = new NewsItemShare();
            _shareItem.Headline = GetCell(row, "HEADLINE", false);
            _shareItem.Source = GetCell(row, "SOURCE", false);
            _shareItem.Symbols = GetCell(row, "SYMBOLS", false);
            _shareItem.URL = GetCell(row, "URL", false);
            _shareItem.Desc = GetCell(row, null, false);
            _shareItem.TimestampStr = GetCell(row, "TIMESTAMP", false);

            _shareItem.RequestStory();

            return true;

        }

        #endregion

        private void ribBtFontGrow_Click(object sender, EventArgs e)
        {
            GridFontChange(0.5);
        }

        private void ribBtFontShrink_Click(object sender, EventArgs e)
        {
            GridFontChange(-0.5);
        }

        private void GridFontChange(double ChangeAmount)
        {
            // populate grid with new font sizes
            int HeadlinesTopRow = HeadlineGrid.TopRow;

            HeadlineGrid.FontSizeChange(FontSizeIncrease + (float)ChangeAmount);
            float fontSize = SymbolGrid.FontSizeChange(FontSizeIncrease + (float)ChangeAmount);

            if (FontSizeIncrease != fontSize)
            {
                FontSizeIncrease = fontSize;
                SaveView();
                UpdateDisplayFormats();
                if (colSymbol != null)
                    ResizeColumn(colSymbol.Index);
            }

            UpdateFontTootips();

            Populate();

            if (!PerSymbolView)
            {
                UIPost(a =>
                {
                    try
                    {

                        if (IsClosed || IsDisposed)
                            return;

                        if (HeadlinesTopRow >= HeadlineGrid.Rows.Fixed)
                            HeadlineGrid.TopRow = HeadlinesTopRow;
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, null);
                    }
                }, null, MTErrorObj.Actions.None);
            }

            CellToolTip.Font = HeadlineGrid.Font;
        }

        private void UpdateFontTootips()
        {
            String CurFontSizeMsg = SymbolGrid.CurrentFontSize.ToString("#0.##");
            String ChangeMsg = null;
            if (FontSizeIncrease != 0)
                ChangeMsg = " (" + FontSizeIncrease.ToString("+#0.##;-#0.##") + ")";

            StringBuilder tipTxt = new StringBuilder();
            tipTxt.Append("<table><tr><td><parm></parm></td><td><b><parm>Increase Font Size (CTRL+)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            tipTxt.Append("Current Font Size is " + CurFontSizeMsg + ChangeMsg);
            tipTxt.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontGrow.ToolTip = tipTxt.ToString();
            tipTxt.Clear();
            tipTxt.Append("<table><tr><td><parm></parm></td><td><b><parm>Decrease Font Size (CTRL-)</parm></b></td></tr></table><parm><hr noshade size=1 style='margin:2' color=#808080></parm><div style='margin:1 12'><parm>");
            tipTxt.Append("Current Font Size is " + CurFontSizeMsg + ChangeMsg);
            tipTxt.Append("</parm></div><parm></parm><table><tr>  <td><parm></parm></td>  <td><b><parm></parm></b></td></tr></table>");
            ribBtFontShrink.ToolTip = tipTxt.ToString();

        }

        public float FontSizeIncrease { get; set; }

        protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle)
        {
            base.OnVisualThemeChanged(NewStyle);

            base.UpdateRibbonItems((C1Theme C1Theme, RibbonItem item) =>
            {
                if (item == ribBtFontGrow || item == ribBtFontShrink)
                    return 0.99;
                return 0;
            },
            (C1Theme C1Theme, RibbonItem item) => 0.0);


            if (!(IsThemed))
                _cellToolTip = null;
            else
                ColorToolTip(CellToolTip, NewStyle);

            if (!(IsThemed))
            {
                SymbolGrid.SetColorScheme((string)null);
                HeadlineGrid.SetColorScheme((string)null);
            }
            else
            {
                SymbolGrid.SetColorScheme(MTThemes.GetGridSchemeFromStyle(AppVisualStyle));
                HeadlineGrid.SetColorScheme(MTThemes.GetGridSchemeFromStyle(AppVisualStyle));

                ThemeController.SetTheme(CellToolTip, IsThemed ? "(default)" : "(none)");
                CellToolTip.MaximumWidth = IsThemed ? 1000 : 500;

            }

            if (!MTRibbonForm.IsATheme)
            {
                btBack.Image = PRIRONOR.Properties.Resources.bigarrowleft;
                btBack.FlatAppearance.BorderColor = BackColor;
                btForward.Image = PRIRONOR.Properties.Resources.bigarrowright;
                btForward.FlatAppearance.BorderColor = BackColor;
                btRefresh.Image = PRIRONOR.Properties.Resources.reload_black;
                btRefresh.FlatAppearance.BorderColor = BackColor;
            }
            else
            {
                btBack.Image = PRIRONOR.Properties.Resources.bigarrowleft_white;
                btBack.FlatAppearance.BorderColor = Color.Black;
                btForward.Image = PRIRONOR.Properties.Resources.bigarrowright_white;
                btForward.FlatAppearance.BorderColor = Color.Black;
                btRefresh.Image = PRIRONOR.Properties.Resources.reload_white;
                btRefresh.FlatAppearance.BorderColor = Color.Black;
            }

            SymbolGrid.HighlightFullRow = true;
            HeadlineGrid.HighlightFullRow = true;
             
            ageStyleHot = HeadlineGrid.Styles.Add("ageStyleHot");
            ageStyleNow = HeadlineGrid.Styles.Add("ageStyleNow");
            ageStyleRecent = HeadlineGrid.Styles.Add("ageStyleRecent");
            ageStyleOther = HeadlineGrid.Styles.Add("ageStyleOther");
            ageStyleHot.BackColor = Color.Red;
            ageStyleNow.BackColor = Color.Lime;
            ageStyleRecent.BackColor = Color.Green;
            ageStyleOther = HeadlineGrid.StyleEmpty;
        }

        public bool IsNavigating
        {
            get { return _isNavigating; }
            set
            {
                if (_isNavigating == value)
                    return;
                _isNavigating = value;
            }
        }

        private void Browser_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                txtURL.Text = this.Browser.URL;
                if (!MTRibbonForm.IsATheme)
                {
                    btRefresh.Image = PRIRONOR.Properties.Resources.reload_black;
                }
                else
                {
                    btRefresh.Image = PRIRONOR.Properties.Resources.reload_white;
                }
                IsNavigating = false;


                if (MTThemes.IsDark(CurrentTheme?.Name))
                {
                    // Inject CSS to style the page for dark mode
                    string darkModeCSS = @"
                body {
                    background-color: #121212;
                    color: #ffffff;
                }
                /* Add more styles for other elements as needed */
            ";

                    this.Browser.ExecuteScriptAsync("var style = document.createElement('style'); style.innerHTML = `" + darkModeCSS + "`; document.head.appendChild(style); document.documentElement.setAttribute('data-color-scheme', 'dark');");
                }
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

        }
        private void Browser_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                this.Cursor = defaultCursor;
                HeadlineGrid.Cursor = defaultCursor;
                txtURL.Text = this.Browser.URL;
                btRefresh.Image = PRIRONOR.Properties.Resources.StopSmall;
                IsNavigating = true;

                
                this.Browser.CoreWebView2.Profile.PreferredColorScheme = Microsoft.Web.WebView2.Core.CoreWebView2PreferredColorScheme.Dark;

            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

        }

        private void btRefresh_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (!(this.Browser.IsInitialized))
                    return;
                if (IsNavigating)
                    this.Browser.Stop();
                else
                    this.Browser.Reload();
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

        }
        private void btBack_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (!(this.Browser.IsInitialized))
                    return;
                this.Browser.GoBack();
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

        }
        private void btForward_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (!(this.Browser.IsInitialized))
                    return;
                this.Browser.GoForward();
            }
            catch (Exception ex)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                MTError.AddError(err);
            }

        }

        #region Implement filtering
        private bool FilteringEnabled { get; set; } = false;

        protected ColumnView CurrentView
        {
            get
            {
                if (_currentView == null)
                {
                    _currentView = allColumns.SetDefaultView();
                }
                return _currentView;
            }
            set
            {
                if (value != null)
                {
                    _currentView = value;
                }
            }
        }


        private ImageList NewsBulbs
        {
            get
            {
                if (_newsBulbs == null && SymbolGrid.CurrentColorScheme != null)
                {
                    _newsBulbs = MTUtil.GetLightBulbs(SymbolGrid.CurrentColorScheme.NewsBulbOutline);
                }
                return _newsBulbs;
            }
        }

        public bool ReadingPaneOn { get; set; } = false;

        public bool DoubleClickToViewHeadline
        {
            get { return _doubleClickToViewHeadline; }
            set
            {
                _doubleClickToViewHeadline = value;
            }
        }

        public double WinSplitPercent { get; set; }
        #endregion

        public bool PerSymbolView
        {
            get { return StrSymbol != "*ALL*"; }
            set
            {
                _perSymbolView = value;
            }
        }
        public C1.Win.C1SuperTooltip.C1SuperTooltip CellToolTip
        {
            get
            {
                if (_cellToolTip == null)
                {
                    try
                    {
                        _cellToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                        CellToolTipTag = -1;
                        ThemeController.SetTheme(_cellToolTip, IsThemed ? "(default)" : "(none)");
                        _cellToolTip.InitialDelay = 700;
                        _cellToolTip.ReshowDelay = 700;
                        _cellToolTip.UseFading = false;
                        _cellToolTip.AutomaticDelay = 0;
                        _cellToolTip.AutoPopDelay = 4000;
                        _cellToolTip.HitTestVisible = false;
                        _cellToolTip.IsBalloon = true;
                        _cellToolTip.UseFading = false;
                        _cellToolTip.MaximumWidth = 500;
                        ThemeTheControl(this, _cellToolTip);
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                        MTError.AddError(errObj);
                    }
                }

                return _cellToolTip;
            }

        }

        private void CellToolTipHide()
        {
            if (CellToolTip != null)
                CellToolTip.Hide(HeadlineGrid);

            CellToolTipTag = -1;

        }

        #region IColorScheme Implementation
        public void SetColorScheme(string colorSchemeID)
        {
            if (IsLoaded && !InLayoutLoad)
            {
                UIPost(a =>
                {
                    Populate();

                }, null, MTErrorObj.Actions.None);
            }
        }
        #endregion

        public void SaveView()
        {
            if (HeadlineGrid.Cols == null || HeadlineGrid.Cols.Count == 0)
                return;

            CurrentView.Columns.Clear();
            for (int i = HeadlineGrid.Cols.Fixed; i < HeadlineGrid.Cols.Count; i++)
            {
                _currentView.Columns.Add(
                    new ColParams(HeadlineGrid.Cols[i].Name,
                                    HeadlineGrid.Cols[i].Width,
                                    HeadlineGrid.Cols[i].Visible));
            }
        }

        private void PopulateSymbolColumns()
        {
            c1SplitterPanelSymbols.Visible = PerSymbolView;

            if (!PerSymbolView)
                return;

            if (PerSymbolView)
            {
                ribCheckSymbols.Visible = false;
                ribHelpSymbols.Visible = false;
                ribTextSymbols.Visible = false;
                ribEditSymbols.Visible = false;

                ribCheckBoxReplace.Visible = true;
                ribHelpBoxReplace.Visible = true;
                ribTextBoxReplace.Visible = true;
                ribEditReplace.Visible = true;
            }

            lock (SymbolGrid.CellUpdateLock)
            {
                SymbolGrid.BeginUpdate();
                try
                {
                    // clear all
                    SymbolGrid.Clear(C1.Win.C1FlexGrid.ClearFlags.All);
                    SymbolGrid.Cols.Count = 2;
                    SymbolGrid.Rows.Count = 0;
                    SymbolGrid.Cols.Fixed = 1;
                    SymbolGrid.Rows.Fixed = 0;

                    // setup columns
                    colSymbol = SymbolGrid.Cols[0];
                    ConfigureColumn(colSymbol, new ColParams("SYMBOL", 20, true));
                    colSymbol.AllowResizing = false;
                    colSymbol.AllowSorting = false;

                    _symStyle = colSymbol.StyleNew;
                    _symStyle.TextAlign = C1.Win.C1FlexGrid.TextAlignEnum.LeftCenter;
                    _symStyle.ImageAlign = C1.Win.C1FlexGrid.ImageAlignEnum.RightCenter;

                    SymbolGrid.Cols[1].Width = 0;

                    DDManagerSymbols.MaxDragColumn = colSymbol.Index;
                }
                finally
                {
                    SymbolGrid.EndUpdate();
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.Cancel)
                return;

            if (FilteringEnabled)
            {
                KillFilter = true;
                Thread.Sleep(100); // give filter thread time to die
            }
        }

        private void PopulateSymbols()
        {
            if (!KillFilter)
                DelayedActionPopulateSymbols.ActionDelayedRestart(_populateSymbols, false);
        }
    }
}
