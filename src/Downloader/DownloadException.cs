/*
 * An exception that carries a message together with the error that caused it.
 */
using System;

namespace ModDownloader.Downloader {
    [Serializable]
    public class DownloadException : Exception {
        public DownloadException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
