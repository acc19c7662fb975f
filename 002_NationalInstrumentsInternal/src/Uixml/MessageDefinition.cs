namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Describes a message shown in a group.
    /// </summary>
    public class MessageDefinition
    {
        /// <summary>Gets or sets the id of the item the message belongs to.</summary>
        public string ItemID { get; set; }

        /// <summary>Gets or sets the message's id.</summary>
        public string ID { get; set; }

        /// <summary>Gets or sets the text.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the severity.</summary>
        public MessageSeverity Severity { get; set; }

        /// <summary>Gets or sets whether the message is shown.</summary>
        public bool IsVisible { get; set; }
    }
}
