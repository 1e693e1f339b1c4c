/*
 * A composite validator for cell values: an optional predicate yields one state-and-message tuple,
 * then each nested validator appends its own results in the order they were added, and all results
 * are returned as one flat array. Enumerating the object yields the nested validators, which
 * together with Add allows collection-initializer syntax. The untyped Validate first checks that
 * the value fits T and reports a conversion error when it does not. The non-generic subclass fixes
 * T to object.
 */
using System.Collections.Generic;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridCellValidator<T> : IDataGridCellValidator<T>, IDataGridCellValidator, IEnumerable<IDataGridCellValidator>, Collections.IEnumerable
    {
        /// <summary>
        /// May be null when the parameterless constructor is used; then only nested results are
        /// returned. Protected so subclasses can assign it.
        /// </summary>
        protected Func<T, Tuple<DataGridCellValidatorState, string>> Predicate;
        /// <summary>
        /// A predicate plus two nested validators that each return one tuple yields three tuples,
        /// the predicate's first; with no predicate and no nested validators the result is an empty
        /// array.
        /// </summary>
        public virtual Tuple<DataGridCellValidatorState, string>[] Validate(T value)
        {
            List<Tuple<DataGridCellValidatorState, string>> validatorInfos = new List<Tuple<DataGridCellValidatorState, string>>();

            if (this.Predicate != null)
            {
                validatorInfos.Add(this.Predicate(value));
            }
            for (int index = 0; index < NestedValidators.Count; index++)
            {
                validatorInfos.AddRange(NestedValidators[index].Validate(value));
            }
            return validatorInfos.ToArray();
        }
        #region IEnumerable<IDataGridCellValidator> Members
        /// <summary>
        /// Yields the nested validators, not their results.
        /// </summary>
        IEnumerator<IDataGridCellValidator> IEnumerable<IDataGridCellValidator>.GetEnumerator()
        {
            return NestedValidators.GetEnumerator();
        }
        #endregion
        #region IEnumerable Members
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return NestedValidators.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Readonly, so the list is never replaced; it only grows through Add.
        /// </summary>
        private readonly IList<IDataGridCellValidator> NestedValidators = new List<IDataGridCellValidator>();
        public DataGridCellValidator()
        {
        }
        public DataGridCellValidator(Func<T, Tuple<DataGridCellValidatorState, string>> predicate)
        {
            this.Predicate = predicate;
        }

        /// <summary>
        /// Rejects null and returns the same instance so callers can keep configuring it; adding a
        /// validator twice makes it run twice.
        /// </summary>
        public IDataGridCellValidator Add(IDataGridCellValidator validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }
            NestedValidators.Add(validator);
            return validator;
        }
        Tuple<DataGridCellValidatorState, string>[] IDataGridCellValidator.Validate(object value)   
        {
            List<Tuple<DataGridCellValidatorState, string>> validatorInfos = new List<Tuple<DataGridCellValidatorState, string>>();
            // Accepts a T, or null when T allows null: with T = int, null gives "Error
            // converting", while with T = string, null reaches the predicate. On a mismatch the
            // predicate is skipped but nested validators still get the raw value.
            if (value is T || (value == null && default(T) == null))
            {
                if (this.Predicate != null)
                {
                    validatorInfos.Add(this.Predicate((T)value));
                }
            }
            else
            {
                validatorInfos.Add(new Tuple<DataGridCellValidatorState, string>(DataGridCellValidatorState.Error, "Error converting"));
            }
            for (int index = 0; index < NestedValidators.Count; index++)
            {
                validatorInfos.AddRange(NestedValidators[index].Validate(value));
            }
            return validatorInfos.ToArray();
        }
    }
    public class DataGridCellValidator : DataGridCellValidator<object>
    {
        public DataGridCellValidator()
        {
        }
        public DataGridCellValidator(Func<object, Tuple<DataGridCellValidatorState, string>> predicate)
            : base(predicate)
        {
        }
    }
}
