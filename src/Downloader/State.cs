/*
 * Life-cycle states of a download; each finished file reports Complete or Cancelled.
 */
namespace ModDownloader.Downloader {
    public enum State {
        NotStarted,
        Downloading,
        Cancelled,
        Complete
    }
}
