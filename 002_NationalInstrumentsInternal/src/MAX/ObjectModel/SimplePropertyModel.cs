using System.ComponentModel;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A property model holding the display flags, and notifying when they change.
    /// </summary>
    public abstract class SimplePropertyModel : IPropertyModel, INotifyPropertyChanged
    {
        private bool _shouldDisplay = true;
        private bool _isWritable;

        /// <summary>
        /// Gets whether the property is present in the data.
        /// </summary>
        public abstract bool IsPresent { get; }

        /// <summary>
        /// Gets or sets whether the property should be displayed.
        /// </summary>
        public bool ShouldDisplay
        {
            get { return _shouldDisplay; }
            set
            {
                if (_shouldDisplay != value)
                {
                    _shouldDisplay = value;
                    OnPropertyChanged("ShouldDisplay");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the property can be written.
        /// </summary>
        public bool IsWritable
        {
            get { return _isWritable; }
            set
            {
                if (_isWritable != value)
                {
                    _isWritable = value;
                    OnPropertyChanged("IsWritable");
                }
            }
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
