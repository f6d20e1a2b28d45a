/*
 * One mod from the list, bound by the UI. Its metadata and files come from JSON, while ModStatus,
 * ProgressStatus and ProgressValue raise change notifications for display. DownloadCommand runs
 * Download, which refuses to start while any mod is downloading and otherwise runs DownloadTask as
 * a long-running task. DownloadTask builds the '@'-prefixed folder beside the executable and turns
 * the Download events into progress text and a percentage. It then calls Start synchronously on
 * that task's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ModDownloader.Downloader;
using ModDownloader.Extensions;
using Newtonsoft.Json;

namespace ModDownloader.JSON {
    public class Mod: ObservableObject {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
        [JsonProperty(PropertyName = "hash")]
		public string Hash { get; set; }
        [JsonProperty(PropertyName = "folder")]
		public string Folder { get; set; }
        [JsonProperty(PropertyName = "download")]
		public Uri DownloadUrl { get; set; }
        [JsonProperty(PropertyName = "version")]
		public string Version { get; set; }
        [JsonProperty(PropertyName = "type")]
		public ModType Type { get; set; }
        [JsonProperty(PropertyName = "workshop")]
		public long Workshop { get; set; }

		public bool Disabled { get; set; }
		/// <summary>
		/// Any positive workshop id marks the mod as a Workshop mod; Data.GetMods filters those
		/// out.
		/// </summary>
		public bool IsSteamMod { get { return Workshop > 0; } }
		public ModStatus ModStatus {
            get { return _modStatus; }
            set {
                _modStatus = value;
                OnPropertyChanged("ModStatus");
            }
		}

        private ModStatus _modStatus;
        private ICommand _downloadCommand;
        private Download _download;

        /// <summary>
        /// Created on first read and cached after that.
        /// </summary>
        public ICommand DownloadCommand { get { return _downloadCommand ?? (_downloadCommand = new CommandHandler(() => Download(), true)); } }
        public string ProgressStatus  { 
            get { return _progressStatus; } 
            set { 
                _progressStatus = value;
                OnPropertyChanged("ProgressStatus");
            } 
        }
        public int ProgressValue  { 
            get { return _progressValue; } 
            set { 
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            } 
        }
        [JsonProperty(PropertyName = "files")]
        public List<ModFile> Files { get; set; } = new List<ModFile>();

        private string _progressStatus = "";
        private int _progressValue;

		public Mod() : base(true) {}

        /// <summary>
        /// The busy check reads every listed mod's ModStatus. This mod is set to Downloading only
        /// later, inside DownloadTask.
        /// </summary>
        private async void Download() {
            if (MainWindowViewModel.Instance.Downloading) {
                MessageBox.Show("Already downloading a mod", "Error");
                return;
            }

            await Task.Factory.StartNew(DownloadTask, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Captured by both handlers: the per-file handler updates them, and the progress handler
        /// adds the current file's received bytes to them.
        /// </summary>
        private void DownloadTask() {
            int filesDone = 0;
            int totalFiles = 0;
            long bytesDone = 0;

            // Download
            try {
                string baseDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string modPath = System.IO.Path.Combine(baseDirectory, "@" + Folder);
                string root = System.IO.Path.GetFullPath(baseDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                // Uses the same one-separator prefix test as ModFile: a Folder that resolves
                // outside the executable's folder, for example through '..' segments, is rejected
                // before any file is touched.
                if (!System.IO.Path.GetFullPath(modPath).StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
                    throw new Exception("Invalid mod folder");
                }
                _download = new Download(this, modPath);
            } catch (Exception ex) {
                MessageBox.Show(string.Format("Error Downloading Mod {0} - {1}", Name, ex.Message), "Error");
                return;
            }

            // The total is read once from the declared sizes and used by both handlers.
            long bytesTotal = _download.TotalSize;
            _download.FileDownloadedEvent += eventArgs => {
                filesDone = eventArgs.FilesDone;
                totalFiles = eventArgs.FilesTotal;
                bytesDone = eventArgs.BytesDone;

                ProgressStatus = String.Format("Progress: {0} files out of {1} files ({2}/{3})", filesDone, totalFiles, bytesDone.ToBytes(1), bytesTotal.ToBytes(1));
                try {
                    // Percentage of declared bytes: 150 of 600 bytes gives 25. With a zero total
                    // the ratio is infinite, its conversion throws, and the catch ignores it.
                    if (bytesDone > 0) {
                        ProgressValue = Convert.ToInt32(Convert.ToDouble(bytesDone) / bytesTotal * 100);
                    }
                } catch {}
            };
            _download.FileDownloadingEvent += eventArgs => {
                // Adds the current file's received bytes to the completed total, so the bar moves
                // within a file; Speed is ModFile's last sample.
                ProgressStatus = String.Format("Progress: {0} files out of {1} files ({2}/{3}) ({4}/s)", filesDone, totalFiles, (bytesDone + eventArgs.BytesReceived).ToBytes(1), bytesTotal.ToBytes(1), eventArgs.Speed.ToBytes(1));
                try {
                    ProgressValue = Convert.ToInt32(Convert.ToDouble(bytesDone + eventArgs.BytesReceived) / bytesTotal * 100);
                } catch {}
            };
            // Raised after the file loop ends without an exception, including a cancellation
            // between files; resets status and progress.
            _download.CompleteEvent += () => {
                ModStatus = ModStatus.Stopped;
                ProgressStatus = "";
                ProgressValue = 0;
                MessageBox.Show("Mod download complete", "Complete");
            };

            // Set before Start, so MainWindowViewModel.Downloading sees this mod as busy.
            ModStatus = ModStatus.Downloading;
            try {
                _download.Start();
            } catch (Exception ex) {
                ModStatus = ModStatus.Stopped;
                MessageBox.Show(ex.Message, "ERROR");
            }
        }
	}
}
