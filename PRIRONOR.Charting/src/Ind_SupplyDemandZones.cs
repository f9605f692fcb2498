/*
 * Marks one supply zone above price and one demand zone below it, taken from the best swing high
 * and swing low among the latest Period candles. All work happens in Recalculate, which scans lows
 * then highs for swing points, ranks them with a weight that favors older ones, and stores the
 * winners in TopZone and BotZone. DoCalcAndPlaceValue does nothing and no series are drawn.
 * DrawCustomOnOverlay shades each zone from its swing candle to the chart's right edge and records
 * the rectangles Detect hit-tests. ValueToShow and GetTraceValues expose the zone edges.
 */
namespace PRIRONOR.Charting 
{
    using global::System;
    using global::System.IO;
    using global::System.Text;
    using global::System.Drawing;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Reflection;
    using global::System.Globalization;

    using global::Steema.TeeChart;
    using global::Steema.TeeChart.Drawing;
    using global::Steema.TeeChart.Styles;
    using global::PRIRONOR.Shared;
    using global::PRIRONOR.Util;


    [Serializable]
    public class Ind_SupplyDemandZones : Indicator
    {
        private State SavedState;
        private State CurrentState;

        /// <summary>
        /// Only the candle count of the last run is kept, so a later call with the same count
        /// returns without rescanning.
        /// </summary>
        private struct State
        {
            public int TotNumCandles;
        }

        ///////////////////////////////////////////////////////////////////
        #region Static ItemMetaData

        public static IndFileHeader CurrentIndFileHeaderREF
        {
            // Built fresh on each read; the four ValueNames match the order Recalculate fills
            // ValueToShow: supply top and bottom, then demand top and bottom.
            get
            {
                IndFileHeader ret = new IndFileHeader();
                ret.ID = "SUPPDEMAND";
                ret.Name = "Supply/Demand Zones";
                ret.ShortName = "SupDemZones";
                ret.CompiledType = typeof(Ind_SupplyDemandZones);
                ret.Version = new Version(1, 0, 0, 0);
                ret.Description = "Supply/Demand Zones. Parameters: <br><br><b>Period</b> - how far back to look,<br><b>Strength</b> - how strong each peak is,<br><b>Past Factor</b> - weigh the past peaks more than more recent";
                ret.ValueNames = new List<string>(new string[] { "SupplyUpper", "SupplyLower", "DemandUpper", "DemandLower" });
                ret.CanBeUsedInPaintbar = true;
                ret.AuthAccessID = "PREM|SUPPDEMAND";
                ret.UnauthorizedMessage = "Supply/Demand Zones indicator is only available with Premium acccess. <BR><BR>To use this indicator, please <A href=https://vendor.example/pricing> sign up for Premium Access on the Example Software website</A>";
                return ret;
            }
        }

        /// <summary>
        /// The zones are price levels, so they belong on the price panel only.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
        {
            get { return IndicatorShowType.OnlyOnMain; }
        }

        #endregion

        /// <summary>
        /// Period bounds the scan window and also divides the age weight in Recalculate.
        /// </summary>
        public const int ID_Period = 1;
        public const int ID_Strength = 4;              // Number of candles before and after a peak
        public const int ID_OldMult = 5;               // Factor for older peaks vs. newer ones

        public const int ID_ColorSupp = 100200;
        public const int ID_ColorDem = 100201;

        /// <summary>
        /// Copied from the parameters at the start of each Recalculate; start equals strength and
        /// is the number of newest candles the scan leaves out, so every candidate has that many
        /// candles after it.
        /// </summary>
        private int period;
        private int pastmult;

        private int start;
        private int strength;

        private double UpperStartX;
        private double UpperStartY;
        private double UpperSlope;
        private double LowerStartX;
        private double LowerStartY;
        private double LowerSlope;

        /// <summary>
        /// Null until the first Recalculate, which then caches the IsAuthorized answer for the life
        /// of the instance.
        /// </summary>
        private System.Nullable<bool> Authorized = null;

        /// <summary>
        /// X is the swing candle's x position, its index when interval is 1 and otherwise its
        /// timestamp; Y1 is the swing extreme and Y2 the inner edge derived from closes.
        /// </summary>
        private struct Zone
        {
            public double X;
            public double Y1;
            public double Y2;

