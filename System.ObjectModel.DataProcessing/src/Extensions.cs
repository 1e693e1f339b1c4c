/*
 * Stateless extension helpers: a compact text report for an exception chain, null-tolerant
 * collection and string helpers, attribute lookups on members, enum values and attribute
 * collections, index searches and a WPF binding refresh. AddOrReplace builds on the predicate
 * IndexOf, GetDescription on the enum attribute lookup, and the public exception ToString on the
 * internal overload.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Класс методов расширения или адаптеров
    /// </summary>
    public static class Extensions
    {
        #region Methods

        /// <summary>
        /// Walks e and its InnerException chain, collecting type and message pairs and the stack
        /// frames that match either of two patterns, then renders a header, the messages, the
        /// frames and, when format is not null, one caller-formatted line.
        /// </summary>
        internal static String ToString(this Exception e, IFormatProvider provider, String format, params Object[] parameters)
        {
            // Messages are pushed with AddFirst, so the innermost exception is listed first.
            var messages = new LinkedList<Tuple<String, Type>>();
            var stackTraces = new LinkedList<String>();
            while (e != null)
            {
                messages.AddFirst(new Tuple<String, Type>(e.Message, e.GetType()));
                String[] lines = (e.StackTrace ?? String.Empty).Split(new String[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var reg = new Regex("(\\p{Zs}{3}(?:at|в)\\p{Zs}(?<S>.+)\\p{Zs}(?:in|в)\\p{Zs}(?<N>.+):line\\p{Zs}(?<L>\\p{Nd}+))+");
                    MatchCollection mc = reg.Matches(line);
                    if (mc.Count > 0)
                    {
                        // Reverse match order plus AddFirst reverses the frames, so callers
                        // precede the throwing method and the frames of inner exceptions precede
                        // those of outer ones; a frame already listed keeps its first position.
                        for (int j = mc.Count - 1; j >= 0; j--)
                        {
                            Match m = mc[j];

                            String value = String.Format(provider, "   at {0} in {1}:line {2}",
                                                            new Object[]
                                                                {
                                                                    m.Groups["S"],
                                                                    Path.GetFileName(m.Groups["N"].Value),
                                                                    m.Groups["L"]
                                                                });
                            if (!stackTraces.Contains(value))
                                stackTraces.AddFirst(value);
                        }
                    }
                    else
                    {
                        // Frames without file and line information use this shorter pattern and
                        // are rendered as '   at method'.
                        reg = new Regex("(\\p{Zs}{3}(?:at|в)\\p{Zs}(?<S>.+))");
                        mc = reg.Matches(line);
                        if (mc.Count > 0)
                        {
                            String value = String.Format(provider, "   at {0}", mc[0].Groups["S"]);
                            if (!stackTraces.Contains(value))
                                stackTraces.AddFirst(value);
                        }
                    }
                }

                e = e.InnerException;
            }

            String s = 
                String.Format(provider, "\nHandled Exception: \n{0}\n{1}\n", 
                        String.Join("\n", messages.Select(i => String.Format(provider, "   [{0}]: {1}", new Object[] { i.Item2.FullName, i.Item1 })).ToArray()),
                        String.Join("\n", stackTraces.ToArray()));

            return s + ((format != null) ? String.Format(provider, "   {0}\n", String.Format(provider, format, parameters)) : String.Empty);
        }

        /// <summary>
        /// The two-argument call binds to the internal overload with a null format, so no trailing
        /// line is added.
        /// </summary>
        public static String ToString(this Exception e, IFormatProvider provider)
        {
            return e.ToString(provider, null);
        }

        public static Boolean IsHexChar(this Char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        /// <summary>
        /// Returns the digit's value, e.g. 'b' or 'B' gives 11; a non-hex character throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static UInt32 HexCharToByte(Char c)
        {
            if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
                throw new ArgumentOutOfRangeException("c");

            return (c >= '0' && c <= '9') ? (UInt32)(c - '0') :
                (c >= 'a' && c <= 'f') ? (UInt32)(c - 'a') + 10 :
                (c >= 'A' && c <= 'F') ? (UInt32)(c - 'A') + 10 : 0;
        }

        /// <summary>
        /// Appends the non-null items of values in order and returns source for chaining; a null
        /// values adds nothing, a null source throws. The IList and LinkedList overloads below keep
        /// the same rules.
        /// </summary>
        public static Collection<T> AddRange<T>(this Collection<T> source, IEnumerable<T> values)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (values != null)
                foreach (T i in values)
                    if (i != null)
                        source.Add(i);

            return source;
        }

        public static IList<T> AddRange<T>(this IList<T> source, IEnumerable<T> values)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (values != null)
                foreach (T i in values)
                    if (i != null)
                        source.Add(i);

            return source;
        }

        public static LinkedList<T> AddRange<T>(this LinkedList<T> source, IEnumerable<T> values)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (values != null)
                foreach (T i in values)
                    if (i != null)
                        source.AddLast(i);

            return source;
        }

        /// <summary>
        /// Returns attributes of type T or derived from it, with the cast deferred until
        /// enumeration; GetCustomAttribute returns the first of them or null.
        /// </summary>
        public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo source, Boolean inherited) where T : Attribute
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return source.GetCustomAttributes(typeof(T), inherited).Cast<T>();
        }

        public static T GetCustomAttribute<T>(this MemberInfo source, Boolean inherited) where T : Attribute
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return source.GetCustomAttributes<T>(inherited).FirstOrDefault();
        }

        /// <summary>
        /// Collects into a HashSet, so duplicates by default equality collapse and the result's
        /// order is not guaranteed; UnionIfNotNull below also skips null entries of values.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> source, params T[] values) where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            var hash = new HashSet<T>(source);
            foreach (T value in values)
                hash.Add(value);
            return hash;
        }

        public static IEnumerable<T> UnionIfNotNull<T>(this IEnumerable<T> source, params T[] values) where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            var hash = new HashSet<T>(source);
            foreach (T value in values)
                if (value != null)
                    hash.Add(value);
            return hash;
        }

        /// <summary>
        /// A null source gives null; otherwise values is a sequence, so this resolves to the
        /// deferred LINQ Enumerable.Union.
        /// </summary>
        internal static IEnumerable<T> UnionIfNotNull<T>(this IEnumerable<T> source, IEnumerable<T> values) where T : class
        {
            if (source == null)
                return null;
            return source.Union(values);
        }

        /// <summary>
        /// Finds the literal field named after the value; a value with no single named member, such
        /// as an undefined number or an unnamed flags combination, makes GetEnumName return null
        /// and yields an empty array.
        /// </summary>
        public static Attribute[] GetCustomAttributes(this Enum source)
        {
            FieldInfo fi = source.GetType().GetFields().FirstOrDefault(field => field.IsLiteral && field.Name == source.GetType().GetEnumName(source));
            if (fi != null)
                return fi.GetCustomAttributes(false).Cast<Attribute>().ToArray();
            return new Attribute[] { };
        }

        public static T[] GetCustomAttributes<T>(this Enum source) where T : Attribute
        {
            return source.GetCustomAttributes().Where(i => i is T).Cast<T>().ToArray();
        }

        /// <summary>
        /// Returns the first position whose item is the same reference as value or equal to it by
        /// Object.Equals, else -1; a null value finds the first null item.
        /// </summary>
        public static Int32 IndexOf<T>(this IEnumerable<T> source, T value)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Int32 i = 0;
            foreach (T item in source)
            {
                if (Object.ReferenceEquals(item, value))
                    return i;

                if (Object.Equals(item, value))
                    return i;

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the first position the predicate accepts, else -1; enumeration stops at the hit.
        /// </summary>
        public static Int32 IndexOf<T>(this IEnumerable<T> source, Func<T, Boolean> predicate)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            Int32 i = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                    return i;

                i++;
            }

            return -1;
        }

        public static void UpdateTarget(this FrameworkElement source, DependencyProperty property)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (property == null)
                throw new ArgumentNullException("property");

            // A property with no binding expression is left as it is.
            BindingExpression expr = source.GetBindingExpression(property);
            if (expr != null)
                expr.UpdateTarget();
        }

        /// <summary>
        /// Falls back to ToString when no DescriptionAttribute exists or its text is empty, so an
        /// undefined value prints as its number.
        /// </summary>
        public static String GetDescription(this Enum source)
        {
            DescriptionAttribute da = source.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault();
            return (da == null || String.IsNullOrEmpty(da.Description)) ? source.ToString() : da.Description;
        }

        public static T FirstOrDefault<T>(this AttributeCollection source, Func<T, Boolean> predicate) where T : Attribute
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return source.Cast<Attribute>().Where(i => i is T).Cast<T>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// A missing attribute casts null to T and returns null.
        /// </summary>
        public static T FirstOrDefault<T>(this AttributeCollection source) where T : Attribute
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return (T)source.Cast<Attribute>().FirstOrDefault(i => i is T);
        }

        /// <summary>
        /// Null in, null out for this helper and the next; the cast is deferred, so an element of
        /// the wrong type throws only when enumerated.
        /// </summary>
        public static IEnumerable<T> CastIfNotNull<T>(this IEnumerable source)
        {
            if (source == null)
                return null;
            return source.Cast<T>();
        }

        public static List<T> ToListIfNotNull<T>(this IEnumerable<T> source)
        {
            if (source == null)
                return null;
            return source.ToList();
        }

        /// <summary>
        /// Replaces the first element the predicate accepts, else appends; a null value does
        /// neither. Example: [a, b], a predicate matching b and value c give [a, c].
        /// </summary>
        public static void AddOrReplace<T>(this IList<T> source, T value, Func<T, Boolean> predicate)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (predicate == null)
                throw new ArgumentNullException("predicate");

            if (value != null)
            {
                Int32 index = source.IndexOf(predicate);
                if (index == -1)
                    source.Add(value);
                else
                    source[index] = value;
            }
        }

        public static String TrimIfNotNull(this String source)
        {
            if (source == null)
                return null;
            return source.Trim();
        }

        /// <summary>
        /// Both sides are trimmed, so a whitespace-only source counts as empty: '  ' with default '
        /// x ' gives 'x', and ' y ' gives 'y'.
        /// </summary>
        public static String GetValueOrDefaultIfNullOrEmpty(this String source, String @default)
        {
            return String.IsNullOrEmpty(source.TrimIfNotNull()) ? @default.TrimIfNotNull() : source.TrimIfNotNull();
        }

        /// <summary>
        /// Silently does nothing when either the collection or the value is null.
        /// </summary>
        public static void AddIfNotNull<T>(this ICollection<T> source, T value)
        {
            if (source != null && value != null)
                source.Add(value);
        }

        /// <summary>
        /// Uses TryParse with the current culture; '42' gives 42, while '-1', '4294967296' and null
        /// give null.
        /// </summary>
        public static UInt32? ToUInt32(this String source)
        {
            UInt32 res;
            return (UInt32.TryParse(source, out res)) ? (UInt32?)res : null;
        }

        /// <summary>
        /// Uppercases only the first character with the current culture: 'name' becomes 'Name';
        /// null and empty strings are returned unchanged.
        /// </summary>
        public static String ToUpLetrString(this String arg)
        {
            return arg == null || arg.Length == 0
                       ? arg
                       : String.Format("{0}{1}", arg.Substring(0, 1).ToUpper(), arg.Substring(1));
        }

        #endregion
    }
}
