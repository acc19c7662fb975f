namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Provide read-only access to the result of the asynchronous load.
    /// </summary>
    /// <remarks>
    /// <para>For more information about threading, see topic <see href="cref= 'Threading_Model_for_UIXML' "/>.</para>
    /// </remarks>
    public enum XmlLoadResult
    {
        /// <summary>
        /// Query succeeded.
        /// </summary>
        Success,
        /// <summary>
        /// Query failed.
        /// </summary>
        RequestFailed,
        /// <summary>
        /// Query succeeded but data is missing.
        /// </summary>
        IncompleteData,
        /// <summary>
        /// Query succeeded but parsing XML failed.
        /// </summary>
        ParseError,
        /// <summary>
        /// ItemDefinition name is already cached in the <see cref="ItemDefinitionStore" />.
        /// </summary>
        AlreadyLoaded
    }
}
