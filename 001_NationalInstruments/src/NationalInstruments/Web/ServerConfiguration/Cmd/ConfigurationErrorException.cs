/*
 * Exception the command helpers throw for missing, invalid or conflicting options and refused
 * input, carrying a message built from resource strings or left empty.
 */
using System;
using System.Runtime.Serialization;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    [Serializable]
    public class ConfigurationErrorException : Exception
    {
        public ConfigurationErrorException() { }
        public ConfigurationErrorException(string message) : base(message) { }
        public ConfigurationErrorException(string message, Exception inner) : base(message, inner) { }
        protected ConfigurationErrorException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context)
        {
        }
    }
}
