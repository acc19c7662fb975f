using System;
using System.IO;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.ViewModels;

namespace NationalInstruments.Web.ServerConfiguration
{
    /// <summary>The configuration of one web server root.</summary>
    public interface IServerConfiguration : IDisposable
    {
        /// <summary>Gets the folders of the root.</summary>
        ServerPaths Paths { get; }

        /// <summary>
        /// Loads the root's configuration on the first call and returns the same view model
        /// after; null when the root has none and new ones are not wanted.
        /// </summary>
        IMainWindowViewModel Load(bool deferRefresh);
    }

    /// <summary>
    /// The configuration of the root at a base path, or of the global server when the path is
    /// null: the root named by the environment variable <see cref="GlobalRootVariable"/>.
    /// </summary>
    public sealed class ServerConfiguration : IServerConfiguration
    {
        /// <summary>The environment variable naming the global server's root.</summary>
        public const string GlobalRootVariable = "NIWS_SERVER_ROOT";

        private readonly bool _returnNewWhenNoFileAvailable;
        private MainWindowViewModel _viewModel;

        public ServerConfiguration(string basePath, bool returnNewWhenNoFileAvailable)
        {
            basePath = basePath ?? Environment.GetEnvironmentVariable(GlobalRootVariable);
            if (string.IsNullOrEmpty(basePath))
            {
                throw new InvalidOperationException("No server root: give a path or set " + GlobalRootVariable + ".");
            }
            Paths = new ServerPaths(Path.GetFullPath(basePath));
            _returnNewWhenNoFileAvailable = returnNewWhenNoFileAvailable;
        }

        public ServerPaths Paths { get; }

        public IMainWindowViewModel Load(bool deferRefresh)
        {
            if (_viewModel == null)
            {
                if (!File.Exists(Paths.ServerConfFile) && !_returnNewWhenNoFileAvailable)
                {
                    return null;
                }
                _viewModel = new MainWindowViewModel(Paths);
            }
            if (!deferRefresh)
            {
                _viewModel.ServerControl.Refresh();
            }
            return _viewModel;
        }

        public void Dispose()
        {
            _viewModel = null;
        }
    }
}
