using System;

namespace NationalInstruments.Internal.MAX.Data
{
    /// <summary>
    /// Marks a class whose named public properties a PropertyStack shows, in the given order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class VisiblePropertiesAttribute : Attribute
    {
        public VisiblePropertiesAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames;
        }

        public string[] PropertyNames { get; private set; }
    }
}
