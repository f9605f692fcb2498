using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;



namespace PRIRONOR.Charting
{
	/// <summary>
	/// Chop Zone paintbar; the values are computed by the paintbar base class and this class only
	/// exposes them for tracking.
	/// </summary>
	public class Ind_PaintbarChopzone : Ind_PaintbarSpecial
	{
		// Always keep all Indicator files and versions the same. The idea is that they can be ported in the future if there is an update.
		// ALSO - dont change the Indicator name to prevent it from getting updated.

		public const string StaticID = "WCHOPZONE";

		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader ifh = new IndFileHeader();
				ifh.ID = "PBG_WCHOPZONE";
				ifh.Name = "Woodie's Chop Zone";
				ifh.ShortName = "WCZone";
				ifh.CompiledType = typeof(Ind_PaintbarChopzone);
				ifh.Version = new Version(1, 0, 0, 0);
				ifh.Description = "Woodie's Chop Zone";
				ifh.CanBeUsedInPaintbar = true;

				ifh.ValueNames = new List<string> { "Value" };
				ifh.ValueHint = "The value is an integer from -4 to +4.";

				return ifh;
			}
		}

		public static IndicatorShowType ShowTypeREF
		{
			get { return IndicatorShowType.OnMain; }
		}

		public Ind_PaintbarChopzone()
		{
			// Parameter 1 chooses which paintbar computation the base class runs, so it must match
			// the header ID.
			ParamValues[1].StringValue = "PBG_WCHOPZONE";

		}

		public override string LongNameWithParams
		{
			get { return "Woodie's Chop Zone"; }
		}

		public override string ShortNameWithParams
		{
			get { return String.Format("WCZ"); }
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
				int index = ThePaintbar.FindNewFirstPoint(XCoord, true);
				// A negative index means no paintbar point was found at this x, so 0 is shown.
				if (index < 0) // null of "other" series
					atv[0].value = 0;
				else
					atv[0].value = ThePaintbar.PaintbarValues[index].paintbarvalue == double.MinValue ? 0 : ThePaintbar.PaintbarValues[index].paintbarvalue;
			}
			return atv;
		}
	}
}
