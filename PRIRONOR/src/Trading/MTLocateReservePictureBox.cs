using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1SuperTooltip;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The small locate/reserve icon beside a ticket's symbol: shows the symbol's locate state for
    /// the account (the grid's locate icon), its hint as a tooltip, and opens the locate/reserve
    /// window on a click. ChangedSync is raised on the UI thread when the shown state changes.
    /// </summary>
    internal class MTLocateReservePictureBox : PictureBox
    {
        /// <summary>The icon shown and the locate code it stands for; Pic is null when nothing shows.</summary>
        public class LocatePic
        {
            public Image Pic;
            public LocateReserve.HTBIcons Code;
        }

        C1SuperTooltip tip;
        string hint;
        public LocatePic pic = new LocatePic();
        SynchronizationContext syncContext;
        int _pauseCount = 0;
        bool _changedWhilePaused = false;
        bool _eventsSet = false;

        public event EventHandler ChangedSync;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Symbol { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Account { get; set; }

        /// <summary>Keeps the icon hidden (e.g. while the symbol field is hidden).</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SuppressShow { get; set; }

        public MTLocateReservePictureBox()
        {
            syncContext = SynchronizationContext.Current;
            tip = new C1SuperTooltip();
            SizeMode = PictureBoxSizeMode.CenterImage;
            Cursor = Cursors.Hand;
            MouseEnter += MTLocateReservePictureBox_MouseEnter;
            MouseLeave += (s, e) => tip.Hide();
        }

        /// <summary>Subscribes to locate changes once the control is in use; safe to call again.</summary>
        public void CheckParentAndSetEvents()
        {
            if (_eventsSet || DesignTimeHelper.IsInDesignMode) return;
            _eventsSet = true;
            LocateReserve.Changed -= LocateReserve_Changed;
            LocateReserve.Changed += LocateReserve_Changed;
        }

        /// <summary>While paused, changes are collected and one ChangedSync is raised on resume.</summary>
        public void PauseNotify(bool pause)
        {
            if (pause) _pauseCount++;
            else if (_pauseCount > 0 && --_pauseCount == 0 && _changedWhilePaused)
            {
                _changedWhilePaused = false;
                Notify();
            }
        }

        /// <summary>Reads the locate state of Symbol for Account and shows its icon.</summary>
        public new void Update()
        {
            LocateReserve.HTBIcons code = string.IsNullOrWhiteSpace(Symbol) ? LocateReserve.HTBIcons.None : LocateReserve.GetSymbolDisplay(Symbol, Account);
            Image newPic = null;
            if (code != LocateReserve.HTBIcons.None)
                newPic = new MTCellImage().GetValueImage(MTCellImage.ImageClickType.Locate, (MTSymbolImageCode)code, BackColor, ForeColor);
            hint = string.IsNullOrWhiteSpace(Symbol) ? null : LocateReserve.GetHint(Symbol, Account);
            bool changed = code != pic.Code || (newPic == null) != (pic.Pic == null);
            pic.Code = code;
            pic.Pic = newPic;
            Image = newPic;
            if (SuppressShow) Visible = false;
            if (changed) Notify();
            base.Update();
        }

        void LocateReserve_Changed(object sender, EventArgs e)
        {
            UIPost(delegate (object unused) { Update(); });
        }

        void Notify()
        {
            if (_pauseCount > 0)
            {
                _changedWhilePaused = true;
                return;
            }
            try
            {
                ChangedSync?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, "uncaught exception in MTLocateReservePictureBox.Notify: " + ex.Message, null, ex, "MTLocateReservePictureBox");
            }
        }

        private void MTLocateReservePictureBox_MouseEnter(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(hint)) return;
            MTRibbonForm.ColorToolTip(tip, MTRibbonForm.AppVisualStyle);
            tip.Show(hint, this, new Point(Width, 0));
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (!string.IsNullOrWhiteSpace(Symbol))
                MTSettings.ShowLocateReserve(Symbol, Account);
        }

        protected override void Dispose(bool disposing)
        {
            LocateReserve.Changed -= LocateReserve_Changed;
            tip?.Dispose();
            tip = null;
            base.Dispose(disposing);
        }

        public void UIPost(SendOrPostCallback code, object state = null)
        {
            if (IsDisposed) return;
            if (syncContext != null) syncContext.Post(code, state);
            else if (IsHandleCreated) BeginInvoke(code, state);
        }
    }
}
