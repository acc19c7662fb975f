using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup.Preset;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Setup
{
    /// <summary>A page of the setup wizard.</summary>
    public interface IPageViewModel
    {
        /// <summary>Gets why the page's input can't be taken; null or empty when it can.</summary>
        string ValidationError { get; }
    }

    /// <summary>A page that contributes to what finishing the setup applies.</summary>
    public interface IPageProviderViewModel
    {
        IEnumerable<SummaryEntry> FinishSummary { get; }
    }

    /// <summary>One line of the setup summary.</summary>
    public sealed class SummaryEntry
    {
        public SummaryEntry(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>A page: what it shows in the summary, and what it applies at finish.</summary>
    public abstract class PageViewModelBase : ObservableObject, IPageViewModel, IPageProviderViewModel
    {
        public virtual string ValidationError => null;

        public virtual IEnumerable<SummaryEntry> FinishSummary => Enumerable.Empty<SummaryEntry>();

        internal virtual void Apply(MainWindowViewModel viewModel)
        {
        }
    }

    /// <summary>The setup wizard: its selected page, the move to the next one, and finish.</summary>
    public interface ISetupWizardViewModel
    {
        IPageViewModel SelectedPage { get; }

        /// <summary>Moves on; false, staying, when validating and the page has a validation error, or at the end.</summary>
        bool MoveToNextPage(bool validate);

        /// <summary>Gets the command applying every page to the settings, on the summary page.</summary>
        IAsyncCommand FinishAsyncCommand { get; }
    }

    /// <summary>
    /// The wizard over a configuration. The pages follow the preset: simple local takes
    /// providers, [Windows administrators], port and CORS; insecure remote takes the admin
    /// password, port and server name; the secure presets take providers, [Windows
    /// administrators], certificate, port and server name. The summary page comes last.
    /// </summary>
    internal sealed class SetupWizardViewModel : ObservableObject, ISetupWizardViewModel
    {
        private readonly MainWindowViewModel _viewModel;
        private readonly bool _commitOnFinish;
        private readonly SelectPresetPageViewModel _presetPage = new SelectPresetPageViewModel();
        private readonly SelectAuthenticationPageViewModel _authenticationPage;
        private readonly AdminPasswordPageViewModel _adminPasswordPage = new AdminPasswordPageViewModel();
        private readonly AdminUsersPageViewModel _adminUsersPage;
        private readonly TlsCertificatePageViewModel _certificatePage;
        private readonly ServerPortPageViewModel _portPage;
        private readonly ServerNamePageViewModel _namePage;
        private readonly CorsPageViewModel _corsPage;
        private readonly SummaryPageViewModel _summaryPage;
        private IPageViewModel _selectedPage;

        public SetupWizardViewModel(MainWindowViewModel viewModel, bool commitOnFinish)
        {
            _viewModel = viewModel;
            _commitOnFinish = commitOnFinish;
            _authenticationPage = new SelectAuthenticationPageViewModel(viewModel.AuthenticationSettings);
            _adminUsersPage = new AdminUsersPageViewModel(viewModel.AuthenticationSettings);
            _certificatePage = new TlsCertificatePageViewModel(viewModel.TlsSettings);
            _portPage = new ServerPortPageViewModel(viewModel.TlsSettings);
            _namePage = new ServerNamePageViewModel(viewModel.RemoteSettings);
            _corsPage = new CorsPageViewModel(viewModel.RemoteSettings);
            _summaryPage = new SummaryPageViewModel(() => Pages().Where(p => p != _summaryPage).ToList());
            _selectedPage = _presetPage;
            FinishAsyncCommand = new AsyncRelayCommand(p => FinishAsync(), p => SelectedPage == _summaryPage);
        }

        public IPageViewModel SelectedPage
        {
            get => _selectedPage;
            private set => Set(ref _selectedPage, value);
        }

        public IAsyncCommand FinishAsyncCommand { get; }

        public bool MoveToNextPage(bool validate)
        {
            var page = (PageViewModelBase)SelectedPage;
            if (validate && !string.IsNullOrEmpty(page.ValidationError))
            {
                return false;
            }
            if (page == _presetPage)
            {
                _portPage.IsHttps = _presetPage.IsSecure;
                if (_presetPage.IsSecure && _viewModel.TlsSettings.Mode == TlsMode.Disabled)
                {
                    _viewModel.TlsSettings.Mode = _viewModel.TlsSettings.HasCertSelected ? TlsMode.Omitted : TlsMode.SelfSigned;
                }
            }
            var pages = Pages().ToList();
            int index = pages.IndexOf(page);
            if (index + 1 >= pages.Count)
            {
                return false;
            }
            SelectedPage = pages[index + 1];
            return true;
        }

        private IEnumerable<PageViewModelBase> Pages()
        {
            yield return _presetPage;
            if (_presetPage.Preset == PresetType.InsecureRemote)
            {
                yield return _adminPasswordPage;
            }
            else
            {
                yield return _authenticationPage;
                if (_authenticationPage.IsWindowsProviderEnabled)
                {
                    yield return _adminUsersPage;
                }
                if (_presetPage.IsSecure)
                {
                    yield return _certificatePage;
                }
            }
            yield return _portPage;
            if (_presetPage.Preset == PresetType.SimpleLocal)
            {
                yield return _corsPage;
            }
            else
            {
                yield return _namePage;
            }
            yield return _summaryPage;
        }

        private async Task FinishAsync()
        {
            foreach (var page in Pages())
            {
                page.Apply(_viewModel);
            }
            _viewModel.IsServerConfigured = true;
            if (_commitOnFinish)
            {
                await _viewModel.CommitAsync(StoreTypes.All, true);
            }
        }
    }
}
