/*
 * Sends a parsed top-level command to the runner of whichever verb it carries, passing the server
 * configuration along.
 */
using NationalInstruments.Web.ServerConfiguration.Cmd.Verb;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    internal static partial class ServerConfigurationCmd
    {
        /// <summary>Hands the command to the handler of its top verb.</summary>
        internal static void RunParsedCommand(ParsedCommand<Options> cmd, IServerConfiguration config)
        {
            // The batch handler differs from the others: it passes the raw BatchVerb property
            // together with cmd.Command rather than a mapped verb.
            cmd.HandleVerbs(
                (o, m) => Authentication.RunAuthnCommand(m.Map(o.AuthenticationVerb), config),
                (o, m) => Verb.Control.RunControlCommand(m.Map(o.ControlVerb), config),
                (o, m) => Https.RunHttpsCommand(m.Map(o.HttpsVerb), config),
                (o, m) => Verb.Setup.RunSetupCommand(m.Map(o.SetupVerb), config),
                (o, m) => Summary.RunSummaryCommand(m.Map(o.SummaryVerb), config),
                (o, m) => Batch.RunBatchCommand(o.BatchVerb, cmd.Command, config),
                (o, m) => Install.RunInstallCommand(m.Map(o.InstallVerb), config));
        }
    }
}
