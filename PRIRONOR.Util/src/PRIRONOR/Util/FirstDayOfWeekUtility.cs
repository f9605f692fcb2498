using System;
using System.Globalization;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Class to Work with the First Day of Week in the Calander.
    /// </summary>
    public static class FirstDayOfWeekUtility
    {
        /// <summary>
        /// Return First Day of the Week based on the Date passed in.
        /// </summary>
        /// <param name="dayInWeek"></param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfWeek(DateTime dayInWeek)
        {
            CultureInfo defaultCultureInfo = CultureInfo.CurrentCulture;
            return GetFirstDayOfWeek(dayInWeek, defaultCultureInfo);
        }

        /// <summary>
        /// Static function to be reused for GetFirstDayOfWeek(DateTime dayInWeek)
        /// </summary>
        /// <param name="dayInWeek"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfWeek(DateTime dayInWeek, CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);

            return firstDayInWeek;
        }
    }

}
