namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Specifies a strategy for launching an external application.
    /// </summary>
    public interface ILaunchStrategy
    {
        /// <summary>
        /// Finds a parameter associated with the application launching mechanism.        
        /// </summary>
        /// <param name="appID">The name of the parent node of the parameter</param>
        /// <param name="name">The name of the desired parameter</param>        
        string LookupAppParameter(string appID, string name);
        /// <summary>
        /// Determines whether a path to a file is valid for launching this application.
        /// </summary>
        /// <remarks>
        /// This method is needed because some file types will be launched without a known executable (the executable is determined by the OS).
        /// </remarks>
        /// <param name="path">The path to validate</param>
        bool IsValidPath(string path);
    }
}
