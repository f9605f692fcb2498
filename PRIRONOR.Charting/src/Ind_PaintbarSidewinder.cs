using Newtonsoft.Json;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;



namespace PRIRONOR.Charting
{
	/// <summary>
	/// Sidewinder paintbar; the computation is selected through the header ID, and this class only
	/// reports values to the tracker.
	/// </summary>
	public class Ind_PaintbarSidewinder : Ind_PaintbarSpecial
	{
		// Always keep all Indicator files and versions the same. The idea is that they can be ported in the future if there is an update.
		// ALSO - dont change the Indicator name to prevent it from getting updated.

		public const string StaticID = "WSIDEWINDER";


		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();
				ifh.ID = "PBG_WSIDEWINDER";
				ifh.Name = "Woodie's Sidewinder";
				ifh.ShortName = "WSWinder";
				ifh.CompiledType = typeof(Ind_PaintbarSidewinder);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "Woodie's Sidewinder";
				ifh.CanBeUsedInPaintbar = true;

				ifh.ValueNames = new List<string> { "Value" };
				ifh.ValueHint = "The value is 0 to 100+. Compare it to Normal (usually 100) or Trend (usually 75).";

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMain; }
		}

		public Ind_PaintbarSidewinder()
		{
			// Must equal the header ID so the base class runs the Sidewinder computation and not
			// another paintbar.
			ParamValues[1].StringValue = "PBG_WSIDEWINDER";

		}

		public override string LongNameWithParams
		{
			get { return "Woodie's Sidewinder"; }
		}

		public override string ShortNameWithParams
		{
			get { return String.Format("WSW"); }
		}

		// Here you can pass AT MOST two values per sample.
		// The "AddIndex" means that if there are overlapping values, you want to pass another value like the high/low, then you can fetch them specially:
		// Pass 1 as AddIndex and you will get the first value next to index 0. Pass 2 as addIndex, and you will get it next to that again.
		// The standard behavior of the data tracker desc window is to only "trace" (put value in the desc window) of the first and default up value.
		// In paintbars mode, all values are traced.
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			TraceValue[] atv = new TraceValue[1];
			if (ThePaintbar == null)
				atv[0].value = 0;
			else
			{
				// Finds the paintbar point under the cursor; a negative result means none was
				// found there.
				int index = ThePaintbar.FindNewFirstPoint(XCoord, true);
				if (index < 0) // null of "other" series
					atv[0].value = 0;
				else
					atv[0].value = ThePaintbar.PaintbarValues[index].paintbarvalue == double.MinValue ? 0 : ThePaintbar.PaintbarValues[index].paintbarvalue;
			}
			return atv;
		}
	}

}
