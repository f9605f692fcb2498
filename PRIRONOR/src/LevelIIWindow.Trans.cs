using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using PRIRONOR.Util;
using PRIRONOR;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.RScriptBase;

using C1.Win.C1Ribbon;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
    {
        private void UpdateStreamerIDUI(object item)
        {
            // Returns early after teardown, so no ribbon control is touched once the window is
            // closed or disposed.
            if (IsClosed || IsDisposed) return;
            var CMBItemSetting = ribCmbSource?.SelectedItem?.Tag as SiteSettingsGeneric;
            SiteSettingsGeneric WindowSetting = null;
            if (CurrentStreamer != null)
            {
                WindowSetting = MTSettings.CurrentApp.GetSite(StreamerID);
            }
            // The combo is re-selected only when its item's tag differs from the streamer's
            // setting.
            if (CMBItemSetting != WindowSetting)
            { 
                if (WindowSetting != null)
                { 
                    if(MTLogging.Level(10)) System.Diagnostics.Debug.WriteLine(string.Format("Window_StreamerIDChanged Changing CMB Selection from {0} to {1}", CMBItemSetting, WindowSetting));
                    // The item is found by the setting's Name, not by the setting object.
                    ribCmbSource.SelectedIndex = ribCmbSource.Items.IndexOf(WindowSetting.Name);
                }
            }

            splitLevel1.Visible = (ShowLevelI && IsL1Streamer);
            UpdateSourcePanel();
        }

        private class Trans
        {
            #region Properties (14)

            public bool Touched = false;
            public bool Filled = false;
            public DateTime FilledTS;

            public string MMID;
            public double Price;
            public double Size;
            public OrderType Type;
            public string OrderID;
            public Rectangle cancel = new Rectangle();
            public Rectangle info = new Rectangle();
            public Rectangle whole = new Rectangle();
            public int GridRow;
            public int OnBox;
            public MTTradeTransaction TheTransaction;

            #endregion Properties

            #region Methods (1)

            public void ReplaceInfo(Trans newTrans)
            {
                MMID = newTrans.MMID;
                Price = newTrans.Price;
                Size = newTrans.Size;
                Type = newTrans.Type;
                OrderID = newTrans.OrderID;
                TheTransaction = newTrans.TheTransaction;
                Touched = true;
                // The fill time is copied only while this record is unfilled, so the first fill
                // time sticks: once Filled is true, later updates keep the earlier FilledTS.
                if (!Filled) FilledTS = newTrans.FilledTS;
                Filled = newTrans.Filled;
            }
            #endregion Methods
        } // end class Trans
    }// end class LevelIIWindow
}
