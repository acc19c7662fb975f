using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A model for a value chosen from a list of options. The options come from the bag (a list of
    /// attributes, a bitset or a delimited string) or from a fixed list, unless set explicitly.
    /// </summary>
    public class ChoicePropertyModel : SingleValuePropertyModel, IHaveChoiceOptions
    {
        private readonly Func<ChoiceOptionList> _readOptions;
        private readonly AttributeTag[] _optionTags;
        private ChoiceOptionList _choiceOptions;
        private bool _placeHolderOverridesValue;

        /// <summary>
        /// Creates a model whose options are the values of <paramref name="count"/> consecutive
        /// attributes starting at <paramref name="listTag"/>.
        /// </summary>
        public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, AttributeTag listTag, int count)
            : base(bag, tag)
        {
            _optionTags = Enumerable.Range(0, count).Select(i => listTag + i).ToArray();
            _readOptions = () => new ChoiceOptionList(
                _optionTags.Where(Bag.ContainsProperty).Select(t => CreateOption(Bag[t].Value)));
        }

        /// <summary>
        /// Creates a model whose options are the numbers of the bits set in the value at
        /// <paramref name="bitsetTag"/>.
        /// </summary>
        public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, AttributeTag bitsetTag)
            : base(bag, tag)
        {
            _optionTags = new[] { bitsetTag };
            _readOptions = () =>
            {
                uint bits = (uint)Bag.GetPropertyOrDefault(bitsetTag, 0U);
                return new ChoiceOptionList(
                    Enumerable.Range(0, 32).Where(i => (bits & (1U << i)) != 0).Select(i => CreateOption((uint)i)));
            };
        }

        /// <summary>
        /// Creates a model with a fixed list of options; items that are not ChoiceOptions become
        /// options captioned with their text.
        /// </summary>
        public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, IList options)
            : base(bag, tag)
        {
            _optionTags = new AttributeTag[] { };
            var list = new ChoiceOptionList(options.Cast<object>().Select(o => o as ChoiceOption ?? CreateOption(o)));
            _readOptions = () => list;
        }

        /// <summary>
        /// Creates a model whose options are the parts of the string at <paramref name="listTag"/>,
        /// split at any of the separators (whitespace when there are none).
        /// </summary>
        public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, AttributeTag listTag, char[] separators)
            : base(bag, tag)
        {
            _optionTags = new[] { listTag };
            _readOptions = () => new ChoiceOptionList(
                ((string)Bag.GetPropertyOrDefault(listTag, string.Empty) ?? string.Empty)
                    .Split(separators, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => CreateOption(part)));
        }

        /// <summary>
        /// Gets or sets the options; once set, they replace the options read from the source.
        /// </summary>
        public ChoiceOptionList ChoiceOptions
        {
            get { return _choiceOptions ?? _readOptions(); }
            set
            {
                _choiceOptions = value;
                OnPropertyChanged("ChoiceOptions");
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Gets or sets the text shown when the value matches no option.
        /// </summary>
        public string InvalidOptionString { get; set; }

        /// <summary>
        /// Gets or sets the type the value is converted to before it is matched to an option.
        /// </summary>
        public Type ExpectedChoiceType { get; set; }

        /// <summary>
        /// Gets or sets whether the placeholder text is shown even when there is a value.
        /// </summary>
        public bool PlaceHolderOverridesValue
        {
            get { return _placeHolderOverridesValue; }
            set
            {
                _placeHolderOverridesValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Gets the option matching the value, or null.
        /// </summary>
        public ChoiceOption SelectedOption
        {
            get
            {
                object value = Value;
                if (value != null && ExpectedChoiceType != null)
                {
                    value = Convert.ChangeType(value, ExpectedChoiceType, CultureInfo.InvariantCulture);
                }
                return ChoiceOptions.FindOptionForValue(value);
            }
        }

        /// <summary>
        /// Gets the placeholder text, the selected option's caption, or the invalid option text.
        /// </summary>
        public override object DisplayValue
        {
            get
            {
                if (PlaceHolderOverridesValue || IsUndefined)
                {
                    return PlaceHolderText;
                }
                ChoiceOption option = SelectedOption;
                return option != null ? option.Caption : InvalidOptionString;
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<AttributeTag> ApplicableTags
        {
            get { return base.ApplicableTags.Concat(_optionTags); }
        }

        private static ChoiceOption CreateOption(object value)
        {
            return new ChoiceOption { Value = value, Caption = Convert.ToString(value, CultureInfo.InvariantCulture) };
        }
    }
}
