using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>
    /// Makes a root's configuration files from the defaults files its installer ships: each file
    /// in defaults/ gives the file of the same name in conf/.
    /// </summary>
    public sealed class DefaultsManager
    {
        private readonly ServerPaths _paths;

        public DefaultsManager(IServerConfiguration config)
        {
            _paths = config.Paths;
        }

        /// <summary>Creates every missing configuration file; adds new default settings to existing ones when asked.</summary>
        public Task CreateFromDefaultsAsync(bool addNewSettings) =>
            Task.Run(() =>
            {
                foreach (string defaults in Directory.GetFiles(_paths.DefaultsDir))
                {
                    Create(defaults, addNewSettings);
                }
            });

        /// <summary>Does the same for the one defaults file named.</summary>
        public Task CreateDefinesFromDefaultsAsync(string file, bool addNewSettings) =>
            Task.Run(() =>
            {
                string defaults = Path.Combine(_paths.DefaultsDir, file);
                if (!File.Exists(defaults))
                {
                    throw new FileNotFoundException("There is no defaults file " + defaults + ".", defaults);
                }
                Create(defaults, addNewSettings);
            });

        /// <summary>Deletes every configuration file made from a defaults file.</summary>
        public void DeleteNonDefaults()
        {
            foreach (string defaults in Directory.GetFiles(_paths.DefaultsDir))
            {
                DeleteDefaultDefines(Path.GetFileName(defaults));
            }
        }

        /// <summary>Deletes the configuration file made from the named defaults file.</summary>
        public void DeleteDefaultDefines(string file)
        {
            new ConfFile(Path.Combine(_paths.AppSettingsStoreDir, file), false, false).Delete();
        }

        private void Create(string defaultsFile, bool addNewSettings)
        {
            string target = Path.Combine(_paths.AppSettingsStoreDir, Path.GetFileName(defaultsFile));
            if (!File.Exists(target))
            {
                Directory.CreateDirectory(_paths.AppSettingsStoreDir);
                File.Copy(defaultsFile, target);
            }
            else if (addNewSettings)
            {
                var defaults = new ConfFile(defaultsFile, false, true).Load();
                var current = new ConfFile(target, false, true).Load();
                var added = defaults.Keys.Where(k => current[k] == null).ToList();
                foreach (string key in added)
                {
                    current[key] = defaults[key];
                }
                if (added.Count > 0)
                {
                    current.Save();
                }
            }
        }
    }
}
