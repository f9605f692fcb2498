using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;

using C1.Win.C1InputPanel;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Functions;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Paintbar_Sample : PaintbarBase, IIndicator
    {
        /*------------------------------------------------------------------------------------------------*/
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader header = new IndFileHeader();
                header.ID = "Sample";
                header.Name = "3 candles higher than prev 10";
                header.ShortName = "Sample";
                header.CompiledType = typeof(Paintbar_Sample);
                header.Version = new Version(1, 0, 0, 0);
                header.Description = "";
                header.ValueNames = new List<string> { "-" };
                header.CanBeUsedInPaintbar = false;
                return header;
            }
        }
        public override string LongNameWithParams
        {
            //
            // The regenerated code connects to this:
            //
            get { return string.Format(""); }
        }
        // The next 2 functions will not be used unless this paintbar calls
        // one or more other paintbars.
        //
        public override string ShortNameWithParams
        {
            get { return string.Format(""); }
        }
        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }
        public static int NumExposedColors = 1;
        public static int NumPaintbarParams = 1;

        //--------------------------------------------------------------------------------------------------
        public override List<string> GetPaintbarIndicators()
        {
            List<string> ind = new List<string>();
            return ind;
            //
            // If another paintbar or indicator is called, the called module
            // needs to be at the beginning of the list.
            //
        }
        //
        // This version is different than the base implementation
        //
        public override bool SetUpIndexedProperties()
        {
            if (base.SetUpIndexedProperties()) return true; // calls the right one in the inheritance chain
            return false;
        }
        /*------------------------------------------------------------------------------------------------*/
        protected override void SetValues()
        {
            SetUpIndexedProperties();

            // CurrentOffset -1 means the offset is taken up again from the start on the next pass.
            CurrentOffset = -1;
        }
        /*------------------------------------------------------------------------------------------------*/
        public override void ClearState()
        {

        }
        /*------------------------------------------------------------------------------------------------*/
        protected override void RestoreState()
        {

        }

        /*------------------------------------------------------------------------------------------------*/
        protected override void SaveState()
        {

        }
        /*------------------------------------------------------------------------------------------------*/

        //
        // NOTES:  xCoord is the actual location of the candle - they aren't sequential 0,1,2 etc.  candle numbers commence with 1,
        //         and are then spaced evenly depending on whether it's a short over night pause or weekend pause or maintenance break
        //          The calculating portions of the code will be working with candle indeces - i.e 0, 1, 2, 3
        //
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle,
            bool FullRecalc)
        {
            CurrentXCoord = xCoord;
            CurrentInterval = interval;
            CurrentCandle = candle;
            IsFullRecalc = FullRecalc;

            try
            {
                BadValue = false;
                if (onCandle) // the highlighted bars are handled when the candle is complete
                {
                    // During incremental updates the open bar is computed again, so its earlier
                    // paintbar value is removed first to avoid a duplicate at the same x.
                    if (!FullRecalc && PaintbarValues.Count > 0) // We are currently on the last (non-final) bar of the series
                    {
                        int v = PaintbarValues.Count - 1;
                        if (PaintbarValues[v].XPos == xCoord) // Remove the last paintbar value - it'll be recalculated
                        {
                            PaintbarValues.RemoveAt(v);
                        }
                    }
                    MainCalculation();
                }
            }
            catch (Exception error)
            {
                // An exception thrown in the paintbar's calculation is logged as fatal with the
                // action to stop the application.
                MTErrorObj errorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.Critical, MTErrorObj.Actions.Shutdown,
                    String.Format("Error in user code of paintbar {0}, ID: {1}", CurrentIndFileHeaderREF.Name, CurrentIndFileHeaderREF.ID), null,
                    error, "PaintbarError");
                MTError.AddError(errorObj);
            }
        }

        /*------------------------------------------------------------------------------------------------*/
        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series,
            bool FullRecalc)
        {
            // A full recalculation clears Open so no series is left over from an earlier run.
            if (FullRecalc) Open = null; // Just in case the user does not specify

            base.Recalculate(candles, interval, series, FullRecalc);
        }
        /*------------------------------------------------------------------------------------------------*/
        public Paintbar_Sample()
        {
            // Set up all input parameters
            IndParamCollection list = new IndParamCollection();

            ExposedColors = new List<string> { "Main" };
            List<MTColor> ColorDefaults = new List<MTColor>()
            {
                (MTColor)Color.Green,
            };
            ExposedAlerts = new List<string> { "Main" };
            PaintbarParameters = new List<PaintbarParameter>()
            {
                new PaintbarParameter("ID", "Description", true, false, 0D, 0D, 0D, 0D),
            };
            // Only integer parameters become spin controls, with IDs starting at 100500. Colours
            // use 100300+ and alerts 100400+, so each index lines up with its list entry.
            for (int i = 0; i < PaintbarParameters.Count; i++)
            {
                PaintbarParameter parm = PaintbarParameters[i];
                if (parm.IsInteger)
                    list.Add(IndParamDef.NewIntegerSpinParam(100500 + i, parm.Desc,
                       parm.Minimum, parm.Maximum, parm.Default, parm.Inc, "9999999", false));
            }
            for (int i = 0; i < ExposedColors.Count; i++)
                list.Add(IndParamDef.NewColorParam(100300 + i, ExposedColors[i], ColorDefaults[i], false));
            for (int i = 0; i < ExposedAlerts.Count; i++) // Not part of the color list
                list.Add(IndParamDef.NewPaintBarAlertParam(100400 + i, ExposedAlerts[i]));
            list.Add(IndParamDef.NewCheckBoxParam(100299, "defshape", 1));
            ParamDefinitions = list;
        }
        /*------------------------------------------------------------------------------------------------*/
        public void MainCalculation()
        {
            DefinePaintbarParameter("ID", "Description", true, 0D, 0D, 0D, 0D);

            double HighestHigh = 0D;

            // Indexes count back from the current bar (0). Bars 3 to 12 are the ten bars before
            // the three being tested. HighestHigh starts at 0, which assumes prices are positive.
            for (int bnum = 3; bnum < 13; bnum++)
            {
                HighestHigh = Math.Max(High[bnum], HighestHigh);
            }

            // Bar 2 must reach the highest of those ten bars, and bars 1 and 0 must each be at or
            // above the bar before, giving three rising highs. Ties qualify.
            if (High[2] >= HighestHigh && High[1] >= High[2] && High[0] >= High[1])
            {
                SetColor("Main", Color.Green);
                TriggerAlert("Main");
            }
        }
    }
}
