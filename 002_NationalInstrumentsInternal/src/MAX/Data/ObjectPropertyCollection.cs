/*
 * ObjectPropertyCollection builds its list once, in the constructor, from the names on the source
 * type's VisiblePropertiesAttribute, inherited attributes included, and keeps their order. Each
 * entry is an ObjectProperty that reads and writes the source's property through reflection. It
 * raises ValueChanged either from the source's own PropertyChanged event or, for a source that
 * doesn't notify, from its setter. Later changes to the attribute or the source's type are not
 * picked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace NationalInstruments.Internal.MAX.Data
{
    /// <summary>
    /// The properties that an object's <see cref="VisiblePropertiesAttribute"/> names, each as a
    /// bindable property that reads and writes the object's property.
    /// </summary>
    public class ObjectPropertyCollection : IEnumerable<IBindableProperty>
    {
        private readonly List<IBindableProperty> _properties;

        public ObjectPropertyCollection(object source)
        {
            // Each name must be a public property of the source's runtime type, since the
            // PropertyInfo that GetProperty returns is used directly by the ObjectProperty
            // constructor; a name listed twice yields two entries.
            _properties = source.GetType().GetCustomAttributes(typeof(VisiblePropertiesAttribute), true)
                .Cast<VisiblePropertiesAttribute>()
                .SelectMany(a => a.PropertyNames)
                .Select(name => (IBindableProperty)new ObjectProperty(source, source.GetType().GetProperty(name)))
                .ToList();
        }

        public IEnumerator<IBindableProperty> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class ObjectProperty : IBindableProperty
        {
            private readonly object _source;
            private readonly PropertyInfo _info;

            public ObjectProperty(object source, PropertyInfo info)
            {
                _source = source;
                _info = info;
                // Fixed from CanWrite when the entry is built; a property with only a getter
                // starts read-only.
                IsReadonly = !info.CanWrite;
                var notifier = source as INotifyPropertyChanged;
                if (notifier != null)
                {
                    // Fires for this property's name, or for a null or empty name, which by the
                    // INotifyPropertyChanged convention means all properties changed. The lambda
                    // captures this entry, so the source holds a reference to it.
                    notifier.PropertyChanged += (s, e) =>
                    {
                        if ((e.PropertyName == _info.Name || string.IsNullOrEmpty(e.PropertyName)) && ValueChanged != null)
                        {
                            ValueChanged(this, EventArgs.Empty);
                        }
                    };
                }
            }

            public string Name { get { return _info.Name; } }

            public Type Type { get { return _info.PropertyType; } }

            public bool IsReadonly { get; set; }

            /// <summary>Gets an enum's values; null for other types.</summary>
            public ICollection Choices
            {
                // For an enum type, the choices are all its declared values, as an array.
                get { return Type.IsEnum ? Enum.GetValues(Type) : null; }
            }

            /// <summary>
            /// Reflected properties carry no range, so Minimum and Maximum are always null.
            /// </summary>
            public object Minimum { get { return null; } }

            public object Maximum { get { return null; } }

            public object Value
            {
                get { return _info.GetValue(_source, null); }
                set
                {
                    _info.SetValue(_source, value, null);
                    // A notifying source already raises ValueChanged through the handler above, so
                    // it is raised here only for other sources to avoid firing twice; SetValue
                    // itself does not run ValidateAndThrow.
                    if (!(_source is INotifyPropertyChanged) && ValueChanged != null)
                    {
                        ValueChanged(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>Throws when the property is read-only or the value is not of its type.</summary>
            public void ValidateAndThrow(object value)
            {
                if (IsReadonly)
                {
                    throw new InvalidOperationException(Name + " is read-only");
                }
                // Null passes only for reference types, so an int property rejects null, and so
                // does int?, because Nullable types are value types. A non-null value must be an
                // instance of the property's type: an int 5 for a double property fails.
                if (value == null ? Type.IsValueType : !Type.IsInstanceOfType(value))
                {
                    throw new ArgumentException("The value is not a " + Type.Name, "value");
                }
            }

            public event EventHandler ValueChanged;
        }
    }
}
