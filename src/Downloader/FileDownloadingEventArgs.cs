/*
 * Progress of one file in flight: bytes received, its declared size and bytes per second.
 */
namespace ModDownloader.Downloader {
    public class FileDownloadingEventArgs {
		public ModFile File { get; set; }
        public long BytesReceived { get; set; }
        public long BytesTotal { get; set; }
        public long Speed { get; set; }
	}
}
