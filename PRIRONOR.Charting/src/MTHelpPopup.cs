/*
 * Shows a small help icon that, on mouse-down, pops up a themed balloon tooltip with HelpText and
 * hides it again on mouse-up, on a link click or when focus leaves. One tooltip instance is
 * created on first use and reused, and IsShown is shared by the show and hide paths so that focus
 * loss only hides a tip this control raised. The icon image comes from Error and Faded: the error
 * triangle wins, otherwise the transparent icon rests while Faded and the full icon shows on
 * hover. Links in the tip open through the shell, and failures are logged rather than thrown.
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

namespace PRIRONOR.Charting {
    public partial class MTHelpPopup : UserControl {
        /// <summary>
        /// Mouse-down sets this to false as soon as the help text contains a link, so the tip stays
        /// up long enough to click it; this class never sets it back to true.
        /// </summary>
        public bool HideOnMouseUp { get; set; } = true;
        bool _error = false;
        bool _faded = true;
        C1SuperTooltip _DescToolTip = null;
        /// <summary>
        /// True from a show on mouse-down until a hide path runs; the lost-focus handler hides only
        /// while it is set.
        /// </summary>
        bool IsShown = false;
        /// <summary>
        /// Delay handed to MTDelayedAction for the deferred hide on mouse-up.
        /// </summary>
        static int HIDE_DELAY = 500;

        public MTHelpPopup() {
            InitializeComponent();
            // Both the picture and the control report focus loss, because mouse-down moves focus
            // onto the picture.
            picHelp.LostFocus += PicHelp_LostFocus;
            this.LostFocus += PicHelp_LostFocus;
            // The designer sets the transparent icon; this reapplies the choice from Faded so the
            // image and the property agree from the start.
            picHelp.Image = Faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
        }

        private void PicHelp_LostFocus(object sender, EventArgs e) {
            if (IsShown && _DescToolTip != null) {
                _DescToolTip.Hide();
                IsShown = false;
            }
        }

        public bool Error {
            get {
                return _error;
            }
            set {
                _error = value;
                // The error triangle replaces the help icon whatever Faded is; clearing Error
                // falls back to the Faded choice.
                if (_error) picHelp.Image = Properties.Resources.ErrorTriangleSmall; else picHelp.Image = Faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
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
        /// Passes the link target to Process.Start; a Win32Exception, for example a target that
        /// cannot be found, is logged with the path, and any other exception is logged without it,
        /// so a bad link never escapes the click handler.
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
                if (_error) picHelp.Image = Properties.Resources.ErrorTriangleSmall; else picHelp.Image = Faded ? Properties.Resources.Help16trans : Properties.Resources.Help16;
            }
        }

        [EditorAttribute(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string HelpText { get; set; }

        private void picHelp_MouseDown(object sender, MouseEventArgs e) {
            if (string.IsNullOrEmpty(HelpText)) return;

            // Case-insensitive search for an anchor tag: help text with a link must not vanish on
            // mouse-up, or the link could never be clicked.
            if (HelpText.ToLower().IndexOf("<a") >= 0) HideOnMouseUp = false;

            // Built and configured once, then reused for every later show; the link handler is
            // attached only here, so it fires a single time per click.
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

            

            // Theme colors are reapplied on every show, so a theme change made since the last show
            // is picked up.
            _DescToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;
            _DescToolTip.BackColor = MTThemes.GetColor(Theme_Color.ToolTipBackGround);
            _DescToolTip.ForeColor = MTThemes.GetColor(Theme_Color.ToolTipForeGround);
            _DescToolTip.BorderColor = MTThemes.GetColor(Theme_Color.ToolTipForeGround);
            _DescToolTip.IsBalloon = true;
            // Anchored at (8, 8) inside the icon; the large duration keeps the tip up until one of
            // the hide paths removes it.
            _DescToolTip.Show(HelpText, picHelp, new System.Drawing.Point(8, 8), 99999);
            IsShown = true;
            // Taking focus lets a later click elsewhere raise LostFocus, which hides the tip.
            picHelp.Focus();
        }


        private void picHelp_MouseUp(object sender, MouseEventArgs e) {
            if (HideOnMouseUp) {
                IsShown = false;
                if (_DescToolTip != null) {
                    // Walks up the parent chain to the first MTManagedWindow; its sync context
                    // lets the deferred hide run on that window's context.
                    Control parent = Parent;
                    SynchronizationContext Ctx = null;
                    while (parent != null) {
                        if (parent is MTManagedWindow) {
                            Ctx = ((MTManagedWindow)parent).GetSyncContext();
                            break;
                        }
                        else 
                            parent = parent.Parent;
                    }
                    // Without such a window the tip is hidden at once; with one, hiding waits
                    // HIDE_DELAY (500) through that context.
                    if (Ctx == null) 
                        _DescToolTip.Hide();
                    else
                        MTDelayedAction.DelayedAction(HIDE_DELAY, () => {
                            _DescToolTip.Hide();
                        },"MTHelpPopup",Ctx);
                }
            }
        }

        private void picHelp_MouseEnter(object sender, EventArgs e) {
            // When Faded, hovering shows the full icon and leaving restores the transparent one;
            // when not Faded, the image stays as it is.
            if (_error) picHelp.Image = Properties.Resources.ErrorTriangleSmall; else if (Faded) picHelp.Image = Properties.Resources.Help16;
        }

        private void picHelp_MouseLeave(object sender, EventArgs e) {
            if (_error) picHelp.Image = Properties.Resources.ErrorTriangleSmall; else if (Faded) picHelp.Image = Properties.Resources.Help16trans;
        }
    }
}
