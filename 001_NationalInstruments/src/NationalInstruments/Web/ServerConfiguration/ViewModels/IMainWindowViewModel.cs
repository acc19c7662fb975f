using System.ComponentModel;
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels
{
    /// <summary>A server root's configuration, loaded from its files.</summary>
    public interface IMainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>Gets what is being done now; empty when idle.</summary>
        string BusyText { get; }

        /// <summary>Gets the command writing the stores given as its StoreTypes parameter.</summary>
        IAsyncCommand CommitAsyncCommand { get; }

        /// <summary>Gets why a commit can't run; empty when it can.</summary>
        string CommitIssueText { get; }

        bool IsServerConfigured { get; }

        /// <summary>Gets whether a setting changed since the last load or commit.</summary>
        bool IsModelChanged { get; }

        MainConfigurationSummary ConfigurationSummary { get; }

        ServerControlViewModel ServerControl { get; }

        AuthenticationSettingsViewModel AuthenticationSettings { get; }

        TlsSettingsViewModel TlsSettings { get; }

        RemoteSettingsViewModel RemoteSettings { get; }

        /// <summary>Writes every store, restarting a running server when asked.</summary>
        Task CommitAsync(bool restartServer);

        /// <summary>Returns whether the view model may stop now: not while it writes.</summary>
        bool RequestShutdown();

        /// <summary>Creates a setup wizard; its finish commits every store when asked.</summary>
        ISetupWizardViewModel CreateSetupWizard(bool commitOnFinish);
    }
}
