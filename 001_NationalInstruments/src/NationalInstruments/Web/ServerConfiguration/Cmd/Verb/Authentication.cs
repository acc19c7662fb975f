using GalaSoft.MvvmLight.Messaging;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.DataStore;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using System;
using System.Linq;
using Res = NationalInstruments.Web.ServerConfiguration.Cmd.Properties.Resources;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	/// <summary>
	/// Handles authentication-related commands.
	/// </summary>
	internal partial class Authentication : VerbBase
	{
		/// <summary>
		/// Holds both the command (for input and output) and the typed options; the base class
		/// receives the same pair.
		/// </summary>
		private readonly ParsedCommand<AuthenticationOptions> _cmd;

		/// <summary>
		/// Runs the specified authentication command.
		/// </summary>
		/// <param name="cmd">Command to be run.</param>
		/// <param name="config">Server configuration to use.</param>
		public static void RunAuthnCommand(ParsedCommand<AuthenticationOptions> cmd, IServerConfiguration config)
		{
			new Authentication(cmd, config).Run();
		}

		private Authentication(ParsedCommand<AuthenticationOptions> cmd, IServerConfiguration config) : base(cmd.Command, cmd.Options, config) { _cmd = cmd; }

		/// <summary> Checks an API key. </summary>
		/// <param name="checkVerb"> Options to control the check. </param>
		private void HandleApiKeyCheck(AuthenticationApiKeyCheckOptions checkVerb)
		{
            // The key comes from the option when supplied, otherwise from a prompt; no
            // confirmation or retry is requested for a check.
            string key = CommonCommands.ReadPasswordInsecure(_cmd.Command, checkVerb.NoInteractive, checkVerb.Key, null, Res.ApiKeyPasswordName, false, false, Res.CheckApiKeyPrompt);

            var valid = WaitForTask(VM.AuthenticationSettings.CheckApiKeyAsync(key, checkVerb.User));
			// An invalid key is reported by throwing, so a valid check prints nothing in
			// non-interactive mode and success is signalled only by the absence of an error.
			if (!valid) { throw new ConfigurationErrorException(Res.CheckApiKeyInvalidError); }

			if (!checkVerb.NoInteractive) { _cmd.Command.Output.WriteLine(Res.CheckApiKeyValidMessage); }
		}

		/// <summary> Checks the number of API keys for a user. </summary>
		/// <param name="checkVerb"> Options to control the check. </param>
		private void HandleApiKeyCheckUser(AuthenticationApiKeyCheckUserOptions checkVerb)
		{
			// Loops until a non-blank user is entered, so an empty or whitespace reply re-prompts;
			// in non-interactive mode a missing user fails at once instead.
			while (string.IsNullOrWhiteSpace(checkVerb.User))
			{
				if (checkVerb.NoInteractive) { throw new ConfigurationErrorException(Res.CheckApiKeyUserRequired); }

				_cmd.Command.Output.Write(Res.CheckApiKeyUserPrompt + " ");
				checkVerb.User = _cmd.Command.InteractiveInput.ReadLine();
			}

			var count = WaitForTask(VM.AuthenticationSettings.CheckApiKeysAsync(checkVerb.User));
			// Zero keys is treated as an error rather than a count, so scripted callers only ever
			// see a positive number.
			if (count == 0) { throw new ConfigurationErrorException(Res.CheckApiKeyUserNoKeysError); }

			// Non-interactive output is the bare count so scripts can parse it; interactive output
			// picks singular or plural wording.
			if (checkVerb.NoInteractive) { _cmd.Command.Output.WriteLine(count); }
			else if (count == 1) { _cmd.Command.Output.WriteLine(Res.CheckApiKeyUserSingleKey); }
			else { _cmd.Command.Output.WriteLine(Res.CheckApiKeyUserMultipleKeys_Num, count); }
		}

		/// <summary> Deletes a specific API key. </summary>
		/// <param name="deleteVerb"> Options to control the delete. </param>
		private void HandleApiKeyDelete(AuthenticationApiKeyDeleteOptions deleteVerb)
		{
            string key = CommonCommands.ReadPasswordInsecure(_cmd.Command, deleteVerb.NoInteractive, deleteVerb.Key, null, Res.ApiKeyPasswordName, false, false, Res.DeleteApiKeyKeyPrompt);

            // A false result means no matching key was found, which is reported rather than
            // thrown.
            var success = WaitForTask(VM.AuthenticationSettings.DeleteApiKeyAsync(key, deleteVerb.User));
			if (success)
			{
				// Changes are stored only after a successful delete, so a miss leaves the data
				// store untouched.
				CommitApiKeyChanges();

				// Non-interactive mode prints "1" or "0" so scripts can tell a deletion from a
				// miss without parsing text.
				_cmd.Command.Output.WriteLine(deleteVerb.NoInteractive ? "1" : Res.DeleteApiKeyDeletedMessage);
			}
			else { _cmd.Command.Output.WriteLine(deleteVerb.NoInteractive ? "0" : Res.DeleteApiKeyNotFoundMessage); }
		}

		/// <summary> Deletes all API keys for a user. </summary>
		/// <param name="deleteVerb"> Options to control the delete. </param>
		private void HandleApiKeyDeleteUser(AuthenticationApiKeyDeleteUserOptions deleteVerb)
		{
			while (string.IsNullOrWhiteSpace(deleteVerb.User))
			{
				if (deleteVerb.NoInteractive) { throw new ConfigurationErrorException(Res.DeleteApiKeyUserRequired); }

				_cmd.Command.Output.Write(Res.DeleteApiKeyUserPrompt + " ");
				deleteVerb.User = _cmd.Command.InteractiveInput.ReadLine();
			}

			int count;
			if (!deleteVerb.All)
			{
				// Check how many keys there are.
				count = WaitForTask(VM.AuthenticationSettings.DeleteApiKeysAsync(deleteVerb.User, 1));

				// Display confirmation prompt if required.
				if (count > 1)
				{
					// With several keys, a single-key request or a run without prompts cannot
					// confirm, so it fails and names the option that deletes them all.
					if (deleteVerb.Single || deleteVerb.NoInteractive)
					{
						throw new ConfigurationErrorException(string.Format(Res.DeleteApiKeyTooManyKeysError_Num_Arg, count, "--all"));
					}

					_cmd.Command.Output.Write(Res.DeleteApiKeyMultiplePrompt_Num + " [Y,N]? ", count);
					// Answering N returns before any commit, so no changes are stored.
					if (_cmd.Command.InteractiveInput.ReadChoice("YN", false) == 'N') { return; }

					// After confirmation the call is repeated without a limit to remove every key;
					// the count it returns replaces the earlier one.
					count = WaitForTask(VM.AuthenticationSettings.DeleteApiKeysAsync(deleteVerb.User));
				}
			}
			else { count = WaitForTask(VM.AuthenticationSettings.DeleteApiKeysAsync(deleteVerb.User)); }

			// A count of zero means nothing was deleted, so nothing is committed.
			if (count > 0)
			{
				CommitApiKeyChanges();

				if (deleteVerb.NoInteractive) { _cmd.Command.Output.WriteLine(count); }
				else if (count == 1) { _cmd.Command.Output.WriteLine(Res.DeleteApiKeyDeletedMessage); }
				else { _cmd.Command.Output.WriteLine(Res.DeleteApiKeyDeletedKeysMessage_Num, count); }
			}
			else { _cmd.Command.Output.WriteLine(deleteVerb.NoInteractive ? "0" : Res.DeleteApiKeyUserHasNoKeysMessage); }
		}

		/// <summary> Generates a new API key. </summary>
		/// <param name="generateVerb"> Options to control the generation. </param>
		private void HandleApiKeyGenerate(AuthenticationApiKeyGenerateOptions generateVerb)
		{
			while (string.IsNullOrWhiteSpace(generateVerb.User))
			{
				if (generateVerb.NoInteractive) { throw new ConfigurationErrorException(string.Format(Res.GenerateApiKeyUserRequiredError_Arg, "--user")); }

				_cmd.Command.Output.Write(Res.GenerateApiKeyUserPrompt + " ");
				generateVerb.User = _cmd.Command.InteractiveInput.ReadLine();
			}

			// Prompt for a display name and whether this is a device key if not supplied in non-interactive mode.
			if (!generateVerb.NoInteractive)
			{
				// Only a null display name triggers the prompt; an empty string supplied as an
				// option is kept as given.
				if (generateVerb.DisplayName == null)
				{
					_cmd.Command.Output.Write(Res.GenerateApiKeyDisplayNamePrompt + " ");
					generateVerb.DisplayName = _cmd.Command.InteractiveInput.ReadLine();
				}

				if (!generateVerb.IsDevice.HasValue)
				{
					_cmd.Command.Output.Write(Res.GenerateApiKeyDevicePrompt_Value1_Value2 + " [D,U]? ", "D", "U");
					// Any answer other than D is taken as a user key.
					generateVerb.IsDevice = (_cmd.Command.InteractiveInput.ReadChoice("DU", false) == 'D');
				}
			}

			// Set inside the prompt handler when the user cancels the replace choice; read after
			// generation to skip the commit and output.
			bool cancel = false;
			ApiKeyReplacementMode mode;
			switch (generateVerb.ReplaceMode)
			{
				case null: mode = ApiKeyReplacementMode.Unspecified; break;
				case "add": mode = ApiKeyReplacementMode.Addition; break;
				case "keep": mode = ApiKeyReplacementMode.KeepExisting; break;
				case "replace": mode = ApiKeyReplacementMode.Replacement; break;
				// An unknown mode fails before any handler is registered or key is generated.
				default: throw new ConfigurationErrorException(string.Format(Res.CertificateExportInvalidModeError_Mode, generateVerb.ReplaceMode));
			}

			// Tell view model how to prompt for replace mode.
			Action<AuthenticationSettingsViewModelMessages.ShowReplaceApiKeyPrompt> replaceApiKeyPromptAction = msg =>
			{
				// The handler runs only when the view model reports existing keys; an explicit
				// mode from the options is passed through without prompting.
				if (mode == ApiKeyReplacementMode.Unspecified)
				{
					if (generateVerb.NoInteractive) { throw new ConfigurationErrorException(string.Format(Res.GenerateApiKeyReplaceModeRequiredError_Arg, "--existing")); }

					if (msg.NumExistingKeys == 1)
					{
						// There is 1 existing key
						_cmd.Command.Output.Write(Res.GenerateApiKeyReplaceKeyPrompt_Value1_Value2_Value3 + " [A,R,K]? ", "A", "R", "K");
					}
					else
					{
						// There are multiple existing keys
						_cmd.Command.Output.Write(Res.GenerateApiKeyReplaceKeysPrompt_Count_Value1_Value2_Value3 + " [A,R,K]? ", msg.NumExistingKeys, "A", "R", "K");
					}

					// The true argument permits a cancel, reported as '\0'.
					switch (_cmd.Command.InteractiveInput.ReadChoice("ARK", true))
					{
						// Returning without calling Execute leaves the choice unanswered; the
						// caller sees the cancel flag afterwards.
						case '\0': cancel = true; return;
						case 'A': mode = ApiKeyReplacementMode.Addition; break;
						case 'R': mode = ApiKeyReplacementMode.Replacement; break;
						case 'K': mode = ApiKeyReplacementMode.KeepExisting; break;
						default: throw new InvalidOperationException(string.Format(Res.InternalErrorException_Message, "Unexpected result from user choice"));
					}
				}

				msg.Execute(mode);
			};
			// Registered before generation starts because the view model sends the prompt message
			// while the generate command runs.
			Messenger.Default.Register<AuthenticationSettingsViewModelMessages.ShowReplaceApiKeyPrompt>(this, AuthenticationSettingsViewModelMessages.Token, replaceApiKeyPromptAction);

			try
			{
				// Generate the new API key.
				VM.AuthenticationSettings.ApiKeyUser = generateVerb.User;
				VM.AuthenticationSettings.ApiKeyDisplayName = generateVerb.DisplayName;
				// Roles are added to the existing collection rather than replacing it.
				if (generateVerb.Roles != null) { foreach (var role in generateVerb.Roles) { VM.AuthenticationSettings.ApiKeyRoles.Add(role); } }
				// When no device choice was given, the view model's current value is left as it
				// is.
				if (generateVerb.IsDevice.HasValue) { VM.AuthenticationSettings.ApiKeyIsDevice = generateVerb.IsDevice.Value; }
				ExecuteAsyncCommand(VM.AuthenticationSettings.GenerateApiKeyAsyncCommand);

				// Finish up.
				if (cancel) { return; }
				// Keeping existing keys produces no new key, so there is nothing to commit or
				// print.
				if (mode != ApiKeyReplacementMode.KeepExisting)
				{
					// The generated key is read before committing so the value printed is the one
					// just created.
					var key = VM.AuthenticationSettings.GeneratedApiKey;
					CommitApiKeyChanges();

					if (generateVerb.NoInteractive) { _cmd.Command.Output.WriteLine(key); }
					else { _cmd.Command.Output.WriteLine(Res.GenerateApiKeyResult_Key, key); }
				}
				else
				{
					if (!generateVerb.NoInteractive) { _cmd.Command.Output.WriteLine(Res.GenerateApiKeyKeepingExisting); }
				}
			}
			finally
			{
				// Unregister so we don't double up the message handler if we run again during this session (such as in Batch mode).
				Messenger.Default.Unregister<AuthenticationSettingsViewModelMessages.ShowReplaceApiKeyPrompt>(this, AuthenticationSettingsViewModelMessages.Token, replaceApiKeyPromptAction);
			}
		}

		/// <summary> Stores any outstanding changes to the server configuration to the data store. </summary>
		private void CommitApiKeyChanges()
		{
			// Only the authentication store is written; other pending changes are left for their
			// own commands.
			Commit(StoreTypes.Authentication);
		}
	}
}
