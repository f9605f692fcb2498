/*
 * Themed drop-down list that paints its own rows in colors taken from the current visual style.
 * Recolor looks up the owning ribbon form once, reads back and selection colors from MTThemes and
 * stores them in the MT fields. OnDrawItem checks whether the style has changed, calls Recolor
 * when it has, then fills each row using those fields plus any per-row text color in RowColors.
 * RowColors is indexed by row, so ClearItems empties it along with the list.
 */
using System;
using C1.Win.C1List;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using System.Collections.Generic;
using PRIRONOR.Util;
using VisualStyle = C1.Win.C1Ribbon.VisualStyle;

namespace PRIRONOR.RegWin
{
	public class MTThemedComboBox : C1Combo
    {
        public VisualStyle LastVisStyle;
		private MTRibbonForm MTParentForm;

        public Color MTBack = Color.Empty;
        public Color MTFore = Color.Empty;
        public Color MTBackSelect = Color.Empty;
        public Color MTForeSelect = Color.Empty;
        public bool SetSplits = false;
        private bool ParentFormChecked = false;
        public List<Color> RowColors = new List<Color>();


		public MTThemedComboBox()
		{
            try
			{
                // BeginInit and EndInit group the grid settings so they are applied together.
                BeginInit();
                AllowColMove = false;
                AllowColSelect = true;
                AllowSort = false;
                ColumnHeaders = false;   // so column header row doesn't appear; hides it
                ColumnWidth = this.Width; // using column width 0 hides the column header but it makes it impossible to select. So instead hide the column header row
                ComboStyle = C1.Win.C1List.ComboStyleEnum.DropdownList;
                DataMode = C1.Win.C1List.DataModeEnum.AddItem;
                EditorBackColor = SystemColors.Window;
                EditorForeColor = SystemColors.WindowText;
                ExtendRightColumn = true;
                MaxDropDownItems = 20;
                Height = Height + 3;
                EndInit();

                // Owner drawing plus the DrawItem handler route every row through OnDrawItem.
                DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
                this.BorderStyle = BorderStyle.FixedSingle;   // So border will work when recoloring dark; the C1 border actually appearing white, it is blue, so use regular border instead since not needed
                this.DrawItem += new OwnerDrawCellEventHandler(OnDrawItem);
                this.BackColor = Color.White;

                if (DesignTimeHelper.IsInDesignMode) { return; }
            }
            catch (Exception ex)
            {
                // Setup failures are logged, not thrown, so the control is still created.
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                    MTErrorObj.Actions.Log, null, null, ex, "MTThemedComboBox - create");
                MTError.AddError(err);
            }
        }

        // done in method below due to name already existing with .NET version that returns first char only if a string item is passed, quite useless actually
        public int IndexOf(string item)
        {
            // Matching ignores case and only reads column 0. For example, "apple" finds a row
            // shown as "Apple"; if nothing matches, the result is -1.
            item = item.ToLower();
            for (int i = 0; i < ListCount; i++)
                if (GetItemText(i, 0)?.ToLower() == item) return i;
            return -1;
        }

        public void Recolor(VisualStyle style)
		{
            this.VisualStyle = C1.Win.C1List.VisualStyle.Custom;

			// The parent form is found on the first call only and cached, including a null result.
			if(!ParentFormChecked)
			{
				ParentFormChecked = true;
				MTParentForm = MTRibbonForm.FindMTRibbonFormParent(this);
			}

			// A locked form overrides the requested style, so every combo on it keeps the form's
			// look.
			if(MTParentForm != null && MTParentForm.VisualStyleLocked)
				style = MTParentForm.VisualStyleOrTheme;

			MTBack = MTThemes.GetColor(style, Theme_Color.ComboBack);
			MTFore = MTThemes.GetColor(style, Theme_Color.ComboFore);
			this.EditorBackColor = MTBack;
			// The editor text color is set only for the Custom style; other styles keep the
			// current EditorForeColor.
			if (style == C1.Win.C1Ribbon.VisualStyle.Custom)
			{
				this.EditorForeColor = MTFore;
				this.EditorBackColor = MTBack;
			}
			MTBackSelect = MTThemes.GetColor(style, Theme_Color.ComboBackSelected);
			MTForeSelect = MTThemes.GetColor(style, Theme_Color.ComboForeSelected);

			// to make consistent with My Data
			this.SelectedStyle.BackColor = MTBackSelect;
			this.SelectedStyle.ForeColor = MTForeSelect;
			// The highlight style is set too, so hover and selection use the same colors.
			this.Styles["HighlightRow"].BackColor = MTBackSelect;
			this.Styles["HighlightRow"].ForeColor = MTForeSelect;
			// OnDrawItem compares this value with the form's style to decide whether to recolor.
			LastVisStyle = style;
		}

