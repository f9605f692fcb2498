using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The trading password prompt. Before an order, cancel or trading switch goes out, the caller
    /// asks ShowTradeAuth; when MTSettings.TradingAuthFreq says the account needs authorizing, the
    /// trader is asked for the trading PIN (or, with no PIN set, the application password) and the
    /// callback learns whether it was right. How long an authorization lasts follows the setting:
    /// per session and account, per session, after minutes of inactivity, every transaction,
    /// minutes per account, or never.
    /// </summary>
    public static class TradingAuthPrompt
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, DateTime> _authorized = new Dictionary<string, DateTime>();
        private static DateTime _lastActivity = DateTime.MinValue;
        private static string _accountAuthHash = null;

        /// <summary>Raised when authorizations were given or cleared, or the setting changed.</summary>
        public static event EventHandler TradingAuthChanged;

        /// <summary>When a pasted order last carried the right password.</summary>
        public static DateTime LastPastePwd { get; set; } = DateTime.MinValue;

        /// <summary>When the inactivity timeout next runs out (MinValue when none is pending).</summary>
        public static DateTime TradingNextInactivityTimeout { get; set; } = DateTime.MinValue;

        private static string AuthKey(TradeAccount acct) => acct?.AccountKey ?? "";

        private static TimeSpan AuthMinutes => TimeSpan.FromMinutes(Math.Max(1, MTSettings.TradingAuthInactivityMin));

        /// <summary>Whether a trade on this account must ask for the password first.</summary>
        public static bool NeedsPrompt(TradeAccount acct)
        {
            if (acct == null) return false;
            DateTime now = MTUtil.UtcNowSynced;
            lock (_lock)
            {
                switch (MTSettings.TradingAuthFreq)
                {
                    case SecurityAuthFreq.Never:
                        return false;
                    case SecurityAuthFreq.EveryTransaction:
                        return true;
                    case SecurityAuthFreq.PerSession:
                        return _authorized.Count == 0;
                    case SecurityAuthFreq.AfterInactivity:
                        return _authorized.Count == 0 || now - _lastActivity > AuthMinutes;
                    case SecurityAuthFreq.TimePerAccount:
                        return !_authorized.TryGetValue(AuthKey(acct), out DateTime when) || now - when > AuthMinutes;
                    case SecurityAuthFreq.PerSessionPerAccount:
                    default:
                        return !_authorized.ContainsKey(AuthKey(acct));
                }
            }
        }

        /// <summary>
        /// Asks for the password when the account needs it. Returns true when a prompt was shown:
        /// the callback then runs once the trader answers (true only for the right password).
        /// Returns false when no prompt is needed: the caller goes on as authorized.
        /// </summary>
        public static bool ShowTradeAuth(Control owner, TradeAccount acct, Action<bool> callback, Point location = default(Point),
            ToolStripDropDownDirection direction = ToolStripDropDownDirection.BelowRight, bool alreadyPrompted = false)
        {
            if (!NeedsPrompt(acct))
            {
                lock (_lock) _lastActivity = MTUtil.UtcNowSynced;
                return false;
            }

            Action ask = () =>
            {
                bool ok = false;
                using (TradingAuthForm form = new TradingAuthForm(acct, alreadyPrompted))
                {
                    Form ownerForm = owner?.FindForm() ?? owner as Form;
                    if (location != default(Point))
                    {
                        form.StartPosition = FormStartPosition.Manual;
                        Point p = owner != null && owner.IsHandleCreated && !(owner is Form) ? owner.PointToScreen(location) : location;
                        if (direction == ToolStripDropDownDirection.BelowLeft || direction == ToolStripDropDownDirection.AboveLeft) p.X -= form.Width;
                        if (direction == ToolStripDropDownDirection.AboveLeft || direction == ToolStripDropDownDirection.AboveRight) p.Y -= form.Height;
                        form.Location = p;
                    }
                    else
                        form.StartPosition = ownerForm != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;

                    if (form.ShowDialog(ownerForm) == DialogResult.OK)
                    {
                        ok = ValidatePassword(form.Password);
                        if (ok)
                            SetAuthorized(acct);
                        else
                            MessageBox.Show(ownerForm, MTTranslate.Main.GetMiscString("TRADINGPWDWRONG", "The trading password is not correct.", true),
                                MTTranslate.Main.GetMiscString("TRADINGAUTH", "Trading Authorization", true), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                try
                {
                    callback?.Invoke(ok);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "TradingAuthPrompt callback", null, ex);
                }
            };

            if (owner != null && owner.IsHandleCreated && !owner.IsDisposed)
                owner.BeginInvoke(ask);
            else
                ask();
            return true;
        }

        /// <summary>The trading PIN when one is set, else the password recorded by SetAccountAuth, else the application password.</summary>
        private static bool ValidatePassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password)) return false;
            if (MTSettings.TradingPINIsSet) return MTSettings.TradingPINValidate(password);
            string hash;
            lock (_lock) hash = _accountAuthHash;
            if (hash != null) return hash == Hash(password.Trim());
            return MTSettings.AppAccount != null && MTSettings.AppAccount.ValidateCurrentPassword(password);
        }

        private static string Hash(string value)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>Records the password the account was last signed in with as the one the prompt asks for.</summary>
        public static void SetAccountAuth(string password)
        {
            lock (_lock) _accountAuthHash = string.IsNullOrWhiteSpace(password) ? null : Hash(password.Trim());
        }

        private static void SetAuthorized(TradeAccount acct)
        {
            DateTime now = MTUtil.UtcNowSynced;
            lock (_lock)
            {
                _authorized[AuthKey(acct)] = now;
                _lastActivity = now;
            }
            TradingNextInactivityTimeout = GetTradingPromptNextInactivityCheck();
            OnTradingAuthChanged();
        }

        /// <summary>Drops the authorization of one account, or of all when acct is null.</summary>
        public static void ClearAuth(TradeAccount acct)
        {
            lock (_lock)
            {
                if (acct == null) _authorized.Clear();
                else _authorized.Remove(AuthKey(acct));
            }
            OnTradingAuthChanged();
        }

        /// <summary>When the inactivity or per-account time next runs out; MinValue when the setting has no timeout.</summary>
        public static DateTime GetTradingPromptNextInactivityCheck()
        {
            lock (_lock)
            {
                if (_authorized.Count == 0) return DateTime.MinValue;
                switch (MTSettings.TradingAuthFreq)
                {
                    case SecurityAuthFreq.AfterInactivity:
                        return _lastActivity + AuthMinutes;
                    case SecurityAuthFreq.TimePerAccount:
                        DateTime first = DateTime.MaxValue;
                        foreach (DateTime when in _authorized.Values) if (when < first) first = when;
                        return first + AuthMinutes;
                    default:
                        return DateTime.MinValue;
                }
            }
        }

        /// <summary>Drops authorizations that ran out and tells the trade windows to show their lock state again.</summary>
        public static void OnTradingAuthChanged()
        {
            DateTime now = MTUtil.UtcNowSynced;
            lock (_lock)
            {
                switch (MTSettings.TradingAuthFreq)
                {
                    case SecurityAuthFreq.AfterInactivity:
                        if (now - _lastActivity > AuthMinutes) _authorized.Clear();
                        break;
                    case SecurityAuthFreq.TimePerAccount:
                        foreach (string key in new List<string>(_authorized.Keys))
                            if (now - _authorized[key] > AuthMinutes) _authorized.Remove(key);
                        break;
                    case SecurityAuthFreq.EveryTransaction:
                        _authorized.Clear();
                        break;
                }
            }
            try
            {
                TradingAuthChanged?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, "TradingAuthPrompt.OnTradingAuthChanged", null, ex);
            }
        }

        /// <summary>The password dialog.</summary>
        private class TradingAuthForm : Form
        {
            private TextBox txtPassword;

            public string Password => txtPassword.Text;

            public TradingAuthForm(TradeAccount acct, bool alreadyPrompted)
            {
                Text = MTTranslate.Main.GetMiscString("TRADINGAUTH", "Trading Authorization", true);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = MaximizeBox = false;
                ShowInTaskbar = false;
                TopMost = true;
                ClientSize = new Size(300, 110);
                Label lab = new Label()
                {
                    Text = (alreadyPrompted ? "" : (acct?.DisplayName ?? acct?.AccountKey ?? "") + "\r\n")
                        + (MTSettings.TradingPINIsSet ? "Trading PIN:" : "Password:"),
                    Location = new Point(10, 8),
                    Size = new Size(280, 32)
                };
                txtPassword = new TextBox() { UseSystemPasswordChar = true, Location = new Point(10, 42), Width = 280, Name = "txtPassword" };
                Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(134, 74), Name = "btOK" };
                Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 74), Name = "btCancel" };
                Controls.AddRange(new Control[] { lab, txtPassword, ok, cancel });
                AcceptButton = ok;
                CancelButton = cancel;
            }
        }
    }
}
