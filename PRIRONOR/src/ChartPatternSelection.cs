/*
 * Runs a dialog for choosing candle patterns and how their marks are drawn: default bull and bear
 * colour and shape, placement, size, the detection thresholds, and per-pattern colour and shape
 * overrides. The grid lists the patterns, and the filter boxes hide or show its rows. An edit
 * panel floats over the selected row and writes into four arrays (ColorsBull, ColorsBear,
 * ShapesBull, ShapesBear) indexed by grid row minus one. Save copies every control and those
 * arrays into Selection. OK saves and closes, while Apply saves and raises ParameterChanged so the
 * chart redraws with the dialog still open.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using PRIRONOR.Charting;
using static PRIRONOR.Charting.PaintbarBase;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR {
  public partial class ChartPatternSelection : MTManagedWindow {

    public PRIRONOR.Charting.CandlePatternSelection Selection;
    private string ParentColorSet;
    /// <summary>
    /// Checkbox images are reloaded on each theme change and are faded toward white when the theme
    /// needs brighter images.
    /// </summary>
    Image BoxChecked, BoxUnchecked;
    Color ThemeTextColor;

    int COL_OnOff = 0, COL_ShowAs = 1, COL_Desc = 2, COL_BullBear=3;
    private bool ForPB = false;

    /// <summary>
    /// Grid row shown in the edit panel; -1 or any value below the fixed rows means no row is being
    /// edited.
    /// </summary>
    private int EditRow = -1;
    private bool RealTimeParamChanges = true;

    /// <summary>
    /// Every filter box, assigned in OnLoadCompleted; while it is null, the filter handlers do
    /// nothing.
    /// </summary>
    private C1.Win.C1Input.C1CheckBox[] FilterCB;
    private bool First = true;
    private ChartColorSet ChartColors;
    /// <summary>
    /// Row whose pattern name the hover tooltip shows; 0 falls inside the fixed rows and stands for
    /// no row.
    /// </summary>
    private int TooltipRow = 0;
    /// <summary>
    /// While true, the edit handlers ignore control changes so loading the panel does not write
    /// values back into the arrays.
    /// </summary>
    private bool LoadingEditPanel = false;

    /// <summary>Where pattern marks can go: inside the chart's top or bottom band, above or below the candle, or behind it.</summary>
    private static readonly PBPlacement[] PatternPlacements = { PBPlacement.BandTop, PBPlacement.BandBottom, PBPlacement.AboveCandle, PBPlacement.BelowCandle, PBPlacement.CandleBack };

    /// <summary>Raised by Apply after the selection was saved, so the chart redraws with it while the dialog stays open.</summary>
    public event System.ComponentModel.PropertyChangedEventHandler ParameterChanged;

    public MTColor[] ColorsBull;
    public MTColor[] ColorsBear;
    public PBShape[] ShapesBull;
    public PBShape[] ShapesBear;

    private System.ComponentModel.IContainer components = null;
    private MTC1Button btCancel;
    private MTC1Button btOk;
    private System.Windows.Forms.Panel panel1;
    private BaseGrid Grid;
    private MTC1Button btApply;
    private System.Windows.Forms.Panel panParams;
    private MTC1Button btSelectNone;
    private MTC1Button btSelectAll;
    private ShapeComboBox cmbShapeBull;
    private C1.Win.C1Input.C1Label c1Label4;
    private C1.Win.C1Input.C1Label c1Label3;
    private MTColorPicker PatColorBull;
    private C1.Win.C1Input.C1Label labParam;
    private MTThemedComboBox cmbTrendLength;
    private System.Windows.Forms.Panel panFilter;
    private System.Windows.Forms.Panel panel3;
    private C1.Win.C1Input.C1CheckBox cbCandles5;
    private C1.Win.C1Input.C1CheckBox cbCandles4;
    private C1.Win.C1Input.C1CheckBox cbCandles3;
    private C1.Win.C1Input.C1CheckBox cbCandles2;
    private C1.Win.C1Input.C1CheckBox cbCandles1;
    private C1.Win.C1Input.C1Label labCandles;
    private C1.Win.C1Input.C1CheckBox cbContinuation;
    private C1.Win.C1Input.C1CheckBox cbReversal;
    private C1.Win.C1Input.C1Label c1Label10;
    private C1.Win.C1Input.C1Label c1Label9;
    private C1.Win.C1Input.C1Label c1Label8;
    private C1.Win.C1Input.C1Label c1Label7;
    private C1.Win.C1Input.C1Label c1Label6;
    private MTThemedComboBox cmbNearPercent;
    private MTThemedComboBox cmbShortPercent;
    private MTThemedComboBox cmbSmallWickPercent;
    private MTThemedComboBox cmbLongWickPercent;
    private MTThemedComboBox cmbDojiPercent;
    private MTThemedComboBox cmbRangeAveragePeriod;
    private C1.Win.C1Input.C1Label c1Label5;
    private C1.Win.C1Input.C1Label labPlace;
    private MTThemedComboBox cmbPlace;
    private C1.Win.C1Input.C1Label c1Label11;
    private System.Windows.Forms.Panel panel4;
    private C1.Win.C1Input.C1Label labSize;
    private MTThemedComboBox cmbSize;
    private System.Windows.Forms.Panel EditPanel;
    private ShapeComboBox EditShapeBull;
    private C1.Win.C1Input.C1Label labEditShape;
    private MTColorPicker EditColorBull;
    private System.Windows.Forms.PictureBox btReset;
    private MTC1Button mtC1Button1;
    private ShapeComboBox cmbShapeBear;
    private C1.Win.C1Input.C1Label labBear;
    private C1.Win.C1Input.C1Label labBull;
    private MTColorPicker PatColorBear;
    private C1.Win.C1Input.C1CheckBox cbBear;
    private C1.Win.C1Input.C1CheckBox cbBull;
    private ShapeComboBox EditShapeBear;
    private MTColorPicker EditColorBear;
    private C1.Win.C1Input.C1Label labEditBear;
    private System.Windows.Forms.ToolTip ShowAsToolTip;
    private C1.Win.C1InputPanel.C1InputPanel c1InputPanel1;
    private C1.Win.C1InputPanel.InputRadioButton cbShowAll;
    private C1.Win.C1InputPanel.InputRadioButton cbFilter;
    private C1.Win.C1InputPanel.C1InputPanel c1InputPanel2;
    private C1.Win.C1InputPanel.InputRadioButton rbAll;
    private C1.Win.C1InputPanel.InputRadioButton rbVis;
    private MTHelpPopup mtHelpPopup7;
    private MTHelpPopup mtHelpPopup5;
    private MTHelpPopup mtHelpPopup6;
    private MTHelpPopup mtHelpPopup3;
    private MTHelpPopup mtHelpPopup4;
    private MTHelpPopup mtHelpPopup2;
    private MTHelpPopup mtHelpPopup1;

    public ChartPatternSelection(CandlePatternSelection _selection, string _parentColorSet, bool _ForPB = false) :
        base(MTSettings.AppCultureName, true) {

      ParentColorSet = _parentColorSet;
      ForPB = _ForPB;

      Selection = _selection;
      // Empty bull or bear colours in the passed selection are replaced before any control is
      // built.
      if (_selection.ColorBull.IsEmpty) _selection.ColorBull = new MTColor(1);
      if (_selection.ColorBear.IsEmpty) _selection.ColorBear = new MTColor(2);

      // The designer code runs under C1Lock when UseC1Lock is set, and the finally releases the
      // lock even if InitializeComponent throws.
      bool useLock = UseC1Lock;
      if (useLock) Monitor.Enter(C1Lock);
      try {
        InitializeComponent();
      } finally {
        if (useLock) Monitor.Exit(C1Lock);
      }

      panParams.BackColor = MTThemes.GetColor(Theme_Color.Panels);
      panFilter.BackColor = MTThemes.GetColor(Theme_Color.Panels);
      BackColor = MTThemes.GetColor(Theme_Color.Panels);
      // The grid and panels stay hidden until OnLoadCompleted has filled them and shows them.
      Grid.Visible = false;
      panParams.Visible = false;
      panFilter.Visible = false;

      // Mark sizes offered are 5 to 36.
      for (int i = 5; i <= 36; i++) cmbSize.AddItem(i.ToString());

      for (int i = 1; i <= 20; i++) cmbNearPercent.AddItem(i.ToString());
      string[] s = "5,7,10,12,15,17,20,22,25,27,30,32,35,40,45,47,50,52,55,57,60,62,65,67,70".Split(',');
      // The loop starts at index 5, so the short percent list begins at "17" and ends at "70".
      for (int i = 5; i < s.Length; i++) cmbShortPercent.AddItem(s[i]);
      // Long wick percent steps by 5 from 30 to 150, giving 25 entries.
      for (int i = 30; i <= 150; i += 5) cmbLongWickPercent.AddItem(i.ToString());
      for (int i = 1; i <= 30; i++) cmbSmallWickPercent.AddItem(i.ToString());
      for (int i = 1; i <= 20; i++) cmbDojiPercent.AddItem(i.ToString());

      for (int i = 5; i <= 50; i++) cmbRangeAveragePeriod.AddItem(i.ToString());
      for (int i = 0; i <= 15; i++) cmbTrendLength.AddItem(i.ToString());

      OnTop = true;
      IsPrimaryFocus = false;
      this.MTShowInTaskbar = false;

      MinimumSize = new Size(375, 225);
      MTSettings.VisualStyleChanged += MTSettings_VisualStyleChanged;
      // Calling the handler once directly applies the current visual style at construction instead
      // of waiting for the first change.
      MTSettings_VisualStyleChanged(this, new System.ComponentModel.PropertyChangedEventArgs(""));

      Grid.DrawMode = DrawModeEnum.OwnerDraw;
      Grid.SelectionMode = SelectionModeEnum.Row;
      Grid.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Custom;
      Grid.AllowEditing = false;
      Grid.Resize += Grid_Resize;
      Grid.Styles.ParseString(Properties.Resources.ListGridStyles);
      try {
        // A stored width or height of 0 keeps the designer size; an ArgumentNullException from
        // reading the settings is ignored.
        if (MTSettings.CPATTERN_Width != 0) Width = MTSettings.CPATTERN_Width;
        if (MTSettings.CPATTERN_Height != 0) Height = MTSettings.CPATTERN_Height;
      } catch (ArgumentNullException) { }

      if (ForPB) HelpCustomContext = "ChartPatternSelection:PB";
      else HelpCustomContext = "ChartPatternSelection:Chart";

    }

    public override void BringToFrontSafe(bool Focus = false, bool ResetTopMost = false, bool OnlyIfActive = false, bool forceAsync = false) {
      // The owner loses TopMost first so that this dialog can come up above it.
      if (Owner is MTManagedWindow) {
        (Owner as MTManagedWindow).TopMost = false;
        (Owner as MTManagedWindow).UpdateTopmost();
      }
      base.BringToFrontSafe(Focus, ResetTopMost, OnlyIfActive, forceAsync);
    }

    private void Grid_Resize(object sender, EventArgs e) {
      ResizeColumns();
    }

    void MTSettings_VisualStyleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // The in-progress flag is set before posting and is cleared in the posted action's finally;
      // if UIPost returns false, nothing was posted, so the flag is cleared here so it does not
      // stay set.
      MTSettings.SetInVisualStyleChanged(true, "ChartPatternSelection");
      if (!(UIPost(a => {
        try {
          VisualStyleOrTheme = MTRibbonForm.AppVisualStyle;
        } finally {
          MTSettings.SetInVisualStyleChanged(false, "ChartPatternSelection");
        }
      }, null, MTErrorObj.Actions.Log))) {
        MTSettings.SetInVisualStyleChanged(false, "ChartPatternSelection");
      }
    }


    protected override void OnFormClosing(FormClosingEventArgs e) {
      // Nothing runs in the designer or on a window that is already closed.
      if (DesignTimeHelper.IsInDesignMode || IsClosed) return;

      base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
      if (DesignTimeHelper.IsInDesignMode || IsClosed) return;

      // Unhooking from the static settings event stops it from calling into a closed window.
      MTSettings.VisualStyleChanged -= MTSettings_VisualStyleChanged;

      // The size is stored for the next opening, and the finally makes sure the base close runs
      // even if storing it throws.
      try {
        MTSettings.CPATTERN_Width = Width;
        MTSettings.CPATTERN_Height = Height;
      } catch (ArgumentNullException) { } finally {
        base.OnFormClosed(e);
      }
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);

      // Gathering strings for the translation files must see the untranslated text, so it runs
      // before TranslateContainer.
      if (MTTranslate.Enabled) {
        if (MTTranslate.BuilderEnabled) { // this needs to be before language translation, and only when building translation files is enabled
          MTTranslateGather.MainGather.ProcessContainer(this);
          MTSettings.Translate.Save(true);
        }

        MTTranslate.Main.TranslateContainer(this);
      }
    }

    protected override void OnVisualThemeChanged(C1.Win.C1Ribbon.VisualStyle NewStyle) {
      base.OnVisualThemeChanged(NewStyle);

      // Grid selection colours come from the settings only when no theme is active.
      if (!IsThemed) MTSettings.SetGridSelectionColors(Grid);

      BoxChecked = PRIRONOR.Properties.Resources.boxchecked;
      BoxUnchecked = PRIRONOR.Properties.Resources.boxunchecked;
      if (IsThemed) {
        if (MTRibbonForm.ShouldBrightenImage) {
          BoxChecked = MTThemes.FadeImage(BoxChecked, Color.White, 0.8);
          BoxUnchecked = MTThemes.FadeImage(BoxUnchecked, Color.White, 0.8);
        }
        ThemeTextColor = MTThemes.GetColor(Theme_Color.LabelText);
        cbReversal.ForeColor = ThemeTextColor;
        cbContinuation.ForeColor = ThemeTextColor;
        cbBull.ForeColor = ThemeTextColor;
        cbBear.ForeColor = ThemeTextColor;
        cbCandles1.ForeColor = ThemeTextColor;
        cbCandles2.ForeColor = ThemeTextColor;
        cbCandles3.ForeColor = ThemeTextColor;
        cbCandles4.ForeColor = ThemeTextColor;
        cbCandles5.ForeColor = ThemeTextColor;
      } else {
        // Without a theme, the edit panel and every control in it are forced to black on white so
        // they match the grid rows they cover.
        EditPanel.BackColor = Color.White;
        foreach (Control con in EditPanel.Controls) {
          con.BackColor = Color.White;
          con.ForeColor = Color.Black;
        }
        EditColorBear.Label.BackColor = Color.White;
        EditColorBear.Label.ForeColor = Color.Black;
        EditColorBull.Label.BackColor = Color.White;
        EditColorBull.Label.ForeColor = Color.Black;
        EditShapeBull.BackColor = Color.White;
        EditShapeBull.EditorBackColor = Color.White;
        EditShapeBull.EditorForeColor = Color.Black;
        EditShapeBear.BackColor = Color.White;
        EditShapeBear.EditorBackColor = Color.White;
        EditShapeBear.EditorForeColor = Color.Black;
      }
    }

    /// <summary>
    /// Rows that have no override of their own are drawn with the default colour and shape, so any
    /// change to a default repaints the grid.
    /// </summary>
    public void ColorShapeChanged(object sender, EventArgs e) {
      Grid.Refresh();
    }    

    protected override void OnLoadCompleted(EventArgs e) {

      // Paintbar use hides Apply, size, placement and every bear default, because only the bull
      // colour and shape apply there.
      btApply.Visible = !ForPB;
      labSize.Visible = !ForPB;
      cmbSize.Visible = !ForPB;
      labPlace.Visible = !ForPB;
      cmbPlace.Visible = !ForPB;
      labBear.Visible = !ForPB;
      labBull.Visible = !ForPB;
      PatColorBear.Visible = !ForPB;
      cmbShapeBear.Visible = !ForPB;
      if (ForPB) {
        // With the size row hidden, controls below cmbSize are moved up by the gap between the
        // shape and size rows. For example, if the shape combo is at 40 and the size combo at 70,
        // the cutoff is 30 and a control at 100 moves to 70.
        int cutoff = cmbSize.Bounds.Top - cmbShapeBull.Bounds.Top;
        foreach (Control con in panParams.Controls) {
          if (con.Top > cmbSize.Top) {
            con.Top = con.Top - cutoff;
          }
        }
      }

      PatColorBull.ColorSetID = ParentColorSet;
      PatColorBull.ValueChanged += ColorShapeChanged;
      PatColorBear.ColorSetID = ParentColorSet;
      PatColorBear.ValueChanged += ColorShapeChanged;

      EditShapeBull.Populate(false, true);
      EditColorBull.Size = new Size(50, PatColorBull.Height);
      EditColorBull.ColorSetID = ParentColorSet;
      EditShapeBear.Populate(false, true);
      EditColorBear.Size = new Size(50, PatColorBull.Height);
      EditColorBear.ColorSetID = ParentColorSet;

      cmbShapeBull.Populate(true, true);
      cmbShapeBull.ValueChanged += ColorShapeChanged;
      cmbShapeBear.Populate(true, true);
      cmbShapeBear.ValueChanged += ColorShapeChanged;

      // The placements a pattern mark can take, in PatternPlacements order; Save matches the combo
      // text against that same list.
      foreach (PBPlacement place in PatternPlacements) cmbPlace.AddItem(place.GetEnumString());

      // The array is created after the designer code, so filter clicks fired during initialisation
      // meet a null array and return early.
      FilterCB = new C1.Win.C1Input.C1CheckBox[] { cbReversal, cbContinuation, cbCandles1, cbCandles2, cbCandles3, cbCandles4, cbCandles5, cbBull, cbBear };

      try {
        // Errors during the base load and population are logged and are shown to the user only if
        // the window is still open and not disposed.
        base.OnLoadCompleted(e);

        panParams.Visible = true;
        panFilter.Visible = true;
        Grid.Visible = true;
        EditPanel.Visible = false;
        EditPanel.BackColor = Grid.Styles.Normal.BackColor;
        EditColorBull.BackColor = Grid.Styles.Normal.BackColor;
        EditColorBear.BackColor = Grid.Styles.Normal.BackColor;

        if (MTParent != null) MTParent?.BringToFront(false);

        // Filling the grid comes before the filter call, which then sets each row's visibility
        // from the current boxes.
        Populate();

        this.Select();
        cbFilter_Click(null, new EventArgs());

      } catch (Exception ex) {
        MTErrorObj.Actions action = MTErrorObj.Actions.Log;
        if (!IsDisposed && !IsClosed) {
          action |= MTErrorObj.Actions.ShowToUser;
          if (MTSettings.IsDeveloper) action |= MTErrorObj.Actions.ShowToUser;
        }
        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, action, null, null, ex);
        MTError.AddError(err);
      }
      // The grid gets focus even when loading failed.
      Grid.Focus();
    }

    protected override bool ProcessDialogKey(Keys keyData) {
      // Escape is consumed here, and the Cancel click is posted so it runs after key processing
      // has finished.
      if (keyData == Keys.Escape) {
        UIPost(a => {
          btCancel.PerformClick();
        }, null, MTErrorObj.Actions.None);
        return true;
      } else {
        return base.ProcessDialogKey(keyData);
      }
    }

    public MTManagedWindow MTParent { get; set; }

    /// <summary>
    /// Each combo's text is parsed with Convert.ToInt32, so non-numeric text throws a
    /// FormatException out to the button handler before Selection is fully updated.
    /// </summary>
    private void Save() {
      Selection.ColorBull = PatColorBull.ValueColor;
      Selection.ColorBear = PatColorBear.ValueColor;
      Selection.ShapeBull = (PBShape)Convert.ToInt32(cmbShapeBull.Text);
      Selection.ShapeBear = (PBShape)Convert.ToInt32(cmbShapeBear.Text);
      // The placement whose string matches the combo text is chosen; if none matches, Place keeps
      // its earlier value.
      foreach (PBPlacement i in PatternPlacements) if (cmbPlace.Text == i.GetEnumString()) Selection.Place = i;
      Selection.MaxSize = Convert.ToInt32(cmbSize.Text);

      Selection.TrendLength = Convert.ToInt32(cmbTrendLength.Text);
      Selection.RangeAveragePeriod = Convert.ToInt32(cmbRangeAveragePeriod.Text);
      Selection.DojiPercent = Convert.ToInt32(cmbDojiPercent.Text);
      Selection.LongWickPercent = Convert.ToInt32(cmbLongWickPercent.Text);
      Selection.SmallWickPercent = Convert.ToInt32(cmbSmallWickPercent.Text);
      Selection.ShortPercent = Convert.ToInt32(cmbShortPercent.Text);
      Selection.NearPercent = Convert.ToInt32(cmbNearPercent.Text);

      // Selected and BullBear are rebuilt as parallel lists, so for each checked row the pattern
      // key from UserData and its bull/bear cell text land at the same index.
      Selection.Selected.Clear();
      Selection.BullBear.Clear();
      for (int i = Grid.Rows.Fixed; i < Grid.Rows.Count; i++) {
        Row r = Grid.Rows[i];
        if ((bool)r[COL_OnOff]) {
          Selection.Selected.Add((string)r.UserData);
          Selection.BullBear.Add(r[COL_BullBear].ToString());
        }
      }
      // The arrays are handed over as references, so the selection and the dialog refer to the
      // same array objects after Save.
      Selection.ColorArrayBull = ColorsBull;
      Selection.ShapeArrayBull = ShapesBull;
      Selection.ColorArrayBear = ColorsBear;
      Selection.ShapeArrayBear = ShapesBear;
      Selection.ArraysToLists();

      // With restricted pattern access, the account prompt is given the number of selected
      // patterns.
      if (MTSettings.ACCOUNT_RestrictCandlePatterns) {
        if (!MTSettings.ACCOUNT_AccessPrompt(this, PRIRONOR.Util.ServerShared.LoginFlags.UseContextMenu, Selection.Selected.Count)) return;
      }
    }

      #region Control handlers

    private void btOk_Click(object sender, EventArgs e) {
      // Save runs before the result is set, so closing with OK always leaves Selection holding the
      // current controls.
      Save();
      DialogResult = DialogResult.OK;
      Close();
    }

    private void btApply_Click(object sender, EventArgs e) {
      // Apply keeps the dialog open, and listeners are told only after Save has updated Selection.
      Save();
      if (RealTimeParamChanges) ParameterChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CandlePatterns"));
    }

    // The select buttons work on every pattern with "All" checked, else only on the rows the filter shows.
    private void btSelectAll_Click(object sender, EventArgs e) {
      SetPatternSelectionAll(rbAll.Checked, true);
    }

    private void btSelectNone_Click(object sender, EventArgs e) {
      SetPatternSelectionAll(rbAll.Checked, false);
    }

    // "Reset Shape/Color to Default"
    private void mtC1Button1_Click(object sender, EventArgs e) {
      SetPatternDefaultAll(rbAll.Checked);
    }

    private void cmbShapeBull_TextChanged(object sender, EventArgs e) {
      Grid.Refresh();
    }

    private void PatColor_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      Grid.Refresh();
    }

    private void cbShowAll_SelectedIndexChanged(object sender, EventArgs e) {
      UpdateFilterEnabled();
    }

    private void UpdateFilterEnabled() {
      if (FilterCB == null) return;
      // The filter boxes are disabled while Show All is checked, because they have no effect then.
      foreach (C1.Win.C1Input.C1CheckBox cb in FilterCB) cb.Enabled = !cbShowAll.Checked;
    }

    /// <summary>
    /// Shows the rows that pass the filter: the pattern kind (reversal, continuation), its number of
    /// candles and its direction (bull, bear) must each have a checked box. With "Show All" every row shows.
    /// </summary>
    private void cbFilter_Click(object sender, EventArgs e) {
      // The designer sets the boxes before the window has gathered them and filled the grid.
      if (FilterCB == null || Grid.Rows.Count <= Grid.Rows.Fixed) return;
      UpdateFilterEnabled();
      C1.Win.C1Input.C1CheckBox[] candleCB = { cbCandles1, cbCandles2, cbCandles3, cbCandles4, cbCandles5 };
      Grid.BeginUpdate();
      try {
        for (int i = Grid.Rows.Fixed; i < Grid.Rows.Count; i++) {
          // Rows whose description cell holds no pattern definition are skipped and keep their
          // visibility.
          CandlePatternDefinition pat = Grid[i, COL_Desc] as CandlePatternDefinition;
          if (pat == null) continue;
          bool show = cbShowAll.Checked;
          if (!show) {
            CandlePatternAttribute a = pat.Attrib;
            // A row passes when at least one checked kind matches, its length box is checked, and
            // at least one checked direction matches. For example, a 3-candle bearish reversal
            // shows with Reversal, cbCandles3 and Bear checked, even if Bull is unchecked.
            bool kind = (cbReversal.Checked && a.Reversal) || (cbContinuation.Checked && a.Continuation);
            // The length is clamped to 1 to 5 to pick a box, so length 0 uses cbCandles1 and
            // length 7 uses cbCandles5.
            int n = Math.Min(Math.Max(a.PatternLength, 1), candleCB.Length);
            bool len = candleCB[n - 1].Checked;
            bool dir = (cbBull.Checked && a.Bullish) || (cbBear.Checked && a.Bearish);
            show = kind && len && dir;
          }
          Grid.Rows[i].Visible = show;
        }
      } finally {
        Grid.EndUpdate();
      }
      // If the edited row was just filtered out, the panel is hidden; otherwise it is moved to
      // follow the rows that remain.
      if (EditRow >= Grid.Rows.Fixed && !Grid.Rows[EditRow].Visible) EditPanel.Visible = false;
      else PlaceEditPanel();
    }

    #endregion

    #region Per-pattern edit panel

    /// <summary>
    /// The edit panel sits over the selected row and sets that pattern's own colour and shape, bull
    /// and bear; an empty colour or zero shape means the dialog's default.
    /// </summary>
    private void Grid_SelChange(object sender, EventArgs e) {
      EditRow = Grid.Row;
      // Fixed rows, rows without a pattern, or per-pattern arrays not yet assigned all close the
      // panel and clear EditRow.
      if (EditRow < Grid.Rows.Fixed || ColorsBull == null || !(Grid[EditRow, COL_Desc] is CandlePatternDefinition)) {
        EditRow = -1;
        EditPanel.Visible = false;
        return;
      }
      CandlePatternDefinition pat = (CandlePatternDefinition)Grid[EditRow, COL_Desc];
      // The arrays use the row minus one as the index, the same index the edit handlers and
      // btReset_Click use.
      int ix = EditRow - 1;
      LoadingEditPanel = true;
      try {
        // A pattern that is neither bullish nor bearish still gets the bull editor, so every
        // pattern has at least one editor.
        bool bull = pat.Attrib.Bullish || !pat.Attrib.Bearish;
        EditShapeBull.Visible = EditColorBull.Visible = labEditShape.Visible = bull;
        EditShapeBear.Visible = EditColorBear.Visible = labEditBear.Visible = pat.Attrib.Bearish;
        // A zero shape shows the dialog's default shape from cmbShapeBull; the shape goes into the
        // combo as the numeric text of its byte value.
        EditShapeBull.Text = ((byte)((ShapesBull[ix] == 0) ? (PBShape)Convert.ToInt32(cmbShapeBull.Text) : ShapesBull[ix])).ToString();
        // An empty colour shows the default picker's colour, but only in the editor; the array
        // keeps the empty value until the user changes it.
        EditColorBull.ValueColor = ColorsBull[ix].IsEmpty ? PatColorBull.ValueColor : ColorsBull[ix];
        EditShapeBear.Text = ((byte)((ShapesBear[ix] == 0) ? (PBShape)Convert.ToInt32(cmbShapeBear.Text) : ShapesBear[ix])).ToString();
        EditColorBear.ValueColor = ColorsBear[ix].IsEmpty ? PatColorBear.ValueColor : ColorsBear[ix];
      } finally {
        LoadingEditPanel = false;
      }
      PlaceEditPanel();
    }

    private void Grid_AfterScroll(object sender, RangeEventArgs e) {
      PlaceEditPanel();
    }

    // Puts the panel at the right end of the edited row's description, hidden while that row is scrolled away.
    private void PlaceEditPanel() {
      if (EditRow < Grid.Rows.Fixed || EditRow >= Grid.Rows.Count || !Grid.Rows[EditRow].Visible) {
        EditPanel.Visible = false;
        return;
      }
      Rectangle rc = Grid.GetCellRect(EditRow, COL_Desc, false);
      // The panel hides when the row is scrolled under the header (its bottom at or above the
      // header height) or below the visible area.
      if (rc.Bottom <= Grid.Rows[0].HeightDisplay || rc.Top >= Grid.ClientSize.Height) {
        EditPanel.Visible = false;
        return;
      }
      // The panel is right-aligned inside the description cell, 2 pixels in, and centred
      // vertically but never above the cell top. For a 24-pixel cell and a 20-pixel panel the
      // offset is 2; for a 30-pixel panel it is 0.
      EditPanel.Location = new Point(Grid.Left + rc.Right - EditPanel.Width - 2, Grid.Top + rc.Top + Math.Max(0, (rc.Height - EditPanel.Height) / 2));
      EditPanel.Visible = true;
      EditPanel.BringToFront();
    }

    private void EditShape_TextChanged(object sender, EventArgs e) {
      // Changes made while the panel is loading, or with no row being edited, are ignored, and
      // text that is not a number leaves the array unchanged.
      if (LoadingEditPanel || EditRow < Grid.Rows.Fixed) return;
      ShapeComboBox cmb = (ShapeComboBox)sender;
      int val;
      if (!int.TryParse(cmb.Text, out val)) return;
      // The sender decides which array is written; every editor except EditShapeBull writes to the
      // bear array.
      if (cmb == EditShapeBull) ShapesBull[EditRow - 1] = (PBShape)val;
      else ShapesBear[EditRow - 1] = (PBShape)val;
      Grid.Invalidate();
    }

    private void EditColor_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      if (LoadingEditPanel || EditRow < Grid.Rows.Fixed) return;
      // Any sender other than EditColorBull writes to the bear colour array.
      if (sender == EditColorBull) ColorsBull[EditRow - 1] = EditColorBull.ValueColor;
      else ColorsBear[EditRow - 1] = EditColorBear.ValueColor;
      Grid.Invalidate();
    }

    // Sets the edited pattern back to the dialog's default colour and shape.
    private void btReset_Click(object sender, EventArgs e) {
      if (EditRow < Grid.Rows.Fixed) return;
      int ix = EditRow - 1;
      // An empty colour and a zero shape are the values that make the row fall back to the dialog
      // defaults.
      ColorsBull[ix] = new MTColor();
      ShapesBull[ix] = 0;
      ColorsBear[ix] = new MTColor();
      ShapesBear[ix] = 0;
      Grid.Invalidate();
      // Reloading the panel makes its editors show the defaults that now apply.
      Grid_SelChange(Grid, EventArgs.Empty);
    }

    #endregion

    #region Pattern name tooltip

    // The "Show As" column draws only the marks; hovering it names the pattern.
    private void Grid_MouseMove_1(object sender, MouseEventArgs e) {
      HitTestInfo ht = Grid.HitTest(e.Location);
      // Any spot outside the Show As data cells maps to row 0, so leaving the column hides the
      // tooltip.
      int row = (ht.Column == COL_ShowAs && ht.Row >= Grid.Rows.Fixed) ? ht.Row : 0;
      if (row != TooltipRow) {
        ShowAsToolTip.Hide(Grid);
        TooltipRow = row;
      }
    }

    private void Grid_MouseHover(object sender, EventArgs e) {
      if (TooltipRow < Grid.Rows.Fixed || TooltipRow >= Grid.Rows.Count) return;
      // The tooltip text is the Show As cell's value as a string; if it is not a string or is
      // empty, nothing is shown.
      string name = Grid[TooltipRow, COL_ShowAs] as string;
      if (string.IsNullOrEmpty(name)) return;
      Point pt = Grid.PointToClient(Cursor.Position);
      // The tooltip is placed 12 pixels right of and below the cursor, so it does not sit under
      // the pointer.
      ShowAsToolTip.Show(name, Grid, pt.X + 12, pt.Y + 12);
    }

    #endregion

  }

}
