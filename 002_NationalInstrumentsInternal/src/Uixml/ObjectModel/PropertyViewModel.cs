using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>The view model of a property with one value, shown through one model.</summary>
    public class PropertyViewModel : PropertyViewModelBase
    {
        private readonly SimplePropertyModel _model;
        private bool _hasContent;

        /// <summary>
        /// Creates the view model and its model, from the custom factory when one is given.
        /// </summary>
        public PropertyViewModel(PropertyBag bag, PropertyDefinition definition, SysApiPropertyGroupManager manager, CustomPropertyModelFactory customModelFactory = null)
            : base(bag, definition, manager)
        {
            _model = CreateModel(definition.SysAttr, customModelFactory);
            SetupModel(_model);
            _hasContent = HasContent;
            _model.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>Gets the model of the value.</summary>
        public SimplePropertyModel Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Gets whether the property is shown: displayed, and present or always visible.
        /// </summary>
        public override bool HasContent
        {
            get { return _model.ShouldDisplay && (_model.IsPresent || PropertyDefinition.Visibility == PropertyVisibility.AlwaysVisible); }
        }

        /// <inheritdoc/>
        public override IEnumerable<AttributeTag> ApplicableTags
        {
            get
            {
                SysApiPropertyModel model = _model as SysApiPropertyModel;
                return model != null ? model.ApplicableTags : Enumerable.Empty<AttributeTag>();
            }
        }

        /// <inheritdoc/>
        protected override void Cleanup()
        {
            _model.PropertyChanged -= Model_PropertyChanged;
            CleanupModel(_model);
        }

        /// <inheritdoc/>
        protected override void OnDoneLoadingDelayedProperties()
        {
            ChoicePropertyModel choiceModel = _model as ChoicePropertyModel;
            if (choiceModel != null)
            {
                choiceModel.PlaceHolderOverridesValue = false;
            }
            SetupModel(_model);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (HasContent != _hasContent)
            {
                _hasContent = !_hasContent;
                OnHasContentChanged();
            }
        }
    }
}
