/*
 * Applies the HTTPS command-line verbs to the server's TLS settings view model. These verbs switch
 * to HTTP with TLS disabled, enable TLS on an HTTPS port, or export the root certificate to a
 * file. Run sends each parsed verb to a handler. The enable and disable handlers set the mode and
 * port on VM.TlsSettings, warn on a port conflict, commit all stores and then print the result.
 * The export handler answers the view model's file prompt through the default Messenger while the
 * export command runs, then removes that subscription.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Configuration;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls.Selector;
using Cmd = NationalInstruments.Web.ServerConfiguration.Cmd;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
    internal class Https : VerbBase
    {
        /// <summary>
        /// Kept so handlers can reach the command's Output and ErrorOutput writers and its verb
        /// dispatch; the base class receives only the command and options.
        /// </summary>
        private readonly ParsedCommand<HttpsOptions> _cmd;

        /// <summary>
        /// Builds an instance for one parsed command and runs it at once; the constructor is
        /// private, so this is the only way to create one.
        /// </summary>
        public static void RunHttpsCommand(ParsedCommand<HttpsOptions> cmd, IServerConfiguration config)
        {
            new Https(cmd, config).Run();
        }

        private Https(ParsedCommand<HttpsOptions> cmd, IServerConfiguration config) : 
                base(cmd.Command, cmd.Options, config)
        {
            _cmd = cmd;
        }

        /// <summary>
        /// Handles the specified verbs for HTTPS, nested ones through Map.
        /// </summary>
        private void Run()
        {
            // Each lambda handles one verb. The certificate branch maps twice to reach the nested
            // "certificate export root" verb, so only that leaf calls HandleCertificateExportRoot.
            _cmd.HandleVerbs(
                (o, m) => HandleDisable(o.DisableVerb),
                (o, m) => HandleEnable(o.EnableVerb),
                (o, m) => m.Map(o.CertificateVerb).HandleVerbs(
                    (c, cm) => cm.Map(c.ExportVerb).HandleVerbs(
                        e => HandleCertificateExportRoot(e.RootVerb))));
        }

        private void HandleDisable(HttpsPortOptions options)
        {
            // The mode is set whether or not a port is given; with no Port option the current HTTP
            // port is kept and only checked for conflicts.
            VM.TlsSettings.Mode = TlsMode.HttpPortAndTLSDisabled;

            if (options.Port != null)
            {
                // "auto" in any letter case, such as "AUTO", lets the view model choose the port,
                // and the chosen value is printed.
                if (string.Equals(options.Port, "auto", StringComparison.OrdinalIgnoreCase))
                {
                    VM.TlsSettings.ResetHttpPortCommand.Execute(null);

                    _cmd.Command.Output.WriteLine(
                        Properties.Resources.PortAutoSelected_Port,
                        VM.TlsSettings.HttpPort
                    );
                }
                else
                {
                    // Parsed with the current culture; a non-integer such as "80a" ends the
                    // command with a configuration error before anything is committed.
                    if (Int32.TryParse(options.Port, NumberStyles.Integer,
                                       CultureInfo.CurrentCulture, out Int32 port))
                        VM.TlsSettings.HttpPort = port;
                    else
                        throw new Cmd.ConfigurationErrorException(String.Format(
                            Cmd.Properties.Resources.PortInvalid_Scheme, "HTTP"
                        ));
                }
            }

            // A conflict only writes a warning to the error stream; the settings are still
            // committed below.
            if (VM.TlsSettings.IsHttpPortConflicted)
            {
                _cmd.Command.ErrorOutput.WriteLine(
                    Cmd.Properties.Resources.PortInUseWarning_Scheme_Port,
                    "HTTP", VM.TlsSettings.HttpPort
                );
            }

            // Saves the changed settings to every store; the success line is written only after
            // this call returns.
            Commit(StoreTypes.All);

            _cmd.Command.Output.WriteLine(
                Cmd.Properties.Resources.PortEnabled_Scheme_Port,
                "HTTP", VM.TlsSettings.HttpPort
            );
        }

        private void HandleEnable(HttpsPortOptions options)
        {
            // With no certificate selected, enabling falls back to the mode that generates a
            // certificate automatically.
            VM.TlsSettings.Mode = (VM.TlsSettings.HasCertSelected) ?
                    TlsMode.HttpPortAndTLSEnabled :
                    TlsMode.HttpPortAndTLSAutoCertGeneration;

            // Both flags are overwritten from the options on every enable, so leaving a switch out
            // turns that feature off.
            VM.TlsSettings.IsStrictTransportSecurityEnabled = options.StrictTransportSecurity;
            VM.TlsSettings.IsAutomaticHttpsRedirectEnabled = options.UseHttpsRedirection;

            if (options.Port != null)
            {
                // Same port handling as HandleDisable, but applied to the HTTPS port and reported
                // with the "HTTPS" label.
                if (String.Compare(options.Port, "auto", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    VM.TlsSettings.ResetHttpsPortCommand.Execute(null);

                    _cmd.Command.Output.WriteLine(
                        Cmd.Properties.Resources.PortAutoSelected_Port,
                        VM.TlsSettings.HttpsPort
                    );
                }
                else
                {
                    if (Int32.TryParse(options.Port, NumberStyles.Integer,
                                       CultureInfo.CurrentCulture, out Int32 port))
                        VM.TlsSettings.HttpsPort = port;
                    else
                        throw new Cmd.ConfigurationErrorException(String.Format(
                            Cmd.Properties.Resources.PortInvalid_Scheme, "HTTPS"
                        ));
                }
            }

            // Also only a warning; the commit still happens.
            if (VM.TlsSettings.IsHttpsPortConflicted)
            {
                _cmd.Command.ErrorOutput.WriteLine(
                    Cmd.Properties.Resources.PortInUseWarning_Scheme_Port,
                    "HTTPS", VM.TlsSettings.HttpsPort
                );
            }

            Commit(StoreTypes.All);

            OutputSuccessfulEnableResults(options, "HTTPS");
        }

        /// <summary>
        /// Prints the port line for the given scheme label, then one extra line for each optional
        /// feature the options turned on.
        /// </summary>
        private void OutputSuccessfulEnableResults(HttpsPortOptions options, string httpsScheme)
        {
            _cmd.Command.Output.WriteLine(
                Cmd.Properties.Resources.PortEnabled_Scheme_Port,
                httpsScheme, VM.TlsSettings.HttpsPort
            );
            if (options.StrictTransportSecurity)
            {
                _cmd.Command.Output.WriteLine(
                    Cmd.Properties.Resources.HttpsStrictTransportSecurityEnabled
                );
            }

            if (options.UseHttpsRedirection)
            {
                _cmd.Command.Output.WriteLine(
                    Cmd.Properties.Resources.HttpRedirectEnabled
                );
            }
        }

        private void HandleCertificateExportRoot(HttpsSaveFileOptions options)
        {
            // CanExecute is false when there is nothing to export; the message tells apart a
            // selected certificate that has no root from no certificate at all.
            if (!(VM.TlsSettings.CertificateOperationAsyncCommand.CanExecute(CertificateOperation.ExportRoot)))
            {
                throw new ConfigurationErrorException(
                    VM.TlsSettings.HasCertSelected ?
                        Properties.Resources.HttpsExportNoRootError :
                        Properties.Resources.HttpsExportNoCertificateError

                );
            }

            // Captured by the prompt handler, so the destination chosen inside the message
            // callback is readable after the command finishes.
            SaveDestination dest = null;
            Action<TlsSettingsMessages.ShowExportCertificateRootPrompt> prompt = msg =>
            {
                // Picks the destination from the Path option or by asking the user, following the
                // no-interactive and overwrite flags and naming "--overwrite" as the option for
                // replacing a file.
                dest = CommonCommands.SaveFilePath(
                    _cmd.Command,
                    options.NoInteractive,
                    msg.DefaultFileName,
                    options.Path,
                    Cmd.Properties.Resources.HttpsExportRootName,
                    options.Overwrite,
                    "--overwrite"
                );

                // Hands the destination back to the view model, which exports to it.
                msg.Execute(dest);
            };

            // Registered under TlsSettingsMessages.Token for this call only, so the view model's
            // export prompt reaches the handler above.
            Messenger.Default.Register<TlsSettingsMessages.ShowExportCertificateRootPrompt>(
                this, TlsSettingsMessages.Token, prompt
            );

            try
            {
                // Runs the async command through the base helper; the prompt message is raised
                // while it runs, which fills in dest.
                ExecuteAsyncCommand(VM.TlsSettings.CertificateOperationAsyncCommand,
                                     CertificateOperation.ExportRoot);
                // A null path means no file was chosen, so nothing is reported.
                if (dest.FilePath == null)
                    return;

                // Non-interactive mode prints only the bare path instead of the full sentence.
                if (options.NoInteractive)
                {
                    _cmd.Command.Output.WriteLine(dest.FilePath);
                    return;
                }
                _cmd.Command.Output.WriteLine(
                    Cmd.Properties.Resources.HttpsRootCertificateExported_Path,
                    dest.FilePath
                );
            }
            finally
            {
                // Unregistering in finally removes the handler even when the export throws, so
                // later prompts are not sent to this finished instance.
                Messenger.Default.Unregister<TlsSettingsMessages.ShowExportCertificateRootPrompt>(
                    this, TlsSettingsMessages.Token, prompt
                );
            }
        }
    }
}
