using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using NationalInstruments.Web.ServerConfiguration.Models;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Tls
{
    /// <summary>
    /// How the server serves: plain HTTP, or HTTPS with the certificate already selected, with a
    /// certificate generated at commit, or with one installed from a file at commit. The setup
    /// names (Omitted = keep, SelfSigned, Existing) stand for the same modes.
    /// </summary>
    public enum TlsMode
    {
        Disabled = 0,
        HttpPortAndTLSDisabled = Disabled,
        HttpPortAndTLSEnabled = 1,
        Omitted = HttpPortAndTLSEnabled,
        HttpPortAndTLSAutoCertGeneration = 2,
        SelfSigned = HttpPortAndTLSAutoCertGeneration,
        Existing = 3
    }

    /// <summary>What happens to an installed certificate that a new one replaces.</summary>
    public enum CertificateReplacementMode
    {
        None,
        ExportToPfx,
        ExportToPem,
        NoReplacement,
        DeleteAndKeepPublicKey
    }

    /// <summary>The certificate settings the setup's certificate page edits.</summary>
    public interface ITlsSettingsViewModel
    {
        TlsMode Mode { get; set; }
        string CertName { get; }
        int SelfSignedKeyLength { get; set; }
        GrowableCollection SelfSignedNames { get; }
        bool ShouldTrustSelfSigned { get; set; }
        string InstallingCertPath { get; set; }
        bool IsInstallingKeyInCert { get; }
        string InstallingKeyPath { get; set; }
    }

    /// <summary>The choices offered for settings.</summary>
    public static class ComboBoxSources
    {
        /// <summary>Gets the RSA key lengths for generated certificates, by caption.</summary>
        public static IReadOnlyList<KeyValuePair<string, int>> KeyLengths { get; } =
            new[] { 1024, 2048, 4096, 8192, 16384 }.Select(n => new KeyValuePair<string, int>(n + " bits", n)).ToList();
    }

    /// <summary>One entry of a <see cref="GrowableCollection"/>.</summary>
    public sealed class GrowableCollectionItem
    {
        public GrowableCollectionItem(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    /// <summary>A list of text entries an editor grows; blank entries don't count as values.</summary>
    public sealed class GrowableCollection : Collection<GrowableCollectionItem>
    {
        public int ValueCount => Values().Count();

        public IEnumerable<string> Values() => this.Select(i => i.Value).Where(v => !string.IsNullOrWhiteSpace(v));

        public void Add(string value) => Add(new GrowableCollectionItem(value));
    }

    /// <summary>A certificate file being installed, and what went wrong with it.</summary>
    public sealed class CertificateFileInfo
    {
        public CertificateFileInfo(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public List<string> Errors { get; } = new List<string>();
    }

    /// <summary>The messages the TLS settings send, on <see cref="Token"/>.</summary>
    public static class TlsSettingsMessages
    {
        public static readonly object Token = new object();

        /// <summary>Asks where to save the root certificate; unanswered, nothing is saved.</summary>
        public sealed class ShowExportCertificateRootPrompt
        {
            private readonly Action<SaveDestination> _execute;

            public ShowExportCertificateRootPrompt(string defaultFileName, Action<SaveDestination> execute)
            {
                DefaultFileName = defaultFileName;
                _execute = execute;
            }

            public string DefaultFileName { get; }

            public void Execute(SaveDestination destination) => _execute(destination);
        }

        /// <summary>Asks the password of an encrypted certificate or key file.</summary>
        public sealed class ShowCertificatePasswordPrompt
        {
            private readonly Action<SecureString> _execute;

            public ShowCertificatePasswordPrompt(CertificateFileInfo certificate, bool showCertificateErrors, Action<SecureString> execute)
            {
                Certificate = certificate;
                ShowCertificateErrors = showCertificateErrors;
                _execute = execute;
            }

            public CertificateFileInfo Certificate { get; }

            /// <summary>Gets whether the last try failed, with the reasons in Certificate.Errors.</summary>
            public bool ShowCertificateErrors { get; }

            public void Execute(SecureString password) => _execute(password);
        }

        /// <summary>Asks what to do with the installed certificate a new one replaces.</summary>
        public sealed class ShowCertificateRemovalPrompt
        {
            private readonly Action<CertificateReplacementMode, string, string> _execute;

            public ShowCertificateRemovalPrompt(bool isExportOnly, Action<CertificateReplacementMode, string, string> execute)
            {
                IsExportOnly = isExportOnly;
                _execute = execute;
            }

            /// <summary>Gets whether the only answers are the two exports.</summary>
            public bool IsExportOnly { get; }

            /// <summary>Answers with the mode, and for an export its path and (PFX) password.</summary>
            public void Execute(CertificateReplacementMode mode, string path, string password) => _execute(mode, path, password);
        }
    }
}
