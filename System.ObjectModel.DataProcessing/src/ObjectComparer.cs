/*
 * Orders values of T by a caller-supplied function when one is given, else through IComparable<T>,
 * else through IComparable, else only by nullness. The non-generic IComparer entry point accepts
 * only null or T arguments and forwards to the generic Compare.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Класс организации сравнения объектов
    /// </summary>
    public class ObjectComparer<T> : Comparer<T>, IComparer
    {
        private Func<T, T, Int32> Predicate { get; set; }

        public ObjectComparer(Func<T, T, Int32> predicate = null)
        {
            Predicate = predicate;
        }

        #region IComparer Members

        Int32 IComparer.Compare(Object x, Object y)
        {
            if ((x == null) || (x is T))
            {
                if ((y == null) || (y is T))
                    return Compare((T)x, (T)y);
            }
            throw new InvalidCastException();
        }

        #endregion

        public override int Compare(T x, T y)
        {
            if (Predicate != null)
                return Predicate(x, y);

            // Here the same reference or two nulls give 0, a null sorts before a non-null, and
            // otherwise x.CompareTo(y) decides; with strings, Compare(null, "a") is -1. The
            // IComparable branch below short-circuits on Object.Equals instead of reference
            // identity.
            if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)))
            {
                if (x as IComparable<T> != y as IComparable<T>)
                {
                    if (x as IComparable<T> == null && y as IComparable<T> != null)
                        return -1;
                    if (x as IComparable<T> != null && y as IComparable<T> == null)
                        return 1;
                    return (x as IComparable<T>).CompareTo(y);
                }
                return 0;
            }

            if (typeof(IComparable).IsAssignableFrom(typeof(T)))
            {
                if (!Object.Equals(x as IComparable, y as IComparable))
                {
                    if (x as IComparable == null && y as IComparable != null)
                        return -1;
                    if (x as IComparable != null && y as IComparable == null)
                        return 1;
                    return ((IComparable)x).CompareTo(y);
                }

                return 0;
            }

            // Without comparison interfaces only nullness is known: null sorts first, and two
            // distinct non-null values compare as 0, so a sort treats them as equal.
            if (!Object.Equals(x, y))
            {
                if (x == null && y != null)
                    return -1;
                if (x != null && y == null)
                    return 1;
                return 0;
            }

            return 0;
        }
    }
}
