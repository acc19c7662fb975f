using System;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Describes one property of an item: where its value is, how it is shown and edited.
    /// </summary>
    public class PropertyDefinition
    {
        /// <summary>Gets or sets the id of the item the property belongs to.</summary>
        public string ItemID { get; set; }

        /// <summary>Gets or sets the property's id within its group.</summary>
        public string ID { get; set; }

        /// <summary>Gets or sets the caption.</summary>
        public string Caption { get; set; }

        /// <summary>Gets or sets the tag of the value.</summary>
        public AttributeTag SysAttr { get; set; }

        /// <summary>Gets or sets whether the value arrives after the item is first shown.</summary>
        public bool IsDelayed { get; set; }

        /// <summary>Gets or sets the range of values; null for a free value.</summary>
        public RangeInfo RangeInfo { get; set; }

        /// <summary>Gets or sets the type of the value.</summary>
        public Type ExpectedType { get; set; }

        /// <summary>Gets or sets how the value is shown; null to show it as it is.</summary>
        public FormatInfo FormatInfo { get; set; }

        /// <summary>Gets or sets whether the value can be written.</summary>
        public bool IsWritable { get; set; }

        /// <summary>Gets or sets the visibility.</summary>
        public PropertyVisibility Visibility { get; set; }

        /// <summary>Gets or sets the text shown for a missing value.</summary>
        public string PlaceholderText { get; set; }

        /// <summary>Gets or sets the value that counts as undefined, as text.</summary>
        public string UndefinedIf { get; set; }

        /// <summary>Gets or sets the id of the table of an array property; null for a single value.</summary>
        public string TableID { get; set; }

        /// <summary>Gets or sets the number of elements of an array property, at consecutive tags.</summary>
        public int ArraySize { get; set; }
    }
}
