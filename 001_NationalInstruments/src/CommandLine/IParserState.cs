using System.Collections.Generic;

namespace CommandLine
{
    /// <summary>
    /// Represents the state of a parsing operation.
    /// </summary>
    public interface IParserState
    {
        /// <summary>
        /// Gets the accumulated parsing errors.
        /// </summary>
        IList<ParsingError> Errors { get; }
    }
}
