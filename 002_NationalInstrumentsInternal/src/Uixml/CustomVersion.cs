namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// The version of an <see cref="IVersioned"/> object.
    /// </summary>
    public class CustomVersion
    {
    }
}
