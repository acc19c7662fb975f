// Stand-in for the product's telemetry service. It sends and stores nothing; the key argument of
// Record and RecordObject is kept opaque and never read.
using System;

namespace NationalInstruments.Web.ServerConfiguration.Utility
{
    internal static class Telemetry
    {
        public static IDisposable StartRecording(string session) => new Recording();

        public static void StopRecording()
        {
        }

        public static void Record(string name, string value, string key)
        {
        }

        public static void RecordObject(string name, object value, string key)
        {
        }

        private sealed class Recording : IDisposable
        {
            public void Dispose() => StopRecording();
        }
    }
}
