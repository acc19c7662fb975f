namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// An enumeration of reasons for why revert mode switches.
    /// </summary>
    public enum RevertMode
    {
        /// <summary>
        /// This indicates that revert should not occur right now, such as if a row/tab/(whatever) is being edited or moving to a new tab
        /// </summary>
        IgnoreDelayed,
        /// <summary>
        /// This indicates that revert should populate the presentation layer
        /// </summary>
        PopulateDelayed,
        /// <summary>
        /// This indicates that revert should refresh the presentation layer
        /// </summary>
        RefreshDelayed,
        /// <summary>
        /// This indicates that revert should keep changes and refresh the presentation layer
        /// </summary>
        KeepChangesRefreshDelayed
    }
}
