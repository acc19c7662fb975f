using System.Globalization;
using NationalInstruments.Internal.MAX.ObjectModel;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Describes how a value is shown, with a composite format string.
    /// </summary>
    public class FormatInfo
    {
        /// <summary>Gets or sets the format, with {0} for the value; null shows the value as it is.</summary>
        public string FormatString { get; set; }

        /// <summary>Returns the value as shown.</summary>
        public virtual string Format(object value)
        {
            return string.Format(CultureInfo.CurrentCulture, FormatString ?? "{0}", value);
        }
    }

    /// <summary>
    /// Shows a value as the caption of the option mapped to it.
    /// </summary>
    public class MappingFormatInfo : FormatInfo
    {
        /// <summary>Gets or sets the options that map values to captions.</summary>
        public ChoiceOptionList ChoiceOptions { get; set; }

        /// <summary>Returns the caption mapped to the value, or the value formatted.</summary>
        public override string Format(object value)
        {
            ChoiceOption option = ChoiceOptions == null ? null : ChoiceOptions.FindOptionForValue(value);
            return option != null ? option.Caption : base.Format(value);
        }
    }
}
