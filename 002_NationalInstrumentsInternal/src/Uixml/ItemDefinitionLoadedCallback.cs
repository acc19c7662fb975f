namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Provides a callback for retrieving the result of an ItemDefinition load.
    /// </summary>
    /// <param name="result">The result of the load.</param>
    /// <param name="mergedDefinition">If successful, this contains the merged ItemDefinition. It is not safe to retain the object as it is transient and will be recycled, use <see cref="ItemDefinition.Clone"/> instead.</param>
    /// <param name="state">User state, which was passed to the BeginLoad call.</param>
    public delegate void ItemDefinitionLoadedCallback(XmlLoadResult result, ItemDefinition mergedDefinition, object state);
}
