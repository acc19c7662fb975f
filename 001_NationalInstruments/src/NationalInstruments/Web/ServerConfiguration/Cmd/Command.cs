/*
 * Bundles one command run's raw arguments, its input, interactive input and output writers, and a
 * batch-mode flag. The constructor rejects a null for any of the five reference parameters, so
 * later code can use them without checking.
 */
using NationalInstruments.Web.ServerConfiguration.Models;
using System;
using System.IO;

namespace NationalInstruments.Web.ServerConfiguration.Cmd
{
    internal sealed class Command
    {
        public string[] Arguments { get; }

        public TextReader Input { get; }
        public IInteractiveInput InteractiveInput { get; }
        public TextWriter Output { get; }
        public TextWriter ErrorOutput { get; }

        /// <summary>
        /// This is the only settable property and the constructor does not set it, so it keeps the
        /// type's default value until something assigns it.
        /// </summary>
        public StoreTypes StoreTypesToCommit { get; set; }
        public bool IsBatchMode { get; }

        public Command(string[] args, TextReader input, IInteractiveInput interactive, TextWriter output, TextWriter errorOutput, bool isBatchMode)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (input == null)
                throw new ArgumentNullException(nameof(input));
            if (interactive == null)
                throw new ArgumentNullException(nameof(interactive));
            if (output == null)
                throw new ArgumentNullException(nameof(output));
            if (errorOutput == null)
                throw new ArgumentNullException(nameof(errorOutput));

            Arguments = args;
            Input = input;
            InteractiveInput = interactive;
            Output = output;
            ErrorOutput = errorOutput;
            IsBatchMode = isBatchMode;
        }
    }
}
