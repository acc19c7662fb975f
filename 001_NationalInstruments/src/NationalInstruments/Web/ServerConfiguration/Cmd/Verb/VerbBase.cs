/*
 * Base for command-line verbs: it loads the server configuration view model when built, echoes the
 * model's busy text to the command's output unless interactivity is off, and commits changes. In
 * batch mode Commit only gathers store types on the command; otherwise it runs the model's commit
 * command and waits for it. Every wait blocks the calling thread, and a faulted task becomes a
 * ConfigurationErrorException. Results are written as YAML, with booleans shown as yes or no.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CommandLine;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.ViewModels;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
    abstract class VerbBase
    {
        private readonly Command _cmd;

        protected VerbBase(Command cmd, CommonOptions options, IServerConfiguration config)
        {
            _cmd = cmd;
            VM = config.Load(deferRefresh: false);

            // With NoInteractive set no handler is attached, so progress messages are not printed.
            if (!options.NoInteractive)
            {
                VM.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        protected IMainWindowViewModel VM { get; }

        protected void Commit(StoreTypes stores = StoreTypes.All)
        {
            if (_cmd.IsBatchMode)
            {
                // Store flags pile up across calls through the OR, so Commit(A) then Commit(B)
                // leaves A|B on the command.
                _cmd.StoreTypesToCommit |= stores;
            }
            else
            {
                if (VM == null)
                    throw new ObjectDisposedException(GetType().FullName);

                // When CanExecute refuses the commit, the model's CommitIssueText becomes the
                // exception message.
                if (!ExecuteAsyncCommand(VM.CommitAsyncCommand, stores))
                {
                    throw new ConfigurationErrorException(VM.CommitIssueText);
                }
            }
        }

        protected static bool ExecuteAsyncCommand(AsyncCommand.IAsyncCommand asyncCommand, object parameter = null)
        {
            if (!asyncCommand.CanExecute(parameter))
            {
                return false;
            }
            else
            {
                // The call is not awaited; completion and faults are observed through Execution on
                // the next line, which blocks.
                asyncCommand.ExecuteAsync(parameter);
                WaitForTaskCompletion(asyncCommand.Execution);
                return true;
            }
        }

        protected static TResult WaitForTask<TResult>(Task<TResult> task)
        {
            // The task is wrapped so it shares the fault-to-exception handling used for commands,
            // and Result is read only after the wait.
            var notifyCompletion = new AsyncCommand.NotifyTaskCompletion<TResult>(task);
            WaitForTaskCompletion(notifyCompletion);
            return notifyCompletion.Result;
        }

        protected void OutputResult(object result)
        {
            // EmitDefaults keeps members holding default values, such as false or 0, in the
            // output.
            new YamlDotNet.Serialization.SerializerBuilder()
                .EmitDefaults()
                .WithTypeConverter(new BooleanYesNoConverter())
                .Build()
                .Serialize(_cmd.Output, result);
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMainWindowViewModel.BusyText)
                && !string.IsNullOrEmpty(VM.BusyText))
            {
                _cmd.Output.WriteLine(VM.BusyText);
            }
        }

        private static void WaitForTaskCompletion(AsyncCommand.NotifyTaskCompletion completion)
        {
            completion.TaskCompletion.Wait();
            if (completion.IsFaulted)
            {
                // A failure raised through reflection hides the real one, so its inner message is
                // preferred, falling back to the wrapper's message.
                if (completion.InnerException is TargetInvocationException inner)
                {
                    throw new ConfigurationErrorException(inner.InnerException?.Message ?? inner.Message, inner);
                }
                else
                {
                    throw new ConfigurationErrorException(completion.ErrorMessage, completion.InnerException);
                }
            }
        }


        private class BooleanYesNoConverter : YamlDotNet.Serialization.IYamlTypeConverter
        {
            public bool Accepts(Type type)
            {
                return type == typeof(bool);
            }

            public object ReadYaml(YamlDotNet.Core.IParser parser, Type type)
            {
                // The converter is registered only on a serializer, so reading YAML is not
                // supported.
                throw new NotSupportedException();
            }

            public void WriteYaml(YamlDotNet.Core.IEmitter emitter, object value, Type type)
            {
                var b = (bool)value;
                emitter.Emit(new YamlDotNet.Core.Events.Scalar(b ? "yes" : "no"));
            }
        }
    }
}
