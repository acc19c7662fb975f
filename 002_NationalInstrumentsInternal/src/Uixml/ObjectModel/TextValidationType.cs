using System;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// An enumeration describing the types of text boxes that can be customized.
    /// </summary>
    public enum TextValidationType
    {
        /// <summary>
        /// Indicates that the text box will only accept unsigned integers.
        /// </summary>
        UnsignedInteger,
        /// <summary>
        /// Indicates that the text box will accept signed integers.
        /// </summary>
        Integer,
        /// <summary>
        /// Indicates that the text box will accept numbers with a decimal.
        /// </summary>
        Double
    }
}
