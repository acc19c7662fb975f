namespace CommandLine
{
    /// <summary>
    /// One error of a parse: the option, verb or value it concerns, and the rule it breaks.
    /// </summary>
    public sealed class ParsingError
    {
        public ParsingError(string name, string message)
        {
            Name = name;
            Message = message;
        }

        /// <summary>Gets the option, verb or value as the user gave it, or as it is named.</summary>
        public string Name { get; private set; }

        /// <summary>Gets what is wrong with it.</summary>
        public string Message { get; private set; }

        public override string ToString()
        {
            return Name + " " + Message;
        }
    }
}
