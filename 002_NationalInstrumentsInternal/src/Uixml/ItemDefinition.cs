namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// The merged definition of an item, handed to an <see cref="ItemDefinitionLoadedCallback"/>.
    /// </summary>
    public class ItemDefinition
    {
    }
}
