/*
 * Blocking wrappers over HttpClient. Get returns the response body as text. Post sends
 * form-encoded fields, turns a 401 reply into Http401StatusException and returns the body. Each
 * call creates and disposes its own client.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ModDownloader {
    public static class Http {
        public static string Get(string url) {
            using (HttpClient client = new HttpClient()) {
                Task<string> htmlTask = client.GetStringAsync(url);
                // Wait rethrows a faulted task's errors wrapped in an AggregateException.
                htmlTask.Wait();

                if (htmlTask.IsFaulted && htmlTask.Exception != null) {
                    throw htmlTask.Exception;
                }

                return htmlTask.Result;
            }
        }

        public static string Post(string url, Dictionary<string, string> values) {
            FormUrlEncodedContent content = new FormUrlEncodedContent(values);

            using (HttpClient client = new HttpClient()) {
                Task<HttpResponseMessage> dataTask = client.PostAsync(url, content);
                dataTask.Wait();

                if (dataTask.IsFaulted && dataTask.Exception != null) {
                    throw dataTask.Exception;
                }

                HttpResponseMessage data = dataTask.Result;
                // Only 401 is mapped to an exception; other statuses fall through, and their body
                // is returned as text.
                if (data.StatusCode == HttpStatusCode.Unauthorized) {
                    throw new Http401StatusException();
                }

                Task<string> dataContentTask = data.Content.ReadAsStringAsync();
                dataContentTask.Wait();

                return dataContentTask.Result;
            }
        }
    }
}
