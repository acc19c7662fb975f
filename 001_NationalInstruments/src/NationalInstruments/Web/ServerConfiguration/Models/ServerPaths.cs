using System.IO;

namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>
    /// Where a server root keeps things: its configuration files in conf/, the installer's
    /// defaults in defaults/, privilege stores in privileges/ and certificates in certs/.
    /// </summary>
    public sealed class ServerPaths
    {
        public ServerPaths(string root)
        {
            Root = root;
        }

        public string Root { get; }

        public string AppSettingsStoreDir => Path.Combine(Root, "conf");

        public string DefaultsDir => Path.Combine(Root, "defaults");

        public string PrivStoreDir => Path.Combine(Root, "privileges");

        public string CertificateFile => Path.Combine(Root, "certs", "server.pfx");

        public string ServerConfFile => Path.Combine(AppSettingsStoreDir, "server.conf");

        public string TlsConfFile => Path.Combine(AppSettingsStoreDir, "tls.conf");

        public string AuthenticationConfFile => Path.Combine(AppSettingsStoreDir, "authentication.conf");

        public string ApiKeysConfFile => Path.Combine(AppSettingsStoreDir, "apikeys.conf");
    }
}
