/*
 * A contract for a named, typed value with optional choices, minimum and maximum bounds, a
 * read-only flag, validation that throws, and change notification.
 */
using System;
using System.Collections;
using NationalInstruments.Internal.MAX.Controls;

namespace NationalInstruments.Internal.MAX.Data
{
    public interface IBindableProperty
    {
        string Name { get; }
        Type Type { get; }
        bool IsReadonly { get; set; }
        ICollection Choices { get; }
        object Minimum { get; }
        object Maximum { get; }

        object Value { get; set; }
        void ValidateAndThrow(object value);
        event EventHandler ValueChanged;
    }
}
