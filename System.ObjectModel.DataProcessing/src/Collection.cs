/*
 * Provides a list that wraps a List<T> and sends every change through the protected virtual
 * SetItem, InsertItem, RemoveItem and ClearItems, so a derived class can intercept all edits in
 * one place. The public members check read-only state and bounds first and then call those hooks.
 * The non-generic IList members cast and null-check their object arguments and forward to the
 * generic ones. Reading past the end through the generic indexer can append new items, created by
 * Factory or by a parameterless constructor. Context pairs an object with a callback that takes
 * that object and a result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace System.ObjectModel.DataProcessing
{
    [DebuggerDisplay("Count = {Count}")]
    public class Collection<T> : IList<T>, ITagged, System.Collections.IList
    {
        /// <summary>
        /// Assigned only in the constructor; every member reads and writes through it.
        /// </summary>
        protected IList<T> Items { get; private set; }
        /// <summary>
        /// True by default, so reading an index at or beyond Count extends the list instead of
        /// failing.
        /// </summary>
        public bool IsAutoGrowing { get; set; }
        /// <summary>
        /// When this is null, auto-growth falls back to Activator.CreateInstance&lt;T&gt;, which
        /// needs a public parameterless constructor for reference types.
        /// </summary>
        public Func<T> Factory { get; set; }

        public Collection()
        {
            Items = new List<T>();
            IsAutoGrowing = true;
        }

        public virtual object Tag { get; set; }

        public T this[int index]
        {
            get
            {
                var count = Count;
                // Growth adds one item per missing slot through Add, so InsertItem overrides see
                // each new item: with Count 2, reading index 4 appends items at 2, 3 and 4. A
                // negative index never grows the list and fails in the underlying list.
                if (IsAutoGrowing && index >= count)
                {
                    for (int i = count; i <= index; i++)
                        Add(Factory != null ? Factory() : Activator.CreateInstance<T>());
                }
                return Items[index];
            }
            // Writing never grows the list, so the index must already exist.
            set
            {
                if (Items.IsReadOnly)
                    throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);
                if (index < 0 || index >= Items.Count)
                    throw new ArgumentOutOfRangeException("index", System.ObjectModel.DataProcessing.Properties.Resources.ArgumentOutOfRange_Index);

                SetItem(index, value);
            }
        }

        protected virtual void SetItem(int index, T value)
        {
            Items[index] = value;
        }

        protected virtual void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// An append is expressed as an insert at Count, so overriding InsertItem alone covers both
        /// Add and Insert.
        /// </summary>
        public void Add(T item)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);

            int index = Items.Count;
            InsertItem(index, item);
        }

        public bool Contains(T item)
        {
            return Items.Contains(item);
        }

        public void CopyTo(T[] array, int index)
        {
            Items.CopyTo(array, index);
        }

        public void Clear()
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);

            ClearItems();
        }

        public int IndexOf(T item)
        {
            return Items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);
            // Unlike the indexer, this accepts an index equal to Count, which appends.
            if (index < 0 || index > Items.Count)
                throw new ArgumentOutOfRangeException("index", System.ObjectModel.DataProcessing.Properties.Resources.ArgumentOutOfRange_ListInsert);

            InsertItem(index, item);
        }

        protected virtual void InsertItem(int index, T item)
        {
            Items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);

            // Only the first equal item is removed; when none is found, RemoveItem is not called
            // and false is returned.
            int index = Items.IndexOf(item);
            if (index < 0)
                return false;

            RemoveItem(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);

            if (index < 0 || index >= Items.Count)
                throw new ArgumentOutOfRangeException("index", System.ObjectModel.DataProcessing.Properties.Resources.ArgumentOutOfRange_Index);

            RemoveItem(index);
        }

        protected virtual void RemoveItem(int index)
        {
            Items.RemoveAt(index);
        }

        bool ICollection<T>.IsReadOnly { get { return Items.IsReadOnly; } }

        #region System.Collections.ICollection implementation

        private object SyncRoot;

        bool System.Collections.ICollection.IsSynchronized { get { return false; } }

        /// <summary>
        /// Created lazily: the wrapped collection's own SyncRoot is reused when it has one, and
        /// otherwise CompareExchange makes sure racing threads all end up with the same new object.
        /// </summary>
        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                if (SyncRoot == null)
                {
                    var c = Items as System.Collections.ICollection;
                    if (c != null)
                        SyncRoot = c.SyncRoot;
                    else
                        Interlocked.CompareExchange<object>(ref SyncRoot, new object(), null);
                }
                return SyncRoot;
            }
        }

        #endregion

        #region System.Collections.IList implementation

        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                var list = Items as System.Collections.IList;
                // A wrapped list without the non-generic interface counts as fixed-size exactly
                // when it is read-only.
                return list != null ? list.IsFixedSize : Items.IsReadOnly;
            }
        }

        bool System.Collections.IList.IsReadOnly { get { return Items.IsReadOnly; } }

        object System.Collections.IList.this[int index]
        {
            // This getter reads the wrapped list directly, so unlike the generic indexer it never
            // grows the list.
            get { return Items[index]; }
            set
            {
                // Null is refused only when T is a non-nullable value type; a value of the wrong
                // type fails the cast with InvalidCastException, and a write that passes goes
                // through the generic indexer's checks.
                if (value == null && default(T) != null)
                    throw new ArgumentNullException("value");

                try { this[index] = (T)value; }
                catch (InvalidCastException) { throw; }
            }
        }

        /// <summary>
        /// These checks all run before any element is copied, so a failed check leaves the array
        /// untouched.
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (array.Rank != 1)
                throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Arg_RankMultiDimNotSupported, "array");
            if (array.GetLowerBound(0) != 0)
                throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Arg_NonZeroLowerBound, "array");
            if (index < 0)
                throw new ArgumentOutOfRangeException("array", System.ObjectModel.DataProcessing.Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (array.Length - index < Count)
                throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Arg_ArrayPlusOffTooSmall, "array");

            var tArray = array as T[];
            if (tArray != null)
            {
                Items.CopyTo(tArray, index);
                return;
            }

            // An array that is not a T[] must have an element type related to T in either
            // direction and must be a reference-type array reachable as object[]; for example, a
            // Collection<int> may copy into object[], boxing each item.
            var targetType = array.GetType().GetElementType();
            var sourceType = typeof(T);
            if (!(targetType.IsAssignableFrom(sourceType) || sourceType.IsAssignableFrom(targetType)))
                throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Argument_InvalidArrayType, "array");

            var objects = array as object[];
            if (objects == null)
                throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Argument_InvalidArrayType, "array");

            var count = Items.Count;
            // Array covariance can still reject an element, for example a Collection<object>
            // holding a number copied into a string[]; that mismatch is reported as
            // ArgumentException, possibly after earlier elements were already written.
            try
            {
                for (int i = 0; i < count; i++)
                    objects[index++] = Items[i];
            }
            catch (ArrayTypeMismatchException) { throw new ArgumentException(System.ObjectModel.DataProcessing.Properties.Resources.Argument_InvalidArrayType, "array"); }
        }

        int System.Collections.IList.Add(object value)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);
            if (value == null && default(T) != null)
                throw new ArgumentNullException("value");

            Add((T)value);
            // Count - 1 is the position the appended item took.
            return Count - 1;
        }

        bool System.Collections.IList.Contains(object value)
        {
            return IsCompatibleObject(value) && Contains((T)value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return IsCompatibleObject(value) ? IndexOf((T)value) : -1;
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);
            if (value == null && default(T) != null)
                throw new ArgumentNullException("value");

            Insert(index, (T)value);
        }

        void System.Collections.IList.Remove(object value)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException(System.ObjectModel.DataProcessing.Properties.Resources.NotSupported_ReadOnlyCollection);

            // An incompatible value is ignored without error, though a read-only list still throws
            // first.
            if (IsCompatibleObject(value))
                Remove((T)value);
        }

        #endregion

        #region IEnumerable, IEnumerable<T> implementation

        /// <summary>
        /// Enumeration walks the wrapped list directly and never triggers auto-growth.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return Items.GetEnumerator(); }

        #endregion

        public int Count { get { return Items.Count; } }

        private static Boolean IsCompatibleObject(object value)
        {
            // Null counts as compatible only when T can hold null, so Contains and IndexOf with
            // null on a value-type list return false and -1 instead of throwing.
            return (value is T) || (value == null && default(T) == null);
        }

        public bool IsAvailableIndex(int i)
        {
            // This only compares against zero and Count and reads nothing, so checking an index
            // never grows the list.
            return i >= 0 && i < Count;
        }
    }

    /// <summary>
    /// Holds an object and a callback that takes that object and a TR value; both are set once in
    /// the constructor.
    /// </summary>
    public class Context<TO, TR>
    {
        public Context(TO obj, Action<TO, TR> callback)
        {
            Obj = obj;
            Callback = callback;
        }

        public TO Obj { get; private set; }
        public Action<TO, TR> Callback { get; private set; }
    }
}
