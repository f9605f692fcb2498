using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.MTLookup
{
    /// <summary>
    /// A drop-down window that hosts one control (the symbol lookup list). It is a
    /// ToolStripDropDown, so Show(control, point, direction), AutoClose, FocusOnOpen,
    /// Close and Visible come from the base class. Activated records when the popup
    /// last took the focus; MTSymbolPopup.PopActivated reads it.
    /// </summary>
    public class Popup : ToolStripDropDown
    {
        private readonly ToolStripControlHost _host;

        public Control Content { get; private set; }

        /// <summary>Local time the popup last took the focus as it opened (the box it belongs to then
        /// loses it and commits); DateTime.MinValue when it never did.</summary>
        public DateTime Activated { get; private set; } = DateTime.MinValue;

        /// <summary>When true the hosted control takes the focus as the popup opens; the lookup
        /// popup sets it false so typing stays in the text box.</summary>
        public bool FocusOnOpen { get; set; } = true;

        public Popup(Control content)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
            AutoSize = false;
            DoubleBuffered = true;
            ResizeRedraw = true;
            Padding = Padding.Empty;
            Margin = Padding.Empty;
            _host = new ToolStripControlHost(content)
            {
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                AutoSize = false
            };
            Size = content.Size;
            _host.Size = content.Size;
            Items.Add(_host);
            content.Location = Point.Empty;
        }

        /// <summary>The lookup boxes name the side the anchor is on: AboveRight opens the popup under
        /// position (under the word), BelowRight over it (above the box, near the screen's bottom).</summary>
        public new void Show(Control control, Point position, ToolStripDropDownDirection direction)
        {
            base.Show(control, position, direction == ToolStripDropDownDirection.AboveRight ? ToolStripDropDownDirection.BelowRight
                : direction == ToolStripDropDownDirection.AboveLeft ? ToolStripDropDownDirection.BelowLeft
                : direction == ToolStripDropDownDirection.BelowRight ? ToolStripDropDownDirection.AboveRight
                : direction == ToolStripDropDownDirection.BelowLeft ? ToolStripDropDownDirection.AboveLeft : direction);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (FocusOnOpen) { Activated = DateTime.Now; Content.Focus(); }
            // Mono's drop-down takes every key as it opens (ToolStrip.KeyboardActive) and drops those
            // meant for other controls: without the focus, typing stays with the box the popup belongs to.
            else if (PRIRONOR.Util.WinAPI.IsMono) typeof(ToolStrip).GetProperty("KeyboardActive", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.SetValue(this, false);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keep the hosted control filling the drop-down when the caller changes Height/Width.
            if (_host != null)
            {
                _host.Size = new Size(Math.Max(0, Width - Padding.Horizontal), Math.Max(0, Height - Padding.Vertical));
                Content.Size = _host.Size;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The hosted list is owned by MTSymbolPopup, which disposes it itself.
                _host?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
