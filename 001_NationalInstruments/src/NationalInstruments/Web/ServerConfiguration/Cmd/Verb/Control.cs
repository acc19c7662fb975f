using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Services;
using NationalInstruments.Web.ServerConfiguration.ViewModels;
using Res = NationalInstruments.Web.ServerConfiguration.Cmd.Properties.Resources;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	/// <summary>
	/// Handles control-related commands.
	/// </summary>
	internal class Control : VerbBase
	{
		#region Fields
		private readonly ParsedCommand<ControlOptions> _cmd;
		#endregion

		#region Static Constructor

		/// <summary>
		/// Runs the specified control command.
		/// </summary>
		/// <param name="cmd">Command to be run.</param>
		/// <param name="config">Server configuration to use.</param>
		public static void RunControlCommand(ParsedCommand<ControlOptions> cmd, IServerConfiguration config)
		{
			new Control(cmd, config).Run();
		}

		#endregion

		#region Construction

		/// <summary>
		/// Constructs the Control command.
		/// </summary>
		/// <param name="cmd">Command to be run.</param>
		/// <param name="config">Server configuration to use.</param>
		private Control(ParsedCommand<ControlOptions> cmd, IServerConfiguration config) : base(cmd.Command, cmd.Options, config)
		{
			_cmd = cmd;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Handles the specified verbs for control.
		/// </summary>
		private void Run()
		{
			_cmd.HandleVerbs(
				o => HandleDisable(o.DisableVerb),
				o => HandleEnable(o.EnableVerb),
				o => HandleStatus(o.StatusVerb),
				o => HandleStart(o.StartVerb),
				o => HandleStop(o.StopVerb),
				o => HandleRestart(o.RestartVerb));
		}

		/// <summary> Disables use of the Web Server. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleDisable(CommonOptions options)
		{
			if (VM.ServerControl.IsServerEnabled)
			{
				VM.ServerControl.IsServerEnabled = false;
				// Enabling or disabling commits every store, not just the service setting.
				Commit(StoreTypes.All);
			}
		}

		/// <summary> Enables use of the Web Server. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleEnable(CommonOptions options)
		{
			if (!VM.ServerControl.IsServerEnabled)
			{
				VM.ServerControl.IsServerEnabled = true;
				Commit(StoreTypes.All);
			}
			else if (!VM.ServerControl.IsServerRunning)
			{
				// When already enabled, enable also starts a stopped server; a failed start is
				// reported as an error.
				if (!ExecuteAsyncCommand(VM.ServerControl.ControlServerAsyncCommand, ServiceControlModes.Start))
				{
					throw new ConfigurationErrorException(Res.WebServerCannotStart);
				}
			}
		}

		/// <summary> Prints the status of the Web Server. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleStatus(CommonOptions options)
		{
			// Non-interactive output is the two flags, enabled and running, for scripts;
			// interactive output is the status text.
			if (options.NoInteractive) { OutputResult(new TwoColumns<bool, bool>(VM.ServerControl.IsServerEnabled, VM.ServerControl.IsServerRunning)); }
			else { _cmd.Command.Output.WriteLine(Res.WebServerStatus_Status, VM.ServerControl.ServerStatus); }
		}

		/// <summary> Starts the Web Server Service. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleStart(ControlStartOptions options)
		{
			if (!VM.ServerControl.IsServerRunning)
			{
				if (!VM.ServerControl.IsServerEnabled)
				{
					// Starting a disabled server fails unless told to ignore it, in which case it
					// returns without error and prints the message only in interactive mode.
					if (!options.IgnoreDisabled) { throw new ConfigurationErrorException(Res.WebServerCannotStartDisabled); }
					if (!options.NoInteractive) { _cmd.Command.Output.WriteLine(Res.WebServerCannotStartDisabled); }
					return;
				}

				if (!ExecuteAsyncCommand(VM.ServerControl.ControlServerAsyncCommand, ServiceControlModes.Start))
				{
					throw new ConfigurationErrorException(Res.WebServerCannotStart);
				}
			}
			if (!options.NoInteractive) { _cmd.Command.Output.WriteLine(Res.WebServerStatus_Status, VM.ServerControl.ServerStatus); }
		}

		/// <summary> Stops the Web Server Service. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleStop(CommonOptions options)
		{
			// Stopping a server that is not running is not an error; only a failed stop throws.
			if (VM.ServerControl.IsServerRunning && !ExecuteAsyncCommand(VM.ServerControl.ControlServerAsyncCommand, ServiceControlModes.Stop))
			{
				throw new ConfigurationErrorException(Res.WebServerCannotStop);
			}
			if (!options.NoInteractive) { _cmd.Command.Output.WriteLine(Res.WebServerStatus_Status, VM.ServerControl.ServerStatus); }
		}

		/// <summary> Restarts the Web Server Service. </summary>
		/// <param name="options"> Common options for the command. </param>
		private void HandleRestart(ControlStartOptions options)
		{
			if (!VM.ServerControl.IsServerEnabled)
			{
				if (!options.IgnoreDisabled) { throw new ConfigurationErrorException(Res.WebServerCannotRestartDisabled); }
				if (!options.NoInteractive) { _cmd.Command.Output.WriteLine(Res.WebServerCannotRestartDisabled); }
				return;
			}

			// Restart is attempted even when the server is not running; only disabled servers are
			// refused.
			if (!ExecuteAsyncCommand(VM.ServerControl.ControlServerAsyncCommand, ServiceControlModes.Restart))
			{
				throw new ConfigurationErrorException(Res.WebServerCannotRestart);
			}
			if (!options.NoInteractive) { _cmd.Command.Output.WriteLine(Res.WebServerStatus_Status, VM.ServerControl.ServerStatus); }
		}
		#endregion
	}
}
