/*
 * Wraps a pair of values so the YAML serializer writes them as one inline flow sequence, such as
 * [yes, no], with each value serialized under its own declared type. Reading such a pair back
 * throws.
 */
using System;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    /// <summary>Two values written as one YAML result, a one-line sequence such as [yes, no].</summary>
    internal sealed class TwoColumns<T1, T2> : IYamlConvertible
    {
        public TwoColumns(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }

        void IYamlConvertible.Read(IParser parser, Type expectedType, ObjectDeserializer nestedObjectDeserializer)
        {
            throw new NotSupportedException();
        }

        void IYamlConvertible.Write(IEmitter emitter, ObjectSerializer nestedObjectSerializer)
        {
            // Flow style keeps both items on one line. Each item goes through the nested
            // serializer, so any converters for T1 and T2 still apply.
            emitter.Emit(new SequenceStart(null, null, false, SequenceStyle.Flow));
            nestedObjectSerializer(First, typeof(T1));
            nestedObjectSerializer(Second, typeof(T2));
            emitter.Emit(new SequenceEnd());
        }
    }
}
