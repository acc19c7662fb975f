using System.Collections.Generic;

namespace CommandLine.Parsing
{
    /// <summary>
    /// The errors gathered while one leaf's options are parsed.
    /// </summary>
    internal sealed class ParserState : IParserState
    {
        private readonly List<ParsingError> _errors = new List<ParsingError>();

        public IList<ParsingError> Errors
        {
            get { return _errors; }
        }
    }
}
