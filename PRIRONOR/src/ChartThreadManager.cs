using System;
using System.Collections.Generic;
using System.Threading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The one background worker that keeps the inline charts of the quote grids' rows up to date: rows
    /// are registered (AddQRMs) and dropped (RemoveQRMs) by their grids, and every pass the worker brings
    /// each registered row's chart up to date when it asks for it (NeededUpdate).
    /// </summary>
    public class ChartThreadManager
    {
        /// <summary>Pause between passes over the registered rows.</summary>
        public const int PassInterval = 500;

        private readonly List<QuoteRowManager> _rows = new List<QuoteRowManager>();
        private Thread _worker;

        /// <summary>Grids hand their rows' charts to this manager rather than to a manager of their own.</summary>
        public bool UseThreadManager { get; set; } = true;

        public void AddQRMs(List<QuoteRowManager> rows)
        {
            if (rows == null) return;
            lock (_rows)
            {
                foreach (QuoteRowManager r in rows)
                    if (r != null && !_rows.Contains(r)) _rows.Add(r);
                if (_worker == null)
                {
                    _worker = new Thread(Work) { IsBackground = true, Name = "ChartThreadManager" };
                    _worker.Start();
                }
            }
        }

        public void RemoveQRMs(List<QuoteRowManager> rows)
        {
            if (rows == null) return;
            lock (_rows)
                foreach (QuoteRowManager r in rows)
                    _rows.Remove(r);
        }

        private void Work()
        {
            while (true)
            {
                QuoteRowManager[] rows;
                lock (_rows) rows = _rows.ToArray();
                foreach (QuoteRowManager r in rows)
                {
                    ChartInlineChart chart = r.Chart;
                    if (chart == null || chart.NeededUpdate == ChartInlineChart.UpdateType.None) continue;
                    try
                    {
                        chart.UpdateChartData();
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, "ChartThreadManager");
                    }
                }
                Thread.Sleep(PassInterval);
            }
        }
    }
}
