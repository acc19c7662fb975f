/*
 * Tests the server configuration view models against a temporary root folder. The covered areas
 * are loading, committing chosen stores, API key generation and deletion, port conflicts, setup
 * wizard validation, TLS certificate replacement and merging privilege files. Each test gets a
 * fresh folder and view model, and Dispose deletes the folder. Prompts are answered by handlers
 * registered on MvvmLight's static Messenger.Default, which every test shares. That is why the
 * assembly attribute turns off parallel test runs. Run and Generate block on asynchronous commands
 * so each step finishes before the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using GalaSoft.MvvmLight.Messaging;
using NationalInstruments.Web.ServerConfiguration;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Authz;
using NationalInstruments.Web.ServerConfiguration.Models.DataStore;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup.Preset;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.Web.ServerConfiguration.Tests
{
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary root.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;
        private readonly IMainWindowViewModel _vm;

        public ModelTests()
        {
            // The first test shows that passing false as the second constructor argument makes
            // Load return null for this root, so true is used here.
            _vm = new ServerConfiguration(_root, true).Load(true);
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Checks CanExecute, starts the command, blocks on its completion task, and fails with the
        /// command's ErrorMessage if the execution faulted.
        /// </summary>
        private static void Run(IAsyncCommand command, object parameter = null)
        {
            Assert.True(command.CanExecute(parameter));
            command.ExecuteAsync(parameter);
            command.Execution.TaskCompletion.Wait();
            Assert.False(command.Execution.IsFaulted, command.Execution.ErrorMessage);
        }

        /// <summary>
        /// Answers the replace-key prompt with the given mode, or leaves it unanswered for
        /// Unspecified. The finally block unregisters the handler so it cannot answer prompts in
        /// later tests through the static Messenger. The returned key can be null, as the
        /// answer-driven test shows.
        /// </summary>
        private string Generate(string user, ApiKeyReplacementMode answer)
        {
            Action<AuthenticationSettingsViewModelMessages.ShowReplaceApiKeyPrompt> prompt = m =>
            {
                if (answer != ApiKeyReplacementMode.Unspecified) { m.Execute(answer); }
            };
            Messenger.Default.Register(this, AuthenticationSettingsViewModelMessages.Token, prompt);
            try
            {
                _vm.AuthenticationSettings.ApiKeyUser = user;
                Run(_vm.AuthenticationSettings.GenerateApiKeyAsyncCommand);
                return _vm.AuthenticationSettings.GeneratedApiKey;
            }
            finally
            {
                Messenger.Default.Unregister(this, AuthenticationSettingsViewModelMessages.Token, prompt);
            }
        }

        [Fact]
        public void LoadKeepsOneViewModelAndCommitWritesOnlyTheChosenStores()
        {
            Assert.Null(new ServerConfiguration(_root, false).Load(true));
            var config = new ServerConfiguration(_root, true);
            // One ServerConfiguration hands back the same view model from repeated Load calls,
            // whatever the flag.
            Assert.Same(config.Load(true), config.Load(false));

            // The TLS port changes, but only the Authentication store is committed. IsModelChanged
            // still clears, tls.conf is never written, and a reload shows the default port.
            _vm.TlsSettings.HttpPort = 1234;
            string key = Generate("bob", ApiKeyReplacementMode.Unspecified);
            Assert.True(_vm.IsModelChanged);
            Run(_vm.CommitAsyncCommand, StoreTypes.Authentication);

            Assert.False(_vm.IsModelChanged);
            Assert.False(File.Exists(Path.Combine(_root, "conf", "tls.conf")));
            // apikeys.conf does not hold the key's text, yet a reload accepts the key for bob and
            // not for alice, so a key is tied to its user.
            Assert.DoesNotContain(key, File.ReadAllText(Path.Combine(_root, "conf", "apikeys.conf")));
            var reloaded = new ServerConfiguration(_root, true).Load(true);
            Assert.True(reloaded.AuthenticationSettings.CheckApiKeyAsync(key, "bob").Result);
            Assert.False(reloaded.AuthenticationSettings.CheckApiKeyAsync(key, "alice").Result);
            Assert.Equal(TlsSettingsViewModel.DefaultHttpPort, reloaded.TlsSettings.HttpPort);
        }

        [Fact]
        public void DeletingWithALimitDeletesOnlyWithinIt()
        {
            // The first key is made while bob has none. The second is answered with Addition, so
            // bob ends with two keys.
            Generate("bob", ApiKeyReplacementMode.Unspecified);
            Generate("bob", ApiKeyReplacementMode.Addition);
            var settings = _vm.AuthenticationSettings;

            // With two keys and a limit of 1, the call returns 2 and both keys remain, so nothing
            // is deleted here. Without a limit, both are deleted and 2 is returned. When bob has
            // no keys, the limited call returns 0.
            Assert.Equal(2, settings.DeleteApiKeysAsync("bob", 1).Result);
            Assert.Equal(2, settings.CheckApiKeysAsync("bob").Result);
            Assert.Equal(2, settings.DeleteApiKeysAsync("bob").Result);
            Assert.Equal(0, settings.CheckApiKeysAsync("bob").Result);
            Assert.Equal(0, settings.DeleteApiKeysAsync("bob", 1).Result);
        }

        [Theory]
        [InlineData(ApiKeyReplacementMode.Addition, 2, true)]
        [InlineData(ApiKeyReplacementMode.Replacement, 1, false)]
        [InlineData(ApiKeyReplacementMode.KeepExisting, 1, true)]
        [InlineData(ApiKeyReplacementMode.Unspecified, 1, true)]
        public void GeneratingForAUserWithKeysFollowsTheAnswer(ApiKeyReplacementMode answer, int keys, bool oldKeyValid)
        {
            // Addition keeps the old key and adds one. Replacement leaves one key and invalidates
            // the old one. KeepExisting and an unanswered prompt both keep only the old key and
            // return no new key.
            string old = Generate("bob", ApiKeyReplacementMode.Unspecified);
            string generated = Generate("bob", answer);

            Assert.Equal(keys, _vm.AuthenticationSettings.CheckApiKeysAsync("bob").Result);
            // A null user checks the key without binding it to a user name.
            Assert.Equal(oldKeyValid, _vm.AuthenticationSettings.CheckApiKeyAsync(old, null).Result);
            Assert.Equal(answer == ApiKeyReplacementMode.Addition || answer == ApiKeyReplacementMode.Replacement, generated != null);
        }

        [Fact]
        public void APortAnotherProgramListensOnIsConflictedAndResetAvoidsIt()
        {
            // Port 0 lets the OS pick a free port, and the listener keeps it bound, so that port
            // reads as taken. The reset must pick a port that clashes with neither the listener
            // nor the HTTP port. Stop in finally frees the port even when an assertion fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                _vm.TlsSettings.HttpsPort = port;
                Assert.True(_vm.TlsSettings.IsHttpsPortConflicted);
                _vm.TlsSettings.ResetHttpsPortCommand.Execute(null);
                Assert.NotEqual(port, _vm.TlsSettings.HttpsPort);
                Assert.False(_vm.TlsSettings.IsHttpsPortConflicted);
                Assert.False(_vm.TlsSettings.IsHttpPortConflicted);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AWizardPageWithBadInputRefusesToMoveOn()
        {
            // On the preset page, InsecureRemote leads next to the admin password page.
            var wizard = _vm.CreateSetupWizard(false);
            ((SelectPresetPageViewModel)wizard.SelectedPage).Preset = PresetType.InsecureRemote;
            Assert.True(wizard.MoveToNextPage(true));
            var password = (AdminPasswordPageViewModel)wizard.SelectedPage;
            password.AdminPassword = "a";
            password.ConfirmAdminPassword = "b";

            // Mismatched passwords keep the wizard on the same page, set ValidationError and
            // disable Finish.
            Assert.False(wizard.MoveToNextPage(true));
            Assert.Same(password, wizard.SelectedPage);
            Assert.NotEmpty(password.ValidationError);
            Assert.False(wizard.FinishAsyncCommand.CanExecute(null));

            password.ConfirmAdminPassword = "a";
            Assert.True(wizard.MoveToNextPage(true));
            var port = (ServerPortPageViewModel)wizard.SelectedPage;
            // 70000 is above the TCP port maximum of 65535, so the setter throws FormatException
            // and the earlier value stays, letting the next move succeed.
            Assert.Throws<FormatException>(() => port.Port = "70000");
            Assert.True(wizard.MoveToNextPage(true));
            var name = (ServerNamePageViewModel)wizard.SelectedPage;
            // The host error appears only after EndEditCurrentServerHost, and HasErrors then
            // blocks the move.
            name.CurrentServerHost = "not a host";
            name.EndEditCurrentServerHost();
            Assert.True(name.HasErrors);
            Assert.False(wizard.MoveToNextPage(true));
        }

        [Theory]
        [InlineData(CertificateReplacementMode.ExportToPfx)]
        [InlineData(CertificateReplacementMode.ExportToPem)]
        [InlineData(CertificateReplacementMode.NoReplacement)]
        [InlineData(CertificateReplacementMode.DeleteAndKeepPublicKey)]
        [InlineData(CertificateReplacementMode.None)]
        public void ReplacingACertificateDoesWhatTheAnswerSays(CertificateReplacementMode answer)
        {
            _vm.TlsSettings.Mode = TlsMode.HttpPortAndTLSAutoCertGeneration;
            Run(_vm.CommitAsyncCommand, StoreTypes.Tls);
            string certFile = Path.Combine(_root, "certs", "server.pfx");
            string thumbprint = X509CertificateLoader.LoadPkcs12FromFile(certFile, null).Thumbprint;
            string export = Path.Combine(_root, "old");
            // The handler answers with the mode, the export path and the password "pw". For None
            // it leaves the prompt unanswered.
            Action<TlsSettingsMessages.ShowCertificateRemovalPrompt> prompt = m =>
            {
                if (answer != CertificateReplacementMode.None) { m.Execute(answer, export, "pw"); }
            };
            Messenger.Default.Register(this, TlsSettingsMessages.Token, prompt);
            try
            {
                _vm.TlsSettings.Mode = TlsMode.SelfSigned;
                // Run is not used here because for None the commit is expected to fault.
                _vm.CommitAsyncCommand.ExecuteAsync(StoreTypes.Tls);
                _vm.CommitAsyncCommand.Execution.TaskCompletion.Wait();
            }
            finally
            {
                Messenger.Default.Unregister(this, TlsSettingsMessages.Token, prompt);
            }

            string selected = X509CertificateLoader.LoadPkcs12FromFile(certFile, null).Thumbprint;
            // Only the unanswered case faults and leaves server.pfx with the old certificate.
            // Every answered mode replaces it.
            Assert.Equal(answer == CertificateReplacementMode.None, _vm.CommitAsyncCommand.Execution.IsFaulted);
            Assert.Equal(answer == CertificateReplacementMode.None, selected == thumbprint);
            switch (answer)
            {
                case CertificateReplacementMode.ExportToPfx:
                    // The old certificate can be read back from the export path, either as PFX
                    // with the password or as PEM.
                    Assert.Equal(thumbprint, X509CertificateLoader.LoadPkcs12FromFile(export, "pw").Thumbprint);
                    break;
                case CertificateReplacementMode.ExportToPem:
                    Assert.Equal(thumbprint, X509Certificate2.CreateFromPemFile(export).Thumbprint);
                    break;
                case CertificateReplacementMode.NoReplacement:
                    // NoReplacement keeps the old certificate under its thumbprint as a .pfx file.
                    // DeleteAndKeepPublicKey keeps only a .pem file without a private key.
                    Assert.True(File.Exists(Path.Combine(_root, "certs", thumbprint + ".pfx")));
                    break;
                case CertificateReplacementMode.DeleteAndKeepPublicKey:
                    Assert.False(X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(_root, "certs", thumbprint + ".pem"))).HasPrivateKey);
                    break;
            }
        }

        [Fact]
        public void PrivilegeDefinitionsMergeIntoTheStore()
        {
            // app.xml holds the base definitions, app.htpriv the saved assignments, and
            // app/addon.xml an add-on's extra definitions.
            string dir = Path.Combine(_root, "privileges");
            Directory.CreateDirectory(Path.Combine(dir, "app"));
            File.WriteAllText(Path.Combine(dir, "app.xml"), "Read=Everyone\nWrite=Administrators\n");
            File.WriteAllText(Path.Combine(dir, "app.htpriv"), "Read=Operators\nRetired=Everyone\n");
            File.WriteAllText(Path.Combine(dir, "app", "addon.xml"), "Export=Operators\nRead=Nobody\n");
            // Only the htpriv file is opened with the first flag set to true, and it is the file
            // the commits below rewrite.
            ConfFile Conf(string name, bool save = false) => new ConfFile(Path.Combine(dir, name), save, false);

            // Load reports two errors, each with a resolution. The commit keeps the stored
            // Read=Operators over the definition's Read=Everyone and the add-on's Read=Nobody, and
            // drops Retired, which no definition declares. It also adds Write and Export from the
            // definitions, in that order.
            var withAddon = new HtPrivStore("app", Conf("app.htpriv", true), Conf("app.xml"), new[] { Conf("app/addon.xml") }, Conf("route.conf"));
            var errors = withAddon.Load().ToList();
            withAddon.CommitAsync().Wait();
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.NotEmpty(e.Resolution));
            Assert.Equal(new[] { "Read=Operators", "Write=Administrators", "Export=Operators" }, File.ReadAllLines(Path.Combine(dir, "app.htpriv")));

            // Without the add-on, one error remains and the commit drops Export.
            var withoutAddon = new HtPrivStore("app", Conf("app.htpriv", true), Conf("app.xml"), null, Conf("route.conf"));
            Assert.Single(withoutAddon.Load());
            withoutAddon.CommitAsync().Wait();
            Assert.Equal(new[] { "Read=Operators", "Write=Administrators" }, File.ReadAllLines(Path.Combine(dir, "app.htpriv")));

            // A definitions file with only a comment gives a single error with an empty
            // resolution, and HasPrivilegeDefinitions is false.
            File.WriteAllText(Path.Combine(dir, "app.xml"), "# nothing\n");
            var empty = new HtPrivStore("app", Conf("app.htpriv", true), Conf("app.xml"), null, Conf("route.conf"));
            Assert.Empty(empty.Load().Single().Resolution);
            Assert.False(empty.HasPrivilegeDefinitions);
        }
    }
}
