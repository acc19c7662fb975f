using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.SystemApi;
using System.Collections.Specialized;


namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A simple property model that uses the System API property bag for handling updates to the propertybag.
    /// </summary>
    public abstract class SysApiPropertyModel : SimplePropertyModel
    {
        private readonly PropertyBag _bag;
        /// <summary>
        /// Creates a model based on the given property bag
        /// </summary>
        /// <param name="bag">The PropertyBag to view properties from</param>
        public SysApiPropertyModel(PropertyBag bag)
        {
            // The bag is fixed for the model's lifetime; the same instance is returned by Bag.
            _bag = bag;
        }

        /// <summary>
        /// Action called when one of the applicable properties was added, changed or removed.
        /// </summary>
        public virtual void HandlePropertyChange(NotifyCollectionChangedAction action, AttributeTag tag)
        {
        }

        /// <summary>
        /// The property bag
        /// </summary>
        public PropertyBag Bag
        {
            get { return _bag; }
        }

        /// <summary>
        /// The tags associated with this model.
        /// </summary>
        public virtual IEnumerable<AttributeTag> ApplicableTags
        {
            get
            {
                // Default is empty, meaning a subclass must override this for AddPropertiesToModel
                // and RemovePropertiesFromModel to have any effect.
                return new AttributeTag[] { };
            }
        }
    }
}
