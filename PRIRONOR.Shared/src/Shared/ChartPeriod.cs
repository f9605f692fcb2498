/*
 * Models a period as a category (all data, a last-N span, a start point, year to date and others)
 * plus day, month, year, hour-minute, bar and start-time amounts, and converts it to and from
 * text. The string constructor normalizes free text such as "2h 30m" or "from 23-01-15 10:30" into
 * tokens and maps them to a category, unit and values. ToString renders text after resetting
 * fields that do not fit the category, and IsValid judges the instance by that text. Equals,
 * GetHashCode and Copy work on the same per-category fields.
 */
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
	[Serializable]
	public class ChartPeriod
	{
		/// <summary>
		/// Only the string constructor sets this: it stays true until the text is understood. The
		/// other constructors leave it false.
		/// </summary>
		public bool IsInvalid = false;

		/// <summary>
		/// The eight members through Calendar hold the distinct values 0 to 7. Each alias shares
		/// its target's number, so YTD == HistYearToDate, and a switch reaches an alias through the
		/// original member.
		/// </summary>
		public enum PeriodCategory
		{
			All = 0,
			Last = 1,
			From = 2,
			Custom = 3,
			LeftSide = 4,
			HistYearToDate = 5,
			// Kinds the program's files name that no member above covers.
			Tick = 6,
			Calendar = 7,
			// Other spellings used by the program's files (aliases, after the members so those keep their names).
			AllData = All,
			Num = All,
			Full = All,
			Start = All,
			LoadFromHistory = All,
			Yrs = Last,
			BarsCount = Last,
			HistoryIntraday = Last,
			Average = Last,
			Minute = Last,
			Month = Last,
			Points = Last,
			YearsBack = Last,
			DateFromDate = From,
			LeftEdge = LeftSide,
			YTD = HistYearToDate,
		}

		/// <summary>
		/// Only two values exist: BarsNum equals Bars, and every other alias equals Time.
		/// </summary>
		public enum PeriodUnit
		{
			Time = 0,
			Bars = 1,
			// Other spellings used by the program's files (aliases, after the members so those keep their names).
			Unknown = Time,
			None = Time,
			Days = Time,
			Day = Time,
			Years = Time,
			Year = Time,
			MINUTE = Time,
			TimeBased = Time,
			DateTime = Time,
			BarsNum = Bars,
		}

		public ChartPeriod()
		{
		}

		public ChartPeriod(PeriodCategory periodType, PeriodUnit unit)
		{
			PeriodType = periodType;
			Unit = unit;
		}

		/// <summary>
		/// An empty, whitespace, null or unrecognized string returns with IsInvalid still true and
		/// the default category Last with zero values.
		/// </summary>
		public ChartPeriod(string S)
		{
			IsInvalid = true;
			if (string.IsNullOrWhiteSpace(S))
				return;

			// The trailing spaces give the lookahead at sb[i + 1] a character after the last real
			// one. The loop then splits a digit from a following letter, so "5min" becomes "5
			// min". Dots, colons, dashes and slashes are not split, so decimals, times and dates
			// stay whole.
			S = S.ToLower() + "  ";
			StringBuilder sb = new StringBuilder(S);
			// The loop walks backwards, so each insertion only shifts characters that were already
			// examined.
			for (int i = sb.Length - 2; i >= 0; i--)
				if (char.IsDigit(sb[i]) && !char.IsDigit(sb[i + 1]) && sb[i + 1] != '.' && sb[i + 1] != ':' && sb[i + 1] != '-' && sb[i + 1] != '/')
					sb.Insert(i + 1, ' ');
			S = sb.ToString().Trim();

			string[] tokens = S.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

			if (S == "nochange")
			{
				IsInvalid = true;
				return; // nothing to do, use initialization values
			}
			else if (S == "all")
			{
				PeriodType = PeriodCategory.All;
				Unit = PeriodUnit.Time;
				IsInvalid = false;
				return;
			}
			else if (S == "currentday" || S == "current day" || S == "lastday" || S == "last day")
			{
				PeriodType = PeriodCategory.Last;
				Unit = PeriodUnit.Time;
				DaysValue = 1;
				IsInvalid = false;
				return;
			}
			else if (S == "ytd" || S == "year to date")
			{
				PeriodType = PeriodCategory.HistYearToDate;
				Unit = PeriodUnit.Time;
				IsInvalid = false;
				return;
			}

			// Each unit token takes the most recent number, so "2 h 30 m" sets hour to 2 and min
			// to 30. A unit with no number before it reuses the previous number, or 0. "m" means
			// minutes; months need "mon".
			double min = 0;
			double sec = 0;
			double hour = 0;
			double bars = 0;
			double day = 0;
			double month = 0;
			double year = 0;
			DateTime d;
			// new DateTime(0) equals DateTime.MinValue, which the check after the loop reads as
			// "no date given".
			DateTime t = new DateTime(0);
			DateTime time = new DateTime(0);

			double val = 0;

			for (int i = 0; i < tokens.Count(); i++)
			{
				// Numbers are tried first, in the current culture. Dates and times use invariant
				// formats, so "23-01-15" goes into t and "10:30" into time.
				if (double.TryParse(tokens[i], out double tempVal))
					val = tempVal;
				else if (DateTime.TryParseExact(tokens[i], "yyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
					t = d;
				else if (DateTime.TryParseExact(tokens[i], "yy-MM-dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
					t = d;
				else if (DateTime.TryParseExact(tokens[i], "yy/MM/dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
					t = d;
				else if (DateTime.TryParseExact(tokens[i], "HH:mm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
					time = d;
				else if (DateTime.TryParseExact(tokens[i], "HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
					time = d;
				else if (tokens[i] == "s" || tokens[i] == "sc" || tokens[i] == "sec" || tokens[i] == "second" || tokens[i] == "seconds")
					sec = val;
				else if (tokens[i] == "m" || tokens[i] == "min" || tokens[i] == "mins" || tokens[i] == "minutes")
					min = val;
				else if (tokens[i] == "h" || tokens[i] == "hr" || tokens[i] == "hour" || tokens[i] == "hours")
					hour = val;
				else if (tokens[i] == "d" || tokens[i] == "day" || tokens[i] == "days")
					day = val;
				else if (tokens[i] == "mon" || tokens[i] == "month" || tokens[i] == "months")
					month = val;
				else if (tokens[i] == "y" || tokens[i] == "year" || tokens[i] == "years")
					year = val;
				else if (tokens[i] == "b" || tokens[i] == "bar" || tokens[i] == "bars")
					bars = val;
				else if (tokens[i] == "from" || tokens[i] == "ago" || tokens[i] == "at")
					continue;
				else
					return; // can't decipher string; return unitialized object
			}
			IsInvalid = false;
			// A date selects From and adds any HH:mm time of day, so "from 23-01-15 10:30" gives
			// 10:30 on 15 January 2023. Otherwise the text is a Last span, and the unit is Bars
			// when a bar count is nonzero.
			if (t != DateTime.MinValue)
			{
				t = new DateTime(t.Ticks + time.TimeOfDay.Ticks);
				PeriodType = PeriodCategory.From;
				Unit = PeriodUnit.Time;
				TimeValue = t;
			}
			else
			{
				PeriodType = PeriodCategory.Last;
				Unit = bars == 0 ? PeriodUnit.Time : PeriodUnit.Bars;
				// Convert.ToInt32 rounds to the nearest integer, with halves going to even, so
				// "1.5 days" gives 2 and "2.5 days" also gives 2.
				DaysValue = Convert.ToInt32(day);
				// At 1E7 ticks per second, "2 h 30 m" gives 30·6E8 + 2·3.6E10 = 9E10 ticks, which
				// is 2.5 hours.
				TimeSpanValue = new TimeSpan(Convert.ToInt64(min * 1E7 * 60 + hour * 1E7 * 60 * 60));
				BarsValue = Convert.ToInt32(bars);
				MonthsValue = Convert.ToInt32(month);
				YearsValue = Convert.ToInt32(year);
			}
		}


		[System.ComponentModel.DefaultValue(PeriodCategory.Last)]
		public PeriodCategory PeriodType
		{
			get
			{
				return _periodType;
			}
			set
			{
				_periodType = value;
			}
		}
		PeriodCategory _periodType = PeriodCategory.Last;

		[DefaultValue(Keys.None)]
		public Keys ShortcutKey = Keys.None;

		[DefaultValue(PeriodUnit.Time)]
		public PeriodUnit Unit { get; set; }

		[DefaultValue("")]
		[XmlElement(Type = typeof(XmlTimeSpan))]
		public TimeSpan TimeSpanValue { get; set; }

		[DefaultValue(0)]
		public int BarsValue { get; set; }

		[DefaultValue(0)]
		public int DaysValue { get; set; }

		[DefaultValue(0)]
		public int MonthsValue { get; set; }

		[DefaultValue(0)]
		public int YearsValue { get; set; }

		[DefaultValue(typeof(DateTime), "0001-01-01T00:00:00")]
		public DateTime TimeValue { get; set; }

		/// <summary>
		/// Supplies the day, month and year words that ToString places first for Last and From. A
		/// Last period with months or years uses a compact form, so 1 year, 2 months and 3 days
		/// give "1y2m3d". When there is nothing to show, the result is "".
		/// </summary>
		public string DaysString()
		{
			switch (PeriodType)
			{
				case PeriodCategory.Last:
					if ((Unit == PeriodUnit.Time && TimeSpanValue.Ticks == 0 && DaysValue == 1 && MonthsValue == 0 && YearsValue == 0) ||
						 (Unit == PeriodUnit.Bars && BarsValue == 0 && DaysValue == 1))
						return "Current Day";
					else if (MonthsValue == 0 && YearsValue == 0)
						return DaysValue == 0 ? "" : string.Format("{0} day{1}", DaysValue, DaysValue == 1 ? "" : "s");
					else
					{
						string ret = "";
						if (YearsValue != 0)
							ret += string.Format("{0}y", YearsValue);
						if (MonthsValue != 0)
							ret += string.Format("{0}m", MonthsValue);
						if (DaysValue != 0)
							ret += string.Format("{0}d", DaysValue);
						return ret;
					}
				case PeriodCategory.From:
					if (TimeValue.Ticks == 0 && DaysValue == 1)
						return "1 day ago";
					else if (DaysValue == 1)
						return "1 day ago";
					else if (DaysValue != 0)
						return string.Format("{0} days ago", DaysValue);
					break;
				default:
					if (TimeSpanValue.Ticks == 0 && TimeValue.Ticks == 0 && BarsValue == 0 && YearsValue == 0 && MonthsValue == 0)
						switch (PeriodType)
						{
							case PeriodCategory.Last:
								return DaysValue == 0 ? "" : string.Format("{0} day{1}", DaysValue, DaysValue == 1 ? "" : "s");
							case PeriodCategory.From:
								return DaysValue == 0 ? "" : string.Format("{0} day{1} ago", DaysValue, DaysValue == 1 ? "" : "s");
						}
					break;
			}
			return "";
		}

		/// <summary>
		/// Validity is judged by the rendered text, so this runs ToString along with its field
		/// resets. All, LeftSide, HistYearToDate, Custom and From always produce text and are
		/// valid. Tick, Calendar or an all-zero Last produce "Unknown Period" and return false.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public bool IsValid => "Unknown Period" != ToString();

		/// <summary>
		/// Resets fields on the instance itself before formatting. All and LeftSide lose days,
		/// bars, span and time but keep months and years. For other categories, TimeValue survives
		/// only for From with the Time unit, and BarsValue only with the Bars unit.
		/// </summary>
		public override string ToString()
		{
			// cleanup incompatible properties
			if (PeriodType == PeriodCategory.All || PeriodType == PeriodCategory.LeftSide)
			{
				DaysValue = 0;
				BarsValue = 0;
				TimeSpanValue = new TimeSpan(0);
				TimeValue = new DateTime(0);
			}
			else
			{
				if (PeriodType != PeriodCategory.From)
					TimeValue = new DateTime(0);
				if (Unit != PeriodUnit.Time) 
					TimeValue = new DateTime(0);
				if (Unit != PeriodUnit.Bars)
					BarsValue = 0;
			}

			StringBuilder sb = new StringBuilder();
			// Whole days of the span fold into hours, so a 30-hour span shows as 30 hours rather
			// than as a day.
			int totHours = TimeSpanValue.Hours + TimeSpanValue.Days * 24;
			switch (PeriodType)
			{
				case PeriodCategory.All:
					sb.Append("All Data");
					break;
				case PeriodCategory.LeftSide:
					sb.Append("Left Side");
					break;
				case PeriodCategory.HistYearToDate:
					sb.Append("Year To Date");
					break;
				case PeriodCategory.Last:
					// Whatever DaysString wrote decides the separators and short forms. For
					// example, 2 days plus a 2.5-hour span gives "2 days, 2 hrs, 30 min", while 1
					// hour alone gives "1 hour".
					sb.Append(DaysString());
					switch (Unit)
					{
						case PeriodUnit.Time:
							if (TimeSpanValue.Ticks > 0)
							{
								sb.Append(DaysValue == 0 ? "" : ", ");
								if (totHours > 0)
								{
									if (DaysValue == 0 && TimeSpanValue.Minutes == 0)
										sb.AppendFormat("{0} hour{1}", totHours, totHours == 1 ? "" : "s");
									else
										sb.AppendFormat("{0} hr{1}", totHours, totHours == 1 ? "" : "s");
								}
								sb.Append(totHours > 0 && TimeSpanValue.Minutes > 0 ? ", " : "");
								if (TimeSpanValue.Minutes > 0)
								{
									if (DaysValue == 0 && totHours == 0)
										sb.AppendFormat("{0} minute{1}", TimeSpanValue.Minutes, TimeSpanValue.Minutes == 1 ? "" : "s");
									else
										sb.AppendFormat("{0} min", TimeSpanValue.Minutes);
								}
							}
							else if (sb.Length == 0)
							{
								if (YearsValue > 0)
								{
									if (sb.Length > 0)
										sb.Append(' ');
									sb.AppendFormat("{0} year{1}", YearsValue, YearsValue == 1 ? "" : "s");
								}
								if (MonthsValue > 0)
								{
									if (sb.Length > 0)
										sb.Append(' ');
									sb.AppendFormat("{0} month{1}", MonthsValue, MonthsValue == 1 ? "" : "s");
								}
								if (DaysValue > 0)
								{
									if (sb.Length > 0)
										sb.Append(' ');
									sb.AppendFormat("{0} day{1}", DaysValue, DaysValue == 1 ? "" : "s");
								}
							}
							break;
						case PeriodUnit.Bars:
							// One day with 5 bars gives "1 day, 5 bars"; bars alone give "5 bars".
							if (BarsValue > 0)
							{
								if (sb.Length > 0)
									sb.Append(", ");
								if (BarsValue > 0)
									sb.AppendFormat("{0} bar{1}", BarsValue, BarsValue == 1 ? "" : "s");
							}
							break;
					}
					break;
				case PeriodCategory.From:
					// A year before 1800 means TimeValue carries only a time of day, shown after
					// the day text as in "1 day ago at 09:30". With no days set it becomes "from
					// 09:30" once trimmed. A real date uses the current culture's short date
					// pattern.
					if (TimeValue.Year < 1800)
					{
						sb.Append(DaysString());
						sb.Append(DaysValue == 0 ? " from " : " at ");
						sb.Append(TimeValue.ToString("HH:mm"));
					}
					else
					{
						sb.Append("from ");
						var dtfi = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
						sb.Append(TimeValue.ToString(dtfi.ShortDatePattern));
					}
					break;

				case PeriodCategory.Custom:
					sb.Append("CUSTOM - DO NOT USE");
					break;
				default:
					sb.Append("");
					break;
			}
			if (sb.Length > 0)
				return sb.ToString().Trim();
			else
				return "Unknown Period";
		}

		/// <summary>
		/// Requires the same runtime type and category, then compares only the fields that category
		/// uses. ShortcutKey and IsInvalid never count. Categories with no case here, such as Tick
		/// and Calendar, are equal only by reference.
		/// </summary>
		public override bool Equals(object obj)
		{
			// If parameter is null return false.
			if (obj == null)
				return false;

			if (object.ReferenceEquals(this, obj))
				return true;

			if (this.GetType() != obj.GetType())
				return false;

			ChartPeriod p = (ChartPeriod)obj;

			// Return true if the fields match:
			if (this.PeriodType == p.PeriodType)
				switch (PeriodType)
				{
					case PeriodCategory.All:
					case PeriodCategory.LeftSide:
					case PeriodCategory.HistYearToDate:
						return true;

					case PeriodCategory.Last:
						return this.DaysValue == p.DaysValue && this.Unit == p.Unit &&
							 ((this.Unit == PeriodUnit.Time && this.TimeSpanValue == p.TimeSpanValue && this.MonthsValue == p.MonthsValue && this.YearsValue == p.YearsValue) ||
							   (this.Unit == PeriodUnit.Bars && this.BarsValue == p.BarsValue));

					case PeriodCategory.Custom:
						return true;

					case PeriodCategory.From:
						return this.DaysValue == p.DaysValue && this.MonthsValue == p.MonthsValue &&
							 this.YearsValue == p.YearsValue && this.TimeValue == p.TimeValue;
				}
			return false;
		}

		/// <summary>
		/// Hashes exactly the per-category fields that Equals compares, so equal periods hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			int hc = 17;
			hc = hc * 23 + PeriodType.GetHashCode();
			if (PeriodType == PeriodCategory.Last)
				hc = hc * 23 + Unit.GetHashCode();
			switch (PeriodType)
			{
				case PeriodCategory.Last:
					switch (Unit)
					{
						case PeriodUnit.Time:
							hc = hc * 23 + this.DaysValue.GetHashCode();
							hc = hc * 23 + this.TimeSpanValue.GetHashCode();
							hc = hc * 23 + this.MonthsValue.GetHashCode();
							hc = hc * 23 + this.YearsValue.GetHashCode();
							break;
						case PeriodUnit.Bars:
							hc = hc * 23 + this.DaysValue.GetHashCode();
							hc = hc * 23 + this.BarsValue.GetHashCode();
							break;
					}
					break;

				case PeriodCategory.Custom:
					break;

				case PeriodCategory.From:
					hc = hc * 23 + this.DaysValue.GetHashCode();
					hc = hc * 23 + this.TimeValue.GetHashCode();
					hc = hc * 23 + this.MonthsValue.GetHashCode();
					hc = hc * 23 + this.YearsValue.GetHashCode();
					break;
			}
			return hc;
		}

		/// <summary>
		/// Casting to object keeps the null checks from calling this operator again. Two nulls are
		/// equal, and null never equals an instance.
		/// </summary>
		public static bool operator ==(ChartPeriod V1, ChartPeriod V2)
		{
			if ((object)V1 == null)
			{
				return (object)V2 == null;
			}

			return V1.Equals(V2);
		}

		public static bool operator !=(ChartPeriod V1, ChartPeriod V2)
		{
			return !(V1 == V2);
		}


		/// <summary>
		/// Writes every period field onto result, or onto a new instance when none is given, and
		/// returns it. ShortcutKey and IsInvalid on the target are left untouched.
		/// </summary>
		public ChartPeriod Copy(ChartPeriod result = null)
		{
			if (result == null)
				result = new ChartPeriod(PeriodType, Unit);
			else
			{
				result.PeriodType = PeriodType;
				result.Unit = Unit;
			}
			result.DaysValue = DaysValue;
			result.MonthsValue = MonthsValue;
			result.YearsValue = YearsValue;
			result.TimeSpanValue = TimeSpanValue;
			result.TimeValue = TimeValue;
			result.BarsValue = BarsValue;
			return result;
		}
	}
}
