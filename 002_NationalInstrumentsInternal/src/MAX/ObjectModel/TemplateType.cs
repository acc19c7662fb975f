namespace NationalInstruments.Internal.MAX.ObjectModel
{
    /// <summary>
    /// This enumeration defines the various templates that are used when displaying properties
    /// that are either standard or 'user' templates. Any items that are custom will not have an associated 
    /// TemplateType.
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// The standard true/false template. Do not alter.
        /// </summary>
        BoolRow,
        /// <summary>
        /// The standard string template. Do not alter.
        /// </summary>
        DefaultRow,
        /// <summary>
        /// The standard choice template. Do not alter.
        /// </summary>
        ChoiceRow,
        /// <summary>
        /// The standard multi-line template. Do not alter.
        /// </summary>
        MultilineRow,
        /// <summary>
        /// The standard IP Address template. Do not alter.
        /// </summary>
        IPAddressRow,
        /// <summary>
        /// The standard integer template. Do not alter.
        /// </summary>
        DefaultIntegerRow,
        /// <summary>
        /// The standard unsigned integer template. Do not alter.
        /// </summary>
        DefaultUnsignedIntegerRow,
        /// <summary>
        /// The standard double template. Do not alter.
        /// </summary>
        DefaultDoubleRow,
        /// <summary>
        /// The numeric range template.
        /// </summary>
        NumericRangeRow,
        /// <summary>
        /// The standard date/time template. Do not alter.
        /// </summary>
        DateTimeRow
    }
}
