using System.ComponentModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>A command as shown, starting from its definition; rules may change it.</summary>
    public class CommandModel : INotifyPropertyChanged
    {
        private bool _isVisible;
        private bool _isEnabled;

        /// <summary>Creates the model with the definition's values.</summary>
        public CommandModel(CommandDefinition definition)
        {
            CommandDefinition = definition;
            _isVisible = definition.IsVisible;
            _isEnabled = definition.IsEnabled;
        }

        /// <summary>Gets the definition.</summary>
        public CommandDefinition CommandDefinition { get; private set; }

        /// <summary>Gets or sets whether the command is shown.</summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        /// <summary>Gets or sets whether the command can run.</summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
