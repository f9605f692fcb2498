using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The grid's side of a row manager: what a QuoteRowManager hands its updates to.
    /// BaseQuoteGridUC is the host.
    /// </summary>
    public interface IQRMHost
    {
        bool IsDisposed { get; }

        /// <summary>
        /// Rows whose data changed, drained by the host's UpdateRow.
        /// </summary>
        BufferQueue<RowUpdateQueueItem> RowUpdateQueue { get; }

        /// <summary>
        /// The streamer the host subscribes its rows with.
        /// </summary>
        PRIRONOR.Streamer.Streamer CurrentStreamer { get; }

        void UpdateRowAsync(bool fromTickUpdate = false);

        void TotalUpdate();

        void UpdateChart(QuoteRowManager QRM);

        void UpdateRowImage(Row row, int newsAgeGroup, int AlertState, MTSymbolImageCode LocateDisplay);
    }

    /// <summary>
    /// The model behind one grid row (or tile): the row's item (a portfolio item, trade position
    /// or transaction), the stored SymbolData it shows and its subscription to that data, and the
    /// row's extras (cell images, inline chart, pressure, ZVR, scan). Each data change queues the
    /// row with the host and asks it for an update.
    /// </summary>
    public class QuoteRowManager : IDisposable
    {
        private readonly IQRMHost _host;
        private bool _subscribed = false;
        private bool _disposed = false;
        private readonly object _subLock = new object();

        /// <summary>
        /// Counts UpdateChart posts still queued; only the last one redraws.
        /// </summary>
        public int ChartInvalidateCount = 0;

        public QuoteRowManager(IQuoteItem gridSymbol, Row row, IQRMHost host, bool noSDATA)
        {
            _host = host;
            Row = row;
            IsNoSDATA = noSDATA;
            CellImage = new MTCellImage();
            Pressure = new PressureIndicator(this);
            _setSymbol(gridSymbol);
            if (!noSDATA) DataSubscribe(true);
        }

        #region Properties
        public IQuoteItem GridSymbol { get; private set; }

        /// <summary>
        /// The row's item as a portfolio item; null for trade rows.
        /// </summary>
        public PortItem PortItemSymbol { get { return GridSymbol as PortItem; } }

        /// <summary>
        /// The row's item as a trade position; null for other rows.
        /// </summary>
        public MTTradePosition PositionSymbol { get { return GridSymbol as MTTradePosition; } }

        public MTSymbol mtSymbol { get; private set; }

        public SymbolData SymbolData { get; private set; }

        public Row Row { get; set; }

        /// <summary>
        /// True when the row keeps its own SymbolData instead of the stored (subscribed) one.
        /// </summary>
        public bool IsNoSDATA { get; private set; }

        /// <summary>
        /// The host's streamer when this row subscribed.
        /// </summary>
        public PRIRONOR.Streamer.Streamer CurrentStreamer { get; private set; }

        public MTCellImage CellImage { get; private set; }

        public ChartInlineChart Chart { get; private set; }

        public PressureIndicator Pressure { get; private set; }

        public ZVREncapsulated ZVR { get; private set; }

        public ScanOne Scan { get; private set; }

        /// <summary>
        /// Set when the row's icons must be rebuilt at the next paint.
        /// </summary>
        public bool NeedUpdateRowImage { get; set; } = true;

        /// <summary>
        /// The colour of a triggered alert that highlights its row; null when none does.
        /// </summary>
        public Color? RowHighlightColor { get; private set; }

        public bool RowHighlightOutlineOnly { get; private set; }
        #endregion

        public event EventHandler FullQuoteNeeded;
        protected virtual void OnFullQuoteNeeded()
        {
            FullQuoteNeeded?.Invoke(this, EventArgs.Empty);
        }

        private void _setSymbol(IQuoteItem gridSymbol)
        {
            GridSymbol = gridSymbol;
            mtSymbol = new MTSymbol(gridSymbol.Symbol);
            if (IsNoSDATA) SymbolData = new SymbolData(gridSymbol.Symbol);
        }

        /// <summary>
        /// Takes a new item for the row. A changed symbol moves the subscription to it. Returns
        /// true when the symbol changed.
        /// </summary>
        public bool UpdateSymbol(IQuoteItem gridSymbol)
        {
            if (gridSymbol == null) return false;
            bool symbolChanged = GridSymbol?.Symbol != gridSymbol.Symbol;
            if (!symbolChanged)
            {
                GridSymbol = gridSymbol;
                return false;
            }
            bool wasSubscribed = _subscribed;
            if (wasSubscribed) DataUnsubscribe();
            _setSymbol(gridSymbol);
            if (wasSubscribed) DataSubscribe(true);
            NeedUpdateRowImage = true;
            return true;
        }

        #region Data subscription
        /// <summary>
        /// Subscribes to the stored data of the row's symbol. With fullQuote set, a symbol that has
        /// no quote yet raises FullQuoteNeeded so the host asks its streamer for one.
        /// </summary>
        public void DataSubscribe(bool fullQuote)
        {
            if (IsNoSDATA || _disposed || string.IsNullOrWhiteSpace(mtSymbol?.Symbol)) return;
            lock (_subLock)
            {
                if (_subscribed) return;
                CurrentStreamer = _host?.CurrentStreamer;
                SymbolData = SData.Current.Subscribe(mtSymbol.Symbol, SData.SubscribeType.DataChanged, SymbolData_DataChanged);
                _subscribed = SymbolData != null;
                if (SymbolData == null) SymbolData = new SymbolData(mtSymbol.Symbol);
            }
            if (fullQuote && SymbolData.Last == 0 && SymbolData.PrevClose == 0) OnFullQuoteNeeded();
        }

        public void DataUnsubscribe()
        {
            lock (_subLock)
            {
                if (!_subscribed) return;
                SData.Current.Unsubscribe(mtSymbol.Symbol, SData.SubscribeType.DataChanged, SymbolData_DataChanged);
                _subscribed = false;
            }
        }

        private void SymbolData_DataChanged(IMTData dataSource, EventArgs e)
        {
            IQRMHost host = _host;
            if (_disposed || host == null) return;
            if (host.IsDisposed)
            {
                DataUnsubscribe();
                return;
            }
            try
            {
                host.RowUpdateQueue?.Enqueue(new RowUpdateQueueItem(GridSymbol.ItemID, this, e as SymbolDataEventArgs));
                host.UpdateRowAsync(true);
                host.TotalUpdate();
                if (Chart != null)
                {
                    // a backfill brings ticks older than the candles made: they are made again in full; a full one asked for (a new period) stays
                    ChartInlineChart.UpdateType needed = (e as SymbolDataEventArgs)?.ChangeType == SymbolDataChangeType.Backfilled ? ChartInlineChart.UpdateType.Full : ChartInlineChart.UpdateType.Update;
                    if (Chart.NeededUpdate < needed) Chart.NeededUpdate = needed;
                    host.UpdateChart(this);
                }
                if (Pressure.Visible) UpdatePressure();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, "QuoteRowManager.DataChanged");
            }
        }
        #endregion

        #region Extras
        public void InitChart(bool hist, long period, ColorScheme colorScheme)
        {
            if (SymbolData == null) return;
            Chart = new ChartInlineChart(SymbolData, colorScheme);
            Chart.Historical = hist;
            Chart.Period = period;
            Chart.NeededUpdate = ChartInlineChart.UpdateType.Full;
        }

        /// <summary>
        /// Starts the row's pressure and trend tracking over again.
        /// </summary>
        public void InitPressure()
        {
            bool pressure = Pressure.EnabledPressure;
            bool trend = Pressure.EnabledTrend;
            Pressure = new PressureIndicator(this);
            Pressure.EnabledPressure = pressure;
            Pressure.EnabledTrend = trend;
        }

        public void UpdatePressure()
        {
            if (SymbolData != null) Pressure.Update(SymbolData);
        }

        public void InitZVR(MTContentWindow win)
        {
            if (ZVR != null || string.IsNullOrWhiteSpace(mtSymbol?.Symbol)) return;
            ZVR = new ZVREncapsulated(mtSymbol.Symbol, MTSettings.DefaultHistBackfillSourceID, win);
            ZVR.ValueUpdated += ZVR_ValueUpdated;
        }

        private void ZVR_ValueUpdated(object sender, EventArgs e)
        {
            if (_disposed || _host == null || _host.IsDisposed) return;
            _host.RowUpdateQueue?.Enqueue(new RowUpdateQueueItem(GridSymbol.ItemID, this, null));
            _host.UpdateRowAsync(false);
        }

        public void ScanInit(ScanManager scanManager, ChartPaintbarDefinition pbDef, string streamerID, bool autoBackfill)
        {
            ScanStop();
            ScanOne scan = new ScanOne(scanManager, pbDef, streamerID);
            scan.ScanResultChanged += ZVR_ValueUpdated;       // a changed result redraws the row, as a ZVR value does
            Scan = scan;
            scan.Start(SymbolData, autoBackfill);
        }

        public void ScanStop()
        {
            ScanOne scan = Scan;
            if (scan == null) return;
            scan.Stop();
        }

        /// <summary>
        /// Whether the row's scan has triggered; noScanValue when the row has no scan.
        /// </summary>
        public bool ScanIsTriggered(bool noScanValue)
        {
            ScanOne scan = Scan;
            if (scan == null) return noScanValue;
            return scan.IsTriggered;
        }

        /// <summary>
        /// Whether the scan numbered scanNum (a row runs one scan, number 0) has triggered.
        /// </summary>
        public bool ScanIsTriggered(int scanNum)
        {
            ScanOne scan = Scan;
            if (scan == null || scanNum != 0) return false;
            return scan.IsTriggered;
        }

        public double GetPosGainUnrealized(PortValueBasisEnum basis)
        {
            MTTradePosition pos = PositionSymbol;
            if (pos == null) return 0;
            return pos.GetGainUnrealized(SymbolData);
        }
        #endregion

        #region Row images
        /// <summary>
        /// Works out the row's icons (news age, alert state) and highlight and has the host show
        /// them. A value passed in is used as given; null ones are looked up.
        /// </summary>
        public void UpdateRowImage(int? newsAgeGroup = null, int? alertState = null, bool updateHighlight = true)
        {
            IQRMHost host = _host;
            if (_disposed || host == null || host.IsDisposed || Row == null || mtSymbol == null) return;
            string symbol = mtSymbol.Symbol;

            if (newsAgeGroup == null)
            {
                DateTime lastNews = MTSettings.CurrentApp.SNEWS.GetLastNewsDateForSymbol(symbol);
                newsAgeGroup = MTUtil.GetNewsAgeGroup(lastNews);
            }

            if (alertState == null || updateHighlight)
            {
                int state = -1;
                Color? highlight = null;
                bool outlineOnly = false;
                MTAlerts alerts = MTSettings.Alerts;
                if (alerts != null)
                {
                    List<AlertTriggerPayload> triggered = alerts.TriggeredAlertFindSymbol(symbol);
                    if (triggered != null && triggered.Count > 0)
                    {
                        state = 1;
                        foreach (AlertTriggerPayload trig in triggered)
                        {
                            if (trig.AlertDef != null && trig.AlertDef.Notify_HighlightRow)
                            {
                                highlight = trig.NotifyColor.GetColor("DEFAULT");
                                outlineOnly = trig.AlertDef.Notify_HighlightRowOutline;
                                break;
                            }
                        }
                    }
                    else
                    {
                        List<MTAlertBase> monitoring = alerts.FindSymbol(symbol, true);
                        if (monitoring != null && monitoring.Count > 0) state = 0;
                    }
                }
                if (alertState == null) alertState = state;
                if (updateHighlight)
                {
                    RowHighlightColor = highlight;
                    RowHighlightOutlineOnly = outlineOnly;
                }
            }

            host.UpdateRowImage(Row, newsAgeGroup.Value, alertState.Value, MTSymbolImageCode.SymImg_2D_LOCATE_Short);
        }
        #endregion

        public virtual void Dispose()
        {
            if (_disposed) return;
            DataUnsubscribe();
            _disposed = true;
            ScanStop();
            if (ZVR != null)
            {
                ZVR.ValueUpdated -= ZVR_ValueUpdated;
                ZVR.Stop();
                ZVR = null;
            }
            Chart = null;
            Row = null;
        }

        public override string ToString()
        {
            return $"QRM ItemID={GridSymbol?.ItemID}, Symbol={GridSymbol?.Symbol}";
        }
    }

    /// <summary>
    /// The row manager of a group or total row: its SymbolData holds the sums the host works out
    /// from the rows below it, plus the realized and unrealized gains of trade positions.
    /// </summary>
    public class TotalQuoteRowManager : QuoteRowManager
    {
        /// <param name="fromItem">true when the row stands for an item of the list (a node item
        /// given by the caller), false for a row the grid makes up (a subtotal or the total).</param>
        public TotalQuoteRowManager(IQuoteItem gridSymbol, Row row, IQRMHost host, bool noSDATA, bool fromItem)
            : base(gridSymbol, row, host, noSDATA)
        {
            FromItem = fromItem;
        }

        public bool FromItem { get; private set; }

        public double TotalGainRealizedDLR { get; set; }

        public double TotalGainUnrealizedDLR { get; set; }
    }
}
