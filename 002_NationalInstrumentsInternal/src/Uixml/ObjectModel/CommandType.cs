namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// This enum provides an action or command to carry out on the view corresponding to this model.
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// A do-nothing command
        /// </summary>
        None = 0,
        /// <summary>
        /// Display a spinner overlay in the DelayedContent area
        /// </summary>
        Spinner = 1,
        /// <summary>
        /// Display sprite in background of delayed content area
        /// </summary>
        Background = 2
    }
}
