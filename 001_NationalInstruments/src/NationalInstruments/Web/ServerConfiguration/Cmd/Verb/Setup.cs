/*
 * Applies the command-line "setup" options to the guided-setup wizard view model, one page at a
 * time, for a single preset. The preset handler runs page helpers in the order the wizard presents
 * its pages. Each helper checks the selected page type with CurrentWizardPage, fills the page from
 * arguments or console prompts, and advances with MoveNextPage, which turns a validation failure
 * into a ConfigurationErrorException. FinishWizard then shows the summary and commits. Disposables
 * returned by the certificate install and export helpers are held in _messageHandlers until the
 * command object is disposed, which happens after the wizard finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Setup.Preset;
using NationalInstruments.Web.ServerConfiguration.ViewModels.Tls;
using Props = NationalInstruments.Web.ServerConfiguration.Cmd.Properties.Resources;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	/// <summary>
	/// Implements the "setup" command.
	/// </summary>
	internal sealed class Setup : VerbBase, IDisposable
	{
		/// <summary>
		/// Parsed command giving access to options, console output, error output and interactive
		/// input.
		/// </summary>
		private readonly ParsedCommand<SetupOptions> _cmd;
		/// <summary>
		/// Disposables returned by CommonCommands.InstallExisting and ExportCertificate; kept alive
		/// through FinishWizard and released by Dispose.
		/// </summary>
		private readonly List<IDisposable> _messageHandlers;
		/// <summary>
		/// Created in the constructor; every helper reads and advances its SelectedPage, so helpers
		/// must run in page order.
		/// </summary>
		private readonly ISetupWizardViewModel _wizard;

		/// <summary>
		/// Runs the "setup" verb.
		/// </summary>
		public static void RunSetupCommand(ParsedCommand<SetupOptions> cmd, IServerConfiguration config)
		{
			// The using block disposes the collected handlers even when RunWizard throws a
			// configuration or cancellation error.
			using (Setup command = new Setup(cmd, config))
			{
				command.RunWizard();
			}
		}

		private Setup(ParsedCommand<SetupOptions> cmd, IServerConfiguration config)
			: base(cmd.Command, cmd.Options, config)
		{
			_cmd = cmd;
			_messageHandlers = new List<IDisposable>();
			_wizard = VM.CreateSetupWizard(true);
		}

		private void RunWizard()
		{
			// PublicNetworkVerb and SecureRemoteVerb share one handler and differ only in the
			// preset passed (SecureLan vs SecureRemote).
			_cmd.HandleVerbs(
				o => HandleInsecureRemotePreset(o.InsecureRemoteVerb),
				o => HandleSecureRemotePreset(o.PublicNetworkVerb, PresetType.SecureLan),
				o => HandleSecureRemotePreset(o.SecureRemoteVerb, PresetType.SecureRemote),
				o => HandleSimpleLocalPreset(o.SimpleLocalVerb)
				);

			// Reached only after a preset handler has walked the wizard to its summary page; the
			// success line is suppressed in non-interactive mode.
			FinishWizard();

			if (!_cmd.Options.NoInteractive)
			{
				_cmd.Command.Output.WriteLine(Props.SetupSuccessful);
			}
		}

		/// <summary>
		/// The "as" cast yields null when the selected page is of another type, for example when a
		/// helper runs out of order; that becomes an internal-error exception naming the step from
		/// description.
		/// </summary>
		private TPage CurrentWizardPage<TPage>(string description)
			where TPage : class, IPageViewModel
		{
			TPage page = _wizard.SelectedPage as TPage;
			if (page == null)
			{
				throw new InvalidOperationException(string.Format(
					Props.InternalErrorException_Message,
					"Guided setup in unexpected state, unable to " + description));
			}
			return page;
		}

		/// <summary>
		/// A false result means the current page failed validation; its ValidationError becomes the
		/// message of the exception that aborts the command.
		/// </summary>
		private void MoveNextPage()
		{
			if (!_wizard.MoveToNextPage(true))
			{
				throw new ConfigurationErrorException(_wizard.SelectedPage.ValidationError);
			}
		}

		private void SelectPreset(PresetType preset)
		{
			// Select preset and move to next page
			CurrentWizardPage<SelectPresetPageViewModel>("select preset").Preset = preset;
			MoveNextPage();
		}

		/// <summary>
		/// The ref flags come back holding the page's final provider state, which lets callers
		/// decide whether the Windows administrator page follows. If either flag is given, both are
		/// applied and a missing one counts as false. For example, enableWindows=true with
		/// enableFile=null disables the file provider. If both are null, the page's own defaults
		/// stand.
		/// </summary>
		private void SelectAuthenticationProviders(
			ref bool? enableFile, ref bool? enableWindows,
			string passwordArgument, string argumentName)
		{
			// Ensure we're at the correct page
			SelectAuthenticationPageViewModel page = 
				CurrentWizardPage<SelectAuthenticationPageViewModel>("select authentication providers");
		
			// Get provider argument values
			if (enableFile != null || enableWindows != null)
			{
				page.IsFileProviderEnabled = enableFile == true;
				page.IsWindowsProviderEnabled = enableWindows == true;
			}
			// Writes the resolved state back so a null argument reports the page default rather
			// than null.
			enableFile = page.IsFileProviderEnabled;
			enableWindows = page.IsWindowsProviderEnabled;

			// If the file auth provider is enabled we need an administrator password
			if (page.IsFileProviderEnabled)
			{
				// Read administrator password
				string adminPassword = CommonCommands.ReadPasswordInsecure(
					_cmd.Command, _cmd.Options.NoInteractive, passwordArgument, argumentName, Props.AdminPasswordName,
					false, true);
				// The same value goes into password and confirmation, so the page sees them agree.
				page.AdminPassword = adminPassword;
				page.ConfirmAdminPassword = adminPassword;
			}

			MoveNextPage();
		}

		/// <summary>
		/// Used by the insecure preset, whose password is read before any page is selected.
		/// </summary>
		private void EnterAdminPassword(string password)
		{
			// Ensure we're at correct page
			AdminPasswordPageViewModel page = 
				CurrentWizardPage<AdminPasswordPageViewModel>("enter admin password");

			// Set password
			page.AdminPassword = password;
			page.ConfirmAdminPassword = password;

			MoveNextPage();
		}

		private void SelectWindowsAdministrators(
			bool? groupArgument, IEnumerable<string> users)
		{
			// Ensure we're at correct page
			AdminUsersPageViewModel page =
				CurrentWizardPage<AdminUsersPageViewModel>("select Windows administrator accounts");

			// Determine if the administrators group should be enabled
			if (!groupArgument.HasValue && !_cmd.Options.NoInteractive)
			{
				_cmd.Command.Output.Write(Props.SetupWindowsAdminGroupPrompt + " [Y,N]? ");
				groupArgument = _cmd.Command.InteractiveInput.ReadChoice("YN") == 'Y';
			}
			if (groupArgument.HasValue)
			{
				page.EnableAdministratorsGroup = groupArgument.Value;
			}

			// Add all user templates
			foreach (string user in users)
			{
				page.AdminUsers.Add(user);
			}

			MoveNextPage();
		}

		// Note the first string array is null when --cert is not specified.
		private void GenerateCertificate(string[] mode, string[] selfSignedNames, int selfSignedKeyLength,
			bool? selfSignedTrust, string installedKeyPath, string installedCertPassword, 
			string[] replaceMode)
		{
			// Select certificate page
			string certPath = null;
			// Accepted mode forms, case-insensitive: ["keep"] gives Omitted, ["generate"] gives
			// SelfSigned, and ["install", path] gives Existing with certPath = path. For example,
			// ["install"] alone fails with the requires-path error, and ["keep","x"] fails with
			// the extra-argument error.
			TlsCertificatePageViewModel page = CurrentWizardPage<TlsCertificatePageViewModel>("select certificate");
			if (mode != null)
			{
				// Certificate modes explicitly provided. Parse them.
				if (mode.Length == 0)
				{
					throw new ConfigurationErrorException(string.Format(
						Props.SetupCertificateModeMissingError_Mode1_Mode2_Mode3, "keep", "generate", "install"));
				}
				if (mode[0].Equals("keep", StringComparison.OrdinalIgnoreCase))
				{
					// Keep mode with argument is an error
					if (mode.Length > 1)
					{
						throw new ConfigurationErrorException(string.Format(
							Props.SetupCertificateModeExtraArgumentError_Mode, "keep"));
					}
					page.PageData.Mode = TlsMode.Omitted;
				}
				else if (mode[0].Equals("generate", StringComparison.OrdinalIgnoreCase))
				{
					// Generate mode with argument is an error
					if (mode.Length > 1)
					{
						throw new ConfigurationErrorException(string.Format(
							Props.SetupCertificateModeExtraArgumentError_Mode, "generate"));
					}
					page.PageData.Mode = TlsMode.SelfSigned;
				}
				else if (mode[0].Equals("install", StringComparison.OrdinalIgnoreCase))
				{
					if (mode.Length == 1)
					{
						throw new ConfigurationErrorException(string.Format(
							Props.SetupCertificateModeRequiresPathError_Mode, "install"));
					}
					if (mode.Length > 2)
					{
						throw new ConfigurationErrorException(string.Format(
							Props.SetupCertificateModeExtraArgumentError_Mode, "install"));
					}
					page.PageData.Mode = TlsMode.Existing;
					certPath = mode[1];
				}
				else
				{
					throw new ConfigurationErrorException(string.Format(
						Props.SetupCertificateModeInvalid_Mode, mode[0]));
				}
			}
			else if (!_cmd.Options.NoInteractive && page.PageData.Mode == TlsMode.Omitted)
			{
				// Omitted mode requires confirmation from the user.
				_cmd.Command.Output.Write(Props.SetupKeepCertificatePrompt_Subject + " [Y,N]? ",
					page.PageData.CertName);
				if (_cmd.Command.InteractiveInput.ReadChoice("YN") == 'N')
				{
					page.PageData.Mode = TlsMode.SelfSigned;
				}
			}

			// Both the SelfSigned and Existing branches register an export handler in
			// _messageHandlers, and Existing also registers its install handler; Omitted registers
			// nothing.
			if (page.PageData.Mode == TlsMode.SelfSigned)
			{
				// Generate self-signed certificate
				// Enter the advanced options if the default subject names were not accepted.
				if (!page.IsCustomizingNames)
				{
					// The command is a toggle, so it runs only when customization is off; running
					// it while on would switch it back off.
					page.ToggleNameCustomizationCommand.Execute(null);
				}

				// Generate certificate
				CommonCommands.GenerateSelfSigned(page.PageData, _cmd.Command, _cmd.Options.NoInteractive,
					selfSignedNames, selfSignedKeyLength, selfSignedTrust, "--cert-names");

				// Automatically export certificate if it's specified on the command line
				_messageHandlers.Add(
					CommonCommands.ExportCertificate(_cmd.Command, _cmd.Options.NoInteractive, replaceMode));
			}
			else if (page.PageData.Mode == TlsMode.Existing)
			{
				// Install existing certificate
				_messageHandlers.Add(
					CommonCommands.InstallExisting(page.PageData, _cmd.Command, _cmd.Options.NoInteractive,
						certPath, installedKeyPath, installedCertPassword));

				// Automatically export certificate if it's specified on the command line
				_messageHandlers.Add(
					CommonCommands.ExportCertificate(_cmd.Command, _cmd.Options.NoInteractive, replaceMode));
			}

			MoveNextPage();
		}

		private void SelectPort(string portArgument)
		{
			// Select server port page
			ServerPortPageViewModel page = CurrentWizardPage<ServerPortPageViewModel>("server port");

			// Process the port argument
			if (portArgument == null)
			{
				// Non-interactive with no port argument falls back to the reset command rather
				// than prompting.
				if (_cmd.Options.NoInteractive)
				{
					page.ResetPortCommand.Execute(null);
				}
				else
				{
					// Captured before the loop so blank input restores the port shown in the
					// prompt. The Port setter throws FormatException on bad input, which prints an
					// error and asks again.
					string defaultPort = page.Port;
					bool retry;
					do
					{
						// Read in port, keeping the current one on empty input
						_cmd.Command.Output.Write(Props.SetupPortPrompt_Scheme_Default + " ", page.Scheme, defaultPort);
						string port = _cmd.Command.InteractiveInput.ReadLine();
						if (string.IsNullOrWhiteSpace(port))
						{
							page.Port = defaultPort;
							break;
						}

						retry = false;
						try
						{
							page.Port = port;
						}
						catch (FormatException)
						{
							_cmd.Command.Output.WriteLine(Props.SetupPortInvalidError);
							retry = true;
						}
					} while (retry);
				}
			}
			else if (string.Equals(portArgument, "auto", StringComparison.OrdinalIgnoreCase))
			{
				// Automatically select port
				page.ResetPortCommand.Execute(null);
				_cmd.Command.Output.WriteLine(Props.PortAutoSelected_Port, page.Port);
			}
			else
			{
				// Specify explicit port
				try
				{
					// Same setter as the prompt path, but a bad explicit argument aborts the
					// command instead of retrying.
					page.Port = portArgument;
				}
				catch (FormatException)
				{
					throw new ConfigurationErrorException(Props.SetupPortInvalidException);
				}
			}

			// Check for applicability, which controls whether the check is run or not
			if (page.IsPortConflicted)
			{
				(_cmd.Options.NoInteractive
					? _cmd.Command.ErrorOutput
					: _cmd.Command.Output)
					.WriteLine(Props.SetupPortInUseWarning);

				// A port conflict is only a warning: non-interactive runs write it to error output
				// and continue with the conflicting port, while interactive users may accept an
				// automatic reset.
				if (!_cmd.Options.NoInteractive)
				{
					_cmd.Command.Output.Write(Props.SetupPortResetPrompt + " [Y,N]? ");
					if (_cmd.Command.InteractiveInput.ReadChoice("YN") == 'Y')
					{
						page.ResetPortCommand.Execute(null);
						_cmd.Command.Output.WriteLine(Props.PortAutoSelected_Port, page.Port);
					}
				}
			}

			MoveNextPage();
		}

		/// <summary>
		/// A supplied name is committed through EndEditCurrentServerHost. An empty one is reported
		/// as using the default, printing whatever host the page holds after the edit. With no
		/// argument in non-interactive mode the page is left as is.
		/// </summary>
		private void ConfigureServerName(string nameArgument)
		{
			// Select server name page
			ServerNamePageViewModel page = CurrentWizardPage<ServerNamePageViewModel>("server name");

			// Process the name argument
			if (nameArgument != null)
			{
				page.CurrentServerHost = nameArgument;
				page.EndEditCurrentServerHost();
				if (!_cmd.Options.NoInteractive && nameArgument.Length == 0)
				{
					_cmd.Command.Output.WriteLine(Props.SetupNameUsingDefault_Name, page.CurrentServerHost);
				}
			}
			else if (!_cmd.Options.NoInteractive)
			{
				// Blank input applies the default-host command when it can execute, otherwise
				// keeps the current host. The loop repeats only while CurrentServerHost reports at
				// least one error; other page errors end it.
				string defaultHost = page.CurrentServerHost;
				bool errors;
				do
				{
					// Read in server name
					_cmd.Command.Output.Write(Props.SetupNamePrompt_Name + " ", defaultHost);
					string name = _cmd.Command.InteractiveInput.ReadLine();
					if (string.IsNullOrWhiteSpace(name))
					{
						if (!page.UseDefaultCustomServerHostCommand.CanExecute(null))
						{
							break;
						}
						page.UseDefaultCustomServerHostCommand.Execute(null);
						break;
					}

					// Validate input
					page.CurrentServerHost = name;
					page.EndEditCurrentServerHost();
					if (!page.HasErrors)
					{
						break;
					}

					errors = false;
					foreach (string error in page.GetErrors(nameof(page.CurrentServerHost)))
					{
						errors = true;
						_cmd.Command.Output.WriteLine(Props.Error_Message, error);
					}
				} while (errors);
			}

			MoveNextPage();
		}

		/// <summary>
		/// The argument wins; otherwise interactive users are asked, and non-interactive runs keep
		/// the page default.
		/// </summary>
		private void ConfigureCors(bool? enableCors)
		{
			CorsPageViewModel page = CurrentWizardPage<CorsPageViewModel>("cross-origin resource sharing");
			if (enableCors.HasValue)
			{
				page.IsLocalCorsEnabled = enableCors.Value;
			}
			else if (!_cmd.Options.NoInteractive)
			{
				_cmd.Command.Output.Write(Props.SetupCorsPrompt + " [Y,N]? ");
				page.IsLocalCorsEnabled = _cmd.Command.InteractiveInput.ReadChoice("YN") == 'Y';
			}

			MoveNextPage();
		}

		/// <summary>
		/// Changes VM.TlsSettings directly rather than a wizard page, so it does not advance the
		/// wizard. It does nothing unless the mode is SelfSigned and including the preferred host
		/// is allowed.
		/// </summary>
		private void IncludePreferredHostNameOnCertificate(bool? selfSignedPreferredName)
		{
			// Return if the include preferred host name option is disabled
			if (!VM.TlsSettings.CanIncludePreferredHost || VM.TlsSettings.Mode != TlsMode.SelfSigned)
			{
				return;
			}

			if (selfSignedPreferredName != null)
			{
				VM.TlsSettings.ShouldIncludePreferredHost = selfSignedPreferredName.Value;
			}
			else if (!_cmd.Options.NoInteractive)
			{
				_cmd.Command.Output.Write(Props.SetupCertificateIncludeHostPrompt + " [Y,N]? ");
				VM.TlsSettings.ShouldIncludePreferredHost = _cmd.Command.InteractiveInput.ReadChoice("YN") == 'Y';
			}
		}

		/// <summary>
		/// Interactive runs print every provider's summary entries and, unless the Finish option is
		/// set, require a Y to commit; any other answer cancels. Non-interactive runs commit
		/// directly. A false result from the finish command is treated as an internal error.
		/// </summary>
		private void FinishWizard()
		{
			if (!_cmd.Options.NoInteractive)
			{
				SummaryPageViewModel page = CurrentWizardPage<SummaryPageViewModel>("configuration summary");
				_cmd.Command.Output.WriteLine(Props.SetupConfigurationSummaryHeader);
				foreach (IPageProviderViewModel provider in page.Providers)
				{
					foreach (SummaryEntry entry in provider.FinishSummary)
					{
						_cmd.Command.Output.WriteLine(entry.Description);
					}
				}
				if (!((CommonSetupOptions)_cmd.Options).Finish)
				{
					_cmd.Command.Output.Write(Props.SetupFinishPrompt + " [Y,N]? ");
					if (_cmd.Command.InteractiveInput.ReadChoice("YN") != 'Y')
					{
						throw new ConfigurationErrorException(Props.SetupCanceled);
					}
				}
			}

			// Finish the wizard
			if (!ExecuteAsyncCommand(_wizard.FinishAsyncCommand))
			{
				throw new InvalidOperationException(string.Format(
					Props.InternalErrorException_Message,
					"Guided setup in unexpected state, unable to finish"));
			}
		}

		/// <summary>
		/// Non-interactive use must pass the confirmation option or the command fails before any
		/// page is touched. The password is read up front, then pages are filled in preset order.
		/// </summary>
		private void HandleInsecureRemotePreset(InsecureRemoteSetupOptions options)
		{
			// Display warning
			if (!options.NoInteractive)
			{
				_cmd.Command.Output.WriteLine(Props.SetupInsecureWarning);
				_cmd.Command.Output.WriteLine();
			}

			// Confirm unless --yes or --no-interactive confirm
			if (!options.Confirm)
			{
				if (options.NoInteractive)
				{
					throw new ConfigurationErrorException(string.Format(
						Props.SetupInsecureMustConfirmError_Arg, "--yes"));
				}
				_cmd.Command.Output.Write(Props.SetupInsecureConfirmPrompt + " [Y,N]? ");
				if (_cmd.Command.InteractiveInput.ReadChoice("YN") != 'Y')
				{
					throw new ConfigurationErrorException(Props.SetupCanceled);
				}
			}

			string adminPassword = CommonCommands.ReadPasswordInsecure(
				_cmd.Command, options.NoInteractive, options.AdminPassword, "--admin-pass",
				Props.AdminPasswordName, false, true);

			SelectPreset(PresetType.InsecureRemote);
			EnterAdminPassword(adminPassword);
			SelectPort(options.Port);
			ConfigureServerName(options.PreferredHostName);
		}

		/// <summary>
		/// The Windows administrator page is visited only when the provider page ends with Windows
		/// enabled, whether set by argument or by page default. The preferred-host choice comes
		/// last because it depends on the certificate mode chosen earlier.
		/// </summary>
		private void HandleSecureRemotePreset(SecureRemoteSetupOptions options, PresetType preset)
		{
			// Grab provider arguments
			bool? enableFile = options.AuthnManaged;
			bool? enableWindows = options.AuthnWindows;

			SelectPreset(preset);

			SelectAuthenticationProviders(ref enableFile, ref enableWindows,
				options.ManagedAdminPassword, "--admin-pass");

			if (enableWindows == true)
			{
				SelectWindowsAdministrators(
					options.WindowsAdminGroup, options.WindowsAdminUsers ?? Enumerable.Empty<string>());
			}

			GenerateCertificate(
				options.CertificateMode, options.SelfSignedNames, options.SelfSignedKeyLength,
				options.SelfSignedTrust, options.InstallKeyPath, options.InstallCertPassword,
				options.CertificateReplaceMode);
			SelectPort(options.Port);
			ConfigureServerName(options.PreferredHostName);
			IncludePreferredHostNameOnCertificate(options.SelfSignedPreferredName);
		}

		/// <summary>
		/// Unlike the secure presets, there is no certificate step; CORS is configured after the
		/// port.
		/// </summary>
		private void HandleSimpleLocalPreset(SimpleLocalSetupOptions options)
		{
			// Grab argument values
			bool? enableFile = options.AuthnManaged;
			bool? enableWindows = options.AuthnWindows;

			SelectPreset(PresetType.SimpleLocal);

			SelectAuthenticationProviders(ref enableFile, ref enableWindows,
				options.ManagedAdminPassword, "--admin-pass");

			if (enableWindows == true)
			{
				SelectWindowsAdministrators(
				options.WindowsAdminGroup, options.WindowsAdminUsers ?? Enumerable.Empty<string>());
			}

			SelectPort(options.Port);
			ConfigureCors(options.Cors);
		}

		/// <summary>
		/// Clearing the list after disposal keeps a second Dispose call from disposing the handlers
		/// again.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (IDisposable msgHandler in _messageHandlers)
				{
					msgHandler.Dispose();
				}
				_messageHandlers.Clear();
			}
		}

		/// <summary>
		/// Releases resources used by this class.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}
	}
}
