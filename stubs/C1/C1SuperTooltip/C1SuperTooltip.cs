// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1SuperTooltip
{
    public enum BackgroundGradient { None, Gradient, Gold, Silver, Blue, Vista, XP }

    public class C1SuperLabelLinkClickedEventArgs : EventArgs
    {
        public C1SuperLabelLinkClickedEventArgs(string hRef) { HRef = hRef; }
        public string HRef { get; }
    }

    public delegate void C1SuperLabelLinkClickedEventHandler(object sender, C1SuperLabelLinkClickedEventArgs e);

    /// <summary>Images the tooltip's HTML names (by key).</summary>
    public class ImageEntryCollection : Dictionary<string, Image>
    {
        public new void Add(string name, Image image) => this[name] = image;
    }

    /// <summary>
    /// Tooltip component: keeps the text given for each control and its settings, and shows the
    /// text through a plain System.Windows.Forms.ToolTip.
    /// </summary>
    public class C1SuperTooltip : Component
    {
        readonly ToolTip tip = new ToolTip();
        readonly Dictionary<Control, string> texts = new Dictionary<Control, string>();
        Control shownOn;

        public C1SuperTooltip() { }
        public C1SuperTooltip(IContainer container) : this() { container?.Add(this); }

        public int AutoPopDelay { get => tip.AutoPopDelay; set => tip.AutoPopDelay = value; }
        public int InitialDelay { get => tip.InitialDelay; set => tip.InitialDelay = value; }
        public int ReshowDelay { get => tip.ReshowDelay; set => tip.ReshowDelay = value; }
        public int AutomaticDelay { get => tip.AutomaticDelay; set => tip.AutomaticDelay = value; }
        public bool IsBalloon { get => tip.IsBalloon; set => tip.IsBalloon = value; }
        public bool UseFading { get => tip.UseFading; set => tip.UseFading = value; }
        public bool Active { get => tip.Active; set => tip.Active = value; }
        public Color ForeColor { get => tip.ForeColor; set => tip.ForeColor = value; }
        public Color BackColor { get => tip.BackColor; set => tip.BackColor = value; }
        /// <summary>
        /// Font through MaximumWidth are only stored, and nothing here draws with them, unlike the
        /// ComponentOne tooltip, which renders its HTML with these settings.
        /// </summary>
        public Font Font { get; set; } = Control.DefaultFont;
        public Color BorderColor { get; set; } = Color.Empty;
        public BackgroundGradient BackgroundGradient { get; set; } = BackgroundGradient.Gradient;
        public bool HitTestVisible { get; set; }
        public bool RoundedCorners { get; set; }
        public bool Shadow { get; set; } = true;
        public int MaximumWidth { get; set; }
        public RightToLeft RightToLeft { get; set; } = RightToLeft.Inherit;
        public bool ShowAlways { get => tip.ShowAlways; set => tip.ShowAlways = value; }
        /// <summary>
        /// Images are only kept, and the text is shown as given, so an img tag naming a key shows
        /// as text rather than a picture, unlike the ComponentOne tooltip.
        /// </summary>
        public ImageEntryCollection Images { get; } = new ImageEntryCollection();

        /// <summary>
        /// Nothing in the stub raises this event, unlike the library's tooltip, which raises it
        /// when a link in a shown tip is clicked.
        /// </summary>
        public event C1SuperLabelLinkClickedEventHandler LinkClicked;

        protected virtual void OnLinkClicked(C1SuperLabelLinkClickedEventArgs e) => LinkClicked?.Invoke(this, e);

        public void SetToolTip(Control control, string text)
        {
            if (string.IsNullOrEmpty(text)) texts.Remove(control);
            else texts[control] = text;
            tip.SetToolTip(control, text);
        }

        public string GetToolTip(Control control) => texts.TryGetValue(control, out string s) ? s : "";

        public void Show(string text, Control control, Point location, int duration)
        {
            shownOn = control;
            tip.Show(text, control, location, duration);
        }

        public void Show(string text, Control control, int x, int y, int duration) => Show(text, control, new Point(x, y), duration);

        public void Show(string text, Control control, Point location)
        {
            shownOn = control;
            tip.Show(text, control, location);
        }

        /// <summary>Hides the tip shown on that control.</summary>
        public void Hide(Control control)
        {
            if (control != null && !control.IsDisposed) tip.Hide(control);
            if (shownOn == control) shownOn = null;
        }

        public void Hide()
        {
            if (shownOn != null && !shownOn.IsDisposed)
                tip.Hide(shownOn);
            shownOn = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) tip.Dispose();
            base.Dispose(disposing);
        }
    }
}
