namespace NationalInstruments.Web.ServerConfiguration.Models.Services
{
    /// <summary>What to do with the web server's service.</summary>
    public enum ServiceControlModes
    {
        Start,
        Stop,
        Restart
    }
}
