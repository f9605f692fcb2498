/*
 * Implements a drop-down color picker: OpenDropDown creates a ColorPickHost form, embeds it in a
 * ToolStripDropDown, places it by direction and keeps it on screen. When the form loads, it adds
 * one splitter panel per ColorPickCollection beside the fixed custom-color panel. Each panel holds
 * 23-pixel swatch buttons in columns of five, with optional name labels to the left. Picking a
 * swatch, the color comb or a dialog color sets SelectedColor, raises ParameterChanged and closes
 * the form. Two flags stop the form and the drop-down from closing each other twice, and the
 * drop-down's disposal is posted to the UI context captured in the constructor. StateFIFOQueue
 * pairs a FIFOQueue with a second queue that holds a saved copy of it.
 */
#pragma warning disable 1591

namespace PRIRONOR.Charting
{
  using System;
  using System.Windows.Forms;
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  
  using PRIRONOR.HelpProvider;
  using PRIRONOR.RegWin;
  using PRIRONOR.Shared;
  using PRIRONOR.Util;
  
  public class ColorPickHost : MTRibbonForm, IHelpContext
  {
    // Internal variables
    const int ITEMS_PER_COL = 5;
    const int ITEM_SIZE = 23;
    const int ITEM_SPACING = 3;
    const int MIN_HEIGHT_PADDING = 20;
    
    /// <summary>
    /// Not const because OnLoad adds 12 to it on a themed form; labels, buttons and section widths
    /// all use the adjusted value.
    /// </summary>
    int SECTION_MARGIN = 4;
    int MIN_WIDTH_PADDING = 4;
    private string _colorSetID;
    System.Windows.Forms.Panel panelFull;
    C1.Win.C1SplitContainer.C1SplitContainer SplitContainer;
    /// <summary>
    /// One panel per section, created in OnLoad; stays null when there are no sections.
    /// </summary>
    C1.Win.C1SplitContainer.C1SplitterPanel[] splitPanels = null;
    C1.Win.C1SplitContainer.C1SplitterPanel splitPanelMisc;
    DevComponents.DotNetBar.ColorPickers.ColorCombControl colorComb;
    C1.Win.C1Input.C1Button btCustColor;

    /// <summary>
    /// Returns the host so the caller can subscribe to ParameterChanged or read SelectedColor; the
    /// drop-down's AutoClose is on, so a click outside closes it through tsdd_Closed.
    /// </summary>
    public static ColorPickHost OpenDropDown(  Control dropdownParent
                                         , System.Drawing.Point location
                                         , ToolStripDropDownDirection direction
                                         , List<ColorPickCollection> colorPicSections
                                         , string ColorSetID
                                         , bool realTime = false)
    {
      ToolStripDropDown tsdd = new ToolStripDropDown();
      tsdd.BackColor = dropdownParent.BackColor;
      tsdd.Font = dropdownParent.Font;
      tsdd.AutoSize = false;
      tsdd.AutoClose = true;
      ToolStripControlHost tsch = null;

      ColorPickHost cpHost = new ColorPickHost(colorPicSections, ColorSetID);
      // A form must not be top-level to be added as a child of a ToolStripControlHost; WinForms
      // rejects a top-level control there.
      cpHost.TopLevel = false;
      if (dropdownParent is MTRibbonForm)
      {
        cpHost.VisualStyleOrTheme =
          (dropdownParent as MTRibbonForm).VisualStyleOrTheme;
        cpHost.LockStyleOrTheme();
      }
      cpHost.RealTimeUpdates = realTime;
      // Showing the form runs its load layout, which sets Width and Height from the sections; the
      // direction offsets below depend on that size.
      cpHost.Show();
      tsch = new ToolStripControlHost(cpHost);
      tsch.Font = dropdownParent.Font;
      tsch.BackColor = dropdownParent.BackColor;
      tsch.AutoSize = false;
      tsch.BackColor = tsdd.BackColor;
      tsch.Control.Location = new System.Drawing.Point(0, 0);
      tsdd.Items.Add(tsch);

      // The host keeps both references so its close handlers can close the drop-down and dispose
      // it and its item.
      cpHost.tsdd = tsdd;
      cpHost.tsch = tsch;
      tsdd.Closed += cpHost.tsdd_Closed;
      tsdd.HandleDestroyed += new EventHandler(tsdd_HandleDestroyed);
      cpHost.FormClosed += cpHost.tsddHost_FormClosed;

      tsch.Control.Dock = DockStyle.Fill;
      // Example with location (500,300) and a 200x150 host: AboveLeft gives (300,150), AboveRight
      // (500,150), BelowLeft and Left (300,300); Right, BelowRight and Default leave the point
      // unchanged.
      switch (direction)
      {
        case ToolStripDropDownDirection.AboveLeft:
          // start at bottom right and grow up to the left
          location = new System.Drawing.Point(location.X - cpHost.Width, location.Y - cpHost.Height);
          break;
        case ToolStripDropDownDirection.AboveRight:
          // start at bottom left and grow up to the right
          location = new System.Drawing.Point(location.X, location.Y - cpHost.Height);
          break;
        case ToolStripDropDownDirection.BelowRight:
        case ToolStripDropDownDirection.Right:
          break;
        case ToolStripDropDownDirection.BelowLeft:
        case ToolStripDropDownDirection.Left:
          location = new System.Drawing.Point(location.X - cpHost.Width, location.Y);
          break;
      }
      tsdd.Show(location);
      // AutoSize is off, so the drop-down gets the item's size explicitly once it is shown.
      tsdd.Size = tsch.Size;
      // ValidateWinPosition gets the bounds by ref; the location of the rectangle it returns is
      // then applied to the drop-down.
      System.Drawing.Rectangle onScreen = tsdd.Bounds;
      MTUtil.ValidateWinPosition(location, ref onScreen);   // Mono's drop-down, sized after it shows, does not keep itself on the screen
      tsdd.Location = onScreen.Location;
      // Moves the hosted form back to the item's origin after the drop-down is repositioned.
      tsch.Control.Location = new System.Drawing.Point(0, 0);
      tsch.Focus();

      return cpHost;
    }    

