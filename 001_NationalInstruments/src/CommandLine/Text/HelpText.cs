namespace CommandLine.Text
{
    /// <summary>
    /// Provides access to an instance of <see cref="HelpText"/>.
    /// </summary>
    /// <param name="current">The <see cref="HelpText"/> instance to augment.</param>
    public delegate void ParsingErrorsHandler(HelpText current);
}

namespace CommandLine.Text
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using CommandLine.Parsing;

    /// <summary>
    /// Help for one level of verbs: the level's verbs, or the options of one of them.
    /// </summary>
    public class HelpText
    {
        private readonly List<KeyValuePair<string, string>> _rows = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Builds the help of <paramref name="options"/>: the options of its verb named
        /// <paramref name="verb"/> when that verb is a leaf, that verb's own verbs when it has
        /// some, else (no verb, or an unknown one) the level's verbs.
        /// </summary>
        public static HelpText AutoBuild(object options, string verb)
        {
            Type type = options.GetType();
            var chosen = OptionMap.Verbs(type)
                .FirstOrDefault(v => verb != null && string.Equals(v.Value.LongName, verb, StringComparison.OrdinalIgnoreCase));
            if (chosen.Key != null)
            {
                type = chosen.Key.PropertyType;
            }

            var help = new HelpText();
            var verbs = OptionMap.Verbs(type).ToList();
            if (verbs.Count > 0 || chosen.Key == null)
            {
                foreach (var v in verbs)
                {
                    help._rows.Add(new KeyValuePair<string, string>(v.Value.LongName, v.Value.HelpText));
                }
                help._rows.Add(new KeyValuePair<string, string>("help", "Display more information on a specific command."));
                return help;
            }

            foreach (var option in OptionMap.Options(type).Where(o => !(o.Value is HiddenOptionArrayAttribute)))
            {
                var attribute = option.Value;
                var invertible = attribute as InvertibleOptionAttribute;
                string names = (attribute.ShortName.HasValue ? "-" + attribute.ShortName + ", " : string.Empty) + "--" + attribute.LongName
                    + (invertible != null ? ", --" + invertible.InvertedName : string.Empty);
                string text = (attribute.Required ? "Required. " : string.Empty) + attribute.HelpText
                    + (attribute.DefaultValue != null ? " (Default: " + attribute.DefaultValue + ")" : string.Empty);
                help._rows.Add(new KeyValuePair<string, string>(names, text));
            }
            return help;
        }

        public override string ToString()
        {
            int width = _rows.Count == 0 ? 0 : _rows.Max(r => r.Key.Length) + 4;
            var text = new StringBuilder().AppendLine();
            foreach (var row in _rows)
            {
                text.Append("  ").Append(row.Key.PadRight(width)).AppendLine(row.Value);
            }
            return text.AppendLine().ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
