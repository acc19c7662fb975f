using System.ComponentModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>A message as shown, starting from its definition; rules may change it.</summary>
    public class MessageModel : INotifyPropertyChanged
    {
        private bool _isVisible;
        private MessageSeverity _severity;
        private string _message;

        /// <summary>Creates the model with the definition's values.</summary>
        public MessageModel(MessageDefinition definition)
        {
            MessageDefinition = definition;
            _isVisible = definition.IsVisible;
            _severity = definition.Severity;
            _message = definition.Message;
        }

        /// <summary>Gets the definition.</summary>
        public MessageDefinition MessageDefinition { get; private set; }

        /// <summary>Gets or sets whether the message is shown.</summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        /// <summary>Gets or sets the severity.</summary>
        public MessageSeverity Severity
        {
            get { return _severity; }
            set { _severity = value; OnPropertyChanged("Severity"); }
        }

        /// <summary>Gets or sets the text.</summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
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
