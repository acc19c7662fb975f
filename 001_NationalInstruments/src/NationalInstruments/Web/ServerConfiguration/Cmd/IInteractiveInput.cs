using System.Linq;
using System.Security;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    /// <summary>
    /// Provides an interface to read console input
    /// </summary>
    interface IInteractiveInput
    {
        /// <summary>
        /// Reads a line from the console.
        /// </summary>
        string ReadLine();

        /// <summary>
        ///  Reads a choice from the allowed option values, ensuring case insensitivity. Using this method ensures that the cursor 
        ///  remains on the same line after pressing a key so file paths can be copy pasted.
        /// </summary>
        char ReadChoice(string choices, bool returnOnBreak = false);

        /// <summary>
        /// Reads a password as a <see cref="SecureString"/>
        /// </summary>
        SecureString ReadPassword();

        /// <summary>
        /// Reads a password as a "normal string" (not securestring)
        /// </summary>
        string ReadPasswordInsecure();
    }
}
