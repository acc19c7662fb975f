/*
 * Enumerations that name where a cell or row falls in a sequence, with Only for a sole item, and
 * the kinds of value a property can hold.
 */
namespace NationalInstruments.Internal.MAX.Controls
{
    internal enum PropertyCellOrder
    {
        First, Middle, Last, Only
    }
    internal enum PropertyRowOrder
    {
        Top, Middle, Bottom, Only
    }
    public enum PropertyValueType
    {
        None,
        String,
        Boolean,
        Double,
        Int32,
        UInt32,
        DoubleRange,
        Int32Range,
        UInt32Range,
        Choice
    }
}