            public Zone(double _x, double _y1, double _y2)
            {
                X = _x;
                Y1 = _y1;
                Y2 = _y2;
            }
        }

        /// <summary>
        /// Both start at X = 0, which DrawCustomOnOverlay treats as no zone; each rectangle holds
        /// the last drawn area grown by 4 pixels, for Detect.
        /// </summary>
        private Zone TopZone = new Zone(0,0,0);
        private Rectangle TopZoneRect;

        private Zone BotZone = new Zone(0,0,0);
        private Rectangle BotZoneRect;

        ///////////////////////////////////////////////////////////////////
        public Ind_SupplyDemandZones()
        {
            IndParamCollection t = new IndParamCollection();
            // Period defaults to 100 in 1..20000, Strength to 4 in 1..100 and Past Factor to 3 in
            // 0..10; Past Factor 0 makes every age weight 0, so swings compete on price alone.
            t.Add(IndParamDef.NewIntegerSpinParam(Ind_SupplyDemandZones.ID_Period, "Period", 1, 20000, 100, 1, "12345678"));
            t.Add(IndParamDef.NewIntegerSpinParam(Ind_SupplyDemandZones.ID_Strength, "Strength", 1, 100, 4, 1, "12345678"));

            t.Add(IndParamDef.NewIntegerSpinParam(Ind_SupplyDemandZones.ID_OldMult, "Past Factor", 0, 10, 3, 1, "12345678"));

            // No series types are registered; these colors and their shading are read in
            // DrawCustomOnOverlay.
            t.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorSupp, "Supply", new MTColor(2), 20, true, false));
            t.Add(IndParamDef.NewColorShadingParamNoCB(ID_ColorDem, "Demand", new MTColor(1), 20, true, false));

            this.ParamDefinitions = t;

