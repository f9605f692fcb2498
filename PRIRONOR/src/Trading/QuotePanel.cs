/*
 * Shows one symbol's level-1 quote as a row of labels read from a SymbolData taken from the
 * streamer's cache or, failing that, from SData. Changing Symbol or CurrentStreamer and calling
 * SetQuotesActive or ForceRefresh all go through Resubscribe and Unsubscribe. These hold one
 * streamer subscription ID and one NotifySubManager registration for the symbol. Each quote change
 * goes straight to DataChangedSync, then through Notify to DataChanged and a queued display
 * refresh, unless PauseNotify is holding it. Zero prices show as "--", and clicks on zero prices
 * are not passed on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The live quote strip of a trade window: symbol, last, bid, ask, open, high, low, previous
    /// close and time of one symbol, streamed as level 1 from CurrentStreamer. A click on the last,
    /// bid or ask price raises QuotePriceClicked. As an IMTData it passes the symbol's quote
    /// changes on (the data source handed on is the SymbolData itself).
    /// </summary>
    public class QuotePanel : UserControl, IMTData
    {
        private FlowLayoutPanel flow;
        private Label valSymbol, valTime, valBid, valAsk, valOpen, valHigh, valLow, valPrev;
        /// <summary>
        /// Public, unlike the other value labels, so owning windows can reach the last-price label.
        /// </summary>
        public Label valLast;
        public C1.Win.C1SuperTooltip.C1SuperTooltip WindowToolTip;

        private string _symbol = null;
        private Streamer.Streamer _streamer = null;
        /// <summary>
        /// 0 means there is no streamer subscription.
        /// </summary>
        private long _subID = 0;
        /// <summary>
        /// Non-null while the symbol is registered with NotifySubManager; Resubscribe only
        /// subscribes when this is null.
        /// </summary>
        private MTSymbol _subSymbol = null;
        private bool _quotesActive = true;
        /// <summary>
        /// A nesting count, so pauses must be matched by resumes.
        /// </summary>
        private int _pauseNotify = 0;
        private bool _missedNotify = false;
        private int _streamRefreshInterval = 10;
        private string _autoRefreshTimeFrameID = null;
        private SymbolData _symData = null;

        public event DataChangedHandler DataChanged;
        public event DataChangedHandler DataChangedSync;
        public event QuotePriceClickedHandler QuotePriceClicked;

        public QuotePanel()
        {
            WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
            flow = new FlowLayoutPanel() { Dock = DockStyle.Fill, WrapContents = true };
            // An empty caption adds only the value label, with no caption label before it.
            valSymbol = AddValue("", null);
            valLast = AddValue("Last", OrderUpdateType.LastPrice);
            valBid = AddValue("Bid", OrderUpdateType.BidPrice);
            valAsk = AddValue("Ask", OrderUpdateType.AskPrice);
            valOpen = AddValue("Open", null);
            valHigh = AddValue("High", null);
            valLow = AddValue("Low", null);
            valPrev = AddValue("Prev", null);
            valTime = AddValue("", null);
            Controls.Add(flow);
            Height = 22;
            WindowToolTip.SetToolTip(valLast, "Click to use the last price");
            WindowToolTip.SetToolTip(valBid, "Click to use the bid price");
            WindowToolTip.SetToolTip(valAsk, "Click to use the ask price");
            ShowSymbol = false;
            ShowTime = false;
        }

        private Label AddValue(string caption, OrderUpdateType? clickType)
        {
            if (!string.IsNullOrEmpty(caption))
                flow.Controls.Add(new Label() { Text = caption, AutoSize = true, Margin = new Padding(4, 3, 0, 0) });
            // The bold font is derived from the panel's font when the label is created.
            Label val = new Label() { AutoSize = true, Margin = new Padding(0, 3, 4, 0), Font = new Font(Font, FontStyle.Bold) };
            if (clickType != null)
            {
                val.Cursor = Cursors.Hand;
                val.Click += (s, e) =>
                {
                    // Reads the price at click time; LastPrice, the remaining click type, uses
                    // QuoteLast.
                    double price = clickType == OrderUpdateType.BidPrice ? QuoteBid : clickType == OrderUpdateType.AskPrice ? QuoteAsk : QuoteLast;
                    // A zero price means there is no quote yet, so the click is ignored.
                    if (price > 0) QuotePriceClicked?.Invoke(this, new QuotePriceClickedEventArgs(price, clickType.Value));
                };
            }
            flow.Controls.Add(val);
            return val;
        }

        #region Properties
        public bool ShowSymbol { get => valSymbol.Visible; set => valSymbol.Visible = value; }
        public bool ShowTime { get => valTime.Visible; set => valTime.Visible = value; }

        public string Symbol
        {
            get => _symbol;
            set
            {
                // Setting the same symbol does nothing, so no resubscription happens.
                if (_symbol == value) return;
                _symbol = value;
                Resubscribe();
            }
        }

        /// <summary>The streamer the quotes come from; changing it moves the subscription.</summary>
        public Streamer.Streamer CurrentStreamer
        {
            get => _streamer;
            set
            {
                if (_streamer == value) return;
                // Unsubscribe uses _streamer, so it must run before the field changes in order to
                // release the old streamer.
                Unsubscribe();
                _streamer = value;
                Resubscribe();
            }
        }

        /// <summary>Refresh interval asked of the streamer, in the streamer's units.</summary>
        public int StreamRefreshInterval
        {
            get => _streamRefreshInterval;
            set
            {
                if (_streamRefreshInterval == value) return;
                _streamRefreshInterval = value;
                // Changes a live subscription at once; with no subscription, the value is used by
                // the next Subscribe call.
                if (_subID != 0 && _streamer != null) _streamer.ChangeRefresh(_subID, value, _autoRefreshTimeFrameID);
            }
        }

        public string AutoRefreshTimeFrameID
        {
            get => _autoRefreshTimeFrameID;
            set
            {
                _autoRefreshTimeFrameID = value;
                // Unlike StreamRefreshInterval, this setter always pushes the value, even when it
                // is unchanged.
                if (_subID != 0 && _streamer != null) _streamer.ChangeRefresh(_subID, _streamRefreshInterval, value);
            }
        }

        public SymbolData CurrentSymData => _symData;
        /// <summary>
        /// These return 0 when there is no SymbolData, and Format shows 0 as "--".
        /// </summary>
        public double QuoteLast => _symData?.Last ?? 0;
        public double QuoteBid => _symData?.Bid ?? 0;
        public double QuoteAsk => _symData?.Ask ?? 0;
        public double TodayOpen => _symData?.Open ?? 0;
        public double TodayHigh => _symData?.High ?? 0;
        public double TodayLow => _symData?.Low ?? 0;
        public double PrevClose => _symData?.PrevClose ?? 0;
        public string QuoteTF => _symData?.TimeFrameID;
        #endregion

        #region Streaming
        /// <summary>
        /// Starts or stops the quotes; with force the subscription is made again, and with
        /// refreshNow the panel also shows at once what the streamer holds (after the owning
        /// window subscribed again).
        /// </summary>
        public void SetQuotesActive(bool active, bool force = false, bool refreshNow = false)
        {
            // With the state unchanged and no force there is no resubscription; refreshNow only
            // redraws when the quotes are active.
            if (_quotesActive == active && !force)
            {
                if (refreshNow && active) UpdateDisplay();
                return;
            }
            _quotesActive = active;
            if (!active) Unsubscribe();
            else
            {
                // Forcing drops the subscription first, because Resubscribe skips subscribing
                // while _subSymbol is set.
                if (force) Unsubscribe();
                Resubscribe();
                if (refreshNow) UpdateDisplay();
            }
        }

        /// <summary>Subscribes again and shows what the streamer holds now.</summary>
        public void ForceRefresh()
        {
            Unsubscribe();
            Resubscribe();
            UpdateDisplay();
        }

        private void Resubscribe()
        {
            // The symbol has changed, so the old symbol's registration and subscription are
            // dropped.
            if (_subSymbol != null && _subSymbol.Symbol != _symbol) Unsubscribe();
            _symData = null;
            if (_streamer != null && !string.IsNullOrWhiteSpace(_symbol))
                _symData = _streamer.GetSymbolDataForL1(_symbol, false, false);
            if (_symData == null && !string.IsNullOrWhiteSpace(_symbol))
                _symData = SData.Current.FindSymbolItem(_symbol, true);
            // Subscribes only when quotes are active, a streamer and a symbol are set, and the
            // symbol is not already registered.
            if (_quotesActive && _streamer != null && !string.IsNullOrWhiteSpace(_symbol) && _subSymbol == null)
            {
                try
                {
                    // An existing subscription ID is kept; a new one is requested only when none
                    // is held.
                    if (_subID == 0) _subID = _streamer.Subscribe(_streamRefreshInterval, _autoRefreshTimeFrameID);
                    _subSymbol = new MTSymbol(_symbol);
                    NotifySubManager.Current.Subscribe(_streamer, _subSymbol, typeof(SymbolData), Data_QuoteChanged, true);
                    // Asks for level-1 data for just this symbol on the panel's subscription.
                    _streamer.SymbolSetList(new List<MTSymbol>() { _subSymbol }, _subID, StreamerSymbolSubType.Level1);
                }
                catch (Exception ex)
                {
                    // Failures are logged, and the panel still shows whatever data it found.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                }
            }
            UpdateDisplay();
        }

        private void Unsubscribe()
        {
            // With no streamer set, _subSymbol and _subID are left as they are.
            if (_streamer == null) return;
            try
            {
                if (_subSymbol != null)
                    NotifySubManager.Current.Unsubscribe(_streamer, _subSymbol, typeof(SymbolData), Data_QuoteChanged);
                if (_subID != 0) _streamer.Unsubscribe(_subID);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
            }
            // Cleared even when the calls above threw, so the next Resubscribe starts afresh.
            _subSymbol = null;
            _subID = 0;
        }

        private void Data_QuoteChanged(IMTData dataSource, EventArgs e)
        {
            // _symData is replaced only by a SymbolData for this panel's symbol.
            if (dataSource is SymbolData sd && sd.Symbol == _symbol) _symData = sd;
            // Sync handlers get every change on the calling thread, even while notifications are
            // paused.
            DataChangedSync?.Invoke(_symData ?? dataSource, e);
            if (_pauseNotify > 0)
            {
                _missedNotify = true;
                return;
            }
            Notify();
        }

        /// <summary>While paused, changes are held and passed on once on resume.</summary>
        public void PauseNotify(bool pause)
        {
            // Example: pause, pause, a change, then one resume leaves the count at 1 and does
            // nothing; the second resume reaches 0 and sends one Notify.
            if (pause) _pauseNotify++;
            else if (_pauseNotify > 0 && --_pauseNotify == 0 && _missedNotify)
            {
                _missedNotify = false;
                Notify();
            }
        }

        /// <summary>Passes the current quote on to the DataChanged handlers and shows it.</summary>
        public bool Notify()
        {
            if (IsDisposed) return false;
            // The display update is queued to the UI thread and only once the window handle
            // exists; DataChanged below is raised on the calling thread.
            if (IsHandleCreated) BeginInvoke(new Action(UpdateDisplay));
            // Handlers get the SymbolData, or the panel itself when there is none.
            DataChanged?.Invoke((IMTData)_symData ?? this, EventArgs.Empty);
            return true;
        }
        #endregion

        #region Display
        public void Clear()
        {
            // Sets the field directly, bypassing the Symbol setter and its resubscription.
            Unsubscribe();
            _symbol = null;
            _symData = null;
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (IsDisposed) return;
            string fmt = MTSettings.PriceFormat;
            valSymbol.Text = _symbol ?? "";
            valLast.Text = Format(QuoteLast, fmt);
            valBid.Text = Format(QuoteBid, fmt);
            valAsk.Text = Format(QuoteAsk, fmt);
            valOpen.Text = Format(TodayOpen, fmt);
            valHigh.Text = Format(TodayHigh, fmt);
            valLow.Text = Format(TodayLow, fmt);
            valPrev.Text = Format(PrevClose, fmt);
            // The time stays blank when there is no data or no timestamp; otherwise it is shown in
            // local time using the long time pattern.
            valTime.Text = _symData == null || _symData.TimeStamp == DateTime.MinValue ? "" : _symData.TimeStamp.ToLocalTime().ToString("T");
        }

        /// <summary>
        /// Example with no format set: 12.5 shows as "12.50" and 12.34567 as "12.3457"; 0 shows as
        /// "--".
        /// </summary>
        private static string Format(double value, string fmt) => value == 0 ? "--" : value.ToString(string.IsNullOrEmpty(fmt) ? "0.00##" : fmt);

        /// <summary>Takes the colours of the window it sits in.</summary>
        public void RecolorPanel()
        {
            Color back = Parent?.BackColor ?? BackColor;
            Color fore = Parent?.ForeColor ?? ForeColor;
            BackColor = flow.BackColor = back;
            // Includes the caption labels as well as the value labels.
            foreach (Control c in flow.Controls)
            {
                c.BackColor = back;
                c.ForeColor = fore;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing releases the streamer subscription and removes Data_QuoteChanged
                // from NotifySubManager.
                Unsubscribe();
                WindowToolTip?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
