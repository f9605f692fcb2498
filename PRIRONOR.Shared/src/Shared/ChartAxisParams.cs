using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms.Design;

namespace PRIRONOR.Shared {
	/// <summary>
	/// Override for a charts axis 
	/// </summary>
	[Serializable()]
	public class ChartAxisParams {
		/// <summary>
		/// Define what to do with a charts axes
		/// </summary>
		public enum AxisTypeEnum {
			None = 0,
			/// <summary>
			/// Dynamic (based on current viewport)
			/// </summary>
			Dynamic,
			/// <summary>
			/// Dynamic with padding
			/// </summary>
			DynamicPadded,
			/// <summary>
			/// Hard Min/Max
			/// </summary>
			Absolute,
			/// <summary>
			/// Moving window based on most recent price
			/// </summary>
			Window,
			// Kinds the program's files name that no member above covers.
			Entire = 5,
			MaxDist = 6,
			InverseScroll = 7,
			// Other spellings used by the program's files (aliases, after the members so those keep their names).
			AbsRange = Absolute,
			Manual = Absolute,
			MinDistPct = DynamicPadded,
			SlidingWindow = Window,
			// Any drag on an Auto axis turns it into Dynamic (ChartWindow.27).
			Auto = 8,
		};

		/// <summary>
		/// The padding can computed with an absolute value (ie. 7.50) or with a 
		/// percentage of the viewport price, (ie 5%, which looks at viewport price (low and high) and adds 5% above high, and 5% below low)
		/// </summary>
		public enum PaddingTypeEnum {
			/// <summary>
			/// Padding is based off an actual value
			/// </summary>
			Absolute = 0,
			/// <summary>
			/// Padding is calculated with a % (ie 5%)
			/// </summary>
			Percent,
			// Other spellings used by the program's files (aliases, after the members so those keep their names).
			Points = Absolute,
		};

		public enum CompareShow {
			/// <summary>
			/// How much does the price move from initial
			/// </summary>
			Percent,
			/// <summary>
			/// Actually price
			/// </summary>
			Price,
			/// <summary>
			/// Percentage AND Actual price
			/// </summary>
			PriceAndPercent,
			// Other spellings used by the program's files (aliases, after the members so those keep their names).
			None = Price,
			Normal = Percent,
			Both = PriceAndPercent,
		}


		private AxisTypeEnum _axisType = AxisTypeEnum.Dynamic;
		private bool _centered = false;
		private double PrevWindowSize = 0.0;

		public bool Logarithmic;

		/// <summary>
		/// Initial state always comes from Clear, so the defaults live in one place.
		/// </summary>
		public ChartAxisParams() => Clear();

