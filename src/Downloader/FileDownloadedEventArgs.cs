/*
 * Snapshot sent after each file validates, with file and byte counts so far and that file's
 * outcome.
 */
namespace ModDownloader.Downloader {
    public class FileDownloadedEventArgs {
		public ModFile File { get; set; }
		public int FilesDone { get; set; }
		public int FilesTotal { get; set; }
        public long BytesDone { get; internal set; }
        public long BytesTotal { get; internal set; }
		public State State { get; set; }
    }
}
