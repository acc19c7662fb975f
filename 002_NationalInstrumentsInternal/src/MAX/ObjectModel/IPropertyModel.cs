namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// This is the interface for property models, which provide display info like visibility and value availability.
    /// </summary>
    /// <seealso cref="IPropertyModel" />
    /// <seealso cref="SimplePropertyModel" />
    public interface IPropertyModel
    {
        /// <summary>
        /// This property returns true if the property is present in the data state <see cref="IDataState" />
        /// </summary>
        bool IsPresent { get; }

        /// <summary>
        /// This property specifies whether or not this property is on and supported
        /// </summary>
        bool ShouldDisplay { get; set; }
        
        /// <summary>
        /// This property defines whether or not this property is "writable" according to the item data state <see cref="SysApiItemDataState" />
        /// </summary>
        bool IsWritable { get; set; }
    }
}