            // Four slots, one per edge of each zone.
            ValueToShow = new double[4];
            ColorForValueToShow = new int[4];
        }

        public override string LongNameWithParams
        {
            get { return string.Format("{0}", CurrentIndFileHeaderREF.Name); }
        }

        public override string ShortNameWithParams
        {
            get { return string.Format("^^{0}", CurrentIndFileHeaderREF.ShortName); }
        }

        /// <summary>
        /// Empty, and neither display name includes parameters.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }

        protected override void SetValues()
        {
        }

        public override void ClearState()
        {
            CurrentState.TotNumCandles = 0;
        }

        protected override void RestoreState()
        {
            CurrentState = SavedState;
        }

        protected override void SaveState()
        {
            SavedState = CurrentState;
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
        {
        }

        public override void DrawCustomOnOverlay(Graphics g, Rectangle R)
        {
            // Cleared first so that a zone not drawn this time cannot be hit through an old
            // rectangle.
            TopZoneRect = Rectangle.Empty;
            BotZoneRect = Rectangle.Empty;

            // Nothing is drawn when either of these two boolean parameters is set, leaving both
            // hit rectangles empty.
            if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;

            // Drawn only when the zone is set (X not 0) and starts left of the axis maximum; it
            // spans from the swing candle to that maximum.
            if (TopZone.X != 0 && TopZone.X < XAxis.Maximum)
            {
                int x1 = XAxis.CalcXPosValue(TopZone.X);
                int x2 = XAxis.CalcXPosValue(XAxis.Maximum);
                int y1 = YAxis.CalcYPosValue(TopZone.Y1);
                int y2 = YAxis.CalcYPosValue(TopZone.Y2);

                // ShouldInvert swaps the supply and demand colors.
                ParVal p = ShouldInvert ? ParamValues[ID_ColorDem] : ParamValues[ID_ColorSupp];
                Color clrbgd = p.ColorValue.GetColor(Parent.ColorSetID);
                // The second parameter value is a percentage turned into alpha: 20 gives 255 × 0.2
                // = 51.
                int clrAlpha = Convert.ToInt32(255 * (p.Values[1].Double / 100));

                using (SolidBrush bkgdBrush = new SolidBrush(Color.FromArgb(clrAlpha, clrbgd.R, clrbgd.G, clrbgd.B)))
                {
                    // Screen y grows downward, so the top is the smaller pixel value and the
                    // height the absolute difference.
                    Rectangle r = new Rectangle(x1, Math.Min(y1, y2), x2 - x1, Math.Abs(y2 - y1));
                    g.FillRectangle(bkgdBrush, r);
                    TopZoneRect = r;
                    // Grown by 4 pixels on each side so a click near a border still counts.
                    TopZoneRect.Inflate(4, 4);
                }

                // Both zone edges get a line, in the selection color when UseColorHighlight is
                // set.
                using (Pen gridColorPen = new Pen(UseColorHighlight ? SettingsSelectedColor : p.ColorValue.GetColor(Parent.ColorSetID)))
                {
                    g.DrawLine(gridColorPen, x1, y1, x2, y1);
                    g.DrawLine(gridColorPen, x1, y2, x2, y2);
                }
            }

            // Same drawing as the supply zone, with the colors swapped.
            if (BotZone.X != 0 && BotZone.X < XAxis.Maximum)
            {
                int x1 = XAxis.CalcXPosValue(BotZone.X);
                int x2 = XAxis.CalcXPosValue(XAxis.Maximum);
                int y1 = YAxis.CalcYPosValue(BotZone.Y1);
                int y2 = YAxis.CalcYPosValue(BotZone.Y2);

                ParVal p = ShouldInvert ? ParamValues[ID_ColorSupp] : ParamValues[ID_ColorDem];
                Color clrbgd = p.ColorValue.GetColor(Parent.ColorSetID);
                int clrAlpha = Convert.ToInt32(255 * (p.Values[1].Double / 100));

                using (SolidBrush bkgdBrush = new SolidBrush(Color.FromArgb(clrAlpha, clrbgd.R, clrbgd.G, clrbgd.B)))
                {
                    Rectangle r = new Rectangle(x1, Math.Min(y1, y2), x2 - x1, Math.Abs(y2 - y1));
                    g.FillRectangle(bkgdBrush, r);
                    BotZoneRect = r;
                    BotZoneRect.Inflate(4, 4);
                }

                using (Pen gridColorPen = new Pen(UseColorHighlight ? SettingsSelectedColor : p.ColorValue.GetColor(Parent.ColorSetID)))
                {
                    g.DrawLine(gridColorPen, x1, y1, x2, y1);
                    g.DrawLine(gridColorPen, x1, y2, x2, y2);
                }
            }
        }

        public override bool Detect(Layer layer, List<Series> series, int x, int y)
        {
            // Only the Band layer is matched; a rectangle left empty because nothing was drawn
            // contains no point.
            if (layer != Layer.Band) return false;

            try
            {
                return TopZoneRect.Contains(x, y) || BotZoneRect.Contains(x, y);
            }
            catch
            {
                return false;
            }
        }

        public override int BarsNeededForAccurateValue()
        {
            // Only Period counts here, plus a fixed 5; Strength does not change it.
            return ParamValues[Ind_SupplyDemandZones.ID_Period].IntValue + 5;
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
        {
            // Checked once per instance; when unauthorized, the method returns here and leaves
            // zones and values as they were.
            if (Authorized == null) Authorized = IsAuthorized(GetType());
            if (!(bool)Authorized) return;

            // A full recalculation starts from a zero count; otherwise the count saved by the last
            // run is restored.
            if (FullRecalc)
                ClearState();
            else
                RestoreState();

            // Nothing is rescanned unless the number of candles changed, so updates to the last
            // candle alone leave the zones as they are.
            if (CurrentState.TotNumCandles == candles.Count) return;

            CurrentState.TotNumCandles = candles.Count;
            SaveState();

            period = ParamValues[Ind_SupplyDemandZones.ID_Period].IntValue;
            pastmult = ParamValues[Ind_SupplyDemandZones.ID_OldMult].IntValue;

            strength = ParamValues[Ind_SupplyDemandZones.ID_Strength].IntValue;
            start = strength;

            UpperStartX = -1;
            LowerStartX = -1;

            // Candidate lows (demand) go in PeaksRes and highs (supply) in PeaksSup; each entry is
            // a distinct candle index from a window of at most period candles, so neither array
            // overflows. lastXR and lastXS index the best entry so far, with -1 meaning none.
            int[] PeaksRes = new int[period];
            int XRcount = 0;
            int[] PeaksSup = new int[period];
            int XScount = 0;
            int lastXR = -1;
            int lastXS = -1;
            // With 500 candles, period 100 and strength 4, sidx = 396 and eidx = 496, so candles
            // 396..495 are scanned and the last 4 left out; with fewer candles both clamp at 0.
            int sidx = Math.Max(0, candles.Count - period - start);
            int eidx = Math.Max(0, candles.Count - start);

            // Calcualte average range
            double sumrange = 0;
            // Average true range over the window: each candle's range is the largest of High − Low
            // and the gaps from the previous close to High and to Low. Candle 0 has no previous
            // close and adds nothing.
            for (int i = sidx; i < eidx; ++i)
            {
                if (i > 0)
                {
                    double range = Math.Max(candles[i].High - candles[i].Low, Math.Abs(candles[i].High - candles[i - 1].Close));
                    range = Math.Max(range, Math.Abs(candles[i].Low - candles[i - 1].Close));
                    sumrange += range;
                }
            }
            // An empty window gives 0 instead of dividing by zero.
            double avrange = eidx == sidx ? 0 : sumrange / (eidx - sidx);
            // An average range of 2 with Past Factor 3 gives 2/100 × 3 × 6/10 = 0.036, later
            // scaled per candidate by age.
            double rangeThresholdMultiplier = (avrange / 100) * pastmult * 6 / 10;     // Lower it a bit

            // Pass 0 looks for swing lows (demand) and pass 1 for swing highs (supply); all
            // tracking variables restart for each pass.
            for (int ix = 0; ix < 2; ++ix)                  // Top/Bottom
            {
                int prevIdx = -1;
                // brcount counts bars since the value last fell and barsup bars since it last
                // rose; starting at 100 keeps both high before the first comparison. A rise sets
                // barsup to 0, a fall sets brcount to 0, and an equal value resets neither.
                int brcount = 100;
                int barsup = 100;
                double tpr = double.MinValue;  // previous SR point
                int lastIdx = -1;

                for (int ctr = sidx; ctr < eidx; ++ctr)                 // Go through all candles in period
                {
                    double p = ix == 0 ? candles[ctr].Low : candles[ctr].High;  // Use that high or low

                    if (tpr == double.MinValue)
                    {
                        brcount++;
                        barsup++;
                    }
                    else if (p > tpr)
                    {
                        brcount++;
                        barsup = 0;
                    }
                    else if (p < tpr)
                    {
                        brcount = 0;
                        barsup++;
                    }

                    tpr = p;

                    // Lows
                    if (ix == 0)
                    {
                        // While the lows are not rising, prevIdx follows the latest bar; the first
                        // rising bar makes that bar a candidate swing low, and lastIdx keeps the
                        // same candidate from being tested twice.
                        if (barsup >= 1)
                            prevIdx = ctr;
                        else if (prevIdx != lastIdx && brcount >= 1 && prevIdx > -1)  // Peaks for standard Supply/Demand
                        {
                            lastIdx = prevIdx;

                            bool FoundPeak;

                            // Strength 1 accepts every candidate. Otherwise the candidate needs
                            // strength candles on both sides; for Strength 4 it fails if any of
                            // the 4 earlier lows is more than avrange/5 below it, or any of the 4
                            // later lows is at or below it.
                            if (strength == 1)
                            {
                                FoundPeak = true;
                            }
                            else if (prevIdx < strength || prevIdx > candles.Count - 1 - strength)
                            {
                                FoundPeak = false;
                            }
                            else
                            {
                                FoundPeak = true;
                                for (int j = 1; j <= strength; ++j)             // Go backwards and forwards
                                {
                                    if (candles[prevIdx - j].Low < candles[prevIdx].Low - (avrange / 5))             // Do most recent first, earlier peaks do not have to conform as tightly
                                    {
                                        FoundPeak = false;
                                        break;
                                    }
                                    if (candles[prevIdx + j].Low <= candles[prevIdx].Low)
                                    {
                                        FoundPeak = false;
                                        break;
                                    }
                                }
                            }

                            if (FoundPeak)
                            {
                                // The first peak found becomes the best. A later one replaces it
                                // when low − weight ≤ best low − best weight, with weight = factor
                                // × (candles.Count − index) / period, so older peaks get more
                                // credit. With factor 0.036, period 100 and 500 candles, a low of
                                // 50.00 at index 480 scores 49.9928 and an older 50.02 at index
                                // 420 scores 49.9912, so the older one stays best; ties go to the
                                // newer peak.
                                if (XRcount == 0)
                                    lastXR = 0;
                                else
                                {
                                    int pctr = candles.Count - prevIdx;
                                    double weight = rangeThresholdMultiplier * pctr / period;

                                    pctr = candles.Count - PeaksRes[lastXR];
                                    double lastweight = rangeThresholdMultiplier * pctr / period;

                                    if (candles[prevIdx].Low - weight <= candles[PeaksRes[lastXR]].Low - lastweight) // Lower is better (allow for later peaks to be deeper if they are +3 older)
                                    {
                                        lastXR = XRcount;
                                    }
                                }

                                // Cleared after a confirmed peak so the following rising bars
                                // cannot reuse it; prevIdx resumes only once the lows stop rising.
                                PeaksRes[XRcount++] = prevIdx;
                                prevIdx = -1;
                            }
                        }
                    }
                    // Highs
                    else if (ix == 1)
                    {
                        // Mirror of the lows: prevIdx follows bars whose high did not fall and the
                        // first falling bar makes the last one a candidate. The strength test
                        // wants earlier highs no more than avrange/5 above and later highs
                        // strictly below, and ranking adds the weight so higher and older peaks
                        // win.
                        if (brcount >= 1)
                            prevIdx = ctr;
                        else if (prevIdx != lastIdx && barsup >= 1 && prevIdx > -1)  // Peaks for standard Supply/Demand
                        {
                            lastIdx = prevIdx;

                            bool FoundPeak;

                            if (strength == 1)
                            {
                                FoundPeak = true;
                            }
                            else if (prevIdx < strength || prevIdx > candles.Count - 1 - strength)
                            {
                                FoundPeak = false;
                            }
                            else
                            {
                                FoundPeak = true;
                                for (int j = 1; j <= strength; ++j)             // Go backwards and forwards
                                {
                                    if (candles[prevIdx - j].High > candles[prevIdx].High + (avrange / 5))             // Do most recent first, earlier peaks do not have to conform as tightly
                                    {
                                        FoundPeak = false;
                                        break;
                                    }
                                    if (candles[prevIdx + j].High >= candles[prevIdx].High)
                                    {
                                        FoundPeak = false;
                                        break;
                                    }
                                }
                            }

                            if (FoundPeak)
                            {
                                if (XScount == 0)
                                    lastXS = 0;
                                else
                                {
                                    int pctr = candles.Count - prevIdx;
                                    double weight = rangeThresholdMultiplier * pctr / period;

                                    pctr = candles.Count - PeaksSup[lastXS];
                                    double lastweight = rangeThresholdMultiplier * pctr / period;

                                    if (candles[prevIdx].High + weight >= candles[PeaksSup[lastXS]].High + lastweight) // Higher is better (allow for later peaks to be higher if they are +3 older)
                                    {
                                        lastXS = XScount;
                                    }
                                }

                                PeaksSup[XScount++] = prevIdx;
                                prevIdx = -1;
                            }
                        }
                    }

                }
            }

            // The supply zone's Y1 is the best high candle's High and Y2 starts at its Close.
            if (lastXS > -1)
            {
                // An interval of 1 places the zone by candle index, any other interval by
                // timestamp.
                long zonex = interval == 1 ? PeaksSup[lastXS] : candles[PeaksSup[lastXS]].Timestamp;
                double zoney = candles[PeaksSup[lastXS]].High;
                double zoney2 = candles[PeaksSup[lastXS]].Close;

                // Y2 is moved down by a third of the close-to-close rise into the peak and a third
                // of the fall after it, keeping the lowest: closes 100, 103, 101 give 102 and
                // about 102.33, so Y2 = 102. The check guards the previous-candle lookup; the next
                // candle always exists because peaks lie before eidx.
                if (PeaksSup[lastXS] > 0)
                {
                    double move = zoney2 - candles[PeaksSup[lastXS] - 1].Close;
                    double y = zoney2, y3 = zoney2;
                    if (move > 0)
                        y = zoney2 - move / 3;

                    if (PeaksSup[lastXS] < candles.Count)
                    {
                        move = zoney2 - candles[PeaksSup[lastXS] + 1].Close;
                        if (move > 0)
                        {
                            y3 = zoney2 - move / 3;
                        }
                    }
                    zoney2 = Math.Min(y3, Math.Min(zoney2, y));
                }
                // When no high is found, TopZone keeps what the previous run stored.
                TopZone = new Zone(zonex, zoney, zoney2);
            }

            // Demand mirror: Y1 is the Low, and Y2 starts at the Close and is raised by a third of
            // the fall into the swing or the rise after it, keeping the highest.
            if (lastXR > -1)
            {
                long zonex = interval == 1 ? PeaksRes[lastXR] : candles[PeaksRes[lastXR]].Timestamp;
                double zoney = candles[PeaksRes[lastXR]].Low;
                double zoney2 = candles[PeaksRes[lastXR]].Close;

                if (PeaksRes[lastXR] > 0)
                {
                    double move = candles[PeaksRes[lastXR] - 1].Close - zoney2;
                    double y = zoney2, y3 = zoney2;
                    if (move > 0)
                        y = zoney2 + move / 3;

                    if (PeaksRes[lastXR] < candles.Count)
                    {
                        move = candles[PeaksRes[lastXR] + 1].Close - zoney2;
                        if (move > 0)
                        {
                            y3 = zoney2 + move / 3;
                        }
                    }
                    zoney2 = Math.Max(y3, Math.Max(zoney2, y));
                }
                BotZone = new Zone(zonex, zoney, zoney2);
            }

            // Max and Min order each pair whichever of Y1 and Y2 is larger, filling the four
            // ValueNames in order.
            ValueToShow[0] = Math.Max(TopZone.Y1, TopZone.Y2);
            ColorForValueToShow[0] = Ind_SupplyDemandZones.ID_ColorSupp;
            ValueToShow[1] = Math.Min(TopZone.Y1, TopZone.Y2);
            ColorForValueToShow[1] = Ind_SupplyDemandZones.ID_ColorSupp;
            ValueToShow[2] = Math.Max(BotZone.Y1, BotZone.Y2);
            ColorForValueToShow[2] = Ind_SupplyDemandZones.ID_ColorDem;
            ValueToShow[3] = Math.Min(BotZone.Y1, BotZone.Y2);
            ColorForValueToShow[3] = Ind_SupplyDemandZones.ID_ColorDem;
        }

        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
        {
            // The zones are flat, so XCoord and AddIndex are not used: every point returns the
            // same four edges.
            Indicator.TraceValue[] tvals = new Indicator.TraceValue[4];
            tvals[0].value = Math.Max(TopZone.Y1, TopZone.Y2);
            tvals[1].value = Math.Min(TopZone.Y1, TopZone.Y2);
            tvals[2].value = Math.Max(BotZone.Y1, BotZone.Y2);
            tvals[3].value = Math.Min(BotZone.Y1, BotZone.Y2);

            return tvals;
        }

        public override void DrawLegendLines(Graphics3D g, Rectangle R)
        {
            // The supply stripe sits near the top of the legend box and the demand stripe near the
            // bottom, each 2 pixels tall and 3 in from its edge.
            g.Pen.Visible = false;

            int yoff = 3;
            ParVal p;
            
            p = ParamValues[ID_ColorSupp];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Top + yoff, R.Right, R.Top + yoff + 2);

            p = ParamValues[ID_ColorDem];
            g.Brush.Color = p.ColorValue.GetColor(Parent.ColorSetID);
            g.Rectangle(R.Left, R.Bottom - yoff -2, R.Right, R.Bottom - yoff);
        }
    }
}
