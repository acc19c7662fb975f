using System;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// Raises <see cref="ValueChanged"/> when a property of a dependency object changes, through
    /// a one-way binding to the property's path.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(PropertyChangeNotifier), new PropertyMetadata(null, OnValuePropertyChanged));

        public PropertyChangeNotifier(DependencyObject propertySource, string path)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding(path) { Source = propertySource, Mode = BindingMode.OneWay });
        }

        /// <summary>Gets the property's current value.</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
        }

        public event EventHandler ValueChanged;

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            if (notifier.ValueChanged != null)
            {
                notifier.ValueChanged(notifier, EventArgs.Empty);
            }
        }
    }
}
