namespace NationalInstruments.Web.ServerConfiguration.ViewModels.Tls.Selector
{
    /// <summary>What to do with the selected certificate.</summary>
    public enum CertificateOperation
    {
        /// <summary>Save its root certificate as PEM, for clients to trust.</summary>
        ExportRoot
    }
}
