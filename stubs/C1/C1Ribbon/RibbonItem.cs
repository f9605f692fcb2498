// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.ComponentModel;
using System.Drawing;

namespace C1.Win.C1Ribbon
{
    /// <summary>Base of the ribbon elements: keeps name, text and images, and raises its events when asked.</summary>
    public class RibbonItem : Component
    {
        internal object Owner;

        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public Image SmallImage { get; set; }
        public Image LargeImage { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }

        /// <summary>The ribbon the item sits on, found through its owners.</summary>
        public C1Ribbon Ribbon
        {
            get
            {
                object o = Owner;
                while (o is RibbonItem ri) o = ri.Owner;
                return o as C1Ribbon;
            }
        }

        public event EventHandler Click;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;

        public void PerformClick() => OnClick(EventArgs.Empty);
        protected virtual void OnClick(EventArgs e) => Click?.Invoke(this, e);
        protected virtual void OnMouseEnter(EventArgs e) => MouseEnter?.Invoke(this, e);
        protected virtual void OnMouseLeave(EventArgs e) => MouseLeave?.Invoke(this, e);
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonTab : RibbonItem
    {
        public RibbonTab() { Groups = new RibbonItemCollection<RibbonGroup>(this); }
        public RibbonItemCollection<RibbonGroup> Groups { get; }
    }

    public class RibbonGroup : RibbonItem
    {
        public RibbonGroup() { Items = new RibbonItemCollection<RibbonItem>(this); }
        public RibbonItemCollection<RibbonItem> Items { get; }
        public Image Image { get; set; }
    }
}
