using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;

namespace PRIRONOR
{
    public partial class ChartWindow
    {
        /// <summary>
        /// Sets up the paintbar indicator PBInd: makes (or keeps) the instance of its compiled
        /// paintbar, passes it the chart's parameters and alerts, and finds the indicators the
        /// paintbar reads. An indicator already on the chart with the same settings is used;
        /// otherwise one is made: on the chart when the user asked for the paintbar's indicators
        /// (CreateIndicatorsForPaintbar), else hidden (PaintbarCreatedIndicators, recalculated before
        /// the paintbars). With NoCreate nothing is made and NeedNewIndicators tells that the charts
        /// must be set up again. PBIndicators, when given, gets the paintbar instance ID with the hash
        /// of its alert parameters. Returns the error to show on the chart, or null.
        /// </summary>
        public string SetUpPaintbar(ChartIndicator PBInd, Dictionary<long, long> PBIndicators, bool NoCreate)
        {
            NeedNewIndicators = false;
            Ind_Paintbar indPB = PBInd?.Indicator as Ind_Paintbar;
            if (indPB == null || indPB is Ind_Patterns) return null;
            string PBID = indPB.ParamValues[Ind_Paintbar.ID_Paintbar].StringValue;
            if (string.IsNullOrWhiteSpace(PBID)) return null;

            string err = null;
            try
            {
                PaintbarFileHeader header = Indicator.AvailablePaintbars[PBID];
                if (header == null) return "Paintbar not found: " + PBID;
                if (header.HasErrors && !string.IsNullOrWhiteSpace(header.CompileErrors)) return header.CompileErrors;
                Type pbType = Indicator.AvailablePaintbars.GetClassType(PBID, out err);
                if (pbType == null) return err ?? ("Paintbar could not be compiled: " + PBID);

                // a new instance only when the paintbar changed (or there was none)
                if (indPB.ThePaintbar == null || indPB.ThePaintbar.GetType() != pbType)
                {
                    PaintbarBase old = indPB.ThePaintbar;
                    indPB.ThePaintbar = Activator.CreateInstance(pbType) as PaintbarBase;
                    old?.Dispose();
                }
                PaintbarBase pb = indPB.ThePaintbar;
                pb.ChartStoredID = StoredID;
                indPB.InitAlerts();
                indPB.InitParams();

                List<ChartIndicator> needed = GetPaintbarIndicators(pb, out err, Intraday, StrSymbol);
                if (!string.IsNullOrEmpty(err)) return err;

                List<ChartIndicator> sources = new List<ChartIndicator>();
                bool addedToChart = false;
                if (needed != null)
                {
                    foreach (ChartIndicator want in needed)
                    {
                        ChartIndicator found = null;
                        if (chartIndicators != null)
                            found = chartIndicators.FirstOrDefault(ci => ci != null && !(ci.Indicator is Ind_Paintbar) && CompareForPaintbar(want, ci));
                        if (found == null && PaintbarCreatedIndicators != null)
                            found = PaintbarCreatedIndicators.FirstOrDefault(ci => CompareForPaintbar(want, ci));
                        if (found != null)
                        {
                            sources.Add(found);
                            continue;
                        }
                        if (NoCreate)
                        {
                            NeedNewIndicators = true;
                            return null;
                        }
                        if (CreateIndicatorsForPaintbar == PBID && chartIndicators != null)
                        {
                            // shown on the chart: on the main chart, or in a new pane at the bottom
                            if (want.ForChart == 0)
                            {
                                chartIndicators.Insert(chartIndicators.FindLastIndex(ci => ci.ForChart < 0) + 1, want);
                            }
                            else
                            {
                                want.ForChart = -1;
                                chartIndicators.Insert(0, want);
                            }
                            addedToChart = true;
                            continue;
                        }
                        // hidden: only the paintbar reads it
                        want.IsCreatedByPaintbar = true;
                        want.ForChart = 0;
                        want.ConnectToChart(null, null, null, 0, true);
                        want.Indicator.Inverted = IsInverted;
                        want.Indicator.ChartType = ChartType;
                        want.Indicator.CandleSize = ChartData != null ? ChartData.CandleSize : 0;
                        want.Indicator.ChartColors = ChartColors.Core;
                        if (PaintbarCreatedIndicators == null) PaintbarCreatedIndicators = new List<ChartIndicator>();
                        PaintbarCreatedIndicators.Add(want);
                        sources.Add(want);
                    }
                }
                if (addedToChart)
                {
                    // the charts are set up again with the new indicators, and this paintbar with them
                    NewIndicatorsCreatedFromPaintbar = true;
                    return null;
                }

                pb.ClearValueSources();
                for (int i = 0; i < sources.Count; i++)
                    AddPaintbarValueSource(pb, sources[i], needed[i].ValueName);

                if (PBIndicators != null)
                    PBIndicators[pb.PaintbarInstanceID] = GetHashForPaintbar(PBInd);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex, $"ChartWindow.SetUpPaintbar Symbol={StrSymbol} Paintbar={PBID}");
                return "Error setting up paintbar " + PBID + ": " + ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Gives the paintbar the value named valueName of the indicator ci, as a scan does
        /// (ScanOne.SetupPaintbar): the series that holds it (line and bar series count one value,
        /// high-low series two, unless the indicator's header maps values to series), else the
        /// indicator itself with the value's index.
        /// </summary>
        private static void AddPaintbarValueSource(PaintbarBase pb, ChartIndicator ci, string valueName)
        {
            IndFileHeader info = Indicator.GetMTFileInfoHeader(ci.Indicator.GetType());
            int bufIdx = info.ValueNames.IndexOf(valueName);
            if (bufIdx == -1) bufIdx = 0;
            List<Series> slist = ci.SeriesList;
            if (!(ci.Indicator.ID == "ClearLines" && bufIdx == 2) && ci.Indicator.ID != "WeissWaveVolume" && ci.Indicator.ID != "AwesomeOscillator"
                && slist != null && slist.Count > 0)
            {
                List<int> vser = info.ValueSeries;
                if (vser == null || vser.Count == 0)
                {
                    int ii = 0;
                    for (int s = 0; s < slist.Count; s++)
                    {
                        if (slist[s] is FastLine || slist[s] is Line || slist[s] is Bar)
                        {
                            if (ii == bufIdx)
                            {
                                pb.AddValueSource(slist[s], 0);
                                break;
                            }
                            else ii++;
                        }
                        else if (slist[s] is HighLow)
                        {
                            if (ii == bufIdx || ii + 1 == bufIdx)
                            {
                                pb.AddValueSource(slist[s], bufIdx - ii);
                                break;
                            }
                            else ii += 2;
                        }
                    }
                }
                else
                {
                    int ii = 0;
                    foreach (int serIdx in vser)
                    {
                        if (ii == bufIdx)
                        {
                            if (serIdx > slist.Count - 1) pb.AddValueSource(ci.Indicator, bufIdx);
                            else pb.AddValueSource(slist[serIdx], 0);
                        }
                        ii++;
                    }
                }
                if (ci.Indicator is Ind_TTMSqueeze && bufIdx == 1)
                    pb.AddValueSource(ci.Indicator, 0);
                else if (ci.Indicator.ID == "ClearLines" && bufIdx == 2)
                    pb.AddValueSource(ci.Indicator, 0);
            }
            else
                pb.AddValueSource(ci.Indicator, bufIdx);
        }

        /// <summary>
        /// A paintbar alert popup's button pressed for one of this chart's paintbars
        /// (MTAlertManager): Edit opens the alert's editor, Disable turns the alert off, Delete
        /// removes it, OpenCHART brings the chart forward. The chart's paintbar parameters change and
        /// the paintbar's alert is stopped, as an edit in the indicator editor does.
        /// </summary>
        public void PaintbarNotifyEvent_UserAction(AlertTriggerPayloadPB payload, AlertButtonEnum buttonAction)
        {
            if (payload == null || IsClosed || IsDisposed) return;
            UIPost(delegate (object state)
            {
                if (IsClosed || IsDisposed || Charts == null) return;
                if (buttonAction == AlertButtonEnum.OpenCHART)
                {
                    BringToFrontSafe(true, true, false, false);
                    return;
                }
                Ind_Paintbar ind = ContainsPaintbar(payload.PaintbarInstanceID);
                if (ind?.ThePaintbar == null) return;
                int idx = payload.PaintbarAlertIndex;
                if (idx < 0 || idx >= ind.ThePaintbar.ExposedAlerts.Count) return;
                var alertDef = ind.ParamValues[Ind_Paintbar.PB_FIRST_ALERT_PARAM + idx];
                bool andDelete = true;
                switch (buttonAction)
                {
                    case AlertButtonEnum.Edit:
                        string edStr = MTSettings.CurrentApp.EditPaintbarAlert(false, alertDef.StringValue, ind.ThePaintbar.ExposedAlerts[idx], this);
                        if (alertDef.StringValue == edStr) return;
                        alertDef.StringValue = edStr;
                        break;
                    case AlertButtonEnum.Disable:
                        alertDef.BooleanValue = false;
                        andDelete = false;
                        break;
                    case AlertButtonEnum.Delete:
                        alertDef.BooleanValue = false;
                        alertDef.StringValue = null;
                        break;
                    default:
                        return;
                }
                ind.InitAlerts();
                ind.InitParams();
                MTSettings.Alerts.AlertManager.PBAlertStop(payload.PaintbarInstanceID, idx, andDelete, true);
                Charts.RemovePBAlertsBasedOnIndicators(false);
                RefreshAllCharts(null);
            });
        }
    }
}
