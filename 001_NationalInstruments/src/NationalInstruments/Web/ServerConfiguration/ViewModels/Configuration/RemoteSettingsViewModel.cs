/*
 * Reads the access flags, the CORS mode and the host name from the shared server.conf and exposes
 * them as settings that report their changes. Save puts the values back into the same ConfFile but
 * does not write it to disk; MainWindowViewModel saves server.conf once this class and
 * ServerControlViewModel have stored their values.
 */
using System;
using NationalInstruments.Web.ServerConfiguration.Models;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration
{
    /// <summary>Who may connect (local, remote, public), CORS and the preferred host name.</summary>
    public sealed class RemoteSettingsViewModel : SettingsViewModelBase
    {
        private readonly ConfFile _conf;
        private bool _areRemoteConnectionsAllowed;
        private bool _arePublicConnectionsAllowed;
        private CorsMode _corsMode;
        private string _preferredHostName;

        internal RemoteSettingsViewModel(ConfFile serverConf)
        {
            _conf = serverConf;
            _areRemoteConnectionsAllowed = serverConf["Remote"] == "true";
            _arePublicConnectionsAllowed = serverConf["Public"] == "true";
            // The parse ignores case; a missing or unrecognized value leaves the field at
            // CorsMode's zero value.
            Enum.TryParse(serverConf["Cors"], true, out _corsMode);
            _preferredHostName = serverConf["HostName"] ?? string.Empty;
        }

        public bool AreRemoteConnectionsAllowed
        {
            get => _areRemoteConnectionsAllowed;
            set => SetSetting(ref _areRemoteConnectionsAllowed, value);
        }

        public bool ArePublicConnectionsAllowed
        {
            get => _arePublicConnectionsAllowed;
            set => SetSetting(ref _arePublicConnectionsAllowed, value);
        }

        public CorsMode CorsMode
        {
            get => _corsMode;
            set => SetSetting(ref _corsMode, value);
        }

        /// <summary>Gets or sets the host name for links and certificates; empty for the default.</summary>
        public string PreferredHostName
        {
            get => _preferredHostName;
            // Null is stored as empty, so the summary and Save never see null.
            set => SetSetting(ref _preferredHostName, value ?? string.Empty);
        }

        public object ConfigurationSummary => new
        {
            Access = AreRemoteConnectionsAllowed ? ArePublicConnectionsAllowed ? "public" : "remote" : "local",
            Cors = CorsMode.ToString(),
            HostName = PreferredHostName
        };

        internal void Save()
        {
            _conf["Remote"] = AreRemoteConnectionsAllowed ? "true" : "false";
            _conf["Public"] = ArePublicConnectionsAllowed ? "true" : "false";
            _conf["Cors"] = CorsMode.ToString();
            _conf["HostName"] = PreferredHostName;
        }
    }
}
