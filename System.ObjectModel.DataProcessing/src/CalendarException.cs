/*
 * Exceptions that carry the calendar and the year, month and day of a rejected date, with one
 * subtype for an invalid month and one for an invalid day. The base constructor sets only these
 * properties, so Message is the default Exception text.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.Globalization;

    public class CalendarException : Exception
    {
        public Calendar Calendar { get; private set; }

        public Int32 Year { get; private set; }

        public Int32 Month { get; private set; }

        public Int32 Day { get; private set; }

        public CalendarException(Calendar calendar, Int32 year, Int32 month, Int32 day)
        {
            Calendar = calendar;
            Year = year;
            Month = month;
            Day = day;
        }
    }

    public class InvalidMonthException : CalendarException
    {
        public InvalidMonthException(Calendar calendar, Int32 year, Int32 month, Int32 day) : base(calendar, year, month, day)
        {
        }
    }

    public class InvalidDayException : CalendarException
    {
        public InvalidDayException(Calendar calendar, Int32 year, Int32 month, Int32 day) : base(calendar, year, month, day)
        {
        }
    }
}
