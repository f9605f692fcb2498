// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Command
{
    /// <summary>A tab control: the pages are its TabPages.</summary>
    public class C1DockingTab : TabControl, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        /// <summary>
        /// VisualStyle is only stored in this stub and nothing draws with it; the C1 control
        /// restyles itself from it.
        /// </summary>
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
        public VisualStyle VisualStyleBase { get; set; } = VisualStyle.Office2010Blue;
        public int TabsSpacing { get; set; }
        /// <summary>
        /// CanCloseTabs and CanAutoHide are only stored; this stub shows no close buttons and does
        /// no auto-hide, unlike the C1 control.
        /// </summary>
        public bool CanCloseTabs { get; set; }
        public bool CanAutoHide { get; set; }
        public bool ShowCaption { get; set; }
        public bool ShowSingleTab { get; set; } = true;
        public new C1DockingTabPageCollection TabPages => new C1DockingTabPageCollection(this);
    }

    /// <summary>The pages of a docking tab.</summary>
    public class C1DockingTabPageCollection : IEnumerable<C1DockingTabPage>
    {
        readonly C1DockingTab tab;
        internal C1DockingTabPageCollection(C1DockingTab tab) { this.tab = tab; }

        IEnumerable<C1DockingTabPage> Pages => ((TabControl)tab).TabPages.OfType<C1DockingTabPage>();
        public int Count => ((TabControl)tab).TabPages.Count;
        public C1DockingTabPage this[int index] => ((TabControl)tab).TabPages[index] as C1DockingTabPage;
        public C1DockingTabPage this[string key] => ((TabControl)tab).TabPages[key] as C1DockingTabPage;
        public void Add(C1DockingTabPage page) => ((TabControl)tab).TabPages.Add(page);
        public void Insert(int index, C1DockingTabPage page) => ((TabControl)tab).TabPages.Insert(index, page);
        public void Remove(C1DockingTabPage page) => ((TabControl)tab).TabPages.Remove(page);
        public void Clear() => ((TabControl)tab).TabPages.Clear();
        public bool Contains(C1DockingTabPage page) => ((TabControl)tab).TabPages.Contains(page);
        public int IndexOf(C1DockingTabPage page) => ((TabControl)tab).TabPages.IndexOf(page);
        public IEnumerator<C1DockingTabPage> GetEnumerator() => Pages.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class C1DockingTabPage : TabPage
    {
        public string TabText { get => Text; set => Text = value; }
        public string CaptionText { get; set; } = "";
        public bool TabVisible { get; set; } = true;
    }

    /// <summary>The topic bar: pages holding links, shown as a list.</summary>
    public class C1TopicBar : Control
    {
        /// <summary>
        /// This stub draws nothing for its pages or their links, unlike C1's topic bar, which shows
        /// them.
        /// </summary>
        public C1TopicPageCollection Pages { get; } = new C1TopicPageCollection();
        public VisualStyle VisualStyle { get; set; } = VisualStyle.Custom;
    }

    public class C1TopicPageCollection : Collection<C1TopicPage> { }
    public class C1TopicLinkCollection : Collection<C1TopicLink> { }

    public class C1TopicPage
    {
        public C1TopicPage() { }
        public C1TopicPage(string text) { Text = text; }
        public string Text { get; set; } = "";
        public string ToolTipText { get; set; } = "";
        public object Tag { get; set; }
        public bool Collapsed { get; set; }
        public C1TopicLinkCollection Links { get; } = new C1TopicLinkCollection();
    }

    public class C1TopicLink
    {
        public C1TopicLink() { }
        public C1TopicLink(string text) { Text = text; }
        public string Text { get; set; } = "";
        public string ToolTipText { get; set; } = "";
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
    }
}
