using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    /// <summary>The parameter IDs of a drawing's settings in Ind_AnnotationParams (and in saved drawing defaults).</summary>
    public enum KnownID
    {
        /// <summary>Line colour, width and style.</summary>
        Color = 100200,
        /// <summary>Fill colour, opacity and whether it is filled.</summary>
        Fill = 100201,
        TextColor = 100202,
        Text = 1,
        ExtendLeft = 2,
        ExtendRight = 3,
        ShowInBackground = 4,
        /// <summary>The price of a horizontal line.</summary>
        Price = 5,
    }

    /// <summary>
    /// A drawing's settings (colours, line, fill, text, extension, price) put as indicator parameters, so
    /// that they are edited in the indicator editor and saved as defaults per drawing type like any
    /// indicator's. It calculates nothing.
    /// </summary>
    public class Ind_AnnotationParams : Indicator
    {
        public DrawType DrawingType { get; private set; }

        public Ind_AnnotationParams(DrawType drawingType) : base()
        {
            DrawingType = drawingType;
            IndParamCollection pc = new IndParamCollection();
            pc.Add(IndParamDef.NewColorStyleThicknessParam((int)KnownID.Color, "Line", new MTColor(Color.White), 1, DashStyle.Solid));
            pc.Add(IndParamDef.NewColorShadingParam((int)KnownID.Fill, "Fill", new MTColor(Color.Gray), 40, false));
            pc.Add(IndParamDef.NewColorParam((int)KnownID.TextColor, "Text Color", new MTColor(Color.White)));
            pc.Add(IndParamDef.NewStringParam((int)KnownID.Text, "Text", ""));
            pc.Add(IndParamDef.NewCheckBoxParam((int)KnownID.ExtendLeft, "Extend Left", 0));
            pc.Add(IndParamDef.NewCheckBoxParam((int)KnownID.ExtendRight, "Extend Right", 0));
            pc.Add(IndParamDef.NewCheckBoxParam((int)KnownID.ShowInBackground, "Behind Candles", 0));
            pc.Add(IndParamDef.NewFloatParam((int)KnownID.Price, "Price", double.MinValue, double.MaxValue, 0));
            ParamDefinitions = pc;
        }

        public override string Name
        {
            get { return DrawingType.ToString(); }
        }

        public override string LongNameWithParams
        {
            get { return DrawingType.ToString(); }
        }

        public override string ShortNameWithParams
        {
            get { return DrawingType.ToString(); }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return "";
        }

        public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool fullRecalc)
        {
            // a drawing's settings have no values to calculate
        }

        protected override void SetValues()
        {
        }

        protected override void SaveState()
        {
        }

        protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle lastVal, double interval, bool onCandle, bool FullRecalc)
        {
        }

        public override void ClearState()
        {
        }

        protected override void RestoreState()
        {
        }
    }
}
