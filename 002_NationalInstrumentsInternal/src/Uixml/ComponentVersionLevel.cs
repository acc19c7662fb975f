using System;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Differentiates the types of Component version levels.
    /// </summary>
    /// <remarks>
    /// Versions are specified in the following dotted-integer form: Major.Minor.Update
    /// Example: 4.6.1 would represent Major Version 4, Minor Version 6, and Update Level 1.
    /// </remarks>
    public enum ComponentVersionLevel
    {
        /// <summary>
        /// Change in the Major indication of ComponentVersion. In the dotted-integer version expression, this is the digit on the left.
        /// </summary>
        Major = 0,
        /// <summary>
        /// Change in the Minor indication of ComponentVersion. In the dotted-integer version expression, this is the digit in the middle.
        /// </summary>
        Minor = 1,
        /// <summary>
        /// Change in the Update indication of ComponentVersion. In the dotted-integer version expression, this is the digit on the right.
        /// </summary>
        Update = 2
    }
}
