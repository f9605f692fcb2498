// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    public enum RibbonEventType { Click, DropDown, CloseUp, DropDownClosed, EnterPopup, ExitPopup, MenuDropDown, MenuCloseUp, LayoutChanged, RibbonStartMinimizing, RibbonEndMinimizing, SelectedTabChanged }
    public enum QatItemAction { Add, Remove }
    public enum TextImageRelation { ImageBeforeText, ImageAboveText, TextBeforeImage, TextAboveImage, Overlay }
    public enum SupportedGroupSizing { Default, LargeImageOnly, SmallImageOnly, TextOnly, ImageOnly }
    public enum DropDownAlignment { Default, Left, Center, Right }
    public enum RibbonComboBoxStyle { DropDown, DropDownList, Default = DropDown }

    public class RibbonEventArgs : EventArgs
    {
        public RibbonEventArgs(RibbonEventType eventType, RibbonItem item) { EventType = eventType; Item = item; }
        public RibbonEventType EventType { get; }
        public RibbonItem Item { get; }
    }

    public class QatItemsChangedEventArgs : EventArgs
    {
        public QatItemsChangedEventArgs(QatItemAction action, RibbonItem item) { Action = action; Item = item; }
        public QatItemAction Action { get; }
        public RibbonItem Item { get; }
    }

    public class DrawItemEventArgs : EventArgs
    {
        public DrawItemEventArgs(Graphics g, Rectangle bounds, RibbonItem item, System.Windows.Forms.DrawItemState state, Color foreColor) { Graphics = g; Bounds = bounds; Item = item; State = state; ForeColor = foreColor; }
        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public System.Windows.Forms.DrawItemState State { get; }
        public Color ForeColor { get; }
        public RibbonItem Item { get; }
    }

    public class MeasureItemEventArgs : EventArgs
    {
        public MeasureItemEventArgs(Graphics g, RibbonItem item, int width, int height) { Graphics = g; Item = item; ItemWidth = width; ItemHeight = height; }
        public Graphics Graphics { get; }
        public RibbonItem Item { get; }
        public int ItemWidth { get; set; }
        public int ItemHeight { get; set; }
    }

    public delegate void RibbonEventHandler(object sender, RibbonEventArgs e);
    public delegate void QatItemsChangedEventHandler(object sender, QatItemsChangedEventArgs e);
    public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);
    public delegate void MeasureItemEventHandler(object sender, MeasureItemEventArgs e);

    /// <summary>Items of a ribbon element; items added learn the element they belong to.</summary>
    public class RibbonItemCollection : CollectionBase, IEnumerable<RibbonItem>
    {
        readonly object owner;
        int updating;

        public RibbonItemCollection(object owner) { this.owner = owner; }

        public RibbonItem this[int index] { get => (RibbonItem)List[index]; set => List[index] = value; }
        public RibbonItem this[string name] => this.FirstOrDefault(i => i.Name == name);

        /// <summary>Adds the item at the end; an item already in the collection moves there (a collection holds an item once).</summary>
        public int Add(RibbonItem item) { Remove(item); return List.Add(item); }

        /// <summary>Adds a button showing the text and returns it.</summary>
        public RibbonButton Add(string text)
        {
            var b = new RibbonButton(text);
            Add(b);
            return b;
        }

        /// <summary>The index of the first item showing the text (-1 when none).</summary>
        public int IndexOf(string text)
        {
            for (int i = 0; i < Count; i++) if (this[i].Text == text) return i;
            return -1;
        }
        public void Insert(int index, RibbonItem item) => List.Insert(index, item);
        public void Remove(RibbonItem item) { if (List.Contains(item)) List.Remove(item); }
        public bool Contains(RibbonItem item) => List.Contains(item);
        public int IndexOf(RibbonItem item) => List.IndexOf(item);
        public void AddRange(RibbonItem[] items) { foreach (RibbonItem i in items) Add(i); }

        /// <summary>Disposes every item and empties the collection.</summary>
        public void ClearAndDisposeItems()
        {
            var items = this.ToList();
            Clear();
            foreach (RibbonItem i in items) i.Dispose();
        }

        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (updating > 0) updating--; }

        protected override void OnInsertComplete(int index, object value)
        {
            if (value is RibbonItem ri) ri.Owner = owner;
            base.OnInsertComplete(index, value);
        }

        protected override void OnValidate(object value)
        {
            if (!(value is RibbonItem)) throw new ArgumentException("Not a RibbonItem", nameof(value));
        }

        public new IEnumerator<RibbonItem> GetEnumerator() => InnerList.Cast<RibbonItem>().GetEnumerator();
    }

    /// <summary>A typed list of ribbon parts (tabs, groups) that tells each its owner.</summary>
    public class RibbonItemCollection<T> : List<T> where T : RibbonItem
    {
        readonly object owner;

        public RibbonItemCollection(object owner) { this.owner = owner; }

        public new void Add(T item)
        {
            item.Owner = owner;
            base.Add(item);
        }

        public new void Insert(int index, T item)
        {
            item.Owner = owner;
            base.Insert(index, item);
        }

        public T this[string name] => Find(i => i.Name == name);
    }

    /// <summary>The ribbon bar: a plain control docked on top that keeps its tabs, QAT and menus, and raises its events.</summary>
    public partial class C1Ribbon : Control, ISupportInitialize
    {
        RibbonTab selectedTab;
        bool minimized;

        public C1Ribbon()
        {
            Tabs = new RibbonItemCollection<RibbonTab>(this);
            Qat = new RibbonQat { Owner = this };
            ApplicationMenu = new RibbonApplicationMenu { Owner = this };
            ConfigToolBar = new RibbonConfigToolBar { Owner = this };
            TopToolBar = new RibbonTopToolBar { Owner = this };
            BottomToolBar = new RibbonBottomToolBar { Owner = this };
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            Dock = DockStyle.Top;
        }

        public RibbonItemCollection<RibbonTab> Tabs { get; }
        public RibbonQat Qat { get; }
        public RibbonApplicationMenu ApplicationMenu { get; }
        public RibbonConfigToolBar ConfigToolBar { get; }
        public RibbonTopToolBar TopToolBar { get; }
        public RibbonBottomToolBar BottomToolBar { get; }
        VisualStyle visualStyle = VisualStyle.Office2010Blue;

        public VisualStyle VisualStyle
        {
            get => visualStyle;
            set { if (visualStyle == value) return; visualStyle = value; VisualStyleChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler VisualStyleChanged;
        public bool HideTabHeaderRow { get; set; }
        public bool HideAppMenuWithTHR { get; set; }
        public bool ShowMinimizeButton { get; set; } = true;
        public bool AllowMinimize { get; set; } = true;
        /// <summary>Locked while the ribbon's items are being changed as a whole.</summary>
        public object PaintLock { get; } = new object();
        private int updateCount;
        public ToolTipSettings ToolTipSettings { get; } = new ToolTipSettings();

        /// <summary>The names of the items on the quick access toolbar, comma separated ("" for none).</summary>
        public string QatItemNames
        {
            get => string.Join(",", Qat.ItemLinks.Select(i => i.Name));
            set
            {
                Qat.ItemLinks.Clear();
                if (value == null) return;
                foreach (string n in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    RibbonItem i = FindItem(n);
                    if (i != null) Qat.ItemLinks.Add(i);
                }
            }
        }

        public RibbonTab SelectedTab
        {
            get => selectedTab != null && selectedTab.Visible ? selectedTab : Tabs.FirstOrDefault(t => t.Visible);
            set
            {
                if (selectedTab == value) return;
                selectedTab = value;
                value?.RaiseSelect();
                OnRibbonEvent(new RibbonEventArgs(RibbonEventType.SelectedTabChanged, value));
                SelectedTabChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SelectedTabIndex { get => SelectedTab == null ? -1 : Tabs.IndexOf(SelectedTab); set => SelectedTab = value >= 0 && value < Tabs.Count ? Tabs[value] : null; }

        public bool Minimized
        {
            get => minimized;
            set
            {
                if (minimized == value) return;
                OnRibbonEvent(new RibbonEventArgs(RibbonEventType.RibbonStartMinimizing, null));
                minimized = value;
                AutoHeight();
                OnRibbonEvent(new RibbonEventArgs(RibbonEventType.RibbonEndMinimizing, null));
                MinimizedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event RibbonEventHandler RibbonEvent;
        public event EventHandler MinimizedChanged;
        public event EventHandler SelectedTabChanged;

        protected internal virtual void OnRibbonEvent(RibbonEventArgs e) => RibbonEvent?.Invoke(this, e);

        public void BeginUpdate() => updateCount++;
        public void EndUpdate() { if (updateCount > 0) updateCount--; if (updateCount == 0) { AutoHeight(); Invalidate(); } }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Looks an item up by name through tabs, groups, menus and toolbars.</summary>
        public RibbonItem FindItem(string name)
        {
            foreach (RibbonItem i in AllItems()) if (i.Name == name) return i;
            return null;
        }

        IEnumerable<RibbonItem> AllItems()
        {
            var stack = new Stack<RibbonItem>();
            foreach (RibbonTab t in Tabs) stack.Push(t);
            stack.Push(ApplicationMenu); stack.Push(ConfigToolBar); stack.Push(TopToolBar); stack.Push(BottomToolBar);
            while (stack.Count > 0)
            {
                RibbonItem i = stack.Pop();
                yield return i;
                foreach (RibbonItem c in i.ChildItems()) stack.Push(c);
            }
        }
    }

    public class ToolTipSettings
    {
        public bool Enabled { get; set; } = true;
        public int InitialDelay { get; set; } = 500;
        public int AutoPopDelay { get; set; } = 5000;
        public int ReshowDelay { get; set; } = 100;
        public int AutomaticDelay { get; set; } = 500;
        public Font Font { get; set; }
    }

    /// <summary>The status bar: a plain strip docked at the bottom with left and right item panes.</summary>
    public partial class C1StatusBar : Control, ISupportInitialize
    {
        public C1StatusBar()
        {
            LeftPaneItems = new RibbonItemCollection(this);
            RightPaneItems = new RibbonItemCollection(this);
            Dock = DockStyle.Bottom;
            Height = 23;
        }

        public RibbonItemCollection LeftPaneItems { get; }
        public RibbonItemCollection RightPaneItems { get; }
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Office2010Blue;
        public int RightPaneWidth { get; set; }   // 0: as wide as its visible items need
        public bool Sizing { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
