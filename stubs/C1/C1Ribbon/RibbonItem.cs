// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    /// <summary>Base of the ribbon elements: keeps name, text, images and the other settings callers make, and raises its events when asked.</summary>
    public class RibbonItem : Component
    {
        internal object Owner;
        string text = "";

        public string Name { get; set; } = "";
        public virtual string Text { get => text; set { if (text == value) return; text = value ?? ""; OnTextChanged(EventArgs.Empty); Repaint(); } }

        /// <summary>Redraws the ribbon or status bar the item sits on, and the group drop-down its text box is typed in.</summary>
        internal void Repaint()
        {
            object o = Owner;
            while (o is RibbonItem ri) o = ri.Owner;
            (o as System.Windows.Forms.Control)?.Invalidate();
            (this as RibbonEditItem)?.TextBox.Parent?.Invalidate();
        }
        public Image SmallImage { get; set; }
        public Image LargeImage { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        string toolTip = "";
        /// <summary>Redraws the ribbon when it changes: a config toolbar item without text shows it.</summary>
        public string ToolTip { get => toolTip; set { if (toolTip == value) return; toolTip = value ?? ""; Repaint(); } }
        public string KeyTip { get; set; } = "";
        public string Description { get; set; } = "";
        public string HelpText { get; set; } = "";
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Color ForeColorOuter { get; set; }
        public Color BackColor { get; set; }
        public bool CanBeAddedToQat { get; set; } = true;
        public bool AllowImageScaling { get; set; } = true;
        public TextImageRelation TextImageRelation { get; set; } = TextImageRelation.ImageBeforeText;
        public SupportedGroupSizing SupportedGroupSizing { get; set; }
        public bool OwnerDraw { get; set; }
        public bool Faded { get; set; }
        public bool Selected { get; set; }
        public bool IsSelected => Selected;
        public int Width { get; set; }
        public int Height { get; set; }
        public bool SelectableInListItem { get; set; }
        public bool AllowSelection { get; set; } = true;
        public bool GripHandleVisible { get; set; }

        /// <summary>The group holding this item (found through its owners).</summary>
        public RibbonGroup Group
        {
            get
            {
                object o = Owner;
                while (o is RibbonItem ri && !(o is RibbonGroup)) o = ri.Owner;
                return o as RibbonGroup;
            }
        }

        /// <summary>The tab holding this item (found through its owners).</summary>
        public RibbonTab Tab
        {
            get
            {
                object o = Owner;
                while (o is RibbonItem ri && !(o is RibbonTab)) o = ri.Owner;
                return o as RibbonTab;
            }
        }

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

        /// <summary>The element holding this item (a ribbon item, the ribbon or the status bar).</summary>
        public object Parent => Owner;

        public event EventHandler Click;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event EventHandler TextChanged;
        public event DrawItemEventHandler DrawItem;
        public event MeasureItemEventHandler MeasureItem;

        public void PerformClick() => OnClick(EventArgs.Empty);
        protected virtual void OnClick(EventArgs e) => Click?.Invoke(this, e);
        protected virtual void OnMouseEnter(EventArgs e) => MouseEnter?.Invoke(this, e);
        protected virtual void OnMouseLeave(EventArgs e) => MouseLeave?.Invoke(this, e);
        protected virtual void OnGotFocus(EventArgs e) => GotFocus?.Invoke(this, e);
        protected virtual void OnLostFocus(EventArgs e) => LostFocus?.Invoke(this, e);
        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
        protected virtual void OnDrawItem(DrawItemEventArgs e) => DrawItem?.Invoke(this, e);
        internal void RaiseDrawItem(DrawItemEventArgs e) => OnDrawItem(e);
        protected virtual void OnMeasureItem(MeasureItemEventArgs e) => MeasureItem?.Invoke(this, e);

        public void Focus() => OnGotFocus(EventArgs.Empty);

        internal virtual IEnumerable<RibbonItem> ChildItems() => Enumerable.Empty<RibbonItem>();

        public override string ToString() => Text;
    }

    /// <summary>An item that holds other items (menus, toolbars, groups).</summary>
    public class RibbonItemHost : RibbonItem
    {
        public RibbonItemHost() { Items = new RibbonItemCollection(this); }
        public RibbonItemCollection Items { get; }
        internal override IEnumerable<RibbonItem> ChildItems() => Items;
    }

    public class RibbonButton : RibbonItem
    {
        public RibbonButton() { }
        public RibbonButton(string text) { Text = text; }
        public RibbonButton(string text, Image smallImage) { Text = text; SmallImage = smallImage; }
        public Keys ShortcutKeys { get; set; }
        public string ShortcutKeyDisplayString { get; set; }
        public bool HideOnMouseUp { get; set; } = true;
    }

    /// <summary>A button that stays pressed; in a ToggleGroupName group only one is pressed at a time.</summary>
    public class RibbonToggleButton : RibbonButton
    {
        bool pressed;

        public string ToggleGroupName { get; set; } = "";
        public bool CanDepress { get; set; } = true;

        public bool Pressed
        {
            get => pressed;
            set
            {
                if (pressed == value) return;
                pressed = value;
                if (value && ToggleGroupName.Length > 0 && Owner is RibbonItemHost h)
                    foreach (RibbonToggleButton b in h.Items.OfType<RibbonToggleButton>())
                        if (b != this && b.ToggleGroupName == ToggleGroupName) b.Pressed = false;
                PressedChanged?.Invoke(this, EventArgs.Empty);
                if (value && Owner is RibbonToggleGroup g) g.ButtonPressed(this);
                Repaint();
            }
        }

        public event EventHandler PressedChanged;

        protected override void OnClick(EventArgs e)
        {
            if (!Pressed || CanDepress) Pressed = !Pressed;
            base.OnClick(e);
        }
    }

    /// <summary>A group of toggle buttons of which one is pressed at a time.</summary>
    public class RibbonToggleGroup : RibbonItemHost
    {
        /// <summary>The pressed button of the group (null when none).</summary>
        public RibbonToggleButton PressedButton => Items.OfType<RibbonToggleButton>().FirstOrDefault(b => b.Pressed);

        public event EventHandler PressedButtonChanged;

        internal void ButtonPressed(RibbonToggleButton button)
        {
            foreach (RibbonToggleButton b in Items.OfType<RibbonToggleButton>())
                if (b != button && b.Pressed) b.Pressed = false;
            PressedButtonChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RibbonCheckBox : RibbonItem
    {
        bool isChecked;

        public RibbonCheckBox() { }
        public RibbonCheckBox(string text) { Text = text; }

        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChanged?.Invoke(this, EventArgs.Empty); Repaint(); }
        }

        public event EventHandler CheckedChanged;

        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }
    }

    public class RibbonLabel : RibbonItem
    {
        public RibbonLabel() { }
        public RibbonLabel(string text) { Text = text; }
        public int MinTextWidth { get; set; }
        public int MaxTextWidth { get; set; }
        public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleLeft;
    }

    public class RibbonSeparator : RibbonItem
    {
        public RibbonSeparator() { }
        public RibbonSeparator(string text) { Text = text; }
    }

    public class RibbonProgressBar : RibbonItem
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        public int Value { get; set; }
        public int Step { get; set; } = 10;
    }

    /// <summary>Base of the items that drop down a list of items (menus, split buttons).</summary>
    public class RibbonDropDownBase : RibbonItemHost
    {
    }

    /// <summary>A drop-down menu of items.</summary>
    public class RibbonMenu : RibbonDropDownBase
    {
        bool dropped;

        public RibbonMenu() { }
        public RibbonMenu(string text) { Text = text; }
        public DropDownAlignment DropDownAlign { get; set; }
        public int PopupWasActivatedAt { get; set; }
        public int MaxDropDownItems { get; set; } = 8;

        public bool DroppedDown
        {
            get => dropped;
            set
            {
                if (dropped == value) return;
                dropped = value;
                if (value) { DropDown?.Invoke(this, EventArgs.Empty); Ribbon?.OnRibbonEvent(new RibbonEventArgs(RibbonEventType.MenuDropDown, this)); }
                else Ribbon?.OnRibbonEvent(new RibbonEventArgs(RibbonEventType.MenuCloseUp, this));
            }
        }

        public event EventHandler DropDown;

        /// <summary>A menu's click drops it down; a split button's click is its button's.</summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (!(this is RibbonSplitButton)) DroppedDown = !DroppedDown;
        }
    }

    /// <summary>A button with a drop-down of items.</summary>
    public class RibbonSplitButton : RibbonMenu
    {
        public RibbonSplitButton() { }
        public RibbonSplitButton(string text) { Text = text; }
        public bool Pressed { get; set; }
        public string ToggleGroupName { get; set; } = "";
        public Keys ShortcutKeys { get; set; }
    }

    public class RibbonToolBar : RibbonItemHost
    {
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public bool GripHandleVisible { get; set; }
    }

    public class RibbonTopToolBar : RibbonToolBar { }
    public class RibbonBottomToolBar : RibbonToolBar { }
    public class RibbonConfigToolBar : RibbonToolBar { }

    /// <summary>The quick access toolbar: links to items shown elsewhere.</summary>
    public class RibbonQat : RibbonItem
    {
        public RibbonQat()
        {
            Items = new RibbonItemCollection(this);
            ItemLinks = new QatItemLinks(this);
            HotItemLinks = new RibbonItemCollection(this);
        }

        public RibbonItemCollection Items { get; }
        public QatItemLinks ItemLinks { get; }
        public RibbonItemCollection HotItemLinks { get; }
        public bool BelowRibbon { get; set; }

        public event QatItemsChangedEventHandler ItemsChanged;

        internal void RaiseItemsChanged(QatItemAction a, RibbonItem i) => ItemsChanged?.Invoke(this, new QatItemsChangedEventArgs(a, i));
        internal override IEnumerable<RibbonItem> ChildItems() => Items;
    }

    /// <summary>The QAT's links: adding or removing one raises the QAT's ItemsChanged; the items keep their own owners.</summary>
    public class QatItemLinks : System.Collections.ObjectModel.Collection<RibbonItem>
    {
        readonly RibbonQat qat;
        internal QatItemLinks(RibbonQat qat) { this.qat = qat; }

        protected override void InsertItem(int index, RibbonItem item)
        {
            base.InsertItem(index, item);
            qat.RaiseItemsChanged(QatItemAction.Add, item);
        }

        protected override void RemoveItem(int index)
        {
            RibbonItem i = this[index];
            base.RemoveItem(index);
            qat.RaiseItemsChanged(QatItemAction.Remove, i);
        }
    }

    public class RibbonApplicationMenu : RibbonItem
    {
        public RibbonApplicationMenu()
        {
            LeftPaneItems = new RibbonItemCollection(this);
            RightPaneItems = new RibbonItemCollection(this);
            BottomPaneItems = new RibbonItemCollection(this);
        }

        public RibbonItemCollection LeftPaneItems { get; }
        public RibbonItemCollection RightPaneItems { get; }
        public RibbonItemCollection BottomPaneItems { get; }
        public int RightPaneWidth { get; set; }
        public int DropDownWidth { get; set; }

        public event EventHandler DropDown;

        /// <summary>Opens the menu: raises DropDown.</summary>
        public void ShowDropDown() => DropDown?.Invoke(this, EventArgs.Empty);

        internal override IEnumerable<RibbonItem> ChildItems() => LeftPaneItems.Concat(RightPaneItems).Concat(BottomPaneItems);
    }

    public class RibbonTab : RibbonItem
    {
        public RibbonTab() { Groups = new RibbonItemCollection<RibbonGroup>(this); }
        public RibbonTab(string text) : this() { Text = text; }
        public RibbonItemCollection<RibbonGroup> Groups { get; }
        public Image Image { get; set; }

        /// <summary>Raised when the tab becomes the ribbon's selected tab.</summary>
        public event EventHandler Select;

        internal void RaiseSelect() => Select?.Invoke(this, EventArgs.Empty);

        internal override IEnumerable<RibbonItem> ChildItems() => Groups;
    }

    public class RibbonGroup : RibbonItemHost
    {
        public RibbonGroup() { }
        public RibbonGroup(string text) { Text = text; }
        public Image Image { get; set; }
        public bool HasLauncherButton { get; set; }
        public string LauncherToolTip { get; set; } = "";

        public event EventHandler DialogLauncherClick;

        public void PerformDialogLauncherClick() => DialogLauncherClick?.Invoke(this, EventArgs.Empty);

        /// <summary>A group with a DialogLauncherClick handler shows its launcher.</summary>
        internal bool HasDialogLauncher => DialogLauncherClick != null;
    }

    /// <summary>An entry of a list or menu pane; it shows the items given to it.</summary>
    public class RibbonListItem : RibbonItemHost
    {
        public RibbonListItem() { }
        public RibbonListItem(params RibbonItem[] items) { foreach (RibbonItem i in items) Items.Add(i); }
        public bool AllowSelection { get; set; } = true;
    }

    /// <summary>Base of the ribbon's edit items: label, text area and its width.</summary>
    public class RibbonEditItem : RibbonItem
    {
        public string Label { get; set; } = "";
        /// <summary>The box the text is typed in.</summary>
        public TextBox TextBox { get; } = new TextBox();
        public int LabelWidth { get; set; }
        public int TextAreaWidth { get; set; }
        public int GapBeforeTextArea { get; set; }
        public int MaxLength { get; set; } = 32767;
        public bool ReadOnly { get; set; }
        public HorizontalAlignment TextAlign { get; set; }

        public event EventHandler ChangeCommitted;
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;

        /// <summary>The text is the box's text.</summary>
        public override string Text { get => base.Text; set { base.Text = value; if (TextBox.Text != base.Text) TextBox.Text = base.Text; } }
        string committed;
        bool joined;

        /// <summary>Shows the box over the item's place on the host for typing (until the item is no longer shown); Enter commits the text and leaves the box to the ribbon, leaving the box commits a changed text.</summary>
        internal void Edit(Control host, Rectangle r)
        {
            TextBox box = TextBox;
            if (!joined)
            {
                joined = true;
                box.TextChanged += (s, e) => Text = box.Text;
                box.KeyPress += (s, e) => OnKeyPress(e);
                box.GotFocus += (s, e) => OnGotFocus(e);
                box.KeyDown += (s, e) => { OnKeyDown(e); if (!e.Handled && e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; OnChangeCommitted(EventArgs.Empty); box.Parent?.Focus(); } };
                box.LostFocus += (s, e) => { OnLostFocus(e); Commit(); };
            }
            if (box.Parent != host) host.Controls.Add(box);
            committed = Text;
            Place(host, r);
            box.Visible = true;
            box.BringToFront();
            box.Focus();
            box.SelectAll();
        }

        /// <summary>Puts the box over the text area of the item's place on the host.</summary>
        internal void Place(Control host, Rectangle r)
        {
            int label = Label.Length > 0 ? TextRenderer.MeasureText(Label + " ", host.Font).Width : 0;
            int right = this is RibbonNumericBox ? RibbonView.SpinArrow(r, 1).Left : int.MaxValue;   // a number box's arrows stay uncovered
            TextBox.Bounds = new Rectangle(r.X + label, r.Y, Math.Min(Math.Max(r.Width - label, TextAreaWidth), right - r.X - label), r.Height);
        }

        void Commit() { if (Text != committed) OnChangeCommitted(EventArgs.Empty); }

        protected internal virtual void OnChangeCommitted(EventArgs e) { committed = Text; ChangeCommitted?.Invoke(this, e); }
        protected virtual void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected virtual void OnKeyPress(KeyPressEventArgs e) => KeyPress?.Invoke(this, e);
    }

    public class RibbonTextBox : RibbonEditItem
    {
        public RibbonTextBox() { }
        public RibbonTextBox(string text) { Text = text; }
    }

    /// <summary>A combo box: a list of items, the selected one and its text.</summary>
    public class RibbonComboBox : RibbonEditItem
    {
        int selectedIndex = -1;
        bool dropped;

        public RibbonComboBox() { Items = new RibbonItemCollection(this); }

        public RibbonItemCollection Items { get; }
        public RibbonComboBoxStyle DropDownStyle { get; set; } = RibbonComboBoxStyle.DropDown;
        public int MaxDropDownItems { get; set; } = 8;
        public int DropDownWidth { get; set; }
        public DropDownAlignment DropDownAlign { get; set; }

        public int SelectedIndex
        {
            get => selectedIndex < Items.Count ? selectedIndex : -1;
            set
            {
                if (value < -1 || value >= Items.Count) value = -1;
                bool changed = value != selectedIndex;
                selectedIndex = value;
                if (value >= 0) base.Text = Items[value].Text;
                if (changed) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public RibbonItem SelectedItem
        {
            get => SelectedIndex >= 0 ? Items[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : Items.IndexOf(value);
        }

        /// <summary>Setting text that matches an item's selects it.</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                int i = Items.Cast<RibbonItem>().ToList().FindIndex(x => x.Text == value);
                if (i >= 0 && i != selectedIndex) { selectedIndex = i; SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }
            }
        }

        public bool DroppedDown
        {
            get => dropped;
            set
            {
                if (dropped == value) return;
                dropped = value;
                if (value) DropDown?.Invoke(this, EventArgs.Empty);
                else DropDownClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler DropDown;
        public event EventHandler DropDownClosed;

        internal override IEnumerable<RibbonItem> ChildItems() => Items;
    }

    /// <summary>A number box: Value kept between Minimum and Maximum, stepped by Increment.</summary>
    public class RibbonNumericBox : RibbonEditItem
    {
        decimal value;

        public decimal Minimum { get; set; }
        /// <summary>Unbounded (as far as a whole number goes) unless given: the trade quantity boxes give none.</summary>
        public decimal Maximum { get; set; } = int.MaxValue;
        public decimal Increment { get; set; } = 1;
        public int DecimalPlaces { get; set; }
        public string Format { get; set; } = "";
        public bool ThousandsSeparator { get; set; }

        /// <summary>Setting it shows it as its text; the value set again while the text shows another number (a typed one) is set again.</summary>
        public decimal Value
        {
            get => value;
            set
            {
                value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (this.value == value && !(Typed(out decimal shown) && shown != value)) return;
                this.value = value;
                base.Text = Shown(value);
                OnValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>The value as the box shows it: by Format, else with DecimalPlaces decimals where given, else as it is.</summary>
        string Shown(decimal v) => v.ToString(Format.Length > 0 ? Format : DecimalPlaces > 0 ? "F" + DecimalPlaces : "", CultureInfo.CurrentCulture);

        /// <summary>The number the text shows (false when it shows none).</summary>
        bool Typed(out decimal number) => decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out number);

        /// <summary>A typed number becomes the value (kept between Minimum and Maximum); other text shows the value again.</summary>
        protected internal override void OnChangeCommitted(EventArgs e)
        {
            if (Typed(out decimal typed)) Value = typed;
            else base.Text = Shown(value);
            base.OnChangeCommitted(e);
        }

        public event EventHandler ValueChanged;
        public event SpinButtonClickEventHandler SpinButtonClick;

        protected virtual void OnValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);

        /// <summary>Raises SpinButtonClick; unless a handler sets Handled, steps the value by Increment.</summary>
        protected virtual void OnSpinButtonClick(SpinButtonClickEventArgs e)
        {
            SpinButtonClick?.Invoke(this, e);
            if (!e.Handled) Value += e.Delta * Increment;
        }

        public void SpinUp() => OnSpinButtonClick(new SpinButtonClickEventArgs(1));
        public void SpinDown() => OnSpinButtonClick(new SpinButtonClickEventArgs(-1));

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            if (e.KeyCode == Keys.Up) { SpinUp(); e.Handled = true; }
            else if (e.KeyCode == Keys.Down) { SpinDown(); e.Handled = true; }
        }
    }

    public class SpinButtonClickEventArgs : EventArgs
    {
        public SpinButtonClickEventArgs(int delta) { Delta = delta; }
        /// <summary>+1 for up, -1 for down.</summary>
        public int Delta { get; }
        public bool Handled { get; set; }
    }

    public delegate void SpinButtonClickEventHandler(object sender, SpinButtonClickEventArgs e);

    /// <summary>A date box holding a DateTime Value.</summary>
    public class RibbonDatePicker : RibbonEditItem
    {
        DateTime value = DateTime.Today;

        public string Format { get; set; } = "";
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        public DateTime Value
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                base.Text = string.IsNullOrEmpty(Format) ? value.ToShortDateString() : value.ToString(Format, CultureInfo.CurrentCulture);
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;
    }

    public class RibbonColorPicker : RibbonMenu
    {
        public Color Color { get; set; }
    }

    /// <summary>A gallery: items shown as a grid of pictures, one of them selected.</summary>
    public class RibbonGallery : RibbonItemHost
    {
        public RibbonGalleryItem SelectedItem { get; set; }
        public int SelectedIndex { get => SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] as RibbonGalleryItem : null; }
        public int VisibleItems { get; set; } = 5;
        public Size ItemSize { get; set; } = new Size(32, 32);
        public RibbonItemCollection MenuItems { get; } = new RibbonItemCollection(null);
    }

    public class RibbonGalleryItem : RibbonItem
    {
        public RibbonGalleryItem() { }
        public RibbonGalleryItem(string text, Image image) { Text = text; LargeImage = image; }
    }
}
