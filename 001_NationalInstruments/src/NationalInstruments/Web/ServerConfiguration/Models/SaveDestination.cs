using System;
using System.IO;

namespace NationalInstruments.Web.ServerConfiguration.Models
{
    /// <summary>Where saved data goes: a file, or a writer of the data.</summary>
    public sealed class SaveDestination
    {
        private readonly Action<byte[]> _write;

        public SaveDestination(string filePath)
        {
            FilePath = filePath;
            _write = data => File.WriteAllBytes(filePath, data);
        }

        public SaveDestination(Action<byte[]> write)
        {
            _write = write;
        }

        /// <summary>Gets the file; null when the data goes to a writer.</summary>
        public string FilePath { get; }

        public void Save(byte[] data)
        {
            _write(data);
        }
    }
}
