/*
 * Asks the user to confirm an order before submission, and formats an order's estimated value as a
 * currency string. ConfirmSumit asks the account's trade streamer for footer notice text and
 * whether the site supports crypto, then falls back to a symbol check. It formats the estimate and
 * shows a Yes/No task dialog. Ticking the verification box turns off the shared
 * TRADE_ConfirmSubmit setting, so later calls approve without prompting. GetOrderEstimateString
 * repeats the same formatting without a dialog.
 */
using System;
using System.Windows.Forms;
using static PRIRONOR.MTSettings;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR.Trading {
    public static class TradeUtil {

        /// <summary>
        /// A null account or order gives false. With confirmation turned off it gives true and
        /// prompted stays false. Otherwise only a Yes answer gives true. Any exception is logged
        /// and yields false. prompted tells the caller whether the dialog was actually shown.
        /// </summary>
        public static bool ConfirmSumit(IWin32Window Owner, TradeAccount account, Order order, decimal currentPrice, out bool prompted) {
            prompted = false;
            if (account == null || order == null)
                return false;
            try {
                // Starts as Yes so that, when the confirmation setting is off, the dialog block is
                // skipped and the order is approved.
                DialogResult resp = DialogResult.Yes;
                if (TRADE_ConfirmSubmit) {
                    bool isCrypto = false;
                    string finePrint = null;
                    var streamer = CurrentApp.StreamSys.GetTradeStreamer(account, null, false, false, null);
                    if (streamer != null) {
                        finePrint = streamer.TradeMandetoryNotice;
                        // Crypto support is read from the streamer's site config; when no streamer
                        // is found, isCrypto stays false and only the symbol check below decides.
                        isCrypto = (streamer as PRIRONOR.Streamer.Streamer).SiteConfig.Supports(SymbolType.Crypto);
                    }
                    string estValue = null;
                    // The sign of the estimate is dropped by Math.Abs when formatting, so a
                    // negative total is shown as a positive amount.
                    decimal total = order.GetEstimatedValue(currentPrice);
                    string amount = null;
                    string currencySymbol = null;
                    string currencySuffix = null;

                    // this is a safeguard in case we did not get the letter from the site config
                    if (!isCrypto)
                        isCrypto = MTSymbolContract.IsCryptoCurrency(order.GetLeg()?.Symbol);

                    if (!isCrypto) {
                        amount = Math.Abs(total).ToString(Dec2Format, MiscUtil.AppCulture);
                        currencySymbol = "$";
                        currencySuffix = null;
                    }
                    else {
                        // put more decimals
                        amount = Math.Abs(total).ToString(PriceCryptoFormat, MiscUtil.AppCulture);
                        var cryptoContr = new MTSymbolContract(order.GetLeg().Symbol);
                        // For crypto, a USD quote currency gets a leading "$". Any other currency
                        // is appended after the amount, so a EUR symbol shows the amount followed
                        // by " EUR".
                        switch (cryptoContr.Currency) {
                            case "USD":
                                currencySymbol = "$";
                                break;
                            default:
                                currencySuffix = " " + cryptoContr.Currency;
                                break;
                        }
                    }
                    // A zero total leaves the estimated-value sentence out of the dialog content
                    // entirely.
                    if (total == 0m)
                        estValue = null;
                    else {
                        estValue = currencySymbol + amount + currencySuffix;
                        // The two line breaks set the value sentence apart from the order
                        // description it is appended to.
                        estValue = "\r\n\r\n" + string.Format(MTTranslate.Main.GetMiscString("ESTVALUEOFORDER", "Estimated value of the order is {0}", true), estValue);
                    }

                    var dp = new TaskDialogParams();
                    dp.Owner = Owner;
                    dp.Title = string.Format(MTTranslate.Main.GetMiscString("WINTITLE_CONFIRMSUBMIT", "Submit Order Confirmation - {0}", true), "ChartPattern Trader");
                    dp.MainInstruction = string.Format(MTTranslate.Main.GetMiscString("WANTTOSUBORDER", "Do you want to submit this {0} order?", true), PRIRONOR.Util.EnumUtil.GetEnumString(order.CommandType));
                    // Shows the account's parent name and the account name on one line, then the
                    // order description on the next, with the value text last.
                    dp.Content = string.Format("{0}: {1}: {2}\r\n{3}: {4}{5}",
                        MTTranslate.Main.GetMiscString("ACCOUNT", "Account", true), account.Parent.Name, account.Name,
                        MTTranslate.Main.GetMiscString("ORDER", "Order", true), order.GetDescription(), estValue);
                    dp.Footer = finePrint;
                    dp.VerificationText = MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true);
                    dp.Buttons = eTaskDialogButtons.YesNo;
                    dp.DefaultIndex = 1;
                    dp.MainIcon = eSysIcons.Question;
                    dp.FooterIcon = eSysIcons.None;
                    resp = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(dp);
                    prompted = true;

                    // Read after the dialog closes, whatever the answer. Clearing the shared
                    // setting makes every later call return true without showing a dialog, even if
                    // this answer was No.
                    if (TaskDialog.TaskDialog.VerificationChecked)
                        TRADE_ConfirmSubmit = false;
                }
                if (resp == DialogResult.Yes)
                    return true;
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, null); }
            return false;
        }

        /// <summary>
        /// The caller's isCrypto is only a hint: a false value is rechecked from the order's leg
        /// symbol. Returns null for a zero total, and also on any exception, which is logged.
        /// </summary>
        static public string GetOrderEstimateString(Order order, decimal currentPrice, bool isCrypto) {
            try {
                string estValue = null;
                string amount = null;
                string currencySymbol = null;
                string currencySuffix = null;

                decimal total = order.GetEstimatedValue(currentPrice);
                if (!isCrypto)
                    isCrypto = MTSymbolContract.IsCryptoCurrency(order.GetLeg()?.Symbol);

                if (!isCrypto) {
                    amount = Math.Abs(total).ToString(Dec2Format, MiscUtil.AppCulture);
                    currencySymbol = "$";
                    currencySuffix = null;
                }
                else {
                    // put more decimals
                    amount = Math.Abs(total).ToString(PriceCryptoFormat, MiscUtil.AppCulture);
                    var cryptoContr = new MTSymbolContract(order.GetLeg().Symbol);
                    switch (cryptoContr.Currency) {
                        case "USD":
                            currencySymbol = "$";
                            break;
                        default:
                            currencySuffix = " " + cryptoContr.Currency;
                            break;
                    }
                }
                // Only non-zero totals produce text; for example, a non-crypto total of -150
                // becomes "$" followed by 150 in Dec2Format.
                if (total != 0)
                    estValue = currencySymbol + amount + currencySuffix;
                return estValue;
            }
            catch (Exception ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null); }
            return null;
        }

    }
}
