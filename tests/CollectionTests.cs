/*
 * Tests the library's Collection<T> and ObservableCollection2<T> through both the generic and the
 * non-generic list interfaces. Reading past the end grows the list with made items unless
 * IsAutoGrowing is off. Writes, inserts and removals outside the list throw with the framework's
 * messages. A read-only backing list turns every change into NotSupportedException, and CopyTo
 * checks its target before copying. The last case traces the change events raised by each
 * operation, growth included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ObjectModel.DataProcessing;
using Xunit;

namespace System.ObjectModel.DataProcessing.Tests
{
    public class CollectionTests
    {
        public class Item
        {
            public int Number { get; set; }
        }

        [Fact]
        public void ReadingPastTheEndGrowsTheList()
        {
            var items = new Collection<Item>();
            // Reading index 2 of an empty list fills places 0, 1 and 2, so Count becomes 3. The
            // item read stays in place and is not made again.
            var item = items[2];
            Assert.Equal(3, items.Count);
            Assert.Same(item, items[2]);
            Assert.All(items, i => Assert.NotNull(i));

            int made = 0;
            // Factory is called once for each new place, from the lowest index up. Reading
            // numbers[1] makes items numbered 1 and 2, so index 1 holds Number 2.
            var numbers = new Collection<Item> { Factory = () => new Item { Number = ++made } };
            Assert.Equal(2, numbers[1].Number);
            Assert.Equal(new[] { 1, 2 }, numbers.Select(i => i.Number));
        }

        [Fact]
        public void GrowthIsOffWhenAutoGrowingIsOff()
        {
            var items = new Collection<int> { IsAutoGrowing = false };
            // With growth off, the read throws and leaves the list empty.
            Assert.Throws<ArgumentOutOfRangeException>(() => items[0]);
            Assert.Empty(items);
            Assert.False(items.IsAvailableIndex(0));
        }

        [Fact]
        public void BoundsErrorsCarryTheResourceMessages()
        {
            var items = new Collection<int>();
            items.Add(1);
            Assert.Throws<ArgumentOutOfRangeException>(() => items[-1]);
            // Writing one place past the end throws instead of growing, and the error names the
            // index parameter.
            var set = Assert.Throws<ArgumentOutOfRangeException>(() => items[1] = 5);
            Assert.StartsWith("Index was out of range.", set.Message);
            Assert.Equal("index", set.ParamName);
            Assert.StartsWith("Index was out of range.", Assert.Throws<ArgumentOutOfRangeException>(() => items.RemoveAt(1)).Message);
            // Insert accepts an index up to Count. So Insert(2) on a one-item list throws with the
            // List bounds message, while Insert(1) below appends.
            Assert.StartsWith("Index must be within the bounds of the List.", Assert.Throws<ArgumentOutOfRangeException>(() => items.Insert(2, 0)).Message);
            items.Insert(1, 2);
            items[0] = 7;
            Assert.Equal(new[] { 7, 2 }, items);
            Assert.True(items.Remove(2));
            Assert.False(items.Remove(2));
            items.Clear();
            Assert.Empty(items);
        }

        [Fact]
        public void ReadOnlyListRefusesEveryChange()
        {
            var items = new ReadOnlyCollection();
            const string message = "Collection is read-only.";
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items.Add(1)).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items[0] = 1).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items.Insert(0, 1)).Message);
            // Remove throws even for an item the list holds. The IList Remove of a string below
            // throws the read-only error before any type check.
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items.Remove(1)).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items.RemoveAt(0)).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => items.Clear()).Message);
            IList list = items;
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => list.Add(1)).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => list.Insert(0, 1)).Message);
            Assert.Equal(message, Assert.Throws<NotSupportedException>(() => list.Remove("x")).Message);
            Assert.True(list.IsReadOnly);
            Assert.True(list.IsFixedSize);
        }

        private class ReadOnlyCollection : Collection<int>
        {
            public ReadOnlyCollection()
            {
                // Replaces the backing list through the non-public Items property with a read-only
                // wrapper over {1, 2}, so every change reaches a list that refuses it.
                var field = typeof(Collection<int>).GetProperty("Items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                field.SetValue(this, Array.AsReadOnly(new[] { 1, 2 }));
            }
        }

        [Fact]
        public void NonGenericListCastsAndChecksItsArguments()
        {
            IList list = new Collection<int>();
            Assert.Equal(0, list.Add(4));
            Assert.Equal(1, list.Add(5));
            list.Insert(0, 3);
            Assert.Equal(new object[] { 3, 4, 5 }, list.Cast<object>());
            // Object arguments are cast to int. A null is refused with ArgumentNullException and a
            // string with InvalidCastException. Lookups of a wrong type answer false or -1, and
            // Remove of one does nothing.
            Assert.Throws<ArgumentNullException>(() => list.Add(null));
            Assert.Throws<ArgumentNullException>(() => list[0] = null);
            Assert.Throws<InvalidCastException>(() => list.Add("six"));
            Assert.False(list.Contains(null));
            Assert.Equal(-1, list.IndexOf("4"));
            Assert.Equal(1, list.IndexOf(4));
            list.Remove("4");
            list.Remove(4);
            Assert.Equal(new object[] { 3, 5 }, list.Cast<object>());
            // Through IList, reading past the end throws here rather than growing.
            Assert.Throws<ArgumentOutOfRangeException>(() => list[5]);
            list[1] = 6;
            Assert.Equal(6, list[1]);
            Assert.False(list.IsFixedSize);
            Assert.Same(((ICollection)list).SyncRoot, ((ICollection)list).SyncRoot);

            IList strings = new Collection<string>();
            // For a reference item type, null is an ordinary item.
            strings.Add(null);
            Assert.True(strings.Contains(null));
        }

        [Fact]
        public void CopyToChecksTheArrayFirst()
        {
            ICollection list = new Collection<int> { 1, 2 };
            Assert.Throws<ArgumentNullException>(() => list.CopyTo(null, 0));
            // Each case fails exactly one check: null array, rank, lower bound, negative index,
            // room after the index, element type. A long[] is refused too, so int items are not
            // widened.
            Assert.StartsWith("Only single dimensional arrays", Assert.Throws<ArgumentException>(() => list.CopyTo(new int[2, 2], 0)).Message);
            Assert.StartsWith("The lower bound of target array must be zero.",
                Assert.Throws<ArgumentException>(() => list.CopyTo(Array.CreateInstance(typeof(int), new[] { 2 }, new[] { 1 }), 0)).Message);
            Assert.StartsWith("Non-negative number required.", Assert.Throws<ArgumentOutOfRangeException>(() => list.CopyTo(new int[2], -1)).Message);
            Assert.StartsWith("Destination array is not long enough", Assert.Throws<ArgumentException>(() => list.CopyTo(new int[2], 1)).Message);
            Assert.StartsWith("Target array type is not compatible", Assert.Throws<ArgumentException>(() => list.CopyTo(new string[2], 0)).Message);
            Assert.StartsWith("Target array type is not compatible", Assert.Throws<ArgumentException>(() => list.CopyTo(new long[2], 0)).Message);

            var ints = new int[3];
            // Copying from index 1 leaves slot 0 at its default, giving {0, 1, 2}.
            list.CopyTo(ints, 1);
            Assert.Equal(new[] { 0, 1, 2 }, ints);
            var objects = new object[2];
            list.CopyTo(objects, 0);
            Assert.Equal(new object[] { 1, 2 }, objects);
        }

        [Fact]
        public void ObservableCollectionAnnouncesEachChangeWithItsIndex()
        {
            var items = new ObservableCollection2<string> { Factory = () => "new" };
            var events = new List<NotifyCollectionChangedEventArgs>();
            items.CollectionChanged += (sender, e) => events.Add(e);

            // Reading index 1 grows the empty list with two Add events, at 0 and at 1, before any
            // other change is made.
            Assert.Equal("new", items[1]);
            items[0] = "first";
            items.Insert(1, "second");
            // After the insert the list is first, second, new, so removing index 2 reports the
            // grown item "new" at index 2.
            items.RemoveAt(2);
            items.Clear();

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace,
                NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Reset }, events.Select(e => e.Action));
            Assert.Equal(new[] { 0, 1 }, events.Take(2).Select(e => e.NewStartingIndex));
            Assert.Equal("first", events[2].NewItems[0]);
            Assert.Equal("new", events[2].OldItems[0]);
            Assert.Equal(0, events[2].NewStartingIndex);
            Assert.Equal(1, events[3].NewStartingIndex);
            Assert.Equal("new", events[4].OldItems[0]);
            Assert.Equal(2, events[4].OldStartingIndex);
        }
    }
}
