/*
 * Turns a themed button into a drop-down picker: clicking shows a lazily built popup menu below
 * the button, and choosing an entry makes it the selection, copies its text onto the button and
 * raises ItemClicked, unless the entry was registered with IgnoreDefaultClick. Items and Count
 * both go through the MainPopupMenu getter, so any access creates the menu and drops its sizing
 * placeholder once real entries exist. OnPaint adds a small down arrow at the right edge.
 * MTColoredLabelMenuItem is a menu entry that paints its own bold, centred text in the colour held
 * in its ForeColor field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using C1.Win.C1Themes;

using PRIRONOR.Util;
using PRIRONOR;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
    #region MTCmbButton *****
    [DefaultEvent("ItemClicked")]
    public class MTCmbButton : MTC1Button
    {
        #region Fields (4)

        /// <summary>
        /// Changed only by SetSelection and Clear; null means nothing is selected.
        /// </summary>
        private ToolStripItem _selectedItem = null;
        /// <summary>
        /// Created on first use by MainPopupMenu; only Clear reads this field directly, which is
        /// why it tolerates null.
        /// </summary>
        private MTThemedContextMenu _mainPopupMenu = null;
        /// <summary>
        /// Entries whose clicks are swallowed; created on the first IgnoreDefaultClick call.
        /// </summary>
        private List<ToolStripItem> _ignoreClickList = null;
        private bool inInit = false;

        #endregion Fields

        #region Constructors (1)

        public MTCmbButton()
            : base()
        {
            Initialize();
        }

        #endregion Constructors

        #region Properties (1)

        /// <summary>
        /// Text box value. Don't use for selecting purposes (use SelectedIndex, SelectedItem, SelectedTag etc).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new string Text
        {
            get { return base.Text; }
            // The setter is private so that only a selection change or Clear can alter the
            // caption.
            private set { base.Text = value; }
        }

        #endregion Properties (1)

        #region Methods (8)

        // Public methods (6) 

        /// <summary>
        /// Clears items
        /// </summary>
        public void Clear()
        {
            // The placeholder entry is cleared too and is not re-added, because the menu already
            // exists.
            _mainPopupMenu?.Items.Clear();
            _ignoreClickList?.Clear();
            _selectedItem = null;
            Text = null;
        }
        public bool SetSelection(int index)
        {
            // An out-of-range index clears the selection but leaves Text at its previous caption.
            if (index < 0 || index >= Items.Count)
            {
                _selectedItem = null;
                return false;
            }
            else
            {
                _selectedItem = Items[index];
                Text = _selectedItem.Text;
                // Marks the entry as selected in the menu, in addition to recording it here.
                _selectedItem.Select();
                return true;
            }
        } // end SetSelection
        /// <summary>
        /// Set selection to item that matches the given tagValue.
        /// </summary>
        /// <param name="tagValue">if null will match to Item.Tag == null.</param>
        public bool SetSelectionByTag(object tagValue)
        {
            ToolStripItem item = GetSelectionByTag(tagValue);
            if (item == null) return false;
            else return SetSelection(Items.IndexOf(item));
        }
        public ToolStripItem GetSelectionByTag(object tagValue)
        {
            ToolStripItem retVal = null;
            foreach (ToolStripItem item in Items)
            {
                // A null tag matches an entry whose Tag is null; otherwise the tag's own Equals
                // decides, and with duplicate tags the first entry wins.
                if (((tagValue == null) && (item.Tag == null)) ||
                   ((tagValue != null) && tagValue.Equals(item.Tag)))
                {
                    retVal = item;
                    break;
                }
            }
            return retVal;
        }

        #endregion Methods

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ToolStripItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // An entry not in Items gives IndexOf -1, which clears the selection like null
                // does.
                if (value == null) SetSelection(-1);
                else SetSelection(Items.IndexOf(value));
            }
        }
        private void Initialize()
        {
            // Only toggles the flag; it runs from the constructor, on parenting and on resize in
            // design mode.
            inInit = true;
            // do NOT call item initializes here - use IntializeGroupItems etc...
            inInit = false;
        }
        /// <summary>
        /// return the "first level" popup menu that can be directly shown... 
        /// </summary>
        /// <remarks>this will create the menu if it does not exist; also contains items for all pickers that are associated with main parent picker</remarks>
        private MTThemedContextMenu MainPopupMenu
        {
            get
            {
                if (_mainPopupMenu == null)
                {
                    // add a dummy item to ensure proper sizing
                    _mainPopupMenu = new MTThemedContextMenu();
                    _mainPopupMenu.Opening += (sender, e) =>
                    {
                        // Fills the menu only when it is empty or still holds just the
                        // placeholder.
                        if ((MainPopupMenu.Items.Count < 1) || "***DUMMY***".Equals(MainPopupMenu.Items[0].Tag))
                            PopulateMainPopupMenu(MainPopupMenu); // force--only do this once.
                        // Re-applies the selection each time the menu opens, so the caption and
                        // the highlighted entry match SelectedItem.
                        MainMenuUpdateItems();
                    };

                    _mainPopupMenu.ItemClicked += new ToolStripItemClickedEventHandler(_mainPopupMenu_ItemClicked);
                    _mainPopupMenu.Items.Add(new ToolStripMenuItem() { Tag = "***DUMMY***" });
                }
                // After a first Items.Add("A") the count is 2 with the placeholder at index 0; the
                // next getter call removes it, leaving "A" at index 0.
                if ((_mainPopupMenu.Items.Count > 1) && "***DUMMY***".Equals(_mainPopupMenu.Items[0].Tag))
                    _mainPopupMenu.Items.RemoveAt(0);
                // Callers receive whatever SkinIt returns.
                return _mainPopupMenu.SkinIt();
            }
        }
        private void _mainPopupMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Ignored entries neither change the selection nor raise ItemClicked.
            if((_ignoreClickList != null) && (e.ClickedItem != null) && _ignoreClickList.Contains(e.ClickedItem)) return;
            // The selection is set before the event is raised, so handlers already see the new
            // SelectedItem and caption.
            SelectedItem = e.ClickedItem;
            OnItemClicked(SelectedItem);

        } // end _mainPopupMenu_ItemClicked
        /// <summary>
        /// Set click event to not execute.
        /// </summary>
        public void IgnoreDefaultClick(ToolStripItem item)
        {
            if (item == null) return;
            // The list is created lazily and an entry already in it is not added twice.
            if (_ignoreClickList == null) _ignoreClickList = new List<ToolStripItem>();
            else if (_ignoreClickList.Contains(item)) return;
            _ignoreClickList.Add(item);
        } // end IgnoreDefaultClick
        private void MainMenuUpdateItems()
        {
            // Assigning the property to itself re-runs SetSelection for the current entry.
            SelectedItem = SelectedItem;
        }
        /// <summary>
        /// Use to add/remove/change contents of the dropdown menu, after the menu already exists.
        /// </summary>
        private void PopulateMainPopupMenu(ContextMenuStrip menu)
        {
            if (menu == null) return;
            try
            {
                // Nothing custom
            }
            catch (Exception ex) 
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null); // Not Localized
            }
        }
        public ToolStripItemCollection Items => MainPopupMenu.Items;
        /// <summary>
        /// Counts the placeholder too while it is still present.
        /// </summary>
        public int Count => MainPopupMenu.Items.Count;

        #region Paint Routines
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            const int width = 5;
            const int height = 3;

            // Positions the arrow 2 px from the right edge of the client rectangle, centred
            // vertically. For a button of Width=80, Height=23 this gives X=73 and Y=10.
            Rectangle rect = new Rectangle()
            {
                X = ClientRectangle.X + ClientRectangle.Width - width - 2,
                Width = width,
                Y = ClientRectangle.Y + (ClientRectangle.Height - height) / 2,
                Height = height
            };
            // create an isoceles triangle
            var Points = new Point[] { new Point(rect.X, rect.Y), new Point(rect.X + width, rect.Y), new Point(rect.X + width / 2, rect.Y + height) };
            using (Brush brs = new SolidBrush(SystemColors.ControlDarkDark))
            {
                // The brush is disposed by the using block once the triangle is filled.
                e.Graphics.FillPolygon(brs, Points);
            } // using Brush
        } // end OnPaint
        #endregion Paint Routines
        public event ToolStripItemClickedEventHandler ItemClicked;
        private void OnItemClicked(ToolStripItem item)
        {
            var e = new ToolStripItemClickedEventArgs(item);
            ItemClicked?.Invoke(this, e);
        }
        #region Event Handling

        #region C1Button Overrides
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // (0, Height) is the button's bottom-left corner, so the menu opens just below it and
            // extends to the right.
            Point indicatorPoint = new Point(0, Height);
            MainPopupMenu.Show(this, indicatorPoint, ToolStripDropDownDirection.BelowRight);
        } // end OnClick
        #endregion C1Button Overrides

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // At design time a resize re-runs Initialize, unless it is already running.
            if (!inInit && DesignTimeHelper.IsInDesignMode)
            {
                Initialize();
            }
        }
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                Initialize();
            }
        }
        #endregion Event Handling
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
    #endregion MTCmbButton

    #region MTColoredLabelMenuItem
    /// <summary>
    /// Menu entry drawn as a bold caption in its own colour; base.OnPaint is not called, so only
    /// this text is drawn.
    /// </summary>
    public class MTColoredLabelMenuItem : ToolStripMenuItem
    {
        #region Fields (2)

        /// <summary>
        /// These public fields hide the inherited ForeColor and Text properties; OnPaint reads the
        /// fields, while code holding a base-type reference reaches the base properties.
        /// </summary>
        public Color ForeColor;
        public string Text;

        #endregion Fields

        #region Constructors (2)

        public MTColoredLabelMenuItem() : base()
        {
        }
        public MTColoredLabelMenuItem(string txt) : base(txt)
        {
            // The caption goes both to the base item through the base constructor and to the
            // hiding field that OnPaint uses.
            Text = txt;
        }

        #endregion Constructors
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Saved so the shared Graphics gets its smoothing mode back after drawing.
            var OldSmoothingMode = g.SmoothingMode;

            // Draw menu item text
            g.SmoothingMode = SmoothingMode.HighQuality;
            using (Font fnt = new Font(Font, FontStyle.Bold))
            {
                SizeF textMeasure = Text.Measure(fnt);
                // If Center().X is 50 and the text is 40 wide, textX is 30; a 120-wide text gives
                // -10, which is clamped up to 2.
                int textX = e.ClipRectangle.Center().X - (Convert.ToInt32(textMeasure.Width) / 2);
                if (textX < 2)  //minimum x location
                    textX = 2;
                // Integer division: with Height 22 and a 14-high text, textY is 11 - 7 = 4.
                int textY = ((Height / 2) - (Convert.ToInt32(textMeasure.Height) / 2));
                using (var br = new SolidBrush(ForeColor))
                {
                    g.DrawString(Text, fnt, br, textX, textY);
                }
            }
            // restore graphics
            g.SmoothingMode = OldSmoothingMode;
        } // end OnPaint
    } // end class MTColoredLabelMenuItem
    #endregion MTColoredLabelMenuItem
} // end namespace PRIRONOR
