using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NationalInstruments.Web.ServerConfiguration.AsyncCommand
{
    /// <summary>A command whose work runs as a task, watched through <see cref="Execution"/>.</summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>Starts the work; Execution is set before this returns.</summary>
        Task ExecuteAsync(object parameter);

        /// <summary>Gets the watch on the last started work.</summary>
        NotifyTaskCompletion Execution { get; }
    }

    /// <summary>
    /// An async command from a delegate. The work runs on the thread pool, so no UI thread is
    /// needed; a fault is kept in <see cref="Execution"/>, not thrown.
    /// </summary>
    public sealed class AsyncRelayCommand : IAsyncCommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;

        public AsyncRelayCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute ?? (p => true);
        }

        public event EventHandler CanExecuteChanged;

        public NotifyTaskCompletion Execution { get; private set; }

        public bool CanExecute(object parameter) => _canExecute(parameter);

        public Task ExecuteAsync(object parameter)
        {
            Execution = new NotifyTaskCompletion(Task.Run(() => _execute(parameter)));
            return Execution.TaskCompletion;
        }

        public void Execute(object parameter) => ExecuteAsync(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Watches a task: <see cref="TaskCompletion"/> ends with it but never faults.</summary>
    public class NotifyTaskCompletion
    {
        public NotifyTaskCompletion(Task task)
        {
            Task = task;
            TaskCompletion = task.ContinueWith(t => { }, TaskScheduler.Default);
        }

        public Task Task { get; }

        public Task TaskCompletion { get; }

        public bool IsFaulted => Task.IsFaulted;

        /// <summary>Gets the first error of a faulted task.</summary>
        public Exception InnerException => Task.Exception?.InnerException;

        public string ErrorMessage => InnerException?.Message;
    }

    /// <summary>Watches a task with a result.</summary>
    public sealed class NotifyTaskCompletion<TResult> : NotifyTaskCompletion
    {
        public NotifyTaskCompletion(Task<TResult> task)
            : base(task)
        {
        }

        /// <summary>Gets the result once the task has succeeded; the default before or otherwise.</summary>
        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? ((Task<TResult>)Task).Result : default(TResult);
    }
}
