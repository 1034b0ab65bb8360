// Stand-in for the membership platform's POS API, which can't be had here.
// Usage: mono PosApi.exe [port] [newest extension version] [folder the update downloads come from]
using System;
using System.IO;
using System.Threading;

namespace PosApi
{
    public static class Program
    {
        // The extension's own Application.version: its type can't be loaded without WPF, so it is
        // repeated here.
        private const string ExtensionVersion = "20240228";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string version = args.Length > 1 ? args[1] : ExtensionVersion;
            string folder = args.Length > 2 ? args[2] : Environment.CurrentDirectory;
            var server = new PosApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), version, folder);
            server.Start(port);
            Console.WriteLine("POS API stand-in on http://127.0.0.1:" + port + "/ (extension version " + version + ", downloads from " + folder + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
