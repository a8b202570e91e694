using System;
using System.IO;
using Windows.Storage;

namespace CommonLib
{
    /// <summary>
    /// Appends each report as one line to telemetry.log in the local folder: time, kind, id and
    /// the texts, tab separated, with line breaks escaped.
    /// </summary>
    public class Telemetry
    {
        private static readonly object sync = new object();
        private readonly string path = Path.Combine(ApplicationData.Current.LocalFolder.Path, "telemetry.log");

        public void ReportError(string errorId, string message, string details)
        {
            this.Write("ERROR", errorId, message, details);
        }

        public void ReportEvent(string eventId, string details)
        {
            this.Write("EVENT", eventId, details);
        }

        private void Write(params string[] fields)
        {
            var line = DateTime.UtcNow.ToString("o") + "\t" + string.Join("\t", Array.ConvertAll(fields, f => (f ?? string.Empty).Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t")));
            lock (sync)
                File.AppendAllText(this.path, line + Environment.NewLine);
        }
    }
}
