using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CommandLine.Parsing;

namespace CommandLine
{
    /// <summary>
    /// Parses arguments into an options object whose properties are verbs. A verb's type holds
    /// further verbs, or is a leaf whose options and values take the arguments that are left.
    /// </summary>
    public sealed class Parser
    {
        private static readonly Parser DefaultParser = new Parser(with => with.HelpWriter = Console.Error);

        public Parser()
            : this(with => { })
        {
        }

        public Parser(Action<ParserSettings> configuration)
        {
            Settings = new ParserSettings();
            configuration(Settings);
        }

        /// <summary>Gets a parser with the default settings, writing help to the error stream.</summary>
        public static Parser Default
        {
            get { return DefaultParser; }
        }

        public ParserSettings Settings { get; private set; }

        /// <summary>
        /// Takes the verbs from the start of the arguments, creating each level's verb object and
        /// setting it on its parent, then fills the leaf's options from the rest.
        /// </summary>
        /// <returns>The verbs taken, by their names; null after writing help, or help and errors,
        /// to the help writer.</returns>
        public string[] ParseArgumentsWithVerbs(string[] args, object options, out object leafOptions)
        {
            leafOptions = null;
            var verbs = new List<string>();
            var comparison = Settings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            object level = options;
            for (int i = 0; ; i++)
            {
                if (i >= args.Length)
                {
                    return Fail(level, null, new ParsingError("verb", "is missing."));
                }
                if (string.Equals(args[i], "help", comparison))
                {
                    Write(Usage(level, i + 1 < args.Length ? args[i + 1] : null));
                    return null;
                }

                var verb = OptionMap.Verbs(level.GetType())
                    .FirstOrDefault(v => string.Equals(v.Value.LongName, args[i], comparison));
                if (verb.Key == null)
                {
                    return Fail(level, null, new ParsingError(args[i], "is not a known verb."));
                }

                object child = Activator.CreateInstance(verb.Key.PropertyType, true);
                verb.Key.SetValue(level, child, null);
                verbs.Add(verb.Value.LongName);
                if (!OptionMap.Verbs(child.GetType()).Any())
                {
                    var state = new ParserState();
                    var remaining = args.Skip(i + 1).ToList();
                    if ((new OptionMap(child, Settings).Parse(remaining, state) & PresentParserState.Failure) != 0)
                    {
                        return Fail(level, verb.Value.LongName, state.Errors.ToArray());
                    }
                    leafOptions = child;
                    return verbs.ToArray();
                }
                level = child;
            }
        }

        private string[] Fail(object level, string verb, params ParsingError[] errors)
        {
            var text = new StringBuilder(Usage(level, verb));
            text.AppendLine().AppendLine("ERROR(S):");
            foreach (var error in errors)
            {
                text.Append("  ").AppendLine(error.ToString());
            }
            Write(text.ToString());
            return null;
        }

        private static string Usage(object level, string verb)
        {
            MethodInfo method = level.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.IsDefined(typeof(HelpVerbOptionAttribute), true));
            return method == null
                ? Text.HelpText.AutoBuild(level, verb)
                : (string)method.Invoke(level, new object[] { verb });
        }

        private void Write(string text)
        {
            if (Settings.HelpWriter != null)
            {
                Settings.HelpWriter.Write(text);
            }
        }
    }
}
