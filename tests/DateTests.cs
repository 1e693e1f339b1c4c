/*
 * Tests Date, a calendar value that may hold a year alone, a year and month, or a full day. The
 * cases cover comparison across these kinds and month arithmetic that keeps the kind. They also
 * cover conversion to DateTime, formatting that writes only the parts a value holds, and
 * placeholder masks. Parsing is tested with one or several formats, in a forced mode that accepts
 * short parts, and for out-of-range months and days. Some tests set the thread's UI culture, which
 * the overloads called without a culture then reflect.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ObjectModel.DataProcessing;
using System.Threading;
using Xunit;

namespace System.ObjectModel.DataProcessing.Tests
{
    public class DateTests
    {
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
        private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-US");

        [Fact]
        public void PartialDatesHoldOnlyTheirParts()
        {
            var year = new Date(2024);
            var month = new Date(2024, 5);
            var day = new Date(2024, 5, 17);

            Assert.Equal(new int?[] { 2024, null, null }, new int?[] { year.Year, year.Month, year.Day });
            Assert.Equal(new int?[] { 2024, 5, null }, new int?[] { month.Year, month.Month, month.Day });
            Assert.Equal(new int?[] { 2024, 5, 17 }, new int?[] { day.Year, day.Month, day.Day });
            // A partial date has no weekday or time parts. 17 May 2024 is a Friday.
            Assert.Null(month.DayOfWeek);
            Assert.Null(month.Hour);
            Assert.Equal(DayOfWeek.Friday, day.DayOfWeek);
        }

        [Fact]
        public void CompareEqualsAndOperatorsWorkAcrossKinds()
        {
            // Null orders before any date, and two nulls are equal.
            Assert.Equal(0, Date.Compare(null, null));
            Assert.Equal(-1, Date.Compare(null, new Date(2024)));
            Assert.Equal(1, Date.Compare(new Date(2024), null));
            // A month date is before 2024-05-02 but not before 2024-05-01, and the year 2025 is
            // after 2024-12-31.
            Assert.True(new Date(2024, 5) < new Date(2024, 5, 2));
            Assert.True(new Date(2025) > new Date(2024, 12, 31));
            Assert.True(new Date(2024, 5) >= new Date(2024, 5, 1));
            Assert.True(new Date(2024, 5, 17) == new Date(2024, 5, 17));
            Assert.True(new Date(2024, 5, 17) != new Date(2024, 5, 18));
            // Equals and CompareTo accept a DateTime as well as a Date. Equals answers false for
            // any other object, while CompareTo takes null as smaller and throws for other types.
            Assert.True(new Date(2024, 5, 17).Equals(new DateTime(2024, 5, 17)));
            Assert.True(new Date(2024, 5, 17).Equals((object)new DateTime(2024, 5, 17)));
            Assert.False(new Date(2024).Equals((object)"2024"));
            Assert.Equal(1, new Date(2024).CompareTo((object)null));
            Assert.True(new Date(2024, 1, 2).CompareTo((object)new DateTime(2024, 1, 1)) > 0);
            var error = Assert.Throws<ArgumentException>(() => new Date(2024).CompareTo((object)"2024"));
            Assert.StartsWith("Object must be of type Date or DateTime.", error.Message);
        }

        [Fact]
        public void MaxAndMinPickTheLaterAndTheEarlier()
        {
            var early = new Date(2023, 12);
            var late = new Date(2024);
            // Max and Min return one of their arguments, the same instance, and Max passes over a
            // null.
            Assert.Same(late, Date.Max(early, late));
            Assert.Same(late, Date.Max(late, early));
            Assert.Same(early, Date.Min(late, early));
            Assert.Same(late, Date.Max(null, late));
        }

        [Fact]
        public void AddMonthsKeepsTheKind()
        {
            Thread.CurrentThread.CurrentUICulture = En;
            // Adding months keeps what the date holds. A month date stays a month date, and a year
            // date plus 13 months is the year 2025. 31 January plus one month is clamped to 29
            // February, since 2024 is a leap year.
            Assert.Equal("2024-03", new Date(2024, 1).AddMonths(2).ToString());
            Assert.Equal("2025", new Date(2024).AddMonths(13).ToString());
            var day = new Date(2024, 1, 31).AddMonths(1);
            Assert.Equal(29, day.Day);
            Assert.Equal(2, day.Month);
        }

        [Fact]
        public void ConvertibleTurnsIntoDateTimeOrItself()
        {
            var date = new Date(2024, 5, 17);
            IConvertible convertible = date;
            // Converting to Date gives back the same instance. Converting to DateTime gives
            // midnight of the day, and the type code reports DateTime.
            Assert.Same(date, convertible.ToType(typeof(Date), null));
            Assert.Equal(new DateTime(2024, 5, 17), convertible.ToType(typeof(DateTime), null));
            Assert.Equal(new DateTime(2024, 5, 17), Convert.ChangeType(date, typeof(DateTime)));
            Assert.Equal(TypeCode.DateTime, convertible.GetTypeCode());
        }

        [Fact]
        public void ToStringWritesOnlyThePartsAKindHolds()
        {
            Assert.Equal("2024-05-17", new Date(2024, 5, 17).ToString("yyyy-MM-dd", En));
            // Parts the date lacks are dropped together with their separators. The day and its '-'
            // vanish from yyyy-MM-dd, and the day and its '.' from dd.MM.yyyy.
            Assert.Equal("2024-05", new Date(2024, 5).ToString("yyyy-MM-dd", En));
            Assert.Equal("2024", new Date(2024).ToString("yyyy-MM-dd", En));
            Assert.Equal("05.2024", new Date(2024, 5).ToString("dd.MM.yyyy", Ru));
            // NN and nn always write two digits, using 00 for a missing month or day, so the text
            // keeps its shape.
            Assert.Equal("2024-05-00", new Date(2024, 5).ToString("yyyy-NN-nn", En));
            Assert.Equal("2024-00-00", new Date(2024).ToString("yyyy-NN-nn", En));
            Assert.Equal("May 2024", new Date(2024, 5, 17).ToString("MMMM yyyy", En));
            Assert.Equal("Fri 17", new Date(2024, 5, 17).ToString("ddd dd", En));
            Assert.Equal("2024-05-17T00:00:00.0000000", new Date(2024, 5, 17).ToString((string)null, En));
            Assert.Equal("17.05.2024", new Date(2024, 5, 17).ToString("d", "ru-RU"));
            // A standard pattern is expanded from the culture first. The en-US short date M/d/yyyy
            // loses its day and gives 5/2024.
            Assert.Equal("5/2024", new Date(2024, 5).ToString("d", En));

            // "%d" is the day alone; quoted pattern text stays text; AM/PM is written.
            Assert.Equal("17", new Date(2024, 5, 17).ToString("%d", En));
            var es = CultureInfo.GetCultureInfo("es-ES");
            // For Y and g the text equals DateTime's own, with the month date matching the first
            // day of its month.
            Assert.Equal(new DateTime(2024, 5, 1).ToString("Y", es), new Date(2024, 5).ToString("Y", es));
            Assert.Equal(new DateTime(2024, 5, 17).ToString("g", En), new Date(2024, 5, 17).ToString("g", En));
        }

        [Fact]
        public void ToStringRejectsAnInvalidSequence()
        {
            // Six y characters form a sequence that cannot be formatted, and the message names it.
            var error = Assert.Throws<ArgumentOutOfRangeException>(() => new Date(2024, 5, 17).ToString("yyyyyy", En));
            Assert.StartsWith("The format sequence 'yyyyyy' is not valid.", error.Message);
        }

        [Fact]
        public void ShortAndLongDateStringsFollowTheCulture()
        {
            Thread.CurrentThread.CurrentUICulture = En;
            Assert.Equal("5/17/2024", new Date(2024, 5, 17).ToShortDateString());
            Assert.Equal("Friday, May 17, 2024", new Date(2024, 5, 17).ToLongDateString());
            Assert.Equal("May 2024", new Date(2024, 5).ToLongDateString(En));

            // A month date takes its month name from MonthNames, where index 4 is May. A year date
            // keeps only the year.
            Assert.Equal("17 Мая 2024 г.", new Date(2024, 5, 17).ToLongDateString(Ru));
            Assert.Equal(Ru.DateTimeFormat.MonthNames[4] + " 2024 г.", new Date(2024, 5).ToLongDateString("ru-RU"));
            Assert.Equal("2024 г.", new Date(2024).ToLongDateString(Ru));
        }

        [Fact]
        public void PlaceHolderStringMasksEachPart()
        {
            Thread.CurrentThread.CurrentUICulture = Ru;
            // Each digit place becomes '_' and separators stay. With en-US format info, the '.' in
            // dd.MM.yyyy is written as that culture's '/' date separator.
            Assert.Equal("__.__.____", Date.ToPlaceHolderString("dd.MM.yyyy"));
            Assert.Equal("____-__-__ __:__", Date.ToPlaceHolderString("yyyy-NN-nn HH:mm", En.DateTimeFormat));
            Assert.Equal("__/__/____", Date.ToPlaceHolderString("dd.MM.yyyy", En.DateTimeFormat));
            // MMM throws ArgumentOutOfRangeException, while tt throws NotImplementedException
            // naming the sequence.
            Assert.Throws<ArgumentOutOfRangeException>(() => Date.ToPlaceHolderString("MMM yyyy"));
            var error = Assert.Throws<NotImplementedException>(() => Date.ToPlaceHolderString("HH tt"));
            Assert.Equal("The format sequence 'tt' is not supported.", error.Message);
        }

        [Fact]
        public void ParseReadsEachKind()
        {
            var full = Date.Parse("17.05.2024", "dd.MM.yyyy", Ru);
            Assert.Equal(new DateTime(2024, 5, 17), full.ToDateTime());
            Assert.Equal(17, full.Day);

            // The same dd.MM.yyyy format also reads text without the day, or with the year alone.
            // It gives a month or year date that formats back to the same text.
            var month = Date.Parse("05.2024", "dd.MM.yyyy", Ru);
            Assert.Equal(5, month.Month);
            Assert.Null(month.Day);
            Assert.Equal("05.2024", month.ToString("dd.MM.yyyy", Ru));

            var year = Date.Parse("2024", "dd.MM.yyyy", Ru);
            Assert.Equal(2024, year.Year);
            Assert.Null(year.Month);
        }

        [Fact]
        public void ParseWithSeveralFormatsTriesEachThenThePartialForms()
        {
            var formats = new[] { "yyyy-MM-dd", "dd.MM.yyyy" };
            // Each format is tried in turn: 17.05.2024 fails yyyy-MM-dd and is read by dd.MM.yyyy.
            // Text no format reads gives null.
            Assert.Equal(new Date(2024, 5, 17), Date.Parse("17.05.2024", formats, Ru));
            var month = Date.Parse("05.2024", formats, Ru);
            Assert.Equal(new int?[] { 5, null }, new[] { month.Month, month.Day });
            Assert.Null(Date.Parse("2024").Month);
            Assert.Null(Date.Parse("abc", formats, Ru));
            Assert.Throws<ArgumentNullException>(() => Date.Parse("2024", (string[])null, Ru));
        }

        [Fact]
        public void ParseReadsNullableMonthAndDay()
        {
            // Under NN and nn, a 00 month or day means the part is missing. MM and dd refuse 00
            // and give null.
            var month = Date.Parse("2024-05-00", "yyyy-NN-nn", Ru);
            Assert.Equal(new int?[] { 2024, 5, null }, new[] { month.Year, month.Month, month.Day });
            var year = Date.Parse("2024-00-00", "yyyy-NN-nn", Ru);
            Assert.Equal(new int?[] { 2024, null, null }, new[] { year.Year, year.Month, year.Day });
            Assert.Equal("2024-05-00", month.ToString("yyyy-NN-nn", Ru));
            Assert.Null(Date.Parse("2024-00-17", "yyyy-MM-dd", Ru));
        }

        [Fact]
        public void ForcedParseAcceptsShortParts()
        {
            Assert.Null(Date.Parse("2024-5-7", "yyyy-NN-nn", Ru));
            // Text the strict parse refuses is read when the last argument is true, single-digit
            // parts included. A two-digit year stays year 24 and is not widened.
            var date = Date.Parse("2024-5-7", "yyyy-NN-nn", Ru, DateTimeStyles.None, true);
            Assert.Equal(new Date(2024, 5, 7), date);
            Assert.Equal(7, date.Day);
            Assert.Equal(new Date(2024, 5, 7), Date.Parse("7.5.2024", "nn.NN.yyyy", Ru, DateTimeStyles.None, true));
            Assert.Equal(new Date(24, 5, 7), Date.Parse("24-5-7", "yyyy-NN-nn", Ru, DateTimeStyles.None, true));
        }

        [Fact]
        public void ParseOfUnreadableTextGivesNull()
        {
            Assert.Null(Date.Parse("abc", "yyyy-NN-nn", Ru));
            Assert.Null(Date.Parse("2024/05/17", "yyyy-NN-nn", Ru));
            // Null and DBNull give null. A DateTime is taken as a full date whatever the format,
            // and a null format string throws.
            Assert.Null(Date.Parse((object)null, "yyyy"));
            Assert.Null(Date.Parse(DBNull.Value, "yyyy"));
            Assert.Equal(new Date(2024, 5, 17), Date.Parse((object)new DateTime(2024, 5, 17), "yyyy"));
            Assert.Throws<ArgumentNullException>(() => Date.Parse("2024", (string)null, Ru));
        }

        [Fact]
        public void ParseOfAMonthOrDayOutOfRangeThrows()
        {
            // A month beyond 12, or a day beyond the month's length, throws an exception that
            // carries the parts read. 29 February reads only in a leap year.
            var month = Assert.Throws<InvalidMonthException>(() => Date.Parse("2024-13-01", "yyyy-NN-nn", Ru));
            Assert.Equal(13, month.Month);
            var day = Assert.Throws<InvalidDayException>(() => Date.Parse("2023-02-29", "yyyy-NN-nn", Ru));
            Assert.Equal(new[] { 2023, 2, 29 }, new[] { day.Year, day.Month, day.Day });
            Assert.Equal(new Date(2024, 2, 29), Date.Parse("2024-02-29", "yyyy-NN-nn", Ru));
        }

        [Fact]
        public void ReadFromStringFillsTheNodesOrGivesNull()
        {
            // ReadFromString returns the pattern split into nodes, with literal separators as
            // nodes of their own and each part holding the text it matched. Text with a separator
            // that differs from the format gives null.
            var nodes = Date.ReadFromString("2024-05-17", "yyyy-MM-dd", Ru, DateTimeStyles.None).ToArray();
            Assert.Equal(new[] { "2024", "05", "17" },
                nodes.Where(n => n.Kind != Date.DateTimePartKind.Literal).Select(n => n.ActualValue));
            Assert.Null(Date.ReadFromString("2024x05", "yyyy-MM", Ru, DateTimeStyles.None));
            Assert.Null(Date.ReadFromString("2024-05", "yyyy.MM", Ru, DateTimeStyles.None));
        }
    }
}
