/*
 * Holds one set of candle pattern settings: which patterns are selected with their bull/bear
 * choice, the numeric detection thresholds, and per-pattern bull and bear colors and shapes.
 * Per-pattern appearance is saved in parallel lists keyed by pattern name, holding only patterns
 * that differ from unset. ListsToArrays expands these lists into arrays indexed by pattern number
 * in CandlePatternDefinition.Patterns, and ArraysToLists packs the arrays back. ListsToArrays
 * therefore has to run after the lists are loaded and before the arrays are read, and
 * ArraysToLists after the arrays are edited, or the change never reaches the saved lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRIRONOR.Shared;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Util;
using PRIRONOR.Threaded;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Selected and BullBear are parallel lists: BullBear[i] is the bull/bear choice for
    /// Selected[i], and SameAs, RestrictNumPatterns and Clear handle both lists by the same index.
    /// </summary>
    [Serializable]
    public class CandlePatternSelection
    {
        // store selected candle pattens as a list of strings
        public List<string> Selected=new List<string>();
        //also store the bull/bear selection
        public List<string> BullBear=new List<string>();

        // just legacy data from when colors and shapes were one to one for whole set of Candle Patterns
        public MTColor ColorBull;
        public MTColor ColorBear;
        /// <summary>
        /// Each DefaultValue matches the field's initializer, so serializers that honor
        /// DefaultValueAttribute treat an untouched setting as its default.
        /// </summary>
        [DefaultValue(PaintbarBase.PBShape.Star)]
        public PaintbarBase.PBShape ShapeBull=PaintbarBase.PBShape.Star;
        [DefaultValue(PaintbarBase.PBShape.Star)]
        public PaintbarBase.PBShape ShapeBear=PaintbarBase.PBShape.Star;

        [DefaultValue(10)]
        public int MaxSize=10;
        [DefaultValue(PaintbarBase.PBPlacement.AboveCandle)]
        public PaintbarBase.PBPlacement Place=PaintbarBase.PBPlacement.AboveCandle;
        [DefaultValue(2)]
        public int TrendLength=2;
        [DefaultValue(10)]
        public int RangeAveragePeriod=10;
        [DefaultValue(10)]
        public int DojiPercent=10;
        [DefaultValue(75)]
        public int LongWickPercent=75;
        [DefaultValue(5)]
        public int SmallWickPercent=5;
        [DefaultValue(30)]
        public int ShortPercent = 30;
        [DefaultValue(5)]
        public int NearPercent = 5;

        // The following lists replace the above List<string>s.
        public List<string> PatNames = new List<string>();
        /// <summary>
        /// Together with PatNames these lists are parallel: entry i of each describes the pattern
        /// named PatNames[i].
        /// </summary>
        public List<MTColor> PatColorsBull = new List<MTColor>();
        public List<MTColor> PatColorsBear = new List<MTColor>();
        public List<PaintbarBase.PBShape> PatShapesBull = new List<PaintbarBase.PBShape>();
        public List<PaintbarBase.PBShape> PatShapesBear = new List<PaintbarBase.PBShape>();

        /// <summary>
        /// Static, so it is one value shared by every instance and is not part of any instance's
        /// own data.
        /// </summary>
        public static CandlePatternSelection Clipboard;

        // These arrays are not saved, but are created from the lists above
        // First index is the pattern number.
        [NonSerialized]
        public MTColor[] ColorArrayBull;
        [NonSerialized]
        public PaintbarBase.PBShape[] ShapeArrayBull;
        [NonSerialized]
        public MTColor[] ColorArrayBear;
        [NonSerialized]
        public PaintbarBase.PBShape[] ShapeArrayBear;

        //clone
        public CandlePatternSelection Copy()
            {
            // Makes a copy by turning this object into a serialized string and reading it back, so
            // the result is a separate object built from that text.
            string PatSel = Serializer.Serialize(this, false, false);
            var newPatSel = Serializer.Deserialize<CandlePatternSelection>(PatSel, false);
            return newPatSel;
            }

        // constructor
        public CandlePatternSelection()
        {
        ColorBull=new MTColor();
        ColorBear=new MTColor();
        }
        public bool Hidden;
        // test for equal definitions
        public bool SameAs(CandlePatternSelection sel)
            {
            // Compares the selected patterns in order, their bull/bear choices and the seven
            // detection settings. Colors, shapes, MaxSize, Place and Hidden are not compared.
            // BullBear is read at every index of Selected, so both instances need BullBear at
            // least as long as Selected.
            if(Selected.Count!=sel.Selected.Count) return false;
            for(int i= 0; i<Selected.Count; i++)
                {
                if(Selected[i]!=sel.Selected[i]) return false;
                if(BullBear[i]!=sel.BullBear[i]) return false;
                }
            if(TrendLength!=sel.TrendLength) return false;
            if (RangeAveragePeriod!=sel.RangeAveragePeriod) return false;
            if (DojiPercent!=sel.DojiPercent) return false;
            if (LongWickPercent!=sel.LongWickPercent) return false;
            if (SmallWickPercent!=sel.SmallWickPercent) return false;
            if(ShortPercent!=sel.ShortPercent) return false;
            if(NearPercent!=sel.NearPercent) return false;
            return true;
            }
        public void RestrictNumPatterns(int num)
            {
            if(Selected!=null)
                if(Selected.Count>num)
                    {
                    // Keeps the first num entries. E.g. num 3 with 5 selected removes 2 starting
                    // at index 3, and BullBear is cut to num by its own count. A count already at
                    // or under num is left alone.
                    Selected.RemoveRange(num, Selected.Count-num);
                    BullBear.RemoveRange(num, BullBear.Count-num);
                    }
            }
        // Convert the lists to arrays.

        public void ListsToArrays()
            {
            // This is to solve a problem that was found where in some instances PatColorsBull was null and Names was not.
            if (PatColorsBear.Count == 0 || PatColorsBull.Count == 0)
                {
                // When either color list is empty, names and colors are dropped, so the loop below
                // sets nothing and every pattern keeps the unset values. The shape lists are not
                // cleared here.
                PatNames.Clear();
                PatColorsBear.Clear();
                PatColorsBull.Clear();
                }
            // The arrays are sized to the current pattern catalogue, not to the saved lists, so a
            // number from GetPatternNumber indexes them directly.
            ColorArrayBull = new MTColor[CandlePatternDefinition.Patterns.Count];
            ShapeArrayBull = new PaintbarBase.PBShape[CandlePatternDefinition.Patterns.Count];
            ColorArrayBear = new MTColor[CandlePatternDefinition.Patterns.Count];
            ShapeArrayBear = new PaintbarBase.PBShape[CandlePatternDefinition.Patterns.Count];
            // First initialize
            for (int p = 0; p < ColorArrayBull.Length; p++)
                {
                ColorArrayBull[p] = new MTColor();
                ShapeArrayBull[p] = PaintbarBase.PBShape.Default;
                ColorArrayBear[p] = new MTColor();
                ShapeArrayBear[p] = PaintbarBase.PBShape.Default;
                }

            // Then for each color, even the empty ones, Set it in the Pattern array.
            for (int i = 0; i < PatNames.Count; i++)
                {
                // A name that appears twice in PatNames is applied twice and the later entry wins.
                // Reading the color and shape lists at i needs each of them to be at least as long
                // as PatNames.
                int num = CandlePatternDefinition.GetPatternNumber(PatNames[i]);
                if (num < 0)
                    continue; // We could get here if running with a candlepattern.dll file that doesn't contain patterns with these numbers.
                ColorArrayBull[num] = PatColorsBull[i];
                ShapeArrayBull[num] = PatShapesBull[i];
                // None is stored as Default, so after loading, only Default marks an unset shape.
                if (ShapeArrayBull[num] == PaintbarBase.PBShape.None) ShapeArrayBull[num] = PaintbarBase.PBShape.Default;
                ColorArrayBear[num] = PatColorsBear[i];
                ShapeArrayBear[num] = PatShapesBear[i];
                if (ShapeArrayBear[num] == PaintbarBase.PBShape.None) ShapeArrayBear[num] = PaintbarBase.PBShape.Default;
                }
            }

        /// <summary>
        /// Rebuilds all five lists and writes a pattern only when one of its four settings is set:
        /// a non-empty color, or a shape other than Default or None. E.g. a pattern with only its
        /// bear shape changed is written along with its empty bull color and Default bull shape.
        /// Names come from Patterns[i], so the arrays must have been built for the same catalogue.
        /// </summary>
        public void ArraysToLists()
            {
            PatNames=new List<string>();
            PatColorsBear=new List<MTColor>();
            PatShapesBear=new List<PaintbarBase.PBShape>();
            PatColorsBull=new List<MTColor>();
            PatShapesBull = new List<PaintbarBase.PBShape>();
            for (int i = 0; i < ColorArrayBull.Length; i++)
                {
                if ((!ColorArrayBull[i].IsEmpty) || ShapeArrayBull[i] != PaintbarBase.PBShape.Default && ShapeArrayBull[i] != PaintbarBase.PBShape.None || !ColorArrayBear[i].IsEmpty || ShapeArrayBear[i] != PaintbarBase.PBShape.Default && ShapeArrayBear[i] != PaintbarBase.PBShape.None)
                    {
                    PatNames.Add(CandlePatternDefinition.Patterns[i].Name);
                    PatColorsBull.Add(ColorArrayBull[i]);
                    PatShapesBull.Add(ShapeArrayBull[i]);
                    PatColorsBear.Add(ColorArrayBear[i]);
                    PatShapesBear.Add(ShapeArrayBear[i]);
                    }
                }
            }
        /// <summary>
        /// Left out of XML and JSON because its value comes from Selected.
        /// </summary>
        [XmlIgnore][JsonIgnore]
        public int Count{get{return(Selected.Count);} }

        /// <summary>
        /// Empties only the selection, and colors, shapes and numeric settings stay.
        /// </summary>
        public void Clear()
            {
            Selected.Clear();
            BullBear.Clear();
            }
        }
}
