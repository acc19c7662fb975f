/*
 * Bit flags combining a parse outcome with advancing to the next element.
 */
namespace CommandLine.Parsing
{
    [System.FlagsAttribute]
    internal enum PresentParserState : ushort
    {
        Undefined = 0,
        Success = 1,
        Failure = 2,
        MoveOnNextElement = 4
    }
}
