/*
 * Turns command-line arguments into a tree of verb option objects and runs the chosen leaf command
 * against a server configuration. The option classes form the verb tree: `Options` holds `authn`,
 * `control`, `https`, `setup`, `summary`, `batch` and the hidden `install` group, and each group's
 * properties hold leaf option sets built on `CommonOptions`. `ParsedCommand` walks the parsed verb
 * path one level at a time. At each level it matches handler lambdas to the verb by the
 * `VerbOption` name on the property each lambda reads. `ConsoleInteractiveInput` supplies
 * key-by-key prompts. `Main` fixes the culture, runs `RunCommand` and maps exceptions to exit
 * codes, recording the verbs and any failure in telemetry.
 */
using CommandLine;
using CommandLine.Text;
using NationalInstruments.Web.ServerConfiguration.Utility;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
	/// <summary>
	/// Base of every leaf option set. `RunCommand` reads `BasePath` from the parsed leaf options to
	/// create the configuration, so it is null when `--path` is not given.
	/// </summary>
	internal class CommonOptions
	{
		[Option('p', "path", HelpText = "Path to the web server root directory. Defaults to the global server.", Required = false)]
		public string BasePath { get; set; }

		[Option('s', "no-interactive", HelpText = "Suppress prompts for information and easier to parse output.", Required = false)]
		public bool NoInteractive { get; set; }
	}

	internal class AuthenticationApiKeyCheckOptions : CommonOptions
	{
		[ValueOption(0)]
		public string Key { get; set; }

		[Option('u', "user", HelpText = "The user ID to validate owns the API key")]
		public string User { get; set; }
	}

	internal class AuthenticationApiKeyDeleteOptions : CommonOptions
	{
		[ValueOption(0)]
		public string Key { get; set; }

		[Option('u', "user", HelpText = "The user ID to validate owns the API key")]
		public string User { get; set; }
	}

	/// <summary>
	/// `Single` and `All` share the mutually exclusive set "count", so the parser rejects a command
	/// line that gives both.
	/// </summary>
	internal class AuthenticationApiKeyDeleteUserOptions : CommonOptions
	{
		/// <summary>
		/// Long option names are kept as constants so the attributes below and other code can refer
		/// to the same text.
		/// </summary>
		public const string AllOption = "all";
		public const string SingleOption = "single";

		[ValueOption(0)]
		public string User { get; set; }

		[Option(SingleOption, MutuallyExclusiveSet = "count", HelpText = "Only delete if the user has a single API key. Cannot specify with --all.")]
		public bool Single { get; set; }

		[Option(AllOption, MutuallyExclusiveSet = "count", HelpText = "Delete all API keys for the user without prompting. Cannot specify with --single.")]
		public bool All { get; set; }
	}

	internal class AuthenticationApiKeyCheckUserOptions : CommonOptions
	{
		[ValueOption(0)]
		public string User { get; set; }
	}

	internal class AuthenticationApiKeyGenerateOptions : CommonOptions
	{
		public const string UserOption = "user";
		public const string ReplaceOption = "existing";

		[Option('u', UserOption, HelpText = "The unique user ID to associate with the API key")]
		public string User { get; set; }

		[Option('n', "display-name", HelpText = "An optional display name to associate with the user")]
		public string DisplayName { get; set; }

		/// <summary>
		/// The nullable type gives a third state, for when neither `--device` nor `--no-device`
		/// appears.
		/// </summary>
		[InvertibleOption("device", "no-device", HelpText = "Whether the key is associated with a device")]
		public bool? IsDevice { get; set; }

		[Option(ReplaceOption, HelpText = "What to do with existing API keys for the user (add, keep, or replace)")]
		public string ReplaceMode { get; set; }

		[HiddenOptionArray('r', "roles", HelpText = "Additional roles to associate with the API key")]
		public string[] Roles { get; set; }
	}

	/// <summary>
	/// Each property's `VerbOption` long name is what `ParsedCommand.CheckMapping` compares with
	/// the typed verb, so renaming a verb here changes which handler runs.
	/// </summary>
	internal class ControlOptions : VerbOptionsBase
	{
		[VerbOption("enable", HelpText = "Enable and start the server")]
		public CommonOptions EnableVerb { get; set; }

		[VerbOption("disable", HelpText = "Disable and stop the server")]
		public CommonOptions DisableVerb { get; set; }

		[VerbOption("start", HelpText = "Start the server if enabled and stopped")]
		public ControlStartOptions StartVerb { get; set; }

		[VerbOption("status", HelpText = "Print server status")]
		public CommonOptions StatusVerb { get; set; }

		[VerbOption("stop", HelpText = "Stop the server if running")]
		public CommonOptions StopVerb { get; set; }

		[VerbOption("restart", HelpText = "Stop the server if running, then start it if enabled")]
		public ControlStartOptions RestartVerb { get; set; }
	}

	internal class ControlStartOptions : CommonOptions
	{
		[Option("ignore-disabled", HelpText = "Do nothing instead of error if the server is disabled", Required = false)]
		public bool IgnoreDisabled { get; set; }
	}

	internal class HttpsOptions : VerbOptionsBase
	{
		[VerbOption("disable", HelpText = "Turn off HTTPS/turn on HTTP and optionally set the HTTP port")]
		public HttpsPortOptions DisableVerb { get; set; }

		[VerbOption("enable", HelpText = "Turn on HTTPS/turn off HTTP and optionally set the HTTPS port")]
		public HttpsPortOptions EnableVerb { get; set; }

		[VerbOption("cert", HelpText = "Manage the installed HTTPS certificate")]
		public HttpsCertificateOptions CertificateVerb { get; set; }
	}

	internal class HttpsPortOptions : CommonOptions
	{
		[Option('o', "port", HelpText = "The port to listen on, or auto to reset to a non-conflicting default", Required = false)]
		public string Port { get; set; }

		[Option("strictTransportSecurity", HelpText = "Declare Strict Transport Security for all connections to this server", Required = false)]
		public bool StrictTransportSecurity { get; set; }

		/// <summary>
		/// `DefaultValue` false keeps redirection off unless the flag is given.
		/// </summary>
		[Option('r', "useHttpsRedirection", HelpText = "Enable automatic redirection from HTTP to HTTPS", Required = false, DefaultValue = false)]
		public bool UseHttpsRedirection { get; set; }
	}

	internal class HttpsCertificateOptions : VerbOptionsBase
	{
		[VerbOption("export", HelpText = "Export the installed HTTPS certificate or its parts")]
		public HttpsCertificateExportOptions ExportVerb { get; set; }
	}

	internal class HttpsCertificateExportOptions : VerbOptionsBase
	{
		[VerbOption("root", HelpText = "Export a copy of the root certificate for clients to trust")]
		public HttpsSaveFileOptions RootVerb { get; set; }
	}

	internal class HttpsSaveFileOptions : CommonOptions
	{
		public const string OverwriteOption = "overwrite";

		[ValueOption(0)]
		public string Path { get; set; }

		[InvertibleOption(OverwriteOption, "no-overwrite", HelpText = "Whether to overwrite the given file path if it exists")]
		public bool? Overwrite { get; set; }
	}

	internal class InstallOptions : VerbOptionsBase
	{
		[VerbOption("defaults", HelpText = "Post-install action to check new defaults files")]
		public InstallDefaultsOptions DefaultsVerb { get; set; }

		[VerbOption("privilege", HelpText = "Post-install action to install or upgrade privilege definition files")]
		public PrivilegeInstallOptions PrivilegeVerb { get; set; }

		[VerbOption("remove-defaults", HelpText = "Pre-uninstall action to remove files created from defaults")]
		public RemoveDefaultsOptions RemoveDefaultsVerb { get; set; }

		[VerbOption("remove-privilege", HelpText = "Post-uninstall action to uninstall a privilege definition file")]
		public PrivilegeInstallOptions RemovePrivilegeVerb { get; set; }
	}

	internal class InstallDefaultsOptions : CommonOptions
	{
		[Option('f', "file", HelpText = "Name of single defines file to install")]
		public string File { get; set; }
	}

	internal class PrivilegeInstallOptions : CommonOptions
	{
		[Option('a', "application", HelpText = "Name of the application when the privilege file is an add-on", Required = false)]
		public string PrivilegeApplication { get; set; }

		[Option('f', "file", HelpText = "Name of the privilege definition file", Required = true)]
		public string PrivilegeFile { get; set; }
	}

	internal class RemoveDefaultsOptions : CommonOptions
	{
		[Option('y', "yes", HelpText = "Confirms removal of all files created from defaults", Required = true)]
		public bool Confirm { get; set; }

		[Option('f', "file", HelpText = "Name of single defines file to remove")]
		public string File { get; set; }
	}

	internal class SetupOptions : VerbOptionsBase
	{
		[VerbOption("insecure-remote", HelpText = "Preset that insecurely enables remote access over HTTP with an admin user")]
		public InsecureRemoteSetupOptions InsecureRemoteVerb { get; set; }

		[VerbOption("public-network", HelpText = "Preset that enables external network access over HTTPS")]
		public SecureRemoteSetupOptions PublicNetworkVerb { get; set; }

		[VerbOption("secure-remote", HelpText = "Preset that enables remote access over HTTPS")]
		public SecureRemoteSetupOptions SecureRemoteVerb { get; set; }

		[VerbOption("simple-local", HelpText = "Preset that only allows local access over HTTP")]
		public SimpleLocalSetupOptions SimpleLocalVerb { get; set; }
	}

	/// <summary>
	/// Abstract holder of `--finish`, which all three setup preset option classes inherit.
	/// </summary>
	internal abstract class CommonSetupOptions : CommonOptions
	{
		[Option("finish", HelpText = "Finish configuration without prompting to confirm")]
		public bool Finish { get; set; }
	}

	/// <summary>
	/// Both the public-network and the secure-remote verbs use this class, so the two presets take
	/// the same options and differ only in the verb that was chosen.
	/// </summary>
	internal class SecureRemoteSetupOptions : CommonSetupOptions
	{
		public const string SelfSignedNamesOption = "cert-names";
		public const string AdminPasswordOption = "admin-pass";

		[Option('o', "port", HelpText = "The HTTPS port to listen on, or auto to select a non-conflicting default")]
		public string Port { get; set; }

		[Option('h', "host-name", HelpText = "The preferred host name for generated links and certificates, or empty string to use the default")]
		public string PreferredHostName { get; set; }

		[Option("authn-managed", HelpText = "Enable the managed authentication provider")]
		public bool? AuthnManaged { get; set; }

		[Option('a', AdminPasswordOption, HelpText = "When used with --authn-managed, specifies the admin user password instead of prompting")]
		public string ManagedAdminPassword { get; set; }

		[Option("authn-windows", HelpText = "Enable the Windows authentication provider")]
		public bool? AuthnWindows { get; set; }

		[InvertibleOption("admin-group", "no-admin-group", HelpText = "When used with --authn-windows, maps the Windows Administrators group to the admins role")]
		public bool? WindowsAdminGroup { get; set; }

		[OptionArray('u', "admin-users", HelpText = "When used with --authn-windows, specifies one or more Windows users to add to the admins role")]
		public string[] WindowsAdminUsers { get; set; }

		[OptionArray('c', "cert", HelpText = "Selects the certificate to use for HTTPS (keep, generate, or install)")]
		public string[] CertificateMode { get; set; }

		[OptionArray('n', SelfSignedNamesOption, HelpText = "When used with --cert generate, specifies one or more DNS names or IP addresses for the certificate")]
		public string[] SelfSignedNames { get; set; }

		/// <summary>
		/// An int with no `DefaultValue`, so it stays 0 when the option is omitted.
		/// </summary>
		[Option('l', "cert-keylen", HelpText = "When used with --cert generate, specifies the certificate's key length (1024, 2048, 4096, 8192, or 16384)")]
		public int SelfSignedKeyLength { get; set; }

		[InvertibleOption("cert-host-name", "no-cert-host-name", HelpText = "When used with --cert generate, include the server's preferred host name in the certificate")]
		public bool? SelfSignedPreferredName { get; set; }

		[InvertibleOption("trust", "no-trust", HelpText = "When used with --cert generate, trust the generated certificate on this machine")]
		public bool? SelfSignedTrust { get; set; }

		[Option('k', "cert-key-path", HelpText = "When used with --cert install, specifies the path to the certificate key file to install")]
		public string InstallKeyPath { get; set; }

		[Option("cert-pass", HelpText = "When used with --cert install, specifies the PFX or key password if encrypted")]
		public string InstallCertPassword { get; set; }

		[OptionArray('e', "cert-replace", HelpText = "When replacing an already install certificate, specifies what to do with the old certificate (export-pfx, export-pem, leave-installed, or delete)")]
		public string[] CertificateReplaceMode { get; set; }
	}

	internal class SimpleLocalSetupOptions : CommonSetupOptions
	{
		public const string AdminPasswordOption = "admin-pass";

		[InvertibleOption("cors", "no-cors", HelpText = "Enable or disable local CORS mode instead of prompting")]
		public bool? Cors { get; set; }

		[Option('o', "port", HelpText = "The HTTP port to listen on, or auto to select a non-conflicting default")]
		public string Port { get; set; }

		[Option("authn-managed", HelpText = "Enable the managed authentication provider")]
		public bool? AuthnManaged { get; set; }

		[Option('a', AdminPasswordOption, HelpText = "When used with --authn-managed, specifies the admin user password instead of prompting")]
		public string ManagedAdminPassword { get; set; }

		[Option("authn-windows", HelpText = "Enable the Windows authentication provider")]
		public bool? AuthnWindows { get; set; }

		[InvertibleOption("admin-group", "no-admin-group", HelpText = "When used with --authn-windows, maps the Windows Administrators group to the admins role")]
		public bool? WindowsAdminGroup { get; set; }

		[OptionArray('u', "admin-users", HelpText = "When used with --authn-windows, specifies one or more Windows users to add to the admins role")]
		public string[] WindowsAdminUsers { get; set; }
	}

	internal class InsecureRemoteSetupOptions : CommonSetupOptions
	{
		public const string AdminPasswordOption = "admin-pass";
		public const string ConfirmOption = "yes";

		[Option('a', AdminPasswordOption, HelpText = "Specifies the admin user password instead of prompting")]
		public string AdminPassword { get; set; }

		[Option('y', ConfirmOption, HelpText = "Confirms the use of unencrypted communication over a remote network instead of prompting")]
		public bool Confirm { get; set; }

		[Option('o', "port", HelpText = "The HTTP port to listen on, or auto to select a non-conflicting default")]
		public string Port { get; set; }

		[Option('h', "host-name", HelpText = "The preferred host name for generated links and certificates, or empty string to use the default")]
		public string PreferredHostName { get; set; }
	}

	internal class AuthenticationOptions : VerbOptionsBase
	{
		[VerbOption("apikey", HelpText = "Manage API keys for authenticating with the web server")]
		public AuthenticationApiKeyOptions ApiKeyVerb { get; set; }
	}

	internal class AuthenticationApiKeyOptions : VerbOptionsBase
	{
		[VerbOption("check", HelpText = "Check an API key")]
		public AuthenticationApiKeyCheckOptions CheckVerb { get; set; }

		[VerbOption("check-user", HelpText = "Check if a user has any API keys")]
		public AuthenticationApiKeyCheckUserOptions CheckUserVerb { get; set; }

		[VerbOption("delete", HelpText = "Delete an API key")]
		public AuthenticationApiKeyDeleteOptions DeleteVerb { get; set; }

		[VerbOption("delete-user", HelpText = "Delete one or more API keys for a user")]
		public AuthenticationApiKeyDeleteUserOptions DeleteUserVerb { get; set; }

		[VerbOption("generate", HelpText = "Generate a new API key")]
		public AuthenticationApiKeyGenerateOptions GenerateVerb { get; set; }
	}

	internal class SummaryOptions : VerbOptionsBase
	{
		[VerbOption("status", HelpText = "Prints high-level summary information for the server configuration")]
		public CommonOptions StatusVerb { get; set; }
	}

	/// <summary>
	/// Adds nothing to `CommonOptions`. Its help text is built from the instance itself by the
	/// batch branch of `VisibleOptions.GetUsage`.
	/// </summary>
	internal class BatchOptions : CommonOptions
	{
	}

	/// <summary>
	/// Holds the parsed root options of one level together with the verbs still to be handled below
	/// that level. `Options` always stays the leaf option set from the original parse.
	/// </summary>
	internal sealed class ParsedCommand<TBaseOptions> : IParsedVerbMapper where TBaseOptions : VerbOptionsBase
	{
		public Command Command { get; }
		public CommonOptions Options { get; }
		/// <summary>
		/// Remaining verb path, first element being the verb at this level, e.g. ["https",
		/// "enable"] at the root.
		/// </summary>
		public IEnumerable<string> Verbs { get { return _verbs; } }

		private readonly TBaseOptions _root;
		private readonly string[] _verbs;

		/// <summary>
		/// The verbs are copied into an array, so a lazy sequence such as the `Skip(1)` from `Map`
		/// is evaluated only once.
		/// </summary>
		public ParsedCommand(Command command, TBaseOptions root, CommonOptions verbOptions, IEnumerable<string> verbs)
		{
			_root = root;
			Command = command;
			Options = verbOptions;
			_verbs = verbs.ToArray();
		}

		/// <summary>
		/// Dispatch at the last level: exactly one verb must remain. Mappings are tried in order,
		/// and only the first whose leftmost property carries the matching verb name is compiled
		/// and invoked with the root options. If none matches, `ArgumentOutOfRangeException` is
		/// thrown.
		/// </summary>
		public void HandleVerbs(params Expression<Action<TBaseOptions>>[] mappings)
		{
			if (_verbs.Length != 1)
			{
				throw new InvalidOperationException("Can only map leaf verbs");
			}
			var verb = _verbs[0];

			foreach (var mapping in mappings)
			{
				if (CheckMapping(mapping.Body, verb))
				{
					mapping.Compile().Invoke(_root);

					return;
				}
			}

			throw new ArgumentOutOfRangeException("mappings");
		}

		/// <summary>
		/// Dispatch at an inner level: the first remaining verb picks the mapping, and the handler
		/// also receives this object as `IParsedVerbMapper`. For verbs ["https", "enable"], a
		/// handler reading `o.HttpsVerb` matches. Calling `Map(o.HttpsVerb)` then yields a
		/// `ParsedCommand&lt;HttpsOptions&gt;` with verbs ["enable"] for the leaf overload.
		/// </summary>
		public void HandleVerbs(params Expression<Action<TBaseOptions, IParsedVerbMapper>>[] mappings)
		{
			if (_verbs.Length == 0)
			{
				throw new InvalidOperationException("Cannot map when there are no verbs");
			}
			var verb = _verbs[0];

			foreach (var mapping in mappings)
			{
				if (CheckMapping(mapping.Body, verb))
				{
					mapping.Compile().Invoke(_root, this);

					return;
				}
			}

			throw new ArgumentOutOfRangeException("mappings");
		}

		/// <summary>
		/// Finds the property the lambda reads first. From a method call it moves to the instance
		/// when that is itself a call, otherwise to the first argument. For o =&gt;
		/// Run(o.ControlVerb).Wait() it goes from Wait to Run to `o.ControlVerb`. The walk must end
		/// at a property read on the lambda parameter, or `ArgumentException` is thrown.
		/// </summary>
		private static bool CheckMapping(Expression body, string verb)
		{
			var e = body;
			while (e.NodeType == ExpressionType.Call)
			{
				var mc = (MethodCallExpression)e;

				var ov = mc.Object;
				if (ov != null && ov.NodeType == ExpressionType.Call)
				{
					e = ov;
				}
				else if (mc.Arguments.Count == 0)
				{
					throw new ArgumentException("Invalid verb mapping: leftmost method does not take verb as argument", "body");
				}
				else
				{
					e = mc.Arguments[0];
				}
			}

			var me = e as MemberExpression;
			if (me == null || me.Member.MemberType != MemberTypes.Property || me.Expression.NodeType != ExpressionType.Parameter)
			{
				throw new ArgumentException("Invalid verb mapping: leftmost method does not take verb as first argument", "body");
			}
			var pi = (PropertyInfo)me.Member;

			// Inherited attributes count too, so a verb property declared on a base class still
			// matches.
			var custom = pi.GetCustomAttributes(typeof(VerbOptionAttribute), true);
			foreach (VerbOptionAttribute verbAttribute in custom)
			{
				// Ordinal and case-insensitive, so "Status" matches the long name "status".
				if (String.Compare(verbAttribute.LongName, verb, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Produces the next level down. The same `Command` and leaf `Options` are passed on, with
		/// the first verb dropped from the path.
		/// </summary>
		ParsedCommand<TChildOptions> IParsedVerbMapper.Map<TChildOptions>(TChildOptions options)
		{
			return new ParsedCommand<TChildOptions>(Command, options, Options, _verbs.Skip(1));
		}
	}

	internal sealed class ConsoleInteractiveInput : IInteractiveInput
	{
		/// <summary>
		/// Reads keys until one matches a character of choices regardless of case. The match is
		/// echoed and returned as written in choices, so typing 'y' against "YN" gives 'Y'. With
		/// returnOnBreak, Ctrl+C is intercepted instead of ending the process, and '\0' is
		/// returned.
		/// </summary>
		public char ReadChoice(string choices, bool returnOnBreak)
		{
			if (choices == null)
			{
				throw new ArgumentNullException("choices");
			}
			if (choices.Length == 0)
			{
				throw new ArgumentException("Must specify at least one choice", "choices");
			}

			var isCanceled = false;
			// Sets the flag and cancels the default termination. The loop below notices the flag
			// on its next poll.
			ConsoleCancelEventHandler handler = (s, e) =>
			{
				Console.WriteLine("^C");
				isCanceled = true;
				e.Cancel = true;
			};
			// The handler is attached only for this call and removed in the finally block, so it
			// never outlives the prompt.
			if (returnOnBreak)
			{
				Console.CancelKeyPress += handler;
			}
			try
			{
				while (true)
				{
					if (returnOnBreak)
					{
						if (isCanceled)
						{
							return '\0';
						}
						else if (!Console.KeyAvailable)
						{
							// Polls instead of blocking in `ReadKey`, because a blocked read would
							// not see the cancel flag until a key arrived.
							Thread.Sleep(50);
							continue;
						}
					}

					var kinfo = Console.ReadKey(intercept: true);
					// Keys pressed with Control or Alt are ignored and never count as a choice.
					if ((kinfo.Modifiers & (ConsoleModifiers.Control | ConsoleModifiers.Alt)) != 0)
					{
						continue;
					}
					var index = choices.IndexOf(new string(kinfo.KeyChar, 1), StringComparison.OrdinalIgnoreCase);
					if (index > -1)
					{
						var c = choices[index];
						Console.WriteLine(c);

						return c;
					}
				}
			}
			finally
			{
				if (returnOnBreak)
				{
					Console.CancelKeyPress -= handler;
				}
			}
		}

		/// <summary>
		/// Visible line input, with the typed characters echoed and collected in a `StringBuilder`.
		/// </summary>
		public string ReadLine()
		{
			var builder = new StringBuilder();
			ReadLine(display: true, addChar: c => builder.Append(c), getLength: () => builder.Length, removeLast: () => --builder.Length);

			return builder.ToString();
		}

		/// <summary>
		/// Hidden input: nothing is echoed and the characters go straight into a `SecureString`.
		/// </summary>
		public SecureString ReadPassword()
		{
			var secureString = new SecureString();
			ReadLine(display: false, addChar: secureString.AppendChar, getLength: () => secureString.Length, removeLast: () => secureString.RemoveAt(secureString.Length - 1));

			return secureString;
		}

		/// <summary>
		/// Hidden input like `ReadPassword`, but returned as an ordinary string.
		/// </summary>
		public string ReadPasswordInsecure()
		{
			var builder = new StringBuilder();
			ReadLine(display: false, addChar: c => builder.Append(c), getLength: () => builder.Length, removeLast: () => --builder.Length);

			return builder.ToString();
		}

		/// <summary>
		/// Shared key loop. The three callbacks abstract over the storage, so the same editing
		/// rules apply to `StringBuilder` and `SecureString`. It returns on Enter after writing a
		/// newline.
		/// </summary>
		private static void ReadLine(bool display, Action<char> addChar, Func<int> getLength, Action removeLast)
		{
			while (true)
			{
				var kinfo = Console.ReadKey(intercept: true);
				if ((kinfo.Modifiers & (ConsoleModifiers.Control | ConsoleModifiers.Alt)) != 0)
				{
					continue;
				}

				// Tab is dropped rather than stored.
				if (kinfo.Key == ConsoleKey.Tab)
				{
					continue;
				}
				if (kinfo.Key == ConsoleKey.Enter)
				{
					Console.WriteLine();
					return;
				}
				// Backspace removes a character only when one is stored. When echoing, it blanks
				// the previous cell and wraps to the end of the previous row at column 0. For
				// example, from (0,5) with buffer width 120 the cursor goes to (119,4).
				if (kinfo.Key == ConsoleKey.Backspace)
				{
					if (getLength() > 0)
					{
						if (display)
						{
							var left = Console.CursorLeft - 1;
							var top = Console.CursorTop;
							if (left < 0)
							{
								left = Console.BufferWidth - 1;
								--top;
							}
							Console.SetCursorPosition(left, top);
							Console.Write(' ');
							Console.SetCursorPosition(left, top);
						}
						removeLast();
					}

					continue;
				}

				// Keys with no character, such as arrows or function keys, report '\0' and are
				// skipped.
				if (kinfo.KeyChar == '\0')
				{
					continue;
				}

				if (display)
				{
					Console.Write(kinfo.KeyChar);
				}
				addChar(kinfo.KeyChar);
			}
		}
	}

	/// <summary>
	/// Adds the install verb on top of the visible verbs. `VisibleOptions.GetUsage` builds help
	/// from a plain `VisibleOptions`, so install is left out of most help output.
	/// </summary>
	internal class Options : VisibleOptions
	{
		[VerbOption("install")]
		public InstallOptions InstallVerb { get; set; }
	}

	internal class VisibleOptions : VerbOptionsBase
	{
		/// <summary>
		/// Protected, so only this class (inside `GetUsage`) and subclasses can create instances.
		/// </summary>
		protected VisibleOptions()
		{
		}

		[VerbOption("authn", HelpText = "Configure how users authenticate with the sever")]
		public AuthenticationOptions AuthenticationVerb { get; set; }

		[VerbOption("control", HelpText = "Control the server's state")]
		public ControlOptions ControlVerb { get; set; }

		[VerbOption("https", HelpText = "Configure certificates and ports")]
		public HttpsOptions HttpsVerb { get; set; }

		[VerbOption("setup", HelpText = "Configure the server based on a configuration preset")]
		public SetupOptions SetupVerb { get; set; }

		[VerbOption("summary", HelpText = "Access overall server configuration information")]
		public SummaryOptions SummaryVerb { get; set; }

		[VerbOption("batch", HelpText = "Run batched commands")]
		public BatchOptions BatchVerb { get; set; }

		[HelpVerbOption]
		public override string GetUsage(string verb)
		{
			// Batch help is built from this instance by the base method. Every other verb's help
			// is built from a fresh `VisibleOptions`, which lacks the install verb.
			if (verb == "batch")
			{
				return base.GetUsage(verb);
			}

			return HelpText.AutoBuild(new VisibleOptions(), verb);
		}
	}

	/// <summary>
	/// Default help for every verb group is generated from the group's own instance.
	/// </summary>
	internal abstract class VerbOptionsBase
	{
		[HelpVerbOption]
		public virtual string GetUsage(string verb)
		{
			return HelpText.AutoBuild(this, verb);
		}
	}

	internal static partial class ServerConfigurationCmd
	{
		/// <summary>
		/// Parses against a new `Options` root and records the verb path. It then creates the
		/// configuration from the leaf `BasePath` and runs the command. The `using` block disposes
		/// the configuration even when `RunParsedCommand` throws.
		/// </summary>
		public static void RunCommand(Command cmd, Func<string, IServerConfiguration> configFactory)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}
			if (configFactory == null)
			{
				throw new ArgumentNullException("configFactory");
			}

			var parsedCmd = cmd.ParseCommand(new Options());
			LogParsedCommand(parsedCmd);

			using (var config = configFactory(parsedCmd.Options.BasePath))
			{
				RunParsedCommand(parsedCmd, config);
			}
		}

		private static int Main(String[] args)
		{
			// Invariant culture for this thread and for threads created later, so formatting and
			// parsing do not vary with the machine's locale.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

			using (Telemetry.StartRecording("TELRAVIK Web Server Configuration CLI"))
			{
				try
				{
					try
					{
						RunCommand(new Command(args, Console.In, new ConsoleInteractiveInput(), Console.Out, Console.Error, false), CreateServerConfiguration);
					}
					catch (TargetInvocationException ex)
					{
						ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					}

					return 0;
				}
				catch (CommandParserException)
				{
					LogExitCode(1, typeof(CommandParserException).Name);

					return 1;
				}
				catch (ConfigurationErrorException ex)
				{
					if (!String.IsNullOrEmpty(ex.Message))
					{
						Console.Error.WriteLine(ex.Message);
					}

					LogExitCode(1, typeof(ConfigurationErrorException).Name);

					return 1;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.ToString());

					LogExitCode(ex.HResult, ex.GetType().FullName);

					return ex.HResult;
				}
			}
		}

		/// <summary>
		/// Creates the configuration and hooks Ctrl+C. If `Load(true)` gives null, the break is
		/// left to end the process normally. If `RequestShutdown` refuses, the break is cancelled
		/// and work continues. Otherwise the break is cancelled and a background thread records the
		/// exit and calls `Environment.Exit(1)`, so the handler itself returns first.
		/// </summary>
		private static IServerConfiguration CreateServerConfiguration(string basePath)
		{
			var config = new ServerConfiguration(basePath, returnNewWhenNoFileAvailable: false);

			Console.CancelKeyPress += (s, e) =>
			{
				var vm = config.Load(true);
				if (vm == null)
				{
					return;
				}

				if (!vm.RequestShutdown())
				{
					e.Cancel = true;
					return;
				}

				e.Cancel = true;
				Console.WriteLine("^C");
				new Thread(() =>
				{
					LogCancelKeyPress();

					Environment.Exit(1);
				})
				{
					IsBackground = true
				}.Start();
			};

			return config;
		}

		/// <summary>
		/// Telemetry recording is stopped explicitly here because this exit bypasses the `using`
		/// block in `Main`.
		/// </summary>
		private static void LogCancelKeyPress()
		{
			LogExitCode(1, "CancelKeyPress");
			Telemetry.StopRecording();
		}

		/// <summary>
		/// Records the exit code and the exception type name as one object.
		/// </summary>
		private static void LogExitCode(int exitCode, string exceptionName)
		{
			var report = new { ExitCode = exitCode, ExceptionName = exceptionName };
			Telemetry.RecordObject("NIWS_CLI_EXIT_ERROR", report, "]PabJVXLbX[OaYYa");
		}

		/// <summary>
		/// Records the verb path joined with spaces, e.g. "https enable".
		/// </summary>
		private static void LogParsedCommand(ParsedCommand<Options> parsedCmd)
		{
			var verbs = string.Join(" ", parsedCmd.Verbs);
			Telemetry.Record("NIWS_CLI_VERBS", verbs, "]PabJVX]OaI]");
		}
	}
}
