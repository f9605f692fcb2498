/*
 * Draws the same help icon directly as an InputControlHost inside a C1InputPanel and, on
 * mouse-down, shows a themed balloon tooltip with HelpText anchored to that panel. There is no
 * child picture box: the Current bitmap holds the icon to draw, Faded and the mouse enter and
 * leave handlers swap it, and each hover swap refreshes the parent so the Paint handler redraws it
 * over the grandparent's background. The tooltip is created on first use and reused. Mouse-up
 * hides it immediately, or after HIDE_DELAY through a found window's sync context, and a link
 * click opens the target and hides it.
 */
using System;
using PRIRONOR.RegWin;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Util;

using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Threading;
using PRIRONOR.Shared;
using System.ComponentModel;
using C1.Win.C1InputPanel;
using System.Drawing;
using PRIRONOR.Charting;

namespace PRIRONOR.Charting {
    public partial class MTHelpPopupInputConrol : InputControlHost {
        /// <summary>
        /// Mouse-down sets this to false once the help text contains a link, keeping the tip up so
        /// the link can be clicked; this class never sets it back.
        /// </summary>
        public bool HideOnMouseUp { get; set; } = true;
        bool _faded = true;
        C1SuperTooltip _DescToolTip = null;
        bool IsShown = false;
        static int HIDE_DELAY = 500;
        /// <summary>
        /// Bitmap drawn by the Paint handler; set from Faded in the constructor, on every Faded
        /// change and on hover.
        /// </summary>
        Bitmap Current;

        public MTHelpPopupInputConrol() {
            InitializeComponent();
            this.LostFocus += PicHelp_LostFocus;
            Current = Faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
        }

        /// <summary>
        /// Focus loss only clears IsShown here; the tip itself is hidden by mouse-up or a link
        /// click.
        /// </summary>
        private void PicHelp_LostFocus(object sender, EventArgs e) {
            if (IsShown && _DescToolTip != null) {
                IsShown = false;
            }
        }

        private void Tip_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e) {
            OpenExternal(e.HRef);
            if (_DescToolTip != null) {
                _DescToolTip.Hide();
                IsShown = false;
            }
        }

        /// <summary>
        /// Opens the link target through Process.Start and logs any failure instead of throwing, so
        /// a bad link never escapes the click handler.
        /// </summary>
        void OpenExternal(string path) {
            if (string.IsNullOrWhiteSpace(path)) return;

            try {
                Process.Start(path);
            }
            catch (Win32Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, string.Format("OpenExternal: {0}", path));
            }
            catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, null);
            }
        }

        public bool Faded {
            get {
                return _faded;
            }
            set {
                _faded = value;
                // Only swaps the bitmap; the new icon appears at the next repaint.
                Current = Faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
            }
        }

        [EditorAttribute(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string HelpText { get; set; }

        private void picHelp_MouseDown(object sender, MouseEventArgs e) {
            if (string.IsNullOrEmpty(HelpText)) return;

            // Case-insensitive search for an anchor tag, so tips with links are not hidden on
            // mouse-up.
            if (HelpText.ToLower().IndexOf("<a") >= 0) HideOnMouseUp = false;

            // Built and configured once, then reused; the link handler is attached only here.
            if (_DescToolTip == null) {
                _DescToolTip = new C1SuperTooltip();
                _DescToolTip.InitialDelay = 0;
                _DescToolTip.ReshowDelay = 700;
                _DescToolTip.AutomaticDelay = 0;
                _DescToolTip.AutoPopDelay = 50;
                _DescToolTip.HitTestVisible = true;
                _DescToolTip.IsBalloon = true;
                _DescToolTip.RoundedCorners = true;
                _DescToolTip.UseFading = true;
                _DescToolTip.Shadow = true;
                _DescToolTip.MaximumWidth = 400;
                _DescToolTip.LinkClicked += Tip_LinkClicked;
            }

            // Theme colors are reapplied on every show, so theme changes since the last show take
            // effect.
            _DescToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;
            _DescToolTip.BackColor = MTThemes.GetColor(Theme_Color.ToolTipBackGround);
            _DescToolTip.ForeColor = MTThemes.GetColor(Theme_Color.ToolTipForeGround);
            _DescToolTip.BorderColor = MTThemes.GetColor(Theme_Color.ToolTipForeGround);
            _DescToolTip.IsBalloon = true;
            Control TEMP = (Control)Parent;
            SynchronizationContext Ctx = null;
            while (TEMP != null) {
                if (TEMP is MTManagedWindow) {
                    Ctx = ((MTManagedWindow)TEMP).GetSyncContext();
                    break;
                }
                else
                    TEMP = TEMP.Parent;
            }
            // The direct parent must be a C1InputPanel, or this cast throws.
            C1InputPanel Parent2 = (C1InputPanel)Parent;
            // The point is in panel coordinates: the control's bounds plus 8, plus the panel's
            // vertical ScrollPosition; for example, Bounds at (120, 40) with ScrollPosition.Y 30
            // gives (128, 78).
            _DescToolTip.Show(HelpText, Parent2, new Point(Bounds.Left + 8, Bounds.Top + 8 + Parent2.ScrollPosition.Y), 99999);
            IsShown = true;
            // Taking focus lets a later click elsewhere raise LostFocus.
            this.Focus();
        }

        private void picHelp_MouseUp(object sender, MouseEventArgs e) {
            if (HideOnMouseUp) {
                IsShown = false;
                if (_DescToolTip != null) {
                    // Finds the first MTManagedWindow up the parent chain; its sync context runs
                    // the deferred hide.
                    Control TEMP = (Control)Parent;
                    SynchronizationContext Ctx = null;
                    while (TEMP != null) {
                        if (TEMP is MTManagedWindow) {
                            Ctx = ((MTManagedWindow)TEMP).GetSyncContext();
                            break;
                        }
                        else
                            TEMP = TEMP.Parent;
                    }
                    // With no such window the tip is hidden at once; otherwise hiding waits
                    // HIDE_DELAY (500).
                    if (Ctx == null)
                        _DescToolTip.Hide();
                    else
                        MTDelayedAction.DelayedAction(HIDE_DELAY, () => {
                            _DescToolTip.Hide();
                        }, "MTHelpPopup", Ctx);
                }
            }
        }

        private void picHelp_MouseEnter(object sender, EventArgs e) {
            // This control has no image child, so the parent is refreshed to repaint it with the
            // swapped bitmap.
            if (Faded) Current = Properties.Resources.Help16;
            ((Control)Parent).Refresh();
        }

        private void picHelp_MouseLeave(object sender, EventArgs e) {
            if (Faded) Current = Properties.Resources.Help16trans;
            ((Control)Parent).Refresh();
        }

        private void MTHelpPopupInputConrol_Paint(object sender, PaintEventArgs e) {
            using (SolidBrush BackColor = new SolidBrush( ((Control)Parent).Parent.BackColor)) {   // for some reason, we must use the parent of the parent (the one before the panel)
                // Filling the clip area first keeps pixels from an earlier icon from showing
                // through the transparent one, which is then drawn at the top-left corner.
                e.Graphics.FillRectangle(BackColor, e.ClipRectangle);
            }
            e.Graphics.DrawImage(Current, new Point(0,0));
        }
    }
}
