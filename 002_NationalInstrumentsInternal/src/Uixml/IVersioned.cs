using System;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// An object that can be versioned.
    /// </summary>
    /// <remarks>
    /// The implementing type may have more specific ways of accessing this version information.
    /// </remarks>
    public interface IVersioned
    {
        /// <summary>
        /// The version of the object.
        /// </summary>
        CustomVersion Version { get; set; }
    }
}
