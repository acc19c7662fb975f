using System.Collections.Generic;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// The overrides that rules put on one element, and the element's defaults, saved the first
    /// time the element is changed, which stand where there is no override.
    /// </summary>
    public abstract class ChangeInfo
    {
        private readonly Dictionary<ChangeType, object> _overrides = new Dictionary<ChangeType, object>();

        /// <summary>Gets the overrides by the aspect they change.</summary>
        public Dictionary<ChangeType, object> Overrides
        {
            get { return _overrides; }
        }

        /// <summary>Gets whether the defaults have been saved.</summary>
        protected bool DefaultsSaved { get; set; }

        /// <summary>Returns the override for the aspect, or the default.</summary>
        protected T Get<T>(ChangeType type, T defaultValue)
        {
            object value;
            return _overrides.TryGetValue(type, out value) ? (T)value : defaultValue;
        }
    }

    /// <summary>
    /// The changes to a property: caption, writability and visibility.
    /// </summary>
    public class PropertyChangeInfo : ChangeInfo
    {
        private string _caption;
        private bool _isWritable;
        private PropertyVisibility _visibility;
        private string _placeholderText;

        /// <summary>Saves the definition's values as the defaults, the first time only.</summary>
        public void SaveDefaultsIfNeeded(PropertyDefinition definition)
        {
            if (!DefaultsSaved)
            {
                DefaultsSaved = true;
                _caption = definition.Caption;
                _isWritable = definition.IsWritable;
                _visibility = definition.Visibility;
                _placeholderText = definition.PlaceholderText;
            }
        }

        /// <summary>Gets the caption.</summary>
        public string Caption
        {
            get { return Get(ChangeType.Caption, _caption); }
        }

        /// <summary>Gets the writability.</summary>
        public bool IsWritable
        {
            get { return Get(ChangeType.Writable, _isWritable); }
        }

        /// <summary>
        /// Returns the visibility: hidden when a rule hides the property, the default (or visible
        /// when that is hidden) when a rule shows it. An always visible property gets the
        /// placeholder text that its view model would give it; any other gets none.
        /// </summary>
        public PropertyVisibility GetVisibility(PropertyViewModelBase property, out string placeholderText)
        {
            PropertyVisibility visibility = _visibility;
            object visible;
            if (Overrides.TryGetValue(ChangeType.Visible, out visible))
            {
                visibility = !(bool)visible
                    ? PropertyVisibility.Hidden
                    : (_visibility == PropertyVisibility.Hidden ? PropertyVisibility.Visible : _visibility);
            }

            placeholderText = null;
            if (visibility == PropertyVisibility.AlwaysVisible)
            {
                placeholderText = property.IsLoadingDelayedProperties
                    ? UixmlStringLibrary.PropertyLoading
                    : (_placeholderText ?? UixmlStringLibrary.PropertyUnknown);
            }
            return visibility;
        }
    }

    /// <summary>
    /// The changes to a message: visibility, severity and text (the caption override).
    /// </summary>
    public class MessageChangeInfo : ChangeInfo
    {
        private bool _isVisible;
        private MessageSeverity _severity;
        private string _message;

        /// <summary>Saves the definition's values as the defaults, the first time only.</summary>
        public void SaveDefaultsIfNeeded(MessageDefinition definition)
        {
            if (!DefaultsSaved)
            {
                DefaultsSaved = true;
                _isVisible = definition.IsVisible;
                _severity = definition.Severity;
                _message = definition.Message;
            }
        }

        /// <summary>Gets the visibility.</summary>
        public bool IsVisible
        {
            get { return Get(ChangeType.Visible, _isVisible); }
        }

        /// <summary>Gets the severity.</summary>
        public MessageSeverity Severity
        {
            get { return Get(ChangeType.Severity, _severity); }
        }

        /// <summary>Gets the text.</summary>
        public string Message
        {
            get { return Get(ChangeType.Caption, _message); }
        }
    }

    /// <summary>
    /// The changes to a command: visibility and whether it is enabled.
    /// </summary>
    public class CommandChangeInfo : ChangeInfo
    {
        private bool _isVisible;
        private bool _isEnabled;

        /// <summary>Saves the definition's values as the defaults, the first time only.</summary>
        public void SaveDefaultsIfNeeded(CommandDefinition definition)
        {
            if (!DefaultsSaved)
            {
                DefaultsSaved = true;
                _isVisible = definition.IsVisible;
                _isEnabled = definition.IsEnabled;
            }
        }

        /// <summary>Gets the visibility.</summary>
        public bool IsVisible
        {
            get { return Get(ChangeType.Visible, _isVisible); }
        }

        /// <summary>Gets whether the command is enabled.</summary>
        public bool IsEnabled
        {
            get { return Get(ChangeType.IsEnabled, _isEnabled); }
        }
    }
}
