using System;
using System.Drawing;
using System.Threading;
using C1.Win.C1Ribbon;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The ribbon form of the locate/reserve icon (see MTLocateReservePictureBox): shows the
    /// locate state of Symbol for Account as its image and hint, and opens the locate/reserve
    /// window when clicked. It follows LocateReserve.Changed once CheckIfOnRibbonAndSetEvents has
    /// run.
    /// </summary>
    public class MTLocateReserveC1RibbonButton : RibbonButton
    {
        private readonly SynchronizationContext syncContext;
        private bool _eventsSet = false;

        public string Symbol { get; set; }
        public string Account { get; set; }

        public MTLocateReserveC1RibbonButton()
        {
            syncContext = SynchronizationContext.Current;
            Text = "Locate";
            Click += MTLocateReserveC1RibbonButton_Click;
        }

        /// <summary>Subscribes to locate changes once the button is in use; safe to call again.</summary>
        public void CheckIfOnRibbonAndSetEvents()
        {
            if (_eventsSet || DesignTimeHelper.IsInDesignMode) return;
            _eventsSet = true;
            LocateReserve.Changed -= LocateReserve_Changed;
            LocateReserve.Changed += LocateReserve_Changed;
        }

        /// <summary>Reads the locate state of Symbol for Account and shows its icon and hint.</summary>
        public void Update()
        {
            LocateReserve.HTBIcons code = string.IsNullOrWhiteSpace(Symbol) ? LocateReserve.HTBIcons.None : LocateReserve.GetSymbolDisplay(Symbol, Account);
            Image pic = null;
            if (code != LocateReserve.HTBIcons.None)
                pic = new MTCellImage().GetValueImage(MTCellImage.ImageClickType.Locate, (MTSymbolImageCode)code, Color.White, Color.Black);
            SmallImage = pic;
            ToolTip = string.IsNullOrWhiteSpace(Symbol) ? null : LocateReserve.GetHint(Symbol, Account);
        }

        private void LocateReserve_Changed(object sender, EventArgs e)
        {
            if (syncContext != null) syncContext.Post(_ => Update(), null);
            else Update();
        }

        private void MTLocateReserveC1RibbonButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(Symbol))
                MTSettings.ShowLocateReserve(Symbol, Account);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) LocateReserve.Changed -= LocateReserve_Changed;
            base.Dispose(disposing);
        }
    }
}
