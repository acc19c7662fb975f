using System;
using System.Collections.Generic;
using System.ComponentModel;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>PropertyViewModelBase base abstract class from which all derived property view models should inherit.</summary>
    public abstract class PropertyViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private PropertyBag _bag;
        private PropertyDefinition _propertyDefinition;
        private SysApiPropertyGroupManager _propertyManager;
        private bool _isLoadingDelayedProperties;
        private string _caption;

        /// <summary>Indicates whether the property has content to display.</summary>
        public abstract bool HasContent { get; }

        /// <summary> Returns the tags that this property uses to fetch an attribute from the attribute bag.</summary>
        public abstract IEnumerable<AttributeTag> ApplicableTags { get; }

        /// <summary>Abstract method used to clean the property view model.</summary>
        protected abstract void Cleanup();

        /// <summary>
        /// Initializes an instance of the <see cref="PropertyViewModelBase"/> class.
        /// </summary>
        /// <param name="bag">The base <see cref="PropertyBag"/> object."/></param>
        /// <param name="definition">The <see cref="PropertyDefinition"/> object for the property.</param>
        /// <param name="manager">The <see cref="SysApiPropertyGroupManager"/> object for the property.</param>
        public PropertyViewModelBase(PropertyBag bag, PropertyDefinition definition, SysApiPropertyGroupManager manager)
        {
            _bag = bag;
            _propertyDefinition = definition;
            _propertyManager = manager;
            // A delayed definition starts in the loading state. The flag can only go from true to
            // false afterwards, so a non-delayed property never shows the loading placeholder.
            _isLoadingDelayedProperties = definition.IsDelayed;
            // The caption starts from the definition text. Rules may overwrite it later through
            // the Caption setter.
            _caption = this.PropertyDefinition.Caption;
        }

        /// <summary>
        /// Gets the definition of the property.
        /// </summary>
        public PropertyDefinition PropertyDefinition
        {
            get { return _propertyDefinition; }
        }

        /// <summary>
        /// Gets or sets the displayed caption of the property.
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                // Assigning an equal caption raises no PropertyChanged, so rule refreshes that
                // reapply the same text don't notify bindings again.
                if (value != _caption)
                {
                    _caption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }

        /// <summary>
        /// Clean the property model.
        /// </summary>
        public void Dispose()
        {
            // Dispose only delegates to Cleanup, so each derived class decides what to release,
            // for example through CleanupModel.
            Cleanup();
        }

        /// <summary>
        /// Occurs when the <see cref="HasContent"/> property value changes.
        /// </summary>
        public event EventHandler HasContentChanged;

        /// <summary>
        /// Raises the <see cref="HasContentChanged"/> event.
        /// </summary>
        protected virtual void OnHasContentChanged()
        {
            if (HasContentChanged != null)
            {
                // Listeners of the typed event are notified before the PropertyChanged for
                // HasContent is raised.
                HasContentChanged(this, new EventArgs());
            }

            OnPropertyChanged("HasContent");
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Creates a property model for this view model. If a custom model factory is provided, that factory will be used in place
        /// of the default factory to create the model.
        /// </summary>
        /// <param name="valueTag">The attribute tag that can be used to fetch the value.</param>
        /// <param name="customModelFactory">The custom model factory. This parameter defaults to null.</param>
        /// <returns>The model that is created.</returns>
        protected SimplePropertyModel CreateModel(AttributeTag valueTag, CustomPropertyModelFactory customModelFactory = null)
        {
            // A model is chosen in this order: the custom factory, then the range info kind, then
            // a formatted or plain single-value model. A factory that returns null falls through
            // to the defaults.
            SimplePropertyModel model = null;
            if (customModelFactory != null)
            {
                model = customModelFactory(_propertyDefinition, _propertyManager);
            }

            if (model == null && _propertyDefinition.RangeInfo != null)
            {
                // Bitset and delimited-list ranges read the tag at SysAttr offset by Index. An
                // attribute list instead passes the base tag and a count.
                model = _propertyDefinition.RangeInfo.Visit<SimplePropertyModel>(new RangeInfoVisitor<SimplePropertyModel>
                {
                    AttributeListRangeInfoCase =
                        info => new ChoicePropertyModel(_bag, valueTag, info.SysAttr, info.Count)
                        {
                            InvalidOptionString = UixmlStringLibrary.InvalidSelection
                        },
                    BitsetRangeInfoCase =
                        info => new ChoicePropertyModel(_bag, valueTag, info.SysAttr + info.Index)
                        {
                            InvalidOptionString = UixmlStringLibrary.InvalidSelection
                        },
                    ConstOptionsRangeInfoCase =
                        info => new ChoicePropertyModel(_bag, valueTag, info.Options)
                        {
                            ExpectedChoiceType = _propertyDefinition.ExpectedType,
                            InvalidOptionString = UixmlStringLibrary.InvalidSelection
                        },
                    DelimitedListRangeInfoCase =
                        info => new ChoicePropertyModel(
                            _bag, valueTag, info.SysAttr + info.Index,
                            string.IsNullOrEmpty(info.Separators) ? new char[] { } : info.Separators.ToCharArray())
                        {
                            ExpectedChoiceType = _propertyDefinition.ExpectedType,
                            InvalidOptionString = UixmlStringLibrary.InvalidSelection
                        },
                    MinMaxRangeInfoCase =
                        info => new ContinuousRangePropertyModel(_bag, valueTag, _propertyDefinition.FormatInfo)
                        {
                            MinTag = info.MinTag,
                            MaxTag = info.MaxTag,
                            MinValue = info.MinValue,
                            MaxValue = info.MaxValue
                        }
                });
            }

            if (model == null)
            {
                if (this.PropertyDefinition.FormatInfo != null)
                {
                    model = new FormattedPropertyModel(_bag, valueTag, this.PropertyDefinition.FormatInfo);
                }
                else
                {
                    model = new SingleValuePropertyModel(_bag, valueTag);
                }
            }
            // Only models deriving from SingleValuePropertyModel get the undefined-value test.
            SingleValuePropertyModel singleValueModel = model as SingleValuePropertyModel;
            if (singleValueModel != null)
            {
                singleValueModel.UndefinedValuePredicate = this.ValueIsUndefined;
            }
            // These flags come from the definition here, and RulesEngine may replace them later.
            // Any visibility other than Hidden displays the model.
            model.IsWritable = this.PropertyDefinition.IsWritable;
            model.ShouldDisplay = this.PropertyDefinition.Visibility != PropertyVisibility.Hidden;
            return model;
        }

        /// <summary>Configures the specified property model after it is created.</summary>
        /// <param name="model">The model to be configured.</param>
        protected virtual void SetupModel(SimplePropertyModel model)
        {
            // Models that aren't SysApiPropertyModel get no setup at all, not even placeholder
            // text.
            SysApiPropertyModel sysApiModel = model as SysApiPropertyModel;
            if (sysApiModel != null)
            {
                _propertyManager.AddPropertiesToModel(sysApiModel);
                SingleValuePropertyModel singleValueModel = model as SingleValuePropertyModel;
                if (singleValueModel != null)
                {
                    if (this.PropertyDefinition.Visibility == PropertyVisibility.AlwaysVisible)
                    {
                        // Only always-visible properties get placeholder text. It is the loading
                        // text while delayed data is pending, otherwise the definition's text,
                        // otherwise the unknown text.
                        singleValueModel.PlaceHolderText = _isLoadingDelayedProperties
                            ? UixmlStringLibrary.PropertyLoading
                            : (this.PropertyDefinition.PlaceholderText ?? UixmlStringLibrary.PropertyUnknown);
                    }

                    ChoicePropertyModel choiceModel = model as ChoicePropertyModel;
                    if (choiceModel != null)
                    {
                        // The loading text replaces the displayed choice only while loading, only
                        // for a delayed definition, and only when the bag already holds the
                        // attribute.
                        if (_isLoadingDelayedProperties && _propertyDefinition.IsDelayed && _bag.ContainsProperty(_propertyDefinition.SysAttr))
                        {
                            choiceModel.PlaceHolderText = UixmlStringLibrary.PropertyLoading;
                            choiceModel.PlaceHolderOverridesValue = true;
                        }

                        MappingFormatInfo mappingFormatInfo = this.PropertyDefinition.FormatInfo as MappingFormatInfo;
                        if (mappingFormatInfo != null)
                        {
                            // Choices from a mapping format replace whatever options the model was
                            // built with.
                            choiceModel.ChoiceOptions = mappingFormatInfo.ChoiceOptions;
                        }
                    }
                }
            }
        }

        /// <summary>Cleans up a specified property model when its no longer needed.</summary>
        /// <param name="model">The model to be cleaned.</param>
        protected virtual void CleanupModel(SimplePropertyModel model)
        {
            SysApiPropertyModel sysApiModel = model as SysApiPropertyModel;
            if (sysApiModel != null)
            {
                // Counterpart of AddPropertiesToModel in SetupModel; call it for every model that
                // was set up.
                _propertyManager.RemovePropertiesFromModel(sysApiModel);
            }
        }

        /// <summary>Gets or sets a value indicating whether the property based on this view model is still 
        /// waiting on delayed property information about the device.</summary>
        /// <value>True if the property is waiting on delayed property information, false otherwise.</value>
        public bool IsLoadingDelayedProperties
        {
            get
            {
                return _isLoadingDelayedProperties;
            }
            set
            {
                // Setting true is ignored, and setting false a second time does nothing, so
                // OnDoneLoadingDelayedProperties runs at most once per instance.
                if (_isLoadingDelayedProperties && !value)
                {
                    // The field is cleared before the callback, so the callback already sees
                    // loading as finished.
                    _isLoadingDelayedProperties = value;
                    OnDoneLoadingDelayedProperties();
                }
            }
        }

        /// <summary>
        /// Method used to notify the property view model that the property has finished loading its property updates.
        /// </summary>
        protected abstract void OnDoneLoadingDelayedProperties();

        /// <summary>
        /// Helper method to determine if a value should be treated as undefined.
        /// </summary>
        private bool ValueIsUndefined(object value)
        {
            // Null always counts as undefined.
            if (value == null)
            {
                return true;
            }

            if (this.PropertyDefinition.UndefinedIf != null)
            {
                try
                {
                    // UndefinedIf is converted to the runtime type of the value and then compared.
                    // For example, an UndefinedIf of "0" marks an int value of 0 as undefined. A
                    // null provider means the current culture is used for parsing.
                    return ((IComparable)Convert.ChangeType(this.PropertyDefinition.UndefinedIf, value.GetType(), null)).CompareTo(value) == 0;
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    // A sentinel that can't be parsed into, converted to or held by the value's
                    // type leaves the value defined.
                    return false;
                }
            }
            return false;
        }
    }
}
