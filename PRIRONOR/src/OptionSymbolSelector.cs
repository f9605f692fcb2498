using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// A small picker for one option of an underlying: it asks for the underlying's chain, then
    /// offers its expiries, calls or puts and the strikes (all, in, out of or near the money) and
    /// hands the chosen option's symbol to the caller's callback with DialogResult.OK; closing it
    /// otherwise gives DialogResult.Cancel (with the option it started on when editing). The side
    /// and strike range chosen last are kept in the user settings.
    /// </summary>
    public class OptionSymbolSelector : Form
    {
        private readonly Action<string, DialogResult> _callback;
        private readonly string _initialOptionSymbol;
        private readonly bool _editMode;
        private bool _resultSent = false;
        private OptionChain _chain = null;
        private string _underlying = null;

        private readonly TextBox txtUnderlying = new TextBox();
        private readonly ComboBox cmbExpire = new ComboBox();
        private readonly RadioButton rbCall = new RadioButton();
        private readonly RadioButton rbPut = new RadioButton();
        private readonly ComboBox cmbRange = new ComboBox();
        private readonly ListBox lstStrikes = new ListBox();
        private readonly Label labStatus = new Label();
        private readonly Button btOK = new Button();
        private readonly Button btCancel = new Button();

        private static readonly OptionStrikeRange[] Ranges = { OptionStrikeRange.All, OptionStrikeRange.Near, OptionStrikeRange.ITM, OptionStrikeRange.OTM };

        /// <summary>
        /// Opens the picker at location for the options of underlying (null: the user types the
        /// underlying). initialOptionSymbol preselects an option; closeOnSelect closes the picker
        /// once an option is chosen; editMode gives back initialOptionSymbol on Cancel.
        /// </summary>
        public static OptionSymbolSelector Show(Form owner, Point location, string underlying, Action<string, DialogResult> callback,
            string initialOptionSymbol = null, bool closeOnSelect = true, bool editMode = false)
        {
            var sel = new OptionSymbolSelector(callback, initialOptionSymbol, editMode);
            sel.StartPosition = FormStartPosition.Manual;
            sel.Location = location;
            if (owner != null) sel.Owner = owner;
            sel.Show();
            // Without an underlying the one of the option being edited is taken.
            if (string.IsNullOrWhiteSpace(underlying) && !string.IsNullOrWhiteSpace(initialOptionSymbol))
                underlying = new MTSymbolContract(initialOptionSymbol).Underlying;
            if (!string.IsNullOrWhiteSpace(underlying))
            {
                sel.txtUnderlying.Text = underlying;
                sel.LoadChain(underlying);
            }
            return sel;
        }

        private OptionSymbolSelector(Action<string, DialogResult> callback, string initialOptionSymbol, bool editMode)
        {
            _callback = callback;
            _initialOptionSymbol = initialOptionSymbol;
            _editMode = editMode;

            Text = "Select Option";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 330);
            KeyPreview = true;

            txtUnderlying.SetBounds(8, 8, 150, 20);
            txtUnderlying.CharacterCasing = CharacterCasing.Upper;
            // Return in the box loads the chain there, before the form's OK takes it.
            txtUnderlying.PreviewKeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) e.IsInputKey = true; };
            txtUnderlying.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { LoadChain(txtUnderlying.Text); e.SuppressKeyPress = true; } };
            cmbExpire.SetBounds(8, 34, 150, 21);
            cmbExpire.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbExpire.SelectedIndexChanged += (s, e) => PopulateStrikes();
            rbCall.SetBounds(166, 8, 80, 20);
            rbCall.Text = "Calls";
            rbPut.SetBounds(166, 32, 80, 20);
            rbPut.Text = "Puts";
            rbCall.Checked = MTSettings.OPTSELECT_LastPutCall;
            rbPut.Checked = !rbCall.Checked;
            rbCall.CheckedChanged += (s, e) => { MTSettings.OPTSELECT_LastPutCall = rbCall.Checked; PopulateStrikes(); };
            cmbRange.SetBounds(8, 60, 150, 21);
            cmbRange.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (var r in Ranges) cmbRange.Items.Add(r.GetEnumString());
            int ri = Array.IndexOf(Ranges, MTSettings.OPTSELECT_LastStrikeRange);
            cmbRange.SelectedIndex = ri < 0 ? 0 : ri;
            cmbRange.SelectedIndexChanged += (s, e) => { MTSettings.OPTSELECT_LastStrikeRange = Ranges[Math.Max(0, cmbRange.SelectedIndex)]; PopulateStrikes(); };
            lstStrikes.SetBounds(8, 86, 244, 190);
            lstStrikes.DoubleClick += (s, e) => Choose();
            labStatus.SetBounds(8, 280, 244, 16);
            btOK.SetBounds(96, 300, 75, 23);
            btOK.Text = "OK";
            btOK.Click += (s, e) => Choose();
            btCancel.SetBounds(177, 300, 75, 23);
            btCancel.Text = "Cancel";
            btCancel.Click += (s, e) => Close();
            AcceptButton = btOK;
            CancelButton = btCancel;
            Controls.AddRange(new Control[] { txtUnderlying, cmbExpire, rbCall, rbPut, cmbRange, lstStrikes, labStatus, btOK, btCancel });
        }

        private void LoadChain(string underlying)
        {
            _underlying = underlying?.Trim().ToUpper();
            _chain = null;
            cmbExpire.Items.Clear();
            lstStrikes.Items.Clear();
            if (string.IsNullOrWhiteSpace(_underlying)) return;
            labStatus.Text = "Requesting option chain for " + _underlying;
            string streamerID = MTSettings.DefaultOptionSourceID;
            // A cached chain answers at once; otherwise the answer comes when the source replies.
            MTSettings.OptionChains.RequestOptionChain(_underlying, OnReceivedOptionChain, ref streamerID, false);
        }

        private void OnReceivedOptionChain(OptionChainNotifyEventArgs e)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OnReceivedOptionChain(e)));
                return;
            }
            if (e == null || e.Symbol != _underlying) return;
            OptionChain chain = MTSettings.OptionChains.GetOptionChain(_underlying, true);
            if (chain == null || chain.Count == 0)
            {
                labStatus.Text = "No option chain for " + _underlying;
                return;
            }
            _chain = chain;
            labStatus.Text = string.Format("{0} options, underlying {1}", chain.Count, chain.UnderlyingPrice.ToString(MTSettings.PriceFormat));

            cmbExpire.Items.Clear();
            foreach (DateTime d in chain.Options.Select(O => O.ExpireDate).Distinct().OrderBy(d => d))
                cmbExpire.Items.Add(d.ToString("yyyy-MM-dd"));

            // When editing, the option started on is shown selected.
            MTSymbolContract initial = string.IsNullOrWhiteSpace(_initialOptionSymbol) ? null : chain.Options.FirstOrDefault(O => O.Symbol == _initialOptionSymbol);
            if (initial != null)
            {
                rbCall.Checked = initial.CallPut;
                rbPut.Checked = !initial.CallPut;
                cmbExpire.SelectedItem = initial.ExpireDate.ToString("yyyy-MM-dd");
                lstStrikes.SelectedItem = lstStrikes.Items.Cast<StrikeItem>().FirstOrDefault(X => X.Option.Symbol == initial.Symbol);
            }
            else if (cmbExpire.Items.Count > 0)
                cmbExpire.SelectedIndex = 0;
        }

        private class StrikeItem
        {
            public MTSymbolContract Option;
            public override string ToString() { return Option.StrikePrice.ToString("0.#####") + "  " + Option.Symbol; }
        }

        /// <summary>
        /// Lists the strikes of the chosen expiry and side within the chosen range; near the money
        /// keeps the strikes closest to the underlying (the user setting's count on each side).
        /// </summary>
        private void PopulateStrikes()
        {
            lstStrikes.Items.Clear();
            if (_chain == null || cmbExpire.SelectedItem == null) return;
            DateTime exp = DateTime.ParseExact((string)cmbExpire.SelectedItem, "yyyy-MM-dd", null);
            bool call = rbCall.Checked;
            decimal under = Convert.ToDecimal(_chain.UnderlyingPrice);
            var opts = _chain.Options.Where(O => O.ExpireDate.Date == exp.Date && O.CallPut == call).OrderBy(O => O.StrikePrice).ToList();
            switch (Ranges[Math.Max(0, cmbRange.SelectedIndex)])
            {
                case OptionStrikeRange.ITM:
                    opts = opts.Where(O => call ? O.StrikePrice <= under : O.StrikePrice >= under).ToList();
                    break;
                case OptionStrikeRange.OTM:
                    opts = opts.Where(O => call ? O.StrikePrice > under : O.StrikePrice < under).ToList();
                    break;
                case OptionStrikeRange.Near:
                    int n = Math.Max(1, MTSettings.OPT_NearMoneyNumStrikes);
                    opts = opts.Where(O => O.StrikePrice <= under).Reverse().Take(n).Reverse()
                        .Concat(opts.Where(O => O.StrikePrice > under).Take(n)).ToList();
                    break;
            }
            foreach (var o in opts) lstStrikes.Items.Add(new StrikeItem { Option = o });
        }

        private void Choose()
        {
            var item = lstStrikes.SelectedItem as StrikeItem;
            if (item == null) return;
            _resultSent = true;
            _callback?.Invoke(item.Option.GetSystemSymbol(), DialogResult.OK);
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            MTSettings.OptionChains.RemoveCallback(OnReceivedOptionChain);
            if (!_resultSent)
                _callback?.Invoke(_editMode ? _initialOptionSymbol : null, DialogResult.Cancel);
            base.OnFormClosed(e);
        }
    }
}
