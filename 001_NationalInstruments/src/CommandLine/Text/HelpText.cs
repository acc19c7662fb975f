namespace CommandLine.Text
{
    /// <summary>
    /// Provides access to an instance of <see cref="HelpText"/>.
    /// </summary>
    /// <param name="current">The <see cref="HelpText"/> instance to augment.</param>
    public delegate void ParsingErrorsHandler(HelpText current);
}
