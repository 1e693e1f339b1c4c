/*
 * Exercises the library's extension helpers and small utility types with xUnit facts, each fact
 * building its own inputs and checking results against literal expectations. The facts cover
 * exception reports, adding to and searching collections, enum descriptions, string helpers, set
 * union, a null-aware comparer, and the Lazy and Dynamic wrappers. No state is shared between
 * facts, so they can run in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ObjectModel.DataProcessing;
using Xunit;

namespace System.ObjectModel.DataProcessing.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Two members, one with a Description attribute and one without, so GetDescription is
        /// checked on both of its paths.
        /// </summary>
        public enum Shade
        {
            Plain,
            [Description("Dark grey")]
            Dark,
        }

        [Fact]
        public void ExceptionReportListsInnerMessagesFirstAndTheStack()
        {
            Exception error;
            // Throwing and catching fills in the stack trace that the report's frame lines are
            // built from; an exception that is only constructed has no trace.
            try { throw new InvalidOperationException("outer", new ArgumentException("inner")); }
            catch (Exception e) { error = e; }

            // Exception.ToString takes no arguments, so this call resolves to an extension
            // overload taking a culture.
            var report = error.ToString(CultureInfo.InvariantCulture);
            // The report opens with a newline and a header, then lists the innermost exception
            // first, each as its full type name in brackets and its message, indented three
            // spaces: the inner ArgumentException comes before the outer
            // InvalidOperationException.
            Assert.StartsWith("\nHandled Exception: \n   [System.ArgumentException]: inner\n   [System.InvalidOperationException]: outer\n", report);
            // Only the frame text up to "line " is matched, so the line number itself can change
            // without breaking the fact.
            Assert.Contains("   at System.ObjectModel.DataProcessing.Tests.ExtensionsTests.ExceptionReportListsInnerMessagesFirstAndTheStack() in ExtensionsTests.cs:line ", report);
        }

        [Fact]
        public void AddRangeSkipsNullsAndReturnsTheSource()
        {
            var collection = new Collection<string>();
            // AddRange hands back the same instance it was called on, which is what lets the
            // LinkedList calls below chain.
            Assert.Same(collection, collection.AddRange(new[] { "a", null, "b" }));
            Assert.Equal(new[] { "a", "b" }, collection);
            IList<string> list = new List<string>();
            // The null in the input is dropped, leaving just "c".
            Assert.Equal(new[] { "c" }, list.AddRange(new[] { null, "c" }));
            var linked = new LinkedList<string>();
            // A null range is accepted and adds nothing, so the chained AddRange(null) still
            // yields only "d".
            Assert.Equal(new[] { "d" }, linked.AddRange(new[] { "d", null }).AddRange(null));
            // A null target throws, unlike a null range.
            Assert.Throws<ArgumentNullException>(() => ((Collection<string>)null).AddRange(new string[0]));
        }

        [Fact]
        public void AddOrReplaceReplacesTheFirstMatchOrAdds()
        {
            // Traced: "blueberry" replaces "banana", the first item starting with b; nothing
            // starts with c, so "cherry" is appended; a null value with an always-true predicate
            // is expected to leave "apple" in place.
            IList<string> list = new List<string> { "apple", "banana" };
            list.AddOrReplace("blueberry", i => i.StartsWith("b"));
            list.AddOrReplace("cherry", i => i.StartsWith("c"));
            list.AddOrReplace(null, i => true);
            Assert.Equal(new[] { "apple", "blueberry", "cherry" }, list);
            // A null predicate throws even when the value is present.
            Assert.Throws<ArgumentNullException>(() => list.AddOrReplace("x", null));
        }

        [Fact]
        public void IndexOfFindsByEqualityOrPredicate()
        {
            // The null element lets the search for null be checked without a comparison failing on
            // it.
            IEnumerable<string> items = new[] { "a", "b", null };
            Assert.Equal(1, items.IndexOf("b"));
            // The cast is needed to pick the equality overload; a bare null would fit the
            // predicate overload as well.
            Assert.Equal(2, items.IndexOf((string)null));
            Assert.Equal(-1, items.IndexOf("z"));
            Assert.Equal(1, items.IndexOf(i => i == "b"));
            Assert.Equal(-1, items.IndexOf(i => i == "z"));
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<string>)null).IndexOf("a"));
        }

        [Fact]
        public void DescriptionFallsBackToTheName()
        {
            Assert.Equal("Dark grey", Shade.Dark.GetDescription());
            Assert.Equal("Plain", Shade.Plain.GetDescription());
        }

        [Fact]
        public void StringHelpersTrimParseAndCapitalize()
        {
            Assert.Null(((string)null).TrimIfNotNull());
            Assert.Equal("a b", " a b ".TrimIfNotNull());
            // Whitespace-only input counts as empty, and both the default " d " and the value " v
            // " come back trimmed.
            Assert.Equal("d", "  ".GetValueOrDefaultIfNullOrEmpty(" d "));
            Assert.Equal("v", " v ".GetValueOrDefaultIfNullOrEmpty("d"));
            Assert.Equal(12u, "12".ToUInt32());
            // ToUInt32 returns null for "-1", which is out of range, rather than throwing.
            Assert.Null("-1".ToUInt32());
            // Only the first letter is upper-cased; an empty string stays empty and null stays
            // null.
            Assert.Equal("Abc", "abc".ToUpLetrString());
            Assert.Equal("", "".ToUpLetrString());
            Assert.Null(((string)null).ToUpLetrString());
        }

        [Fact]
        public void UnionAddsValuesOnceAndUnionIfNotNullSkipsNulls()
        {
            // Only values not yet present are appended, so "b" appears once and the original order
            // is kept.
            Assert.Equal(new[] { "a", "b", "c" }, new[] { "a", "b" }.Union("b", "c"));
            // Null arguments are dropped before the union.
            Assert.Equal(new[] { "a", "c" }, new[] { "a" }.UnionIfNotNull(null, "c"));
            Assert.Throws<ArgumentNullException>(() => ((string[])null).Union("a"));
        }

        [Fact]
        public void ObjectComparerUsesThePredicateOrTheComparableOrder()
        {
            // A supplied comparison replaces the natural order: reversing CompareTo turns
            // Compare(1, 2) into 1.
            Assert.Equal(1, new ObjectComparer<int>((x, y) => y.CompareTo(x)).Compare(1, 2));
            var strings = new ObjectComparer<string>();
            // Without a comparison, null sorts before any value and two nulls are equal; the exact
            // results -1, 1 and 0 are checked, not just their signs.
            Assert.Equal(-1, strings.Compare(null, "a"));
            Assert.Equal(1, strings.Compare("a", null));
            Assert.Equal(0, strings.Compare(null, null));
            Assert.True(strings.Compare("b", "a") > 0);
            var objects = new ObjectComparer<object>();
            Assert.Equal(-1, objects.Compare(null, new object()));
            // Two distinct plain objects compare as 0, since object has no ordering of its own.
            Assert.Equal(0, objects.Compare(new object(), new object()));
            IComparer comparer = strings;
            Assert.True(comparer.Compare("a", "b") < 0);
            // Through the non-generic interface the arguments are cast to T, so an int given to a
            // string comparer throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => comparer.Compare(1, "a"));
        }

        [Fact]
        public void LazyCreatesTheValueOnceOnFirstRead()
        {
            int calls = 0;
            var lazy = new Lazy<object>(() => { calls++; return new object(); });
            Assert.False(lazy.IsValueCreated);
            // Both reads return one instance, and the counter confirms the factory ran exactly
            // once.
            Assert.Same(lazy.Value, lazy.Value);
            Assert.Equal(1, calls);
            Assert.True(lazy.IsValueCreated);
            // Given a Type, the value is an instance of that type, here a List<int> behind
            // IList<int>.
            Assert.IsType<List<int>>(new Lazy<IList<int>>(typeof(List<int>)).Value);
            Assert.NotNull(new Lazy<List<int>>().Value);
            Assert.Throws<ArgumentNullException>(() => new Lazy<object>((Type)null));
            // A factory failure surfaces as a plain Exception with the original message and the
            // original exception as InnerException; Assert.Throws requires that exact type.
            var error = Assert.Throws<Exception>(() => new Lazy<int>(() => throw new InvalidOperationException("boom")).Value);
            Assert.Equal("boom", error.Message);
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }

        [Fact]
        public void DynamicReadsThroughTheAccessorEachTime()
        {
            int value = 1;
            // Dynamic keeps the accessor, not a captured value, so the change to the local shows
            // on the next read.
            var dynamic = new Dynamic<int>(() => value);
            Assert.Equal(1, dynamic.Value);
            value = 2;
            Assert.Equal(2, dynamic.Value);
        }
    }
}
