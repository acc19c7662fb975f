/*
 * Tracks two separate states: the Enabled setting in server.conf, and the running state read from
 * the WebServerService. It combines them into ServerStatus. Each service action ends with Refresh,
 * so IsServerRunning matches the service after a start, stop or restart. During a commit,
 * MainWindowViewModel calls Save and then ApplyEnabledState to bring the service in line with the
 * stored setting.
 */
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Services;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration
{
    /// <summary>
    /// Whether the server is enabled (a setting) and running (the service's state), and the
    /// command that starts, stops or restarts it; start and restart need it enabled.
    /// </summary>
    public sealed class ServerControlViewModel : SettingsViewModelBase
    {
        private readonly ConfFile _conf;
        private readonly WebServerService _service;
        private bool _isServerEnabled;
        private bool _isServerRunning;

        internal ServerControlViewModel(ConfFile serverConf, WebServerService service)
        {
            _conf = serverConf;
            _service = service;
            // Unlike the other flags, any value except "false", including a missing key, means
            // enabled.
            _isServerEnabled = serverConf["Enabled"] != "false";
            // Stop can always run; Start and Restart need the server enabled. The parameter must
            // be a ServiceControlModes value.
            ControlServerAsyncCommand = new AsyncRelayCommand(
                p => Task.Run(() => Control((ServiceControlModes)p)),
                p => (ServiceControlModes)p == ServiceControlModes.Stop || IsServerEnabled);
            Refresh();
        }

        public bool IsServerEnabled
        {
            get => _isServerEnabled;
            set
            {
                if (SetSetting(ref _isServerEnabled, value))
                {
                    RaisePropertyChanged(nameof(ServerStatus));
                }
            }
        }

        public bool IsServerRunning
        {
            get => _isServerRunning;
            private set
            {
                // Set returns true only on a real change, so ServerStatus is raised again only
                // then; IsServerEnabled does the same through SetSetting.
                if (Set(ref _isServerRunning, value))
                {
                    RaisePropertyChanged(nameof(ServerStatus));
                }
            }
        }

        /// <summary>
        /// A running server shows "Running" even when disabled; otherwise the setting chooses
        /// between "Stopped" and "Disabled".
        /// </summary>
        public string ServerStatus => IsServerRunning ? "Running" : IsServerEnabled ? "Stopped" : "Disabled";

        /// <summary>Gets the command taking a <see cref="ServiceControlModes"/>.</summary>
        public IAsyncCommand ControlServerAsyncCommand { get; }

        public object ConfigurationSummary => new { Enabled = IsServerEnabled, Running = IsServerRunning, Status = ServerStatus };

        /// <summary>Reads the service's state again.</summary>
        internal void Refresh() => IsServerRunning = _service.IsRunning;

        internal void Save() => _conf["Enabled"] = IsServerEnabled ? "true" : "false";

        /// <summary>Starts an enabled server that is stopped, and stops a disabled one that runs.</summary>
        internal void ApplyEnabledState()
        {
            Refresh();
            // For example, enabled but stopped starts the service, and disabled but running stops
            // it; when the two agree, nothing happens.
            if (IsServerEnabled != IsServerRunning)
            {
                Control(IsServerEnabled ? ServiceControlModes.Start : ServiceControlModes.Stop);
            }
        }

        internal void Restart() => Control(ServiceControlModes.Restart);

        private void Control(ServiceControlModes mode)
        {
            switch (mode)
            {
                case ServiceControlModes.Start: _service.Start(); break;
                case ServiceControlModes.Stop: _service.Stop(); break;
                // Any mode other than Start or Stop restarts the service.
                default: _service.Restart(); break;
            }
            Refresh();
        }
    }
}
