/*
 * One file of a mod as read from JSON: a relative path, a source URL, the expected MD5 and the
 * size. GetPath turns the relative path into a location under a base folder and rejects any that
 * resolve outside it; IsValid and Download both go through it. Download turns the asynchronous
 * WebClient transfer into a blocking call by waiting on a monitor that the completion handler
 * pulses. It also relays progress, with a speed figure that is refreshed at most once a second.
 * Cancel only sets a flag, which changes what Download returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ModDownloader.Downloader {
    public class ModFile {
        /// <summary>
        /// Start of the current speed sample; set when a transfer begins and each time a new speed
        /// is computed.
        /// </summary>
        private DateTime _lastUpdate;
        private long _lastBytes;
        /// <summary>
        /// Last computed bytes per second, reported with every progress event until the next
        /// sample.
        /// </summary>
        private long _currentSpeed;
        /// <summary>
        /// Set by Cancel and never cleared here, so every later Download call that reaches the
        /// transfer returns false.
        /// </summary>
        private bool _cancel;

        public event FileDownloadingEventHandler FileDownloadingEvent;

        [JsonProperty(PropertyName = "file")]
        public string File { get; set; }
        [JsonProperty(PropertyName = "url")]
        public Uri Url { get; set; }
        [JsonProperty(PropertyName = "md5")]
        public string Md5 { get; set; }
        [JsonProperty(PropertyName = "size")]
        public long Size { get; set; }

        public string GetPath(string basepath) {
            List<string> pathParts = new List<string> { basepath };
            // Splits on both kinds of slash, so paths written with either separator are combined
            // using the platform's own.
            pathParts.AddRange(File.Split('\\', '/'));

            string path = System.IO.Path.Combine(pathParts.ToArray());
            // Rejects entries, such as rooted paths or ones with '..' segments, that would land
            // outside the base folder.
            if (!IsInside(basepath, path)) {
                throw new InvalidDataException("Invalid file path: " + File);
            }

            return path;
        }

        private static bool IsInside(string basepath, string path) {
            // The root gets exactly one trailing separator, so a sibling that merely shares the
            // prefix does not count as inside: with base 'C:\mods\a', 'C:\mods\ab\x' fails. An
            // empty base means the current directory.
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basepath) ? "." : basepath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With quick set, only the length is compared with Size; otherwise the file's MD5 is
        /// compared with Md5.
        /// </summary>
        public bool IsValid(string basepath, bool quick = false) {
            if (!System.IO.File.Exists(GetPath(basepath))) {
                return false;
            }

            if (quick) {
                FileInfo fileInfo = new FileInfo(GetPath(basepath));
                return (fileInfo.Length == Size);
            }

            using (MD5 md5 = MD5.Create()) {
                using (FileStream stream = System.IO.File.OpenRead(GetPath(basepath))) {
                    // The hex digest has its dashes removed and is lower-cased, then compared
                    // case-sensitively, so Md5 must hold lowercase hex to match.
                    string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", String.Empty).ToLower();
                    return (Md5 == hash);
                }
            }
        }

        public bool Download(WebClient client, string basepath, bool bypasscache = false) {
            string destination = GetPath(basepath);
            string url = Url.ToString();
            if (bypasscache) {
                // Appends whole seconds since the Unix epoch after a '?', so retries in different
                // seconds request distinct URLs.
                url += "?" + ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            }

            // A file that already hashes correctly is kept and counts as success without any
            // network call, at the cost of hashing the whole file.
            if (IsValid(basepath)) {
                return true;
            }

            string directory = System.IO.Path.GetDirectoryName(destination);
            if ((directory != null) && !Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            // A stale or partial copy is removed before the transfer writes the destination.
            if (System.IO.File.Exists(destination)) {
                System.IO.File.Delete(destination);
            }

            // Handlers are attached for each call and detached after the wait, so a shared client
            // reports only to the file currently transferring.
            client.DownloadProgressChanged += HandleDownloadProgress;
            client.DownloadFileCompleted += HandleDownloadComplete;

            // The fresh lock object travels as UserState to the completion handler, which pulses
            // it. The lock is taken before the transfer starts, so the pulse cannot arrive before
            // Wait has released the lock.
            object syncObject = new object();
            lock (syncObject) {
                client.DownloadFileAsync(new Uri(url), destination, syncObject);
                _lastUpdate = DateTime.Now;
                // Blocks until the transfer completes, fails or is cancelled. Transfer errors are
                // not inspected here, so the caller's hash check decides success.
                System.Threading.Monitor.Wait(syncObject);
            }

            client.DownloadProgressChanged -= HandleDownloadProgress;
            client.DownloadFileCompleted -= HandleDownloadComplete;

            // False only if Cancel was called; a failed transfer still returns true.
            return !_cancel;
        }

        public void Cancel() {
            _cancel = true;
        }

        private void HandleDownloadProgress(object sender, DownloadProgressChangedEventArgs e) {
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now - _lastUpdate;

            // Speed is recomputed only once a full second has passed: 500000 more bytes after 2
            // seconds gives 250000 bytes per second.
            if (timeSpan.TotalSeconds >= 1) {
                _currentSpeed = (long)((e.BytesReceived - _lastBytes) / timeSpan.TotalSeconds);
                _lastBytes = e.BytesReceived;
                _lastUpdate = now;
            }

            // Raised on every progress callback, with BytesTotal taken from the declared Size.
            if (FileDownloadingEvent != null) {
                FileDownloadingEvent(new FileDownloadingEventArgs {
                    File = this,
                    BytesReceived = e.BytesReceived,
                    BytesTotal = Size,
                    Speed = _currentSpeed
                });
            }
        }

        /// <summary>
        /// Taking the lock waits until Download's Wait has released it, so the pulse always reaches
        /// the waiting thread.
        /// </summary>
        private static void HandleDownloadComplete(object sender, AsyncCompletedEventArgs e) {
            lock (e.UserState) {
                System.Threading.Monitor.Pulse(e.UserState);
            }
        }
    }
}
