using System;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Years, months and days between two dates, earlier date first. The result is in the public
	/// fields.
	/// </summary>
	public class DateDifference
	{
		//Constructs new instance of date difference with calculation result in years, months and days
		public DateDifference( DateTime Bday )
		{
			Count( Bday );
		}

		//Constructs new instance of date difference with calculation result in years, months and days
		public DateDifference( DateTime Bday, DateTime Cday )
		{
			Count( Bday, Cday );
		}


		//Differs between birthday date and current date (today)
		public DateDifference Count( DateTime Bday )
		{
			return Count( Bday, DateTime.Today );
		}

		//Differs between birthday date and current date
		public DateDifference Count( DateTime Bday, DateTime Cday )
		{
			// This accepts Bday on or before Cday, comparing year, month and day and ignoring the
			// time of day. Equal dates give 0/0/0.
			if ( Cday.Year - Bday.Year > 0 
				|| ( Cday.Year - Bday.Year == 0 && ( Bday.Month < Cday.Month 
				|| ( Bday.Month == Cday.Month && Bday.Day <= Cday.Day ) ) ) )
			{
				// Gap is the length of Bday's month. fix is the days left in that month plus
				// Cday.Day. For Jan 10 to Mar 15: Gap 31, fix 36, Months 1 + 36/31 = 2, Days 36 %
				// 31 = 5.
				int Gap = System.DateTime.DaysInMonth( Bday.Year, Bday.Month );
				int fix = Cday.Day + ( Gap - Bday.Day );

				// if birthday month is less that current month then 
				// calculates simple difference between years
				if ( Cday.Month > Bday.Month )
				{
					Years = Cday.Year - Bday.Year;
					// calculates month difference between dates
					Months = ( Cday.Month - ( Bday.Month + 1 ) + Math.Abs( fix / Gap ) );
					// calculates day difference between dates
					Days = ( ( ( fix % Gap ) + Gap ) % Gap );
				}
				else if ( Cday.Month == Bday.Month ) // if birthday month is equal to current month
				{     // and birthday day is less that current day then
					if ( Cday.Day >= Bday.Day )  // calculates simple difference between years
					{
						Years = Cday.Year - Bday.Year;
						Months = 0;
						Days = Cday.Day - Bday.Day;
					}
					else  // calculates full difference between years decreased by 1 year
					{     // and other stuff what you can see below
						// Same month but an earlier day: a year is borrowed and 11 months counted.
						// Days use the length of Bday's month.
						Years = Cday.Year - 1 - Bday.Year;
						Months = 11;
						Days = ( System.DateTime.DaysInMonth( Bday.Year, Bday.Month ) - ( Bday.Day - Cday.Day ) );
					}
				}
				else // birthday month is greated than current month then
				{    // the rest of calculation goes here
					Years = Cday.Year - 1 - Bday.Year;
					Months = ( Cday.Month + ( 11 - Bday.Month ) + Math.Abs( fix / Gap ) );
					Days = ( ( ( fix % Gap ) + Gap ) % Gap );
				}
			}
			else
			{
				throw new ArgumentException( "Birthday date must be earlier than current date" );
			}

			return this;
		}

		//Full years difference beetwen birthday date and current date
		public int Years;
		//Full months difference between birthday date and current date
		//but only the rest of division by 12 (not included months from years difference)
		public int Months;
		//Full days difference between birthday date and current date
		//but only the rest of division by month's number of days 
		public int Days;
	}
}
