/*
 * Declares the Price Alerts chart indicator for the main chart: its header, its user parameters
 * and its names. The constructor builds the parameter collection from the ID constants and combo
 * item lists below. The price, cross and trail alert choices default to showing both directions,
 * and the display defaults to a line across. The calculation, state and legend overrides have
 * empty bodies and the value arrays start empty, so this class supplies settings and naming but
 * computes no series values itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using PRIRONOR.Util;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using static PRIRONOR.Charting.IndParamDef;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting {
    [Serializable]
	public partial class Ind_PriceAlerts : Indicator {

		/// <summary>
		/// Parameter IDs passed to the New...Param helpers; they are not in display order (trail is
		/// 8, spacer 9, note 10), so keep each value distinct when adding one.
		/// </summary>
		public const int ID_WhichPrice = 1;
		public const int ID_WhichCross = 2;
		public const int ID_WhichTrail = 8;

		public const int ID_DisplayMethod = 3;
        public const int ID_ShowValue = 4;
        public const int ID_ShowType = 5;
        public const int ID_ShowActivation = 6;
		public const int ID_TakeAlertColor = 7;
		public const int ID_ShowNote = 10;
		public const int ID_Spacer = 9;

		/// <summary>
		/// These match the item values of the "Display as" combo: 0 line across, 1 stub on right, 2
		/// stub on left.
		/// </summary>
		public const int Method_Line = 0;
		public const int Method_StubRight = 1;
		public const int Method_StubLeft = 2;

		/// <summary>
		/// ID of the combined color, dash style and thickness parameter, which defaults to an empty
		/// color, a solid dash and thickness 0.
		/// </summary>
		public const int ID_ColorLine = 100200;

        /// <summary>
        /// Has no fields, so saving or restoring state copies nothing.
        /// </summary>
        struct State
        {
        }

        private State SavedState;
        private State CurrentState;

        private HighLow TheSeries;
        private FastLine CenterSeries;

        /// <summary>
        /// Builds a new header on every read; LongNameWithParams takes its Name from here.
        /// </summary>
        public static IndFileHeader CurrentIndFileHeaderREF {
			get {
				IndFileHeader IndFileHeader = new IndFileHeader();
				IndFileHeader.ID = "PriceAlerts";
				IndFileHeader.Name = "Price Alerts";
				IndFileHeader.ShortName = "Alerts";
				IndFileHeader.CompiledType = typeof (Ind_PriceAlerts);
				IndFileHeader.Version = new Version (1, 0, 0, 2);
				IndFileHeader.Description = "Price Alerts - visual display of Price Alerts that are set in the Alert System (see Alert Editor)";
				IndFileHeader.CanBeUsedInPaintbar = false;
				return IndFileHeader;
			}
		}
		/// <summary>
		/// Limits the indicator to the main chart pane.
		/// </summary>
		public static IndicatorShowType ShowTypeREF {
			get { return IndicatorShowType.OnlyOnMain; }
		}

		public Ind_PriceAlerts () {
			IndParamCollection IndParams = new IndParamCollection ();

			// Item values run from 0 (none) through each single direction to 3 (both); the default
			// of 3 used below selects both.
			IndComboItem[] WhichPrice = new IndComboItem[] { new IndComboItem (0, "None"), new IndComboItem (1, "Price Above"), new IndComboItem (2, "Price Below"), new IndComboItem (3, "Both Above and Below") };
			IndComboItem[] WhichCross = new IndComboItem[] { new IndComboItem (0, "None"), new IndComboItem (1, "Cross Up"), new IndComboItem (2, "Cross Down"), new IndComboItem (3, "Cross Up or Down") };
			IndComboItem[] WhichTrail = new IndComboItem[] { new IndComboItem (0, "None"), new IndComboItem (1, "Buy"), new IndComboItem (2, "Sell"), new IndComboItem (3, "Both Buy and Sell") };
			IndComboItem[] DisplayMethod = new IndComboItem[] { new IndComboItem (0, "Line Across"), new IndComboItem (1, "Stub on Right"), new IndComboItem (2, "Stub on Left") };

			IndParams.Add (NewComboBoxParam (ID_WhichPrice, "Show Price Alerts", 3, WhichPrice));
			IndParams.Add (NewCheckBoxParam (ID_ShowValue, "Show Price", 1));
			IndParams.Add (NewComboBoxParam (ID_WhichCross, "Show Cross Alerts", 3, WhichCross));
			IndParams.Add (NewCheckBoxParam (ID_ShowType, "Show Type", 1));
			IndParams.Add (NewComboBoxParam (ID_WhichTrail, "Show Trail Alerts", 3, WhichTrail));
			IndParams.Add (NewCheckBoxParam (ID_ShowActivation, "Show Triggered", 0));

			IndParams.Add(NewComboBoxParam(ID_DisplayMethod, "Display as", 0, DisplayMethod));
			IndParams.Add(NewMiscParam(ID_Spacer, 0));
			IndParams.Add(NewCheckBoxParam(ID_TakeAlertColor, "Take Line Color From Alert Notify", 0));
			IndParams.Add(NewCheckBoxParam(ID_ShowNote, "Show Note on Line", 0));

			IndParams.Add(NewColorStyleThicknessParam (ID_ColorLine, "Color", (MTColor)Color.Empty, 0, DashStyle.Solid, false));

			IndParams [100003].HideParam = true;

			ParamDefinitions = IndParams;

			// Empty arrays leave the chart no current values to display for this indicator.
			ValueToShow = new double[] { };
			ColorForValueToShow = new int[] { };
        }

		public override string LongNameWithParams {
			get {
				return string.Format ("{0}", CurrentIndFileHeaderREF.Name);
			}
		}
		public override string ShortNameWithParams {
			get {
				// A fixed short name, the same whatever the parameter settings.
				return "^^Alerts";
            }
		}
		/// <summary>
		/// Empty, since no parameter is worked into the name.
		/// </summary>
		public override string ParamsString (System.Globalization.CultureInfo culture = null) {
			return "";
		}

		protected override void SetValues() {
		}

		public override void ClearState() {
		}

		protected override void RestoreState() {
		}

		protected override void SaveState() {
		}

		/// <summary>
		/// A fixed 10, whatever the parameter settings.
		/// </summary>
		public override int BarsNeededForAccurateValue() {
			return 10;
		}

		protected override void DoCalcAndPlaceValue (double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
		}
		public override void DrawLegendLines (Graphics3D g, Rectangle R) {
		}

		/// <summary>
		/// Empty body, so recalculation adds nothing to the series passed in.
		/// </summary>
		public override void Recalculate (List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
        }
	}
}
