// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Collections.Generic;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    /// <summary>The ribbon bar: a plain control docked on top that keeps its tabs.</summary>
    public class C1Ribbon : Control
    {
        public C1Ribbon()
        {
            Tabs = new RibbonItemCollection<RibbonTab>(this);
            Dock = DockStyle.Top;
        }

        public RibbonItemCollection<RibbonTab> Tabs { get; }
    }

    /// <summary>Items of a ribbon element; items added learn the ribbon they belong to.</summary>
    public class RibbonItemCollection<T> : List<T> where T : RibbonItem
    {
        readonly object owner;

        public RibbonItemCollection(object owner) { this.owner = owner; }

        public new void Add(T item)
        {
            item.Owner = owner;
            base.Add(item);
        }
    }
}
