/*
 * Shows the cumulative bid and ask depth of the window's symbol, drawn by a DepthChartView onto a
 * picture box and fed from the level II records of one streamer. Setting StreamerID resolves the
 * streamer and drops the old subscription. If the window is loaded and quotes are active, it also
 * subscribes again. Depth updates come in through Data_DepthChanged and are posted to the UI
 * thread before drawing. GetParams and SetParams save and restore the view options, and SetParams
 * sets StreamerID last, so the restored quote flag decides whether streaming starts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The depth chart window: the cumulative bid and ask depth of its symbol (DepthChartView on
    /// a picture box filling the window), fed by the depth book of its source. The source is the
    /// layout's, else the last Level II source.
    /// </summary>
    public class DepthChartWindow : MTContentWindow
    {
        /// <summary>
        /// Docked to fill the window; the view draws into it, and it carries the window's context
        /// menu.
        /// </summary>
        private PictureBox panChart;
        private DepthChartView View;
        /// <summary>
        /// Null when no source ID is set or its site is unknown; StreamSubscribe and
        /// StreamUnsubscribe then do nothing.
        /// </summary>
        private Streamer.Streamer CurrentStreamer = null;
        /// <summary>
        /// Zero means no streamer subscription is held; StreamUnsubscribe resets it, so the next
        /// StreamSubscribe takes a new one.
        /// </summary>
        private long StreamSubID = 0;
        private string _streamerID = null;
        /// <summary>
        /// Gates every StreamSubscribe call; restored from the layout.
        /// </summary>
        private bool _quotesActive = true;
        /// <summary>
        /// Kept only so GetParams can write back the value SetParams applied.
        /// </summary>
        private float _fontSizeIncrease = 0f;

        public DepthChartWindow() : this(null) { }

        public DepthChartWindow(MTLayoutBase _layout) : base(_layout)
        {
            panChart = new PictureBox { Dock = DockStyle.Fill, Name = "panChart" };
            Controls.Add(panChart);
            // Moved to the front of the z-order, so it is docked last and fills whatever space
            // other docked controls leave.
            panChart.BringToFront();
            View = new DepthChartView(this, panChart);
            View.ColorScheme = MTSettings.CurrentColors;
            panChart.ContextMenuStrip = MainPopupMenu;
            OnTop = true;
        }

        public override string DisplayType { get { return "Depth Chart"; } }

        public string StreamerID
        {
            get { return _streamerID; }
            set
            {
                // Setting the same ID again keeps the current subscription instead of dropping and
                // re-adding it.
                if (_streamerID == value) return;
                // Runs before the field changes, so it unsubscribes from the old streamer.
                StreamUnsubscribe();
                _streamerID = value;
                CurrentStreamer = string.IsNullOrWhiteSpace(value) || !Program.CurrentApp.SiteExists(value)
                    ? null
                    : Program.CurrentApp.StreamSys.GetStreamer(value, null, null, false, "DepthChart", false);
                // Before the window is loaded, OnLayoutLoaded does the first subscribe.
                if (IsLoaded && _quotesActive) StreamSubscribe();
            }
        }

        #region Streaming

        /// <summary>Subscribes the depth book of the window's symbol and shows the one held already.</summary>
        private void StreamSubscribe()
        {
            if (CurrentStreamer == null || Symbol == null || string.IsNullOrWhiteSpace(StrSymbol) || StrSymbol == "**NA**") return;
            try
            {
                // Reuses the held subscription ID if there is one.
                if (StreamSubID == 0) StreamSubID = CurrentStreamer.Subscribe(1L, null);
                // The callback is registered before the symbol is added, and the held record is
                // read afterwards. A book that arrives in between is then drawn by one path or the
                // other.
                Streamer.NotifySubManager.Current.Subscribe(CurrentStreamer, Symbol, typeof(L2FullRecord), Data_DepthChanged);
                CurrentStreamer.SymbolAdd(new MTSymbol[] { Symbol }, StreamSubID, StreamerSymbolSubType.DepthOfMarket);
                L2FullRecord l2 = CurrentStreamer.GetL2Record(StrSymbol, false);
                // The post runs later, by which time the window may be gone.
                if (l2 != null) UIPost(_ => { if (!IsDisposed) View.RefreshData(l2); });
            }
            catch (Exception err)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null));
            }
        }

        private void StreamUnsubscribe(MTSymbol symbol = null)
        {
            // OnSymbolChanged passes the old symbol because Symbol already holds the new one.
            symbol = symbol ?? Symbol;
            if (CurrentStreamer == null) return;
            try
            {
                if (symbol != null)
                    Streamer.NotifySubManager.Current.Unsubscribe(CurrentStreamer, symbol, typeof(L2FullRecord), Data_DepthChanged);
                if (StreamSubID != 0)
                {
                    CurrentStreamer.Unsubscribe(StreamSubID);
                    StreamSubID = 0;
                }
            }
            catch (Exception err)
            {
                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, err, null));
            }
        }

        /// <summary>A new depth book of the window's symbol is drawn on the UI thread.</summary>
        private void Data_DepthChanged(IMTData dataSource, EventArgs e)
        {
            L2FullRecord l2 = dataSource as L2FullRecord;
            // Each record is matched to the window's symbol by its text; records of other symbols
            // are ignored.
            if (l2 == null || l2.Symbol != StrSymbol) return;
            UIPost(_ =>
            {
                // The window can close between the post and its run.
                if (IsClosed || IsDisposed) return;
                View.RefreshData(l2);
            });
        }

        #endregion

        #region Window events

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();
            // With no source from the layout, the last level II source used is taken.
            if (string.IsNullOrWhiteSpace(StreamerID))
                StreamerID = MTSettings.LastL2SourceID;
            if (_quotesActive) StreamSubscribe();
            SetCaption();
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            StreamUnsubscribe(oldSymbol);
            // Clears the old symbol's book, so it does not show under the new caption until the
            // first record arrives.
            View.L2Rec = null;
            if (IsLoaded && _quotesActive) StreamSubscribe();
            SetCaption();
        }

        public override void _setCaption()
        {
            // With no symbol the caption is just " Depth Chart".
            this.Text = string.Format("{0} Depth Chart", Symbol?.DisplaySymbol);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                StreamUnsubscribe();
            }
            finally
            {
                // The finally lets the base close run even if unsubscribing throws.
                base.OnFormClosed(e);
            }
        }

        #endregion

        #region Layout

        protected override MTLayoutBase GetNewParamsObj()
        {
            return new MTLayoutCustDepth();
        }

        protected override MTLayoutBase GetParams()
        {
            MTLayoutCustDepth p = base.GetParams() as MTLayoutCustDepth;
            // A layout of another type comes back from a new base call without depth settings.
            if (p == null) return base.GetParams();
            p.StreamerID = StreamerID;
            p.QuotesActive = _quotesActive;
            p.Orientation = View.Orientation;
            p.ShowFlags = View.ShowFlags;
            p.ShowTracing = View.ShowTracing;
            p.ShowMidPrice = View.ShowMidPrice;
            p.PercentWide = View.PercentWide;
            p.FontSizeIncrease = _fontSizeIncrease;
            return p;
        }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase B = base.SetParams(value, InUIThread);
            // A plain layout is wrapped, so the depth settings below can be applied and returned.
            if (B != null && !(B is MTLayoutCustDepth))
                B = new MTLayoutCustDepth(B);
            MTLayoutCustDepth p = B as MTLayoutCustDepth;
            if (p == null) return B;
            _quotesActive = p.QuotesActive;
            View.ShowFlags = p.ShowFlags;
            View.ShowTracing = p.ShowTracing;
            View.PercentWide = p.PercentWide;
            View.ShowMidPrice = p.ShowMidPrice;
            View.Orientation = p.Orientation;
            _fontSizeIncrease = p.FontSizeIncrease;
            // The saved font change is applied to the view, not only stored.
            View.FontSizeChange(_fontSizeIncrease);
            // Set after _quotesActive, because the setter uses it to decide whether to subscribe.
            StreamerID = p.StreamerID;
            return p;
        }

        #endregion
    }
}
