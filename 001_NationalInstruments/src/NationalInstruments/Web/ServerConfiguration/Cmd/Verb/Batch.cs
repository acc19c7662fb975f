using NationalInstruments.Web.ServerConfiguration.Models;
using System;
using System.Linq;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
	/// <summary>
	/// Handles the Batch command.
	/// </summary>
	internal class Batch : VerbBase
	{
		#region Fields

		/// <summary>
		/// Verb used to cause the batch to apply any changes it has made.
		/// </summary>
		private const string ApplyCommand = "apply";

		/// <summary>
		/// Kept separately because a batch is not a parsed command; its input stream supplies the
		/// lines to run.
		/// </summary>
		private readonly Command _cmd;
		private readonly BatchOptions _options;
		private readonly IServerConfiguration _config;

		#endregion

		#region Static Constructor

		/// <summary>
		/// Runs the batch command.
		/// </summary>
		/// <param name="options">Common options for the command.</param>
		/// <param name="cmd">Command information.</param>
		/// <param name="config">Server configuration to use.</param>
		public static void RunBatchCommand(BatchOptions options, Command cmd, IServerConfiguration config)
		{
			new Batch(options, cmd, config).Run();
		}

		#endregion

		#region Construction

		/// <summary>
		/// Constructs the batch command.
		/// </summary>
		/// <param name="options">Common options for the command.</param>
		/// <param name="cmd">Command information.</param>
		/// <param name="config">Server configuration to use.</param>
		private Batch(BatchOptions options, Command cmd, IServerConfiguration config) : base(cmd, options, config)
		{
			_cmd = cmd;
			_options = options;
			_config = config;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Parses the lines from a batch file in argument format using the same rules as the standard command line.
		/// </summary>
		/// <param name="commandLine">Command to parse.</param>
		/// <returns>An array of strings suitable to pass to the Main function as the arguments.</returns>
		private string[] ParseArguments(string commandLine)
		{
			// Spaces inside double quotes are kept, all others become separators; the quote
			// characters themselves stay in the arguments. For example a "b c" yields a and "b c".
			var chars = commandLine.ToCharArray();
			var isInQuote = false;

			for (var i = 0; i < chars.Length; i++)
			{
				if (chars[i] == '"') { isInQuote = !isInQuote; }
				if (!isInQuote && chars[i] == ' ') { chars[i] = '\n'; }
			}

			// Consecutive spaces produce empty arguments, since the split does not drop empty
			// entries.
			return new string(chars).Split('\n');
		}

		/// <summary>
		/// Runs the actual batch command.
		/// </summary>
		private void Run()
		{
			// Nested batches are refused because the inner batch would read the same input stream
			// as the outer loop.
			if (_cmd.IsBatchMode) { throw new ConfigurationErrorException(Properties.Resources.RecursiveBatchNotSupported); }
			// Batch commands cannot prompt, since the input stream is already used for command
			// lines.
			if (!_options.NoInteractive) { throw new ConfigurationErrorException(Properties.Resources.InteractiveModeNotSupported); }

			var toCommit = StoreTypes.None;
			var startPath = _options.BasePath;
			var noInteractive = _options.NoInteractive;

			while (true)
			{
				var line = _cmd.Input.ReadLine();

				// End of input ends the batch; changes not followed by an apply line are never
				// committed here.
				if (line == null) { break; }

				if (line == ApplyCommand)
				{
					// Each apply commits only the stores touched since the previous apply and then
					// resets the set, so an apply with nothing pending does nothing.
					if (toCommit != StoreTypes.None)
					{
						Commit(toCommit);
						toCommit = StoreTypes.None;
					}

					continue;
				}

				// The final true marks the command as batch mode, which blocks recursion and lets
				// each command leave its commits to the batch.
				var newCmd = new Command(ParseArguments(line), _cmd.Input, _cmd.InteractiveInput, _cmd.Output, _cmd.ErrorOutput, true);
				var parsedCmd = newCmd.ParseCommand(new Options());
				// Every command gets the batch's base path and non-interactive setting, overriding
				// whatever its own line said.
				parsedCmd.Options.BasePath = startPath;
				parsedCmd.Options.NoInteractive = noInteractive;

				ServerConfigurationCmd.RunParsedCommand(parsedCmd, _config);
				_cmd.Output.WriteLine();
				// Collected after the command runs; a command that throws ends the batch before
				// its stores are recorded.
				toCommit |= parsedCmd.Command.StoreTypesToCommit;
			}
		}
		#endregion
	}
}
