/*
 * Prints the web server's current configuration status for the "summary" command's status verb.
 * Non-interactive runs emit fixed keywords and raw values (mode, providers, HTTPS flag and port,
 * access scope, CORS mode) for scripts. Interactive runs emit localized text and each settings
 * view model's own ConfigurationSummary. Both shapes share the same top-level property names.
 */
using System.Collections.Generic;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using Props = NationalInstruments.Web.ServerConfiguration.Cmd.Properties.Resources;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	/// <summary>
	/// Implements the "summary" command.
	/// </summary>
	internal class Summary : VerbBase
	{
		private readonly ParsedCommand<SummaryOptions> _cmd;

		/// <summary>
		/// Runs the "summary" verb.
		/// </summary>
		public static void RunSummaryCommand(ParsedCommand<SummaryOptions> cmd, IServerConfiguration config)
		{
			new Summary(cmd, config).Run();
		}

		private Summary(ParsedCommand<SummaryOptions> cmd, IServerConfiguration config)
			: base(cmd.Command, cmd.Options, config)
		{
			_cmd = cmd;
		}

		private void Run()
		{
			_cmd.HandleVerbs(
				o => HandleStatus(o.StatusVerb)
				);
		}

		private void HandleStatus(CommonOptions options)
		{
			if (options.NoInteractive)
			{
				// Example: a configured server with non-empty CommitIssueText reports "errors"; an
				// unconfigured one reports "not configured" regardless of issue text.
				string mode = VM.IsServerConfigured
					? string.IsNullOrEmpty(VM.CommitIssueText)
						? "configured"
						: "errors"
					: "not configured";

				// Providers are listed in a fixed order; the list is empty when none are enabled.
				var auth = new List<string>();
				if (VM.AuthenticationSettings.IsFileProviderEnabled) { auth.Add("server"); }
				if (VM.AuthenticationSettings.IsWindowsProviderEnabled) { auth.Add("windows"); }
				if (VM.AuthenticationSettings.IsLdapProviderEnabled) { auth.Add("ldap"); }
				if (VM.AuthenticationSettings.IsOidcAuthEnabled) { auth.Add("openid-connect"); }

				// Any TLS mode other than Disabled counts as HTTPS and reports the HTTPS port;
				// otherwise the HTTP port.
				bool useHttps = VM.TlsSettings.Mode != ViewModels.Tls.TlsMode.Disabled;
				int port = useHttps ? VM.TlsSettings.HttpsPort : VM.TlsSettings.HttpPort;

				// Public access implies remote access, so "public" is checked only inside the
				// remote case.
				string allowed = VM.RemoteSettings.AreRemoteConnectionsAllowed
					? VM.RemoteSettings.ArePublicConnectionsAllowed ? "public" : "remote"
					: "local";
				string cors;
				switch (VM.RemoteSettings.CorsMode)
				{
					case CorsMode.Disabled: cors = "disabled"; break;
					case CorsMode.Enabled: cors = "enabled"; break;
					case CorsMode.Global: cors = "global"; break;
					case CorsMode.Local: cors = "local"; break;
					// Unrecognized CorsMode values are reported as "invalid" rather than failing.
					default: cors = "invalid"; break;
				}

				OutputResult(new
				{
					Mode = mode,
					Control = new
					{
						IsServerEnabled = VM.ServerControl.IsServerEnabled,
						IsServerRunning = VM.ServerControl.IsServerRunning
					},
					Authentication = new { Providers = auth },
					Security = new { Secure = useHttps, Port = port },
					Access = new { Remote = allowed, Cors = cors },
					ServerUri = VM.ConfigurationSummary.ServerUri
				});
			}
			else
			{
				// In interactive mode the commit issue text itself replaces the "configured"
				// message.
				string mode = VM.IsServerConfigured
					? string.IsNullOrEmpty(VM.CommitIssueText)
						? Props.WebServerConfigured
						: VM.CommitIssueText
					: Props.WebServerNotConfigured;

				OutputResult(new
				{
					Mode = mode,
					Control = VM.ServerControl.ConfigurationSummary,
					Authentication = VM.AuthenticationSettings.ConfigurationSummary,
					Security = VM.TlsSettings.ConfigurationSummary,
					Access = VM.RemoteSettings.ConfigurationSummary,
					ServerUri = VM.ConfigurationSummary.ServerUri
				});
			}
		}
	}
}
