using System;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using PRIRONOR.Charting;

namespace PRIRONOR
{
    partial class DashboardUC
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();

                //Remove Event Handlers here or memory leaks all over the place
                try
                {
                    if (MTLogging.Level(10))
                        System.Diagnostics.Trace.WriteLine("MTDashboard - Dispose Event", "~INF~");

                    MTSettings.AppCultureChanged -= MTSettings_AppCultureChanged;

                    MTSettings.Alerts.AlertTriggered -= Alerts_AlertTriggered;
                    MTSettings.Alerts.Items.ValueChanged -= AlertItems_ValueChanged;
                    MTSettings.Alerts.AlertLog.ItemsChanged -= AlertLog_ItemsChanged;
                    MTSettings.BackfillSourceChanged -= MTSettings_BackfillSourceChanged;

                    if (MTSettings.Portfolios != null)
                        MTSettings.Portfolios.ValueChanged -= Portfolios_ValueChanged;

                    if (MTTradeManager.Current.TradeLog != null)
                        MTTradeManager.Current.TradeLog.ItemsChanged -= TradeLog_ItemsChanged;
                    MTSettings.TradeSites.ValueChanged -= TradeSites_ValueChanged;

                    Indicator.AvailablePaintbars.ItemsChanged -= AvailablePaintbars_ItemsChanged;
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, e, null);
                }
            }
            base.Dispose(disposing);
        }
    }
}
