/*
 * Turns certificate, self-signed, password and save-path options into settings on a TLS settings
 * view model, asking the user through the command's interactive input when allowed and throwing
 * ConfigurationErrorException when a needed value is missing or invalid. ExportCertificate and
 * InstallExisting return disposable handlers that register with the default MVVM Light messenger
 * under TlsSettingsMessages.Token and answer a later removal or password prompt message through
 * msg.Execute. A handler must exist before the view model change that raises its message, and the
 * caller owns it and must dispose it to unregister. Both password readers accept the same argument
 * forms: empty for an interactive prompt, "stdin" for standard input, or an inline value after a
 * prefix.
 */
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Cmd.Properties;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Security;
using System.Linq;
using System.IO;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    // Shared handling of certificate, password and save-path options for the configuration commands.
    internal static class CommonCommands
    {
        /// <summary>
        /// Option name without dashes; CertificatePasswordHandler adds "--" when naming it in
        /// password errors.
        /// </summary>
        public const string InstalledCertPasswordOption = "cert-pass";
        /// <summary>
        /// Option name without dashes; the removal handler adds "--" when reporting that
        /// non-interactive runs need it.
        /// </summary>
        public const string CertReplaceOption = "cert-replace";

        /// <summary>
        /// Password argument that means "read the password from cmd.Input"; matched exactly and
        /// case-sensitively, so "STDIN" is rejected as an unknown form.
        /// </summary>
        private const string StandardInputPassword = "stdin";
        /// <summary>
        /// Everything after this prefix is the password itself, e.g. "pass:abc" gives "abc" and
        /// "pass:" alone gives a blank password.
        /// </summary>
        private const string InlinePasswordPrefix = "pass:";
        /// <summary>
        /// Used only inside error messages to show the inline form.
        /// </summary>
        private const string InlinePasswordExample = "pass:my_password";

        // Given the arguments to a "--cert-replace" option, reads and validates them, returning an object that
        // can handle replacing the certificate in the view model.
        public static IDisposable ExportCertificate(Command cmd, bool noInteractive, string[] modeArguments)
        {
            // Stays None when modeArguments is null, meaning the option was absent; the handler
            // then asks the user or fails later, when the removal message arrives.
            var mode = CertificateReplacementMode.None;
            string exportPath = null;
            string passwordArg = null;
            // Null and empty differ on purpose: null is "option not given", while an empty array
            // is "option given without a mode" and is an error. Mode names match
            // case-insensitively.
            if (modeArguments != null)
            {
                if (modeArguments.Length == 0)
                {
                    throw new ConfigurationErrorException(string.Format(
                        Resources.CertificateExportModeMissingError_Mode1_Mode2_Mode3_Mode4,
                        "export-pfx",
                        "export-pem",
                        "leave-installed",
                        "delete"));
                }
                else if (modeArguments[0].Equals("export-pfx", StringComparison.OrdinalIgnoreCase))
                {
                    // export-pfx takes two or three arguments: the mode, a path and an optional
                    // password, e.g. ["export-pfx", "c.pfx", "pass:x"].
                    if (modeArguments.Length == 1)
                    {
                        throw new ConfigurationErrorException(string.Format(
                            Resources.CertificateExportPfxRequiresPathError_Mode, "export-pfx"));
                    }
                    else if (modeArguments.Length > 3)
                    {
                        throw new ConfigurationErrorException(Resources.CertificateExportPfxExtraArgumentError);
                    }
                    mode = CertificateReplacementMode.ExportToPfx;
                    exportPath = modeArguments[1];
                    if (modeArguments.Length > 2)
                    {
                        // Kept as raw text and parsed only when the message arrives, by
                        // ReadPasswordInsecure, so "stdin" and "pass:" forms both work here.
                        passwordArg = modeArguments[2];
                    }
                }
                else if (modeArguments[0].Equals("export-pem", StringComparison.OrdinalIgnoreCase))
                {
                    // export-pem takes exactly the mode and a path; a PEM export has no password
                    // argument.
                    if (modeArguments.Length == 1)
                    {
                        throw new ConfigurationErrorException(string.Format(
                            Resources.CertificateExportPemRequiresPathError_Mode, "export-pem"));
                    }
                    else if (modeArguments.Length > 2)
                    {
                        throw new ConfigurationErrorException(Resources.CertificateExportPemExtraArgumentError);
                    }
                    mode = CertificateReplacementMode.ExportToPem;
                    exportPath = modeArguments[1];
                }
                else if (modeArguments[0].Equals("leave-installed", StringComparison.OrdinalIgnoreCase))
                {
                    // leave-installed and delete take no further arguments.
                    if (modeArguments.Length > 1)
                    {
                        throw new ConfigurationErrorException(Resources.CertificateExportExtraArgumentError);
                    }
                    mode = CertificateReplacementMode.NoReplacement;
                }
                else if (modeArguments[0].Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    if (modeArguments.Length > 1)
                    {
                        throw new ConfigurationErrorException(Resources.CertificateExportExtraArgumentError);
                    }
                    mode = CertificateReplacementMode.DeleteAndKeepPublicKey;
                }
                else
                {
                    throw new ConfigurationErrorException(string.Format(
                        Resources.CertificateExportInvalidModeError_Mode, modeArguments[0]));
                }
            }
            // The handler registers for the removal message in its constructor, so the caller must
            // keep it until the view model has run and then dispose it.
            return new CertificateRemovalHandler(cmd, noInteractive, mode, exportPath, passwordArg);
        }

        // Given the arguments to a "--generate-self-signed" option, reads, validates, and applies them to
        // a view model.
        public static void GenerateSelfSigned(
            ITlsSettingsViewModel viewModel,
            Command cmd,
            bool noInteractive,
            string[] names,
            int keyLength,
            bool? trust,
            string nameArgumentName)
        {
            // Zero or a negative length means "not given", leaving the view model's current key
            // length; any other value must be one of the lengths in ComboBoxSources.KeyLengths.
            if (keyLength > 0)
            {
                if (!ComboBoxSources.KeyLengths.Any(pair => pair.Value == keyLength))
                {
                    throw new ConfigurationErrorException(Resources.GenerateSelfSignedInvalidKeyLengthError);
                }
                viewModel.SelfSignedKeyLength = keyLength;
            }

            // Three cases follow: no names (prompt or fall back to current names), a single "auto"
            // (keep current names) and any other list (replace current names).
            if ((names == null) || (names.Length == 0))
            {
                // There were no arguments. If we're in interactive mode, carry on to prompt for them;
                // otherwise, abort.
                if (noInteractive)
                {
                    // We're running non-interactively so can't continue.
                    if (viewModel.SelfSignedNames.ValueCount == 0)
                    {
                        // But there's no default to use either.
                        throw new ConfigurationErrorException(string.Format(
                            Resources.GenerateSelfSignedRequiresNameError_Arg, nameArgumentName));
                    }
                    // Otherwise carry on using the default names.
                }
                else
                {
                    // Carry on, prompting the user for names.
                    bool useDefaults;
                    if (viewModel.SelfSignedNames.ValueCount > 0)
                    {
                        cmd.Output.WriteLine(Resources.GenerateSelfSignedDefaultNamesNotice);
                        foreach (string name in viewModel.SelfSignedNames.Values())
                        {
                            cmd.Output.WriteLine(name);
                        }
                        cmd.Output.Write(Resources.GenerateSelfSignedDefaultNamesPrompt + " [Y,N]? ");
                        // Only 'Y' keeps the listed names; 'N' falls through to clearing them and
                        // asking for new ones.
                        useDefaults = (cmd.InteractiveInput.ReadChoice("YN", false) == 'Y');
                    }
                    else
                    {
                        useDefaults = false;
                    }

                    if (!useDefaults)
                    {
                        // Cleared first so the names typed next replace the defaults instead of
                        // adding to them.
                        viewModel.SelfSignedNames.Clear();
                        cmd.Output.WriteLine(Resources.GenerateSelfSignedEnterNamesPrompt);
                        // Reads one name per line until a blank line; a blank line before any name
                        // has been added just repeats the request, so the loop cannot end with
                        // zero names.
                        while (true)
                        {
                            string name = cmd.InteractiveInput.ReadLine();
                            if (string.IsNullOrEmpty(name))
                            {
                                // Empty line means no more names.
                                if (viewModel.SelfSignedNames.ValueCount > 0)
                                {
                                    break;
                                }
                                else
                                {
                                    cmd.Output.WriteLine(Resources.GenerateSelfSignedEnterAtLeastOneNameError);
                                    // And prompt again.
                                }
                            }
                            else
                            {
                                viewModel.SelfSignedNames.Add(name);
                            }
                        }
                    }
                }
            }
            else if ((names.Length > 1) || !names[0].Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                // Explicit names provided individually. We only need to clear the existing names if some were
                // provided: otherwise we leave whatever names are currently configured.
                viewModel.SelfSignedNames.Clear();
                foreach (var name in names)
                {
                    viewModel.SelfSignedNames.Add(name);
                }
            }
            else if (viewModel.SelfSignedNames.ValueCount == 0)
            {
                // Automatic names selected, but there are no values to insert.
                throw new ConfigurationErrorException(string.Format(
                    Resources.GenerateSelfSignedAutoNamesNotSupportedError_Arg, nameArgumentName + " auto"));
            }
            // Otherwise, no action required (they will be automatic).

            if (!trust.HasValue && !noInteractive)
            {
                // Ask the user if they want to add the new certificate to the list of trusted certificates.
                cmd.Output.Write(Resources.GenerateSelfSignedMarkTrustedPrompt + " [Y,N]? ");
                trust = cmd.InteractiveInput.ReadChoice("YN", false) == 'Y';
            }
            // With no trust argument in a non-interactive run, trust stays null and
            // ShouldTrustSelfSigned keeps its current value.
            if (trust.HasValue)
            {
                viewModel.ShouldTrustSelfSigned = trust.Value;
            }
        }

        // Given the arguments to an "--install" option, reads and validates them, and returns an object that
        // can later do the actual installation when asked about the certificate's password.
        public static IDisposable InstallExisting(
            ITlsSettingsViewModel viewModel,
            Command cmd,
            bool noInteractive,
            string certPath,
            string keyPath,
            string passwordArgument)
        {
            // Receives the password request from the view model. We must register before setting the certificate.
            CertificatePasswordHandler passwordHandler =
                new CertificatePasswordHandler(cmd, noInteractive, passwordArgument);
            // Any failure below disposes the handler, so it does not stay registered with the
            // messenger after the exception leaves this method.
            try
            {
                // Set before IsInstallingKeyInCert is read, since the view model decides from the
                // certificate path whether a separate key file is needed.
                viewModel.InstallingCertPath = certPath;
                if (!viewModel.IsInstallingKeyInCert)
                {
                    // A key path from the command line wins; without one, a key path the view
                    // model already holds is accepted, and only a missing one is an error.
                    if (keyPath != null)
                    {
                        viewModel.InstallingKeyPath = keyPath;
                    }
                    else if (viewModel.InstallingKeyPath == null)
                    {
                        // The view model now knows whether it expects a key file along with a certificate file.
                        throw new ConfigurationErrorException(
                            Resources.InstallCertificateKeyFileNeededError);
                    }
                }

                // Ownership passes to the caller, who must dispose it once installation is
                // finished.
                return passwordHandler;
            }
            catch
            {
                passwordHandler.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns the password as a SecureString and, unlike ReadPasswordInsecure, accepts blank
        /// values and never asks for confirmation. An empty argument prompts once (or throws when
        /// non-interactive), "stdin" reads from cmd.Input, "pass:" takes the rest, and any other
        /// value throws with a message chosen by interactivity.
        /// </summary>
        public static SecureString ReadPassword(Command cmd, bool noInteractive,
            string passwordArgument, string argumentName, string passwordName)
        {
            if (string.IsNullOrEmpty(passwordArgument))
            {
                if (noInteractive)
                {
                    throw new ConfigurationErrorException(
                        string.Format(Resources.PasswordRequiredError_Arg_Value1_Value2,
                            argumentName, StandardInputPassword, InlinePasswordExample));
                }
                cmd.Output.Write(Resources.PasswordPrompt_Name + " ", passwordName);
                return cmd.InteractiveInput.ReadPassword();
            }
            if (passwordArgument == StandardInputPassword)
            {
                SecureString password = new SecureString();
                while (true)
                {
                    // Reads one character at a time so the password is collected straight into the
                    // SecureString without a string copy.
                    int ch = cmd.Input.Read();
                    // A carriage return ends the password, and a linefeed right after it is
                    // consumed too, e.g. "abc\r\n" gives "abc" and leaves the reader after the
                    // line.
                    if (ch == '\r')
                    {
                        // Check for a following linefeed and ignore it.
                        if (cmd.Input.Peek() == '\n')
                        {
                            cmd.Input.Read();
                        }
                        return password;
                    }
                    // Read returns -1 at end of input, so immediate end of input gives an empty
                    // password rather than an error.
                    if ((ch == -1) || (ch == '\n'))
                    {
                        // EOF or newline.
                        return password;
                    }
                    password.AppendChar((char)ch);
                }
            }
            if (passwordArgument.StartsWith(InlinePasswordPrefix))
            {
                SecureString password = new SecureString();
                // Copies the characters after the prefix, e.g. "pass:a:b" gives "a:b".
                for (int i = InlinePasswordPrefix.Length; i < passwordArgument.Length; ++i)
                {
                    password.AppendChar(passwordArgument[i]);
                }
                return password;
            }

            // Reached for any other value, e.g. a bare "secret" without the prefix.
            if (noInteractive)
            {
                throw new ConfigurationErrorException(
                    string.Format(Resources.PasswordNonInteractiveError_Arg_Value1_Value2,
                        argumentName, StandardInputPassword, InlinePasswordExample));
            }
            throw new ConfigurationErrorException(
                string.Format(Resources.PasswordArgumentError_Arg_Value1_Value2,
                    argumentName, StandardInputPassword, InlinePasswordExample));
        }

        /// <summary>
        /// String counterpart of ReadPassword with extra options: allowBlank permits empty
        /// passwords, confirm asks a second time on interactive input, and customPrompt replaces
        /// the first prompt. A null argumentName selects message variants that do not name an
        /// option. Only interactive input is retried; the "stdin" and "pass:" forms fail at once on
        /// a blank value.
        /// </summary>
        public static string ReadPasswordInsecure(Command cmd, bool noInteractive, string passwordArgument,
            string argumentName, string passwordName, bool allowBlank = false, bool confirm = true, string customPrompt = null)
        {
            if (string.IsNullOrEmpty(passwordArgument))
            {
                if (noInteractive)
                {
                    if (argumentName != null)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PasswordRequiredError_Arg_Value1_Value2,
                                argumentName, StandardInputPassword, InlinePasswordExample));
                    }
                    else
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PasswordRequiredError_Value1_Value2,
                                StandardInputPassword, InlinePasswordExample));
                    }
                }
                // Repeats until a password passes: blank entries are refused unless allowBlank,
                // and with confirm both entries must match, e.g. "abc" then "abd" prints a
                // mismatch and starts over from the first prompt.
                while (true)
                {
                    // customPrompt changes only the first prompt; the confirmation prompt still
                    // uses passwordName.
                    if (customPrompt != null)
                    {
                        cmd.Output.Write(customPrompt + " ");
                    }
                    else
                    {
                        cmd.Output.Write(Resources.PasswordPrompt_Name + " ", passwordName);
                    }
                    string password = cmd.InteractiveInput.ReadPasswordInsecure();
                    if (!allowBlank && string.IsNullOrEmpty(password))
                    {
                        cmd.Output.WriteLine(Resources.PasswordCannotBeBlankErrorPrompt_Name, passwordName);
                        cmd.Output.WriteLine();
                        continue;
                    }
                    // This is not a security mechanism, just a check for typos, since the echo to screen
                    // is suppressed. Thus we do not clear it, for simplicity.
                    if (!confirm)
                    {
                        return password;
                    }
                    cmd.Output.Write(Resources.PasswordConfirmPrompt_Name + " ", passwordName);
                    string password2 = cmd.InteractiveInput.ReadPasswordInsecure();
                    if (password == password2)
                    {
                        return password;
                    }
                    cmd.Output.WriteLine(Resources.PasswordMismatchErrorPrompt);
                    cmd.Output.WriteLine();
                }
            }
            if (passwordArgument == StandardInputPassword)
            {
                // Reads a whole line, so "stdin" here does not keep the password out of a string;
                // if ReadLine gives null it counts as blank, and with allowBlank that null is
                // returned.
                string password = cmd.Input.ReadLine();
                if (!allowBlank && string.IsNullOrEmpty(password))
                {
                    if (argumentName != null)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PasswordCannotBeBlankError_Arg_Source,
                                argumentName, StandardInputPassword));
                    }
                    else
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PasswordCannotBeBlankError_Source, StandardInputPassword));
                    }
                }
                return password;
            }
            if (passwordArgument.StartsWith(InlinePasswordPrefix))
            {
                // The argument "pass:" has exactly the prefix's length and so carries an empty
                // password.
                if (!allowBlank && passwordArgument.Length == InlinePasswordPrefix.Length)
                {
                    if (argumentName != null)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PasswordCannotBeBlankError_Arg, argumentName));
                    }
                    else
                    {
                        throw new ConfigurationErrorException(string.Format(Resources.PasswordCannotBeBlankError));
                    }
                }
                return passwordArgument.Substring(InlinePasswordPrefix.Length);
            }

            // The remaining throws cover an argument of any other form; the message depends on
            // interactivity and on whether an option name was supplied.
            if (noInteractive)
            {
                if (argumentName != null)
                {
                    throw new ConfigurationErrorException(
                        string.Format(Resources.PasswordNonInteractiveError_Arg_Value1_Value2,
                            argumentName, StandardInputPassword, InlinePasswordExample));
                }
                else
                {
                    throw new ConfigurationErrorException(
                        string.Format(Resources.PasswordNonInteractiveError_Value1_Value2,
                            StandardInputPassword, InlinePasswordExample));
                }
            }
            if (argumentName != null)
            {
                throw new ConfigurationErrorException(
                    string.Format(Resources.PasswordArgumentError_Arg_Value1_Value2,
                            argumentName, StandardInputPassword, InlinePasswordExample));
            }
            else
            {
                throw new ConfigurationErrorException(
                    string.Format(Resources.PasswordArgumentError_Value1_Value2,
                        StandardInputPassword, InlinePasswordExample));
            }
        }

        // Given the arguments to a "--save" or "--export" option, reads, validates, and returns
        // an object that can later receive and write the corresponding content.
        public static SaveDestination SaveFilePath(
            Command cmd,
            bool noInteractive,
            string defaultFileName,
            string pathArgument,
            string pathName,
            bool? overwriteArgument,
            string overwriteArgumentName)
        {
            // Returns cmd.SaveToOutput() for "-" or for an empty path in a non-interactive run,
            // and otherwise a SaveDestination for a checked file path. failIfInteractive, despite
            // its name, means "throw on a bad path instead of asking again"; it is true whenever
            // the path came from the command line or the run is non-interactive.
            string path = pathArgument;
            bool failIfInteractive = noInteractive;
            if (string.IsNullOrEmpty(pathArgument))
            {
                if (noInteractive)
                {
                    return cmd.SaveToOutput();
                }
                // Clearing the overwrite flag makes an existing file always lead to a yes/no
                // question when the path is typed in.
                overwriteArgument = null; // Always prompt.
            }
            else if (pathArgument == "-")
            {
                return cmd.SaveToOutput();
            }
            else
            {
                // A path given on the command line is checked once and any problem throws; an
                // existing file may still lead to the overwrite question if no overwrite flag was
                // given and the run is interactive.
                failIfInteractive = true; // Never prompt.
            }
            // Each pass checks one candidate path; a rejected path is set to null and the next
            // pass asks for a new one, so only the interactive case can loop.
            while(true)
            {
                // A blank reply just asks again; defaultFileName is shown in the prompt but is
                // used only when the reply names a directory.
                if (string.IsNullOrWhiteSpace(path))
                {
                    cmd.Output.Write(
                        string.Format(Resources.PathPrompt_Name_Default, pathName, defaultFileName) + " ");
                    path = cmd.InteractiveInput.ReadLine();
                    continue;
                }
                if (!Path.IsPathRooted(path))
                {
                    if (failIfInteractive)
                    {
                        throw new ConfigurationErrorException(string.Format(Resources.PathMustBeAbsoluteError_Name, pathName));
                    }
                    cmd.ErrorOutput.WriteLine(Resources.PathMustBeAbsoluteError_Name, pathName);
                    path = null;
                    continue;
                }
                if (Directory.Exists(path))
                {
                    // A directory gets the default file name appended, e.g. "C:\out" plus
                    // "config.json" becomes "C:\out\config.json".
                    path = Path.Combine(path, defaultFileName);
                }
                if (!Path.HasExtension(path))
                {
                    // A name without an extension takes the default's, e.g. "C:\out\cfg" becomes
                    // "C:\out\cfg.json" when the default ends in ".json".
                    path = Path.ChangeExtension(path, Path.GetExtension(defaultFileName));
                }
                // Checked again because the adjusted path can itself be an existing directory,
                // e.g. "C:\x" becoming "C:\x.json" where that is a folder.
                if (Directory.Exists(path))
                {
                    if (failIfInteractive)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PathExistsAsDirectoryError_Path, path));
                    }
                    cmd.ErrorOutput.Write(Resources.PathExistsAsDirectoryError_Path, path);
                }
                else if (File.Exists(path))
                {
                    // The path exists, so we need to decide whether to overwrite it.
                    if (overwriteArgument == true)
                    {
                        return new SaveDestination(path);
                    }
                    if (noInteractive || (overwriteArgument == false))
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PathExistsAsFileError_Path_Arg, path, overwriteArgumentName));
                    }
                    cmd.Output.Write(
                        string.Format(Resources.PathOverwritePrompt_Name, path) + " [Y,N]? ");
                    if (cmd.InteractiveInput.ReadChoice("YN", false) == 'Y')
                    {
                        return new SaveDestination(path);
                    }
                    // Declining the overwrite of a command-line path stops with an empty-message
                    // exception; declining for a typed path asks for another path instead.
                    if (failIfInteractive)
                    {
                        throw new ConfigurationErrorException(String.Empty);
                    }
                }
                else if (Directory.Exists(Path.GetDirectoryName(path)))
                {
                    return new SaveDestination(path);
                }
                else
                {
                    if (failIfInteractive)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.PathDoesNotExist_Path, Path.GetDirectoryName(path)));
                    }
                    cmd.ErrorOutput.WriteLine(
                        Resources.PathDoesNotExist_Path, Path.GetDirectoryName(path));
                }
                // Forces the prompt on the next pass after any interactive rejection.
                path = null;
            }
        }

        /// <summary>
        /// Holds the parsed --cert-replace settings and answers a single
        /// ShowCertificateRemovalPrompt message, asking for whatever the command line left out.
        /// </summary>
        private sealed class CertificateRemovalHandler : IDisposable
        {
            public CertificateRemovalHandler(Command cmd, bool noInteractive, CertificateReplacementMode mode,
                string exportPath, string passwordArgument)
            {
                _cmd = cmd;
                _noInteractive = noInteractive;
                _mode = mode;
                _exportPath = exportPath;
                _passwordArgument = passwordArgument;
                Messenger.Default.Register<TlsSettingsMessages.ShowCertificateRemovalPrompt>(
                    this, TlsSettingsMessages.Token, HandleMessage);
            }

            private void HandleMessage(TlsSettingsMessages.ShowCertificateRemovalPrompt msg)
            {
                // Handling is one-shot; a second removal message is reported as an internal error.
                if (_handled)
                {
                    throw new InvalidOperationException(
                        string.Format(Resources.InternalErrorException_Message, "Unexpected to export the certificate multiple times"));
                }
                // With no mode from the command line, an export-only message offers just PFX (X)
                // or PEM (M); otherwise leave-installed (L) and delete (D) are offered too.
                if (_mode == CertificateReplacementMode.None)
                {
                    // We weren't told what to do by the command line, so:
                    if (_noInteractive)
                    {
                        throw new ConfigurationErrorException(
                            string.Format(Resources.ReplaceCertificateRequiresArgumentError_Arg, "--" + CertReplaceOption));
                    }
                    if (msg.IsExportOnly)
                    {
                        _cmd.Output.Write(Resources.ExportCertificateModePrompt_Value1_Value2 + " [X,M]? ",
                            "X", "M");
                        _mode = _cmd.InteractiveInput.ReadChoice("XM", false) == 'X' ?
                            CertificateReplacementMode.ExportToPfx : CertificateReplacementMode.ExportToPem;
                    }
                    else
                    {
                        _cmd.Output.WriteLine(Resources.ReplaceCertificateModeInstructions);
                        _cmd.Output.Write(
                            Resources.ReplaceCertificateModePrompt_Value1_Value2_Value3_Value4 + " [X,M,L,D]? ",
                            "X", "M",
                            "L", "D");
                        switch (_cmd.InteractiveInput.ReadChoice("XMLD", false))
                        {
                            case 'X':
                                _mode = CertificateReplacementMode.ExportToPfx;
                                break;
                            case 'M':
                                _mode = CertificateReplacementMode.ExportToPem;
                                break;
                            case 'L':
                                _mode = CertificateReplacementMode.NoReplacement;
                                break;
                            case 'D':
                                _mode = CertificateReplacementMode.DeleteAndKeepPublicKey;
                                break;
                            default:
                                throw new InvalidOperationException(
                                    string.Format(Resources.InternalErrorException_Message, "Unexpected result from user choice"));
                        }
                    }
                }
                switch (_mode)
                {
                    case CertificateReplacementMode.ExportToPfx:
                        // A path from the command line skips this prompt; in interactive runs it
                        // repeats until the reply is not blank or whitespace.
                        while (string.IsNullOrWhiteSpace(_exportPath))
                        {
                            if (_noInteractive)
                            {
                                throw new ConfigurationErrorException(Resources.ExportPfxRequiresPathError);
                            }
                            _cmd.Output.Write(Resources.ExportPfxPathPrompt + " ");
                            _exportPath = _cmd.InteractiveInput.ReadLine();
                        }
                        // Uses the optional third export-pfx argument, or asks twice with
                        // confirmation when none was given; a blank password is refused.
                        string password = ReadPasswordInsecure(_cmd, _noInteractive, _passwordArgument,
                            Resources.ExportPfxPasswordArgName, Resources.ExportPfxPasswordName,
                            allowBlank: false, confirm: true, customPrompt:null);
                        msg.Execute(CertificateReplacementMode.ExportToPfx, _exportPath, password);
                        break;
                    case CertificateReplacementMode.ExportToPem:
                        while (string.IsNullOrWhiteSpace(_exportPath))
                        {
                            if (_noInteractive)
                            {
                                throw new ConfigurationErrorException(Resources.ExportPemRequiresPathError);
                            }
                            _cmd.Output.Write(Resources.ExportPemPathPrompt + " ");
                            _exportPath = _cmd.InteractiveInput.ReadLine();
                        }
                        // A PEM export carries no password, so null is passed.
                        msg.Execute(CertificateReplacementMode.ExportToPem, _exportPath, null);
                        break;
                    default:
                        // Leave-installed and delete are refused when the message asks only for an
                        // export.
                        if (msg.IsExportOnly)
                        {
                            throw new ConfigurationErrorException(Resources.MustExportCertificateError);
                        }
                        msg.Execute(_mode, null, null);
                        break;
                }

                // Set only after Execute returns, so a message whose handling threw does not count
                // as handled.
                _handled = true;
            }

            /// <summary>
            /// Only unregisters from the messenger; the handler owns no other resources.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Messenger.Default.Unregister<TlsSettingsMessages.ShowCertificateRemovalPrompt>(
                        this, TlsSettingsMessages.Token, HandleMessage);
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
            }

            private bool _handled;
            /// <summary>
            /// Mutable because the handler may fill these in from prompts when the message arrives.
            /// </summary>
            private string _exportPath;
            private CertificateReplacementMode _mode;
            private readonly Command _cmd;
            private readonly bool _noInteractive;
            private readonly string _passwordArgument;
        }

        /// <summary>
        /// Answers ShowCertificatePasswordPrompt messages, possibly several times, supplying a
        /// password from the command-line argument or the user.
        /// </summary>
        private sealed class CertificatePasswordHandler : IDisposable
        {
            public CertificatePasswordHandler(Command cmd, bool noInteractive, string passwordArgument)
            {
                _cmd = cmd;
                _noInteractive = noInteractive;
                _passwordArgument = passwordArgument;
                Messenger.Default.Register<TlsSettingsMessages.ShowCertificatePasswordPrompt>(
                    this, TlsSettingsMessages.Token, HandleMessage);
            }

            private void HandleMessage(TlsSettingsMessages.ShowCertificatePasswordPrompt msg)
            {
                // Prints the certificate's errors to the error output when the message asks for
                // them, before the password is read.
                if (msg.ShowCertificateErrors)
                {
                    foreach (var error in msg.Certificate.Errors)
                    {
                        _cmd.ErrorOutput.WriteLine(error);
                    }
                }
                if (_password != null)
                {
                    // It's been asked for again. This means it either wasn't PFX or had a bad password.
                    if (!string.IsNullOrEmpty(_passwordArgument))
                    {
                        // The command-line passwordArgument is meant to be used when we know the password is exactly correct.
                        // We don't prompt interactively for the same password over and over.
                        throw new ConfigurationErrorException(Resources.InstallCertificatePasswordFailedError);
                    }
                    // The previous SecureString is disposed only here, when an interactive retry
                    // replaces it.
                    _password.Dispose();
                }
                // Get it from the command-line argument, or from the user.
                _password = ReadPassword(_cmd, _noInteractive, _passwordArgument,
                    "--" + CommonCommands.InstalledCertPasswordOption, Resources.InstallCertificatePasswordName);
                // The handler keeps owning this SecureString and disposes it on the next request
                // or on Dispose, so the receiver must not use it after either.
                msg.Execute(_password);
            }

            private void Dispose(bool disposing)
            {
                // The flag makes repeated Dispose calls do nothing after the first.
                if (!_disposed)
                {
                    if (disposing)
                    {
                        Messenger.Default.Unregister<TlsSettingsMessages.ShowCertificatePasswordPrompt>(
                            this, TlsSettingsMessages.Token, HandleMessage);
                        _password?.Dispose();
                    }
                    _disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
            }

            private bool _disposed;
            private SecureString _password;
            private readonly Command _cmd;
            private readonly bool _noInteractive;
            private readonly string _passwordArgument;
        }
    }
}
