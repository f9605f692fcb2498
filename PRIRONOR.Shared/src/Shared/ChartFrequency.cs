/*
 * Describes a chart bar frequency as a number, a kind such as time, ticks, volume, range, box size
 * or days through years, and a percent flag. The string constructor parses user text such as "5m"
 * or "1h 30m" into those parts and reports failure through IsInvalid and Err instead of throwing.
 * ToString turns them back into display text. Equality, hashing and Copy all rest on the same
 * three parts: Value, FreqType and IsPercent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
	[Serializable]
	public class ChartFrequency
	{
		// All the info about the frequency data is kept in Freq
		//
		// Type:  V = value, MTFrqType = (time, range, volume, #ticks)
		//

		[XmlIgnore]
		public bool IsInvalid = false;

		/// <summary>
		/// Set only by the string constructor when a week, month, quarter or year count other than
		/// 1 is given. It is left out of XML, Equals and Copy.
		/// </summary>
		[XmlIgnore]
		public string Err = null;

		public ChartFrequency()
		{
			Value = 0;
			FreqType = MTChartFreqType.Time;
		}

		public ChartFrequency(double newValue)
		{
			Value = newValue;
			FreqType = MTChartFreqType.Time;
		}

		public ChartFrequency(double newValue, MTChartFreqType newType)
		{
			Value = newValue;
			FreqType = newType;
		}

		public ChartFrequency(double newValue, MTChartFreqType newType, bool isPercent) : this(newValue, newType)
		{
			IsPercent = isPercent;
		}

		/// <summary>
		/// The text is lowercased, a space is put after each digit that is followed by something
		/// other than a digit or a dot, and the tokens are read left to right. Each number becomes
		/// the current value for the unit word after it. Trace "1h 30m": tokens 1, h, 30, m give
		/// HourVal 1 and MinVal 30, so Value = 30 + 0/60 + 1*60 = 90 minutes. A letter followed
		/// straight by a digit is not split, so "h30" stays one unknown token and leaves the object
		/// invalid.
		/// </summary>
		public ChartFrequency(string S)       // Parse a string into the Freq components
		{
			IsInvalid = true;
			Err = null;

			if (string.IsNullOrWhiteSpace(S))
				return;

			// The two trailing spaces give the last real character a successor, so a final digit
			// is still compared with the character after it.
			S = S.ToLower() + "  ";

			// Separato any number from any letter
			//
			StringBuilder InS = new StringBuilder(S);
			// Walking backwards means an insert at i + 1 never moves characters not yet visited.
			for (int i = InS.Length - 2; i >= 0; i--)
			{
				if (char.IsDigit(InS[i]) && !char.IsDigit(InS[i + 1]) && InS[i + 1] != '.')
					InS.Insert(i + 1, ' ');
			}
			S = InS.ToString().Trim();

			string[] O = S.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

			if (S == "nochange")
			{
				IsInvalid = false;
			}
			else
			{
				double SecVal = 0;
				double SecondsVal = 0;
				double MinVal = 0;
				double HourVal = 0;
				bool percent = false;

				for (int i = 0; i < O.Count(); i++)
				{

					double dval;
					// SecVal always holds the most recent number, so for "2 days" Value later
					// becomes 2 with FreqType Days.
					if (double.TryParse(O[i], out dval))
						SecVal = dval;
					else if (O[i] == "s" || O[i] == "sc" || O[i] == "sec" || O[i] == "second" || O[i] == "seconds")
						SecondsVal = SecVal;
					else if (O[i] == "m" || O[i] == "min" || O[i] == "mins" || O[i] == "minutes")
						MinVal = SecVal;
					else if (O[i] == "h" || O[i] == "hr" || O[i] == "hour" || O[i] == "hours")										// Hours
						HourVal = SecVal;
					else if (O[i] == "d" || O[i] == "days" || O[i] == "day")																												// days
						FreqType = MTChartFreqType.Days;
					else if (O[i] == "mon" || O[i] == "month" || O[i] == "months")																									// months
						FreqType = MTChartFreqType.Months;
					else if (O[i] == "w" || O[i] == "week" || O[i] == "weeks")																							// weeks
						FreqType = MTChartFreqType.Weeks;
					else if (O[i] == "q" || O[i] == "qrt" || O[i] == "quart" || O[i] == "quarter")																					// QUARTER
						FreqType = MTChartFreqType.Quarter;
					else if (O[i] == "y" || O[i] == "yr" || O[i] == "year" || O[i] == "years")
						FreqType = MTChartFreqType.Years;
					else if (O[i] == "%")
						percent = true;
					else
						return;       // Not sure what this time is - shouldn't happen
				}

				// Calendar kinds above days accept only a count of 1. For example, "2w" sets Err
				// and returns with IsInvalid still true, and a bare "w" fails too because SecVal
				// stays 0.
				if (FreqType == MTChartFreqType.Weeks || FreqType == MTChartFreqType.Months || FreqType == MTChartFreqType.Quarter || FreqType == MTChartFreqType.Years)
				{
					if (SecVal != 1)
					{
						Err = "Can only have 1 week, 1 month, 1 year or 1 quarter frequency";
						return;
					}
				}

				IsInvalid = false;
				// Any seconds, minutes or hours are summed in minutes, so "30s" gives 0.5.
				// Otherwise the last bare number is used as is, and a result of zero leaves the
				// object invalid.
				if (MinVal != 0 || SecondsVal != 0 || HourVal != 0)
					Value = MinVal + (SecondsVal / 60.0) + (HourVal * 60.0);
				else if (SecVal != 0)
					Value = SecVal;
				else
				{
					IsInvalid = true;
					return;
				}

				if (percent)
					this.IsPercent = true;
			}
		}

		/// <summary>
		/// Frequency value (ie. in minutes, days (0) range into, or volume)
		/// </summary>
		[DefaultValue(0)]
		public double Value { get; set; }

		/// <summary>
		/// For range/box charts, does the box size reflect a % ?
		/// </summary>
		[DefaultValue(false)]
		public bool IsPercent { get; set; }

		// What type of value is the value measured in
		//
		[DefaultValue(MTChartFreqType.Time)]
		public MTChartFreqType FreqType { get; set; }

		public override string ToString()
		{
			switch (FreqType)
			{
				case MTChartFreqType.Time:
					return string.Format("{0} min", Value);
				case MTChartFreqType.Tick:
					return string.Format("{0} ticks", Value);
				case MTChartFreqType.Volume:
					return string.Format("{0}", Value.ToString("#,##0.#####"));
				case MTChartFreqType.Range:
					return string.Format("{0}", Value.ToString("#,##0.########"));
				case MTChartFreqType.BoxSize:
					if (this.IsPercent)
						return string.Format("{0}%", this.Value);
					else
						return string.Format("{0}", Value.ToString("#0.00######"));
				case MTChartFreqType.Days:
					return string.Format("{0} {1}", this.Value, (Value == 1 ? "day" : "days"));
				case MTChartFreqType.Weeks:
					return string.Format("{0} {1}", this.Value, (Value == 1 ? "week" : "weeks"));
				case MTChartFreqType.Months:
					return string.Format("{0} {1}", this.Value, (Value == 1 ? "month" : "months"));
				case MTChartFreqType.Quarter:
					return string.Format("{0} {1}", this.Value, (Value == 1 ? "quarter" : "qtrs"));
				case MTChartFreqType.Years:
					return string.Format("{0} {1}", this.Value, (Value == 1 ? "year" : "years"));
				default:
					return null;
			}
		}

		public string CustToString()
		{
			string X = string.Format("CharFreq.Type={0} CharFreq.Value={1} IsPercent={2}", this.FreqType, this.Value, IsPercent);
			return X;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (this == obj) return true;
			if (this.GetType() != obj.GetType()) return false;

			ChartFrequency N = (ChartFrequency)obj;

			if (this.Value != N.Value)
				return false;
			if (this.FreqType != N.FreqType)
				return false;
			if (this.IsPercent != N.IsPercent)
				return false;

			return true;
		}


		public override int GetHashCode()
		{
			int hashcode = 17;
			hashcode = hashcode * 23 + this.Value.GetHashCode();
			hashcode = hashcode * 23 + this.FreqType.GetHashCode();
			hashcode = hashcode * 23 + this.IsPercent.GetHashCode();
			return hashcode;
		}


		public static bool operator ==(ChartFrequency V1, ChartFrequency V2)
		{
			if (V1 is null)
				return V2 is null;

			return V1.Equals(V2);
		}

		public static bool operator !=(ChartFrequency V1, ChartFrequency V2)
		{
			return !(V1 == V2);
		}

		/// <summary>
		/// Goes through the three-argument constructor, so the copy keeps Value, FreqType and
		/// IsPercent but starts with IsInvalid false and Err null.
		/// </summary>
		public ChartFrequency Copy()
		{
			return new ChartFrequency(this.Value, this.FreqType, this.IsPercent);
		}
	}
}
