using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// Console input and the app's static state are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrent.Tests
{
    static class Helpers
    {
        /// <summary>
        /// In-process tests keep their app data in a folder of their own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryAppData()
        {
            Environment.SetEnvironmentVariable("APP_DATA_DIR", NewFolder());
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "torrent-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Starts the program as the README does, with its data in dataDir, and types the lines
        /// into its shell; a line "#sleep N" waits N milliseconds, an Action runs in between.
        /// Gives all it printed.
        /// </summary>
        public static string RunApp(string dataDir, string argument, params object[] lines)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Torrent.dll"));
            if (argument != null)
                start.ArgumentList.Add(argument);
            start.Environment["APP_DATA_DIR"] = dataDir;
            var output = new StringBuilder();
            using var process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            foreach (var line in lines)
            {
                if (line is Action action)
                    action();
                else if (((string)line).StartsWith("#sleep "))
                    Thread.Sleep(int.Parse(((string)line).Substring(7)));
                else
                    process.StandardInput.WriteLine(line);
            }
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(60000), "the app did not exit");
            process.WaitForExit();
            lock (output)
                return output.ToString();
        }

        /// <summary>
        /// Serves each request on 127.0.0.1 with the bytes the function gives for its path; gives
        /// the listener and the base address.
        /// </summary>
        public static (HttpListener Server, string Address) Serve(Func<string, byte[]> content)
        {
            var server = new HttpListener();
            var address = string.Format("http://127.0.0.1:{0}/", new Random().Next(20000, 60000));
            server.Prefixes.Add(address);
            server.Start();
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    var context = server.GetContext();
                    context.Response.OutputStream.Write(content(context.Request.Url.AbsolutePath));
                    context.Response.Close();
                }
            });
            return (server, address);
        }

        /// <summary>
        /// Writes a single-file .torrent for the data and gives its path and info hash.
        /// </summary>
        public static (string Path, string Hash) MakeTorrent(string folder, string name, byte[] data, int pieceLength = 16)
        {
            var pieces = new MemoryStream();
            for (int i = 0; i < data.Length; i += pieceLength)
                pieces.Write(SHA1.HashData(data.AsSpan(i, Math.Min(pieceLength, data.Length - i))));
            var info = BEncode(new SortedDictionary<string, object> { ["length"] = (long)data.Length, ["name"] = name, ["piece length"] = (long)pieceLength, ["pieces"] = pieces.ToArray() });
            var path = System.IO.Path.Combine(folder, name + ".torrent");
            File.WriteAllBytes(path, [.. Encoding.ASCII.GetBytes("d4:info"), .. info, (byte)'e']);
            return (path, Convert.ToHexString(SHA1.HashData(info)));
        }

        private static byte[] BEncode(object value)
        {
            switch (value)
            {
                case long number:
                    return Encoding.ASCII.GetBytes("i" + number + "e");
                case string text:
                    return BEncode(Encoding.UTF8.GetBytes(text));
                case byte[] bytes:
                    return [.. Encoding.ASCII.GetBytes(bytes.Length + ":"), .. bytes];
                default:
                    var dictionary = (SortedDictionary<string, object>)value;
                    return [(byte)'d', .. dictionary.SelectMany(p => BEncode(p.Key).Concat(BEncode(p.Value))), (byte)'e'];
            }
        }
    }
}
