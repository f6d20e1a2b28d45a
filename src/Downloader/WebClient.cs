/*
 * WebClient whose requests get a 2000 ms timeout; Download shares one instance across all files.
 */
using System;
using System.Net;

namespace ModDownloader.Downloader {
    public class WebClient : System.Net.WebClient {
        protected override WebRequest GetWebRequest(Uri uri) {
            WebRequest result = base.GetWebRequest(uri);
            result.Timeout = 2000;

            return result;
        }
    }
}
