/*
 * Holds the server's HTTP and TLS settings, read from the conf keys when built and written back by
 * Save, with each setter raising SettingChanged through SetSetting. CommitIssue is the check to
 * run before Save. In SelfSigned or Existing mode, Save generates or loads the new certificate,
 * lets the user decide what happens to the old one, writes the new PFX, and switches Mode to
 * HttpPortAndTLSEnabled before writing the conf. Prompts go out through the MvvmLight Messenger
 * with callbacks, and the answers are read as soon as Send returns, so a handler must call its
 * callback before returning. Port helpers probe for free ports by trying to listen on them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NationalInstruments.Web.ServerConfiguration.AsyncCommand;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Services;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls.Selector;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Tls
{
    /// <summary>
    /// HTTP or HTTPS, the ports, HSTS and redirection (tls.conf), and the server's certificate
    /// (certs/server.pfx). A commit in the generating or installing mode first makes or loads the
    /// new certificate and asks what to do with the one it replaces.
    /// </summary>
    public sealed class TlsSettingsViewModel : SettingsViewModelBase, ITlsSettingsViewModel
    {
        /// <summary>
        /// Used when the conf has no value or one that does not parse, and as the starting points
        /// for port resets.
        /// </summary>
        public const int DefaultHttpPort = 9090;
        public const int DefaultHttpsPort = 9091;

        private readonly ConfFile _conf;
        private readonly ServerPaths _paths;
        private readonly RemoteSettingsViewModel _remote;
        private readonly TrustedRootStore _trustedRoots;
        private TlsMode _mode;
        private int _httpPort;
        private int _httpsPort;
        private bool _isStrictTransportSecurityEnabled;
        private bool _isAutomaticHttpsRedirectEnabled;

        internal TlsSettingsViewModel(ConfFile conf, ServerPaths paths, RemoteSettingsViewModel remote)
        {
            _conf = conf;
            _paths = paths;
            _remote = remote;
            _trustedRoots = new TrustedRootStore(paths.Root);
            // Only the exact text "true" enables TLS, so a freshly loaded mode is always
            // HttpPortAndTLSEnabled or Disabled.
            _mode = conf["Tls"] == "true" ? TlsMode.HttpPortAndTLSEnabled : TlsMode.Disabled;
            // A missing or non-numeric value such as "abc" gives 9090; the range is not checked
            // here but in CommitIssue.
            _httpPort = int.TryParse(conf["HttpPort"], out int http) ? http : DefaultHttpPort;
            _httpsPort = int.TryParse(conf["HttpsPort"], out int https) ? https : DefaultHttpsPort;
            _isStrictTransportSecurityEnabled = conf["StrictTransportSecurity"] == "true";
            _isAutomaticHttpsRedirectEnabled = conf["HttpsRedirect"] == "true";
            // Default names for a generated certificate: localhost and this computer's name.
            SelfSignedNames = new GrowableCollection { "localhost", Dns.GetHostName() };
            // For example, with HttpsPort 9090 the HTTP reset skips 9090 and takes 9091 if nothing
            // listens on it.
            ResetHttpPortCommand = new RelayCommand(() => HttpPort = FindFreePort(DefaultHttpPort, HttpsPort));
            ResetHttpsPortCommand = new RelayCommand(() => HttpsPort = FindFreePort(DefaultHttpsPort, HttpPort));
            // The export runs on a thread-pool thread; its can-execute check loads the PFX each
            // time it is evaluated.
            CertificateOperationAsyncCommand = new AsyncRelayCommand(p => Task.Run(ExportRoot), p => FindRoot() != null);
        }

        /// <summary>
        /// SetSetting raises PropertyChanged and SettingChanged only when the value actually
        /// changes.
        /// </summary>
        public TlsMode Mode { get => _mode; set => SetSetting(ref _mode, value); }

        public int HttpPort { get => _httpPort; set => SetSetting(ref _httpPort, value); }

        public int HttpsPort { get => _httpsPort; set => SetSetting(ref _httpsPort, value); }

        public ICommand ResetHttpPortCommand { get; }

        public ICommand ResetHttpsPortCommand { get; }

        /// <summary>Gets whether another program listens on the HTTP port.</summary>
        public bool IsHttpPortConflicted => IsPortInUse(HttpPort);

        public bool IsHttpsPortConflicted => IsPortInUse(HttpsPort);

        public bool IsStrictTransportSecurityEnabled { get => _isStrictTransportSecurityEnabled; set => SetSetting(ref _isStrictTransportSecurityEnabled, value); }

        public bool IsAutomaticHttpsRedirectEnabled { get => _isAutomaticHttpsRedirectEnabled; set => SetSetting(ref _isAutomaticHttpsRedirectEnabled, value); }

        /// <summary>
        /// Checked against the file system on every read.
        /// </summary>
        public bool HasCertSelected => File.Exists(_paths.CertificateFile);

        /// <summary>Gets the selected certificate's name; null when there is none.</summary>
        public string CertName => HasCertSelected ? Leaf(LoadSelected()).GetNameInfo(X509NameType.SimpleName, false) : null;

        /// <summary>Gets the command taking a <see cref="CertificateOperation"/>.</summary>
        public IAsyncCommand CertificateOperationAsyncCommand { get; }

        public bool CanIncludePreferredHost => !string.IsNullOrEmpty(_remote.PreferredHostName);

        /// <summary>Gets or sets whether a generated certificate also names the preferred host.</summary>
        public bool ShouldIncludePreferredHost { get; set; }

        /// <summary>
        /// The RSA key size in bits for a generated certificate.
        /// </summary>
        public int SelfSignedKeyLength { get; set; } = 2048;

        public GrowableCollection SelfSignedNames { get; }

        /// <summary>Gets or sets whether a generated certificate is trusted on this machine.</summary>
        public bool ShouldTrustSelfSigned { get; set; }

        public string InstallingCertPath { get; set; }

        /// <summary>Gets whether the file to install holds its key (PFX); else a PEM key file is needed.</summary>
        public bool IsInstallingKeyInCert => InstallingCertPath != null
            && (InstallingCertPath.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase) || InstallingCertPath.EndsWith(".p12", StringComparison.OrdinalIgnoreCase));

        public string InstallingKeyPath { get; set; }

        /// <summary>
        /// Any mode other than Disabled counts as secure and shows the HTTPS port; "none" is shown
        /// when no certificate file exists.
        /// </summary>
        public object ConfigurationSummary => new
        {
            Secure = Mode != TlsMode.Disabled,
            Port = Mode != TlsMode.Disabled ? HttpsPort : HttpPort,
            Certificate = CertName ?? "none",
            StrictTransportSecurity = IsStrictTransportSecurityEnabled,
            HttpsRedirect = IsAutomaticHttpsRedirectEnabled
        };

        /// <summary>Gets why the settings can't be stored; null when they can.</summary>
        internal string CommitIssue
        {
            get
            {
                // Each out-of-range port is a candidate; the first is reported, for example
                // HttpPort 0 gives "Port 0 is not a valid port."
                foreach (int port in new[] { HttpPort, HttpsPort }.Where(p => p < 1 || p > IPEndPoint.MaxPort))
                {
                    return "Port " + port + " is not a valid port.";
                }
                // SelfSigned mode needs no file because Save generates one; only the plain enabled
                // mode needs the PFX to exist already.
                if (Mode == TlsMode.HttpPortAndTLSEnabled && !HasCertSelected)
                {
                    return "HTTPS needs a certificate: generate or install one.";
                }
                if (Mode == TlsMode.Existing && string.IsNullOrEmpty(InstallingCertPath))
                {
                    return "Choose the certificate file to install.";
                }
                return null;
            }
        }

        internal void Save()
        {
            // The new certificate is made or loaded before anything is written; a cancelled prompt
            // throws out of Save and leaves the conf unchanged.
            if (Mode == TlsMode.SelfSigned || Mode == TlsMode.Existing)
            {
                var certificates = Mode == TlsMode.SelfSigned ? GenerateSelfSigned() : LoadInstalling();
                Replace(certificates);
                if (Mode == TlsMode.SelfSigned && ShouldTrustSelfSigned)
                {
                    // A generated collection holds only the self-signed certificate, which is its
                    // own root.
                    _trustedRoots.Add(certificates[0]);
                }
                // Setting the mode raises SettingChanged, and a later Save writes the conf without
                // making a certificate again.
                Mode = TlsMode.HttpPortAndTLSEnabled;
            }
            // Every mode other than Disabled, Omitted included, is stored as "true".
            _conf["Tls"] = Mode != TlsMode.Disabled ? "true" : "false";
            _conf["HttpPort"] = HttpPort.ToString();
            _conf["HttpsPort"] = HttpsPort.ToString();
            _conf["StrictTransportSecurity"] = IsStrictTransportSecurityEnabled ? "true" : "false";
            _conf["HttpsRedirect"] = IsAutomaticHttpsRedirectEnabled ? "true" : "false";
            _conf.Save();
        }

        private X509Certificate2Collection GenerateSelfSigned()
        {
            var names = SelfSignedNames.Values().ToList();
            // The preferred host is appended only when asked for, when one is set, and when not
            // already listed; the comparison is case-sensitive.
            if (ShouldIncludePreferredHost && CanIncludePreferredHost && !names.Contains(_remote.PreferredHostName))
            {
                names.Add(_remote.PreferredHostName);
            }
            if (names.Count == 0)
            {
                throw new InvalidOperationException("A generated certificate needs at least one name.");
            }

            using (RSA rsa = RSA.Create(SelfSignedKeyLength))
            {
                var subject = new X500DistinguishedNameBuilder();
                subject.AddCommonName(names[0]);
                var request = new CertificateRequest(subject.Build(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var alternativeNames = new SubjectAlternativeNameBuilder();
                foreach (string name in names)
                {
                    if (IPAddress.TryParse(name, out IPAddress address)) { alternativeNames.AddIpAddress(address); }
                    else { alternativeNames.AddDnsName(name); }
                }
                request.CertificateExtensions.Add(alternativeNames.Build());
                // The enhanced key usage marks the certificate for TLS server authentication and
                // is not critical.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                // Valid from one day back, which tolerates clocks slightly behind, to two years
                // ahead.
                return new X509Certificate2Collection(request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2)));
            }
        }

        /// <summary>
        /// Loads the certificate to install, asking the password while the file can't be read
        /// without it; the failures so far go with the prompt.
        /// </summary>
        private X509Certificate2Collection LoadInstalling()
        {
            var info = new CertificateFileInfo(InstallingCertPath);
            // The first attempt uses no password; the catch block fills one in from the prompt
            // before the next pass.
            string password = null;
            while (true)
            {
                try
                {
                    if (IsInstallingKeyInCert)
                    {
                        return X509CertificateLoader.LoadPkcs12CollectionFromFile(InstallingCertPath, password, X509KeyStorageFlags.Exportable);
                    }
                    // Only the PEM marker text decides whether the key is encrypted; without a
                    // password the throw leads straight to the prompt.
                    bool encrypted = File.ReadAllText(InstallingKeyPath).Contains("ENCRYPTED PRIVATE KEY");
                    if (encrypted && password == null)
                    {
                        throw new CryptographicException("The key file is encrypted.");
                    }
                    var leaf = encrypted
                        ? X509Certificate2.CreateFromEncryptedPemFile(InstallingCertPath, password, InstallingKeyPath)
                        : X509Certificate2.CreateFromPemFile(InstallingCertPath, InstallingKeyPath);
                    // The leaf with its key comes first, followed by any other certificates in the
                    // file, skipping the leaf's own copy by thumbprint.
                    var all = new X509Certificate2Collection();
                    all.ImportFromPemFile(InstallingCertPath);
                    var result = new X509Certificate2Collection(leaf);
                    result.AddRange(all.Where(c => c.Thumbprint != leaf.Thumbprint).ToArray());
                    return result;
                }
                catch (CryptographicException ex)
                {
                    // The failure with no password is not recorded; later failures are, so a
                    // repeated prompt can show why the last password failed.
                    if (password != null)
                    {
                        info.Errors.Add(ex.Message);
                    }
                    SecureString answer = null;
                    // The second argument tells the prompt whether this is a retry after a wrong
                    // password.
                    Messenger.Default.Send(new TlsSettingsMessages.ShowCertificatePasswordPrompt(info, password != null, s => answer = s), TlsSettingsMessages.Token);
                    // No answer from the prompt cancels the whole commit.
                    if (answer == null)
                    {
                        throw new OperationCanceledException("No password was given for " + InstallingCertPath + ".");
                    }
                    // NetworkCredential turns the SecureString into the plain password the loaders
                    // need.
                    password = new NetworkCredential(string.Empty, answer).Password;
                }
            }
        }

        /// <summary>Makes the new certificate the selected one, doing with the old one what the user answers.</summary>
        private void Replace(X509Certificate2Collection certificates)
        {
            // The folder of the PFX, used for copies of the old certificate and created if
            // missing.
            string folder = Path.GetDirectoryName(_paths.CertificateFile);
            if (HasCertSelected)
            {
                var old = LoadSelected();
                var oldLeaf = Leaf(old);
                // If no handler answers, the mode stays None and the default case cancels without
                // touching any file.
                var mode = CertificateReplacementMode.None;
                string path = null, password = null;
                Messenger.Default.Send(
                    new TlsSettingsMessages.ShowCertificateRemovalPrompt(false, (m, p, w) => { mode = m; path = p; password = w; }),
                    TlsSettingsMessages.Token);
                switch (mode)
                {
                    case CertificateReplacementMode.ExportToPfx:
                        // The whole old collection is exported with the password from the prompt.
                        File.WriteAllBytes(path, old.Export(X509ContentType.Pkcs12, password));
                        break;
                    case CertificateReplacementMode.ExportToPem:
                        // Writes the old leaf's certificate followed by its RSA private key in
                        // PKCS#8 PEM.
                        File.WriteAllText(path, oldLeaf.ExportCertificatePem() + "\n" + oldLeaf.GetRSAPrivateKey().ExportPkcs8PrivateKeyPem() + "\n");
                        break;
                    case CertificateReplacementMode.NoReplacement:
                        // A copy of the old PFX is kept beside it, named by the leaf's thumbprint;
                        // the new certificate still overwrites the selected file below.
                        File.Copy(_paths.CertificateFile, Path.Combine(folder, oldLeaf.Thumbprint + ".pfx"), true);
                        break;
                    case CertificateReplacementMode.DeleteAndKeepPublicKey:
                        // Only the old public certificate is kept, named by thumbprint; the key is
                        // lost when the file is overwritten.
                        File.WriteAllText(Path.Combine(folder, oldLeaf.Thumbprint + ".pem"), oldLeaf.ExportCertificatePem() + "\n");
                        break;
                    default:
                        throw new OperationCanceledException("The installed certificate was not replaced.");
                }
            }
            Directory.CreateDirectory(folder);
            // The new collection is exported as PKCS#12 without a password.
            File.WriteAllBytes(_paths.CertificateFile, certificates.Export(X509ContentType.Pkcs12));
        }

        private void ExportRoot()
        {
            var root = FindRoot();
            SaveDestination destination = null;
            Messenger.Default.Send(
                new TlsSettingsMessages.ShowExportCertificateRootPrompt(root.GetNameInfo(X509NameType.SimpleName, false) + "-root.pem", d => destination = d),
                TlsSettingsMessages.Token);
            // A null destination means the prompt was dismissed and nothing is saved; ASCII
            // suffices for PEM text.
            destination?.Save(Encoding.ASCII.GetBytes(root.ExportCertificatePem() + "\n"));
        }

        /// <summary>Follows the selected certificate's issuers to a self-issued one; null when the chain breaks.</summary>
        private X509Certificate2 FindRoot()
        {
            if (!HasCertSelected)
            {
                return null;
            }
            var certificates = LoadSelected();
            var current = Leaf(certificates);
            // The depth bound stops issuer loops; for example, leaf, intermediate and root in a
            // three-certificate file reach the root at depth 2.
            for (int depth = 0; current != null && depth <= certificates.Count; depth++)
            {
                // Names are compared as raw DER bytes, so a self-issued certificate ends the walk.
                if (current.SubjectName.RawData.SequenceEqual(current.IssuerName.RawData))
                {
                    return current;
                }
                var issuerName = current.IssuerName.RawData;
                // A missing issuer gives null, which ends the loop and the method returns null.
                current = certificates.FirstOrDefault(c => c.SubjectName.RawData.SequenceEqual(issuerName));
            }
            return null;
        }

        /// <summary>
        /// Loaded without a password and as exportable so that Replace and ExportRoot can export
        /// the key and certificates.
        /// </summary>
        private X509Certificate2Collection LoadSelected() =>
            X509CertificateLoader.LoadPkcs12CollectionFromFile(_paths.CertificateFile, null, X509KeyStorageFlags.Exportable);

        /// <summary>
        /// The leaf is the first certificate holding a private key, else the first in the file.
        /// </summary>
        private static X509Certificate2 Leaf(X509Certificate2Collection certificates) =>
            certificates.FirstOrDefault(c => c.HasPrivateKey) ?? certificates[0];

        internal static int FindFreePort(int start, int other)
        {
            int port = start;
            // For example, start 9090 with other 9090 and 9091 in use gives 9092; IsPortInUse is
            // false past the maximum port, so the loop ends at the latest there.
            while (port == other || IsPortInUse(port))
            {
                port++;
            }
            return port;
        }

        internal static bool IsPortInUse(int port)
        {
            // Out-of-range ports are reported as not in use.
            if (port < 1 || port > IPEndPoint.MaxPort)
            {
                return false;
            }
            // Listening on all IPv4 addresses stands in for any program holding the port.
            var listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
                return false;
            }
            catch (SocketException ex)
            {
                // Only AddressAlreadyInUse counts as in use; other socket errors report the port
                // as free.
                return ex.SocketErrorCode == SocketError.AddressAlreadyInUse;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
