/*
 * Tests the string word helpers from the UI layer and the data grid cell validators. The string
 * facts pin down how words are split, counted, found at a caret position and returned with their
 * start offset. The validator facts build an int rule holding a nested int rule and an untyped
 * object rule, then check the order of the results and how a value of the wrong type, or null, is
 * reported.
 */
using System;
using System.Linq;
using System.ObjectModel.DataProcessing.UI;
using System.ObjectModel.DataProcessing.UI.Behaviors;
using Xunit;

namespace System.ObjectModel.DataProcessing.Tests
{
    public class StringExtensionTests
    {
        [Fact]
        public void RemoveDoubleSpaceLeavesSingleSpaces()
        {
            Assert.Equal("a b c", "a    b  c".RemoveDoubleSpace());
        }

        [Fact]
        public void GetWordCountCountsRunsBetweenSplitters()
        {
            // Commas, spaces and periods split words, and runs of them make no empty words, so
            // both strings count as shown and an empty string counts zero.
            Assert.Equal(3, "one, two  three".GetWordCount());
            Assert.Equal(2, " one two.".GetWordCount());
            Assert.Equal(0, "".GetWordCount());
        }

        [Fact]
        public void GetWordIndexFindsTheWordAtTheCaret()
        {
            // Two spaces separate the words: a caret at 5, just after "hello", still counts as
            // word 0; 6 lies between the spaces and gives -1; 7 starts "world", and 12 is the end
            // of the text.
            const string text = "hello  world";
            Assert.Equal(0, text.GetWordIndex(0));
            Assert.Equal(0, text.GetWordIndex(5));
            Assert.Equal(-1, text.GetWordIndex(6));
            Assert.Equal(1, text.GetWordIndex(7));
            Assert.Equal(1, text.GetWordIndex(12));
            Assert.Equal(0, " hello".GetWordIndex(2));
        }

        [Fact]
        public void GetWordByIndexGivesTheWordAndItsStart()
        {
            var second = "hello, world".GetWordByIndex(1);
            Assert.Equal("world", second.Word);
            Assert.Equal(7, second.Start);
            // Key joins the start, the length and the word with underscores: 7, 5 and "world".
            Assert.Equal("7_5_world", second.Key);
            var first = "hello, world".GetWordByIndex(0);
            Assert.Equal(new object[] { "hello", 0 }, new object[] { first.Word, first.Start });
            // An index past the last word, or a negative one, gives null.
            Assert.Null("hello, world".GetWordByIndex(2));
            Assert.Null("hello".GetWordByIndex(-1));
            var leading = " hello".GetWordByIndex(0);
            // Start is an offset into the original string, so the leading space puts "hello" at 1.
            Assert.Equal(new object[] { "hello", 1 }, new object[] { leading.Word, leading.Start });
        }
    }

    public class DataGridCellValidatorTests
    {
        /// <summary>
        /// Builds the pair each rule returns: the state comes from the condition, and the message
        /// is kept whether the rule passes or fails.
        /// </summary>
        private static Tuple<DataGridCellValidatorState, string> Check(bool valid, string message)
        {
            return Tuple.Create(valid ? DataGridCellValidatorState.Valid : DataGridCellValidatorState.Error, message);
        }

        private static DataGridCellValidator<int> CreateValidator()
        {
            var validator = new DataGridCellValidator<int>(value => Check(value >= 0, "not negative"));
            validator.Add(new DataGridCellValidator<int>(value => Check(value < 100, "under 100")));
            validator.Add(new DataGridCellValidator(value => Check(value != null, "present")));
            return validator;
        }

        [Fact]
        public void ValidateRunsThePredicateThenTheNestedValidators()
        {
            // For 150 the outer rule passes, the nested under-100 rule fails and the object rule
            // passes; results come outer first, then the nested rules in the order they were
            // added.
            var states = CreateValidator().Validate(150);
            Assert.Equal(new[] { "not negative", "under 100", "present" }, states.Select(s => s.Item2));
            Assert.Equal(new[] { DataGridCellValidatorState.Valid, DataGridCellValidatorState.Error, DataGridCellValidatorState.Valid },
                states.Select(s => s.Item1));
            // Count enumerates the two nested validators, not the outer predicate.
            Assert.Equal(2, CreateValidator().Count());
            Assert.Throws<ArgumentNullException>(() => CreateValidator().Add(null));
        }

        [Fact]
        public void ValidateOfAnObjectChecksItsType()
        {
            IDataGridCellValidator validator = CreateValidator();
            Assert.Equal(new[] { DataGridCellValidatorState.Error, DataGridCellValidatorState.Valid, DataGridCellValidatorState.Valid },
                validator.Validate(-1).Select(s => s.Item1));

            // A string is not an int, so both int rules report Error with "Error converting"
            // instead of their own message, while the object rule still runs.
            var states = validator.Validate("text");
            Assert.Equal(Tuple.Create(DataGridCellValidatorState.Error, "Error converting"), states[0]);
            Assert.Equal(Tuple.Create(DataGridCellValidatorState.Error, "Error converting"), states[1]);
            Assert.Equal(Tuple.Create(DataGridCellValidatorState.Valid, "present"), states[2]);

            // Null is no int, but it is an object: the object rule runs and judges it.
            states = validator.Validate(null);
            Assert.Equal(Tuple.Create(DataGridCellValidatorState.Error, "Error converting"), states[0]);
            Assert.Equal(Tuple.Create(DataGridCellValidatorState.Error, "present"), states[2]);
            // A validator built with no predicate and no nested rules returns no states at all.
            Assert.Empty(((IDataGridCellValidator)new DataGridCellValidator<int>()).Validate(1));
        }
    }
}
