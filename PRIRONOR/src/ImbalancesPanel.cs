using System;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// A one-line strip above a DOM or Level II grid with the auction imbalance of its symbol:
    /// the auction, the side and size of the imbalance, the matched volume and the indicated
    /// price with its distance from the previous close and from the last price. The host hands
    /// in GetPrevClose and GetLastPrice; the strip follows Imbalances.Changed for its symbol.
    /// </summary>
    public class ImbalancesPanel : Panel
    {
        private string _symbol = null;
        private readonly Label labText;

        public Func<double> GetPrevClose { get; set; }
        public Func<double> GetLastPrice { get; set; }

        public ImbalancesPanel()
        {
            Height = 18;
            labText = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true,
                Name = "labText",
            };
            Controls.Add(labText);
            Imbalances.Changed += Imbalances_Changed;
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                _symbol = value;
                UpdateText();
            }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return base.ContextMenuStrip; }
            set
            {
                base.ContextMenuStrip = value;
                labText.ContextMenuStrip = value;
            }
        }

        private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e)
        {
            // A change of another symbol is none of this strip's business.
            if (e == null || e.Symbol != _symbol) return;
            if (IsDisposed || !IsHandleCreated) return;
            BeginInvoke(new Action(UpdateText));
        }

        /// <summary>
        /// Shows the imbalance of the current symbol, or "No Imbalance" when there is none.
        /// </summary>
        public void UpdateText()
        {
            if (IsDisposed) return;
            if (string.IsNullOrWhiteSpace(_symbol))
            {
                labText.Text = "";
                return;
            }

            ImbalanceRecordOneExchange rec = Imbalances.GetSymbolRec(_symbol, null, true);
            if (rec.IsEmpty)
            {
                labText.Text = "No Imbalance";
                labText.ForeColor = ForeColor;
                return;
            }

            bool buy = rec.Side == "B";
            string text = string.Format("{0} {1}: {2} {3:#,##0}  Paired {4:#,##0}",
                rec.IsClosingAuction ? Imbalances.IMBALANCE_SESSION_CLOSING : Imbalances.IMBALANCE_SESSION_OPENING,
                rec.Exchange, buy ? "BUY" : "SELL", rec.TotalImbalance, rec.MatchVolume);

            if (rec.IndicationPrice > 0)
            {
                text += "  Ind " + rec.IndicationPrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
                double prevClose = GetPrevClose?.Invoke() ?? 0;
                if (prevClose > 0)
                    text += string.Format(MiscUtil.AppCulture, " ({0:+0.00;-0.00}% Cl)", (rec.IndicationPrice - prevClose) * 100d / prevClose);
                double last = GetLastPrice?.Invoke() ?? 0;
                if (last > 0)
                    text += string.Format(MiscUtil.AppCulture, " ({0:+0.00;-0.00}% Last)", (rec.IndicationPrice - last) * 100d / last);
            }

            labText.Text = text;
            labText.ForeColor = buy ? Color.LimeGreen : Color.Red;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Imbalances.Changed -= Imbalances_Changed;
            base.Dispose(disposing);
        }
    }
}
