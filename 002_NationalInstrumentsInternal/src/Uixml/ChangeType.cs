namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Identifies which aspect of a property row has changed.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// The visibility changed.
        /// </summary>
        Visible = 0,
        /// <summary>
        /// The writability changed.
        /// </summary>
        Writable = 1,
        /// <summary>
        /// The enabled state changed.
        /// </summary>
        IsEnabled = 2,
        /// <summary>
        /// The caption changed.
        /// </summary>
        Caption = 3,
        /// <summary>
        /// The severity changed.
        /// </summary>
        Severity = 4
    }
}
