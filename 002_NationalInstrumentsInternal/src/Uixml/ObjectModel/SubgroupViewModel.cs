using System;
using System.Collections.Generic;
using System.ComponentModel;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>This class represents a property subgroup view model.</summary>
    public class SubgroupViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Owned by this subgroup: Dispose unhooks and disposes every entry.
        /// </summary>
        private List<PropertyViewModelBase> _propertyModels;

        internal SubgroupViewModel()
        {
            _propertyModels = new List<PropertyViewModelBase>();
        }

        /// <summary>
        /// Cleans up property models inside a view model.
        /// </summary>
        public void Dispose()
        {
            // Clean up all of the models.
            foreach (var model in _propertyModels)
            {
                // Unhooking before disposing means a HasContentChanged raised during the model's
                // cleanup never reaches this subgroup.
                model.HasContentChanged -= this.PropertyViewModel_HasContentChanged;
                model.Dispose();
            }

            // Clearing the list makes a second Dispose call a no-op.
            _propertyModels.Clear();
        }

        /// <summary>
        /// Gets all of the properties in the subgroup.
        /// </summary>
        public IEnumerable<PropertyViewModelBase> Properties
        {
            get { return _propertyModels; }
        }

        /// <summary>
        /// Gets a value indicating whether the expander should be displayed. If true, the expander
        /// is displayed, otherwise it is not.
        /// </summary>
        public bool HasContent
        {
            get
            {
                // True when any property has content. An empty subgroup has none, so its expander
                // is hidden.
                foreach (var model in _propertyModels)
                {
                    if (model.HasContent)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this subgroup consists of an array table.
        /// </summary>
        public bool IsArrayTable
        {
            get
            {
                // A single array property is enough to mark the whole subgroup as a table.
                foreach (var model in _propertyModels)
                {
                    if (model is PropertyArrayViewModel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        internal void AddPropertyViewModel(PropertyViewModelBase model)
        {
            _propertyModels.Add(model);
            // The handler added here is removed only in Dispose.
            model.HasContentChanged += this.PropertyViewModel_HasContentChanged;
        }

        private void PropertyViewModel_HasContentChanged(object sender, EventArgs e)
        {
            // Re-raises the event without checking whether the aggregate HasContent actually
            // changed.
            OnHasContentChanged();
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
    }
}
