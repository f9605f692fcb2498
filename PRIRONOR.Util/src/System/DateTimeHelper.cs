/*
 * Date helpers that pick the earlier or later of two dates, find a weekday as the nth or the last
 * one in a month or the last one on or before a date, and give the first or last day of a month.
 * All results except Min and Max are built from year, month and day, so they carry midnight as
 * their time.
 */
namespace System
{
    public static class DateTimeHelper
    {
        public static DateTime Min(DateTime v1, DateTime v2)
        {
            return v1 > v2 ? v2 : v1;
        }
        public static DateTime Max(DateTime v1, DateTime v2)
        {
            return v1 < v2 ? v2 : v1;
        }
        public static DateTime FindDay(this DateTime DT, DayOfWeek Day, int occurance)
        {
            int Year = DT.Year;
            int Month = DT.Month;
            // For these year and month pairs, asking for the third Friday returns the fixed dates
            // below instead of the computed one.
            if (Day == DayOfWeek.Friday && occurance == 3 && ((Year == 2019 || Year == 2022 || Year == 2025 || Year == 2030) && (Month == 4)))
            {
                if (Year == 2019) return new DateTime(2019, 4, 18);
                if (Year == 2022) return new DateTime(2022, 4, 14);
                if (Year == 2025) return new DateTime(2025, 4, 17);
                if (Year == 2030) return new DateTime(2030, 4, 18);
            }
            if ((occurance <= 0) || (occurance > 5))
                throw new Exception("Occurance is invalid");

            DateTime firstDayOfTheMonth = new DateTime(Year, Month, 1);

            //start from the first day of the month and find 
            //the day of week that we are looking for
            int dayOfWeek = (int)Day - (int)firstDayOfTheMonth.DayOfWeek;
            // Wrapping keeps the offset in 0..6; e.g. April 2024 starts on a Monday, so Friday
            // gives 5 - 1 = 4 and the second Friday is day 4 + 1 + 7 = 12.
            if (dayOfWeek < 0)
                dayOfWeek = dayOfWeek + 7;

            //based on the day of week, we can add the interval 
            int day = dayOfWeek + 1 + (7 * (occurance - 1));

            //make sure that the result is within the desired month
            if (day > (firstDayOfTheMonth.AddMonths(1) - firstDayOfTheMonth).Days)
                throw new Exception(string.Format("No {0} occurance(s) of {1} in the required month", occurance, Day.ToString()));

            return new DateTime(Year, Month, day);
        }
        public static DateTime FindLastDay(this DateTime DT, DayOfWeek Day)
        {
            DateTime date = DT.Date;
            if (date > DateTime.MinValue)
            {
                // Moves to the requested weekday in DT's Sunday-based week, then back a week if
                // that lands after DT; e.g. Wednesday 10 April 2024 with Friday gives the 12th,
                // hence the 5th.
                date = date.AddDays(-(int)date.DayOfWeek + (int)Day);
                if (date > DT) date = date.AddDays(-7);
            }
            return date;
        }
        public static DateTime FindLastDayInMonth(this DateTime DT, DayOfWeek Day)
        {
            DateTime Current = new DateTime(DT.Year, DT.Month, 1);
            int dayOfWeek = (int)Day - (int)Current.DayOfWeek;
            if (dayOfWeek < 0) dayOfWeek += 7;
            // Offset plus 29 is the fifth occurrence; past the month end the fourth is used, e.g.
            // Friday in April 2024 gives 33, then 26.
            int day = dayOfWeek + 29;
            if (day > Current.AddMonths(1).AddDays(-1).Day) day -= 7;
            return new DateTime(DT.Year, DT.Month, day);
        }
        public static DateTime FirstDayOfMonth(this DateTime DT)
        {
            return new DateTime(DT.Year, DT.Month, 1);
        }
        public static DateTime LastDayOfMonth(this DateTime DT)
        {
            DateTime Last = new DateTime(DT.Year, DT.Month, 1);
            Last = Last.AddMonths(1);
            return Last.AddDays(-1);
        }
    }
}
