/*
 * Exception raised when command-line arguments cannot be parsed, with the usual constructors plus
 * the protected one that serialization needs.
 */
namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CommandParserException : Exception
    {
        public CommandParserException() { }
        public CommandParserException(string message) : base(message) { }
        public CommandParserException(string message, Exception inner) : base(message, inner) { }
        protected CommandParserException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
