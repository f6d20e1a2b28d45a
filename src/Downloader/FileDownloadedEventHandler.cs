/*
 * Callback that Download raises after each file downloads and validates.
 */
namespace ModDownloader.Downloader {
    public delegate void FileDownloadedEventHandler(FileDownloadedEventArgs eventArgs);
}
