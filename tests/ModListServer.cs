/*
 * Gives each test its own server process and folder. AddFile writes files under Folder/mod/file,
 * which the server picks up on its next request because it builds the list from disk per request.
 * Dispose kills the process, waits for it to exit, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ModDownloader.Tests {
    // Starts the mod-list stand-in (stubs/ModListServer) in its own process on a free loopback port,
    // serving a new temp folder, and removes both again.
    public sealed class ModListServer : IDisposable {
        private readonly Process _process;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public string Url { get; }

        public ModListServer() {
            Directory.CreateDirectory(Folder);

            // Binding port 0 lets the system choose a free port, which is read back and released
            // for the child process to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = "http://127.0.0.1:" + port + "/";
            _process = Process.Start(new ProcessStartInfo {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModListServer.exe"),
                Arguments = port + " \"" + Folder + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints its first line only after its listener has started, so once this
            // read returns, requests made after the constructor find it listening.
            _process.StandardOutput.ReadLine();
        }

        public string AddFile(string mod, string file, string content) {
            string path = Path.Combine(Folder, mod, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose() {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
