using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A model for one value read from the property bag by its tag.
    /// </summary>
    public class SingleValuePropertyModel : SysApiPropertyModel
    {
        private string _placeHolderText;

        /// <summary>
        /// Creates a model for the value at the given tag.
        /// </summary>
        public SingleValuePropertyModel(PropertyBag bag, AttributeTag tag)
            : base(bag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Gets the tag of the value.
        /// </summary>
        public AttributeTag Tag { get; private set; }

        /// <summary>
        /// Gets or sets the test that marks a value as undefined; null means every value is defined.
        /// </summary>
        public Predicate<object> UndefinedValuePredicate { get; set; }

        /// <summary>
        /// Gets or sets the text shown in place of an absent or undefined value.
        /// </summary>
        public string PlaceHolderText
        {
            get { return _placeHolderText; }
            set
            {
                if (_placeHolderText != value)
                {
                    _placeHolderText = value;
                    OnPropertyChanged("PlaceHolderText");
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        /// <summary>
        /// Gets the value in the bag, or null when the bag lacks it.
        /// </summary>
        public object Value
        {
            get
            {
                SysProperty property = Bag.GetProperty(Tag);
                return property == null ? null : property.Value;
            }
        }

        /// <summary>
        /// Gets whether the value is absent or undefined.
        /// </summary>
        public bool IsUndefined
        {
            get { return !IsPresent || (UndefinedValuePredicate != null && UndefinedValuePredicate(Value)); }
        }

        /// <summary>
        /// Gets what is shown: the placeholder text for an undefined value, else the value.
        /// </summary>
        public virtual object DisplayValue
        {
            get { return IsUndefined ? PlaceHolderText : Value; }
        }

        /// <inheritdoc/>
        public override bool IsPresent
        {
            get { return Bag.ContainsProperty(Tag); }
        }

        /// <inheritdoc/>
        public override IEnumerable<AttributeTag> ApplicableTags
        {
            get { return new[] { Tag }; }
        }

        /// <inheritdoc/>
        public override void HandlePropertyChange(NotifyCollectionChangedAction action, AttributeTag tag)
        {
            OnPropertyChanged("Value");
            OnPropertyChanged("IsPresent");
            OnPropertyChanged("DisplayValue");
        }
    }
}
