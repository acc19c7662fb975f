using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>
    /// A configuration file of "key=value" lines; blank lines and lines starting with '#' are
    /// skipped. Keys keep their order.
    /// </summary>
    public class ConfFile
    {
        private readonly bool _saveAfterLoad;
        private readonly bool _mustExist;
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        /// <param name="path">The file.</param>
        /// <param name="saveAfterLoad">Whether Load writes the file back, creating it when missing.</param>
        /// <param name="mustExist">Whether Load fails on a missing file; else it loads nothing.</param>
        public ConfFile(string path, bool saveAfterLoad, bool mustExist)
        {
            Path = path;
            _saveAfterLoad = saveAfterLoad;
            _mustExist = mustExist;
        }

        public string Path { get; }

        public bool Exists => File.Exists(Path);

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        /// <summary>Gets a value, null when missing; setting null removes the key.</summary>
        public string this[string key]
        {
            get => _entries.Where(e => e.Key == key).Select(e => e.Value).FirstOrDefault();
            set
            {
                int index = _entries.FindIndex(e => e.Key == key);
                if (value == null)
                {
                    if (index >= 0)
                    {
                        _entries.RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    _entries[index] = new KeyValuePair<string, string>(key, value);
                }
                else
                {
                    _entries.Add(new KeyValuePair<string, string>(key, value));
                }
            }
        }

        public ConfFile Load()
        {
            _entries.Clear();
            if (Exists || _mustExist)
            {
                foreach (string line in File.ReadAllLines(Path).Select(l => l.Trim()))
                {
                    int equals = line.IndexOf('=');
                    if (line.Length > 0 && line[0] != '#' && equals > 0)
                    {
                        this[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            if (_saveAfterLoad)
            {
                Save();
            }
            return this;
        }

        public void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllLines(Path, _entries.Select(e => e.Key + "=" + e.Value));
        }

        public void Delete()
        {
            if (Exists)
            {
                File.Delete(Path);
            }
        }
    }
}
