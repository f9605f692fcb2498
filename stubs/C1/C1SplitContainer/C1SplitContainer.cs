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

    /// <summary>Panels of a split container; each added panel goes into the container's controls after the ones before it.</summary>
    public class SplitterPanelCollection : List<C1SplitterPanel>
    {
        readonly C1SplitContainer owner;

        public SplitterPanelCollection(C1SplitContainer owner) { this.owner = owner; }

        public new void Add(C1SplitterPanel panel)
        {
            base.Add(panel);
            owner.Controls.Add(panel);
            panel.BringToFront();   // docked after (inside) the panels added before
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
        public C1SplitterPanel() { base.Dock = DockStyle.Fill; }

        public new PanelDockStyle Dock
        {
            get => dock;
            set
            {
                dock = value;
                base.Dock = value == PanelDockStyle.Left ? DockStyle.Left : value == PanelDockStyle.Top ? DockStyle.Top
                    : value == PanelDockStyle.Right ? DockStyle.Right : value == PanelDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Fill;
            }
        }
        PanelDockStyle dock = PanelDockStyle.Fill;

        public PanelTextAlign HeaderTextAlign { get; set; }
        public bool KeepRelativeSize { get; set; } = true;
        public bool Resizable { get; set; } = true;
        public double SizeRatio { get; set; }
        public bool ResizeWhileDragging { get; set; }
        public int MinHeight { get => MinimumSize.Height; set => MinimumSize = new Size(MinimumSize.Width, value); }
        public int MinWidth { get => MinimumSize.Width; set => MinimumSize = new Size(value, MinimumSize.Height); }

        /// <summary>Forgets the kept size ratio, so the panel's current size becomes the ratio.</summary>
        public void ResetSizeRatio() => SizeRatio = 0;
    }
}
