namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>Something a load could not take as it was.</summary>
    public interface ILoadError
    {
        string Summary { get; }

        /// <summary>Gets what was done about it; empty when the load can't go on.</summary>
        string Resolution { get; }
    }

    internal sealed class LoadError : ILoadError
    {
        public LoadError(string summary, string resolution)
        {
            Summary = summary;
            Resolution = resolution;
        }

        public string Summary { get; }

        public string Resolution { get; }
    }
}
