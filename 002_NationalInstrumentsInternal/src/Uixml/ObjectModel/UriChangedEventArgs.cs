using System;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// EventArgs for the UriChanged event.
    /// </summary>
    public class UriChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes an instance of the <see cref="UriChangedEventArgs"/> class.
        /// </summary>
        /// <param name="oldUri">The old uri that was changed.</param>
        /// <param name="newUri">The new uri.</param>
        public UriChangedEventArgs(string oldUri, string newUri)
        {
            // Both strings are stored as given; null is accepted for either.
            OldUri = oldUri;
            NewUri = newUri;
        }

        /// <summary>
        /// Gets the old URI that was changed.
        /// </summary>
        public string OldUri { get; private set; }

        /// <summary>
        /// Gets the new URI that was changed to.
        /// </summary>
        public string NewUri { get; private set; }
    }
}
