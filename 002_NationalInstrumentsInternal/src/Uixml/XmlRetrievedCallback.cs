namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Provides a callback method for asynchronous requests to an IXmlRetrievalStrategy.
    /// </summary>
    /// <param name="result">The result of the query.</param>
    /// <param name="data">If <paramref name="result"/> is <see cref="XmlLoadResult.Success">Success</see>, this contains the actual data. It is null otherwise.</param>
    /// <remarks>
    /// <para>For more information about threading, see topic <see href="cref= 'Threading_Model_for_UIXML' "/>.</para>
    /// </remarks>
    public delegate void XmlRetrievedCallback(XmlLoadResult result, string data);
}
