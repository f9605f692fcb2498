using System;
using System.Collections.Generic;
using System.Threading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Brings a grid's or tile view's inline charts up to date off the UI thread: charts whose
    /// NeededUpdate is set are queued (each once) and a worker thread runs their UpdateChartData, then
    /// tells ChartUpdated, so the cell or tile draws the chart's image again and is painted with it.
    /// </summary>
    public class ChartInlineChartManager : IDisposable
    {
        private readonly Queue<ChartInlineChart> _queue = new Queue<ChartInlineChart>();
        private readonly HashSet<ChartInlineChart> _queued = new HashSet<ChartInlineChart>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private Thread _worker;
        private volatile bool _disposed;

        public ChartInlineChartManager()
        {
        }

        /// <summary>Raised on the manager's thread when a chart's data has been brought up to date.</summary>
        public event Action<ChartInlineChart> ChartUpdated;

        /// <summary>Queues a chart for its update; a chart already waiting is not queued twice.</summary>
        public void Add(ChartInlineChart chart)
        {
            if (chart == null || _disposed) return;
            lock (_queue)
            {
                if (!_queued.Add(chart)) return;
                _queue.Enqueue(chart);
                if (_worker == null)
                {
                    _worker = new Thread(Work) { IsBackground = true, Name = "InlineCharts" };
                    _worker.Start();
                }
            }
            _wake.Set();
        }

        private void Work()
        {
            while (!_disposed)
            {
                ChartInlineChart chart = null;
                lock (_queue)
                {
                    if (_queue.Count > 0)
                    {
                        chart = _queue.Dequeue();
                        _queued.Remove(chart);
                    }
                }
                if (chart == null)
                {
                    _wake.WaitOne(1000);
                    continue;
                }
                try
                {
                    bool updated = false;
                    lock (chart.ChartRecalcLock)    // a new period is set under it too, so it is not cleared unhandled
                        if (chart.NeededUpdate != ChartInlineChart.UpdateType.None)
                        {
                            chart.UpdateChartData();
                            updated = true;
                        }
                    if (updated) ChartUpdated?.Invoke(chart);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "ChartInlineChartManager");
                }
            }
        }

        public void Dispose()
        {
            _disposed = true;
            lock (_queue)
            {
                _queue.Clear();
                _queued.Clear();
            }
            _wake.Set();
        }
    }
}
