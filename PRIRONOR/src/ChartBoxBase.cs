/*
 * Draws a small labelled information box as an overlay on a chart window and lets a gear menu
 * toggle its display flags. A subclass fills a table of label/value rows in DoBoxStrings, and
 * Paint sizes the box from those rows, places it inside the chart's adjusted rectangle, and draws
 * it. Paint also shifts the box below legends and other overlays, and draws a fading highlight
 * while Flash is set. Location is kept between paints and is saved, while BoxRect, PrevBox and
 * MaxBoxWidth are per-session state that the next Paint reads. Clicks go through GearBoxClick to
 * the lazily built Menu, whose items call MenuClick to toggle a ChartBoxFlag and reopen the menu.
 */
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PRIRONOR
{
    [Serializable()]
    public class ChartBoxBase
    {
        /// <summary>
        /// Excluded from every serializer, so a deserialized box has no window until one is
        /// assigned, and any method that reaches Parent needs it.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        protected ChartWindow Parent = null;

        public ChartDragItemType BoxType = ChartDragItemType.None;
        public bool LogDisplay = false;
        /// <summary>
        /// Saved top-left corner. A value of 0 means pinned to the left or top edge, and
        /// int.MaxValue - 10000 means pinned to the right or bottom edge; Paint writes these
        /// markers back each time.
        /// </summary>
        public Point Location;
        // This should ONLY BE SAVED if the position is used for charts otherwise it can get saved off the screen
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public ChartBoxPos Position;
        public ChartBoxFlag Flags = ChartBoxFlag.None;

        /// <summary>
        /// Rectangle the box occupies on the chart, recomputed by every Paint; its width doubles as
        /// the visibility test.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public Rectangle BoxRect;
        /// <summary>
        /// Chart rectangle from the previous Paint, used to tell whether the box sat flush against
        /// the right or bottom edge before a resize.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public Rectangle PrevBox;
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public Rectangle GearBox;
        /// <summary>
        /// Widest box seen so far; the box never narrows while this is nonzero, and setting it to 0
        /// also resets the gear extents on the next Paint.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public int MaxBoxWidth;
        [NonSerialized]
        private MTThemedContextMenu _menu = null;

        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public bool HasGear = false;
        /// <summary>
        /// One cached gear image per thread, shared by every box on that thread and tinted with the
        /// colour of whichever box first needed it.
        /// </summary>
        [ThreadStatic, NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public static Image gear = null;
        /// <summary>
        /// Start at opposite extremes so the Math.Min and Math.Max updates in Paint narrow them
        /// down to the first row's text span.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        private int GearLeftX = 10000;
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        private int GearRightX = 0;

        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public DateTime MenuClicked = DateTime.Now;
        private Point LastClickLocation;

        /// <summary>
        /// Flags is a bit set, so several flags can be on at once; ClearFlag masks out just the
        /// given bits.
        /// </summary>
        public void SetFlag(ChartBoxFlag flag)
        {
            Flags |= flag;
        }

        public void ClearFlag(ChartBoxFlag flag)
        {
            Flags &= ~flag;
        }

        /// <summary>
        /// Number of rows of BoxString in use. Every row below this count needs non-null strings in
        /// both columns, because Paint reads their Length when sizing the box.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        protected int BoxStrings = 0;
        /// <summary>
        /// Column 0 holds the left label and column 1 the right value for each row, with room for
        /// 20 rows.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        protected string[,] BoxString = new string[20, 2];
        /// <summary>
        /// Per-cell colour matching BoxString; the default Color value means no override for that
        /// cell.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        protected Color[,] BoxCol = new Color[20, 2];
        /// <summary>
        /// Color.Empty means the parent's themed brushes and pen are used; any other value becomes
        /// the background with a contrasting text colour.
        /// </summary>
        protected Color BoxColor = Color.Empty;

        /// <summary>
        /// Tick timestamp when a flash highlight began; 0 means no flash is in progress.
        /// </summary>
        public long Flash = 0;
        public long FlashLength = 10000000;
        public Color FlashColor = Color.Yellow;

        /// <summary>
        /// Marks the position as chart-relative from the start.
        /// </summary>
        public ChartBoxBase(ChartWindow _parent)
        {
            Parent = _parent;
            Position.ForCharts = true;
        }
        public ChartBoxBase()
        {
        }

        /// <summary>
        /// Copies only BoxType, Location and Flags; the copy has no parent window and all other
        /// fields at their defaults.
        /// </summary>
        public virtual ChartBoxBase GetCopy()
        {
            return new ChartBoxBase(null)
            {
                BoxType = this.BoxType,
                Location = this.Location,
                Flags = this.Flags,
            };
        }

        public void SetLocationFromPosition()
        {
            if (LogDisplay)
            {
            };
            // A zero LeftPer is treated as no stored relative position, so Location is left as it
            // is; otherwise it is recomputed for the current chart size and box size.
            if (Position.LeftPer != 0)
                Location = Position.GetPosition(Parent.BoxChart.Chart.AdjustedChartRect, BoxRect.Width, BoxRect.Height);
        }

        /// <summary>
        /// Moves the box and at once records the matching chart-relative position, so both stay in
        /// step after a drag.
        /// </summary>
        public void SetLocationAndPosition(int X, int Y)
        {
            Location = new Point(X, Y);
            Position.Set(Parent.BoxChart.Chart.AdjustedChartRect, new Rectangle(X, Y, BoxRect.Width, BoxRect.Height), true);
        }

        public void SetPositionFromBox(bool ForCharts = false)
        {
            Position.Set(Parent.BoxChart.Chart.AdjustedChartRect, BoxRect, ForCharts);
        }

        /// <summary>
        /// Zero width makes Visible false, and with GearBox emptied as well, GearBoxClick can no
        /// longer hit the box.
        /// </summary>
        public void Hide()
        {
            GearBox = Rectangle.Empty;
            BoxRect.Width = 0;
            BoxRect.Height = 0;
        }
        public bool Visible { get { return BoxRect.Width > 0; } }

        /// <summary>
        /// A click anywhere in the box or its gear counts, and only if the box has a gear. With
        /// BringUpMenu false the caller gets the hit test without the menu; otherwise the click
        /// point is kept so MenuClick can reopen the menu there.
        /// </summary>
        public bool GearBoxClick(Point ClickLocation, bool BringUpMenu = true)
        {
            if (HasGear && (GearBox.Contains(ClickLocation) || BoxRect.Contains(ClickLocation)))
            {
                if (BringUpMenu)
                {
                    LastClickLocation = ClickLocation;
                    Menu.Show(Parent.BoxChart, ClickLocation);
                }
                return true;
            }
            return false;
        }

        [System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnoreAttribute]
        public MTThemedContextMenu Menu
        {
            // Built on first use. Opening lets the subclass fill items through PopulateMenu and
            // sets Tag to 1 while the menu is open; Closed stamps MenuClicked and sets Tag back to
            // 0.
            get
            {
                if (_menu == null)
                {
                    _menu = new MTThemedContextMenu();
                    _menu.Opening += (sender, e) =>
                    {
                        PopulateMenu();
                        _menu.Tag = 1;
                    };
                    // Keeps the strip from being empty on first show; an item-less strip does not
                    // open, so Opening and PopulateMenu would never run.
                    _menu.Items.Add(new ToolStripMenuItem());
                    _menu.Closed += (sender, e) =>
                    {
                        MenuClicked = DateTime.Now;
                        _menu.Tag = 0;
                    };
                }
                // Skinning is reapplied on every access, not only when the menu is created.
                _menu.SkinIt();
                return _menu;
            }
        }

        public virtual void PopulateMenu()
        {
        }

        /// <summary>
        /// Handler for items whose Tag is a ChartBoxFlag; other items are ignored. It flips that
        /// flag, syncs the check mark and refreshes the overlays. It then reopens the menu so
        /// several flags can be toggled in a row: at the gear's bottom-left when the gear has a
        /// nonzero position, otherwise at the last click point.
        /// </summary>
        protected virtual void MenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem sendermi = sender as ToolStripMenuItem;
            if (sendermi.Tag != null && sendermi.Tag is ChartBoxFlag)
            {
                ChartBoxFlag NewFlag = (ChartBoxFlag)sendermi.Tag;
                if (Flags.HasFlag(NewFlag)) ClearFlag(NewFlag); else SetFlag(NewFlag);
                sendermi.Checked = Flags.HasFlag(NewFlag);
                Parent.Charts.RefreshOverlays();

                if (GearBox.Left + GearBox.Bottom > 0) Menu.Show(Parent.BoxChart, new Point(GearBox.Left, GearBox.Bottom));
                else
                    Menu.Show(Parent.BoxChart, LastClickLocation);
                MenuClicked = DateTime.Now;
            }
        }

        protected virtual void DoBoxStrings()
        {
            // nothing here 
        }

        /// <summary>
        /// Builds a rectangle outline with rounded corners of diameter d, adding arcs clockwise
        /// from the upper left. GraphicsPath joins consecutive arcs with straight edges. The caller
        /// owns the returned path and must dispose it, as Paint does with using.
        /// </summary>
        public static GraphicsPath GetRoundedRectangle(Rectangle rect, int d)
        {
            // make a new GraphicsPath object
            GraphicsPath gp = new GraphicsPath();
            // ADD ARC OBJECTS //
            gp.AddArc(rect.X, rect.Y, d, d, 180, 90); // upper left
            gp.AddArc(rect.X + rect.Width - d, rect.Y, d, d, 270, 90); // upper right
            gp.AddArc(rect.X + rect.Width - d, rect.Y + rect.Height - d, d, d, 0, 90); // bottom right
            gp.AddArc(rect.X, rect.Y + rect.Height - d, d, d, 90, 90); // bottom left
            gp.AddLine(rect.X, rect.Y + rect.Height - d, rect.X, rect.Y + d / 2); // close the distance to the first point
            return gp;
        }

        /// <summary>
        /// Runs once per repaint. It sizes the box from the row table, anchors it to an edge or its
        /// saved spot and clamps it inside the chart. Next it moves it below overlapping overlays
        /// and draws any flash. Last it fills the box and draws each row. Parent's theme brushes
        /// must be SolidBrush, since their colours are read through that cast.
        /// </summary>
        public void Paint(System.Drawing.Graphics g)
        {
            Font fontBold = Parent.OverFontBold;
            Font fontNormal = Parent.OverFontNormal;
            if (this is ChartBoxZVR)
            {
                fontBold = Parent.ZVRFontBold;
                fontNormal = Parent.ZVRFontNormal;
            }
            Rectangle ChartRect = Parent.Charts[0].TheChart.Chart.AdjustedChartRect;

            // A ZVR box at the default 0,0 starts at the chart width; the right-edge clamp below
            // then pulls it flush against the right side.
            if (this is ChartBoxZVR && Location.X == 0 && Location.Y == 0)
            {
                Location.X = ChartRect.Width;
            }
            // Keeps the previous size but takes the saved location, so the edge tests below
            // compare against where the box is meant to be.
            BoxRect = new Rectangle(Location.X, Location.Y, BoxRect.Width, BoxRect.Height);
            DoBoxStrings();
            // figure out the box sizes                
            string maxs = "", maxs2 = "";
            // Picks the longest strings by character count, not by measured width, and measures
            // only those.
            for (int si = BoxStrings - 1; si >= 0; si--)
            {
                if (BoxString[si, 0].Length > maxs.Length) maxs = BoxString[si, 0];
                if (BoxString[si, 1].Length > maxs2.Length) maxs2 = BoxString[si, 1];
            }
            SizeF MaxLeft = maxs.Measure(fontNormal);
            SizeF MaxRight = maxs2.Measure(fontBold);

            // if what we want to show is longer than our first line, extend this this - extend it!
            if (MaxLeft.Width + 4 + MaxRight.Width < BoxString[0, 1].Measure(fontBold).Width + 2)
                MaxRight.Width = BoxString[0, 1].Measure(fontBold).Width + 2 - 4 - MaxLeft.Width;

            int oneline = Convert.ToInt32(MaxRight.Height);
            int boxwidth = Convert.ToInt32(MaxLeft.Width + 4 + MaxRight.Width);
            // One line per row plus 2 pixels of padding.
            int boxheight = oneline * BoxStrings + 2;

            if (MaxBoxWidth == 0)
            {
                GearLeftX = 10000;
                GearRightX = 0;
            }
            boxwidth = Math.Max(MaxBoxWidth, boxwidth);
            MaxBoxWidth = boxwidth;

            // Position the boxes - drag box changed or was it moved
            int left, top, right, bottom;
            // Unless this box is being dragged, a box at the left edge stays pinned left. A box
            // that was flush with the previous chart's right edge stays pinned right after a
            // resize. Otherwise it keeps its own left edge.
            if (Parent.Dragging != BoxType && BoxRect.Left == 0)
            {
                left = 0;
                right = (left + boxwidth);
                Location.X = 0;
            }
            else
            if (Parent.Dragging != BoxType && BoxRect.Right == PrevBox.Right)
            {
                right = ChartRect.Right;
                left = (right - boxwidth);
                // Right-pinned marker: on the next Paint, this huge X fails the other tests and
                // trips the right-edge clamp, so the box snaps right again. The 10000 gap keeps X
                // plus a box narrower than that below int.MaxValue.
                Location.X = int.MaxValue - 10000;
            }
            else
            {
                left = BoxRect.Left;
                right = left + boxwidth;
                Location.X = left;
            }

            // Same anchoring for the vertical axis, with the bottom-pinned marker in Location.Y.
            if (Parent.Dragging != BoxType && BoxRect.Top == 0)
            {
                top = 0;
                bottom = (top + boxheight);
                Location.Y = 0;
            }
            else
            if (Parent.Dragging != ChartDragItemType.TraceBox && BoxRect.Bottom == PrevBox.Bottom)
            {
                bottom = (ChartRect.Bottom);
                top = (bottom - boxheight);
                Location.Y = int.MaxValue - 10000;
            }
            else
            {
                top = BoxRect.Top;
                bottom = top + boxheight;
                Location.Y = top;
            }

            // don't draw on top of the screen
            if (Math.Abs(right) > ChartRect.Right)
            {
                right = ChartRect.Right;
                left = (right - boxwidth);
                Location.X = int.MaxValue - 10000;
            }

            if (left < ChartRect.Left)
            {
                left = ChartRect.Left;
                right = left + boxwidth;
                Location.X = 0;
            }
            if (Math.Abs(bottom) > ChartRect.Bottom)
            {
                bottom = (ChartRect.Bottom);
                top = (bottom - boxheight);
                Location.Y = int.MaxValue - 10000;
            }
            if (top < ChartRect.Top)
            {
                top = ChartRect.Top;
                bottom = top + boxheight;
                Location.Y = 0;
            }
            BoxRect = new Rectangle(left, top, right - left, bottom - top);

            // Make sure the the box doesn't cover the index legends or other overlays
            for (int i = 0; i < Parent.Charts[0].Indicators.Count; i++)
            {
                Rectangle LegendRect = Parent.Charts[0].Indicators[i].LegendRect;
                if (Rectangle.Intersect(LegendRect, BoxRect) != Rectangle.Empty)
                {
                    BoxRect = new Rectangle(BoxRect.X, LegendRect.Bottom, BoxRect.Width, BoxRect.Height);
                    top = BoxRect.Y;
                    bottom = BoxRect.Bottom;
                }
            }
            if (Rectangle.Intersect(Parent.Charts[0].NewsRect, BoxRect) != Rectangle.Empty)
            {
                BoxRect = new Rectangle(BoxRect.X, Parent.Charts[0].NewsRect.Bottom, BoxRect.Width, BoxRect.Height);
                top = BoxRect.Y;
                bottom = BoxRect.Bottom;
            }
            if (Rectangle.Intersect(Parent.Charts[0].BorrowRect, BoxRect) != Rectangle.Empty)
            {
                BoxRect = new Rectangle(BoxRect.X, Parent.Charts[0].BorrowRect.Bottom, BoxRect.Width, BoxRect.Height);
                top = BoxRect.Y;
                bottom = BoxRect.Bottom;
            }
            if (Rectangle.Intersect(Parent.Charts[0].HaltRect, BoxRect) != Rectangle.Empty)
            {
                BoxRect = new Rectangle(BoxRect.X, Parent.Charts[0].HaltRect.Bottom, BoxRect.Width, BoxRect.Height);
                top = BoxRect.Y;
                bottom = BoxRect.Bottom;
            }

            // Stores a chart-relative position automatically when none is stored and the chart
            // area width differs from the window's client width by more than 10 pixels.
            if (Position.IsEmpty && Math.Abs(Parent.BoxChart.Chart.AdjustedChartRect.Width - Parent.ClientRectangle.Width) > 10)
                SetPositionFromBox(true);
            // Flash?
            if (Flash != 0)
            {
                // Ticks are 100 ns, so dividing by 10,000,000 gives elapsed seconds. At 0.5 s, the
                // alpha is 255-5 = 250 and the inflate step is 16-2.5 = 13.5, which
                // Convert.ToInt32 rounds to 14. The glow then extends 28 pixels sideways and 14
                // vertically.
                double ms = Math.Abs(DateTime.Now.Ticks - Flash + 0.0) / 10000000;
                int Trans = Math.Max(0, Convert.ToInt32(255 - (ms * 10)));
                int Adj = Math.Max(0, Convert.ToInt32(16 - 10 * ms / 2));
                Rectangle R = BoxRect;
                R.Inflate(Adj * 2, Adj);
                try
                {
                    using (GraphicsPath path = GetRoundedRectangle(R, 25))
                    {
                        using (PathGradientBrush brush = new PathGradientBrush(path))
                        {
                            // Blend positions run from the path edge (0) to its centre (1). The
                            // outer 30% stays the transparent surround colour, and the glow then
                            // ramps up to the text colour at the centre.
                            Blend blend = new Blend();
                            float[] factors = { 0f, 0.0f, 0.6f, 0.8f, 1.0f };
                            float[] positions = { 0f, 0.3f, 0.7f, 0.8f, 1.0f };
                            blend.Factors = factors;
                            blend.Positions = positions;
                            brush.Blend = blend;
                            brush.CenterColor = Color.FromArgb(Trans, Parent.ChartColors.Text);
                            brush.SurroundColors = new Color[] { Color.Empty };
                            g.FillRectangle(brush, R);
                            // Clears the flash after 1.5 seconds; the outline below is drawn only
                            // during the first second.
                            if (ms > 1.5) Flash = 0;
                        } // using
                    } // using

                    if (ms <= 1)
                    {
                        R = BoxRect;
                        R.Inflate(1, 1);
                        g.DrawRectangle(Parent.OverBoxBackPen, R);
                    }
                }
                catch (Exception ex)
                {
                    // Failures while drawing the flash are logged with the glow rectangle, and the
                    // box itself is still drawn afterwards.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex, $"ChartBox Paint R={R}");
                }
            }

            // Brushes and Pens
            Brush TextBrush = BoxColor == Color.Empty ? Parent.OverFontBrush : new SolidBrush(BoxColor.GetContrastColor());
            Brush BackBrush = BoxColor == Color.Empty ? Parent.OverBoxBackBrush : new SolidBrush(BoxColor);
            Pen BoxPen = BoxColor == Color.Empty ? Parent.OverBoxBackPen : new Pen(((SolidBrush)TextBrush).Color);

            // Draw - start of try
            try
            {
                g.FillRectangle(BackBrush, BoxRect);
                if (!(this is ChartBoxZVR)) g.DrawRectangle(BoxPen, BoxRect);
                // The gear image is built once per thread and then reused, whatever colour later
                // boxes use.
                if (HasGear && gear == null)
                {
                    gear = MTUtil.GetSmallGear(BoxColor == Color.Empty ? Parent.ChartColors.Text : ((SolidBrush)TextBrush).Color, true);
                }

                // center vertically
                top += (BoxRect.Height - oneline * BoxStrings) / 2;
                if (this is ChartBoxZVR) top += 1;

                for (int i = 0; i < BoxStrings; i++)
                {
                    string left1 = BoxString[i, 0] ?? "";
                    string right1 = BoxString[i, 1];
                    Brush leftBackBrush = null, rightBackBrush = null, leftTextBrush = null, rightTextBrush = null;

                    // In rows whose label starts with "ZVR", the cell colours fill the background
                    // and the text takes a contrasting colour. In other rows the cell colours tint
                    // only the text.
                    bool ZVRD = left1.StartsWith("ZVR");
                    Color BackNC = ((SolidBrush)BackBrush).Color;
                    Color TextNC = ((SolidBrush)TextBrush).Color;
                    if (ZVRD)
                    {
                        leftTextBrush = BoxCol[i, 0] == new Color() ? new SolidBrush(TextNC) : new SolidBrush(BoxCol[i, 0].GetContrastColor());
                        leftBackBrush = BoxCol[i, 0] == new Color() ? new SolidBrush(BackNC) : new SolidBrush(BoxCol[i, 0]);
                        rightTextBrush = BoxCol[i, 1] == new Color() ? new SolidBrush(TextNC) : new SolidBrush(BoxCol[i, 1].GetContrastColor());
                        rightBackBrush = BoxCol[i, 1] == new Color() ? new SolidBrush(BackNC) : new SolidBrush(BoxCol[i, 1]);
                    }
                    else
                    {
                        leftTextBrush = BoxCol[i, 0] == new Color() ? new SolidBrush(TextNC) : new SolidBrush(BoxCol[i, 0]);
                        leftBackBrush = new SolidBrush(BackNC);
                        rightTextBrush = BoxCol[i, 1] == new Color() ? new SolidBrush(TextNC) : new SolidBrush(BoxCol[i, 1]);
                        rightBackBrush = new SolidBrush(BackNC);
                    }

                    // A row with no label centres its value across the whole box and paints a
                    // background behind it only when that cell has its own colour.
                    if (left1 == "")
                    {
                        // no left - center the right and give the right color
                        SizeF MaxRight1 = right1.Measure(fontBold);
                        if (BoxCol[i, 1] != new Color())
                        {
                            g.FillRectangle(rightBackBrush, new Rectangle(Convert.ToInt32((left + right - MaxRight1.Width) / 2), top + oneline * i, Convert.ToInt32(MaxRight1.Width), oneline));
                        }
                        g.DrawString(right1, fontBold, rightTextBrush, Convert.ToInt32((left + right - MaxRight1.Width) / 2), top + oneline * i);
                        // Gear extents come from the first row only and are measured relative to
                        // the box's left edge.
                        if (i == 0)
                        {
                            GearLeftX = Math.Min(GearLeftX, Convert.ToInt32((left + right - MaxRight1.Width) / 2) - left);
                            GearRightX = Math.Max(GearRightX, Convert.ToInt32((left + right + MaxRight1.Width) / 2) - left);
                        }
                    }
                    else
                    {
                        Font fontToUse = fontNormal;
                        SizeF MaxCenter1 = left1.Measure(fontToUse);
                        // Labels are right-aligned so they end at left+1+label width, and values
                        // start just after that point, at center+1.
                        int center = Convert.ToInt32(left + 1 + MaxLeft.Width + 1);
                        if (ZVRD && BoxCol[i, 0] != new Color()) g.FillRectangle(leftBackBrush, new Rectangle(Convert.ToInt32(left + 1 + MaxLeft.Width - MaxCenter1.Width), top + oneline * i, Convert.ToInt32(MaxCenter1.Width), oneline));
                        if (ZVRD && BoxCol[i, 1] != new Color()) g.FillRectangle(rightBackBrush, new Rectangle(Convert.ToInt32(center), top + oneline * i, Convert.ToInt32(right - center), oneline));

                        // For this box type the label is not drawn as text: "U" draws an up arrow,
                        // and any other label draws a down arrow, sized to the measured label.
                        if (this is ChartBoxRandyChange)
                        {
                            if (left1 == "U") MTUtil.DrawArrowUp(g, leftTextBrush, new Rectangle(left + 2, top + 1, Convert.ToInt32(MaxCenter1.Width), Convert.ToInt32(MaxCenter1.Height) - 2));
                            else MTUtil.DrawArrowDn(g, leftTextBrush, new Rectangle(left + 2, top + 1, Convert.ToInt32(MaxCenter1.Width), Convert.ToInt32(MaxCenter1.Height) - 2));
                        }
                        else g.DrawString(left1, fontToUse, leftTextBrush, left + 1 + MaxLeft.Width - MaxCenter1.Width, top + oneline * i);
                        g.DrawString(right1, fontBold, rightTextBrush, center + 1, top + oneline * i);
                        if (i == 0)
                        {
                            GearLeftX = Math.Min(GearLeftX, Convert.ToInt32(1 + MaxLeft.Width - MaxCenter1.Width));
                            GearRightX = Math.Max(GearRightX, Convert.ToInt32(1 + MaxLeft.Width + 2 + right1.Measure(fontBold).Width));
                        }
                    }

                    // Per-row brushes are always created fresh, so all four are disposed at the
                    // end of each row.
                    leftTextBrush.Dispose();
                    leftBackBrush.Dispose();
                    rightTextBrush.Dispose();
                    rightBackBrush.Dispose();
                } // for
            }
            finally // of try
            {
                if (BoxColor != Color.Empty)
                {
                    TextBrush.Dispose();
                    BackBrush.Dispose();
                    BoxPen.Dispose();
                }
                // Remembers this chart rectangle so the next Paint can tell whether the box was
                // flush with the right or bottom edge.
                PrevBox = ChartRect;
            }
        }
    }
}
