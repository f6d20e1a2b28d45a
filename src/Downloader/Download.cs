/*
 * Downloads every file of a mod into one folder, one after another, and keeps that folder holding
 * only those files. Start first removes stray files with Clean. It then hands each ModFile a
 * shared WebClient, checks the result with a full MD5 check and retries up to six attempts,
 * sleeping a second after each failed check. Byte progress from ModFile is relayed through
 * FileDownloadingEvent, each validated file raises FileDownloadedEvent with running totals, and
 * CompleteEvent fires after the loop. Stop sets a cancelled state that both loops read, and passes
 * cancellation on to the current file and the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModDownloader.JSON;

namespace ModDownloader.Downloader {
    public class Download {
		/// <summary>
		/// Set to Downloading by Start and to Cancelled by Stop; the file loop and the retry loop
		/// both read it to end early.
		/// </summary>
		private State _state;
        private readonly string _path;
        public List<ModFile> Files { get; }
        /// <summary>
        /// Recomputed on every read as the sum of each file's declared Size, not the bytes on disk.
        /// </summary>
        public long TotalSize { get { return Files.Sum(file => file.Size); } }

        public event FileDownloadedEventHandler FileDownloadedEvent;
        public event FileDownloadingEventHandler FileDownloadingEvent;
        public event CompleteEventHandler CompleteEvent;

        private ModFile _currentModFile;
        /// <summary>
        /// One client is shared by all files in a Start call. It is created there, disposed when
        /// the loop ends or a file fails, and used by Stop to cancel the transfer in flight.
        /// </summary>
        private WebClient _client;

        public Download(Mod mod, string path) {
            _path = path;
            Files = mod.Files;
        }

        public void Start() {
            int fileCount = 0;
            _state = State.Downloading;

            // Deletes files under the mod folder that no listed file maps to, before any download
            // begins.
            Clean();

            long currentBytes = 0;
            _client = new WebClient();

            // Once Stop has marked the download cancelled, no further file is taken.
            foreach (ModFile file in Files.TakeWhile(file => _state != State.Cancelled)) {
                if (FileDownloadingEvent != null) {
                    // Forwards the file's byte-level progress to this download's subscribers; it
                    // is detached after the retry loop so handlers do not pile up on the file.
                    file.FileDownloadingEvent += FileDownloadingEvent;
                }

                _currentModFile = file;
                bool got = false;
                int attempts = 0;
                bool completed = false;

                // Every attempt after the first asks ModFile to bypass caches. Success is judged
                // by the full MD5 check below, not by the return value of Download.
                while (!got && (attempts < 6) && (_state != State.Cancelled)) {
                    // False when the file was cancelled. Only the last attempt's value is kept,
                    // and it sets the State reported for the file.
                    completed = file.Download(_client, _path, attempts > 0);
                    attempts++;

                    if (file.IsValid(_path)) {
                        got = true;
                    } else {
                        // Waits a second before retrying a file that is missing or whose hash does
                        // not match.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                file.FileDownloadingEvent -= FileDownloadingEvent;

                // Six failed attempts, or cancellation before a valid copy exists, end the whole
                // download with an exception. Later files are not tried and CompleteEvent is not
                // raised.
                if (!got) {
                    _client.Dispose();
                    throw new Exception("Error downloading " + file.File);
                }

                _currentModFile = null;
                fileCount++;
                if (FileDownloadedEvent != null) {
                    // The running total adds each file's declared Size: files of 100 and 300 bytes
                    // report BytesDone 100 and then 400, with BytesTotal 400.
                    currentBytes += file.Size;
                    FileDownloadedEvent(new FileDownloadedEventArgs {
                        File = file,
                        FilesDone = fileCount,
                        FilesTotal = Files.Count,
                        BytesDone = currentBytes,
                        BytesTotal = TotalSize,
                        State = completed ? State.Complete : State.Cancelled
                    });
                }
            }

            _client.Dispose();
            CompleteEvent?.Invoke();
        }

        public void Stop() {
            _state = State.Cancelled;

            // Marks the file in progress as cancelled; _client is null until Start has run.
            _currentModFile?.Cancel();
            _client?.CancelAsync();
        }

        /// <summary>
        /// Checks only that each file exists with its declared length, without hashing; returns
        /// true for an empty file list.
        /// </summary>
        public bool QuickValidate() {
            return Files.All(f => f.IsValid(_path, true));
        }

        /// <summary>
        /// Runs a full MD5 check on every file and returns the ones that are missing or mismatched,
        /// or an empty list when all match.
        /// </summary>
        public List<ModFile> Validate() {
            return Files.Where(f => !f.IsValid(_path)).ToList();
        }

        public void Clean() {
            if (!Directory.Exists(_path)) {
                return;
            }

            // Each path on disk is compared with the path that every listed file resolves to, and
            // paths that match none are deleted. The match is exact string equality between
            // GetFiles results and GetPath results.
            foreach (string file in Directory.GetFiles(_path, "*.*", SearchOption.AllDirectories).Where(file => !Files.Any(f => f.GetPath(_path) == file))) {
                try {
                    File.Delete(file);
                } catch (Exception ex) {
                    // The first failed delete stops the sweep and is rethrown as DownloadException
                    // wrapping the original error.
                    throw new DownloadException(ex.Message, ex);
                }
            }

            DeleteEmptyDirs(new DirectoryInfo(_path));
        }

        /// <summary>
        /// Unlike Clean, removes every file under the folder whatever the list says, then prunes
        /// the directories.
        /// </summary>
        public void Delete() {
            if (!Directory.Exists(_path)) {
                return;
            }

            foreach (string file in Directory.GetFiles(_path, "*.*", SearchOption.AllDirectories)) {
                try {
                    File.Delete(file);
                } catch (Exception ex) {
                    throw new DownloadException(ex.Message, ex);
                }
            }

            DeleteEmptyDirs(new DirectoryInfo(_path));
        }

        /// <summary>
        /// Works depth-first: children are pruned before their parent, and Refresh makes the parent
        /// see those deletions before its emptiness check. A chain of empty folders therefore
        /// collapses up to and including the folder passed in.
        /// </summary>
        private static void DeleteEmptyDirs(DirectoryInfo tree) {
            foreach (DirectoryInfo subDir in tree.EnumerateDirectories()) {
                DeleteEmptyDirs(subDir);
            }

            tree.Refresh();

            if (!tree.EnumerateFileSystemInfos().Any()) {
                tree.Delete();
            }
        }
	}
}
