using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// This class is used to define a mapping between a name (caption) and a value.
    /// </summary>
    public class ChoiceOption
    {
        /// <summary>
        /// Initializes a new instance of the ChoiceOption class.
        /// </summary>
        public ChoiceOption()
        {
        }

        /// <summary>
        /// Gets or sets the value of the ChoiceOption object.
        /// </summary>
        public virtual object Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the caption of the ChoiceOption object.
        /// </summary>
        public string Caption
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the string that should be displayed for the ChoiceOption.
        /// </summary>
        /// <returns>A caption defined for the ChoiceOption, or null if no caption is defined.</returns>
        public override string ToString()
        {
            // List controls display this text. It is null when no caption is set.
            return Caption;
        }
    }

    /// <summary>
    /// This class extends a list of ChoiceOptions with some convenience methods.
    /// </summary>
    public class ChoiceOptionList : List<ChoiceOption>
    {
        /// <summary>
        /// This constructor exists solely to match the List&lt;T>() constructor.
        /// </summary>
        public ChoiceOptionList()
            : base()
        {
        }

        /// <summary>
        /// This constructor exists solely to match the List&lt;T>(int) constructor.
        /// </summary>
        /// <param name="capacity">The initial max capacity of the list before needing to resize internal data structures.</param>
        public ChoiceOptionList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// This constructor exists solely to match the List&lt;T>(IEnumerable&lt;T>) constructor.
        /// </summary>
        /// <param name="collection">The existing collection to initialize the list from.</param>
        public ChoiceOptionList(IEnumerable<ChoiceOption> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Find the ChoiceOption in the list with the matching value.
        /// </summary>
        /// <param name="value">The value to match in our collection.</param>
        /// <returns>The matching ChoiceOption or null if a match wasn't found.</returns>
        public ChoiceOption FindOptionForValue(object value)
        {
            // A null search value never matches, not even an option whose Value is null.
            if (value == null)
            {
                return null;
            }

            foreach (var option in this)
            {
                try
                {
                    // Each option value is converted to the searched value's type using the
                    // invariant culture. For example, an option "5" matches an int 5, and a string
                    // search compares against option values as text.
                    var convertedValue = Convert.ChangeType(option.Value, value.GetType(), CultureInfo.InvariantCulture);

                    // The first match wins, so a later duplicate value is never returned.
                    if (convertedValue != null && convertedValue.Equals(value))
                    {
                        return option;
                    }
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                {
                    // Thrown by Convert.ChangeType when it can't convert the value, can't parse
                    // it, or the value is out of the type's range.
                    // Since we don't know that the values will be the same type or
                    // that they can be converted, we just swallow the exception and
                    // return null.
                }
            }

            return null;
        }

        /// <summary>
        /// Determine if the collection of options contains the value.
        /// </summary>
        /// <param name="value">Value that we are trying to verify exists.</param>
        /// <returns>True if the value is contained in the ChoiceList as a ChoiceOption, false otherwise.</returns>
        public bool ContainsValue(object value)
        {
            // Uses the same matching as FindOptionForValue, so a null value always gives false.
            return FindOptionForValue(value) != null;
        }
    }
}
