// Stand-in for the web server's service, a host program that is not rebuilt here. It keeps the
// service's state (running or stopped) in the file "service.state" under the server root, so
// start, stop and restart change that state and nothing else.
using System.IO;

namespace NationalInstruments.Web.ServerConfiguration.Models.Services
{
    public sealed class WebServerService
    {
        private readonly string _stateFile;

        public WebServerService(string root)
        {
            _stateFile = Path.Combine(root, "service.state");
        }

        public bool IsRunning => File.Exists(_stateFile) && File.ReadAllText(_stateFile).Trim() == "running";

        public void Start() => Write("running");

        public void Stop() => Write("stopped");

        public void Restart()
        {
            Stop();
            Start();
        }

        private void Write(string state)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_stateFile));
            File.WriteAllText(_stateFile, state);
        }
    }
}
