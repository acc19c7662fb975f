namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// Enumeration for choosing the item status.
    /// </summary>
    public enum ItemStatus
    {
        /// <summary>
        /// Indicates device item is present.
        /// </summary>
        Present = 0,

        /// <summary>
        /// Indicates device item is not present.
        /// </summary>
        NotPresent,

        /// <summary>
        /// Indicates device item state is initializing.
        /// </summary>
        Initializing,

        /// <summary>
        /// Indicates device item is simulated.
        /// </summary>
        Simulated,

        /// <summary>
        /// Indicates device item has unknown state.
        /// </summary>
        Unknown
    }
}
