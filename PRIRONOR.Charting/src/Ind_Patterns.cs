/*
 * Detects candlestick patterns bar by bar, marks each bar where a selected pattern fires, and
 * explains the marks in a hover hint. ClearState first copies the thresholds, colours, shapes and
 * selected pattern list from PassedCandlePatterns and empties the stored state.
 * DoCalcAndPlaceValue then runs per bar, calls a CandlePattern detector for each selected pattern
 * and records the hits in a PatPoint kept in PatPoints in x order. Recalculate writes each point's
 * hit count into the matching paintbar value, and Detect finds the point nearest the mouse and
 * builds an HTML table describing its patterns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using System.Text;
using PRIRONOR.RegWin;
using TSeries = Steema.TeeChart.Styles.Series;
namespace PRIRONOR.Charting
    {
    /// <summary>
    /// Paintbar indicator for candle patterns; it keeps one PatPoint per bar that had at least one
    /// accepted hit, plus per-pattern colour and shape arrays indexed by pattern number.
    /// </summary>
    [Serializable()]
    public class Ind_Patterns : PaintbarBase
        {
        /// <summary>
        /// Per-pattern marker colours for bullish hits, indexed by pattern number; an empty entry
        /// falls back to PassedCandlePatterns.ColorBull.
        /// </summary>
        private MTColor[] ColorsBull;
        /// <summary>
        /// Per-pattern marker colours for bearish hits, indexed by pattern number; an empty entry
        /// falls back to PassedCandlePatterns.ColorBear.
        /// </summary>
        private MTColor[] ColorsBear;
        /// <summary>
        /// Per-pattern bullish marker shapes; PBShape.None falls back to
        /// PassedCandlePatterns.ShapeBull.
        /// </summary>
        private PBShape[] ShapesBull;
        /// <summary>
        /// Per-pattern bearish marker shapes; PBShape.None falls back to
        /// PassedCandlePatterns.ShapeBear.
        /// </summary>
        private PBShape[] ShapesBear;
        /// <summary>
        /// Pattern numbers of the selected patterns, in the same order as
        /// PassedCandlePatterns.Selected and BullBear, so position i in the detector loop refers to
        /// the same pattern in both lists.
        /// </summary>
        private int[] SelectedPatNums;

        /// <summary>
        /// Record of the patterns found on one bar; pats and bullbear are bit sets indexed by
        /// pattern number, and tot counts the set bits in pats.
        /// </summary>
        private struct PatPoint
            {
            /// <summary>
            /// X coordinate of the bar; PatPoints is searched and compared on this value alone.
            /// </summary>
            public double xVal;
            /// <summary>
            /// One bit per known pattern, set when that pattern was found on this bar.
            /// </summary>
            public BitArray pats;
            /// <summary>
            /// Direction bit per pattern: true for bullish, false for bearish; only meaningful
            /// where the matching bit in pats is set.
            /// </summary>
            public BitArray bullbear;
            /// <summary>
            /// Number of distinct patterns on this bar; Detect uses it to decide which table row is
            /// last, and Recalculate copies it into the paintbar value.
            /// </summary>
            public int tot;

            /// <summary>
            /// Both bit sets are sized to the full pattern catalogue so any pattern number can be
            /// set directly.
            /// </summary>
            public PatPoint(double _xval)
                {
                xVal = _xval;
                pats = new BitArray(CandlePatternDefinition.Patterns.Count);
                bullbear = new BitArray(CandlePatternDefinition.Patterns.Count);
                tot = 0;
                }

            /// <summary>
            /// Adding a pattern that is already set leaves tot unchanged but overwrites its
            /// direction, so a repeat hit with the opposite direction keeps the latest one.
            /// </summary>
            public void AddPat(int patnum, bool _bullbear)
                {
                // tot only rises on a false-to-true change, which keeps it equal to the number of
                // set bits in pats.
                if (!pats[patnum]) tot++;
                pats[patnum] = true;
                bullbear[patnum] = _bullbear;
                }

            /// <summary>
            /// Name-based variant; it returns the looked-up number so the caller can tell whether
            /// the name was known.
            /// </summary>
            public int AddPat(string PatName, bool _bullbear)
                {
                int patnum = CandlePatternDefinition.GetPatternNumber(PatName);
                // A negative number from the lookup means the name is unknown, and the point is
                // then left unchanged.
                if (patnum >= 0)
                    {
                    if (!pats[patnum]) tot++;
                    pats[patnum] = true;
                    bullbear[patnum] = _bullbear;
                    }
                return patnum;
                }

            /// <summary>
            /// tot only falls when the bit was actually set, so removing an absent pattern leaves
            /// the count alone.
            /// </summary>
            public void RemovePat(int patnum)
                {
                if (pats[patnum]) tot--;
                pats[patnum] = false;
                bullbear[patnum] = false;
                }

            /// <summary>
            /// Name-based removal; unknown names, giving a negative number, change nothing.
            /// </summary>
            public void RemovePat(string PatName)
                {
                int patnum = CandlePatternDefinition.GetPatternNumber(PatName);
                if (patnum >= 0)
                    {
                    if (pats[patnum]) tot--;
                    pats[patnum] = false;
                    bullbear[patnum] = false;
                    }
                }

            /// <summary>
            /// Resets all pattern bits and the count to zero for the same x coordinate.
            /// </summary>
            public void Clear()
                {
                pats.SetAll(false);
                tot = 0;
                }
            }

        /// <summary>
        /// Orders PatPoints by x coordinate so List.BinarySearch can locate a bar; the search is
        /// only correct while PatPoints stays ascending by xVal.
        /// </summary>
        private class PatPointComparer : IComparer<PatPoint>
            {
            public int Compare(PatPoint left, PatPoint right)
                {
                return left.xVal.CompareTo(right.xVal);
                }
            }


        /// <summary>
        /// Hit records in the order bars were processed; DoCalcAndPlaceValue appends at most one
        /// point per x value and replaces the last point when the same bar is recalculated.
        /// </summary>
        private List<PatPoint> PatPoints = new List<PatPoint>();

        /// <summary>
        /// Builds a new header each time it is read, describing this indicator to its host;
        /// ValueNames is null since the indicator exposes no plotted values, and
        /// CanBeUsedInPaintbar is false.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF
            {
            get
                {
                IndFileHeader ifh = new IndFileHeader();
                ifh.ID = "SYSCandlePatterns";
                ifh.Name = "Candle Patterns";
                ifh.ShortName = "Patt";
                ifh.CompiledType = typeof(Ind_Patterns);
                ifh.Version = new Version(1, 0, 0, 0);
                ifh.MoreInfoURL = "https://docs.chartapp.example/WebHelp/candle_patterns_detection.htm";
                ifh.ValueNames = null;
                ifh.CanBeUsedInPaintbar = false;

                return ifh;
                }
            }
        /// <summary>
        /// Patterns are always shown on the main price chart.
        /// </summary>
        public static IndicatorShowType ShowTypeREF
            {
            get
                {
                return IndicatorShowType.OnMain;
                }
            }

        /// <summary>
        /// Starts with an empty parameter collection and no value or colour to show, since all
        /// settings come from PassedCandlePatterns when ClearState runs.
        /// </summary>
        public Ind_Patterns()
            {
            IndParamCollection _params = new IndParamCollection();
            ParamDefinitions = _params;
            ValueToShow = null;
            ColorForValueToShow = null;
            this._setNumScanResults(1);
            }

        /// <summary>
        /// Detector thresholds, refreshed from PassedCandlePatterns in ClearState and passed
        /// unchanged to the CandlePattern detectors for every bar.
        /// </summary>
        public int TrendLength;
        public int RangeAveragePeriod;
        public int DojiPercent;
        public int LongWickPercent;
        public int SmallWickPercent;
        public int ShortPercent;
        public int NearPercent;

        /// <summary>
        /// long name with params ex. "EMA(100)"
        /// </summary>
        public override string LongNameWithParams
            {
            // The name is fixed because the indicator has no user parameters to append.
            get
                {
                return "Candle Patterns";
                }
            }

        /// <summary>
        /// short name with params ex. "EMA(100)"
        /// </summary>
        public override string ShortNameWithParams
            {
            get
                {
                return "Patt";
                }
            }

        /// <summary>
        /// Empty because no parameters are shown in the indicator's name.
        /// </summary>
        public override string ParamsString(CultureInfo culture = null)
            {
            return "";
            }

        /// <summary>
        /// Colour set applied to every marker colour before it is drawn; taken from the parent in
        /// SetValues.
        /// </summary>
        private string ColorSetID;

        /// <summary>
        /// CurrentOffset is set to -1, and the colour set follows the parent's, or "DEFAULT" when
        /// there is no parent.
        /// </summary>
        protected override void SetValues()
            {
            CurrentOffset = -1;
            ColorSetID = Parent == null ? "DEFAULT" : Parent.ColorSetID;
            }

        /// <summary>
        /// Resets all per-run state and reloads the settings; it must run before
        /// DoCalcAndPlaceValue, because the colour, shape and selected-pattern arrays used there
        /// are only filled here.
        /// </summary>
        public override void ClearState()
            {
            Ranges.Clear();
            SavedRanges.Clear();
            PatPoints.Clear();

            // Thresholds are copied into fields so every bar in one run uses the same values even
            // if the settings object changes afterwards.
            TrendLength = PassedCandlePatterns.TrendLength;
            RangeAveragePeriod = PassedCandlePatterns.RangeAveragePeriod;
            DojiPercent = PassedCandlePatterns.DojiPercent;
            LongWickPercent = PassedCandlePatterns.LongWickPercent;
            SmallWickPercent = PassedCandlePatterns.SmallWickPercent;
            ShortPercent = PassedCandlePatterns.ShortPercent;
            NearPercent = PassedCandlePatterns.NearPercent;

            // Marker placement and maximum size come from the pattern settings rather than from
            // indicator parameters.
            this.PresetPlacement = PassedCandlePatterns.Place;
            this.PresetSize = PassedCandlePatterns.MaxSize;
            Open = null;

            SetUpIndexedProperties();
            
            // ListsToArrays has to run before the four array properties below are read, so that
            // they reflect the current lists.
            PassedCandlePatterns.ListsToArrays();
            
            ColorsBull = PassedCandlePatterns.ColorArrayBull;
            ShapesBull = PassedCandlePatterns.ShapeArrayBull;
            ColorsBear = PassedCandlePatterns.ColorArrayBear;
            ShapesBear = PassedCandlePatterns.ShapeArrayBear;

            // Maps each selected pattern name to its number once, so the per-bar loop avoids
            // string lookups; an unknown name gives a negative number that matches no case in the
            // detector switch.
            SelectedPatNums = new int[PassedCandlePatterns.Selected.Count];
            for (int j = 0; j < PassedCandlePatterns.Selected.Count; j++)
                SelectedPatNums[j] = CandlePatternDefinition.GetPatternNumber(PassedCandlePatterns.Selected[j]);
            }

        /// <summary>
        /// Restores the saved Ranges so a partial recalculation can start again from the state
        /// saved by SaveState.
        /// </summary>
        protected override void RestoreState()
            {
            SavedRanges.CopyTo(Ranges);  //retrieve
            }

        /// <summary>
        /// Keeps a copy of Ranges that RestoreState can bring back before a bar is recalculated.
        /// </summary>
        protected override void SaveState()
            {
            Ranges.CopyTo(SavedRanges); //remeber
            }

        // amount of bars needed to be included for this indicator to provide accurate value on the last bar
        public override int BarsNeededForAccurateValue()
            {
            // No extra history bars are requested for accuracy.
            return 0;
            }

        /// <summary>
        /// Runs the selected detectors on one bar, records accepted hits in PatPoints and sets the
        /// marker for the bar's first hit. Calls that are not on a candle return at once without
        /// touching any state.
        /// </summary>
        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
            {
            // Cleared at the start so a bar without a hit does not keep the previous bar's flag.
            BadValue = false;
            if (onCandle)
                {
                lock (PaintbarValues)     //stop the drawingthread from using this while the main thread is changing it
                    {
                    //if we are here, it's because we recalculating on one bar. When we recalculate on a bar, the subsequent lines remove any old value already on that bar. 
                    //for candle patterns, we don't do this, so if more than one line appear on a bar, we end up with problems, so we use the code below to clean things up
                    if (!FullRecalc && PaintbarValues.Count > 0)
                        {
                        int TheIndex = PaintbarValues.Count - 1;
                        if (PaintbarValues[TheIndex].XPos == xCoord)
                            {
                            PaintbarValues.RemoveAt(TheIndex);
                            }
                        }
                    }
                // Stores the bar's body size; for example Open 10.2 and Close 9.8 add 0.4. The
                // list is the one saved and restored by SaveState and RestoreState.
                Ranges.Add(Math.Abs( candle.Close - candle.Open));
                }
            else return;

            // The bar's context goes into inherited fields before any detector runs or
            // SetColorAndShape is called.
            CurrentXCoord = xCoord;
            CurrentInterval = interval;
            CurrentCandle = candle;
            IsFullRecalc = FullRecalc;

            //see if there is a point to remove
            if (PatPoints.Count > 0) {
                // When the same bar is recalculated, its old point is dropped so the hits are
                // rebuilt from scratch instead of being merged with stale ones.
                if (PatPoints[PatPoints.Count-1].xVal == xCoord) {
                    PatPoints.RemoveAt(PatPoints.Count-1);
                }
            }

            // Called once per bar before the detector loop, with the same offset 0 that every
            // detector below receives.
            CandlePattern.PreCache(0);

            // Position i indexes SelectedPatNums and PassedCandlePatterns.BullBear together, so
            // both must describe the same selected pattern.
            for (int i = 0; i < PassedCandlePatterns.Count; i++)
                {
                int PatNum = SelectedPatNums[i]; 
                CandlePatternDefinition.PatternIndex pat = (CandlePatternDefinition.PatternIndex)PatNum;
                // Detectors report in one of two ways: a bool in haveresult for single-direction
                // patterns, or an int in bullbearresult of 1 for bullish, -1 for bearish and 0 for
                // no hit.
                bool haveresult = false;
                int bullbearresult = 0;

                // Dispatches on the pattern number; a number with no case leaves both results at
                // their defaults, so no hit is recorded. The literal arguments in some calls are
                // fixed values that do not follow the settings, and argument order differs between
                // detectors, so check each signature when editing a call.
                switch (pat)
                    {
                    case CandlePatternDefinition.PatternIndex.AbandonedBaby:
                        bullbearresult = CandlePattern.AbandonedBaby(0, RangeAveragePeriod, DojiPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.AboveTheStomach:
                        haveresult = CandlePattern.AboveTheStomach(0, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.AdvanceBlock:
                        haveresult = CandlePattern.AdvanceBlock(0, RangeAveragePeriod, 20, LongWickPercent, TrendLength);   
                        break;
                    case CandlePatternDefinition.PatternIndex.BelowTheStomach:
                        haveresult = CandlePattern.BelowTheStomach(0, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.BeltHold:
                        bullbearresult = CandlePattern.BeltHold(0, RangeAveragePeriod, SmallWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.Breakaway:
                        bullbearresult = CandlePattern.Breakaway(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ClosingMarubozu:
                        haveresult = CandlePattern.ClosingMarubozu(0, RangeAveragePeriod, SmallWickPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.CollapsingDojiStar:
                        haveresult = CandlePattern.CollapsingDojiStar(0, RangeAveragePeriod, DojiPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.ConcealingBabySwallow:
                        haveresult = CandlePattern.ConcealingBabySwallow(0, RangeAveragePeriod, SmallWickPercent, LongWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.DarkCloudCover:
                        haveresult = CandlePattern.DarkCloudCover(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Deliberation:
                        haveresult = CandlePattern.Deliberation(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.DescendingHawk:
                        haveresult = CandlePattern.DescendingHawk(0, RangeAveragePeriod, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.Doji:
                        haveresult = CandlePattern.Doji(0, RangeAveragePeriod, DojiPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.DownsideGapThreeMethods:
                        haveresult = CandlePattern.DownsideGapThreeMethods(0, RangeAveragePeriod, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.DownsideTasukiGap:
                        haveresult = CandlePattern.DownsideTasukiGap(0, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.DragonflyDoji:
                        // Here TrendLength comes before DojiPercent, unlike the Doji and star
                        // detectors above.
                        bullbearresult = CandlePattern.DragonflyDoji(0, RangeAveragePeriod, TrendLength, DojiPercent, 80);
                        break;
                    case CandlePatternDefinition.PatternIndex.Engulfing:
                        bullbearresult = CandlePattern.Engulfing(0, RangeAveragePeriod, TrendLength, DojiPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.EveningDojiStar:
                        haveresult = CandlePattern.EveningDojiStar(0, RangeAveragePeriod, DojiPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.EveningStar:
                        haveresult = CandlePattern.EveningStar(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.FallingThreeMethods:
                        haveresult = CandlePattern.FallingThreeMethods(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.FallingWindow:
                        haveresult = CandlePattern.FallingWindow(0, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.FourPriceDoji:
                        haveresult = CandlePattern.FourPriceDoji(0, RangeAveragePeriod, DojiPercent);    
                        break;
                    case CandlePatternDefinition.PatternIndex.GravestoneDoji:
                        bullbearresult = CandlePattern.GravestoneDoji(0, RangeAveragePeriod, TrendLength, DojiPercent, 80);
                        break;
                    case CandlePatternDefinition.PatternIndex.Hammer:
                        haveresult = CandlePattern.Hammer(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, LongWickPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.HangingMan:
                        haveresult = CandlePattern.HangingMan(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, LongWickPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Harami:
                        bullbearresult = CandlePattern.Harami(0, RangeAveragePeriod, TrendLength, ShortPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.HaramiCross:
                        bullbearresult = CandlePattern.HaramiCross(0, RangeAveragePeriod, TrendLength, ShortPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.HighPriceGappingPlay:
                        haveresult = CandlePattern.HighPriceGappingPlay(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.HighWave:
                        haveresult = CandlePattern.HighWave(0, RangeAveragePeriod, ShortPercent, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.HomingPigeon:
                        haveresult = CandlePattern.HomingPigeon(0, RangeAveragePeriod, TrendLength, ShortPercent);      
                        break;
                    case CandlePatternDefinition.PatternIndex.IdenticalThreeCrows:
                        haveresult = CandlePattern.IdenticalThreeCrows(0, RangeAveragePeriod, NearPercent, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.InNeck:
                        haveresult = CandlePattern.InNeck(0, RangeAveragePeriod, TrendLength, 5);
                        break;
                    case CandlePatternDefinition.PatternIndex.InsideBar:
                        bullbearresult = CandlePattern.InsideBar(0, TrendLength);       
                        break;
                    case CandlePatternDefinition.PatternIndex.InvertedHammer:
                        haveresult = CandlePattern.InvertedHammer(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, LongWickPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Kicking:
                        bullbearresult = CandlePattern.Kicking(0, RangeAveragePeriod, SmallWickPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.LadderBottom:
                        haveresult = CandlePattern.LadderBottom(0, RangeAveragePeriod, ShortPercent, 50, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.LadderTop:
                        haveresult = CandlePattern.LadderTop(0, RangeAveragePeriod, ShortPercent, 50, TrendLength);        
                        break;

                    case CandlePatternDefinition.PatternIndex.LastEngulfingBottom:
                        haveresult = CandlePattern.LastEngulfingBottom(0, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Hikkake:
                            // Takes only the bar offset, so none of the threshold settings affect
                            // it.
                            bullbearresult = CandlePattern.Hikkake(0);
                        break;
                    case CandlePatternDefinition.PatternIndex.LastEngulfingTop:
                        haveresult = CandlePattern.LastEngulfingTop(0, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.LongLeggedDoji:
                        bullbearresult = CandlePattern.LongLeggedDoji(0, RangeAveragePeriod, DojiPercent, 50, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.LowPriceGappingPlay:
                        haveresult = CandlePattern.LowPriceGappingPlay(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Marubozu:
                        haveresult = CandlePattern.Marubozu(0, RangeAveragePeriod, SmallWickPercent);    
                        break;
                    case CandlePatternDefinition.PatternIndex.MatchingHigh:
                        haveresult = CandlePattern.MatchingHigh(0, RangeAveragePeriod, SmallWickPercent, TrendLength, 5);    
                        break;
                    case CandlePatternDefinition.PatternIndex.MatchingLow:
                        haveresult = CandlePattern.MatchingLow(0, RangeAveragePeriod, SmallWickPercent, TrendLength, 5);        
                        break;
                    case CandlePatternDefinition.PatternIndex.MatHold:
                        haveresult = CandlePattern.MatHold(0, RangeAveragePeriod, ShortPercent, TrendLength);            
                        break;
                    case CandlePatternDefinition.PatternIndex.MeetingLines:
                        bullbearresult = CandlePattern.MeetingLines(0, RangeAveragePeriod, NearPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.MorningDojiStar:
                        haveresult = CandlePattern.MorningDojiStar(0, RangeAveragePeriod, DojiPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.MorningStar:
                        haveresult = CandlePattern.MorningStar(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.NorthernDoji:
                        haveresult = CandlePattern.NorthernDoji(0, RangeAveragePeriod, DojiPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.OnNeck:
                        haveresult = CandlePattern.OnNeck(0, RangeAveragePeriod, NearPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.PiercingLine:
                        haveresult = CandlePattern.PiercingLine(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.RickshawMan:
                        bullbearresult = CandlePattern.RickshawMan(0, RangeAveragePeriod, DojiPercent, 50, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.RisingThreeMethods:
                        haveresult = CandlePattern.RisingThreeMethods(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.RisingWindow:
                        haveresult = CandlePattern.RisingWindow(0, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.SeparatingLines:
                        bullbearresult = CandlePattern.SeparatingLines(0, RangeAveragePeriod, 5, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.ShootingStar:
                        haveresult = CandlePattern.ShootingStar(0, RangeAveragePeriod, ShortPercent, 5, LongWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.SideBySideWhiteLines:
                        bullbearresult = CandlePattern.SideBySideWhiteLines(0, RangeAveragePeriod, NearPercent, 5, TrendLength); ;
                        break;
                    case CandlePatternDefinition.PatternIndex.SouthernDoji:
                        haveresult = CandlePattern.SouthernDoji(0, RangeAveragePeriod, DojiPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.SpinningTop:
                        bullbearresult = CandlePattern.SpinningTop(0, RangeAveragePeriod, ShortPercent, 50, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.StickSandwich:
                        haveresult = CandlePattern.StickSandwich(0, RangeAveragePeriod, NearPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.StrongLine:
                        haveresult = CandlePattern.StrongLine(0, RangeAveragePeriod);     
                        break;
                    case CandlePatternDefinition.PatternIndex.TakuriLine:
                        haveresult = CandlePattern.TakuriLine(0, RangeAveragePeriod, ShortPercent, SmallWickPercent, LongWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.TasukiLine:
                        bullbearresult = CandlePattern.TasukiLine(0, RangeAveragePeriod, TrendLength);  
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeBlackCrows:
                        haveresult = CandlePattern.ThreeBlackCrows(0, RangeAveragePeriod, TrendLength);    
                        break;

                    // The fractal detectors take only the bar offset and ignore every threshold
                    // setting.
                    case CandlePatternDefinition.PatternIndex.FractalMaximum:
                        haveresult = CandlePattern.FractalMaximum(0);
                        break;
                    case CandlePatternDefinition.PatternIndex.FractalMinimum:
                        haveresult = CandlePattern.FractalMinimum(0);
                        break;


                    case CandlePatternDefinition.PatternIndex.ThreeInsideDown:
                        haveresult = CandlePattern.ThreeInsideDown(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeInsideUp:
                        haveresult = CandlePattern.ThreeInsideUp(0, RangeAveragePeriod, ShortPercent, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeLineStrike:
                        bullbearresult = CandlePattern.ThreeLineStrike(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeOutsideDown:
                        haveresult = CandlePattern.ThreeOutsideDown(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeOutsideUp:
                        haveresult = CandlePattern.ThreeOutsideUp(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeStarsInTheSouth:
                        haveresult = CandlePattern.ThreeStarsInTheSouth(0, RangeAveragePeriod, ShortPercent, 5, LongWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.ThreeWhiteSoldiers:
                        haveresult = CandlePattern.ThreeWhiteSoldiers(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.Thrusting:
                        haveresult = CandlePattern.Thrusting(0, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.TriStar:
                        bullbearresult = CandlePattern.TriStar(0, RangeAveragePeriod, DojiPercent, TrendLength);  
                        break;
                    case CandlePatternDefinition.PatternIndex.TweezerBottom:
                        haveresult = CandlePattern.TweezerBottom(0, RangeAveragePeriod, TrendLength, NearPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.TweezerTop:
                        haveresult = CandlePattern.TweezerTop(0, RangeAveragePeriod, TrendLength, NearPercent);
                        break;
                    case CandlePatternDefinition.PatternIndex.TwoBlackGapping:
                        haveresult = CandlePattern.TwoBlackGapping(0, TrendLength);        
                        break;
                    case CandlePatternDefinition.PatternIndex.TwoCrows:
                        haveresult = CandlePattern.TwoCrows(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.UniqueThreeRiverBottom:
                        haveresult = CandlePattern.UniqueThreeRiverBottom(0, RangeAveragePeriod, ShortPercent, 5, LongWickPercent, TrendLength);
                        break;
                    case CandlePatternDefinition.PatternIndex.UpsideGapThreeMethods:
                        haveresult = CandlePattern.UpsideGapThreeMethods(0, RangeAveragePeriod, TrendLength);    
                        break;
                    case CandlePatternDefinition.PatternIndex.UpsideGapTwoCrows:
                        haveresult = CandlePattern.UpsideGapTwoCrows(0, RangeAveragePeriod, TrendLength);            
                        break;
                    case CandlePatternDefinition.PatternIndex.UpsideTasukiGap:
                        haveresult = CandlePattern.UpsideTasukiGap(0, TrendLength);        
                        break;
                    }

                // A boolean hit is always accepted, while a directional hit is first filtered by
                // the user's bull or bear choice for this pattern.
                if (haveresult || bullbearresult != 0)
                    {
                    bool cpresult = false;
                    if (haveresult)
                        cpresult = true;
                    else
                        {
                        // A setting of "Bear" disables bullish hits and "Bull" disables bearish
                        // ones; any other value allows both. For example, with "Bull" a result of
                        // -1 gives hasbear false and the hit is dropped.
                        bool hasbull = (PassedCandlePatterns.BullBear[i] != "Bear");
                        bool hasbear = (PassedCandlePatterns.BullBear[i] != "Bull");
                        cpresult =  ((bullbearresult == 1 && hasbull) || (bullbearresult == -1 && hasbear));
                        }
                    if (cpresult)
                        {
                        // A new point is appended only when this bar has none yet, so several
                        // patterns on one bar share a single point.
                        if (PatPoints.Count == 0 || PatPoints[PatPoints.Count - 1].xVal != xCoord) PatPoints.Add(new PatPoint(xCoord));
                        // PatPoint is a struct, so this is a copy; the bit sets are shared by
                        // reference but tot lives only in the copy.
                        var info = PatPoints[PatPoints.Count-1];
                        // Boolean hits are stored with the bullish bit set; the marker colour
                        // decision below does not use this bit, it reads the pattern's Bearish
                        // attribute.
                        if (haveresult)
                            {
                            info.AddPat(PatNum, true);
                            }
                        else
                            {
                            info.AddPat(PatNum, bullbearresult == 1);
                            }
                        // Writing the copy back is what keeps the updated tot; without it the
                        // count in the list would stay stale.
                        PatPoints[PatPoints.Count-1] = info;
 
                        BadValue = false;
                        Transpare = 255;
                        // Only the first accepted pattern on a bar sets the marker colour and
                        // shape; later hits on the same bar change the count but not the look.
                        if (PatPoints[PatPoints.Count - 1].tot == 1)
                            {
                            MTColor c;
                            PBShape shape;
                            // The direction comes from the detector's sign when there is one;
                            // otherwise a pattern marked Bearish in its definition uses the bear
                            // colours and all others use the bull colours.
                            bool bulldefault = true;
                            if (bullbearresult != 0)
                                bulldefault = (bullbearresult == 1);
                            else
                                {
                                CandlePatternDefinition pd = CandlePatternDefinition.Patterns[PatNum];
                                if (pd.Attrib.Bearish) bulldefault = false;
                                }
                            if (bulldefault)
                                {
                                // A per-pattern colour or shape is used when set; an empty colour
                                // or PBShape.None falls back to the shared bull defaults.
                                c = ColorsBull[PatNum].IsEmpty ? PassedCandlePatterns.ColorBull : ColorsBull[PatNum];
                                shape = ShapesBull[PatNum] == PBShape.None ? PassedCandlePatterns.ShapeBull : ShapesBull[PatNum];
                                }
                            else
                                {
                                // Same fallback as the bull branch, using the shared bear
                                // defaults.
                                c = ColorsBear[PatNum].IsEmpty ? PassedCandlePatterns.ColorBear : ColorsBear[PatNum];
                                shape = ShapesBear[PatNum] == PBShape.None ? PassedCandlePatterns.ShapeBear : ShapesBear[PatNum];
                                }

                            // The colour is bound to the indicator's colour set before being
                            // handed to the base class for drawing.
                            c.SetColorSetID(ColorSetID);
                            SetColorAndShape(c, shape);
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Builds the hover hint for the line layer when the mouse is inside a marker rectangle and
        /// returns true; any other layer, or a miss, returns false.
        /// </summary>
        public override bool Detect(Indicator.Layer layer, List<TSeries> series, int x, int y)
            {
            if (layer == Indicator.Layer.Line)
                {

                // Cleared first so a miss leaves no stale hint text.
                HintToShow = "";
                foreach (Rectangle r in DetectRects) //only works for one rectangle at the moment
                    {
                    if (r.Contains(x, y))
                        {
                        // The rectangle's horizontal centre is converted to an axis value to find
                        // the bar the marker belongs to.
                        int center = r.Left + r.Width / 2;
                        double CheckXVal = XAxis.CalcPosPoint(center);
                        // Uses the same x-only ordering as PatPointComparer, so PatPoints must be
                        // sorted by xVal for the search to be valid.
                        int b = PatPoints.BinarySearch(new PatPoint(CheckXVal), Comparer<PatPoint>.Create((left, right) => left.xVal.CompareTo(right.xVal)));
                        // With no exact match the nearest point is chosen among the insertion
                        // position and its two neighbours.
                        if (b < 0)
                            {
                            b = ~b;
                            if (b >= PatPoints.Count) b = PatPoints.Count - 1;
                            // Missing neighbours get double.MaxValue so they can never win. For
                            // points at 10, 20 and 30 with a check value of 27: the insertion
                            // index is 2, d1 = 7, d2 = 3 and d3 = MaxValue, so b drops to 1, rises
                            // to 2 because 3 < 7, and point 30 is chosen.
                            double d1 = b - 1 < 0 ? double.MaxValue : Math.Abs(CheckXVal - PatPoints[b - 1].xVal);
                            double d2 = Math.Abs(CheckXVal - PatPoints[b].xVal);
                            double d3 = b + 1 >= PatPoints.Count ? double.MaxValue : Math.Abs(CheckXVal - PatPoints[b + 1].xVal);
                            // b is lowered first and then raised once for each closer candidate.
                            // With a check value of 24 on the same points, d1 = 4 and d2 = 6, so b
                            // stays at 1 and point 20 wins.
                            b--;
                            if (d2 < d1) b++;
                            if (d3 < d2) b++;
                            }
                        StringBuilder text = new StringBuilder();
                        PatPoint pp = PatPoints[b];
                        // Images and pattern numbers are rebuilt in row order, and the table
                        // refers to the images by their position.
                        HintImages.Clear();
                        HintCandlePatterns.Clear();
                        HintRect = r;
                        int count = 0;
                        text.Append("<table style=\"padding: 0px;\">");
                        // Rows follow pattern-number order over every set bit in this bar's point.
                        for (int i = 0; i < pp.pats.Count; i++)
                            {
                            if (pp.pats[i])
                                {
                                HintCandlePatterns.Add(i);
                                CandlePatternDefinition t = CandlePatternDefinition.Patterns[i];
                                // Every row except the last gets a bottom border; the last is
                                // found by comparing the running count with tot.
                                if (count + 1 < pp.tot)
                                    text.Append("<tr style=\"border-bottom: 1px solid #555;\">");
                                else
                                    text.Append("<tr>");
                                text.Append("<td style=\"vertical-align: top;\">");
                                // The image source is keyed by the row counter, so the nth image
                                // added to HintImages must belong to the nth row.
                                text.Append(string.Format("<img src='res://pat{0}' width=64 height=64></td>", count));
                                count++;
                                text.Append("<td  style=\"vertical-align: middle;\">" + "<b>").Append(t.Name);
                                // Only patterns defined as both bullish and bearish show a
                                // direction label and a direction-specific image. The else further
                                // down pairs with this outer if, because the inner if already has
                                // its own else.
                                if (CandlePatternDefinition.Patterns[i].Attrib.Bullish && CandlePatternDefinition.Patterns[i].Attrib.Bearish)
                                    if (pp.bullbear[i])
                                        {
                                        text.Append(" (bull)");
                                        // When brightening is on, black in the pattern picture is
                                        // turned to white before the image is added.
                                        if (MTRibbonForm.ShouldBrightenImage)
                                            {
                                            Image bitmap = t.picbull.ChangeColor(Color.Black, Color.White);
                                            HintImages.Add(bitmap);
                                            }
                                        else
                                            {
                                            HintImages.Add(t.picbull);
                                            }
                                        }
                                        else
                                        {
                                        text.Append(" (bear)");
                                        if (MTRibbonForm.ShouldBrightenImage)
                                            {
                                            Image bitmap = t.picbear.ChangeColor(Color.Black, Color.White);
                                            HintImages.Add(bitmap);
                                            }
                                        else
                                            {
                                            HintImages.Add(t.picbear);
                                            }
                                        }
                                else
                                    {
                                    if (MTRibbonForm.ShouldBrightenImage)
                                        {
                                        Image bitmap = t.pic.ChangeColor(Color.Black, Color.White);
                                        HintImages.Add(bitmap);
                                        }
                                    else
                                        {
                                        HintImages.Add(t.pic);
                                        }
                                    }

                                // Text after the first " - " in the description is shown; a
                                // separator at position 0, or none at all, leaves the whole
                                // description.
                                string s = t.Description;
                                int pos = s.IndexOf(" - ");
                                if (pos > 0) s = s.Substring(pos + 3);
                                text.Append("</b> ").Append(s).Append("</td></tr>");
                                }
                            }

                        text.Append("</table>");

                        HintToShow = text.ToString();
                        // Only the first rectangle that contains the point produces a hint.
                        return true;
                        }
                    }
                }
            return false;
            }

        /// <summary>
        /// Drawing is skipped when either of these two boolean parameters is on; the method returns
        /// false in both cases.
        /// </summary>
        public override bool DrawCustomAfterSeries(Graphics3D g, List<TSeries> series, Rectangle CRect, bool AlignOnTime)
            {
            if (ParamValues[100001].BooleanValue ||
                ParamValues[100006].BooleanValue) return false;

            base.DrawCustomAfterSeries(g, series, CRect, AlignOnTime);

            return false;
            }

        /// <summary>
        /// Nothing is drawn before the series.
        /// </summary>
        public override void DrawCustomBeforeSeries(Graphics3D g, List<TSeries> series, Rectangle CRect, bool AlignOnTime)
            {
            }

        /// <summary>
        /// The indicator supplies no trace values.
        /// </summary>
        public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
            {
            return null;
            }

        /// <summary>
        /// Returns the index of the first point whose x is at or after xMin, clamped to the last
        /// index. For points at 10, 20 and 30, xMin 15 gives 1 and xMin 35 gives 2.
        /// </summary>
        int FindNewFirstPoint(double xMin)
            {
            PatPoint pp = new PatPoint(xMin);
            int b = PatPoints.BinarySearch(pp, new PatPointComparer());

            if (b < 0)
                {
                b = ~b;
                }
            // The clamp keeps the result a valid index whenever the list is not empty.
            if (b >= PatPoints.Count) b = PatPoints.Count - 1;

            return b;
            }

        /// <summary>
        /// Runs the base recalculation, then copies each point's pattern count into the paintbar
        /// value at the same position, relying on one paintbar value per point.
        /// </summary>
        public override void Recalculate(List<ChartCandle> candles, long interval, List<TSeries> series, bool FullRecalc)
            {
            // Count before recalculating, used to limit the update to recent and new points.
            int start = PatPoints.Count;

            BaseRecalculate(candles, interval, series, FullRecalc);

            //fill in the tots on the last 5 points
            for (int i = Math.Max(0, start - 5); i < PatPoints.Count; i++)
                {
                // PaintbarValue is copied, changed and written back, so the new count only sticks
                // because of the assignment below.
                PaintbarValue pv = PaintbarValues[i];
                pv.SetPlus(Convert.ToInt16(PatPoints[i].tot));
                PaintbarValues[i] = pv;
                }

            // After a full recalculation, SetXClipPoint is set to 1.
            if (FullRecalc) SetXClipPoint = 1;
            }

        }
    }
