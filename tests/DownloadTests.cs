/*
 * Runs Download against files served by a ModListServer. It covers Clean on a local folder, a full
 * run that fetches every file, reports progress and deletes unlisted ones, and a run whose served
 * bytes no longer match the listed hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ModDownloader.Downloader;
using ModDownloader.JSON;
using Newtonsoft.Json;
using Xunit;

namespace ModDownloader.Tests {
    public class DownloadTests {
        private static Mod GetMod(ModListServer server, string folder) {
            return JsonConvert.DeserializeObject<Data>(Http.Get(server.Url + "api")).Mods.Single(mod => mod.Folder == folder);
        }

        // as Mod.Download hands DownloadTask on
        private static Task StartTask(Download download) {
            // Start runs on its own long-running task, so an exception it throws faults the task
            // and is rethrown where the test awaits it.
            return Task.Factory.StartNew(download.Start, TaskCreationOptions.LongRunning);
        }

        [Fact]
        public void CleanKeepsListedFilesAndRemovesTheRest() {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The listed name uses a backslash while the file is written as addons/a.pbo, so Clean
            // is expected to treat both separators as the same path.
            Mod mod = new Mod { Files = { new ModFile { File = "mod.cpp" }, new ModFile { File = "addons\\a.pbo" } } };
            foreach (string file in new[] { "mod.cpp", "addons/a.pbo", "addons/old.pbo", "keys/old.key" }) {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, file)));
                File.WriteAllText(Path.Combine(path, file), file);
            }
            try {
                new Download(mod, path).Clean();

                Assert.True(File.Exists(Path.Combine(path, "mod.cpp")));
                Assert.True(File.Exists(Path.Combine(path, "addons", "a.pbo")));
                Assert.False(File.Exists(Path.Combine(path, "addons", "old.pbo")));
                // keys holds only an unlisted file, so the emptied folder itself is expected to go
                // too.
                Assert.False(Directory.Exists(Path.Combine(path, "keys")));
            } finally {
                Directory.Delete(path, true);
            }
        }

        [Fact]
        public async Task DownloadFetchesEveryFileAndRemovesStrayOnes() {
            using (ModListServer server = new ModListServer()) {
                server.AddFile("ModA", "mod.cpp", "hello\n");
                server.AddFile("ModA", "addons/a.pbo", new string('x', 5000));
                string path = Path.Combine(server.Folder, "@ModA");
                Directory.CreateDirectory(path);
                File.WriteAllText(Path.Combine(path, "stray.pbo"), "old");

                Download download = new Download(GetMod(server, "ModA"), path);
                List<FileDownloadedEventArgs> downloaded = new List<FileDownloadedEventArgs>();
                bool complete = false;
                download.FileDownloadedEvent += eventArgs => downloaded.Add(eventArgs);
                download.CompleteEvent += () => complete = true;
                await StartTask(download);

                Assert.Empty(download.Validate());
                Assert.False(File.Exists(Path.Combine(path, "stray.pbo")));
                Assert.Equal(new[] { 1, 2 }, downloaded.Select(e => e.FilesDone));
                Assert.All(downloaded, e => Assert.Equal(2, e.FilesTotal));
                // 5006 is the 5000 bytes of x plus the 6 bytes of hello and its newline, the sum
                // of both listed sizes.
                Assert.Equal(5006, downloaded.Last().BytesTotal);
                Assert.Equal(5006, downloaded.Last().BytesDone);
                Assert.True(complete);
            }
        }

        [Fact]
        public async Task DownloadFailsWhenTheFileDoesNotMatchItsMd5() {
            using (ModListServer server = new ModListServer()) {
                string served = server.AddFile("ModA", "mod.cpp", "hello\n");
                Mod mod = GetMod(server, "ModA");
                // The list was read before this rewrite, so its md5 and size still describe the
                // old content while the server now serves the new bytes.
                File.WriteAllText(served, "changed\n");

                // ThrowsAsync<Exception> passes only for an exception of exactly that type, not a
                // subclass.
                Exception error = await Assert.ThrowsAsync<Exception>(() => StartTask(new Download(mod, Path.Combine(server.Folder, "@ModA"))));
                Assert.Equal("Error downloading mod.cpp", error.Message);
            }
        }
    }
}
