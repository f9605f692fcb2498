// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1InputPanel
{
    public enum VisualStyle { Custom, System, Office2007Black, Office2007Blue, Office2007Silver, Office2010Black, Office2010Blue, Office2010Silver, Windows7 }
    public enum BreakType { None, Row, Column, Group }

    /// <summary>A scrolling panel holding input controls; its Items are laid out left to right, a Break starting a new row.</summary>
    public class C1InputPanel : Panel, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        public C1InputPanel()
        {
            AutoScroll = true;
            Items = new InputComponentCollection(this);
        }

        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public InputComponentCollection Items { get; }
        public Size ChildSpacing { get; set; } = new Size(4, 4);
        public C1.Framework.AutoSizeElement AutoSizeElement { get; set; }

        /// <summary>How far the panel is scrolled, as a positive offset.</summary>
        public Point ScrollPosition => new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);

        internal void Relayout()
        {
            int x = Padding.Left, y = Padding.Top, lineH = 0;
            foreach (InputComponent item in Items)
            {
                Control c = item.Control;
                if (!c.Visible) continue;
                c.Size = c.GetPreferredSize(Size.Empty);
                if (item.Break == BreakType.Row && x > Padding.Left) { x = Padding.Left; y += lineH + ChildSpacing.Height; lineH = 0; }
                c.Location = new Point(x, y);
                x += c.Width + ChildSpacing.Width;
                lineH = Math.Max(lineH, c.Height);
            }
        }
    }

    /// <summary>Hosts a control inside an input panel; callers derive from it and draw it themselves.</summary>
    public class InputControlHost : Control
    {
    }

    /// <summary>An item of an input panel, shown through a plain control.</summary>
    public abstract class InputComponent
    {
        internal abstract Control Control { get; }

        public string Name { get => Control.Name; set => Control.Name = value; }
        public string Text { get => Control.Text; set => Control.Text = value; }
        public object Tag { get => Control.Tag; set => Control.Tag = value; }
        public Padding Padding { get => Control.Padding; set => Control.Padding = value; }
        public bool Visible { get => Control.Visible; set => Control.Visible = value; }
        public bool Enabled { get => Control.Enabled; set => Control.Enabled = value; }
        public BreakType Break { get; set; }
    }

    public class InputComponentCollection : Collection<InputComponent>
    {
        readonly C1InputPanel panel;
        internal InputComponentCollection(C1InputPanel panel) { this.panel = panel; }

        protected override void InsertItem(int index, InputComponent item)
        {
            base.InsertItem(index, item);
            panel.Controls.Add(item.Control);
            panel.Relayout();
        }

        protected override void RemoveItem(int index)
        {
            panel.Controls.Remove(this[index].Control);
            base.RemoveItem(index);
            panel.Relayout();
        }
    }

    /// <summary>A radio button; the radio buttons of one panel form one group.</summary>
    public class InputRadioButton : InputComponent
    {
        readonly RadioButton button = new RadioButton { AutoSize = true };

        public InputRadioButton()
        {
            button.CheckedChanged += (s, e) =>
            {
                CheckedChanged?.Invoke(this, e);
                if (button.Checked) SelectedIndexChanged?.Invoke(this, e);
            };
        }

        internal override Control Control => button;

        public bool Checked { get => button.Checked; set => button.Checked = value; }

        public event EventHandler CheckedChanged;

        /// <summary>Raised when this button becomes the group's selected one.</summary>
        public event EventHandler SelectedIndexChanged;
    }
}
