using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.SettingsUI
{
    /// <summary>
    /// A section of the hotkey editor: a caption bar (panTop) with the section's caption and
    /// buttons, and its content below. A click on the roll-up sign (or the caption) rolls the
    /// section up to its caption bar or opens it to OpenedHeight; the caption shows CaptionOpened
    /// or CaptionClosed accordingly. AutoSize is the height that shows all of the content.
    /// </summary>
    public class SectionPanel : Panel
    {
        private const int CaptionHeight = 20;
        private bool _rolledUp = false;
        private int _openedHeight = 100;
        private string _caption, _captionOpened, _captionClosed;
        private readonly Label labCaption;
        private int _rightX = 0, _leftX = 0;

        public Panel panTop { get; private set; }
        public PictureBox RollupPic { get; private set; }

        /// <summary>The colour of the caption bar (and of the selected tree node).</summary>
        public Color TopColor
        {
            get => panTop.BackColor;
            set => panTop.BackColor = value;
        }

        public SectionPanel()
        {
            panTop = new Panel() { Dock = DockStyle.Top, Height = CaptionHeight, BackColor = Color.FromArgb(213, 228, 242) };
            RollupPic = new PictureBox() { Size = new Size(16, 16), Location = new Point(2, 2), SizeMode = PictureBoxSizeMode.CenterImage, Cursor = Cursors.Hand };
            RollupPic.Paint += RollupPic_Paint;
            RollupPic.Click += (s, e) => RolledUp = !RolledUp;
            labCaption = new Label() { AutoSize = true, Location = new Point(20, 3), Font = new Font(Font, FontStyle.Bold), BackColor = Color.Transparent };
            labCaption.Click += (s, e) => RolledUp = !RolledUp;
            panTop.Controls.Add(RollupPic);
            panTop.Controls.Add(labCaption);
            Controls.Add(panTop);
            _leftX = 20;
            Resize += SectionPanel_Resize;
        }

        public string Caption
        {
            get => _caption;
            set { _caption = value; UpdateCaption(); }
        }

        public string CaptionOpened
        {
            get => _captionOpened;
            set { _captionOpened = value; UpdateCaption(); }
        }

        public string CaptionClosed
        {
            get => _captionClosed;
            set { _captionClosed = value; UpdateCaption(); }
        }

        /// <summary>The height the section has while open.</summary>
        public int OpenedHeight
        {
            get => _openedHeight;
            set
            {
                _openedHeight = Math.Max(CaptionHeight, value);
                if (!_rolledUp) Height = _openedHeight;
            }
        }

        public bool RolledUp
        {
            get => _rolledUp;
            set
            {
                _rolledUp = value;
                Height = value ? CaptionHeight + 2 : _openedHeight;
                foreach (Control c in Controls)
                    if (c != panTop) c.Visible = !value;
                UpdateCaption();
                RollupPic.Invalidate();
                OnRolledUpChanged();
            }
        }

        public event EventHandler RolledUpChanged;
        protected virtual void OnRolledUpChanged() => RolledUpChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>The height that shows the caption bar and all of the content.</summary>
        public new int AutoSize
        {
            get
            {
                int bottom = CaptionHeight;
                foreach (Control c in Controls)
                    if (c != panTop && (c.Visible || _rolledUp)) bottom = Math.Max(bottom, c.Bottom);
                return bottom + 4;
            }
        }

        /// <summary>Puts a button on the caption bar, after the caption (left) or at the right end.</summary>
        public void AddItem(Control item, bool right)
        {
            if (item == null) return;
            item.Parent?.Controls.Remove(item);
            panTop.Controls.Add(item);
            item.Top = Math.Max(0, (CaptionHeight - item.Height) / 2);
            item.Tag = item.Tag ?? (right ? "R" : "L");
            if (right)
            {
                _rightX += item.Width + 4;
                item.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                item.Left = panTop.Width - _rightX;
            }
            else
                PlaceLeftItems();
        }

        private void PlaceLeftItems()
        {
            _leftX = labCaption.Right + 10;
            foreach (Control c in panTop.Controls.Cast<Control>().Where(c => c != RollupPic && c != labCaption && (c.Anchor & AnchorStyles.Right) == 0))
            {
                c.Left = _leftX;
                _leftX += c.Width + 4;
            }
        }

        private void UpdateCaption()
        {
            labCaption.Text = (_rolledUp ? _captionClosed : _captionOpened) ?? _caption ?? "";
            PlaceLeftItems();
        }

        /// <summary>Keeps the section as wide as its container allows.</summary>
        public void SectionPanel_Resize(object sender, EventArgs e)
        {
            if (Parent is FlowLayoutPanel flow)
            {
                int w = flow.ClientSize.Width - Margin.Horizontal - (flow.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0);
                if (w > 50 && Width != w) Width = w;
            }
            PlaceLeftItems();
        }

        private void RollupPic_Paint(object sender, PaintEventArgs e)
        {
            // A triangle pointing right (rolled up) or down (open).
            Point[] tri = _rolledUp
                ? new[] { new Point(5, 3), new Point(11, 8), new Point(5, 13) }
                : new[] { new Point(3, 5), new Point(13, 5), new Point(8, 11) };
            using (Brush b = new SolidBrush(ForeColor))
                e.Graphics.FillPolygon(b, tri);
        }
    }
}
