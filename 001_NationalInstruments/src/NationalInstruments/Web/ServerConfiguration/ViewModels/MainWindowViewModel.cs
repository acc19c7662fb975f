/*
 * Loads a root's four configuration files into the settings view models. One ConfFile for
 * server.conf is shared by ServerControl, RemoteSettings and this class's Configured flag. Each
 * SettingChanged event marks the model as changed until a commit finishes. A commit runs on a
 * background task: it writes the chosen stores in a fixed order, brings the service in line with
 * the Enabled setting, and may restart it. BusyText is non-empty while it runs, and
 * RequestShutdown checks exactly that.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Services;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels
{
    /// <summary>
    /// The configuration of a root: server.conf (service, access, setup state), tls.conf and the
    /// certificate, authentication.conf and apikeys.conf.
    /// </summary>
    internal sealed class MainWindowViewModel : ObservableObject, IMainWindowViewModel
    {
        private readonly ConfFile _serverConf;
        private string _busyText = string.Empty;
        private bool _isModelChanged;
        private bool _isServerConfigured;

        public MainWindowViewModel(ServerPaths paths)
        {
            _serverConf = new ConfFile(paths.ServerConfFile, false, false).Load();
            _isServerConfigured = _serverConf["Configured"] == "true";
            ServerControl = new ServerControlViewModel(_serverConf, new WebServerService(paths.Root));
            RemoteSettings = new RemoteSettingsViewModel(_serverConf);
            TlsSettings = new TlsSettingsViewModel(new ConfFile(paths.TlsConfFile, false, false).Load(), paths, RemoteSettings);
            AuthenticationSettings = new AuthenticationSettingsViewModel(
                new ConfFile(paths.AuthenticationConfFile, false, false).Load(),
                new ConfFile(paths.ApiKeysConfFile, false, false).Load());
            // A change in any of the four settings view models sets IsModelChanged, which only the
            // end of a finished commit clears.
            foreach (SettingsViewModelBase settings in new SettingsViewModelBase[] { ServerControl, RemoteSettings, TlsSettings, AuthenticationSettings })
            {
                settings.SettingChanged += (s, e) => IsModelChanged = true;
            }
            // A commit through this command always asks for a running server to be restarted. The
            // command can run only while TlsSettings reports no commit issue.
            CommitAsyncCommand = new AsyncRelayCommand(
                p => CommitAsync((StoreTypes)p, true),
                p => string.IsNullOrEmpty(CommitIssueText));
        }

        public string BusyText
        {
            get => _busyText;
            private set => Set(ref _busyText, value);
        }

        public IAsyncCommand CommitAsyncCommand { get; }

        public string CommitIssueText => TlsSettings.CommitIssue ?? string.Empty;

        public bool IsServerConfigured
        {
            get => _isServerConfigured;
            internal set
            {
                // Set returns true only when the value changes, so setting the same value twice
                // marks the model as changed once.
                if (Set(ref _isServerConfigured, value))
                {
                    IsModelChanged = true;
                }
            }
        }

        public bool IsModelChanged
        {
            get => _isModelChanged;
            private set => Set(ref _isModelChanged, value);
        }

        public MainConfigurationSummary ConfigurationSummary
        {
            get
            {
                bool https = TlsSettings.Mode != TlsMode.Disabled;
                string host = string.IsNullOrEmpty(RemoteSettings.PreferredHostName) ? "localhost" : RemoteSettings.PreferredHostName;
                return new MainConfigurationSummary((https ? "https" : "http") + "://" + host + ":"
                    + (https ? TlsSettings.HttpsPort : TlsSettings.HttpPort) + "/");
            }
        }

        public ServerControlViewModel ServerControl { get; }

        public AuthenticationSettingsViewModel AuthenticationSettings { get; }

        public TlsSettingsViewModel TlsSettings { get; }

        public RemoteSettingsViewModel RemoteSettings { get; }

        public Task CommitAsync(bool restartServer) => CommitAsync(StoreTypes.All, restartServer);

        /// <summary>
        /// Writes the chosen stores, the certificate work of the TLS store first; then applies
        /// the enabled state to the service and restarts a running server when asked.
        /// </summary>
        internal Task CommitAsync(StoreTypes stores, bool restartServer)
        {
            return Task.Run(() =>
            {
                BusyText = "Saving the configuration...";
                try
                {
                    // The TLS store is written before the authentication and server stores.
                    if ((stores & StoreTypes.Tls) != 0)
                    {
                        TlsSettings.Save();
                    }
                    if ((stores & StoreTypes.Authentication) != 0)
                    {
                        AuthenticationSettings.Save();
                    }
                    if ((stores & StoreTypes.Server) != 0)
                    {
                        // Both view models write into the shared server.conf, and the Configured
                        // flag is added, before a single Save writes the file. ApplyEnabledState
                        // runs after that, so the service follows the stored setting.
                        ServerControl.Save();
                        RemoteSettings.Save();
                        _serverConf["Configured"] = IsServerConfigured ? "true" : "false";
                        _serverConf.Save();
                        ServerControl.ApplyEnabledState();
                    }
                    // IsServerRunning is read after ApplyEnabledState, so a server that was just
                    // started there is also restarted when restartServer is set.
                    if (restartServer && ServerControl.IsServerRunning)
                    {
                        ServerControl.Restart();
                    }
                    // Reached only when every step succeeded. An exception leaves IsModelChanged
                    // set and passes to the caller through the task, while the finally block still
                    // clears BusyText.
                    IsModelChanged = false;
                }
                finally
                {
                    BusyText = string.Empty;
                }
            });
        }

        public bool RequestShutdown() => string.IsNullOrEmpty(BusyText);

        public ISetupWizardViewModel CreateSetupWizard(bool commitOnFinish) => new SetupWizardViewModel(this, commitOnFinish);
    }
}
