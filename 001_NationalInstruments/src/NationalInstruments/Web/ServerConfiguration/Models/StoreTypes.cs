using System;

namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>The configuration stores that a commit writes.</summary>
    [Flags]
    public enum StoreTypes
    {
        None = 0,
        /// <summary>server.conf: the service, access and setup state.</summary>
        Server = 1,
        /// <summary>tls.conf and the certificate: ports and HTTPS.</summary>
        Tls = 2,
        /// <summary>authentication.conf and apikeys.conf: providers, admins and API keys.</summary>
        Authentication = 4,
        All = Server | Tls | Authentication
    }
}