        public void ClearItems()
        {
            base.ClearItems();

            // Row colors are positional, so stale entries would tint new rows.
            RowColors.Clear();
        }

        protected virtual void OnDrawItem(object sender, OwnerDrawCellEventArgs e)
        {
            // this improves recolor appearance;
            if (RowColors != null && RowColors.Count > 0 && !this.Font.Bold)
                this.Font = new Font(this.Font, FontStyle.Bold);

			try
			{
				// Owner draw is switched on for the first display column once, the first time it
				// exists. Until then SetSplits stays false, nothing is drawn here, and the check
				// runs again on the next draw.
				if (!SetSplits)
                {
                    if (this.Splits == null || this.Splits[0] == null || this.Splits.Count == 0 || this.Splits[0].DisplayColumns == null
                        || this.Splits[0].DisplayColumns.Count == 0)
                        return;

                    this.Splits[0].DisplayColumns[0].OwnerDraw = true;   // turn on ownerdraw only for item display
                    SetSplits = true;
                }

                if (MTParentForm != null && MTParentForm.VisualStyleLocked)
                {
                }
				else if(MTParentForm == null)
				{
					// With no parent form, the app-wide style is applied on every draw. That first
					// Recolor also performs the one-time parent lookup.
					Recolor(MTRibbonForm.AppVisualStyle);
				}
				else if(MTBack == Color.Empty || LastVisStyle != MTParentForm.VisualStyleOrTheme)   // Color.Empty in test for inheritance T-4.5.0
				{
					// Recolor runs only when colors are still unset or the form's style has
					// changed.
					Recolor(MTParentForm.VisualStyleOrTheme);
					LastVisStyle = MTParentForm.VisualStyleOrTheme;
				}

                // For example, with 5 items, rows 0 to 4 are drawn and row 5 is skipped.
                if (e.Row < 0 || e.Row > ListCount - 1)
                    return;

                Color rectColor, fgColor;

                // A cell counts as highlighted when its back color matches style 6.
                if (e.Style.BackColor == this.Styles[6].BackColor)  // highlight
				{
                    rectColor = MTBackSelect;
                    fgColor = MTForeSelect;
				}
				else
				{
                    rectColor = MTBack;
                    fgColor = MTFore;
                }

                // if row colors passed in, override fg color
                if (RowColors != null && RowColors.Count - 1 >= e.Row && RowColors[e.Row] != Color.Empty)
                {
                    // Plain red and green are swapped for the theme's versions so they stay
                    // readable on dark backgrounds.
                    fgColor = RowColors[e.Row];
                    if (fgColor == Color.Red)
                        fgColor = MTThemes.GetColor(Theme_Color.RedColorInMenu);
                    else if (fgColor == Color.Green)
                        fgColor = MTThemes.GetColor(Theme_Color.GreenColorInMenu);
                }

                // A disabled combo also gets an outline one pixel outside the cell, in the back
                // color.
                if (!Enabled)
				{
					using (Pen pen = new Pen(rectColor))
					{
						e.Graphics.DrawRectangle(pen, new Rectangle(e.CellRect.X - 1, e.CellRect.Y - 1, e.CellRect.Width + 1, e.CellRect.Height + 1));
					}
				}

                using (SolidBrush brush = new SolidBrush(rectColor))
				{
					e.Graphics.FillRectangle(brush, e.CellRect);
				}

				// fade font color too
                using (SolidBrush textBrush = Enabled ? new SolidBrush(fgColor) : new SolidBrush(fgColor.Fade(rectColor, 0.4)))
				{
					using (StringFormat sf = new StringFormat(StringFormatFlags.NoClip))
					{
						e.Graphics.DrawString(e.Text, Font, textBrush, e.CellRect, sf);
					}
				}

				// Marking the event handled stops the default drawing from painting over this one.
				e.Handled = true;
			}
			catch (Exception ex)
			{
				// Draw errors while the parent form is disposed or closed are ignored.
				if (MTParentForm?.IsDisposed == true || (MTParentForm as MTManagedWindow)?.IsClosed == true)
					return;

				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.Log, null, null, ex, "MTThemedComboBox - Draw");
				MTError.AddError(err);
			}
		}
	}   // MTThemedComboBox

}
