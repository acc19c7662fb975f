using System;
using System.Collections.Generic;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Describes the values a property can take. Each kind hands itself to its case of a visitor.
    /// </summary>
    public abstract class RangeInfo
    {
        /// <summary>Runs the visitor's case for this kind; a missing case gives the default.</summary>
        public abstract T Visit<T>(RangeInfoVisitor<T> visitor);

        internal static T Run<TInfo, T>(Func<TInfo, T> visitorCase, TInfo info)
        {
            return visitorCase == null ? default(T) : visitorCase(info);
        }
    }

    /// <summary>
    /// One function per kind of range info.
    /// </summary>
    public class RangeInfoVisitor<T>
    {
        public Func<AttributeListRangeInfo, T> AttributeListRangeInfoCase { get; set; }
        public Func<BitsetRangeInfo, T> BitsetRangeInfoCase { get; set; }
        public Func<ConstOptionsRangeInfo, T> ConstOptionsRangeInfoCase { get; set; }
        public Func<DelimitedListRangeInfo, T> DelimitedListRangeInfoCase { get; set; }
        public Func<MinMaxRangeInfo, T> MinMaxRangeInfoCase { get; set; }
    }

    /// <summary>The options are the values of Count consecutive attributes from SysAttr.</summary>
    public class AttributeListRangeInfo : RangeInfo
    {
        public AttributeTag SysAttr { get; set; }
        public int Count { get; set; }

        public override T Visit<T>(RangeInfoVisitor<T> visitor)
        {
            return Run(visitor.AttributeListRangeInfoCase, this);
        }
    }

    /// <summary>The options are the bits set in the attribute at SysAttr + Index.</summary>
    public class BitsetRangeInfo : RangeInfo
    {
        public AttributeTag SysAttr { get; set; }
        public int Index { get; set; }

        public override T Visit<T>(RangeInfoVisitor<T> visitor)
        {
            return Run(visitor.BitsetRangeInfoCase, this);
        }
    }

    /// <summary>The options are fixed.</summary>
    public class ConstOptionsRangeInfo : RangeInfo
    {
        public List<object> Options { get; set; }

        public override T Visit<T>(RangeInfoVisitor<T> visitor)
        {
            return Run(visitor.ConstOptionsRangeInfoCase, this);
        }
    }

    /// <summary>The options are the parts of the string at SysAttr + Index.</summary>
    public class DelimitedListRangeInfo : RangeInfo
    {
        public AttributeTag SysAttr { get; set; }
        public int Index { get; set; }
        public string Separators { get; set; }

        public override T Visit<T>(RangeInfoVisitor<T> visitor)
        {
            return Run(visitor.DelimitedListRangeInfoCase, this);
        }
    }

    /// <summary>The value lies between a minimum and a maximum, read from tags or fixed.</summary>
    public class MinMaxRangeInfo : RangeInfo
    {
        public AttributeTag? MinTag { get; set; }
        public AttributeTag? MaxTag { get; set; }
        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        public override T Visit<T>(RangeInfoVisitor<T> visitor)
        {
            return Run(visitor.MinMaxRangeInfoCase, this);
        }
    }
}