    /// <summary>
    /// Must be constructed on a thread with a SynchronizationContext:
    /// TaskScheduler.FromCurrentSynchronizationContext throws otherwise, and UIPost/UISend later
    /// post to the captured context.
    /// </summary>
    public ColorPickHost(List<ColorPickCollection> colorPicSections = null
                       , string colorSetID = null)
    {
      bool useLock = MTManagedWindow.UseC1Lock;
      // When UseC1Lock is set, component creation is serialized on the shared C1Lock; the finally
      // releases it even if InitializeComponent throws.
      if (useLock)
      {
        Monitor.Enter(MTManagedWindow.C1Lock);
      }
      try
      {
        InitializeComponent();
      }
      finally
      {
        if (useLock)
        {
          Monitor.Exit(MTManagedWindow.C1Lock);
        }
      }
      ColorPicSections = colorPicSections;
      ColorSetID = colorSetID;

      _syncContext = SynchronizationContext.Current;
      _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

      // With no form border, the panel's 3D border is the visible frame; OnLoad adds its thickness
      // to the computed size.
      this.FormBorderStyle = FormBorderStyle.None;
      panelFull.BorderStyle = BorderStyle.Fixed3D;
    }



    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // Width of the custom panel. With the designer's 113x120 comb it is 117, or 123 themed, and
      // totalHeight is 140.
      int totalWidth = colorComb.Width + MIN_WIDTH_PADDING + (IsThemed ? 6 : 0);
      int globalLeft = totalWidth;
      int totalHeight = colorComb.Height + MIN_HEIGHT_PADDING;
      int maxHeight = 0;

      // SECTION_MARGIN becomes 16 when themed, otherwise it stays 4.
      SECTION_MARGIN += IsThemed ? 12 : 0;

      float dpiX, dpiY;
      using (Graphics graphics = this.CreateGraphics())
      {
        dpiX = graphics.DpiX;
        dpiY = graphics.DpiY;
      }


