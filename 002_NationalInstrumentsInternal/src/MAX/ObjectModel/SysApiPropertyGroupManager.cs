using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NationalInstruments.Internal.SystemApi;



namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A helper class used to observe a Propertybag and group properties and the associated PropertionModels.
    /// </summary>
    public class SysApiPropertyGroupManager : IDisposable
    {
        private PropertyBag _bag;
        private Dictionary<AttributeTag, HashSet<SysApiPropertyModel>> _modelsByTag = new Dictionary<AttributeTag, HashSet<SysApiPropertyModel>>();
        private Dictionary<string, HashSet<IPropertyModel>> _modelsByGroup = new Dictionary<string, HashSet<IPropertyModel>>();

        /// <summary>
        /// Creates a manager operating on a propertybag
        /// </summary>
        public SysApiPropertyGroupManager(PropertyBag bag)
        {
            _bag = bag;

            // The bag holds references to this manager through these handlers until Dispose
            // unsubscribes them, so an undisposed manager keeps receiving and forwarding bag
            // events.
            _bag.PropertyAdded += Bag_PropertyAdded;
            _bag.PropertyChanged += Bag_PropertyChanged;
            _bag.PropertyRemoved += Bag_PropertyDeleted;
        }

        /// <summary>
        /// Dispose of helper state
        /// </summary>
        public void Dispose()
        {
            // The null check makes Dispose safe to call more than once. Registered models are kept
            // and remain reachable through the dictionaries.
            if (_bag != null)
            {
                _bag.PropertyAdded -= Bag_PropertyAdded;
                _bag.PropertyChanged -= Bag_PropertyChanged;
                _bag.PropertyRemoved -= Bag_PropertyDeleted;
                _bag = null;
            }
        }

        /// <summary>
        /// Adds the property tags from the model to the candidates for the given model.
        /// </summary>
        /// <param name="model">The model to observe.</param>
        /// <param name="tags">The tags to use for observation from the provided model.</param>
        public void AddPropertiesToModel(SysApiPropertyModel model, params AttributeTag[] tags)
        {
            foreach (var tag in tags)
            {
                AddPropertyToModel(model, tag);
            }
        }

        /// <summary>
        /// Adds the property tags from the model to the candidates for the given model.
        /// </summary>
        /// <param name="model">The model to observe.</param>
        public void AddPropertiesToModel(SysApiPropertyModel model)
        {
            // A model whose ApplicableTags is empty, the default, registers nothing and never
            // receives change notifications.
            foreach (var tag in model.ApplicableTags)
            {
                AddPropertyToModel(model, tag);
            }
        }

        /// <summary>
        /// Removes the property tags from the model from consideration using the default tag.
        /// </summary>
        /// <param name="model">The model to exclude.</param>
        public void RemovePropertiesFromModel(SysApiPropertyModel model)
        {
            foreach (var tag in model.ApplicableTags)
            {
                RemovePropertyFromModel(model, tag);
            }
        }

        // helper to add candidates by tag 
        private void AddPropertyToModel(SysApiPropertyModel model, AttributeTag tag)
        {
            HashSet<SysApiPropertyModel> models;
            // Tags are keyed by their BaseTag, so variants of one base tag share a single
            // candidate set and a model registered under any of them is notified for all of them.
            if (!_modelsByTag.TryGetValue(tag.BaseTag, out models))
            {
                models = new HashSet<SysApiPropertyModel>();
                _modelsByTag[tag.BaseTag] = models;
            }
            // HashSet makes registration idempotent; adding the same model and tag twice still
            // yields one notification per change.
            models.Add(model);
        }

        // helper to remove candidates by tag 

        private void RemovePropertyFromModel(SysApiPropertyModel model, AttributeTag tag)
        {
            HashSet<SysApiPropertyModel> models;
            // Unknown tags are ignored. An emptied set stays in the dictionary, so lookups on it
            // simply find no models.
            if (_modelsByTag.TryGetValue(tag.BaseTag, out models))
            {
                models.Remove(model);
            }
        }

        /// <summary>
        /// Adds the models to the given group.
        /// </summary>
        /// <param name="group">The group name.</param>
        /// <param name="models">The models to associate with the groups.</param>
        public void AddModelsToGroup(string group, params IPropertyModel[] models)
        {
            HashSet<IPropertyModel> groupModels;
            // A group is created on first use, so calling with no models still creates an empty
            // named group.
            if (!_modelsByGroup.TryGetValue(group, out groupModels))
            {
                groupModels = new HashSet<IPropertyModel>();
                _modelsByGroup[group] = groupModels;
            }
            foreach (var item in models)
            {
                groupModels.Add(item);
            }
        }

        /// <summary>
        /// Sets the boolean to hide or show the group.
        /// </summary>
        /// <param name="shouldDisplay">Hide or show the group.</param>
        /// <param name="groups">The group name to hide or show.</param>
        public void SetShouldDisplay(bool shouldDisplay, params string[] groups)
        {
            foreach (var group in groups)
            {
                HashSet<IPropertyModel> models;
                // Unknown group names are skipped, so setting flags on them does nothing.
                if (_modelsByGroup.TryGetValue(group, out models))
                {
                    foreach (var model in models)
                    {
                        model.ShouldDisplay = shouldDisplay;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true or false if the group(s) are visible.
        /// </summary>
        /// <param name="groups">The group name to check whether visible.</param>
        /// <returns>Returns true or false based on whether the group is visible, otherwise false.</returns>
        public bool AreAnyVisible(params string[] groups)
        {
            foreach (var group in groups)
            {
                HashSet<IPropertyModel> models;
                if (_modelsByGroup.TryGetValue(group, out models))
                {
                    foreach (var model in models)
                    {
                        // A model counts as visible only when it is both present and set to
                        // display; an empty or unknown group gives false.
                        if (model.IsPresent && model.ShouldDisplay)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Set the writable status of the group(s).
        /// </summary>
        /// <param name="isWritable">Flags whether writable or not.</param>
        /// <param name="groups">The group name to set the writable status.</param>
        public void SetIsWritable(bool isWritable, params string[] groups)
        {
            foreach (var group in groups)
            {
                HashSet<IPropertyModel> models;
                if (_modelsByGroup.TryGetValue(group, out models))
                {
                    foreach (var model in models)
                    {
                        model.IsWritable = isWritable;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true or false if the group(s) are writable.
        /// </summary>
        /// <param name="groups">The group name to check whether writable.</param>
        /// <returns>Returns true or false based on whether the group is writable, otherwise false.</returns>

        public bool AreAnyWritable(params string[] groups)
        {
            foreach (var group in groups)
            {
                HashSet<IPropertyModel> models;
                if (_modelsByGroup.TryGetValue(group, out models))
                {
                    foreach (var model in models)
                    {
                        // Unlike AreAnyVisible, IsPresent is not considered here, so a writable
                        // model that is absent still counts.
                        if (model.IsWritable)
                            return true;
                    }
                }
            }
            return false;
        }

        // Non-public handlers 
        private void Bag_PropertyAdded(object sender, PropertyEventArgs e)
        {
            HandlePropertyChange(e.TagID, NotifyCollectionChangedAction.Add);
        }

        private void Bag_PropertyChanged(object sender, PropertyEventArgs e)
        {
            HandlePropertyChange(e.TagID, NotifyCollectionChangedAction.Replace);
        }

        private void Bag_PropertyDeleted(object sender, PropertyEventArgs e)
        {
            HandlePropertyChange(e.TagID, NotifyCollectionChangedAction.Remove);
        }

        // Apply changes to any registered models 
        private void HandlePropertyChange(AttributeTag tag, NotifyCollectionChangedAction action)
        {
            HashSet<SysApiPropertyModel> models;
            // Only the base tag is passed to models, so a model cannot tell which variant of a
            // base tag raised the event.
            if (_modelsByTag.TryGetValue(tag.BaseTag, out models))
            {
                // Handlers run synchronously on the thread that raised the bag event; a handler
                // that registers or removes models for this tag would modify the set during
                // enumeration and throw.
                foreach (var m in models)
                {
                    m.HandlePropertyChange(action, tag.BaseTag);
                }
            }
        }
    }
}
