namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Describes a command of an item or of one of its groups.
    /// </summary>
    public class CommandDefinition
    {
        /// <summary>Gets or sets the id of the item the command belongs to.</summary>
        public string ItemID { get; set; }

        /// <summary>Gets or sets the command's id.</summary>
        public string ID { get; set; }

        /// <summary>Gets or sets whether the command is shown.</summary>
        public bool IsVisible { get; set; }

        /// <summary>Gets or sets whether the command can run.</summary>
        public bool IsEnabled { get; set; }
    }
}
