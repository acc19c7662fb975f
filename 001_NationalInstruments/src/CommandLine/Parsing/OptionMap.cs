/*
 * Maps the attributed properties of one leaf options object to the arguments that follow its
 * verbs. The constructor gathers the option properties and the positional value properties,
 * ordered by index. Parse walks the arguments: words that are not option names go to the next
 * value property, and option names go through Find and then Step, which converts and sets the
 * property through Set. Step may use up the arguments after an option, either by moving the shared
 * index itself for arrays or by returning MoveOnNextElement for a single value. After the walk,
 * options that were not given are checked for Required and given their defaults, exclusive sets
 * are checked, and every error gathers in the caller's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine.Parsing
{
    /// <summary>
    /// The options and values of one leaf options object, and how arguments fill them.
    /// </summary>
    internal sealed class OptionMap
    {
        private readonly object _target;
        private readonly ParserSettings _settings;
        /// <summary>
        /// Chosen once from CaseSensitive and used alike for long names, inverted names and
        /// one-letter names.
        /// </summary>
        private readonly StringComparison _comparison;
        private readonly List<KeyValuePair<PropertyInfo, BaseOptionAttribute>> _options;
        private readonly List<PropertyInfo> _values;

        public OptionMap(object target, ParserSettings settings)
        {
            _target = target;
            _settings = settings;
            _comparison = settings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            _options = Options(target.GetType()).ToList();
            // Only the order of the indices matters, so properties with indices 0 and 5 take the
            // first and second free arguments.
            _values = target.GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(ValueOptionAttribute), true))
                .OrderBy(p => ((ValueOptionAttribute)p.GetCustomAttributes(typeof(ValueOptionAttribute), true)[0]).Index)
                .ToList();
        }

        /// <summary>The verb properties of a type, with their attributes.</summary>
        public static IEnumerable<KeyValuePair<PropertyInfo, VerbOptionAttribute>> Verbs(Type type)
        {
            return Attributed<VerbOptionAttribute>(type);
        }

        /// <summary>The option properties of a type, with their attributes.</summary>
        public static IEnumerable<KeyValuePair<PropertyInfo, BaseOptionAttribute>> Options(Type type)
        {
            // Any subclass of BaseOptionAttribute counts here, so plain, array, hidden array and
            // invertible options all land in one list.
            return Attributed<BaseOptionAttribute>(type);
        }

        /// <summary>Fills the target from the arguments; Failure when any error was recorded.</summary>
        public PresentParserState Parse(IList<string> args, IParserState state)
        {
            // Each option is recorded as it is met, repeats included. The pass for required
            // options and defaults and the exclusive-set check read this list.
            var given = new List<BaseOptionAttribute>();
            int valueIndex = 0;
            for (int i = 0; i < args.Count; i++)
            {
                if (!IsOptionName(args[i]))
                {
                    if (valueIndex < _values.Count)
                    {
                        // Positional words fill the value properties strictly in turn, whatever
                        // options come between them.
                        Set(_values[valueIndex++], args[i], args[i], state);
                    }
                    else if (!_settings.IgnoreUnknownArguments)
                    {
                        // A positional word beyond the last value property is an error unless
                        // unknown arguments are let through.
                        state.Errors.Add(new ParsingError(args[i], "is not expected here."));
                    }
                    continue;
                }

                // Every leading dash is stripped, so '-v' gives 'v' and '--verbose' gives
                // 'verbose'.
                string name = args[i].TrimStart('-');
                string inlineValue = null;
                int equals = name.IndexOf('=');
                // Only the long form splits at '='. '--out=a.txt' gives the name 'out' and the
                // value 'a.txt', while '-o=a.txt' stays whole and matches no one-letter name. An
                // argument like '--=x' is not split, because equals must be above 0.
                if (args[i].StartsWith("--") && equals > 0)
                {
                    inlineValue = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }
                // Long or short lookup is chosen from the argument as typed, not from the stripped
                // name.
                var option = Find(name, args[i].StartsWith("--"));
                if (option.Key == null)
                {
                    if (!_settings.IgnoreUnknownArguments)
                    {
                        state.Errors.Add(new ParsingError(args[i], "is not a known option."));
                    }
                    continue;
                }

                given.Add(option.Value);
                // For arrays Step moves i itself as it reads values. For a single value taken from
                // the next argument, Step returns MoveOnNextElement and the skip happens here.
                if ((Step(option, args[i], name, inlineValue, args, ref i, state) & PresentParserState.MoveOnNextElement) != 0)
                {
                    i++;
                }
            }

            // A missing required option is reported by its long form. A missing optional option
            // gets its DefaultValue assigned without conversion, so the default must already have
            // the property's type.
            foreach (var option in _options.Where(o => !given.Contains(o.Value)))
            {
                if (option.Value.Required)
                {
                    state.Errors.Add(new ParsingError("--" + option.Value.LongName, "is required."));
                }
                else if (option.Value.DefaultValue != null)
                {
                    option.Key.SetValue(_target, option.Value.DefaultValue, null);
                }
            }

            if (_settings.MutuallyExclusive)
            {
                // For example, if --xml and --json are both given and share one set, the error
                // reads '--xml, --json cannot be used together.'
                foreach (var set in given.Where(o => o.MutuallyExclusiveSet != null).GroupBy(o => o.MutuallyExclusiveSet).Where(g => g.Count() > 1))
                {
                    state.Errors.Add(new ParsingError(string.Join(", ", set.Select(o => "--" + o.LongName)), "cannot be used together."));
                }
            }

            // This counts every error in the state, including any that were there before this
            // call.
            return state.Errors.Count == 0 ? PresentParserState.Success : PresentParserState.Failure;
        }

        /// <summary>
        /// Sets one option: a flag or invertible option from its name, an array from the values up
        /// to the next option, any other from its inline value or the next argument (then
        /// MoveOnNextElement is set).
        /// </summary>
        private PresentParserState Step(KeyValuePair<PropertyInfo, BaseOptionAttribute> option, string arg, string name, string inlineValue, IList<string> args, ref int i, IParserState state)
        {
            Type type = option.Key.PropertyType;
            var invertible = option.Value as InvertibleOptionAttribute;
            if (invertible != null)
            {
                // An invertible option ignores any inline value: its inverted name sets false and
                // its long name sets true.
                option.Key.SetValue(_target, !string.Equals(name, invertible.InvertedName, _comparison), null);
                return PresentParserState.Success;
            }
            // A bare bool flag sets true. With an inline value, as in '--force=false', it falls
            // through to the conversion below.
            if ((type == typeof(bool) || type == typeof(bool?)) && inlineValue == null)
            {
                option.Key.SetValue(_target, true, null);
                return PresentParserState.Success;
            }
            if (type == typeof(string[]))
            {
                var values = new List<string>();
                if (inlineValue != null)
                {
                    values.Add(inlineValue);
                }
                // Values are taken up to the next option name. Negative numbers and '-' count as
                // values, so '-n 1 -2 -v' gives the array ["1", "-2"].
                while (i + 1 < args.Count && !IsOptionName(args[i + 1]))
                {
                    values.Add(args[++i]);
                }
                if (values.Count == 0)
                {
                    state.Errors.Add(new ParsingError(arg, "needs one or more values."));
                    return PresentParserState.Failure;
                }
                option.Key.SetValue(_target, values.ToArray(), null);
                return PresentParserState.Success;
            }

            // The inline value wins. Otherwise the next argument is used unless it is an option
            // name, so '--level -3' reads -3 as the value.
            string value = inlineValue ?? (i + 1 < args.Count && !IsOptionName(args[i + 1]) ? args[i + 1] : null);
            if (value == null)
            {
                state.Errors.Add(new ParsingError(arg, "needs a value."));
                return PresentParserState.Failure;
            }
            var result = Set(option.Key, value, arg, state);
            // Only a value taken from the next argument must be skipped by Parse, so only then is
            // the flag added.
            return inlineValue == null ? result | PresentParserState.MoveOnNextElement : result;
        }

        private PresentParserState Set(PropertyInfo property, string value, string arg, IParserState state)
        {
            // A nullable type converts to its underlying type, so an int? option parses '5' as an
            // int.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            try
            {
                // Only format and overflow failures become parse errors; other conversion
                // exceptions, such as an unsupported target type, leave this method.
                property.SetValue(_target, Convert.ChangeType(value, type, _settings.ParsingCulture), null);
                return PresentParserState.Success;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                state.Errors.Add(new ParsingError(arg, "has a value that is not valid: '" + value + "'."));
                return PresentParserState.Failure;
            }
        }

        private KeyValuePair<PropertyInfo, BaseOptionAttribute> Find(string name, bool isLong)
        {
            // A long name matches the LongName or an invertible option's InvertedName. A short
            // name must be one character and match the ShortName.
            return _options.FirstOrDefault(o => isLong
                ? string.Equals(o.Value.LongName, name, _comparison)
                    || (o.Value is InvertibleOptionAttribute && string.Equals(((InvertibleOptionAttribute)o.Value).InvertedName, name, _comparison))
                : name.Length == 1 && o.Value.ShortName.HasValue
                    && string.Equals(o.Value.ShortName.Value.ToString(), name, _comparison));
        }

        /// <summary>An option is "-x" or "--name"; "-" alone and negative numbers are values.</summary>
        private static bool IsOptionName(string arg)
        {
            // An empty argument counts as a value because the length test fails first.
            return arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
        }

        private static IEnumerable<KeyValuePair<PropertyInfo, T>> Attributed<T>(Type type) where T : Attribute
        {
            // Inherited attributes count. A property carrying several attributes of type T uses
            // the first one, and a property with none is dropped. Only public properties are seen.
            return type.GetProperties()
                .Select(p => new KeyValuePair<PropertyInfo, T>(p, (T)p.GetCustomAttributes(typeof(T), true).FirstOrDefault()))
                .Where(p => p.Value != null);
        }
    }
}
