namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    /// <summary>
    /// Provides an abstraction over calling a Verb's Map method
    /// </summary>
    interface IParsedVerbMapper
    {
        /// <summary>
        /// Calls Map on <typeparamref name="TOptions"/>
        /// </summary>
        /// <typeparam name="TOptions">The type of the Options to be mapped</typeparam>
        /// <param name="options">The options</param>
        ParsedCommand<TOptions> Map<TOptions>(TOptions options) where TOptions : VerbOptionsBase;
    }
}
