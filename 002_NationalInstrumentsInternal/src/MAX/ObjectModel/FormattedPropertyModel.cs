using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A model for one value shown through a format.
    /// </summary>
    public class FormattedPropertyModel : SingleValuePropertyModel
    {
        /// <summary>
        /// Creates a model for the value at the tag, shown with the given format.
        /// </summary>
        public FormattedPropertyModel(PropertyBag bag, AttributeTag tag, FormatInfo formatInfo)
            : base(bag, tag)
        {
            FormatInfo = formatInfo;
        }

        /// <summary>
        /// Gets the format; null shows the value as it is.
        /// </summary>
        public FormatInfo FormatInfo { get; private set; }

        /// <summary>
        /// Gets the placeholder text for an undefined value, else the formatted value.
        /// </summary>
        public override object DisplayValue
        {
            get { return IsUndefined || FormatInfo == null ? base.DisplayValue : FormatInfo.Format(Value); }
        }
    }
}
