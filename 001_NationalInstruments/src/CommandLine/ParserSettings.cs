using System.Globalization;
using System.IO;

namespace CommandLine
{
    /// <summary>
    /// How a <see cref="Parser"/> matches names and values, and where it writes help.
    /// </summary>
    public sealed class ParserSettings
    {
        public ParserSettings()
        {
            CaseSensitive = true;
            MutuallyExclusive = true;
            ParsingCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>Gets or sets whether verb and option names match only in the same case.</summary>
        public bool CaseSensitive { get; set; }

        /// <summary>Gets or sets whether unknown options and extra values are let through.</summary>
        public bool IgnoreUnknownArguments { get; set; }

        /// <summary>Gets or sets whether options of one exclusive set may not be combined.</summary>
        public bool MutuallyExclusive { get; set; }

        /// <summary>Gets or sets where help and errors go; null writes nothing.</summary>
        public TextWriter HelpWriter { get; set; }

        /// <summary>Gets or sets the culture numbers are parsed with.</summary>
        public CultureInfo ParsingCulture { get; set; }
    }
}
