using System;

namespace CommandLine
{
    /// <summary>
    /// What every option attribute has: its names, help text and rules.
    /// </summary>
    public abstract class BaseOptionAttribute : Attribute
    {
        /// <summary>Gets the one-letter name, used as -x; null when there is none.</summary>
        public char? ShortName { get; protected set; }

        /// <summary>Gets the long name, used as --name.</summary>
        public string LongName { get; protected set; }

        /// <summary>Gets or sets the text shown in help.</summary>
        public string HelpText { get; set; }

        /// <summary>Gets or sets whether the option must be given.</summary>
        public bool Required { get; set; }

        /// <summary>Gets or sets the value set when the option is not given.</summary>
        public object DefaultValue { get; set; }

        /// <summary>Gets or sets the set of options of which only one may be given.</summary>
        public string MutuallyExclusiveSet { get; set; }
    }

    /// <summary>An option taking one value, or none for a bool.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : BaseOptionAttribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }
    }

    /// <summary>An option taking the values up to the next option, for a string array.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionArrayAttribute : OptionAttribute
    {
        public OptionArrayAttribute(char shortName, string longName)
            : base(shortName, longName)
        {
        }
    }

    /// <summary>An array option that is parsed but left out of help.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class HiddenOptionArrayAttribute : OptionArrayAttribute
    {
        public HiddenOptionArrayAttribute(char shortName, string longName)
            : base(shortName, longName)
        {
        }
    }

    /// <summary>A bool? option: true for --name, false for --invertedName, null when absent.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InvertibleOptionAttribute : BaseOptionAttribute
    {
        public InvertibleOptionAttribute(string longName, string invertedName)
        {
            LongName = longName;
            InvertedName = invertedName;
        }

        /// <summary>Gets the name that sets false.</summary>
        public string InvertedName { get; private set; }
    }

    /// <summary>A value given without an option name, by its place among such values.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValueOptionAttribute : Attribute
    {
        public ValueOptionAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    /// <summary>A verb: the property's type holds the verb's own verbs or options.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VerbOptionAttribute : Attribute
    {
        public VerbOptionAttribute(string longName)
        {
            LongName = longName;
        }

        public string LongName { get; private set; }

        public string HelpText { get; set; }
    }

    /// <summary>Marks the method (string GetUsage(string verb)) that gives a level's help.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpVerbOptionAttribute : Attribute
    {
    }
}
