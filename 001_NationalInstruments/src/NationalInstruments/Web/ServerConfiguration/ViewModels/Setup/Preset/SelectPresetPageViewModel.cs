using System.Collections.Generic;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Setup.Preset
{
    /// <summary>The kinds of setup: who may connect, and over what.</summary>
    public enum PresetType
    {
        /// <summary>Local access over HTTP.</summary>
        SimpleLocal,
        /// <summary>Remote access over HTTP, with an admin user.</summary>
        InsecureRemote,
        /// <summary>Remote access over HTTPS.</summary>
        SecureRemote,
        /// <summary>Remote and public access over HTTPS.</summary>
        SecureLan
    }

    /// <summary>The first page: the preset, which decides the pages that follow.</summary>
    public sealed class SelectPresetPageViewModel : PageViewModelBase
    {
        public PresetType Preset { get; set; }

        internal bool IsSecure => Preset == PresetType.SecureRemote || Preset == PresetType.SecureLan;

        public override IEnumerable<SummaryEntry> FinishSummary => new[]
        {
            new SummaryEntry("Access: " + (Preset == PresetType.SimpleLocal ? "this computer only, over HTTP"
                : Preset == PresetType.InsecureRemote ? "remote computers, over HTTP"
                : Preset == PresetType.SecureRemote ? "remote computers, over HTTPS"
                : "remote computers and public networks, over HTTPS"))
        };

        internal override void Apply(MainWindowViewModel viewModel)
        {
            viewModel.RemoteSettings.AreRemoteConnectionsAllowed = Preset != PresetType.SimpleLocal;
            viewModel.RemoteSettings.ArePublicConnectionsAllowed = Preset == PresetType.SecureLan;
            if (!IsSecure)
            {
                viewModel.TlsSettings.Mode = Tls.TlsMode.Disabled;
            }
        }
    }
}
