/*
 * Turns the full stochastic into its fast form: after the base class reads its settings, the %K
 * slowing period is forced to 1, and the fourth parameter definition is relabelled D%. Display
 * names and parameter strings are built only from parameter slots 1 and 3.
 */
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_FastStoch : Ind_FullStoch
    {
        public new static IndFileHeader CurrentIndFileHeaderREF { get {
                IndFileHeader h = new IndFileHeader();
                h.ID = "FASTST"; h.Name = "Fast Stochastic"; h.ShortName = "FastSt"; h.CompiledType = typeof(Ind_FastStoch);
                h.Version = new Version(1, 0, 0, 0);
                h.Description = "Fast Stochastic - the raw stochastic line (%K) is calculated as the position of current price " +
                    "in the range of highest high and lowest low for the time period for %K. It is then exponentially smoothed to produce " +
                    "the %D line.";
                h.ValueNames = new List<string>() { "Signal", "Line" }; return (h); } }

        public new static IndicatorShowType ShowTypeREF { get { return (IndicatorShowType.OnMainLowerThird); } }

        public Ind_FastStoch() : base()
        {
            ParamDefinitions[3].Label = "D%";  // Slow is actually D%
        }

        protected override StochTypeEnum StochType { get { return (StochTypeEnum.Fast); } }

        public override string LongNameWithParams { get { return (string.Format("{1}({0})", this.ParamsString(), CurrentIndFileHeaderREF.Name)); } }
        public override string ShortNameWithParams { get { return (string.Format("FastStoch({0})", ParamsStringWithColors())); } }
        public override string ParamsString(CultureInfo culture = null)
        {
            // Uses slots 1 and 3 as integers, so a period of 14 with a D% of 3 gives "14,3"; the
            // culture argument is not consulted.
            return (string.Format("{0},{1}", this.ParamValues[1].IntValue.ToString(), this.ParamValues[3].IntValue.ToString()));
        }

        public string ParamsStringWithColors(CultureInfo culture = null)
        {
            // Same two values as ParamsString, the first preceded by ^1, the second by ^2 and the
            // whole closed with ^0, so 14 and 3 give "^114,^23^0".
            return (string.Format("^1{0},^2{1}^0", this.ParamValues[1].IntValue.ToString(),
                this.ParamValues[3].IntValue.ToString()));
        }

        protected override void SetValues()
        {
            base.SetValues();

            // Must follow base.SetValues so that this value replaces whatever the base derived
            // from the parameters.
            KSlowPeriod = 1;  // Fast.
        }
    }
}
