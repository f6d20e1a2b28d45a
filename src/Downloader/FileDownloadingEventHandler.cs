/*
 * Callback for byte-level progress while a single file downloads.
 */
namespace ModDownloader.Downloader {
    public delegate void FileDownloadingEventHandler(FileDownloadingEventArgs eventArgs);
}
