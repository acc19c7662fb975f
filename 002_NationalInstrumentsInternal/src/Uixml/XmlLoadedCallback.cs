namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Provides a callback method for tracking asynchronous XML loads on a per-load basis.
    /// </summary>
    /// <param name="result">The retrieval result.</param>
    /// <param name="state">The user state provided to <see cref="BindingsStore.GetBindingsAsync"/></param>
    public delegate void XmlLoadedCallback(XmlLoadResult result, object state);
}
