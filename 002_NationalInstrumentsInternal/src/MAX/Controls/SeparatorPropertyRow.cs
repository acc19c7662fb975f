using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// A property row representing a separator
    /// </summary>
    public class SeparatorPropertyRow : PropertyRow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SeparatorPropertyRow()
        {
            // The default style is keyed to this type, so the theme can give separators their own
            // look.
            DefaultStyleKey = typeof (SeparatorPropertyRow);
        }
    }
}
