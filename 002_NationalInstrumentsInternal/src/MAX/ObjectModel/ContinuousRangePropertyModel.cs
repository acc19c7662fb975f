using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// A model for a value within a minimum and a maximum, each read from the bag when its tag is
    /// given and present, else fixed.
    /// </summary>
    public class ContinuousRangePropertyModel : FormattedPropertyModel
    {
        /// <summary>
        /// Creates a model for the value at the tag, shown with the given format.
        /// </summary>
        public ContinuousRangePropertyModel(PropertyBag bag, AttributeTag tag, FormatInfo formatInfo)
            : base(bag, tag, formatInfo)
        {
        }

        /// <summary>Gets or sets the tag of the minimum.</summary>
        public AttributeTag? MinTag { get; set; }

        /// <summary>Gets or sets the tag of the maximum.</summary>
        public AttributeTag? MaxTag { get; set; }

        /// <summary>Gets or sets the minimum used when the bag holds none.</summary>
        public object MinValue { get; set; }

        /// <summary>Gets or sets the maximum used when the bag holds none.</summary>
        public object MaxValue { get; set; }

        /// <summary>Gets the minimum.</summary>
        public object Minimum
        {
            get { return ReadLimit(MinTag, MinValue); }
        }

        /// <summary>Gets the maximum.</summary>
        public object Maximum
        {
            get { return ReadLimit(MaxTag, MaxValue); }
        }

        /// <inheritdoc/>
        public override IEnumerable<AttributeTag> ApplicableTags
        {
            get
            {
                return base.ApplicableTags
                    .Concat(new[] { MinTag, MaxTag }.Where(t => t.HasValue).Select(t => t.Value));
            }
        }

        private object ReadLimit(AttributeTag? tag, object fixedValue)
        {
            SysProperty property = tag.HasValue ? Bag.GetProperty(tag.Value) : null;
            return property != null ? property.Value : fixedValue;
        }
    }
}