		[DefaultValue(false)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public bool ShowEntireDay { get; set; }

		/// <summary>
		/// Define what to do with the axis
		/// </summary>
		[DefaultValue(AxisTypeEnum.Dynamic)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public AxisTypeEnum AxisType { get { return _axisType; } set { _axisType = value; } }

		/// <summary>
		/// Keep the axis centered around the current value
		/// </summary>
		[DefaultValue(false)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public bool Centered { get { return _centered; } set { _centered = value; } }

		/// <summary>
		/// Amount of seconds of whitespace on the right side of the main chart
		/// </summary>
		[DefaultValue(0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public long XTimePadding { get; set; }

		/// <summary>
		/// Amount of bars of whitespace on the right side of the main chart
		/// </summary>
		[DefaultValue(0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public long XBarPadding { get; set; }

		/// <summary>
		/// Amount of padding to do when computing the axis (used when type is Window or DynamicPadded)
		/// </summary>
		[DefaultValue(PaddingTypeEnum.Absolute)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public PaddingTypeEnum PaddingType { get; set; }
		[DefaultValue(0.0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public double Padding { get; set; }

		[DefaultValue(0.0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public double AbsFrom { get; set; }
		[DefaultValue(0.0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public double AbsTo { get; set; }

		/// <summary>
		/// Window size in how to calculate
		/// </summary>
		[DefaultValue(0.0)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public double WindowSize { get; set; }

		/// <summary>
		/// Window size as a % or value
		/// </summary>
		[DefaultValue(false)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public bool WindowSizePercent { get; set; }

		// They are just for storing the state of the AppState so it doesn't have to be recalculated
		//
		public double NowAbsFrom { get; set; }
		public double NowAbsTo { get; set; }
		public double NowWindowSize { get; set; }

		/// <summary>
		/// Show a diff (as $ or %) when comparing two quotes
		/// </summary>
		[DefaultValue(CompareShow.Percent)]  // DefaultValue allows us to know if this value is the default or has been set by the user
		public CompareShow CompareScale { get; set; }

		/// <summary>
		/// Field-by-field copy. PrevWindowSize is not carried, so a copy re-centres on its first
		/// Window adjust.
		/// </summary>
		public ChartAxisParams Copy()
		{
			ChartAxisParams CA = new ChartAxisParams();
			CA.XTimePadding = XTimePadding;
			CA.XBarPadding = XBarPadding;
			CA.AxisType = AxisType;
			CA.PaddingType = PaddingType;
			CA.Centered = Centered;
			CA.Padding = Padding;
			CA.AbsFrom = AbsFrom;
			CA.AbsTo = AbsTo;
			CA.WindowSize = WindowSize;
			CA.WindowSizePercent = WindowSizePercent;
			CA.NowAbsFrom = NowAbsFrom;
			CA.NowAbsTo = NowAbsTo;
			CA.NowWindowSize = NowWindowSize;
			CA.CompareScale = CompareScale;
			CA.ShowEntireDay = ShowEntireDay;
			CA.Logarithmic = Logarithmic;
			return CA;
		}

		/// <summary>
		/// Returns a descriptive string of this object and it's settings
		/// </summary>
		/// <returns></returns>
		public string ToString(AxisTypeEnum axisType = AxisTypeEnum.None)
		{
			// None means "use this object's own AxisType".
			if (axisType == AxisTypeEnum.None)
				axisType = AxisType;

			// Stupid check for bad padding
			//
			if (Math.Abs(Padding) > 1e15)
				Padding = 0;

			switch (axisType)
			{
				case AxisTypeEnum.Dynamic:
					return "Dynamic";
				case AxisTypeEnum.DynamicPadded:
					if (Padding == 0 )
						return "Dynamic (w/Padding)";
					else
						return string.Format("Dynamic (pad {0}{1})", Padding.NiceFormat(BasedOn: double.MaxValue, culture: System.Globalization.CultureInfo.CurrentCulture), PaddingType == PaddingTypeEnum.Absolute ? "" : "%");
				case AxisTypeEnum.Absolute:
					if (AbsFrom == 0 && AbsTo == 0)
						return "Absolute";
					else
						return string.Format("Absolute ({0} to {1})", AbsFrom.NiceFormat(BasedOn: double.MaxValue, culture: System.Globalization.CultureInfo.CurrentCulture), AbsTo.NiceFormat(BasedOn: double.MaxValue, culture: System.Globalization.CultureInfo.CurrentCulture));
				case AxisTypeEnum.Window:
					if (WindowSize == 0)
						return "Sliding Window";
					else
						if (WindowSizePercent)
							return string.Format("Sliding Window ({0}%)", WindowSize.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture));
						else
							return string.Format("Sliding Window ({0})", WindowSize.NiceFormat(culture: System.Globalization.CultureInfo.CurrentCulture, BasedOn: double.MaxValue));
			}
			return "";
		}

		/// <summary>
		/// Rescales ymin/ymax in place for the current AxisType. RightmostValue is the newest
		/// price. OrigYMin/OrigYMax are the window's preset range, which Window mode compares
		/// against. NaN WindowSize first becomes the incoming span, in absolute units.
		/// </summary>
		public void Adjust(double RightmostValue, ref	double ymin, ref double ymax, double OrigYMin, double OrigYMax, bool logarithmic)
		{
			if (double.IsNaN(WindowSize))
			{
				WindowSize = ymax - ymin;
				WindowSizePercent = false;
			}

			// Stupid check for bad padding
			//
			if (Math.Abs(Padding) > 1e15)
				Padding = 0;

			// Saved so that centring can restore the original minimum if it would push the axis to
			// zero or below.
			double KeepymMin = ymin;

			switch (AxisType)
			{
				case AxisTypeEnum.Dynamic:
					if (Centered && !Logarithmic)
					{
						// Centring widens the shorter side to match the longer one. Example: range
						// 90..120 with last 100 gives distances 20 and 10, so ymin becomes 80.
						double DistToMax = ymax - RightmostValue;
						double DistToMin = RightmostValue - ymin;

						if (DistToMax > DistToMin)
							ymin = RightmostValue - DistToMax;
						else
							ymax = RightmostValue + DistToMin;

						// Keeps a non-positive floor off the axis, which matters for price charts.
						if (ymin <= 0)
							ymin = KeepymMin;
					}
					break;
				case AxisTypeEnum.DynamicPadded:

					// Stupid check for bad padding
					//
					if (Math.Abs(Padding) > 1e15)
						Padding = 0;

					if (PaddingType == PaddingTypeEnum.Absolute)
					{
						ymin = ymin - Padding;
						ymax = ymax + Padding;
					}
					else
					{
						// Linear padding grows the height by Padding percent about the middle.
						// Example: 100..110 at 10% gives a height of 11, so the axis becomes
						// 99.5..110.5.
						if (!logarithmic || ymax < ymin * 2 )
						{
							double NewHeight = (ymax - ymin) * (100.0 + Padding) / 100.0;
							ymin = (ymin + ymax - NewHeight) / 2;
							ymax = ymin + NewHeight;
						}
						else				
						{							// Simple logarithmic padding if there's wide-range on data (less than 2-to-1 isn't adjusted)
							// Used only for log axes spanning 2:1 or more. Each end is scaled
							// instead. Example: 50..200 at 10% becomes 45..220.
							ymax = ymax * (100.0 + Padding) / 100.0;
							ymin = ymin * (100.0 - Padding) / 100.0;
						}
					}

					// Centring runs after padding, so it works on the padded range.
					if (Centered && !Logarithmic)
					{
						double DistToMax = ymax - RightmostValue;
						double DistToMin = RightmostValue - ymin;

						if (DistToMax > DistToMin)
							ymin = RightmostValue - DistToMax;
						else
							ymax = RightmostValue + DistToMin;
					}
					break;
				case AxisTypeEnum.Absolute:
					ymin = AbsFrom;
					ymax = AbsTo;
					break;
				case AxisTypeEnum.Window:

					// Calc where we are on ths preset scale
					//
					double ScaleNow = RightmostValue - OrigYMin;

					// PrevWindowSize starts at 0, so the first call with a nonzero size always
					// re-centres.
					if (PrevWindowSize != WindowSize)                 // If window size was just changed, adjust the screen to fit the new window size
					{
						if (WindowSizePercent)
						{
							// Percent window: the price sits near the middle and the span is
							// WindowSize% of ymax. Example: price 100 with 10% gives 105 and 94.5.
							ymax = RightmostValue * (1 + (WindowSize / 2.0 / 100.0));
							ymin = ymax * (1 - (WindowSize / 100.0));                           // Solve for the exact min so that the window size is correct
						}
						else
						{
							// Example: price 100 with size 10 gives 95..105.
							ymax = RightmostValue + (WindowSize / 2.0);
							ymin = ymax - WindowSize;
						}
					}
					else
					{

						// Thresholds are thirds of the preset range. Example: with preset 90..120,
						// the window shifts up above 110 and down below 100. Between those it
						// stays put.
						if (ScaleNow > ((OrigYMax - OrigYMin) * 2.0 / 3.0))  // new point get close to top, shift up
						{
							if (WindowSizePercent)
							{
								ymax = RightmostValue * (1 + (WindowSize / 3.0 / 100.0));  // The /3 causes new data to only be 1/3 up from bottom
								ymin = ymax * (1 - (WindowSize / 100.0));                           // Solve for the exact min so that the window size is correct
							}
							else
							{
								ymax = RightmostValue + (WindowSize / 2.0);
								ymin = ymax - WindowSize;
							}
						}
						else if (ScaleNow < ((OrigYMax - OrigYMin) / 3.0))   // new point get close to bottom, shift dowm
						{
							if (WindowSizePercent)
							{
								ymax = RightmostValue * (1 + (WindowSize * 2 / 3.0 / 100.0));  // The *2/3 causes new data to be 2/3 up from bottom
								ymin = ymax * (1 - (WindowSize / 100.0));                           // Solve for the exact min so that the window size is correct
							}
							else
							{
								// Example: price 100 with size 10 gives ymax 106.67 and ymin
								// 96.67, putting the price one third up from the bottom.
								ymax = RightmostValue + (WindowSize * 2 / 3.0);
								ymin = ymax - WindowSize;
							}
						}
						else                               // new data is kinda of in the middle, re-set scale back to preset scale
						{
							ymax = OrigYMax;
							ymin = OrigYMin;
						}
					}

					// Stored so the next call can tell whether the size was changed.
					PrevWindowSize = WindowSize;
					break;
			}
		}

		/// <summary>
		/// Compares the persisted settings. Reference checks here use object equality, so they
		/// don't re-enter the overloaded operator.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (this == obj) return true;
			if (this.GetType() != obj.GetType()) return false;

			if (AxisType != ((ChartAxisParams)obj).AxisType) return false;
			if (PaddingType != ((ChartAxisParams)obj).PaddingType) return false;
			if (Padding != ((ChartAxisParams)obj).Padding) return false;
			if (AbsFrom != ((ChartAxisParams)obj).AbsFrom) return false;
			if (AbsTo != ((ChartAxisParams)obj).AbsTo) return false;
			if (WindowSize != ((ChartAxisParams)obj).WindowSize) return false;
			if (WindowSizePercent != ((ChartAxisParams)obj).WindowSizePercent) return false;

			if (NowAbsFrom != ((ChartAxisParams)obj).NowAbsFrom) return false;
			if (NowAbsTo != ((ChartAxisParams)obj).NowAbsTo) return false;
			if (NowWindowSize != ((ChartAxisParams)obj).NowWindowSize) return false;

			if (CompareScale != ((ChartAxisParams)obj).CompareScale) return false;

			if (ShowEntireDay != ((ChartAxisParams)obj).ShowEntireDay) return false;

			return true;
		}

		/// <summary>
		/// Combines fields with the 17/23 multiply-add scheme. Overflow wraps silently because
		/// arithmetic is unchecked by default.
		/// </summary>
		public override int GetHashCode()
		{
			int hashcode = 17;
			hashcode = (hashcode * 23) + AxisType.GetHashCode();
			hashcode = (hashcode * 23) + PaddingType.GetHashCode();
			hashcode = (hashcode * 23) + Padding.GetHashCode();
			hashcode = (hashcode * 23) + AbsFrom.GetHashCode();
			hashcode = (hashcode * 23) + AbsTo.GetHashCode();
			hashcode = (hashcode * 23) + WindowSize.GetHashCode();
			hashcode = (hashcode * 23) + WindowSizePercent.GetHashCode();
			hashcode = (hashcode * 23) + NowAbsTo.GetHashCode();
			hashcode = (hashcode * 23) + NowWindowSize.GetHashCode();

			hashcode = (hashcode * 23) + CompareScale.GetHashCode();

			hashcode = (hashcode * 23) + ShowEntireDay.GetHashCode();

			return hashcode;
		}

		/// <summary>
		/// Null-aware: two nulls are equal, and a null against an instance is not.
		/// </summary>
		public static bool operator ==(ChartAxisParams S1, ChartAxisParams S2)
		{
			if (S1 is null)
				return S2 is null;

			return S1.Equals(S2);
		}

		public static bool operator !=(ChartAxisParams S1, ChartAxisParams S2)
		{
			return !(S1 == S2);
		}

		/// <summary>
		/// Restores the defaults that the DefaultValue attributes declare.
		/// </summary>
		public void Clear()
		{
			AbsFrom = 0;
			AbsTo = 0;
			WindowSize = 0;
			WindowSizePercent = false;
			AxisType = AxisTypeEnum.Dynamic;
			PaddingType = PaddingTypeEnum.Absolute;
			Centered = false;
			CompareScale = CompareShow.Percent;
			XTimePadding = 0;
			XBarPadding = 0;
			Padding = 0;
			ShowEntireDay = false;
		}

		/// <summary>
		/// Resets values tied to the old symbol's price level. Percent-based settings carry over
		/// because they scale with any price.
		/// </summary>
		public void ClearBetweenSymbols()
		{
			AbsFrom = 0;
			AbsTo = 0;
			if (!WindowSizePercent)
				WindowSize = 0;

			// Clear out params that are bound to the previous symbol's price
			//
			if (!(AxisType == AxisTypeEnum.Dynamic || 
				(AxisType == AxisTypeEnum.DynamicPadded && PaddingType == PaddingTypeEnum.Percent) || 
				(AxisType == AxisTypeEnum.Window && WindowSizePercent)))
			{
				AxisType = AxisTypeEnum.Dynamic;
				PaddingType = PaddingTypeEnum.Absolute;
				Padding = 0;
			}
		}

	}
}
