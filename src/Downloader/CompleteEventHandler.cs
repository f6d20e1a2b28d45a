/*
 * Parameterless callback that Download raises after its file loop ends.
 */
namespace ModDownloader.Downloader {
    public delegate void CompleteEventHandler();
}
