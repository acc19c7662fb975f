namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// The texts shown by property view models.
    /// </summary>
    public static class UixmlStringLibrary
    {
        /// <summary>Shown for a value that matches no option.</summary>
        public const string InvalidSelection = "Invalid selection";

        /// <summary>Shown while a delayed value is loading.</summary>
        public const string PropertyLoading = "Loading...";

        /// <summary>Shown for a value that is not known.</summary>
        public const string PropertyUnknown = "Unknown";
    }
}