      List<Control> curControl = new List<Control>();
      try
      {
        // With no sections only the custom panel is shown; unthemed with the designer comb the
        // form is 122 x 140.
        if (ColorPicSections == null)
        {
          this.Height = totalHeight;
          this.Width = totalWidth + 5;
        }
        else
        {
          // Layout is suspended while swatch panels are filled so adding many controls does not
          // relayout after each one.
          panelFull.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(SplitContainer)).BeginInit();
          SplitContainer.SuspendLayout();
          splitPanelMisc.SuspendLayout();
          this.SuspendLayout();
          splitPanelMisc.Width = totalWidth;
          splitPanels = new C1.Win.C1SplitContainer.C1SplitterPanel[ColorPicSections.Count];
          for (int secInd = 0; secInd < ColorPicSections.Count; secInd++)
          {
            int maxWidth = 0;
            splitPanels[secInd] = new C1.Win.C1SplitContainer.C1SplitterPanel();
            curControl.Clear();
            splitPanels[secInd].Dock = C1.Win.C1SplitContainer.PanelDockStyle.Left;
            splitPanels[secInd].HeaderTextAlign = C1.Win.C1SplitContainer.PanelTextAlign.Center;
            splitPanels[secInd].KeepRelativeSize = false;
            splitPanels[secInd].Location = new System.Drawing.Point(0, 21);
            splitPanels[secInd].Resizable = false;
            splitPanels[secInd].SizeRatio = 20;
            splitPanels[secInd].TabIndex = 0;
            if (ColorPicSections[secInd].ShowTitle)
            {
              splitPanels[secInd].Text = ColorPicSections[secInd].Title;
            }

            int nameWidth = 0;
            int cumNameWidth = 0;
            int cumItemWidth = 0;
            // With names shown, each new column first measures its five names; cumNameWidth holds
            // name widths of earlier columns (for labels) and cumItemWidth includes this column's
            // (for buttons). Example, margin 4, names 40 then 30 wide: i=0 label x=4, button x=44;
            // i=5 label x=70, button x=100, so each label ends where its button starts.
            for (int i = 0; i < ColorPicSections[secInd].DisplayColors.Count; i++)
            {
              if (ColorPicSections[secInd].ShowColorNames)
              {
                if (i % ITEMS_PER_COL == 0)
                {
                  if (i / ITEMS_PER_COL > 0)
                  {
                    cumNameWidth = cumItemWidth;
                  }

                  nameWidth = GetColorNameWidth(ColorPicSections[secInd], splitPanels[secInd], i, ITEMS_PER_COL);
                  cumItemWidth += nameWidth;

                }
                Label lab = new Label();
                lab.TextAlign = ContentAlignment.MiddleRight;
                // When ShowColorNames is set, DisplayColorNames needs an entry for every display
                // color, since it is indexed by the color index.
                lab.Text = ColorPicSections[secInd].DisplayColorNames[i];
                lab.Location =
                  new System.Drawing.Point(cumNameWidth + SECTION_MARGIN + ITEM_SPACING * (i / ITEMS_PER_COL) + (i / ITEMS_PER_COL) * ITEM_SIZE
                  , SECTION_MARGIN + ITEM_SPACING * (i % ITEMS_PER_COL) + (i % ITEMS_PER_COL) * ITEM_SIZE);
                lab.Size = new Size(nameWidth, lab.Height);
                curControl.Add(lab);
              }
              Button btn = new Button();
              btn.SuspendLayout();
              // The fill is the color resolved for ColorSetID; Tag keeps the MTColor itself so a
              // click returns that object instead of the resolved Color.
              btn.BackColor = ColorPicSections[secInd].DisplayColors[i].GetColor(ColorSetID);
              btn.Tag = ColorPicSections[secInd].DisplayColors[i];

              btn.FlatStyle = FlatStyle.Flat;
              // Hover and press colors equal the fill so the flat button never changes color; only
              // the border shows hover, via MouseEnter/MouseLeave.
              btn.FlatAppearance.MouseOverBackColor = btn.BackColor;
              btn.FlatAppearance.MouseDownBackColor = btn.BackColor;
              btn.FlatAppearance.BorderColor =
                C1VisualStyleColors.GetDefaultOuterColor((int)VisualStyleOrTheme);
              btn.FlatAppearance.BorderSize = 1;
              btn.Location = new System.Drawing.Point(
                cumItemWidth +
                SECTION_MARGIN + ITEM_SPACING * (i / ITEMS_PER_COL) + (i / ITEMS_PER_COL) * ITEM_SIZE
              , SECTION_MARGIN + ITEM_SPACING * (i % ITEMS_PER_COL) + (i % ITEMS_PER_COL) * ITEM_SIZE);
              btn.Size = new Size(ITEM_SIZE, ITEM_SIZE);
              btn.UseVisualStyleBackColor = false;
              btn.MouseEnter += ColorButton_MouseEnter;
              btn.MouseLeave += ColorButton_MouseLeave;
              btn.MouseClick += Color_MouseClick;
              // maxHeight spans all sections, so every panel is sized to the tallest; maxWidth is
              // reset per section.
              maxHeight = Math.Max(maxHeight, btn.Top + btn.Height);
              maxWidth = Math.Max(maxWidth, btn.Left + btn.Width);
              btn.ResumeLayout();
              curControl.Add(btn);
            }

            splitPanels[secInd].Controls.AddRange(curControl.ToArray());
            // Section width is its rightmost button edge plus the margin: ten colors without
            // names, margin 4, put column 1 at x=30, right edge 53, width 57; globalLeft then
            // grows by 58.
            maxWidth += SECTION_MARGIN;
            splitPanels[secInd].Width = maxWidth; // Based on whether the color codes are shown
            globalLeft += 1 + maxWidth;
            this.SplitContainer.Panels.Add(splitPanels[secInd]);
          }
          // Adds the bottom margin and the panel border thickness, the difference between the
          // panel's outer and client heights.
          maxHeight += SECTION_MARGIN + panelFull.Height - panelFull.ClientRectangle.Height; 
          // Taking the max with totalHeight keeps the custom panel's comb fully visible when
          // sections are short.
          int controlHieght = SplitContainer.HeaderHeight + Math.Max(maxHeight, totalHeight);
          this.Height = controlHieght;
          // Width is the custom panel, each section plus one pixel, and the panel's horizontal
          // border thickness.
          this.Width = globalLeft + panelFull.Width - panelFull.ClientRectangle.Width;
          panelFull.ResumeLayout(false);
          ((System.ComponentModel.ISupportInitialize)(SplitContainer)).EndInit();
          SplitContainer.ResumeLayout(false);
          splitPanelMisc.ResumeLayout(false);
          this.ResumeLayout(false);
        }
      }
      catch (Exception exc)
      {
        // A failure while building swatches is logged as a high-severity error and does not leave
        // Load as an exception.
        MTErrorObj error = new MTErrorObj(
            MTErrorObj.ErrorTypes.Error
          , MTErrorObj.Severities.High
          , MTErrorObj.Actions.None
          , null
          , null
          , exc
          , "Creating ColorPickHost");
        MTError.AddError(error);
      }
    }

    // Given Color Name Info, calculate the width of the name control section
    private int GetColorNameWidth(ColorPickCollection section, Control panel, int startInd, int numRec)
    {
      float width = 0;
      // Clamps the count for a final partial column: 7 names starting at 5 measure only indices 5
      // and 6.
      numRec = Math.Min(numRec, section.DisplayColorNames.Count - startInd);
      for (int i = startInd; i < startInd + numRec; i++)
      {
        width = Math.Max(width,section.DisplayColorNames[i].Measure(panel.Font).Width);
      }
      // Adding 0.499 before rounding nearly always rounds up: 40.2 gives 41 while an exact 40.0
      // stays 40.
      return (int)Math.Round(width + 0.499f);
    }

    // Button Highlighting
    private void ColorButton_MouseEnter(object sender, EventArgs e)
    {
      Button button = sender as Button;
      if (button == null) return;
      // The hover highlight is a 3-pixel black border; MouseLeave restores the theme border and
      // width set in OnLoad.
      button.FlatAppearance.BorderColor = Color.Black; 
      button.FlatAppearance.BorderSize = 3;
    }

    // Button and border un-highlighting
    private void ColorButton_MouseLeave(object sender, EventArgs e)
    {
      Button button = sender as Button;
      if (button == null) return;
      button.FlatAppearance.BorderColor =
        C1VisualStyleColors.GetDefaultOuterColor((int)VisualStyleOrTheme);
      button.FlatAppearance.BorderSize = 1;
    }



    // Mouse Click of a color button, select its color and close
    private void Color_MouseClick(object sender, MouseEventArgs e)
    {
      Button colButton = sender as Button;
      if (colButton == null) return;

      // Swatch buttons from OnLoad always carry their MTColor in Tag; any other button falls back
      // to wrapping its BackColor.
      if (colButton.Tag is MTColor)
      {
        this.SelectedColor = colButton.Tag as MTColor;
      }
      else
      {
        this.SelectedColor = new MTColor( colButton.BackColor );
      }
      // Listeners get an empty property name, and the event fires before the form closes.
      OnParameterChanged("");

      this.DialogResult = DialogResult.OK;
      // Closing the form raises FormClosed, which runs tsddHost_FormClosed to close the drop-down.
      this.Close();
    }
    /// <summary>
    /// Null until a color has been picked; btCustColor_MouseClick uses it as the dialog's starting
    /// color.
    /// </summary>
    public Shared.MTColor SelectedColor = null;
    /// <summary>
    /// Logging only; attached by OpenDropDown to the drop-down's HandleDestroyed.
    /// </summary>
    private static void tsdd_HandleDestroyed(object sender, EventArgs e)
    {
      if (MTLogging.Level(101))
        System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - HandleDestroyed"));
    }
    /// <summary>
    /// Runs when the form closes first (a pick): if the drop-down did not start the close and is
    /// still showing, HostInitiatedClose is set before closing it so tsdd_Closed does not close the
    /// form again.
    /// </summary>
    private void tsddHost_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      try
      {
        if (MTLogging.Level(101))
          System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP HOST - OnFormClosed"));
        if (!TSDDtInitiatedClose
            && tsdd != null && !tsdd.IsDisposed
            && tsdd.Visible)
        {
          System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP HOST - OnFormClosed - closing ToolStrip"));
          HostInitiatedClose = true; // Prevent additional Dispose in the tsdd.Closed
          tsdd.Close();
        }
        else
        {
          // Clearing reference to Host to prevent control disposing
          // of the host after the ToolStripDropDown is closed
          base.Controls.Clear();
        }
        if (MTLogging.Level(101))
          System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP HOST - OnFormClosed - Finished"));
      }
      catch (Exception exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.High,
          MTErrorObj.Actions.None,
          null,
          null,
          exc,
          "TOOLSTRIP HOST Closed");
        MTError.AddError(error);
      }
    }

    // When toolStripDropDown is closed by user, do an apply
    private void tsdd_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
      try
      {
        if (MTLogging.Level(101))
          System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - OnFormClosed - HostInitiated={0}"
            , HostInitiatedClose));
        if (!HostInitiatedClose)
        {
          TSDDtInitiatedClose = true;
          // Apply runs only when updates are not real-time and ResultOnClose, a separate property
          // defaulting to Cancel, is OK.
          if (!RealTimeUpdates && ResultOnClose == DialogResult.OK)
          {
            Apply(); // Do the Apply before the Host disposing causes problems!
          }
          this.Close(); // this is the ColorPickHost.cs
        }
        // Both close paths reach here: the host item is removed and disposed, with dispose errors
        // ignored.
        if (tsdd == null || tsdd.IsDisposed) return;
        tsdd.Items.RemoveAt(0);
        try { tsch.Dispose(); }
        catch (Exception) { }
        tsch = null;
        // The drop-down is disposed through a post, so it runs after this Closed handler returns
        // rather than inside the drop-down's own event; UIPost posts nothing once this form is
        // disposed.
        UIPost((s) =>
        {
          tsdd.Dispose();
          tsdd = null;
        });
        if (MTLogging.Level(101))
          System.Diagnostics.Debug.WriteLine(String.Format("TOOLSTRIP - OnClosed - FINISHED"));
      }
      catch (Exception exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.High,
          MTErrorObj.Actions.None,
          null,
          null,
          exc,
          "TOOLSTRIP Close");
        MTError.AddError(error);
      }
    }
    /// <summary>
    /// Each flag is set by one close handler and read by the other, so each side closes its partner
    /// at most once.
    /// </summary>
    bool HostInitiatedClose = false;
    bool TSDDtInitiatedClose = false;

    private void Apply()
    {
    }

    /// <summary>
    /// When true, closing the drop-down skips the Apply step in tsdd_Closed.
    /// </summary>
    public bool RealTimeUpdates { get; set; }
    
    bool _autoClose = true;

    /// <summary>
    /// Forwards the value to the live drop-down when one exists; OpenDropDown itself always starts
    /// it with AutoClose on.
    /// </summary>
    public bool AutoClose
    {
      get { return _autoClose; }
      set
      {
        _autoClose = value;
        if (tsdd != null)
        {
          tsdd.AutoClose = value;
        }
      }
    }

    ToolStripDropDown tsdd = null;
    ToolStripControlHost tsch = null;

    private System.Windows.Forms.DialogResult _resultOnClose = System.Windows.Forms.DialogResult.Cancel;
    public List<ColorPickCollection> ColorPicSections { get; set; }

    
    public string ColorSetID
    {
      get { return _colorSetID; }
      set { _colorSetID = value; }
    }

    /// <summary>
    /// Raised with an empty property name each time a color is picked, before the form closes.
    /// </summary>
    public event PropertyChangedEventHandler ParameterChanged;

    // Send Event
    private void OnParameterChanged(string paramName)
    {
      if (ParameterChanged != null)
      {
          ParameterChanged(this, new PropertyChangedEventArgs(paramName));
      }
    }
    // Send Even Asynchronously
    private void OnParameterChangedAsync(string paramName)
    {
      // Copying the delegate first means an unsubscribe between the null check and the posted call
      // cannot leave a null invocation.
      PropertyChangedEventHandler thisEvent = ParameterChanged;
      if (thisEvent != null)
      {
        UIPost((s) => { thisEvent(this, new PropertyChangedEventArgs(paramName)); });
      }
    }

    /// <summary>
    /// Defaults to Cancel; only tsdd_Closed reads it, to decide whether to Apply.
    /// </summary>
    public System.Windows.Forms.DialogResult ResultOnClose
    {
      get { return _resultOnClose; }
      set { _resultOnClose = value; }
    }

    private SynchronizationContext _syncContext = null;
    private TaskScheduler _uiTaskScheduler = null;
    
    /// <summary>
    /// The delegate is cast to SendOrPostCallback, so any other delegate type throws
    /// InvalidCastException, which is not caught; only InvalidAsynchronousStateException is
    /// reported to the user.
    /// </summary>
    public void UIPost(System.Delegate code, object state = null)
    {
      if (this.IsDisposed) return;
      try
      {
        SyncContext.Post((SendOrPostCallback)code, state);
      }
      catch (InvalidAsynchronousStateException exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.Medium,
          MTErrorObj.Actions.ShowToUser,
          null,
          null,
          exc,
          null);
        MTError.AddError(error);
      }
    }
    /// <summary>
    /// Queues the callback on the captured UI context and returns at once; calls made after this
    /// form is disposed are dropped silently.
    /// </summary>
    public void UIPost(SendOrPostCallback code, object state = null)
    {
      if (this.IsDisposed) return;
      try
      {
        SyncContext.Post(code, state);
      }
      catch (InvalidAsynchronousStateException exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.Medium,
          MTErrorObj.Actions.ShowToUser,
          null,
          null,
          exc,
          null);
        MTError.AddError(error);
      }
    }

    /// <summary>
    /// Same as UIPost but waits for the callback to run on the UI context before returning.
    /// </summary>
    public void UISend(System.Delegate code, object state = null)
    {
      if (this.IsDisposed) return;
      try
      {
        SyncContext.Send((SendOrPostCallback)code, state);
      }
      catch (InvalidAsynchronousStateException exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.Medium,
          MTErrorObj.Actions.ShowToUser,
          null,
          null,
          exc,
          null);
        MTError.AddError(error);
      }
    }
    public void UISend(SendOrPostCallback code, object state = null)
    {
      if (this.IsDisposed) return;
      try
      {
        SyncContext.Send(code, state);
      }
      catch (InvalidAsynchronousStateException exc)
      {
        MTErrorObj error = new MTErrorObj(
          MTErrorObj.ErrorTypes.Error,
          MTErrorObj.Severities.Medium,
          MTErrorObj.Actions.ShowToUser,
          null,
          null,
          exc,
          null);
        MTError.AddError(error);
      }
    }

    /// <summary>
    /// The UI context captured in the constructor; every UIPost and UISend goes through it.
    /// </summary>
    public SynchronizationContext SyncContext
    {
      get { return _syncContext; }
    }

    public TaskScheduler UITaskScheduler
    {
      get { return _uiTaskScheduler; }
    }


    #region Form Overrides
    /// <summary>
    /// Base raises FormClosed, which runs tsddHost_FormClosed.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      if (MTLogging.Level(101))
        System.Diagnostics.Debug.WriteLine(String.Format("ColorPickHost - OnFormClosed"));
      base.OnFormClosed(e);
    }
    #endregion
    #region Design Completion

    /// <summary>
    /// Any change of the comb's selection counts as a pick and closes the picker.
    /// </summary>
    private void colorComb_SelectedColorChanged(object sender, EventArgs e)
    {
        SelectedColor = new MTColor(colorComb.SelectedColor);
        OnParameterChanged("");

        this.DialogResult = DialogResult.OK;
        this.Close();
    }
    #endregion
    private void btCustColor_MouseClick(object sender, MouseEventArgs e)
    {
      // The dialog starts at the current selection, or Color.Empty when nothing has been picked
      // yet.
      System.Drawing.Color curColor = SelectedColor != null ? SelectedColor.GetColor(ColorSetID) : System.Drawing.Color.Empty;
      using (var dlg = new System.Windows.Forms.ColorDialog())
      {
        dlg.AllowFullOpen = true;
        dlg.Color = curColor;
        // Custom colors are shared through MTColorPickerBase and saved back on OK even when the
        // chosen color is unchanged.
        dlg.CustomColors = MTColorPickerBase.CustomColors;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          MTColorPickerBase.CustomColors = dlg.CustomColors;
          // Choosing the same color again leaves the picker open and raises no event.
          if (curColor != dlg.Color)
          {
            SelectedColor = (MTColor)dlg.Color;
            OnParameterChanged("");

            this.DialogResult = DialogResult.OK;
            this.Close();
          }
        }
      }
    }

    public string HelpCustomContext
    {
      get;
      set;
    }

    /// <summary>
    /// Help requests are passed to the help system first, then to the base so HelpRequested
    /// handlers still run.
    /// </summary>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      if (MTLogging.Level(10))
        System.Diagnostics.Trace.WriteLine(
          String.Format("ColorPickHost.OnHelpRequested - Name={0} FOCUS: {1}", this.Name, (this.ActiveControl ?? this).Name)
          , "~INF~");

      HelpSystem.Current.OnHelpRequested(this, hevent);

      base.OnHelpRequested(hevent);
    }

    private void SplitPanelMisc_BackColorChanged(object sender, EventArgs e)
    {
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Any exception during disposal is swallowed, including one from the base form.
      try
      {
        if (disposing && (components != null))
        {
          components.Dispose();
        }
        base.Dispose(disposing);
      }
      catch (Exception) { }
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.panelFull = new System.Windows.Forms.Panel();
      this.SplitContainer = new C1.Win.C1SplitContainer.C1SplitContainer();
      this.splitPanelMisc = new C1.Win.C1SplitContainer.C1SplitterPanel();
      this.btCustColor = new C1.Win.C1Input.C1Button();
      this.colorComb = new DevComponents.DotNetBar.ColorPickers.ColorCombControl();
      ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).BeginInit();
      this.panelFull.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).BeginInit();
      this.SplitContainer.SuspendLayout();
      this.splitPanelMisc.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.btCustColor)).BeginInit();
      this.SuspendLayout();
      // 
      // panelFull
      // 
      this.panelFull.Controls.Add(this.SplitContainer);
      this.panelFull.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelFull.Location = new System.Drawing.Point(0, 0);
      this.panelFull.Name = "panelFull";
      this.panelFull.Size = new System.Drawing.Size(446, 177);
      this.panelFull.TabIndex = 4;
      // 
      // SplitContainer
      // 
      this.SplitContainer.AutoSizeElement = C1.Framework.AutoSizeElement.Both;
      this.SplitContainer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(195)))), ((int)(((byte)(235)))));
      this.SplitContainer.CollapsingAreaColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(238)))));
      this.SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.SplitContainer.FixedLineColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
      this.SplitContainer.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(139)))));
      this.SplitContainer.Location = new System.Drawing.Point(0, 0);
      this.SplitContainer.Name = "SplitContainer";
      this.SplitContainer.Panels.Add(this.splitPanelMisc);
      this.SplitContainer.Size = new System.Drawing.Size(446, 177);
      this.SplitContainer.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(147)))), ((int)(((byte)(185)))));
      this.SplitContainer.SplitterWidth = 0;
      this.SplitContainer.TabIndex = 0;
      this.SplitContainer.ToolTipGradient = C1.Win.C1SplitContainer.ToolTipGradient.Metal;
      // 
      // splitPanelMisc
      // 
      this.splitPanelMisc.Controls.Add(this.btCustColor);
      this.splitPanelMisc.Controls.Add(this.colorComb);
      this.splitPanelMisc.Dock = C1.Win.C1SplitContainer.PanelDockStyle.Left;
      this.splitPanelMisc.HeaderTextAlign = C1.Win.C1SplitContainer.PanelTextAlign.Center;
      this.splitPanelMisc.KeepRelativeSize = false;
      this.splitPanelMisc.Location = new System.Drawing.Point(0, 21);
      this.splitPanelMisc.Name = "splitPanelMisc";
      this.splitPanelMisc.Resizable = false;
      this.splitPanelMisc.Size = new System.Drawing.Size(446, 156);
      this.splitPanelMisc.SizeRatio = 38.462;
      this.splitPanelMisc.TabIndex = 0;
      this.splitPanelMisc.Text = "Custom";
      this.splitPanelMisc.Width = 446;
      this.splitPanelMisc.BackColorChanged += new System.EventHandler(this.SplitPanelMisc_BackColorChanged);
      // 
      // btCustColor
      // 
      this.btCustColor.Image = global::PRIRONOR.Charting.Properties.Resources.ColorHS;
      this.btCustColor.Location = new System.Drawing.Point(3, 85);
      this.btCustColor.Name = "btCustColor";
      this.btCustColor.Size = new System.Drawing.Size(21, 21);
      this.btCustColor.TabIndex = 1;
      this.btCustColor.UseVisualStyleBackColor = true;
      this.btCustColor.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btCustColor_MouseClick);
      // 
      // colorComb
      // 
      this.colorComb.Location = new System.Drawing.Point(1, -3);
      this.colorComb.Name = "colorComb";
      this.colorComb.Size = new System.Drawing.Size(113, 120);
      this.colorComb.TabIndex = 0;
      this.colorComb.Text = "colorCombControl1";
      this.colorComb.SelectedColorChanged += new System.EventHandler(this.colorComb_SelectedColorChanged);
      // 
      // ColorPickHost
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(446, 177);
      this.Controls.Add(this.panelFull);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ColorPickHost";
      this.Text = "ColorPickHost";
      ((System.ComponentModel.ISupportInitialize)(this.ThemeController)).EndInit();
      this.panelFull.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.SplitContainer)).EndInit();
      this.SplitContainer.ResumeLayout(false);
      this.splitPanelMisc.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.btCustColor)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
    #endregion
  }



  // -------------------------------------------------------------

  [Serializable()]
  public class StateFIFOQueue : FIFOQueue
  {
    /// <summary>
    /// Holds the saved copy and has the same capacity as the live queue.
    /// </summary>
    public FIFOQueue Saved;

    /// <summary>
    /// Writes each element with its index to the trace output; it returns nothing and is not an
    /// override, so string conversion does not call it.
    /// </summary>
    public void ToString()
    {
      for (int i = 0; i < this.Count; i++)
        System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", i, this[i]));
    }

    public StateFIFOQueue( int size )
      : base(size)
    {
      this.Saved = new FIFOQueue(size);
    }
    /// <summary>
    /// SaveState copies the live queue into Saved, and RestoreState copies Saved back, both through
    /// FIFOQueue.CopyTo.
    /// </summary>
    public void SaveState()
    {
      this.CopyTo(Saved);
    }
    public void RestoreState()
    {
      Saved.CopyTo(this);
    }
    /// <summary>
    /// Clears the live queue and the saved copy together.
    /// </summary>
    public void ClearBoth()
    {
      this.Clear();
      this.Saved.Clear();
    }
  }
}
#pragma warning restore 1591
