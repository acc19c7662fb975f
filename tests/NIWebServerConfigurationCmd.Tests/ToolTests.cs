/*
 * Runs the configuration tool's commands end to end. Each test gets its own temporary root, filled
 * with a copy of stubs/WebServerRoot and then given "install defaults". RunWith appends "-p" and
 * that root to every command and gives it the standard input text, scripted prompt answers, and
 * fresh output and error writers. It then runs the command through
 * ServerConfigurationCmd.RunCommand and returns what was written to the output. Failures surface
 * as CommandParserException for bad usage and ConfigurationErrorException for refused changes.
 * Tests run one at a time because the assembly turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NationalInstruments.Web.ServerConfiguration.Cmd;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Tests
{
    /// <summary>Each test runs the tool's commands on a new root made from the stand-in installed root.</summary>
    public class ToolTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder, and xUnit builds a new
        /// instance for each test, so no two tests share a root.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Each RunWith replaces this writer, so assertions on it see only the last command's
        /// errors.
        /// </summary>
        private StringWriter _errors;

        public ToolTests()
        {
            var repo = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binary folder to the first ancestor that holds a stubs
            // folder.
            while (!Directory.Exists(Path.Combine(repo.FullName, "stubs")))
            {
                repo = repo.Parent;
            }
            foreach (string file in Directory.GetFiles(Path.Combine(repo.FullName, "stubs", "WebServerRoot"), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to WebServerRoot, so the copy has the same tree.
                string target = Path.Combine(_root, Path.GetRelativePath(Path.Combine(repo.FullName, "stubs", "WebServerRoot"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Every test starts from the default configuration. InstallDefaultsAndRemoveThem shows
            // that without it, Load(true) gives null.
            Run("install", "defaults");
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The scripted input holds no answers, so any prompt throws InvalidOperationException from
        /// the empty queue.
        /// </summary>
        private string Run(params string[] args) => RunWith(new ScriptedInput(), string.Empty, args);

        private string RunWith(ScriptedInput input, string standardInput, params string[] args)
        {
            var output = new StringWriter();
            _errors = new StringWriter();
            var command = new Command(args.Concat(new[] { "-p", _root }).ToArray(), new StringReader(standardInput), input, output, _errors, false);
            ServerConfigurationCmd.RunCommand(command, path => new ServerConfiguration(path, false));
            return output.ToString();
        }

        /// <summary>
        /// With -s, the summary writes lowercase values ("not configured", "yes") instead of the
        /// text form's "Not configured".
        /// </summary>
        private string Status() => Run("summary", "status", "-s");

        [Fact]
        public void HelpAndBadInputPrintUsageToTheErrorStream()
        {
            // Top-level help fails as a parse error. Its usage lists summary but leaves out
            // install.
            Assert.Throws<CommandParserException>(() => Run("help"));
            Assert.Contains("summary", _errors.ToString());
            Assert.DoesNotContain("install", _errors.ToString());

            // Help for a nested verb lists that verb's own options.
            Assert.Throws<CommandParserException>(() => Run("https", "help", "enable"));
            Assert.Contains("--strictTransportSecurity", _errors.ToString());

            Assert.Throws<CommandParserException>(() => Run("control", "start", "--bogus"));
            Assert.Contains("ERROR(S):", _errors.ToString());
            // A verb group given without a subverb is also a parse error.
            Assert.Throws<CommandParserException>(() => Run("https"));
        }

        [Fact]
        public void ControlChangesTheServerState()
        {
            Assert.Contains("Running", Run("control", "start"));
            Run("control", "stop", "-s");
            // Traced through this test, the first flag follows enable and disable, and the second
            // follows whether the server runs: stop gives "[yes, no]".
            Assert.Equal("[yes, no]", Run("control", "status", "-s").Trim());

            Run("control", "disable");
            // A disabled server refuses start. --ignore-disabled lets restart go ahead, and with
            // -s it prints nothing.
            Assert.Throws<ConfigurationErrorException>(() => Run("control", "start"));
            Assert.Equal(string.Empty, Run("control", "restart", "--ignore-disabled", "-s"));
            Run("control", "enable");
            Assert.Equal("[yes, yes]", Run("control", "status", "-s").Trim());
        }

        [Fact]
        public void HttpsSwitchesPortsAndWarnsOfAPortInUse()
        {
            // Port 0 lets the system pick a free port. The listener then holds that port open, so
            // the tool finds it in use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                Assert.Contains("HTTPS is enabled", Run("https", "enable", "--port", "auto", "-r"));
                Assert.Contains("Secure: yes", Status());

                // The port is still applied, as the next status shows, but the tool warns on the
                // error stream that another program uses it.
                Run("https", "disable", "-o", port);
                Assert.Contains("another program", _errors.ToString());
                Assert.Contains("Secure: no\n  Port: " + port, Status());
                // A port that is not a number is refused.
                Assert.Throws<ConfigurationErrorException>(() => Run("https", "disable", "-o", "eighty"));
            }
            finally
            {
                // Frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void CertExportRootWritesThePem()
        {
            // Exporting the root certificate fails while HTTPS has never been enabled on this
            // root.
            Assert.Throws<ConfigurationErrorException>(() => Run("https", "cert", "export", "root", "-"));
            Run("https", "enable");

            // With "-" as the path, the PEM goes to standard output.
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", Run("https", "cert", "export", "root", "-"));
            string file = Path.Combine(_root, "root.pem");
            // Given a file and -s, the tool prints only the file's path.
            Assert.Equal(file, Run("https", "cert", "export", "root", file, "-s").Trim());
            // The file now exists, so --no-overwrite refuses to write it.
            Assert.Throws<ConfigurationErrorException>(() => Run("https", "cert", "export", "root", file, "--no-overwrite"));
        }

        [Fact]
        public void ApiKeyGenerateFollowsTheExistingMode()
        {
            string key = Run("authn", "apikey", "generate", "-s", "--user", "bob", "--no-device", "--roles", "r1", "r2").Trim();
            // Checks that the key has at least 40 characters, all letters, digits, "_" or "-".
            Assert.Matches("^[A-Za-z0-9_-]{40,}$", key);
            // A second key for the same user needs --existing. With "keep", nothing is generated
            // or printed.
            Assert.Throws<ConfigurationErrorException>(() => Run("authn", "apikey", "generate", "-s", "--user", "bob"));
            Assert.Equal(string.Empty, Run("authn", "apikey", "generate", "-s", "--user", "bob", "--existing", "keep"));

            string replacement = Run("authn", "apikey", "generate", "-s", "--user", "bob", "--existing", "replace").Trim();
            Assert.Contains("valid", Run("authn", "apikey", "check", "pass:" + replacement));
            // "replace" invalidated the first key, so checking it now fails.
            Assert.Throws<ConfigurationErrorException>(() => Run("authn", "apikey", "check", "pass:" + key));
        }

        [Fact]
        public void ApiKeyCheckAndCheckUser()
        {
            string key = Run("authn", "apikey", "generate", "-s", "--user", "bob").Trim();

            Assert.Contains("The API key is valid.", Run("authn", "apikey", "check", "pass:" + key, "--user", "bob"));
            // A key checked with --user for a different user is refused.
            Assert.Throws<ConfigurationErrorException>(() => Run("authn", "apikey", "check", "pass:" + key, "--user", "alice"));
            // With -s, check-user prints the user's key count, and an unknown user is an error.
            Assert.Equal("1", Run("authn", "apikey", "check-user", "bob", "-s").Trim());
            Assert.Throws<ConfigurationErrorException>(() => Run("authn", "apikey", "check-user", "alice", "-s"));
        }

        [Fact]
        public void ApiKeyDeleteAndDeleteUser()
        {
            string key = Run("authn", "apikey", "generate", "-s", "--user", "bob").Trim();
            Assert.Equal("1", Run("authn", "apikey", "delete", "pass:" + key, "-s").Trim());
            // Deleting the same key twice prints 0 instead of failing.
            Assert.Equal("0", Run("authn", "apikey", "delete", "pass:" + key, "-s").Trim());

            Run("authn", "apikey", "generate", "-s", "--user", "bob");
            Run("authn", "apikey", "generate", "-s", "--user", "bob", "--existing", "add");
            // Bob now has two keys, so --single is refused, while --all deletes both and prints 2.
            Assert.Throws<ConfigurationErrorException>(() => Run("authn", "apikey", "delete-user", "bob", "--single", "-s"));
            Assert.Equal("2", Run("authn", "apikey", "delete-user", "bob", "--all", "-s").Trim());
        }

        [Fact]
        public void SetupSimpleLocal()
        {
            Run("setup", "simple-local", "-s", "--admin-pass", "pass:pw", "--port", "9300", "--cors");
            string status = Status();
            Assert.Contains("Mode: configured", status);
            Assert.Contains("Port: 9300", status);
            Assert.Contains("Remote: local", status);
            Assert.Contains("Cors: local", status);
        }

        [Fact]
        public void SetupInsecureRemoteNeedsConfirmation()
        {
            // This preset needs --yes when run with -s. With --host-name set, the server URI is
            // built from it and the default port 9090.
            Assert.Throws<ConfigurationErrorException>(() => Run("setup", "insecure-remote", "-s", "--admin-pass", "pass:pw"));
            Run("setup", "insecure-remote", "-s", "--yes", "--admin-pass", "pass:pw", "--host-name", "srv.example");
            Assert.Contains("Remote: remote", Status());
            Assert.Contains("ServerUri: http://srv.example:9090/", Status());
        }

        [Fact]
        public void SetupSecurePresetsGenerateOrInstallACertificate()
        {
            Run("setup", "secure-remote", "-s", "--admin-pass", "pass:pw", "--cert", "generate", "--cert-names", "a.example", "--trust");
            Assert.Contains("Secure: yes", Status());
            // --trust writes exactly one certificate file into trusted-roots under the root.
            Assert.Single(Directory.GetFiles(Path.Combine(_root, "trusted-roots")));

            string pfx = Path.Combine(_root, "new.pfx");
            // Builds a one-day, self-signed 2048-bit RSA certificate for CN=b.example, saved as
            // PKCS#12 with password "pw".
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=b.example", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                File.WriteAllBytes(pfx, request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pkcs12, "pw"));
            }
            // A wrong certificate password makes the whole setup fail.
            Assert.Throws<ConfigurationErrorException>(() =>
                Run("setup", "public-network", "-s", "--admin-pass", "pass:pw", "--cert", "install", pfx, "--cert-pass", "pass:bad", "--cert-replace", "delete"));
            Run("setup", "public-network", "-s", "--admin-pass", "pass:pw", "--cert", "install", pfx, "--cert-pass", "pass:pw", "--cert-replace", "delete");
            Assert.Contains("Remote: public", Status());
            // The text summary names the installed certificate by its subject, b.example.
            Assert.Contains("Certificate: b.example", Run("summary", "status"));
        }

        [Fact]
        public void SummaryStatusAsTextAndYaml()
        {
            string text = Run("summary", "status");
            Assert.Contains("Mode: Not configured", text);
            Assert.Contains("ServerUri: http://localhost:9090/", text);
            Assert.Contains("Mode: not configured", Status());
        }

        [Fact]
        public void BatchCommitsAtApply()
        {
            // batch reads one command per line of standard input, and "apply" commits what came
            // before it. The status still shows port 9400, so the port line after apply was not
            // committed.
            RunWith(new ScriptedInput(), "https disable -o 9400\ncontrol disable\napply\nhttps disable -o 9500\n", "batch", "-s");
            string status = Status();
            Assert.Contains("Port: 9400", status);
            Assert.Contains("IsServerEnabled: no", status);
            // Given no input, batch fails.
            Assert.Throws<ConfigurationErrorException>(() => Run("batch"));
        }

        [Fact]
        public void InstallDefaultsAndRemoveThem()
        {
            // Removing defaults needs --yes. Without it, the command is a parse error.
            Assert.Throws<CommandParserException>(() => Run("install", "remove-defaults"));
            Run("install", "remove-defaults", "--yes");
            Assert.Null(new ServerConfiguration(_root, false).Load(true));

            // Reinstalling only server.conf leaves tls.conf absent.
            Run("install", "defaults", "--file", "server.conf");
            Assert.NotNull(new ServerConfiguration(_root, false).Load(true));
            Assert.False(File.Exists(Path.Combine(_root, "conf", "tls.conf")));
        }

        [Fact]
        public void InstallPrivilegeAndRemoveIt()
        {
            string store = Path.Combine(_root, "privileges", "example.htpriv");
            string route = Path.Combine(_root, "conf", "75_ni_htpriv_example.conf");
            // Installing a privilege writes both a privilege store and a route file. Removing it
            // deletes both, and a missing source file is an error.
            Run("install", "privilege", "--file", "example.xml");
            Assert.Contains("WriteData=Administrators", File.ReadAllText(store));
            Assert.True(File.Exists(route));

            Run("install", "remove-privilege", "--file", "example.xml");
            Assert.False(File.Exists(store) || File.Exists(route));
            Assert.Throws<ConfigurationErrorException>(() => Run("install", "privilege", "--file", "missing.xml"));
        }

        [Fact]
        public void InteractivePromptsAreAnswered()
        {
            // The prompts take these answers in order. Each choice uses the first character of its
            // answer.
            string setup = RunWith(new ScriptedInput("Y", "pw", "pw", "", "", "Y"), string.Empty, "setup", "insecure-remote");
            Assert.Contains("Setup finished.", setup);
            Assert.Contains("Remote: remote", Status());

            string generated = RunWith(new ScriptedInput("bob", "Bob", "U"), string.Empty, "authn", "apikey", "generate");
            Assert.Contains("Generated API key:", generated);
        }

        /// <summary>
        /// Each read takes the next queued answer. When the answers run out, Dequeue throws
        /// InvalidOperationException.
        /// </summary>
        private sealed class ScriptedInput : IInteractiveInput
        {
            private readonly Queue<string> _answers;

            public ScriptedInput(params string[] answers)
            {
                _answers = new Queue<string>(answers);
            }

            public string ReadLine() => _answers.Dequeue();

            /// <summary>
            /// Ignores choices and returnOnBreak and returns the first character of the answer.
            /// </summary>
            public char ReadChoice(string choices, bool returnOnBreak = false) => _answers.Dequeue()[0];

            public SecureString ReadPassword()
            {
                var password = new SecureString();
                foreach (char c in _answers.Dequeue())
                {
                    password.AppendChar(c);
                }
                return password;
            }

            public string ReadPasswordInsecure() => _answers.Dequeue();
        }
    }
}
