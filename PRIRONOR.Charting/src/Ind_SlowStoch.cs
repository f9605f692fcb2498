/*
 * Slow Stochastic built on the full stochastic base. It selects the Slow calculation through
 * StochType, relabels one inherited parameter as D%, and fixes KSlowPeriod at 3 after the base
 * reads its parameters. Only parameters 1 and 3 appear in its names.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using PRIRONOR.Shared;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting
{
    [Serializable]
    public class Ind_SlowStoch : Ind_FullStoch
    {
        public static IndFileHeader CurrentIndFileHeaderREF
        {
            get
            {
                IndFileHeader result = new IndFileHeader();
                result.ID = "SLOWST";
                result.Name = "Slow Stochastic";
                result.ShortName = "SlowSt";
                result.CompiledType = typeof(Ind_SlowStoch);
                result.Version = new Version(1, 0, 0, 0);
                result.Description = "Slow Stochastic - the smoothed version of the Fast Stochastic.";
                result.ValueNames = new List<string>(new string[] { "Signal", "Line" });
                return result;
            }
        }

        public static IndicatorShowType ShowTypeREF
        {
            get
            {
                return IndicatorShowType.OnMainLowerThird;
            }
        }

        public Ind_SlowStoch() : base()
        {
            // Relies on the base constructor having already filled ParamDefinitions before entry 3
            // is relabelled.
            ParamDefinitions[3].Label = "D%"; 
        }

        protected override StochTypeEnum StochType
        {
            get
            {
                return StochTypeEnum.Slow;
            }
        }

        public override string LongNameWithParams
        {
            get
            {
                return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
            }
        }

        public override string ShortNameWithParams
        {
            get
            {
                return string.Format("SlowStoch({0})", ParamsStringWithColors());
            }
        }

        public override string ParamsString(CultureInfo culture = null)
        {
            return string.Format("{0},{1}", ParamValues[1].IntValue.ToString(), ParamValues[3].IntValue.ToString());
        }

        // colors for traces
        public string ParamsStringWithColors(CultureInfo culture = null)
        {
            // Each value gets a ^1 or ^2 prefix and the string ends with ^0, so 14 and 3 give
            // ^114,^23^0.
            return string.Format("^1{0},^2{1}^0", ParamValues[1].IntValue.ToString(), ParamValues[3].IntValue.ToString());
        }

        protected override void SetValues()
        {
            base.SetValues();

            // Assigned after base.SetValues, so it replaces whatever value the base read.
            KSlowPeriod = 3;    // can't be changed for Fast or Slow
        }
    }
}
