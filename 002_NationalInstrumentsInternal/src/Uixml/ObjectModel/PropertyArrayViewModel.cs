using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// The view model of an array property, a column of a table: one model per element, the
    /// elements at consecutive tags from the definition's tag.
    /// </summary>
    public class PropertyArrayViewModel : PropertyViewModelBase
    {
        private readonly List<SimplePropertyModel> _models;
        private bool _hasContent;

        /// <summary>
        /// Creates the view model and a model for each of the definition's elements.
        /// </summary>
        public PropertyArrayViewModel(PropertyBag bag, PropertyDefinition definition, SysApiPropertyGroupManager manager, CustomPropertyModelFactory customModelFactory = null)
            : base(bag, definition, manager)
        {
            _models = Enumerable.Range(0, definition.ArraySize)
                .Select(i => CreateModel(definition.SysAttr + i, customModelFactory))
                .ToList();
            foreach (var model in _models)
            {
                SetupModel(model);
                model.PropertyChanged += Model_PropertyChanged;
            }
            _hasContent = HasContent;
        }

        /// <summary>Gets the id of the table the array belongs to.</summary>
        public string TableID
        {
            get { return PropertyDefinition.TableID; }
        }

        /// <summary>Gets the models of the elements.</summary>
        public IEnumerable<SimplePropertyModel> Models
        {
            get { return _models; }
        }

        /// <summary>Gets whether any element is displayed and present.</summary>
        public override bool HasContent
        {
            get { return _models.Any(m => m.ShouldDisplay && m.IsPresent); }
        }

        /// <inheritdoc/>
        public override IEnumerable<AttributeTag> ApplicableTags
        {
            get { return _models.OfType<SysApiPropertyModel>().SelectMany(m => m.ApplicableTags); }
        }

        /// <inheritdoc/>
        protected override void Cleanup()
        {
            foreach (var model in _models)
            {
                model.PropertyChanged -= Model_PropertyChanged;
                CleanupModel(model);
            }
        }

        /// <inheritdoc/>
        protected override void OnDoneLoadingDelayedProperties()
        {
            foreach (var model in _models)
            {
                ChoicePropertyModel choiceModel = model as ChoicePropertyModel;
                if (choiceModel != null)
                {
                    choiceModel.PlaceHolderOverridesValue = false;
                }
                SetupModel(model);
            }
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
