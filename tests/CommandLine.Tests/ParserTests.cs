/*
 * Tests a command-line parser on nested verbs, using three option classes: Root, whose verbs are
 * "cert" and "run"; Middle, under "cert"; and Leaf, which holds the options. Each test parses with
 * a parser that ignores case and writes usage into _help. On success the parser returns the path
 * of verbs, and the leaf argument receives the innermost verb object. On bad input or a "help"
 * request, the parser returns null and writes to _help. The tests then check that text for usage,
 * errors and hidden options.
 */
using System.IO;
using CommandLine;
using CommandLine.Text;
using Xunit;

namespace CommandLine.Tests
{
    public class ParserTests
    {
        public class Root
        {
            [VerbOption("cert", HelpText = "Certificates")]
            public Middle Cert { get; set; }

            [VerbOption("run", HelpText = "Runs")]
            public Leaf Run { get; set; }

            [HelpVerbOption]
            public string GetUsage(string verb) => HelpText.AutoBuild(this, verb);
        }

        /// <summary>
        /// Declares only "export", so "cert import" and a bare "cert" both fail in the bad-input
        /// theory.
        /// </summary>
        public class Middle
        {
            [VerbOption("export")]
            public Leaf Export { get; set; }

            [HelpVerbOption]
            public string GetUsage(string verb) => HelpText.AutoBuild(this, verb);
        }

        public class Leaf
        {
            [ValueOption(0)]
            public string Path { get; set; }

            [Option('o', "port", HelpText = "The port")]
            public int Port { get; set; }

            [OptionArray('c', "cert", HelpText = "The certificate")]
            public string[] Cert { get; set; }

            /// <summary>
            /// Hidden from help, as the help test checks, yet the array test shows that it is still
            /// parsed.
            /// </summary>
            [HiddenOptionArray('r', "roles", HelpText = "Secret roles")]
            public string[] Roles { get; set; }

            [InvertibleOption("trust", "no-trust", HelpText = "Trust it")]
            public bool? Trust { get; set; }

            /// <summary>
            /// Single and All share the set "count", so giving both is a parse error.
            /// </summary>
            [Option("single", MutuallyExclusiveSet = "count")]
            public bool Single { get; set; }

            [Option("all", MutuallyExclusiveSet = "count")]
            public bool All { get; set; }

            /// <summary>
            /// The first test never gives --mode and still reads "keep".
            /// </summary>
            [Option("mode", DefaultValue = "keep")]
            public string Mode { get; set; }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test reads only its own output.
        /// </summary>
        private readonly StringWriter _help = new StringWriter();

        private string[] Parse(Root root, out object leaf, params string[] args)
        {
            // Ignoring case lets "CERT" and "--Port" match in the first test.
            var parser = new Parser(with => { with.CaseSensitive = false; with.HelpWriter = _help; });
            return parser.ParseArgumentsWithVerbs(args, root, out leaf);
        }

        [Fact]
        public void NestedVerbsAreCreatedAndTheLeafIsFilled()
        {
            var root = new Root();
            // A lone "-" is taken as the positional Path, not as an option.
            var verbs = Parse(root, out object leaf, "CERT", "export", "-", "--Port", "8080", "--no-trust");

            Assert.Equal(new[] { "cert", "export" }, verbs);
            Assert.Same(root.Cert.Export, leaf);
            Assert.Equal("-", root.Cert.Export.Path);
            Assert.Equal(8080, root.Cert.Export.Port);
            Assert.False(root.Cert.Export.Trust);
            Assert.Equal("keep", root.Cert.Export.Mode);
            // A successful parse writes nothing to the help writer.
            Assert.Equal("", _help.ToString());
        }

        [Fact]
        public void ArrayOptionsTakeValuesUpToTheNextOption()
        {
            var root = new Root();
            // Each array option takes tokens up to the next one that starts with a dash. That is
            // why "install" is a value here, and why Path stays null: every plain token went to
            // --cert.
            Parse(root, out _, "run", "--cert", "install", "/tmp/a.pem", "-r", "x", "y", "--trust");

            Assert.Equal(new[] { "install", "/tmp/a.pem" }, root.Run.Cert);
            Assert.Equal(new[] { "x", "y" }, root.Run.Roles);
            Assert.True(root.Run.Trust);
            Assert.Null(root.Run.Path);
        }

        [Theory]
        [InlineData("run", "--single", "--all")]
        [InlineData("run", "--port", "eighty")]
        [InlineData("run", "--unknown")]
        [InlineData("cert", "import")]
        [InlineData("cert")]
        public void BadInputWritesUsageAndErrorsAndReturnsNull(params string[] args)
        {
            Assert.Null(Parse(new Root(), out object leaf, args));
            Assert.Null(leaf);
            string output = _help.ToString();
            Assert.Contains("ERROR(S):", output);
            // The usage block before "ERROR(S):" is that of the failing verb: Leaf's options for
            // "run", and Middle's verbs for "cert".
            Assert.Contains(args[0] == "run" ? "--port" : "export", output.Substring(0, output.IndexOf("ERROR")));
        }

        [Fact]
        public void HelpListsAVerbsOptionsButNotHiddenOnes()
        {
            Assert.Null(Parse(new Root(), out _, "help", "run"));
            string help = _help.ToString();

            Assert.Contains("-c, --cert", help);
            Assert.Contains("--trust, --no-trust", help);
            Assert.DoesNotContain("roles", help);
            Assert.DoesNotContain("ERROR", help);

            // Help asked at the second level lists Middle's verbs.
            Assert.Null(Parse(new Root(), out _, "cert", "help"));
            Assert.Contains("export", _help.ToString());
        }
    }
}
