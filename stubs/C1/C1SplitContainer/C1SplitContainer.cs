// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using C1.Framework;

namespace C1.Win.C1SplitContainer
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
    public enum PanelDockStyle { Left, Top, Right, Bottom, Fill }
    public enum PanelTextAlign { Left, Center, Right }
    public enum ToolTipGradient { None, Blue, Gold, Metal, Silver, Green, Metallic, Office2k7Silver }

    /// <summary>Panels of a split container, in the order the container lays them out; adding or removing one adds or removes it among the container's controls.</summary>
    public class SplitterPanelCollection : List<C1SplitterPanel>
    {
        readonly C1SplitContainer owner;

        public SplitterPanelCollection(C1SplitContainer owner) { this.owner = owner; }

        public new void Add(C1SplitterPanel panel) => Insert(Count, panel);

        public new void Insert(int index, C1SplitterPanel panel)
        {
            base.Insert(index, panel);
            owner.Controls.Add(panel);
            owner.PerformLayout();
            owner.Invalidate();
        }

        public new bool Remove(C1SplitterPanel panel)
        {
            int i = IndexOf(panel);
            if (i >= 0) RemoveAt(i);
            return i >= 0;
        }

        public new void RemoveAt(int index)
        {
            var panel = this[index];
            base.RemoveAt(index);
            owner.Controls.Remove(panel);
            owner.PerformLayout();
            owner.Invalidate();
        }
    }

    /// <summary>
    /// Panels side by side under a header strip that shows each panel's Text; drawing is plain.
    /// </summary>
    public class C1SplitContainer : Panel, ISupportInitialize
    {
        public C1SplitContainer()
        {
            Panels = new SplitterPanelCollection(this);
            Padding = new Padding(0, HeaderHeight, 0, 0);
        }

        public SplitterPanelCollection Panels { get; }
        int headerHeight = 21;

        /// <summary>Height of the panels' caption strip at the top (0 hides it).</summary>
        public int HeaderHeight
        {
            get => headerHeight;
            set { headerHeight = System.Math.Max(0, value); Padding = new Padding(Padding.Left, headerHeight, Padding.Right, Padding.Bottom); Invalidate(); }
        }
        public AutoSizeElement AutoSizeElement { get; set; }
        public Color CollapsingAreaColor { get; set; }
        public Color FixedLineColor { get; set; }
        public Color SplitterColor { get; set; }
        public int SplitterWidth { get; set; } = 4;
        public double SplitterMovingOpacity { get; set; } = 0.5;
        public bool UseParentVisualStyle { get; set; } = true;

        public event System.EventHandler SplitterMoved;

        /// <summary>Raises SplitterMoved (after a panel's size was changed by its splitter).</summary>
        protected internal virtual void OnSplitterMoved(System.EventArgs e) => SplitterMoved?.Invoke(this, e);
        public Color SplitterMovingColor { get; set; }
        public ToolTipGradient ToolTipGradient { get; set; }
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The panels shown, in layout order (all of them while the container itself is not shown).</summary>
        List<C1SplitterPanel> Shown() => Panels.FindAll(p => !Visible || p.Visible);

        static bool Vertical(C1SplitterPanel p) => p.Dock == PanelDockStyle.Top || p.Dock == PanelDockStyle.Bottom;

        /// <summary>
        /// Lays the panels out one after another from the edge each is docked to: a panel takes its SizeRatio
        /// percent of the space still left (its Height or Width when it has no ratio), a splitter gap follows
        /// it, and the last panel shown fills what remains.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            LayoutPanels();
            base.OnLayout(e);
        }

        internal void LayoutPanels()
        {
            var left = DisplayRectangle;
            var shown = Shown();
            for (int i = 0; i < shown.Count; i++)
            {
                var p = shown[i];
                if (i == shown.Count - 1 || p.Dock == PanelDockStyle.Fill) { if (p.OwnSize == null) p.OwnSize = p.Size; p.Bounds = left; continue; }
                var own = p.OwnSize ?? p.Size;
                p.OwnSize = null;
                bool v = Vertical(p);
                int room = v ? left.Height : left.Width;
                int size = System.Math.Max(0, System.Math.Min(room, p.SizeRatio > 0 ? (int)(room * p.SizeRatio / 100) : v ? own.Height : own.Width));
                int gap = System.Math.Min(SplitterWidth, room - size);
                switch (p.Dock)
                {
                    case PanelDockStyle.Top: p.Bounds = new Rectangle(left.X, left.Y, left.Width, size); left.Y += size + gap; left.Height -= size + gap; break;
                    case PanelDockStyle.Bottom: p.Bounds = new Rectangle(left.X, left.Bottom - size, left.Width, size); left.Height -= size + gap; break;
                    case PanelDockStyle.Left: p.Bounds = new Rectangle(left.X, left.Y, size, left.Height); left.X += size + gap; left.Width -= size + gap; break;
                    default: p.Bounds = new Rectangle(left.Right - size, left.Y, size, left.Height); left.Width -= size + gap; break;
                }
            }
        }

        C1SplitterPanel dragged;    // the panel whose splitter is being dragged
        int dragFrom;               // where the drag started (y or x)

        /// <summary>The panel whose splitter gap holds the point, if any (the last panel shown has none).</summary>
        C1SplitterPanel SplitterAt(Point pt)
        {
            var shown = Shown();
            for (int i = 0; i < shown.Count - 1; i++)
            {
                var p = shown[i];
                if (!p.Resizable || p.Dock == PanelDockStyle.Fill) continue;
                var b = p.Bounds;
                var gap = p.Dock == PanelDockStyle.Top ? new Rectangle(b.X, b.Bottom, b.Width, SplitterWidth)
                    : p.Dock == PanelDockStyle.Bottom ? new Rectangle(b.X, b.Y - SplitterWidth, b.Width, SplitterWidth)
                    : p.Dock == PanelDockStyle.Left ? new Rectangle(b.Right, b.Y, SplitterWidth, b.Height)
                    : new Rectangle(b.X - SplitterWidth, b.Y, SplitterWidth, b.Height);
                if (gap.Contains(pt)) return p;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && (dragged = SplitterAt(e.Location)) != null)
                dragFrom = Vertical(dragged) ? e.Y : e.X;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var p = dragged ?? SplitterAt(e.Location);
            Cursor = p == null ? Cursors.Default : Vertical(p) ? Cursors.HSplit : Cursors.VSplit;
            base.OnMouseMove(e);
        }

        /// <summary>Ends a splitter drag: the panel grows or shrinks by the distance moved, keeping its size as a ratio when it had one.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            var p = dragged;
            dragged = null;
            if (p != null)
            {
                bool v = Vertical(p);
                int moved = (v ? e.Y : e.X) - dragFrom;
                if (p.Dock == PanelDockStyle.Bottom || p.Dock == PanelDockStyle.Right) moved = -moved;
                int size = System.Math.Max(v ? p.MinHeight : p.MinWidth, (v ? p.Height : p.Width) + moved);
                if (p.SizeRatio > 0)
                {
                    // the space the panel's ratio was taken of: its own size over its ratio
                    double room = (v ? p.Height : p.Width) * 100 / p.SizeRatio;
                    p.SizeRatio = System.Math.Min(100, size * 100 / System.Math.Max(1, room));
                }
                else if (v) p.Height = size;
                else p.Width = size;
                PerformLayout();
                OnSplitterMoved(System.EventArgs.Empty);
            }
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var b = new SolidBrush(ForeColor))
                foreach (var p in Panels)
                {
                    if (string.IsNullOrEmpty(p.Text)) continue;
                    var r = new Rectangle(p.Left, 0, p.Width, HeaderHeight);
                    var align = p.HeaderTextAlign == PanelTextAlign.Center ? StringAlignment.Center
                        : p.HeaderTextAlign == PanelTextAlign.Right ? StringAlignment.Far : StringAlignment.Near;
                    using (var sf = new StringFormat { Alignment = align, LineAlignment = StringAlignment.Center })
                        e.Graphics.DrawString(p.Text, Font, b, r, sf);
                }
        }
    }

    public class C1SplitterPanel : Panel
    {
        /// <summary>The edge the container lays the panel out from (Top unless set); the container sets its bounds.</summary>
        public new PanelDockStyle Dock
        {
            get => dock;
            set { dock = value; Parent?.PerformLayout(); }
        }
        PanelDockStyle dock = PanelDockStyle.Top;

        public PanelTextAlign HeaderTextAlign { get; set; }
        public bool KeepRelativeSize { get; set; } = true;
        public bool Resizable { get; set; } = true;
        /// <summary>The percent of the space still left in the container that the panel takes (0: its own Height or Width);
        /// the panels are laid out anew at once, also while the container's layout is suspended.</summary>
        public double SizeRatio
        {
            get => sizeRatio;
            set { sizeRatio = value; (Parent as C1SplitContainer)?.LayoutPanels(); }
        }
        double sizeRatio;
        public bool ResizeWhileDragging { get; set; }
        public int MinHeight { get => MinimumSize.Height; set => MinimumSize = new Size(MinimumSize.Width, value); }
        public int MinWidth { get => MinimumSize.Width; set => MinimumSize = new Size(value, MinimumSize.Height); }

        /// <summary>Forgets the kept size ratio, so the panel's current size becomes the ratio.</summary>
        public void ResetSizeRatio() => SizeRatio = 0;

        /// <summary>Its own size from before it was last laid out filling the rest of the container (null while it is not).</summary>
        internal Size? OwnSize;
    }
}
