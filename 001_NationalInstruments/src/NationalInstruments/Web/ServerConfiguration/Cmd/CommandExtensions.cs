/*
 * Extension methods on Command. One parses its arguments into verb-specific options plus common
 * options. The other builds a save target that writes bytes to the command's output as UTF-8 text.
 */
using CommandLine;
using NationalInstruments.Web.ServerConfiguration.Models;
using System.Text;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    internal static class CommandExtensions
    {
        public static ParsedCommand<TOptions> ParseCommand<TOptions>(this Command cmd, TOptions options) where TOptions : VerbOptionsBase
        {
            // Only the parsing culture is carried over from the default parser; every other
            // setting is given explicitly below.
            var defaultSettings = Parser.Default.Settings;
            Parser parser = new Parser(with =>
            {
                with.CaseSensitive = false;
                with.IgnoreUnknownArguments = false;
                with.MutuallyExclusive = true;
                // Help and parse errors go to the command's error writer instead of the console.
                with.HelpWriter = cmd.ErrorOutput;
                with.ParsingCulture = defaultSettings.ParsingCulture;
            });
            object commonOptionsObject;
            var args = parser.ParseArgumentsWithVerbs(cmd.Arguments, options, out commonOptionsObject);
            // A null result marks a failed parse, which is reported as a message-less exception.
            if (args == null)
                throw new CommandParserException();

            // A direct cast, so anything other than CommonOptions throws InvalidCastException
            // here.
            var commonOptions = (CommonOptions)commonOptionsObject;

            return new ParsedCommand<TOptions>(cmd, options, commonOptions, args);
        }

        public static SaveDestination SaveToOutput(this Command cmd) =>
            new SaveDestination(data => cmd.Output.Write(Encoding.UTF8.GetString(data)));
    }
}
