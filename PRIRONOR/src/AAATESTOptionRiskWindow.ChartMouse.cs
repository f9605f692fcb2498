/*
 * Mouse, keyboard, ribbon and grid handlers for the option risk window, covering chart panning,
 * legend dragging, the trace line, in-place editing of chart lines, zoom, the greeks strip under
 * the chart, grid cell painting and sending positions to the trade ticket. Drag handling relies on
 * Dragging, DragStartXPix/DragStartYPix and DragStarted being set before moves arrive, and
 * CancelDrag clears them before a double-click edit. NumLineEditing records which line the
 * floating editors (dtEdit, numEdit, colPicker) write back to, and LinesByDate chooses between
 * Chart.DateLines and Chart.VolLines throughout. Most handlers finish by calling ResetTheChart so
 * the chart redraws from the updated state.
 */
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;
using C1.Win.C1Themes;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PRIRONOR
{
  public partial class AAATESTOptionRiskWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
  {
    /// <summary>
    /// Shows or hides the calculation error tooltip, turns a pending drag into an active one after
    /// enough movement, then applies the active drag mode.
    /// </summary>
    private void chart_MouseMove(object sender, MouseEventArgs e)
    {
      // The error tooltip is offered only while no drag is in progress, so hovering the error area
      // mid-drag does not pop it up.
      if ((Dragging == Drag.None) && ErrorRectangle.Contains(e.Location))
      {
        // _tooltipShown stops the tooltip being shown again on every mouse move while the pointer
        // stays inside the error rectangle.
        if (!_tooltipShown)
        {
          _tooltipShown = true;
          ToolTip.HitTestVisible = true;
          // The tooltip is anchored at the top-right corner of the error rectangle and given a
          // very long duration, so it stays until the pointer leaves or chart_MouseLeave hides it.
          ToolTip.Show("Greeks calc problems for <B>" + Chart.ErrorString + "</B><BR> <BR>Some parameters may be invalid. Usually the Yield (in the <B>Chart</B> on ribbon menu) is wrong.", chart, new Point(ErrorRectangle.Right, ErrorRectangle.Top), 999999);
          ToolTip.ReshowDelay = 0;
        }
      }
      else
      {
        if (_tooltipShown)
        {
          _tooltipShown = false;
          ToolTip.Hide();
        }
      }

      if (Dragging != Drag.None && !DragStarted)
      {
        // A drag starts once the pointer moves 3 pixels or more on either axis, so a plain click
        // with slight jitter does not pan or move anything.
        if (Math.Abs(e.X - DragStartXPix) >= 3 || (Math.Abs(e.Y - DragStartYPix) < 3 == false))
        {
          DragStarted = true;
        }
      }

      if (Dragging == Drag.Chart && DragStarted)
      {
        // Converts the pixel offset into price units using the visible price span per plot pixel;
        // for example, a span of 100 over 500 pixels and a 50 pixel drag gives dx = 10.
        var dx = (e.X - DragStartXPix) * (Chart.XMax - Chart.XMin) / Chart.Rect.Width;
        // The offset is subtracted from the spot captured at drag start, so dragging right moves
        // the center to a lower price and the curve follows the mouse.
        SpotValue = DragStartX - dx;
        ResetTheChart();
      }
      else if (Dragging == Drag.Legend && DragStarted)
      {
        // Legend offsets are measured from the drag start point, not accumulated per move, so each
        // move sets the full displacement.
        DragOffX = e.X - DragStartXPix;
        DragOffY = e.Y - DragStartYPix;
        chart.Refresh();
      }
      // Do main trace line chart update
      else if (Dragging == Drag.Trace && DragStarted)
      {
        // The trace price follows the mouse in chart units; the greeks panel is repainted too
        // because its last column shows values at this price.
        TracePrice = Chart.GetX(e.X);
        chart.Refresh();
        if (panGreeks.Visible) panGreeks.Refresh();
      }
    }

    /// <summary>
    /// Opens the matching in-place editor when a legend value, second value or line sample is
    /// double-clicked; any drag is cancelled first.
    /// </summary>
    private void chart_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      CancelDrag();

      // LegendValRect, LegendVal2Rect and LegendLineRect are indexed in parallel with the current
      // line list, so index i refers to the same line in all three.
      for (var i = 0; i < LegendValRect.Count(); i++)
      {
        if (LegendValRect[i].Contains(e.X, e.Y))
        {
          NumLineEditing = i;
          var lines = LinesByDate ? Chart.DateLines : Chart.VolLines;

          if (LinesByDate)
          { // Do the Date editing entry
            dtEdit.Font = Chart.GridFont;
            // The editor is sized to a sample date string in the grid font plus 20 pixels of room
            // for the control's buttons.
            dtEdit.Width = Convert.ToInt32(("00/00/00".Measure(Chart.GridFont).Width)) + 20;
            dtEdit.Value = lines[i].Date;
            dtEdit.Location = new Point(LegendValRect[i].Left, LegendValRect[i].Top + (LegendValRect[i].Height - dtEdit.Height) / 2);
            // Clamps the editor inside the chart so an entry near the edge stays fully visible.
            AdjustLocOnChart(dtEdit);
            dtEdit.Visible = true;
            dtEdit.BringToFront();
          }
          else
          { // Do the Volatility numerical box editing
            numEdit.DataType = typeof(double);
            numEdit.SetCustomIncrement(1);
            numEdit.MaxValue = 100;
            numEdit.MinValue = -100;
            numEdit.Font = Chart.GridFont;
            numEdit.Width = Convert.ToInt32(("00.00".Measure(Chart.GridFont).Width)) + 20;
            // Volatility is stored as a fraction and edited as a percentage, so 0.25 appears as 25
            // and the range -100 to 100 allows up to plus or minus 100 percent.
            numEdit.Value = lines[i].Volatility * 100;
            numEdit.Location = new Point(LegendValRect[i].Left, LegendValRect[i].Top + (LegendValRect[i].Height - numEdit.Height) / 2);
            AdjustLocOnChart(numEdit);
            numEdit.Visible = true;
            numEdit.BringToFront();
          }
        }
        else if (LegendVal2Rect[i].Contains(e.X, e.Y))
        {
          // Do the number of days for the Date
          NumLineEditing = i;
          var lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
          if (LinesByDate)
          { // Do the time entry (int)
            // numEdit is shared with volatility editing, so its type, limits and increment are set
            // again each time it opens for the day offset.
            numEdit.DataType = typeof(int);
            numEdit.MaxValue = 999;
            numEdit.MinValue = -999;
            numEdit.SetCustomIncrement(1);
            numEdit.Font = Chart.GridFont;
            numEdit.Width = Convert.ToInt32(("000".Measure(Chart.GridFont).Width)) + 20;
            numEdit.Value = lines[i].TPlus;
            numEdit.Location = new Point(LegendVal2Rect[i].Left, LegendVal2Rect[i].Top + (LegendVal2Rect[i].Height - numEdit.Height) / 2);
            AdjustLocOnChart(numEdit);
            numEdit.Visible = true;
            numEdit.BringToFront();
          }
        }

        if (LegendLineRect[i].Contains(e.X, e.Y))
        { // Do the Line Controls editing
          NumLineEditing = i;
          var lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
          // DoNotEdit makes colPicker_ValueChanged ignore the changes raised while the picker is
          // loaded with the line's current color, thickness and style.
          DoNotEdit = true;
          colPicker.ColorSetID = ColorSetID;
          colPicker.ChartBackgroundColor = ChartColors.Back1;
          colPicker.ValueColor = lines[i].LineColor;
          colPicker.ValueThickness = lines[i].LineThick;
          colPicker.ValueLineStyle = lines[i].LineStyle;
          // The picker is aligned to the right edge of the legend value rectangle and centered
          // vertically on that row.
          colPicker.Location = new Point(LegendValRect[i].Right - colPicker.Width, LegendValRect[i].Top + (LegendValRect[i].Height - colPicker.Height) / 2);
          AdjustLocOnChart(colPicker);
          colPicker.Visible = true;
          colPicker.BringToFront();
          DoNotEdit = false;
        }
      }
    }

    /// <summary>
    /// Pushes a control back inside the chart area; the right and bottom checks run after the left
    /// and top ones, so a control larger than the chart ends up with a negative Left or Top.
    /// </summary>
    private void AdjustLocOnChart(Control C)
    {
      if (C.Left < 0) C.Left = 0;
      if (C.Right > chart.Width) C.Left = chart.Width - C.Width;
      if (C.Top < 0) C.Top = 0;
      if (C.Bottom > chart.Height) C.Top = chart.Height - C.Height;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);

      // Escape ends any in-place line editing.
      if (e.KeyCode == Keys.Escape)
      {
        FinishedEditingLine();
      }
    }

    /// <summary>
    /// Writes numEdit back by mode: in date mode the value is the line's integer TPlus, otherwise
    /// it is a volatility percentage.
    /// </summary>
    private void numEdit_ValueChanged(object sender, EventArgs e)
    {
      if (LinesByDate)
      {
        var lines = Chart.DateLines;
        var num = Convert.ToInt32(numEdit.Value);
        // The chart is rebuilt only when the value differs, so setting numEdit.Value while opening
        // the editor does not trigger a redraw when nothing changed.
        if (lines[NumLineEditing].TPlus != num)
        {
          lines[NumLineEditing].TPlus = num;
          ResetTheChart();
        }
      }
      else
      {
        var lines = Chart.VolLines;
        // Percent back to fraction, for example 25 becomes 0.25.
        var num = ((double)numEdit.Value) / 100;
        if (lines[NumLineEditing].Volatility != num)
        {
          lines[NumLineEditing].Volatility = num;
          ResetTheChart();
        }
      }
    }

    private void dtEdit_ValueChanged(object sender, EventArgs e)
    {
      var lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
      // Unlike numEdit, every date change is written and redraws the chart without comparing to
      // the old value.
      lines[NumLineEditing].Date = dtEdit.Value;
      ResetTheChart();
    }

    private void colPicker_ValueChanged(object sender, PropertyChangedEventArgs e)
    {
      // Skips the events fired while the picker is being filled with the line's existing values.
      if (DoNotEdit) return;
      var lines = LinesByDate ? Chart.DateLines : Chart.VolLines;
      lines[NumLineEditing].LineColor = colPicker.ValueColor;
      lines[NumLineEditing].LineThick = colPicker.ValueThickness;
      lines[NumLineEditing].LineStyle = colPicker.ValueLineStyle;
      ResetTheChart();
    }

    private void rbZoomIn_Click(object sender, EventArgs e)
    {
      var middle = SpotValue;
      // The radius shrinks by 2 percent of the spot, kept at least 5 percent and at most 95
      // percent of the spot, and never below MINSPAN / 2, which wins last; with spot 100 and
      // radius 20 the new radius is 18.
      PriceRadius = Math.Max(MINSPAN / 2d, Math.Min(middle * (1.0 - 0.05), Math.Max(middle * 0.05, PriceRadius - (middle * 0.02))));
      ResetTheChart();
    }

    private void rbZoomOut_Click(object sender, EventArgs e)
    {
      var middle = SpotValue;
      // Same clamps as zoom in, but the radius grows by 2 percent of the spot; with spot 100 and
      // radius 94 the result is limited to 95.
      PriceRadius = Math.Max(MINSPAN / 2d, Math.Min(middle * (1.0 - 0.05), Math.Max(middle * 0.05, PriceRadius + (middle * 0.02))));
      ResetTheChart();
    }

    private void ribRecenter_Click(object sender, EventArgs e)
    {
      // Clears the spot to zero, then rebuilds the chart.
      SpotValue = 0;
      ResetTheChart();
    }

    /// <summary>
    /// Paints the greeks strip into the cached bitmap greekbmp and then copies it to the panel,
    /// with one row per enabled view flag and one value column per chart x label plus the trace
    /// column.
    /// </summary>
    private void panGreeks_Paint(object sender, PaintEventArgs e)
    {
      try
      {
        if (Chart.ChartColors == null) return;

        var rect = panGreeks.ClientRectangle;
        // The bitmap is reused between paints and recreated only when the panel size changes,
        // disposing the old one.
        if (greekbmp == null || greekbmp.Width != rect.Width || greekbmp.Height != rect.Height)
        {
          if (greekbmp != null) greekbmp.Dispose();
          greekbmp = new Bitmap(rect.Width, rect.Height);
        }
        Graphics G = Graphics.FromImage(greekbmp);

        if (Chart.ChartColors.Gradient)
        {
          using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Chart.ChartColors.Back1, Chart.ChartColors.Back2, 90))
          { G.FillRectangle(gradient, rect); }
        }
        else
        {
          using (var back = new SolidBrush(Chart.ChartColors.Back1))
          { G.FillRectangle(back, rect); }
        }

        // With no series or no data only the background is drawn.
        if (Chart.Series != null && Chart.Series.Count != 0 && HasDataToDisplayGraph)
        {
          var font = Chart.GridFont;
          var texts = new string[] { "P/L", "Delta", "Gamma", "Theta", "Vega", "Maint" };
          var tops = new string[6];
          var tushs = new int[6];
          int left = 0;
          int lines = 0;

          using (var brush1 = new System.Drawing.SolidBrush(ChartColors.Text))
          {
            using (var brush2 = new System.Drawing.SolidBrush(ChartColors.Text.Fade(ChartColors.Back1, 0.5)))
            {
              // Pass -1 measures the header column and counts rows, passes 0 to NumXLabels - 1
              // draw label columns, pass NumXLabels draws the trace column, and the final pass
              // repaints the header strip on top of any values drawn under it.
              for (var v = -1; v <= Chart.NumXLabels + 1; v++)
              {
                if (v == -1)
                {
                  // The position of the greek numbers in the created bitmap (left and lines)
                  int n = 0;
                  for (var i = 0; i <= 5; i++)
                  {
                    // Bit i of ViewOptions selects texts[i], so the header width and the row count
                    // follow the enabled flags in bit order.
                    if (ViewOptions.HasFlag((OPTRISKViewEnum)(1 << i)))
                    {
                      var text = texts[i];
                      left = Math.Max(left, Convert.ToInt32(text.Measure(font).Width));
                      n++;
                    }
                  }
                  lines = n;
                }
                else if (v == Chart.NumXLabels + 1)
                { // Do create the greek headers bitmap (fill back with color and draw headers)
                  // The header strip is filled again with the background over width left + 1
                  // before drawing names, hiding value text that ran into it.
                  if (Chart.ChartColors.Gradient)
                  {
                    using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Chart.ChartColors.Back1, Chart.ChartColors.Back2, 90))
                    { G.FillRectangle(gradient, new Rectangle(0, 0, left + 1, rect.Height)); }
                  }
                  else
                  {
                    using (var back = new System.Drawing.SolidBrush(Chart.ChartColors.Back1))
                    { G.FillRectangle(back, new Rectangle(0, 0, left + 1, rect.Height)); }
                  }
                  var n = 0;
                  for (var i = 0; i <= 5; i++)
                  {
                    if (ViewOptions.HasFlag((OPTRISKViewEnum)(1 << i)))
                    {
                      var text = texts[i];
                      G.DrawString(text, font, brush1, 1, GreeksHeight * n);
                      n++;
                    }
                  }
                }
                else
                { // Do create a greek line
                  OptionsPLChart.LabelColumn ff;
                  int topm;

                  if (v == Chart.NumXLabels)
                  { // Last one is the actual Trace Line numbers
                    // The trace column is skipped when no trace price is set or it lies outside
                    // the visible price range.
                    if (TracePrice == 0 || TracePrice < Chart.XMin || TracePrice > Chart.XMax) continue;
                    ff = new OptionsPLChart.LabelColumn { Price = TracePrice };
                    var date = ribDate.Value;
                    // In date mode greeks are computed for the selected line's date instead of the
                    // ribbon date.
                    if (LinesByDate) date = Chart.DateLines[SelectedLine].Date;
                    CalcAllGreeksForPrice(date, ref ff);
                  }
                  else ff = Chart.XLabels[v];

                  topm = 0;
                  var n = 0;
                  for (var i = 0; i <= 5; i++)
                  {
                    var viewop = (OPTRISKViewEnum)(1 << i);
                    if (ViewOptions.HasFlag(viewop))
                    {
                      var top = "";
                      // We're building strings in greek column order, which is no problem
                      switch (viewop)
                      {
                        case OPTRISKViewEnum.PL:
                          // P/L comes from the selected series evaluated at the column's price;
                          // the other greeks come from the label column's calculated fields.
                          top = Chart.Series[SelectedLine].GetYforX(Chart, ff.Price).ToString("###,###,###,###", MiscUtil.AppCulture); break;
                        case OPTRISKViewEnum.Delta:
                          top = ff.Delta.ToString("###,###.00", MiscUtil.AppCulture); break;
                        case OPTRISKViewEnum.Gamma:
                          top = ff.Gamma.ToString("###,###.00", MiscUtil.AppCulture); break;
                        case OPTRISKViewEnum.Theta:
                          top = ff.Theta.ToString("###,###.00", MiscUtil.AppCulture); break;
                        case OPTRISKViewEnum.Vega:
                          top = ff.Vega.ToString("###,###.00", MiscUtil.AppCulture); break;
                        case OPTRISKViewEnum.Maint:
                          top = ff.Maint.ToString("###,###,###,###", MiscUtil.AppCulture); break;
                      }

                      // A NaN result is shown as three asterisks, while the width used for
                      // alignment is measured on the formatted text.
                      tops[n] = (top == "NaN" ? "***" : top);
                      tushs[n] = Convert.ToInt32(top.Measure(font).Width);
                      // topm is the widest value in this column and is used to right-align all
                      // rows on a common edge.
                      topm = Math.Max(topm, tushs[n]);
                      n++;
                    }
                  } //next greek

                  if (v == Chart.NumXLabels)
                  {
                    using (var brush3 = new System.Drawing.SolidBrush(Chart.ChartColors.Back1.Fade(Chart.ChartColors.Text, 0.2)))
                    {
                      using (var pen1 = new System.Drawing.Pen(Chart.ChartColors.Text))
                      {
                        int xpix = Chart.GetXPix(TracePrice);
                        // The trace box is centered on the trace pixel with 2 pixels of padding
                        // each side, then kept inside the panel; for xpix 10 and topm 40 the X of
                        // -12 is moved to 1.
                        var trrect = new Rectangle(xpix - topm / 2 - 2, 0, topm + 4, rect.Height - 1);
                        if (trrect.X < 1) trrect.X = 1;
                        if (trrect.Right > rect.Right) trrect.X = rect.Right - trrect.Width;

                        G.FillRectangle(brush3, trrect);
                        G.DrawRectangle(pen1, trrect);
                        for (var k = 0; k < lines; k++)
                        {
                          G.DrawString(tops[k], font, brush1, trrect.Right - 2 - tushs[k], GreeksHeight * k);
                        }
                      }
                    }
                  }
                  else if (ff.Center - topm / 2 > left + 2)
                  {
                    for (var k = 0; k < lines; k++)
                    {
                      // Values are right-aligned at Center + topm / 2, so a column's numbers line
                      // up on their last digit.
                      G.DrawString(tops[k], font, brush1, ff.Center + topm / 2 - tushs[k], GreeksHeight * k);
                    }
                  }
                  else
                  {
                    for (var k = 0; k < lines; k++)
                    {
                      G.DrawString(tops[k], font, brush2, ff.Center + topm / 2 - tushs[k], GreeksHeight * k);
                    }
                  }
                }
              }
            }
          }
        }
        G.Dispose();
        e.Graphics.DrawImage(greekbmp, new Point(0, 0));
      }
      catch (Exception exp)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
      }
    }

    private void chart_MouseLeave(object sender, EventArgs e)
    {
      // Resetting the flag lets the tooltip show again the next time the pointer enters the error
      // area.
      _tooltipShown = false;
      ToolTip.Hide();
    }

    private void ribClearAll_Click(object sender, EventArgs e)
    {
      var result = DialogResult.Yes;
      // Holding Shift skips the confirmation and clears immediately.
      if (ModifierKeys != Keys.Shift)
      {
        var question = "Clear all options/stocks from analysis grid?";
        result = TaskDialog.TaskDialog.ShowTaskDialogBox(null, string.Format("{0} - Clear all rows", "ChartPattern Trader"), question, null, null, null, null, null, null, eTaskDialogButtons.None, eSysIcons.Question, eSysIcons.Question, 1);
      }
      if (result != DialogResult.Yes) return;

      // After the rows are cleared, symbols are synced and the grid repopulated before the chart
      // is rebuilt from the empty set.
      Opt.Clear();
      SyncSymbols();
      Populate();
      ResetTheChart();
    }

    private void ribViewOptions_DropDown(object sender, EventArgs e)
    {
      ribViewOptions_Update();
    }

    private void ribViewOptions_Update()
    {
      // All is shown pressed only when exactly all flags are set, and None is never shown pressed.
      ribBottomViewAll.Pressed = ViewOptions == OPTRISKViewEnum.All;
      ribBottomViewNone.Pressed = false;
      ribBottomPL.Pressed = (ViewOptions & OPTRISKViewEnum.PL) != 0;
      ribBottomDelta.Pressed = (ViewOptions & OPTRISKViewEnum.Delta) != 0;
      ribBottomGamma.Pressed = (ViewOptions & OPTRISKViewEnum.Gamma) != 0;
      ribBottomTheta.Pressed = (ViewOptions & OPTRISKViewEnum.Theta) != 0;
      ribBottomVega.Pressed = (ViewOptions & OPTRISKViewEnum.Vega) != 0;
      ribBottomMaint.Pressed = (ViewOptions & OPTRISKViewEnum.Maint) != 0;
    }

    private void ribViewOptions_Click(object sender, EventArgs e)
    {
      try
      {
        var op = sender as RibbonToggleButton;
        // Only ribbon toggle buttons tagged with a view flag are handled.
        if (op == null || !(op.Tag is OPTRISKViewEnum)) return;

        switch ((OPTRISKViewEnum)op.Tag)
        {
          case OPTRISKViewEnum.None:
          case OPTRISKViewEnum.All:
            ViewOptions = (OPTRISKViewEnum)op.Tag;
            break;
          default:
            var whatItemType = (OPTRISKViewEnum)op.Tag;
            // Other flags toggle one bit; for example PL | Delta with Delta clicked becomes PL.
            if ((ViewOptions & whatItemType) != 0) ViewOptions = (OPTRISKViewEnum)(ViewOptions & ~whatItemType);
            else ViewOptions |= whatItemType;
            break;
        }
        // The greeks panel is resized for the new set of rows before the chart is rebuilt and the
        // button states refreshed.
        ResizePanelGreeks();
        ResetTheChart();
        ribViewOptions_Update();
      }
      catch (Exception exp)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
      }
    }

    private void ribBTTrade_Click(object sender, EventArgs e)
    {
      var MTSymbols = new List<MTSymbol>();
      // Opt is copied once so both passes work on the same rows.
      var optInfos = new List<OptionRiskInfo>(Opt);

      foreach (var opt in optInfos)
      {
        var symbol = opt.Symbol;
        // Blank symbols and the placeholders "**NA**" and "N/A" are skipped here and in the second
        // pass, so the prompt count matches the orders sent.
        if (String.IsNullOrWhiteSpace(symbol) || symbol == "**NA**" || symbol == "N/A") continue;
        MTSymbols.Add(new MTSymbol(symbol));
      }
      if (MTSymbols.Count == 0) return;
      // The multi-leg flag is passed with every order when more than one symbol is sent.
      var multiLegsBlock = MTSymbols.Count() > 1;

      if (!MTContentWindow.MainActionPrompt("TradeTicket", MTSymbols.Count)) return;

      foreach (var opt in optInfos)
      {
        var symbol = opt.Symbol;
        if (String.IsNullOrWhiteSpace(symbol) || symbol == "**NA**" || symbol == "N/A") continue;
        // Each row is sent as its own single-leg order with the row quantity.
        var order = new Order();
        var leg = order.AddLeg();
        leg.Symbol = symbol;
        leg.Quantity = (decimal)opt.Qty;
        var updateWhat = OrderUpdateType.Both;
        MTSettings.SendToTradeTicket(order, updateWhat, null, multiLegsBlock);
      }
    }

    public override void RemoveStreamerID(string streamerID, PRIRONOR.Shared.StreamerSymbolSubTypeFlags subType = PRIRONOR.Shared.StreamerSymbolSubTypeFlags.All)
    {
      // Only removal of the main subscription is handled; other subtypes are ignored.
      if ((subType & PRIRONOR.Shared.StreamerSymbolSubTypeFlags.Main) == 0) return;
      if (StreamerID == streamerID) StreamerID = null;
      // Source list refresh is posted to the UI thread, whether or not the removed ID was this
      // window's.
      UIPost(new SendOrPostCallback(PopulateSources));
    }

    /// <summary>
    /// Set while a ribbon text field has focus and cleared when it loses focus.
    /// </summary>
    private void ribField_GotFocus(object sender, EventArgs e) { EditingTextSoNoNewSymbol = true; }

    private void ribField_LostFocus(object sender, EventArgs e) { EditingTextSoNoNewSymbol = false; }

    public override bool AllowPrint => true;
    public override string PrintPreviewType => "ORA";
    public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
    {
      // Print rendering is delegated to the shared ORA renderer with an 8 point size argument.
      return MTPrintPreview.RenderORAWindow(this, printDoc, 8f, progressWin, cancelToken);
    }

    /// <summary>
    ///   Every cell in the grid (including header) passes through this event
    /// </summary>
    protected bool _ownerDrawCell(object sender, C1.Win.C1FlexGrid.OwnerDrawCellEventArgs e)
    {
      // Returns true when the cell was fully drawn here and false to leave the grid's default
      // drawing.
      var option = GetRowOptionRiskInfo(e.Row);

      switch (Grid.Cols[e.Col].Name)
      {
        case "STRIKEPRICE":
        case "PRICE":
          e.DrawCell();
          return true;

        case "BUYSELL":
          // The toggle painter is created once on first use and reused for every row, with its
          // value set per cell before drawing.
          if (BuySellPaint == null)
          {
            var str = new string[] { "Buy", "Sell" };
            var strtop = new string[] { "B", "S" };
            Color[] colors = { Color.Green, Color.Red };
            BuySellPaint = new CellToggle(str, strtop, colors, Grid.BackColor, e.Text);
          }

          // Header row falls through to default drawing; zero-width cells return true without
          // drawing anything.
          if (e.Row != 0)
          {
            if (e.Bounds.Width > 0)
            {
              BuySellPaint.StrValue = e.Text;
              e.DrawCell(DrawCellFlags.Background);
              BuySellPaint.DrawCell(e.Graphics, Grid.GetCellRect(e.Row, e.Col), e.Style.Font);
            }
            return true;
          }
          break;
      }

      // Call/put toggles are drawn only on rows that hold an option, so stock rows keep default
      // drawing in that column.
      if (option != null && option.IsOption)
      {
        switch (Grid.Cols[e.Col].Name)
        {
          case "CALLPUT":
            if (CallPutPaint == null)
            {
              var str = new string[] { "Call", "Put" };
              var strtop = new string[] { "C", "P" };
              Color[] colors = { Color.Green, Color.Red };
              CallPutPaint = new CellToggle(str, strtop, colors, Grid.BackColor, e.Text);
            }

            if (e.Row != 0)
            {
              if (e.Bounds.Width > 0)
              {
                CallPutPaint.StrValue = e.Text;
                e.DrawCell(DrawCellFlags.Background);
                CallPutPaint.DrawCell(e.Graphics, Grid.GetCellRect(e.Row, e.Col), e.Style.Font);
              }
              return true;
            }
            break;
        }
      }

      return false;
    }

    private void Grid_AfterScroll(object sender, C1.Win.C1FlexGrid.RangeEventArgs e)
    {
      // Each scroll restarts the delay, so the toggle columns are invalidated once after scrolling
      // settles instead of on every scroll step.
      DelayedActionGridScroll.ActionDelayedRestart(() =>
      {
        Grid.Cols["BUYSELL"].Invalidate();
        Grid.Cols["CALLPUT"].Invalidate();
      }, false);
    }

    public MTDelayedAction DelayedActionGridScroll
    {
      get
      {
        // CompareExchange stores only one instance if two threads race; the thread whose exchange
        // succeeded sets the sync context, delay and error action.
        if (_delayedActionGridScroll == null && Interlocked.CompareExchange(ref _delayedActionGridScroll, new MTDelayedAction(100, "_delayedActionGridScroll", "_delayedActionGridScroll"), null) == null)
        {
          _delayedActionGridScroll.GetSyncContext = GetSyncContext;
          _delayedActionGridScroll.RestartDelay = 50;
          _delayedActionGridScroll.ErrorAction = MTErrorObj.Actions.Log;
        }
        return _delayedActionGridScroll;
      }
    }

    public MTDelayedAction DelayedActionComboQuoteUpdate
    {
      get
      {
        if (_delayedActionComboQuoteUpdate == null && Interlocked.CompareExchange(ref _delayedActionComboQuoteUpdate, new MTDelayedAction(100, "_delayedActionComboQuoteUpdate", "_delayedActionComboQuoteUpdate"), null) == null)
        {
          _delayedActionComboQuoteUpdate.GetSyncContext = GetSyncContext;
          _delayedActionComboQuoteUpdate.StartDelay = 20;
          _delayedActionComboQuoteUpdate.ErrorAction = MTErrorObj.Actions.Log;
        }
        return _delayedActionComboQuoteUpdate;
      }
    }

    public MTDelayedAction DelayedActionQuoteUpdate
    {
      get
      {
        if (_delayedActionQuoteUpdate == null && Interlocked.CompareExchange(ref _delayedActionQuoteUpdate, new MTDelayedAction(100, "_delayedActionQuoteUpdate", "_delayedActionQuoteUpdate"), null) == null)
        {
          _delayedActionQuoteUpdate.GetSyncContext = GetSyncContext;
          _delayedActionQuoteUpdate.StartDelay = 50;
          _delayedActionQuoteUpdate.RestartDelay = 50;
          _delayedActionQuoteUpdate.ErrorAction = MTErrorObj.Actions.Log;
        }
        return _delayedActionQuoteUpdate;
      }
    }

    /// <summary>
    /// The chart is rebuilt only when reading the selected row reports a change.
    /// </summary>
    private void Grid_Click(object sender, EventArgs e) { if (ReadGridRow(Grid.RowSel)) ResetTheChart(); }

    private void MTSettings_VisualStyleChanged(object sender, PropertyChangedEventArgs e)
    {
      // Work is posted to the UI thread and skipped if the window has closed or been disposed by
      // then.
      UIPost(a => { if (IsClosed || IsDisposed) return; UpdateVisualStyle(); });
    }

    private void UpdateVisualStyle()
    {
      try
      {
        priceSlider.PipColor = priceSlider.ForeColor;
        // The slider line is the foreground color faded 70 percent toward the background, softer
        // than the pips.
        priceSlider.LineColor = priceSlider.ForeColor.Fade(priceSlider.BackColor, 0.7);
      }
      catch (Exception exp)
      {
        var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, exp);
        MTError.AddError(err);
      }
    }
  }
}
