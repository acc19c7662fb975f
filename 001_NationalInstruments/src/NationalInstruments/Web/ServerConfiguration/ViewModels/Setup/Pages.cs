/*
 * Pages of the setup wizard. Each page copies its starting values from a settings view model when
 * it is built and keeps the user's edits on itself. It reports a ValidationError and the
 * FinishSummary lines, and its Apply writes the edits into the MainWindowViewModel's settings when
 * the wizard finishes. The certificate page is the exception: it edits the live TLS settings
 * directly and has no Apply. The summary page asks its delegate for the page list each time it is
 * read, so it always matches the current preset and provider choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Setup
{
    /// <summary>The admin password with its confirmation; neither may be blank, and they must match.</summary>
    public class AdminPasswordPageViewModel : PageViewModelBase
    {
        public string AdminPassword { get; set; }

        public string ConfirmAdminPassword { get; set; }

        /// <summary>
        /// The blank check runs first, so an empty password reports "blank" even when the
        /// confirmation differs; a set password and a null confirmation give "don't match"; null
        /// means the page may move on.
        /// </summary>
        public override string ValidationError =>
            string.IsNullOrEmpty(AdminPassword) ? "The admin password can't be blank."
            : AdminPassword != ConfirmAdminPassword ? "The admin passwords don't match."
            : null;

        /// <summary>
        /// Only states that a password is set; the password text itself never appears in the
        /// summary.
        /// </summary>
        public override IEnumerable<SummaryEntry> FinishSummary => new[] { new SummaryEntry("Server user admin: password set") };

        internal override void Apply(MainWindowViewModel viewModel)
        {
            // The admin password belongs to the server's own users, so applying it also turns the
            // file provider on.
            viewModel.AuthenticationSettings.IsFileProviderEnabled = true;
            viewModel.AuthenticationSettings.SetAdminPassword(AdminPassword);
        }
    }

    /// <summary>The authentication providers; the server's own users need the admin password.</summary>
    public sealed class SelectAuthenticationPageViewModel : AdminPasswordPageViewModel
    {
        /// <summary>
        /// Only the provider flags are copied; the inherited password fields start null, so
        /// validation fails until a password is typed while server users are enabled.
        /// </summary>
        internal SelectAuthenticationPageViewModel(AuthenticationSettingsViewModel settings)
        {
            IsFileProviderEnabled = settings.IsFileProviderEnabled;
            IsWindowsProviderEnabled = settings.IsWindowsProviderEnabled;
        }

        public bool IsFileProviderEnabled { get; set; }

        public bool IsWindowsProviderEnabled { get; set; }

        /// <summary>
        /// With server users off, no password is needed and the base checks are skipped.
        /// </summary>
        public override string ValidationError => IsFileProviderEnabled ? base.ValidationError : null;

        /// <summary>
        /// One line names the providers, for example both flags give "server users and Windows
        /// users" and neither gives "none"; the password line is added only when server users are
        /// on.
        /// </summary>
        public override IEnumerable<SummaryEntry> FinishSummary => new[]
        {
            new SummaryEntry("Authentication: " + (IsFileProviderEnabled && IsWindowsProviderEnabled ? "server users and Windows users"
                : IsFileProviderEnabled ? "server users" : IsWindowsProviderEnabled ? "Windows users" : "none"))
        }.Concat(IsFileProviderEnabled ? base.FinishSummary : Enumerable.Empty<SummaryEntry>());

        internal override void Apply(MainWindowViewModel viewModel)
        {
            // The Windows flag is written before the file flag; base.Apply then sets the file flag
            // to true again, which is the value it already has, and stores the password.
            viewModel.AuthenticationSettings.IsWindowsProviderEnabled = IsWindowsProviderEnabled;
            viewModel.AuthenticationSettings.IsFileProviderEnabled = IsFileProviderEnabled;
            // With server users off, the stored admin password is left as it was.
            if (IsFileProviderEnabled)
            {
                base.Apply(viewModel);
            }
        }
    }

    /// <summary>The Windows accounts given the admins role.</summary>
    public sealed class AdminUsersPageViewModel : PageViewModelBase
    {
        internal AdminUsersPageViewModel(AuthenticationSettingsViewModel settings)
        {
            EnableAdministratorsGroup = settings.IsWindowsAdminGroupEnabled;
            // The list is copied, so adding or removing users here changes nothing until Apply.
            AdminUsers = new ObservableCollection<string>(settings.WindowsAdminUsers);
        }

        public bool EnableAdministratorsGroup { get; set; }

        public ObservableCollection<string> AdminUsers { get; }

        /// <summary>
        /// For example, the group enabled with users "a" and "b" gives "Administrators group, a,
        /// b"; nothing chosen gives "none" through DefaultIfEmpty.
        /// </summary>
        public override IEnumerable<SummaryEntry> FinishSummary => new[]
        {
            new SummaryEntry("Windows administrators: " + string.Join(", ",
                (EnableAdministratorsGroup ? new[] { "Administrators group" } : new string[0]).Concat(AdminUsers).DefaultIfEmpty("none")))
        };

        internal override void Apply(MainWindowViewModel viewModel)
        {
            viewModel.AuthenticationSettings.IsWindowsAdminGroupEnabled = EnableAdministratorsGroup;
            // The stored list is replaced, not merged; Distinct drops users entered twice,
            // compared case-sensitively.
            viewModel.AuthenticationSettings.WindowsAdminUsers.Clear();
            viewModel.AuthenticationSettings.WindowsAdminUsers.AddRange(AdminUsers.Distinct());
        }
    }

    /// <summary>
    /// The certificate: keep the selected one, generate one, or install one from a file. The
    /// page edits the TLS settings themselves.
    /// </summary>
    public sealed class TlsCertificatePageViewModel : PageViewModelBase
    {
        /// <summary>
        /// A snapshot of the names at construction, restored when name customization is switched
        /// off.
        /// </summary>
        private readonly string[] _defaultNames;

        internal TlsCertificatePageViewModel(TlsSettingsViewModel settings)
        {
            // This is the live settings object, so mode, names and paths set through the page take
            // effect at once.
            PageData = settings;
            _defaultNames = settings.SelfSignedNames.Values().ToArray();
            ToggleNameCustomizationCommand = new RelayCommand(ToggleNameCustomization);
        }

        public ITlsSettingsViewModel PageData { get; }

        /// <summary>Gets whether the names of a generated certificate are being edited; else they are the defaults.</summary>
        public bool IsCustomizingNames { get; private set; }

        public ICommand ToggleNameCustomizationCommand { get; }

        public override string ValidationError
        {
            get
            {
                // In SelfSigned mode at least one name is needed; the checks run in order and the
                // first failure is returned.
                if (PageData.Mode == TlsMode.SelfSigned && PageData.SelfSignedNames.ValueCount == 0)
                {
                    return "A generated certificate needs at least one name.";
                }
                if (PageData.Mode == TlsMode.Existing)
                {
                    // File.Exists returns false for a null path, so an unset certificate path is
                    // also reported here.
                    if (!System.IO.File.Exists(PageData.InstallingCertPath))
                    {
                        return "The certificate file " + PageData.InstallingCertPath + " does not exist.";
                    }
                    // A .pfx or .p12 file carries its own key, so a separate key file is only
                    // checked for PEM certificates.
                    if (!PageData.IsInstallingKeyInCert && !System.IO.File.Exists(PageData.InstallingKeyPath))
                    {
                        return "The key file " + PageData.InstallingKeyPath + " does not exist.";
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Any mode other than SelfSigned or Existing is summarized as keeping the current
        /// certificate by its name.
        /// </summary>
        public override IEnumerable<SummaryEntry> FinishSummary => new[]
        {
            new SummaryEntry("Certificate: " + (PageData.Mode == TlsMode.SelfSigned
                ? "generate a self-signed certificate for " + string.Join(", ", PageData.SelfSignedNames.Values())
                    + (PageData.ShouldTrustSelfSigned ? ", trusted on this computer" : string.Empty)
                : PageData.Mode == TlsMode.Existing ? "install " + PageData.InstallingCertPath
                : "keep " + PageData.CertName))
        };

        private void ToggleNameCustomization()
        {
            IsCustomizingNames = !IsCustomizingNames;
            // Switching customization on keeps the current names as a starting point; switching it
            // off throws away the edits and restores the snapshot.
            if (!IsCustomizingNames)
            {
                PageData.SelfSignedNames.Clear();
                foreach (string name in _defaultNames)
                {
                    PageData.SelfSignedNames.Add(name);
                }
            }
        }
    }

    /// <summary>The port of the preset's scheme; text that is not a port throws FormatException.</summary>
    public sealed class ServerPortPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The port is held here and written to the settings only by Apply.
        /// </summary>
        private readonly TlsSettingsViewModel _settings;
        private bool _isHttps;
        private int _port;

        internal ServerPortPageViewModel(TlsSettingsViewModel settings)
        {
            _settings = settings;
            // The page starts on the HTTP port; setting IsHttps reloads the port for the chosen
            // scheme.
            _port = settings.HttpPort;
            // The search starts at the scheme's default and skips the other scheme's stored port
            // and ports in use; for example, HTTPS with HttpPort 9091 and 9092 free gives 9092.
            ResetPortCommand = new RelayCommand(() => _port = TlsSettingsViewModel.FindFreePort(
                IsHttps ? TlsSettingsViewModel.DefaultHttpsPort : TlsSettingsViewModel.DefaultHttpPort,
                IsHttps ? _settings.HttpPort : _settings.HttpsPort));
        }

        internal bool IsHttps
        {
            get => _isHttps;
            set
            {
                _isHttps = value;
                // Changing the scheme discards any port typed before, taking the stored port for
                // the new scheme.
                _port = value ? _settings.HttpsPort : _settings.HttpPort;
            }
        }

        public string Scheme => IsHttps ? "HTTPS" : "HTTP";

        public string Port
        {
            get => _port.ToString();
            set
            {
                // Text that does not parse (empty or non-numeric) and numbers outside 1 to
                // IPEndPoint.MaxPort both throw; _port keeps its old value.
                if (!int.TryParse(value, out int port) || port < 1 || port > IPEndPoint.MaxPort)
                {
                    throw new FormatException("'" + value + "' is not a port from 1 to 65535.");
                }
                _port = port;
            }
        }

        /// <summary>Gets the command choosing the first free port from the scheme's default.</summary>
        public ICommand ResetPortCommand { get; }

        /// <summary>
        /// Probes the port anew on each read by trying to listen on it.
        /// </summary>
        public bool IsPortConflicted => TlsSettingsViewModel.IsPortInUse(_port);

        public override IEnumerable<SummaryEntry> FinishSummary => new[] { new SummaryEntry("Port: " + Scheme + " " + Port) };

        internal override void Apply(MainWindowViewModel viewModel)
        {
            // Only the chosen scheme's port is written; the other scheme's port is left as it is.
            if (IsHttps)
            {
                viewModel.TlsSettings.HttpsPort = _port;
            }
            else
            {
                viewModel.TlsSettings.HttpPort = _port;
            }
        }
    }

    /// <summary>
    /// The preferred host name, this computer's name by default; a name that is neither a DNS
    /// name nor an IP address is an error, reported through INotifyDataErrorInfo.
    /// </summary>
    public sealed class ServerNamePageViewModel : PageViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// The computer's name is read once, when the page is built.
        /// </summary>
        private readonly string _defaultHost = Dns.GetHostName();
        private readonly List<string> _errors = new List<string>();

        internal ServerNamePageViewModel(RemoteSettingsViewModel settings)
        {
            // An empty stored name stands for the default, so the page shows the computer's name.
            CurrentServerHost = string.IsNullOrEmpty(settings.PreferredHostName) ? _defaultHost : settings.PreferredHostName;
            // The command restores the default and re-validates; it can run only while the name
            // differs from the default.
            UseDefaultCustomServerHostCommand = new RelayCommand(
                () => { CurrentServerHost = _defaultHost; EndEditCurrentServerHost(); },
                () => CurrentServerHost != _defaultHost);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public string CurrentServerHost { get; set; }

        public ICommand UseDefaultCustomServerHostCommand { get; }

        /// <summary>
        /// _errors is filled only by EndEditCurrentServerHost, so setting CurrentServerHost alone
        /// does not validate it.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        public override string ValidationError => _errors.FirstOrDefault();

        public override IEnumerable<SummaryEntry> FinishSummary => new[] { new SummaryEntry("Server name: " + CurrentServerHost) };

        /// <summary>Takes the edited name: blank means the default; then checks it.</summary>
        public void EndEditCurrentServerHost()
        {
            // Null or whitespace-only input falls back to the default before the check.
            if (string.IsNullOrWhiteSpace(CurrentServerHost))
            {
                CurrentServerHost = _defaultHost;
            }
            _errors.Clear();
            if (Uri.CheckHostName(CurrentServerHost.Trim()) == UriHostNameType.Unknown)
            {
                _errors.Add("'" + CurrentServerHost + "' is not a valid host name or IP address.");
            }
            // Raised even when there is no error, so a display of an earlier error is cleared.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(CurrentServerHost)));
        }

        /// <summary>
        /// A null or empty property name asks for the page's errors as a whole; a copy of the list
        /// is returned.
        /// </summary>
        public IEnumerable GetErrors(string propertyName) =>
            propertyName == nameof(CurrentServerHost) || string.IsNullOrEmpty(propertyName) ? _errors.ToList() : new List<string>();

        internal override void Apply(MainWindowViewModel viewModel)
        {
            // The default host is stored as an empty string so that it keeps following the
            // computer's name; the comparison uses the untrimmed text.
            viewModel.RemoteSettings.PreferredHostName = CurrentServerHost == _defaultHost ? string.Empty : CurrentServerHost.Trim();
        }
    }

    /// <summary>Whether pages served from this computer may call the server across origins.</summary>
    public sealed class CorsPageViewModel : PageViewModelBase
    {
        internal CorsPageViewModel(RemoteSettingsViewModel settings)
        {
            // Only Local reads as enabled; Enabled and Global show as off, and Apply then writes
            // Disabled.
            IsLocalCorsEnabled = settings.CorsMode == CorsMode.Local;
        }

        public bool IsLocalCorsEnabled { get; set; }

        public override IEnumerable<SummaryEntry> FinishSummary => new[]
        {
            new SummaryEntry("Cross-origin requests from local pages: " + (IsLocalCorsEnabled ? "allowed" : "not allowed"))
        };

        internal override void Apply(MainWindowViewModel viewModel)
        {
            viewModel.RemoteSettings.CorsMode = IsLocalCorsEnabled ? CorsMode.Local : CorsMode.Disabled;
        }
    }

    /// <summary>The last page: what finishing applies, page by page.</summary>
    public sealed class SummaryPageViewModel : PageViewModelBase
    {
        private readonly Func<IReadOnlyList<PageViewModelBase>> _pages;

        internal SummaryPageViewModel(Func<IReadOnlyList<PageViewModelBase>> pages)
        {
            // The delegate is called on every read of Providers, so the list follows later changes
            // to the preset and providers.
            _pages = pages;
        }

        public IEnumerable<IPageProviderViewModel> Providers => _pages();
    }
}
