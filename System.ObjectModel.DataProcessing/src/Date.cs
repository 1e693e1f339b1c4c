/*
 * Models a calendar date that may be a year only, a year and month, or a full date with time. It
 * keeps one DateTime plus a private bit set that records which parts are present. Formatting first
 * reduces a .NET-style pattern with UpdatePattern to the parts the instance has, then tokenizes it
 * into Node objects with the pattern InternalParse, then renders each node through the private
 * per-node ToString. Parsing tries DateTime.TryParseExact on the full pattern, then on patterns
 * reduced to year-month and to year, and the single-format Parse ends with a hand-written digit
 * reader that accepts zero for the nullable 'n' and 'N' parts. Comparison, equality and hashing
 * look only at the stored DateTime, and ToPlaceHolderString turns a pattern into an underscore
 * input mask.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace System.ObjectModel.DataProcessing
{
    using System.ObjectModel.DataProcessing.Properties;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Specifies date.
    /// </summary>
    [DebuggerDisplay(@"\{{ToString(),nq}\}")]
    public sealed class Date :
        IConvertible,
        IEquatable<Date>,
        IEquatable<DateTime>,
        IEquatable<object>,
        IComparable<Date>,
        IComparable<DateTime>,
        IComparable
    {
        /// <summary>Performance critical to inline across NGen image boundaries</summary>
        private const string PerformanceCritical = "Performance critical to inline across NGen image boundaries";

        /// <summary>
        /// Gets or sets the value that indicates the kind of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// One of the enumeration values that specifies a kind of the Date structure.
        /// The default is <see cref="DateTimeKind.YearMonthDay"/>.
        /// </value>
        private DateTimeKind Kind { get; set; }

        #region Fields

        /// <summary>
        /// Gets or sets the value of the data value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// The data value with a best presentation at the DateTime structure.
        /// </value>
        internal DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the year value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// An integer that represents a year.
        /// The default is <see cref="DateTime.Year"/>.
        /// </value>
        public int Year { get { return this.DateTime.Year; } }

        /// <summary>
        /// Gets or sets the month value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A one-based integer that represents a month.
        /// The default is null.
        /// </value>
        public int? Month
        {
            get
            {
                // Returns null unless the Month bit (2) is set in Kind, so a year-only instance
                // reports no month even though its DateTime holds January.
                if ((Kind & DateTimeKind.Month) != DateTimeKind.Month) return null;
                return this.DateTime.Month;
            }
        }

        /// <summary>
        /// Gets or sets the day value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A one-based integer that represents a day of month.
        /// The default is null.
        /// </value>
        public int? Day
        {
            get
            {
                // Only instances built with a day, or from a DateTime, have the Day bit (1); for
                // the Year and YearMonth kinds the stored first-of-month day is hidden.
                if ((Kind & DateTimeKind.Day) != DateTimeKind.Day) return null;
                return this.DateTime.Day;
            }
        }

        /// <summary>
        /// Gets or sets the hour value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A zero-based integer that represents an hour.
        /// The default is null.
        /// </value>
        public int? Hour
        {
            get
            {
                // Time parts are gated on the Day bit, since DateTimeKind has no time flag. A
                // YearMonth or Year instance yields null here, while new Date(y, m, d) yields 0
                // because its DateTime is at midnight.
                if ((Kind & DateTimeKind.Day) != DateTimeKind.Day) return null;
                return this.DateTime.Hour;
            }
        }

        /// <summary>
        /// Gets or sets the minute value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A zero-based integer that represents a minute.
        /// The default is null.
        /// </value>
        public int? Minute
        {
            get
            {
                // Same Day-bit gate as Hour: null for the Year and YearMonth kinds, the DateTime's
                // minute otherwise.
                if ((Kind & DateTimeKind.Day) != DateTimeKind.Day) return null;
                return this.DateTime.Minute;
            }
        }

        /// <summary>
        /// Gets or sets the second value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A zero-based integer that represents a second.
        /// The default is null.
        /// </value>
        public int? Second
        {
            get
            {
                // Same Day-bit gate: seconds exist only for the full-date kind.
                if ((Kind & DateTimeKind.Day) != DateTimeKind.Day) return null;
                return this.DateTime.Second;
            }
        }

        /// <summary>
        /// Gets or sets the millisecond value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// A zero-based integer that represents a millisecond.
        /// The default is null.
        /// </value>
        public int? Millisecond
        {
            get
            {
                // Same Day-bit gate; the value is the whole milliseconds of the stored DateTime, 0
                // to 999, and any finer ticks are not reported.
                if ((Kind & DateTimeKind.Day) != DateTimeKind.Day) return null;
                return this.DateTime.Millisecond;
            }
        }

        /// <summary>
        /// Gets or sets the day of week value of an instance of the Date structure.
        /// </summary>
        /// <value>
        /// An enumerated constant enumerated constant that specifies the day of week.
        /// The default is null.
        /// </value>
        public DayOfWeek? DayOfWeek
        {
            get
            {
                // A weekday exists only when month and day are both present, which means only for
                // the YearMonthDay kind. The private ToString reads DayOfWeek.Value for 'ddd' and
                // 'dddd', so those forms need a full date.
                if (Month == null || Day == null) return null;
                return this.DateTime.DayOfWeek;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current date.
        /// The default is a date is set to today's date with the time component
        /// set to midnight.
        /// </summary>
        /// <value>
        /// A Date object that is set to today's date and time.
        /// </value>
        public static Date Now { get { return new Date(DateTime.Now); } }

        /// <summary>
        /// Gets the current date.
        /// </summary>
        /// <value>
        /// A Date object that is set to today's date, with the time component set to 00:00:00.
        /// </value>
        public static Date Today { get { return new Date(DateTime.Today); } }

        #endregion

        public Date(int year, int month, int day)
        {
            // DateTime's constructor throws ArgumentOutOfRangeException for an invalid combination
            // such as 2021-02-30, so this constructor never stores an impossible date; the time
            // part is midnight.
            this.DateTime = new DateTime(year, month, day);
            Kind = DateTimeKind.YearMonthDay;
        }

        public Date(int year, int month)
        {
            // The day is pinned to 1, so the stored DateTime is the first of the month. With Kind
            // YearMonth the Day and time getters return null, but comparisons still see the first
            // day, so new Date(2021, 5) equals new Date(2021, 5, 1).
            this.DateTime = new DateTime(year, month, 1);
            Kind = DateTimeKind.YearMonth;
        }

        public Date(int year)
        {
            // January 1 of the year is stored; Kind Year hides month, day and time from the
            // getters and from formatting.
            this.DateTime = new DateTime(year, 1, 1);
            Kind = DateTimeKind.Year;
        }

        public Date(DateTime dt)
        {
            // The whole DateTime is kept, including its time of day and its System.DateTimeKind.
            // Hour through Millisecond and the 'K' and 'z' format parts report them, and Kind is
            // still the full-date value.
            this.DateTime = dt;
            Kind = DateTimeKind.YearMonthDay;
        }

        #region IConvertible

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent Boolean value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            // Each Boolean, numeric and character conversion forwards to DateTime's IConvertible
            // implementation with the provider unchanged, and DateTime throws InvalidCastException
            // for these target types.
            return ((IConvertible)this.DateTime).ToBoolean(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 8-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToByte(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to its equivalent Unicode character.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>A Unicode character equivalent to the value of this instance.</returns>
        char IConvertible.ToChar(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToChar(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent Decimal number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToDecimal(provider);
        }
        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent double-precision floating-point number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToDouble(provider);
        }
        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent single-precision floating-point number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToSingle(provider);
        }
        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 16-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToInt16(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 32-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToInt32(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 64-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToInt64(provider);
        }
        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 16-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        [CLSCompliant(false)]
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToUInt16(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 32-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        [CLSCompliant(false)]
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToUInt32(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 64-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        [CLSCompliant(false)]
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToUInt64(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to an equivalent 8-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The value of the DateTime.</returns>
        [CLSCompliant(false)]
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)this.DateTime).ToSByte(provider);
        }

        /// <summary>
        /// Converts the value of the current DateTime object to its equivalent DateTime representation.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information. This parameter is ignored.</param>
        /// <returns>The current DateTime instance.</returns>
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            // Returns the stored DateTime as is, so a Year or YearMonth instance converts to the
            // first day of its year or month at midnight. Convert.ToDateTime on a Date reaches
            // this method.
            return this.DateTime;
        }

        /// <summary>
        /// Converts the value of the current DateTime object to its equivalent TypeCode representation.
        /// </summary>
        /// <returns>The enumerated constant TypeCode.DateTime.</returns>
        TypeCode IConvertible.GetTypeCode()
        {
            // Reports TypeCode.DateTime, the same code a DateTime has, even though ToType still
            // answers a request for Date with this instance.
            return TypeCode.DateTime;
        }

        /// <summary>
        /// System.DateTime representation
        /// </summary>
        public DateTime ToDateTime()
        {
            // Gives the same value as the IConvertible path; for partial dates the hidden month or
            // day is 1 and the time is midnight.
            return this.DateTime;
        }

        /// <summary>
        /// Resolves a provider in steps: the provider itself as a DateTimeFormatInfo, then its
        /// GetFormat answer for DateTimeFormatInfo, then a CultureInfo (direct or through
        /// GetFormat) and that culture's DateTimeFormat. CultureInfo.InvariantCulture, for
        /// instance, succeeds at the GetFormat step.
        /// </summary>
        private static DateTimeFormatInfo ResolveDateTimeFormatInfo(IFormatProvider provider)
        {
            if (provider != null)
            {
                DateTimeFormatInfo result = provider as DateTimeFormatInfo;
                if (result == null)
                {
                    result = provider.GetFormat(typeof(DateTimeFormatInfo)) as DateTimeFormatInfo;
                    if (result == null)
                    {
                        CultureInfo cultureInfo = provider as CultureInfo;
                        if (cultureInfo == null)
                        {
                            cultureInfo = provider.GetFormat(typeof(CultureInfo)) as CultureInfo;
                        }
                        result = cultureInfo == null ? null : cultureInfo.DateTimeFormat;
                    }
                }
                // When every step yields nothing, and below when provider is null, the current
                // thread's UI culture is used, not CurrentCulture. Results from the overloads that
                // call this therefore follow CurrentUICulture.
                return result ?? Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
            }
            return Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
        }

        /// <summary>
        ///  Converts the value of an instance of the Date structure to its equivalent string representation using
        ///  the specified culture-specific format information.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A string that indicates the value of this instance of Date, as specified by provider.</returns>
        public string ToString(IFormatProvider provider)
        {
            // A null pattern makes UpdatePattern choose the default pattern for this Kind. Those
            // defaults quote every separator, so the provider changes little. For example, new
            // Date(2021, 5) renders as 2021-05.
            return ToString((string)null, ResolveDateTimeFormatInfo(provider));
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // A request for Date returns this same instance. Other targets go through DateTime's
            // ToType, which answers DateTime, String and Object from the stored value and throws
            // InvalidCastException for numeric types.
            if (conversionType == typeof(Date))
            {
                return this;
            }
            return ((IConvertible)this.DateTime).ToType(conversionType, provider);
        }

        /// <summary>
        /// Converts the value of an instance of the Date structure to its equivalent string representation.
        /// </summary>
        /// <returns>A string indicates the value of this instance of Date.</returns>
        public override string ToString()
        {
            // Uses DateTimeFormatInfo.CurrentInfo, which follows CurrentCulture, while
            // ToString(IFormatProvider) with a null provider falls back to CurrentUICulture. Both
            // use the Kind's default pattern; new Date(2021, 5, 8) gives
            // 2021-05-08T00:00:00.0000000, because 'K' prints nothing for an unspecified DateTime.
            return ToString((string)null, DateTimeFormatInfo.CurrentInfo);
        }

        #endregion


        #region Compare

        /// <summary>
        /// Compares objects
        /// </summary>
        /// <param name="x">First object to compare.</param>
        /// <param name="y">Second object to compare.</param>
        /// <returns>A signed number indicating the relative values of x and y.</returns>
        public static int Compare(Date x, Date y)
        {
            // Null sorts before any Date and two nulls are equal, so sorting a list with null
            // entries puts them first.
            if (null == (object)x && null == (object)y) return 0;
            if (null == (object)x) return -1;
            if (null == (object)y) return 1;
            if (ReferenceEquals(x, y)) return 0;
            // The result is DateTime.Compare of the stored values whether or not the kinds differ,
            // because equal DateTimes give 0 there too; Kind never changes the order. new
            // Date(2021), new Date(2021, 1) and new Date(2021, 1, 1) all compare equal, and new
            // Date(2021, 2) is greater than new Date(2021, 1, 31).
            return (!DateTime.Equals(x.DateTime, y.DateTime) || x.Kind != y.Kind) ? 
                DateTime.Compare(x.DateTime, y.DateTime) : 0;
        }

        /// <summary>
        /// Compares objects
        /// </summary>
        /// <param name="x">First object to compare.</param>
        /// <param name="y">Second object to compare.</param>
        /// <returns>A signed number indicating the relative values of x and y.</returns>

        public static int Compare(DateTime x, Date y)
        {
            // A null Date ranks below any DateTime, so the result is 1 when the DateTime is on the
            // left. Partial dates compare by their first-of-period DateTime.
            if (null == (object)y) return 1;
            return DateTime.Compare(x, y.DateTime);
        }

        /// <summary>
        /// Compares objects
        /// </summary>
        /// <param name="x">First object to compare.</param>
        /// <param name="y">Second object to compare.</param>
        /// <returns>A signed number indicating the relative values of x and y.</returns>
        public static int Compare(Date x, DateTime y)
        {
            // Mirror of the overload above: a null Date on the left yields -1 against any
            // DateTime.
            if (null == (object)x) return -1;
            return DateTime.Compare(x.DateTime, y);
        }

        #endregion

        #region Equals

        /// <summary>
        /// Indicates whether values of objects are equal.
        /// </summary>
        /// <param name="x">First object to compare</param>
        /// <param name="y">Second object to compare</param>
        /// <returns>A true if the values of objects are equal or if x and y are null; otherwise, false.</returns>
        public static bool Equals(Date x, Date y)
        {
            // Equality is Compare == 0, so it ignores Kind and treats two nulls as equal; the ==
            // and != operators and the instance Equals methods all route through here.
            return Compare(x, y) == 0;
        }

        /// <summary>
        /// Indicates whether values of objects are equal.
        /// </summary>
        /// <param name="x">First object to compare</param>
        /// <param name="y">Second object to compare</param>
        /// <returns>A true if the values of objects are equal or if x and y are null; otherwise, false.</returns>
        public static bool Equals(DateTime x, Date y)
        {
            // A null Date never equals a DateTime, because Compare returns 1 or -1 for it before
            // looking at values.
            return Compare(x, y) == 0;
        }

        /// <summary>
        /// Indicates whether values of objects are equal.
        /// </summary>
        /// <param name="x">First object to compare</param>
        /// <param name="y">Second object to compare</param>
        /// <returns>A true if the values of objects are equal or if x and y are null; otherwise, false.</returns>
        public static bool Equals(Date x, DateTime y)
        {
            return Compare(x, y) == 0;
        }

        #endregion


        #region IComparable<Date> Members

        public int CompareTo(Date other)
        {
            // Uses the static Compare with this instance on the left, so a null other yields 1.
            return Compare(this, other);
        }

        public int CompareTo(DateTime other)
        {
            // A partial date compares by its stored first-of-period value; new Date(2021) against
            // January 1, 2021 at midnight gives 0.
            return Compare(this, other);
        }

        public bool Equals(DateTime other)
        {
            // A year-only Date equals the DateTime for January 1 of that year at midnight, since
            // only the stored values are compared.
            return Equals(this, other);
        }

        #endregion

        #region IEquatable<Date> Members

        public bool Equals(Date other)
        {
            // Shares the static rule; this is never null here, so a null other is unequal.
            return Equals(this, other);
        }

        #endregion

        /// <summary>
        /// Converts the value of an instance of the Date structure to its 
        /// equivalent string place holder representation using the specified format and culture-specific format information.
        /// </summary>
        /// <param name="pattern">A string that specifies a format.</param>
        /// <param name="provider">
        /// Null - use the DateTimeFormatInfo.CurrentInfo property to obtain a DateTimeFormatInfo with 
        /// the formatting conventions of the current culture.
        /// </param>
        public static string ToPlaceHolderString(string pattern, DateTimeFormatInfo provider = null)
        {
            // Produces an input mask. Every numeric part becomes as many underscores as its
            // pattern has letters, separators become the provider's own separator strings, and
            // literals are copied. A null provider falls back to the current UI culture. No
            // UpdatePattern step runs, so the mask keeps every part of the pattern.
            provider = provider ?? Thread.CurrentThread.CurrentUICulture.DateTimeFormat;

            // The pattern goes through the same tokenizer as formatting, so a single-letter
            // standard format such as 'd' first expands to the provider's ShortDatePattern. With
            // the invariant culture, 'dd.MM.yyyy' yields __/__/____, because '.' is a
            // date-separator node.
            System.Collections.Generic.IEnumerable<Node> nodes = InternalParse(pattern, provider);
            StringBuilder builder = new StringBuilder();
            foreach (Node node in nodes)
            {
                if (node.Kind == DateTimePartKind.Literal)
                {
                    builder.Append(node.Value);
                }
                else if ((node.Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator)
                {
                    // Separator nodes ignore their own pattern character: a date separator written
                    // as '.' or '/' prints the provider's DateSeparator, and ':' prints its
                    // TimeSeparator.
                    builder.Append(
                        node.Kind == DateTimePartKind.TimeSeparator ? provider.TimeSeparator :
                        node.Kind == DateTimePartKind.DateSeparator ? provider.DateSeparator :
                        node.Value
                        );
                }
                else if (node.Kind == DateTimePartKind.Year)
                {
                    // Year patterns of one to five 'y' letters map to the same number of
                    // underscores; longer runs throw ArgumentOutOfRangeException naming the
                    // sequence through the resource message.
                    if (string.Equals(node.Value, "y"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "yy"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else if (string.Equals(node.Value, "yyy"))
                    {
                        builder.Append(new string('_', 3));
                    }
                    else if (string.Equals(node.Value, "yyyy"))
                    {
                        builder.Append(new string('_', 4));
                    }
                    else if (string.Equals(node.Value, "yyyyy"))
                    {
                        builder.Append(new string('_', 5));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if ((node.Kind & DateTimePartKind.Month) == DateTimePartKind.Month)
                {
                    // The bit test also matches Month|Nullable, so 'N' nodes land here.
                    // Non-nullable months allow only 'M' and 'MM', and a textual 'MMM' or 'NNN'
                    // run throws ArgumentOutOfRangeException, since the tokenizer types 'NNN' as
                    // plain Month.
                    if ((node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable)
                    {
                        if (string.Equals(node.Value, "M"))
                        {
                            builder.Append(new string('_', 1));
                        }
                        else if (string.Equals(node.Value, "MM"))
                        {
                            builder.Append(new string('_', 2));
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException(
                                "i", 
                                String.Format(
                                Resources.Arg_InvalidSequence, 
                                node.Value
                                ));
                        }
                    }
                    else if (string.Equals(node.Value, "N"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "NN"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if ((node.Kind & DateTimePartKind.Day) == DateTimePartKind.Day)
                {
                    // 'n' and 'nn' nodes carry Day|Nullable and reach the second branch. Runs of
                    // three or more 'n' were turned into plain Day by the tokenizer and, like
                    // 'ddd', throw here.
                    if ((node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable)
                    {
                        if (string.Equals(node.Value, "d"))
                        {
                            builder.Append(new string('_', 1));
                        }
                        else if (string.Equals(node.Value, "dd"))
                        {
                            builder.Append(new string('_', 2));
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException(
                                "i", 
                                String.Format(
                                Resources.Arg_InvalidSequence, 
                                node.Value
                                ));
                        }
                    }
                    else if (string.Equals(node.Value, "n"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "nn"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if (node.Kind == DateTimePartKind.Hour)
                {
                    // Both the 24-hour 'H' forms and the 12-hour 'h' forms give one or two
                    // underscores, so the mask looks the same for either clock.
                    if (string.Equals(node.Value, "H"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "HH"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else if (string.Equals(node.Value, "h"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "hh"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if (node.Kind == DateTimePartKind.Minute)
                {
                    if (string.Equals(node.Value, "m"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "mm"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if (node.Kind == DateTimePartKind.Second)
                {
                    if (string.Equals(node.Value, "s"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "ss"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else if (node.Kind == DateTimePartKind.Millisecond)
                {
                    // Fraction specifiers 'f' to 'fffffff' map to one underscore per letter, up to
                    // seven, which is the tick precision of DateTime. An 'F' run is also
                    // Millisecond kind but matches none of these values and throws.
                    if (string.Equals(node.Value, "f"))
                    {
                        builder.Append(new string('_', 1));
                    }
                    else if (string.Equals(node.Value, "ff"))
                    {
                        builder.Append(new string('_', 2));
                    }
                    else if (string.Equals(node.Value, "fff"))
                    {
                        builder.Append(new string('_', 3));
                    }
                    else if (string.Equals(node.Value, "ffff"))
                    {
                        builder.Append(new string('_', 4));
                    }
                    else if (string.Equals(node.Value, "fffff"))
                    {
                        builder.Append(new string('_', 5));
                    }
                    else if (string.Equals(node.Value, "ffffff"))
                    {
                        builder.Append(new string('_', 6));
                    }
                    else if (string.Equals(node.Value, "fffffff"))
                    {
                        builder.Append(new string('_', 7));
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(
                            "i", 
                            String.Format(
                            Resources.Arg_InvalidSequence, 
                            node.Value
                            ));
                    }
                }
                else
                {
                    // Reached for Period ('g'), TimeZone ('K'), AMOrPM ('t') and HoursOffset ('z')
                    // nodes, which have no mask form.
                    throw new NotImplementedException(String.Format(
                        Resources.Arg_UnsupportedSequence, 
                        node.Value
                        ));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Maps a single pattern character to its part kind. Lower 'n' and upper 'N' are nullable
        /// day and month parts, which accept zero when parsed by the manual reader and print 0 when
        /// the part is missing. '.' and '/' both mean the date separator.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<char, DateTimePartKind> CharToDateTimePartKind =
            new SortedDictionary<char, DateTimePartKind>()
                {
                    {'d', DateTimePartKind.Day},
                    {'n', DateTimePartKind.Day | DateTimePartKind.Nullable},
                    {'f', DateTimePartKind.Millisecond},
                    {'F', DateTimePartKind.Millisecond},
                    {'g', DateTimePartKind.Period},
                    {'h', DateTimePartKind.Hour},
                    {'H', DateTimePartKind.Hour},
                    {'K', DateTimePartKind.TimeZone},
                    {'m', DateTimePartKind.Minute},
                    {'M', DateTimePartKind.Month},
                    {'N', DateTimePartKind.Month | DateTimePartKind.Nullable},
                    {'s', DateTimePartKind.Second},
                    {'t', DateTimePartKind.AMOrPM},
                    {'y', DateTimePartKind.Year},
                    {'z', DateTimePartKind.HoursOffset},
                    {':', DateTimePartKind.TimeSeparator},
                    {'/', DateTimePartKind.DateSeparator},
                    {'.', DateTimePartKind.DateSeparator}
                };

        /// <summary>
        /// Splits a pattern into Node objects in order: one node per run of a specifier letter, one
        /// per separator character, and merged literal text. For example, 'dd.MM.yyyy' gives five
        /// nodes: dd, '.', MM, '.' and yyyy. yyyy'-'MM gives yyyy, a literal '-' and MM.
        /// </summary>
        private static IEnumerable<Node> InternalParse(string format, DateTimeFormatInfo provider)
        {
            if (format == null) 
                throw new ArgumentNullException("format");
            if (provider == null) 
                throw new ArgumentNullException("provider");

            // Trimming means ' d ' still counts as the standard 'd' format, and surrounding spaces
            // never become literal nodes.
            format = format.Trim();
            // Single-character standard formats expand to the provider's patterns before
            // tokenizing. 'Y', 'M', 'O' and 'R' match in either case, so 'm' means MonthDayPattern
            // and 'y' means YearMonthPattern; a lone custom specifier must be written as, for
            // example, '%y'. Any other string is kept as a custom pattern.
            format = string.Equals(format, "d", StringComparison.Ordinal) ?
                provider.ShortDatePattern :
                   string.Equals(format, "D", StringComparison.Ordinal) ?
                provider.LongDatePattern :
                       string.Equals(format, "f", StringComparison.Ordinal) ?
                provider.LongDatePattern + " " + provider.ShortTimePattern :
                           string.Equals(format, "F", StringComparison.Ordinal) ?
                provider.FullDateTimePattern :
                               string.Equals(format, "g", StringComparison.Ordinal) ?
                provider.ShortDatePattern + " " +
                provider.ShortTimePattern :
                                   string.Equals(format, "G", StringComparison.Ordinal) ?
                provider.ShortDatePattern + " " +
                provider.LongTimePattern :
                                       string.Equals(format, "s", StringComparison.Ordinal) ?
                provider.SortableDateTimePattern :
                                           string.Equals(format, "t", StringComparison.Ordinal) ?
                provider.ShortTimePattern :
                                               string.Equals(format, "T", StringComparison.Ordinal) ?
                provider.LongTimePattern :
                                                   string.Equals(format, "u", StringComparison.Ordinal) ?
                provider.UniversalSortableDateTimePattern :
                                                       string.Equals(format, "U", StringComparison.Ordinal) ?
                provider.FullDateTimePattern :
                                                           string.Equals(format, "Y", StringComparison.OrdinalIgnoreCase) ?
                provider.YearMonthPattern :
                                                               string.Equals(format, "M", StringComparison.OrdinalIgnoreCase) ?
                provider.MonthDayPattern :
                                                                   string.Equals(format, "O", StringComparison.OrdinalIgnoreCase) ?
                "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK" :
                                                                       string.Equals(format, "R", StringComparison.OrdinalIgnoreCase) ?
                provider.RFC1123Pattern :
                                                                       format;

            // Node.Value is mutable, so text that follows a literal is appended to items.Last
            // instead of starting a new node.
            var items = new LinkedList<Node>();
            using (StringReader reader = new StringReader(format))
            {
                int i;
                // i holds the current character as an int and becomes -1 at end of input. Each
                // case reads its own next character, so the loop has no increment, and a case that
                // consumes the last character ends the loop.
                for (i = reader.Read(); i != -1; )
                {
                    switch (i)
                    {
                        case '.':
                        case '/':
                        case ':':
                            {
                                // Each separator character is its own node even when repeated, so
                                // '::' gives two TimeSeparator nodes.
                                items.AddLast(new Node(string.Empty + (char)i, CharToDateTimePartKind[(char)i]));
                                i = reader.Read();
                                break;
                            }
                        // Each of these letters starts a run, and a run of one repeated letter
                        // becomes one node. 'yyyy' is a single Year node with value 'yyyy', and
                        // 'yyMM' becomes 'yy' and 'MM'.
                        case 'd':
                        case 'f':
                        case 'g':
                        case 'h':
                        case 'm':
                        case 'M':
                        case 'n':
                        case 's':
                        case 't':
                        case 'y':
                        case 'z':
                        case 'D':
                        case 'F':
                        case 'N':
                        case 'H':
                        case 'K':
                            {
                                StringBuilder tb = new StringBuilder();
                                int old = i;
                                while (i != -1)
                                {
                                    tb.Append((char)i);
                                    i = reader.Read();
                                    // The run ends at the first different character or at end of
                                    // input (-1); that character stays in i and is handled by the
                                    // next pass of the outer loop.
                                    if (i != old)
                                    {
                                        // Runs of three or more 'n' or 'N' become plain Day or
                                        // Month kinds, so 'nnn'/'nnnn' print weekday names and
                                        // 'NNN'/'NNNN' print month names through the non-nullable
                                        // renderer branches. Only 'n', 'nn', 'N' and 'NN' stay
                                        // Nullable.
                                        if (old == 'n' && tb.Length > 2) old = 'd';
                                        if (old == 'N' && tb.Length > 2) old = 'M';
                                        // The kind is looked up by the run's letter. 'D' is in the
                                        // case list but has no dictionary entry, so an unquoted
                                        // 'D' run makes this indexer throw KeyNotFoundException.
                                        items.AddLast(new Node(tb.ToString(), CharToDateTimePartKind[(char)old]));
                                        break;
                                    }
                                }
                                break;
                            }
                        case '"':
                        case '\'':
                            {
                                StringBuilder builder = new StringBuilder();
                                int o = i;
                                i = reader.Read();
                                // Quoted text runs to the next quote of the same kind, so a single
                                // quote may sit inside double quotes and the reverse. An unclosed
                                // quote takes the rest of the pattern.
                                while (i != -1 && i != o)
                                {
                                    builder.Append((char)i);
                                    i = reader.Read();
                                }
                                // Skips the closing quote. At end of input StringReader.Read keeps
                                // returning -1, which ends the outer loop.
                                i = reader.Read();
                                // An empty pair of quotes still adds a literal node with empty
                                // text, or extends the previous literal with nothing.
                                if (items.Last != null && items.Last.Value.Kind == DateTimePartKind.Literal)
                                {
                                    items.Last.Value.Value += builder.ToString();
                                }
                                else
                                {
                                    items.AddLast(new Node(builder.ToString(), DateTimePartKind.Literal));
                                }
                                break;
                            }
                        case '\\':
                            {
                                // A backslash makes the next character literal, whatever it is; a
                                // trailing backslash is dropped because i is -1 and the loop ends.
                                i = reader.Read();
                                if (i == -1)
                                    break;
                                if (items.Last != null && items.Last.Value.Kind == DateTimePartKind.Literal)
                                {
                                    items.Last.Value.Value += (char)i;
                                }
                                else
                                {
                                    items.AddLast(new Node(string.Empty + (char)i, DateTimePartKind.Literal));
                                }
                                i = reader.Read();
                                break;
                            }
                        case '%':
                            {
                                // A '%' at the very end adds nothing, and the loop ends on -1.
                                i = reader.Read();
                                if (i == -1)
                                    break;
                                // The character after '%' is one custom specifier, never a standard format.
                                DateTimePartKind kind;
                                items.AddLast(new Node(string.Empty + (char)i,
                                    CharToDateTimePartKind.TryGetValue((char)i, out kind) ? kind : DateTimePartKind.Literal));
                                i = reader.Read();
                                break;
                            }
                        default:
                            {
                                // Everything else is literal text, including letters outside the
                                // specifier set such as 'T' or 'G' and spaces or dashes, and it
                                // merges with a preceding literal.
                                if (items.Last != null && items.Last.Value.Kind == DateTimePartKind.Literal)
                                {
                                    items.Last.Value.Value += (char) i;
                                }
                                else
                                {
                                    items.AddLast(new Node(string.Empty + (char) i, DateTimePartKind.Literal));
                                }

                                i = reader.Read();
                                break;
                            }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Represents a part of a date format pattern.
        /// </summary>
        [DebuggerDisplay(@"\{{Active}: {Kind},'{ActualValue}'\}")]
        public class Node
        {
            /// <summary>
            /// Gets actual value of node.
            /// </summary>
            public string ActualValue { get; set; }
            /// <summary>
            /// Gets value of node.
            /// </summary>
            public string Value { get; set; }
            /// <summary>
            /// Get kind of node.
            /// </summary>
            public DateTimePartKind Kind { get; private set; }
            /// <summary>
            /// Gets or sets value indicates the node is active.
            /// </summary>
            public bool Active { get; set; }

            /// <summary>
            /// New nodes start inactive. UpdatePattern relies on this, because it only ever sets
            /// Active to true for parts it keeps. ActualValue stays null until ReadFromString fills
            /// it.
            /// </summary>
            public Node(string value, DateTimePartKind kind)
            {
                Value = value;
                Kind = kind;
                Active = false;
            }
        }

        /// <summary>
        /// Converts the value of an instance of the Date structure to its equivalent string representation using the specified format part and culture-specific format information.
        /// </summary>
        /// <param name="node">A node that specifies a part of the format.</param>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>A string that indicates the part of this instance of Date, as specified by the node and provider.</returns>
        private string ToString(Node node, DateTimeFormatInfo provider)
        {
            // Renders one node from this instance's values, called once per node by
            // ToString(string, DateTimeFormatInfo) after UpdatePattern has dropped parts the Kind
            // lacks. In that flow the non-nullable month and day branches run only when those
            // values exist.
            if (node.Kind == DateTimePartKind.Literal)
            {
                return node.Value;
            }
            // The separator text comes from the provider, not the pattern, so 'dd.MM.yyyy' prints
            // '/' between parts for a culture whose DateSeparator is '/'.
            if ((node.Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator)
            {
                return
                    node.Kind == DateTimePartKind.TimeSeparator ? provider.TimeSeparator :
                    node.Kind == DateTimePartKind.DateSeparator ? provider.DateSeparator :
                    node.Value;
            }
            if (node.Kind == DateTimePartKind.Year)
            {
                // Year % 100 feeds the one- and two-letter forms: 2007 gives '7' for 'y' and '07'
                // for 'yy'. Three to five letters pad the full year, so 'yyyyy' gives '02007'.
                int y = Year % 100;
                if (string.Equals(node.Value, "y"))
                {
                    return string.Format("{0}", y);
                }
                else if (string.Equals(node.Value, "yy"))
                {
                    return string.Format("{0:D2}", y);
                }
                else if (string.Equals(node.Value, "yyy"))
                {
                    return string.Format("{0:D3}", Year);
                }
                else if (string.Equals(node.Value, "yyyy"))
                {
                    return string.Format("{0:D4}", Year);
                }
                else if (string.Equals(node.Value, "yyyyy"))
                {
                    return string.Format("{0:D5}", Year);
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if ((node.Kind & DateTimePartKind.Month) == DateTimePartKind.Month)
            {
                // Non-nullable forms read Month.Value, and the name forms index the provider's
                // 13-entry name arrays at Month - 1, so March uses index 2. 'NNN' and 'NNNN'
                // arrive here because the tokenizer retypes them as plain Month.
                if ((node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable)
                {
                    if (string.Equals(node.Value, "M"))
                    {
                        return string.Format("{0}", Month.Value);
                    }
                    else if (string.Equals(node.Value, "MM"))
                    {
                        return string.Format("{0:D2}", Month.Value);
                    }
                    else if (string.Equals(node.Value, "MMM"))
                    {
                        return string.Format("{0}", provider.AbbreviatedMonthNames[Month.Value-1]);
                    }
                    else if (string.Equals(node.Value, "NNN"))
                    {
                        return string.Format("{0}", provider.AbbreviatedMonthNames[Month.Value-1]);
                    }
                    else if (string.Equals(node.Value, "MMMM"))
                    {
                        return string.Format("{0}", provider.MonthNames[Month.Value-1]);
                    }
                    else if (string.Equals(node.Value, "NNNN"))
                    {
                        return string.Format("{0}", provider.MonthNames[Month.Value-1]);
                    }
                    throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
                }
                else
                {
                    // Nullable forms print 0 when the month is absent, so a year-only value
                    // formatted with 'NN' shows '00'.
                    if (string.Equals(node.Value, "N"))
                    {
                        return string.Format("{0}", Month.GetValueOrDefault());
                    }
                    else if (string.Equals(node.Value, "NN"))
                    {
                        return string.Format("{0:D2}", Month.GetValueOrDefault());
                    }
                    throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
                }
            }
            if ((node.Kind & DateTimePartKind.Day) == DateTimePartKind.Day)
            {
                if ((node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable)
                {
                    if (string.Equals(node.Value, "d"))
                    {
                        // Day.Value and DayOfWeek.Value need the full-date kind. 'nnn' and 'nnnn'
                        // arrive as plain Day kind and print abbreviated and full weekday names
                        // like 'ddd' and 'dddd', indexed by the DayOfWeek number with Sunday as 0.
                        return string.Format("{0}", Day.Value);
                    }
                    else if (string.Equals(node.Value, "dd"))
                    {
                        return string.Format("{0:D2}", Day.Value);
                    }
                    else if (string.Equals(node.Value, "nnn"))
                    {
                        return string.Format("{0}", provider.AbbreviatedDayNames[(int)this.DayOfWeek.Value]);
                    }
                    else if (string.Equals(node.Value, "ddd"))
                    {
                        return string.Format("{0}", provider.AbbreviatedDayNames[(int)this.DayOfWeek.Value]);
                    }
                    else if (string.Equals(node.Value, "dddd"))
                    {
                        return string.Format("{0}", provider.DayNames[(int)this.DayOfWeek.Value]);
                    }
                    else if (string.Equals(node.Value, "nnnn"))
                    {
                        return string.Format("{0}", provider.DayNames[(int)this.DayOfWeek.Value]);
                    }
                    throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
                }
                else
                {
                    if (string.Equals(node.Value, "n"))
                    {
                        // Absent days print as 0, so 'nn' on a YearMonth value gives '00'.
                        return string.Format("{0}", Day.GetValueOrDefault(0));
                    }
                    else if (string.Equals(node.Value, "nn"))
                    {
                        return string.Format("{0:D2}", Day.GetValueOrDefault(0));
                    }
                    throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
                }
            }
            if (node.Kind == DateTimePartKind.Hour)
            {
                // Missing time parts read as 0 through GetValueOrDefault. The 12-hour forms map 0
                // and 12 to 12, 13 to 1 and 23 to 11.
                int h = Hour.GetValueOrDefault();
                if (string.Equals(node.Value, "H"))
                {
                    return string.Format("{0}", h);
                }
                else if (string.Equals(node.Value, "HH"))
                {
                    return string.Format("{0:D2}", h);
                }
                else if (string.Equals(node.Value, "h"))
                {
                    return string.Format("{0}", h%12 == 0 ? 12 : h%12);
                }
                else if (string.Equals(node.Value, "hh"))
                {
                    return string.Format("{0:D2}", h%12 == 0 ? 12 : h%12);
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.Minute)
            {
                if (string.Equals(node.Value, "m"))
                {
                    return string.Format("{0}", Minute.GetValueOrDefault());
                }
                else if (string.Equals(node.Value, "mm"))
                {
                    return string.Format("{0:D2}", Minute.GetValueOrDefault());
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.Second)
            {
                if (string.Equals(node.Value, "s"))
                {
                    return string.Format("{0}", Second.GetValueOrDefault());
                }
                else if (string.Equals(node.Value, "ss"))
                {
                    return string.Format("{0:D2}", Second.GetValueOrDefault());
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.Millisecond)
            {
                // Only milliseconds are used. 'f' and 'ff' take leading digits by integer
                // division, so 457 gives '4' and '45'. Four to seven letters print the three
                // millisecond digits followed by zeros, so 'fffffff' of 457 ms gives '4570000'
                // whatever sub-millisecond ticks the DateTime holds.
                int ml = Millisecond.GetValueOrDefault();
                if (string.Equals(node.Value, "f"))
                {
                    return string.Format("{0:D1}", ml/100);
                }
                else if (string.Equals(node.Value, "ff"))
                {
                    return string.Format("{0:D2}", ml / 10);
                }
                else if (string.Equals(node.Value, "fff"))
                {
                    return string.Format("{0:D3}", ml);
                }
                else if (string.Equals(node.Value, "ffff"))
                {
                    return string.Format("{0:D3}0", ml);
                }
                else if (string.Equals(node.Value, "fffff"))
                {
                    return string.Format("{0:D3}00", ml);
                }
                else if (string.Equals(node.Value, "ffffff"))
                {
                    return string.Format("{0:D3}000", ml);
                }
                else if (string.Equals(node.Value, "fffffff"))
                {
                    return string.Format("{0:D3}0000", ml);
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.TimeZone)
            {
                if (string.Equals(node.Value, "K"))
                {
                    // '%K' is used because a lone 'K' would be read by DateTime as a standard
                    // format string. A DateTime of unspecified kind, such as one from the
                    // year/month/day constructors, prints nothing here.
                    return DateTime.ToString("%K");
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.AMOrPM)
            {
                if (string.Equals(node.Value, "t"))
                {
                    // 'tt' is already two characters, so it needs no '%' prefix; both forms use
                    // the provider's AM and PM designators.
                    return DateTime.ToString("%t", provider);
                }
                else if (string.Equals(node.Value, "tt"))
                {
                    return DateTime.ToString("tt", provider);
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            if (node.Kind == DateTimePartKind.HoursOffset)
            {
                if (string.Equals(node.Value, "z"))
                {
                    // The offset forms call DateTime.ToString without the provider, and '%z' is
                    // needed for the same single-character reason as '%K'.
                    return DateTime.ToString("%z");
                }
                else if (string.Equals(node.Value, "zz") || string.Equals(node.Value, "zzz"))
                {
                    return DateTime.ToString(node.Value);
                }
                throw new ArgumentOutOfRangeException("node", String.Format(Resources.Arg_InvalidSequence, node.Value));
            }
            // Period ('g') nodes and any other unhandled kind end here with
            // NotImplementedException.
            throw new NotImplementedException(String.Format(Resources.Arg_UnsupportedSequence, node.Value));
        }

        /// <summary>
        /// Converts the value of an instance of the Date structure to its equivalent string representation using the specified format.
        /// </summary>
        /// <param name="format">A string that specifies a format.</param>
        /// <returns>A string indicates the value of this instance of Date, as specified by format.</returns>
        public string ToString(string format)
        {
            // Uses CurrentUICulture's DateTimeFormat. The format passes through UpdatePattern, so
            // for a YearMonth value 'dd.MM.yyyy' renders month and year only.
            return ToString(format, Thread.CurrentThread.CurrentUICulture.DateTimeFormat);
        }

        /// <summary>
        /// Twelve genitive month names, indexed by Month - 1; only ToLongDateString reads them, for
        /// Russian-language cultures.
        /// </summary>
        private static readonly string[] MonthGenitiveNames = 
            new[]
                {
                    "Января",
                    "Февраля",
                    "Марта",
                    "Апреля",
                    "Мая",
                    "Июня",
                    "Июля",
                    "Августа",
                    "Сентября",
                    "Октября",
                    "Ноября",
                    "Декабря"
                };

        public string ToString(string format, string culture)
        {
            // A null or empty name means the current UI culture. Any other name goes to
            // CultureInfo.GetCultureInfo, which throws CultureNotFoundException for an unknown
            // name.
            return ToString(format, string.IsNullOrEmpty(culture) ? Thread.CurrentThread.CurrentUICulture.DateTimeFormat : CultureInfo.GetCultureInfo(culture).DateTimeFormat);
        }

        public string ToString(string format, CultureInfo culture)
        {
            // A null culture falls back to the current UI culture's DateTimeFormat, as in the
            // string overload.
            return ToString(format, culture == null ? Thread.CurrentThread.CurrentUICulture.DateTimeFormat : culture.DateTimeFormat);
        }

        public string ToShortDateString()
        {
            // 'd' expands to the culture's ShortDatePattern inside the tokenizer; for partial
            // kinds UpdatePattern then cuts it down to the parts this instance has.
            return ToString("d", Thread.CurrentThread.CurrentUICulture.DateTimeFormat);
        }

        public string ToLongDateString(CultureInfo culture)
        {
            // Russian is detected by TwoLetterISOLanguageName 'ru' in any case. The long form is
            // built by hand: day, MonthGenitiveNames[Month - 1], year and the suffix in the format
            // string. The 8th of March 2021 prints 8, then MonthGenitiveNames[2], then 2021.
            // Year-month values use the culture's MonthNames, and year-only values print the year
            // with the suffix.
            if (culture != null && string.Equals(culture.TwoLetterISOLanguageName, "RU", StringComparison.OrdinalIgnoreCase))
            {
                if (Year > 0 && Month != null && Day != null)
                {
                    return string.Format("{0} {1} {2} г.", Day, MonthGenitiveNames[Month.Value - 1], Year);
                }
                if (Year > 0 && Month != null && Day == null)
                {
                    return string.Format("{0} {1} г.", culture.DateTimeFormat.MonthNames[Month.Value - 1], Year);
                }
                if (Year > 0 && Month == null)
                {
                    return string.Format("{0} г.", Year);
                }
                return null;
            }
            // Other cultures, including a null culture, use the standard 'D' pattern; for null,
            // ToString(string, CultureInfo) then chooses the current UI culture.
            return ToString("D", culture);
        }

        public string ToLongDateString()
        {
            // Uses CurrentUICulture, so a Russian UI culture gets the hand-built form above.
            return ToLongDateString(Thread.CurrentThread.CurrentUICulture);
        }

        public string ToLongDateString(string culture)
        {
            // Null or empty names choose the current UI culture; others are resolved by
            // GetCultureInfo and may throw CultureNotFoundException.
            return string.IsNullOrEmpty(culture) ?
                ToLongDateString(Thread.CurrentThread.CurrentUICulture) :
                ToLongDateString(CultureInfo.GetCultureInfo(culture));
        }

        private static string ToString(IList<Node> e)
        {
            // Rebuilds a pattern string from the nodes UpdatePattern left Active, skipping the
            // others. Non-literal nodes are written with their original specifier text, so nodes
            // yyyy, '-', MM give yyyy\-MM, a valid pattern again.
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < e.Count; i ++)
            {
                // Each character of literal text is escaped, so the pattern read again keeps it literal.
                if (e[i].Active)
                builder.Append(e[i].Kind == DateTimePartKind.Literal
                    ? string.Concat(Array.ConvertAll(e[i].Value.ToCharArray(), c => "\\" + c))
                    : e[i].Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Inside Date this private enum hides System.DateTimeKind. Its bits record which parts are
        /// present: Day 1, Month 2, Year 4. The constructors set only Year (4), YearMonth (6) or
        /// YearMonthDay (7), and the getters test single bits.
        /// </summary>
        [Flags]
        private enum DateTimeKind
        {
            Year = 4,
            Month = 2,
            Day = 1,
            YearMonth = Month | Year,
            YearMonthDay = Day | YearMonth,
        }

        private static string UpdatePattern(string format, DateTimeFormatInfo provider, DateTimeKind kind)
        {
            // Null or empty formats get a default for the kind. YearMonthDay uses a round-trip
            // style pattern, YearMonth uses yyyy'-'MM and Year uses yyyy. All of them quote their
            // separators, so they render the same in any culture.
            format = string.IsNullOrEmpty(format) ?
                (kind == DateTimeKind.YearMonthDay ?
                    "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK" :
                    kind == DateTimeKind.YearMonth ?
                        "yyyy'-'MM" :
                        "yyyy") : format;

            // A null provider falls back to the UI culture for this tokenizing only.
            // ToString(string, DateTimeFormatInfo) passes the same provider to InternalParse
            // again, and that call throws ArgumentNullException for null.
            Node[] nodes = InternalParse(format, provider ?? Thread.CurrentThread.CurrentUICulture.DateTimeFormat).ToArray();

            // YearMonth pass, in pattern order. Year nodes, every month node and nullable day
            // nodes are kept. A date separator is kept when the node before it is kept and is not
            // a separator, and the separator is not last. A literal is kept when the node before
            // it is a kept non-literal. Time separators are never kept. So 'dd.MM.yyyy' keeps MM,
            // the second '.' and yyyy, giving 'MM.yyyy'.
            if (kind == DateTimeKind.YearMonth)
            {
                for (int j = 0; j < nodes.Length; j++)
                {
                    if (nodes[j].Kind == DateTimePartKind.Year)
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    if ((nodes[j].Kind & DateTimePartKind.Month) == DateTimePartKind.Month)
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    // The nullable 'n' day is kept because it renders as 0 for a YearMonth value,
                    // whereas plain 'd' is dropped.
                    if (nodes[j].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    if ((nodes[j].Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator)
                    {
                        if (nodes[j].Kind == DateTimePartKind.DateSeparator &&
                            j > 0 && (nodes[j - 1].Kind & DateTimePartKind.Separator) != DateTimePartKind.Separator && nodes[j - 1].Active &&
                            j != nodes.Length - 1)
                        {
                            nodes[j].Active = true;
                        }
                        continue;
                    }
                    if (nodes[j].Kind == DateTimePartKind.Literal )
                    {
                        if (j > 0 && nodes[j - 1].Kind != DateTimePartKind.Literal && nodes[j - 1].Active)
                        {
                            nodes[j].Active = true;
                        }
                        continue;
                    }
                    // Any other part at index 0, such as a leading 'dd' or 'HH', stays inactive.
                    if (j > 0)
                    {
                        // When the previous node is a kept literal, that literal survives only if
                        // a year, plain month or nullable day follows later; otherwise it is
                        // dropped. On this path the current node itself stays inactive. For
                        // 'yyyy-MM-dd' the '-' before dd is dropped, leaving yyyy, '-', MM.
                        if (nodes[j-1].Kind == DateTimePartKind.Literal && nodes[j-1].Active)
                        {
                            int c = j+1;
                            bool year = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Year)
                                {
                                    year = true;
                                    break;
                                }
                                else if (nodes[c].Kind == DateTimePartKind.Month)
                                {
                                    year = true;
                                    break;
                                }
                                else if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                {
                                    year = true;
                                    break;
                                }
                            }
                            if (!year)
                            {
                                nodes[j-1].Active = false;
                            }
                            continue;
                        }
                        // An hour is kept only when a nullable day appears anywhere in the pattern
                        // and the hour does not follow a kept literal. In 'yyyy.MM.nn.HH' the hour
                        // stays, and in 'dd.MM.yyyy HH' it is dropped.
                        if (nodes[j].Kind == DateTimePartKind.Hour)
                        {
                            int c = j+1;
                            bool day = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                {
                                    day = true;
                                    break;
                                }
                            }
                            if (day)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                    {
                                        day = true;
                                        break;
                                    }
                                }
                                if (day)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                            continue;
                        }
                        // A minute is kept only when an hour node is already Active. Active is set
                        // in pattern order, so that hour must come earlier in the pattern.
                        if (nodes[j].Kind == DateTimePartKind.Minute)
                        {
                            int c = j+1;
                            bool hour = false;
                            for (; c < nodes.Length; c ++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Hour && nodes[c].Active)
                                {
                                    hour = true;
                                    break;
                                }
                            }
                            if (hour)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == DateTimePartKind.Hour && nodes[c].Active)
                                    {
                                        hour = true;
                                        break;
                                    }
                                }
                                if (hour)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                            continue;
                        }
                        // Seconds follow the same rule with an already kept minute.
                        if (nodes[j].Kind == DateTimePartKind.Second)
                        {
                            int c = j+1;
                            bool minute = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Minute && nodes[c].Active)
                                {
                                    minute = true;
                                    break;
                                }
                            }
                            if (minute)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == DateTimePartKind.Minute && nodes[c].Active)
                                    {
                                        minute = true;
                                        break;
                                    }
                                }
                                if (minute)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                        }
                    }
                }
                // Walks back from the end, clearing separators and inactive nodes until the first
                // kept non-separator. The rebuilt pattern never ends in a separator, while a kept
                // literal at the end, such as a suffix after the year, survives.
                for (int j = nodes.Length - 1; j >= 0 && ((nodes[j].Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator || !nodes[j].Active); j--)
                {
                    nodes[j].Active = false;
                }
                // The rebuilt pattern escapes literal characters, so tokenizing it again
                // reproduces exactly the kept nodes.
                return ToString(nodes);
            }
            // Year pass: the same rules as above, except that only nullable 'N' month nodes are
            // kept and the literal look-ahead accepts a year, nullable month or nullable day. With
            // 'dd.MM.yyyy' only yyyy survives; with 'nn.NN.yyyy' all five nodes do.
            if (kind == DateTimeKind.Year)
            {
                for (int j = 0; j < nodes.Length; j++)
                {
                    if (nodes[j].Kind == DateTimePartKind.Year)
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    if (nodes[j].Kind == (DateTimePartKind.Month | DateTimePartKind.Nullable))
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    if (nodes[j].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                    {
                        nodes[j].Active = true;
                        continue;
                    }
                    if ((nodes[j].Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator)
                    {
                        if (nodes[j].Kind == DateTimePartKind.DateSeparator &&
                            j > 0 && (nodes[j - 1].Kind & DateTimePartKind.Separator) != DateTimePartKind.Separator && nodes[j - 1].Active &&
                            j != nodes.Length - 1)
                        {
                            nodes[j].Active = true;
                        }
                        continue;
                    }
                    if (nodes[j].Kind == DateTimePartKind.Literal)
                    {
                        if (j > 0 && nodes[j - 1].Kind != DateTimePartKind.Literal && nodes[j - 1].Active)
                        {
                            nodes[j].Active = true;
                        }
                        continue;
                    }
                    if (j > 0)
                    {

                        if (nodes[j-1].Kind == DateTimePartKind.Literal && nodes[j-1].Active)
                        {
                            int c = j+1;
                            bool year = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Year)
                                {
                                    year = true;
                                    break;
                                }
                                else if (nodes[c].Kind == (DateTimePartKind.Month | DateTimePartKind.Nullable))
                                {
                                    year = true;
                                    break;
                                }
                                else if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                {
                                    year = true;
                                    break;
                                }
                            }
                            if (!year)
                            {
                                nodes[j - 1].Active = false;
                            }
                            continue;
                        }
                        if (nodes[j].Kind == DateTimePartKind.Hour)
                        {
                            int c = j+1;
                            bool day = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                {
                                    day = true;
                                    break;
                                }
                            }
                            if (day)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == (DateTimePartKind.Day | DateTimePartKind.Nullable))
                                    {
                                        day = true;
                                        break;
                                    }
                                }
                                if (day)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                            continue;
                        }
                        if (nodes[j].Kind == DateTimePartKind.Minute)
                        {
                            int c = j+1;
                            bool hour = false;
                            for (; c < nodes.Length; c ++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Hour && nodes[c].Active)
                                {
                                    hour = true;
                                    break;
                                }
                            }
                            if (hour)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == DateTimePartKind.Hour && nodes[c].Active)
                                    {
                                        hour = true;
                                        break;
                                    }
                                }
                                if (hour)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                            continue;
                        }
                        if (nodes[j].Kind == DateTimePartKind.Second)
                        {
                            int c = j+1;
                            bool minute = false;
                            for (; c < nodes.Length; c++)
                            {
                                if (nodes[c].Kind == DateTimePartKind.Minute && nodes[c].Active)
                                {
                                    minute = true;
                                    break;
                                }
                            }
                            if (minute)
                            {
                                nodes[j].Active = true;
                            }
                            else
                            {
                                c = 0;
                                for (; c < j; c++)
                                {
                                    if (nodes[c].Kind == DateTimePartKind.Minute && nodes[c].Active)
                                    {
                                        minute = true;
                                        break;
                                    }
                                }
                                if (minute)
                                {
                                    nodes[j].Active = true;
                                }
                            }
                        }
                    }
                }
                for (int j = nodes.Length - 1; j >= 0 && ((nodes[j].Kind & DateTimePartKind.Separator) == DateTimePartKind.Separator || !nodes[j].Active); j--)
                {
                    nodes[j].Active = false;
                }
                return ToString(nodes);
            }
            // YearMonthDay instances get the format back as given, after the default substitution,
            // so full dates print every part of the pattern.
            return format;
        }

        public string ToString(string format, DateTimeFormatInfo provider)
        {
            // Formatting makes two passes over the pattern. UpdatePattern tokenizes and reduces it
            // for this Kind and returns pattern text, which InternalParse tokenizes again for
            // rendering. new Date(2021, 5) with 'dd.MM.yyyy' and the invariant format info reduces
            // to 'MM.yyyy' and renders '05/2021'.
            var nodes = InternalParse(UpdatePattern(format, provider, Kind), provider).ToArray();
            StringBuilder builder = new StringBuilder();
            foreach (Node node in nodes)
            {
                builder.Append(ToString(node, provider));
            }
            return builder.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Compares current object with other.
        /// </summary>
        public int CompareTo(object other)
        {
            // Null ranks below this instance. A Date or a boxed DateTime is compared by value, and
            // any other type throws ArgumentException.
            if (other == null) return 1;
            var date = other as Date;
            if (date != null) return CompareTo(date);
            if (other is DateTime) return CompareTo((DateTime)other);
            throw new ArgumentException(Resources.Arg_MustBeDateOrDateTime, "other");
        }

        #endregion

        public override bool Equals(object other)
        {
            // A boxed DateTime compares equal when the stored DateTime matches. A Date can
            // therefore equal a DateTime while that DateTime's own Equals returns false for the
            // Date.
            if (other == null) return false;
            var date = other as Date;
            if (date != null) return Equals(date);
            return other is DateTime && Equals((DateTime)other);
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>The hash code for this object.</returns>
        public override int GetHashCode()
        {
            // Hashing only the DateTime agrees with Equals, which also ignores Kind, so a
            // year-only value and the matching January 1 full date share a hash code.
            return DateTime.GetHashCode();
        }

        #region Compare

        public static bool operator <(Date x, Date y)
        {
            // The ordering operators use Compare, so null is less than any Date, and two nulls
            // satisfy both <= and >=.
            return Compare(x, y) < 0;
        }

        public static bool operator >(Date x, Date y)
        {
            return Compare(x, y) > 0;
        }

        public static bool operator >=(Date x, Date y)
        {
            return Compare(x, y) >= 0;
        }

        public static bool operator <=(Date x, Date y)
        {
            return Compare(x, y) <= 0;
        }

        public static bool operator ==(Date x, Date y)
        {
            // The equality operators go through the static Equals, not reference comparison, so
            // null == null is true and partial dates equal their first-of-period full dates.
            return Equals(x, y);
        }

        public static bool operator !=(Date x, Date y)
        {
            return !Equals(x, y);
        }

        #endregion

        #region Parsing

        public static Date Parse(string value)
        {
            // Without a provider the current UI culture's format info is used.
            return Parse(value, ResolveDateTimeFormatInfo(null));
        }

        public static Date Parse(string value, IFormatProvider provider)
        {
            return Parse(value, provider, DateTimeStyles.None);
        }

        public static Date Parse(string value, IFormatProvider provider, DateTimeStyles style)
        {
            var format = ResolveDateTimeFormatInfo(provider);
            // Every pattern the culture lists is tried through the multi-format Parse: first all
            // of them exactly, then each reduced to year-month, then each reduced to year.
            return Parse(value, format.GetAllDateTimePatterns(), provider, style);
        }

        public static Date Parse(object value, string format)
        {
            // Null and DBNull map to null. A boxed DateTime becomes a full date keeping its time,
            // and any other object is parsed from ToString() with the current UI culture's format
            // info and no styles.
            if (value == null || value is DBNull)
                return null;
            if (!(value is DateTime))
            {
                if (!(value is DateTime?))
                {
                    return Parse(value.ToString(), format, ResolveDateTimeFormatInfo(null));
                }
                var date = ((DateTime?) value);
                if (date == null)
                    return null;
                return new Date(((DateTime?) value).Value);
            }
            return new Date((DateTime)value);
        }

        public static Date Parse(object value, string[] format)
        {
            // Same handling as the single-format overload, but the text goes through the
            // multi-format Parse, which has no hand-written reader.
            if (value == null || value is DBNull)
                return null;
            if (!(value is DateTime))
            {
                if (!(value is DateTime?))
                {
                    return Parse(value.ToString(), format, ResolveDateTimeFormatInfo(null));
                }
                var date = ((DateTime?)value);
                if (date == null)
                    return null;
                return new Date(((DateTime?)value).Value);
            }
            return new Date((DateTime)value);
        }

        public static Date Parse(string value, string format)
        {
            // Uses the current UI culture, no styles and forced off.
            return Parse(value, format, ResolveDateTimeFormatInfo(null));
        }

        public static Date Parse(string value, string format, DateTimeStyles style, bool forced)
        {
            // Uses the current UI culture and passes forced through, so the hand-written reader
            // can accept digit groups shorter than their pattern part.
            return Parse(value, format, ResolveDateTimeFormatInfo(null), style, forced);
        }

        public static Date Parse(string value, string format, IFormatProvider provider)
        {
            return Parse(value, format, provider, DateTimeStyles.None);
        }

        public static Date Parse(string value, string[] format, IFormatProvider provider)
        {
            return Parse(value, format, provider, DateTimeStyles.None);
        }

        private static Date InternalParse(string value, string format, IFormatProvider provider, DateTimeStyles style)
        {
            // Shared by the multi-format Parse. A null format throws, and a text that does not
            // match returns null instead of throwing. A successful parse always gives a full-date
            // Date that keeps the parsed time.
            if (format == null)
                throw new ArgumentNullException("format");

            DateTime date;
            if (DateTime.TryParseExact(value, format, provider, style, out date))
            {
                return new Date(date);
            }

            return null;
        }

        /// <summary>
        /// Reads the parts of the specified string representation of date into the nodes of the specified format
        /// using the specified culture-specific format information and formatting style.
        /// </summary>
        /// <param name="value">A string containing a date to convert.</param>
        /// <param name="format">A format specifier that defines the required format of value.</param>
        /// <param name="provider">
        ///  An object that supplies culture-specific
        /// format information about s.
        /// </param>
        /// <param name="style">A bitwise combination of enumeration values that indicates the permitted white space in value.</param>
        /// <returns>The format nodes with their actual values, or null if value does not match the format.</returns>
        public static IEnumerable<Node> ReadFromString(string value, string format, IFormatProvider provider, DateTimeStyles style)
        {
            // Splits text along a pattern without building a date. Each year, month and day node
            // gets the digits found at its place in ActualValue, with no length limit and no range
            // check. Date separators must be '.' or '/' and literals must match exactly; either
            // mismatch returns null. The returned nodes are fresh from the tokenizer, and parts
            // not reached keep ActualValue null.
            if (format == null)
                throw new ArgumentNullException("format");

            DateTimeFormatInfo formatInfo = ResolveDateTimeFormatInfo(provider);
            var formatNodes = InternalParse(format, formatInfo).ToArray();

            using (StringReader reader = new StringReader(value))
            {
                // End of input comes back from Read as -1, which casts to char.MaxValue. That char
                // is neither a digit nor white space, so every scanning loop below stops on it.
                char c = (char)reader.Read();
                if ((style & DateTimeStyles.AllowLeadingWhite) == DateTimeStyles.AllowLeadingWhite)
                {
                    while (char.IsWhiteSpace(c))
                    {
                        c = (char)reader.Read();
                    }
                }
                foreach (var node in formatNodes)
                {
                    if (node.Kind == DateTimePartKind.Year)
                    {
                        while (true)
                        {
                            if (char.IsDigit(c))
                            {
                                // All consecutive digits are taken, so 'yy' against '2021' stores
                                // '2021', unlike Parse, which stops at the pattern's length.
                                StringBuilder yb = new StringBuilder();
                                yb.Append(c);
                                int x = 1;
                                while (c != -1)
                                {
                                    c = (char)reader.Read();
                                    if (!char.IsDigit(c))
                                        break;
                                    yb.Append(c);
                                    x++;
                                }
                                node.ActualValue = yb.ToString();
                                break;
                            }
                            // A character that is not a digit stops the node without a value, and
                            // so does white space when AllowInnerWhite is off. The character stays
                            // in c for the next node.
                            if (!char.IsWhiteSpace(c) || (style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                break;
                            while (c != -1)
                            {
                                c = (char)reader.Read();
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                        }
                    }
                    else if ((node.Kind & DateTimePartKind.Month) == DateTimePartKind.Month)
                    {
                        // Only one- or two-letter month nodes read digits; name forms such as
                        // 'MMM' are passed over without consuming input.
                        if (node.Value.Length >= 0 && node.Value.Length <= 2)
                        {
                            while (true)
                            {
                                if (char.IsDigit(c))
                                {
                                    StringBuilder nb = new StringBuilder();
                                    nb.Append(c);
                                    int x = 1;
                                    while (c != -1)
                                    {
                                        c = (char)reader.Read();
                                        if (!char.IsDigit(c))
                                            break;
                                        nb.Append(c);
                                        x++;
                                    }
                                    node.ActualValue = nb.ToString();
                                    break;
                                }
                                if (!char.IsWhiteSpace(c) || (style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                    break;
                                while (c != -1)
                                {
                                    c = (char)reader.Read();
                                    if (!char.IsWhiteSpace(c))
                                        break;
                                }
                            }
                        }
                    }
                    else if ((node.Kind & DateTimePartKind.Day) == DateTimePartKind.Day)
                    {
                        while (true)
                        {
                            if (char.IsDigit(c))
                            {
                                StringBuilder db = new StringBuilder();
                                db.Append(c);
                                int x = 1;
                                while (c != -1)
                                {
                                    c = (char)reader.Read();
                                    if (!char.IsDigit(c))
                                        break;
                                    db.Append(c);
                                    x++;
                                }
                                node.ActualValue = db.ToString();
                                break;
                            }
                            if (!char.IsWhiteSpace(c) || (style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                break;
                            while (c != -1)
                            {
                                c = (char)reader.Read();
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                        }
                    }
                    else if (node.Kind == DateTimePartKind.DateSeparator)
                    {
                        // With AllowInnerWhite, spaces before a date separator are skipped here.
                        // Parse does not do this.
                        if (char.IsWhiteSpace(c) && (style & DateTimeStyles.AllowInnerWhite) == DateTimeStyles.AllowInnerWhite)
                        {
                            while (c != -1)
                            {
                                c = (char)reader.Read();
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                        }

                        // Only '.' and '/' are accepted, whatever the culture's DateSeparator is.
                        if (c != '/' && c != '.')
                            return null;

                        c = (char)reader.Read();
                    }
                    else
                    {
                        if (node.Kind == DateTimePartKind.Literal)
                        {
                            // Literal text must match character by character with no case folding;
                            // the first difference returns null.
                            for (int i = 0; i < node.Value.Length; i++)
                            {
                                if (node.Value[i] != c)
                                    return null;
                                c = (char)reader.Read();
                            }
                        }
                        // Checked after literal and time-part nodes only; once input is exhausted
                        // the walk stops, and the remaining nodes keep ActualValue null.
                        if (c == char.MaxValue)
                            break;
                    }
                }
            }

            return formatNodes;
        }

        /// <summary>
        /// Converts the specified string representation of date to its Date equivalent using the
        /// specified culture-specific format information and formatting style.
        /// </summary>
        /// <param name="value">A string containing a date to convert.</param>
        /// <param name="format">A format specifier that defines the required format of value.</param>
        /// <param name="provider">
        ///  An object that supplies culture-specific
        /// format information about s.
        /// </param>
        /// <param name="style">A bitwise combination of enumeration values that indicates the permitted
        /// format of value. A typical value to specify is NoneDateTimeStyles.</param>
        /// <param name="forced">A boolean parameter which indicates using of forced reading.</param>
        public static Date Parse(string value, string format, IFormatProvider provider, DateTimeStyles style, bool forced = false)
        {
            // There are three attempts before the manual reader. The exact pattern gives a full
            // date with its time, the YearMonth-reduced pattern gives new Date(year, month), and
            // the Year-reduced pattern gives new Date(year). Leading and trailing white space is
            // trimmed first when the style allows it.
            if (format == null)
                throw new ArgumentNullException("format");

            if ((style & DateTimeStyles.AllowLeadingWhite) == DateTimeStyles.AllowLeadingWhite)
            {
                value = value.TrimStart();
            }

            if ((style & DateTimeStyles.AllowTrailingWhite) == DateTimeStyles.AllowTrailingWhite)
            {
                value = value.TrimEnd();
            }

            DateTime date;
            if (DateTime.TryParseExact(value, format, provider, style, out date))
            {
                return new Date(date);
            }

            DateTimeFormatInfo formatInfo = ResolveDateTimeFormatInfo(provider);
            // The reduced pattern is built with the resolved format info, but TryParseExact gets
            // the original provider. 'dd.MM.yyyy' becomes 'MM.yyyy', so '05.2021' parses as a
            // YearMonth value even though it fails the full pattern.
            if (DateTime.TryParseExact(value, UpdatePattern(format, formatInfo, DateTimeKind.YearMonth), provider, style, out date))
            {
                return new Date(date.Year, date.Month);
            }
            if (DateTime.TryParseExact(value, UpdatePattern(format, formatInfo, DateTimeKind.Year), provider, style, out date))
            {
                return new Date(date.Year);
            }

            // The manual reader walks the pattern nodes and the text together and handles what
            // TryParseExact did not accept, chiefly a zero day or month for the 'n' and 'N' parts
            // and, with forced, short digit groups. y, m and d stay 0 for parts that are not read.
            var formatNodes = InternalParse(format, formatInfo).ToArray();
            int y = 0, m = 0, d = 0;
            using (StringReader reader = new StringReader(value))
            {
                char c = (char)reader.Read();
                if ((style & DateTimeStyles.AllowLeadingWhite) == DateTimeStyles.AllowLeadingWhite)
                {
                    while (char.IsWhiteSpace(c))
                    {
                        c = (char) reader.Read();
                    }
                }
                foreach (var node in formatNodes)
                {
                    if (node.Kind == DateTimePartKind.Year)
                    {
                        while(true)
                        {
                            if (char.IsDigit(c))
                            {
                                StringBuilder yb = new StringBuilder();
                                yb.Append(c);
                                int x = 1;
                                // Reads at most as many digits as the node has letters, so 'yyyy'
                                // takes four digits and 'yy' two; 'yy' against '21' yields year
                                // 21, not 2021.
                                for (; x < node.Value.Length; x++)
                                {
                                    c = (char) reader.Read();
                                    if (!char.IsDigit(c))
                                        break;
                                    yb.Append(c);
                                }
                                // Fewer digits than letters fail unless forced. In the forced case
                                // c already holds the non-digit that ended the group, which is why
                                // the next character is read only after a full group.
                                if (x < node.Value.Length && !forced) return null;
                                y = int.Parse(yb.ToString());
                                if (x == node.Value.Length) c = (char)reader.Read();
                                break;
                            }
                            // Any other character where the year should be fails. White space
                            // without AllowInnerWhite ends the node with no year read and leaves
                            // the space for the next node.
                            if (!char.IsWhiteSpace(c))
                                return null;
                            if ((style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                break;
                            while (c != -1)
                            {
                                c = (char)reader.Read();
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                        }
                    }
                    else if ((node.Kind & DateTimePartKind.Month) == DateTimePartKind.Month)
                    {
                        // Only numeric month forms are read; 'MMM' and longer return null.
                        if (node.Value.Length >= 0 && node.Value.Length <= 2)
                        {
                            bool done = false;
                            while (true)
                            {
                                if (char.IsDigit(c))
                                {
                                    StringBuilder nb = new StringBuilder();
                                    nb.Append(c);
                                    int x = 1;
                                    for (; x < node.Value.Length; x++)
                                    {
                                        c = (char)reader.Read();
                                        if (!char.IsDigit(c))
                                            break;
                                        nb.Append(c);
                                    }
                                    if (x < node.Value.Length && !forced) return null;
                                    m = int.Parse(nb.ToString());
                                    // A zero month is rejected unless the node is the nullable 'N'
                                    // form, so 'NN' accepts '00' and leaves m at 0.
                                    if (m == 0 && (node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable) return null;
                                    if (x == node.Value.Length) c = (char)reader.Read();
                                    done = true;
                                    break;
                                }
                                // A non-digit, non-space character leaves done false. With forced
                                // the month node is skipped without consuming input; otherwise the
                                // parse returns null.
                                if (!char.IsWhiteSpace(c))
                                    break;
                                // White space without AllowInnerWhite counts as done with no month
                                // read, so m stays 0 and the space is left for the next node.
                                if ((style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                {
                                    done = true;
                                    break;
                                }
                                while (c != -1)
                                {
                                    c = (char)reader.Read();
                                    if (!char.IsWhiteSpace(c))
                                        break;
                                }
                            }
                            if (!done)
                            {
                                if (!forced) return null;
                                continue;
                            }
                        }
                        else
                            return null;
                    }
                    else if ((node.Kind & DateTimePartKind.Day) == DateTimePartKind.Day)
                    {
                        while (true)
                        {
                            if (char.IsDigit(c))
                            {
                                StringBuilder db = new StringBuilder();
                                db.Append(c);
                                int x = 1;
                                for (; x < node.Value.Length; x++)
                                {
                                    c = (char)reader.Read();
                                    if (!char.IsDigit(c))
                                        break;
                                    db.Append(c);
                                }
                                if (x < node.Value.Length && !forced) return null;
                                d = int.Parse(db.ToString());
                                // As with the month, a zero day is accepted only for the nullable
                                // 'n' form, which leaves d at 0 and later yields a YearMonth
                                // result.
                                if (d == 0 && (node.Kind & DateTimePartKind.Nullable) != DateTimePartKind.Nullable) return null;
                                if (x == node.Value.Length) c = (char)reader.Read();
                                break;
                            }
                            if (!char.IsWhiteSpace(c))
                                return null;
                            if ((style & DateTimeStyles.AllowInnerWhite) != DateTimeStyles.AllowInnerWhite)
                                break;
                            while (c != -1)
                            {
                                c = (char)reader.Read();
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                        }
                    }
                    else if (node.Kind == DateTimePartKind.DateSeparator)
                    {
                        // No inner white space is skipped before a date separator here, and only
                        // '.' or '/' is accepted.
                        if (c != '/' && c != '.')
                            return null;

                        c = (char)reader.Read();
                    }
                    else if (node.Kind == DateTimePartKind.Literal)
                    {
                        // Literal text must match exactly; nodes of other kinds, such as time
                        // parts or time separators, consume nothing in this reader.
                        for (int i = 0; i < node.Value.Length; i++)
                        {
                            if (node.Value[i] != c)
                                return null;
                            c = (char)reader.Read();
                        }
                    }
                    // The loop ends once input is exhausted, so a value shorter than the pattern
                    // leaves later parts at 0.
                    if (c == char.MaxValue)
                        break;
                }
                // Validation uses the Gregorian calendar whatever the provider is. A month beyond
                // the year's count throws InvalidMonthException and a day beyond the month's
                // length throws InvalidDayException. For example, '30.02.2021' under 'dd.MM.yyyy'
                // throws rather than returning null.
                if (y > 0)
                {
                    var gregorian = new GregorianCalendar();
                    gregorian.IsLeapYear(y);
                    if (m > 0)
                    {
                        if (m > gregorian.GetMonthsInYear(y))
                        {
                            throw new InvalidMonthException(gregorian, y, m, d);
                        }
                        if (d > gregorian.GetDaysInMonth(y, m))
                        {
                            throw new InvalidDayException(gregorian, y, m, d);
                        }
                    }
                }
                // The result kind follows what was read. No month gives a year-only date, or null
                // when no year was read either; a month without a day gives YearMonth; all three
                // give a full date at midnight. When this reader is reached, '00.05.2021' with
                // 'nn.MM.yyyy' gives new Date(2021, 5).
                return
                    m == 0 ?
                    (y == 0 ? null : new Date(y)) :
                    (d == 0 ? new Date(y, m) : new Date(y, m, d));
            }
        }

        /// <summary>
        /// Converts the specified string representation of a date or time to its dateTime equivalent using 
        /// the specified array of formats, culture-specific format information, and style. The format of 
        /// the string representation must match one of the specified formats exactly.
        /// </summary>
        /// <param name="value">A string containing one or more dates or times.</param>
        /// <param name="formats">
        /// An array of allowable formats of s.
        /// If format is null, then standard formatting is implied.
        /// </param>
        /// <param name="provider">An object that supplies culture-specific format information about.</param>
        /// <param name="style">A bitwise combination of one or more DateTimeStyles values that indicates the permitted format of  s.
        /// If format is null, a general formatting is implied.
        /// </param>
        public static Date Parse(string value, string[] formats, IFormatProvider provider, DateTimeStyles style)
        {
            // All formats are tried exactly before any reduced form. A later format that matches
            // fully therefore wins over an earlier one that matches only as year-month. There is
            // no hand-written reader and no forced mode, and null comes back when nothing matches.
            if (formats == null)
                throw new ArgumentNullException("formats");

            for (int i = 0; i < formats.Length; i++)
            {
                var d = InternalParse(value, formats[i], provider, style);
                if (d != null) return d;
            }
            var info = ResolveDateTimeFormatInfo(provider);
            foreach (var format in formats.Select(p=> UpdatePattern(p, info, DateTimeKind.YearMonth)))
            {
                var d = InternalParse(value, format, provider, style);
                if (d != null)
                {
                    // Only year and month are kept from the DateTime parsed with the reduced
                    // pattern, and the day and time it holds are dropped.
                    return new Date(d.DateTime.Year, d.DateTime.Month);
                }
            }
            foreach (var format in formats.Select(p => UpdatePattern(p, info, DateTimeKind.Year)))
            {
                var d = InternalParse(value, format, provider, style);
                if (d != null)
                {
                    return new Date(d.DateTime.Year);
                }
            }
            return null;
        }

        #endregion

        public Date AddMonths(int months)
        {
            // Shifts the stored DateTime and rebuilds with the same Kind. DateTime.AddMonths
            // clamps to the month's last day, so January 31, 2021 plus one month is February 28. A
            // year-only value moves from its January 1, so new Date(2021).AddMonths(13) is new
            // Date(2022).
            var dateTime = DateTime.AddMonths(months);
            return Kind == DateTimeKind.Year ?
                new Date(dateTime.Year) :
                (Kind == DateTimeKind.YearMonth ?
                    new Date(dateTime.Year, dateTime.Month) :
                    new Date(dateTime));
        }

        /// <summary>
        /// Gets maximal value.
        /// </summary>
        /// <param name="x">First date to compare.</param>
        /// <param name="y">Second date to compare.</param>
        public static Date Max(Date x, Date y)
        {
            // Ties return y. Since null ranks lowest, Max(null, d) is d and Max(null, null) is
            // null.
            if (Compare(x, y) > 0)
                return x;
            return y;
        }

        /// <summary>
        /// Gets minimal value.
        /// </summary>
        /// <param name="x">First date to compare.</param>
        /// <param name="y">Second date to compare.</param>
        public static Date Min(Date x, Date y)
        {
            // Ties return x, so Min and Max return different arguments for equal values, and
            // Min(null, d) is null.
            if (Compare(x, y) <= 0)
                return x;
            return y;
        }

        /// <summary>
        /// Each single part has its own bit. Separator, Literal and Nullable are modifiers, and
        /// Date and Time qualify separators. TimeSeparator (34816) and DateSeparator (18432) both
        /// hold the Separator bit, so (kind &amp; Separator) == Separator matches either.
        /// Day|Nullable (8194) and Month|Nullable (8320) still pass the single-bit Day and Month
        /// tests.
        /// </summary>
        [Flags]
        public enum DateTimePartKind
        {
            Year = 1,
            Day = 2,
            Second = 4,
            Period = 8,
            Hour = 16,
            TimeZone = 32,
            Minute = 64,
            Month = 128,
            Millisecond = 256,
            AMOrPM = 512,
            HoursOffset = 1024,

            Separator = 2048,
            Literal = 4096,
            Nullable = 8192,

            Date = 16384,
            Time = 32768,

            TimeSeparator = Separator|Time,
            DateSeparator = Separator|Date,
        }
    }
}
