// Stand-in for the mod-list servers that Data.GetMods reads (first.modlist.example and
// second.modlist.example), which can't be had here. Serves, on 127.0.0.1 at the given port,
// GET /api: the mod list of the given folder, one mod per subfolder, computed from the files
// on disk at each request; and GET of each file's url: that file's bytes. Anything else: 404.
// Usage: ModListServer.exe <port> <folder> [http|https] (https needs a certificate bound to the port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ModDownloader.ModListServer {
    public static class Program {
        public static void Main(string[] args) {
            int port = int.Parse(args[0]);
            string root = Path.GetFullPath(args[1]);
            string prefix = (args.Length > 2 ? args[2] : "http") + "://127.0.0.1:" + port + "/";

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix + ", serving " + root);

            while (true) {
                HttpListenerContext context = listener.GetContext();
                try {
                    Answer(context, root);
                } catch (Exception ex) {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string root) {
            HttpListenerResponse response = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            if (context.Request.HttpMethod != "GET") {
                response.StatusCode = 404;
            } else if (path == "/api") {
                string baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
                Write(response, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { mods = ModList(root, baseUrl) })), "application/json");
            } else {
                string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
                if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file)) {
                    Write(response, File.ReadAllBytes(file), "application/octet-stream");
                } else {
                    response.StatusCode = 404;
                }
            }
        }

        private static List<object> ModList(string root, string baseUrl) {
            List<object> mods = new List<object>();
            foreach (string folder in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal)) {
                string name = Path.GetFileName(folder);
                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                mods.Add(new {
                    id = mods.Count + 1,
                    name,
                    folder = name,
                    version = files.Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(Directory.GetLastWriteTimeUtc(folder)).Max().ToString("yyyy.MM.dd.HHmmss"),
                    type = 0,
                    workshop = 0,
                    files = files.Select(f => FileEntry(f, folder, name, baseUrl)).ToList()
                });
            }
            return mods;
        }

        private static object FileEntry(string path, string folder, string name, string baseUrl) {
            string relative = path.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
            string url = baseUrl + string.Join("/", new[] { name }.Concat(relative.Split('/')).Select(Uri.EscapeDataString));
            using (MD5 md5 = MD5.Create()) {
                using (FileStream stream = File.OpenRead(path)) {
                    return new {
                        file = relative,
                        url,
                        md5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower(),
                        size = stream.Length
                    };
                }
            }
        }

        private static void Write(HttpListenerResponse response, byte[] body, string contentType) {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
