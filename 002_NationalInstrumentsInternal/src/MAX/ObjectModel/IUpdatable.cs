namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// This is an interface that defines when a property can be updated. Typical implementations include diagram property calls and refreshes.
    /// </summary>
    public interface IUpdatable
    {
        /// <summary>
        /// Called when the object is allowed to perform an update
        /// </summary>
        void Update();
    }
}
