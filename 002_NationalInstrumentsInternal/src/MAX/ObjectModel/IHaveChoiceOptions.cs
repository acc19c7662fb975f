namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// This interface provides a way to determine if an object has choice options or not.
    /// </summary>
    public interface IHaveChoiceOptions
    {
        /// <summary>
        /// This property gets or sets the choice options on the object.
        /// </summary>
        ChoiceOptionList ChoiceOptions { get; set; }
    }
}
