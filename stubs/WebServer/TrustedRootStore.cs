// Stand-in for the machine's trusted-root certificate store, which this machine does not let the
// tool change. "Trusting" a certificate writes it as PEM into trusted-roots/ under the server root.
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace NationalInstruments.Web.ServerConfiguration.Models.Services
{
    public sealed class TrustedRootStore
    {
        private readonly string _folder;

        public TrustedRootStore(string root)
        {
            _folder = Path.Combine(root, "trusted-roots");
        }

        public void Add(X509Certificate2 certificate)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, certificate.Thumbprint + ".pem"), certificate.ExportCertificatePem());
        }

        public bool Contains(X509Certificate2 certificate) => File.Exists(Path.Combine(_folder, certificate.Thumbprint + ".pem"));
    }
}
