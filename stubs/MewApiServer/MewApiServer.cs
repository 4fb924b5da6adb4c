// Stand-in for the Mew API server, for the tests: an HttpListener on 127.0.0.1 that answers the two
// native-db paths. Having no database key, it sends an uploaded file back unchanged.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace MewApiServer {
    public class MewApiServer : IDisposable {
        private readonly HttpListener listener = new HttpListener ();

        /// <summary>
        /// The native-db version held for each build; a build not here has no record.
        /// </summary>
        public ConcurrentDictionary<string, long> Versions { get; } = new ConcurrentDictionary<string, long> ();
        /// <summary>
        /// The name the upgraded file is sent back under; null keeps the uploaded name.
        /// </summary>
        public string UpgradeFileName { get; set; }
        /// <summary>
        /// A nonzero code answers each upgrade with that error.
        /// </summary>
        public int UpgradeErrorCode { get; set; }
        public int UploadCount { get; private set; }

        public MewApiServer (int port) {
            listener.Prefixes.Add ($"http://127.0.0.1:{port}/");
            listener.Start ();
            new Thread (Serve) { IsBackground = true }.Start ();
        }

        private void Serve () {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext ();
                } catch (HttpListenerException) {
                    return;
                }
                var segments = context.Request.Url.AbsolutePath.Trim ('/').Split ('/');
                var response = context.Response;
                if (segments.Length == 2 && segments[0] == "native-db" && context.Request.HttpMethod == "GET") {
                    var data = Versions.TryGetValue (segments[1], out var version) ? new { version } : null;
                    Reply (response, 0, "", data);
                } else if (segments.Length == 3 && segments[0] == "native-db" && segments[2] == "upgrade" && context.Request.HttpMethod == "POST") {
                    Upgrade (context);
                } else {
                    response.StatusCode = 404;
                    Reply (response, 404, "not found", null);
                }
            }
        }

        private void Upgrade (HttpListenerContext context) {
            UploadCount++;
            if (UpgradeErrorCode != 0) {
                Reply (context.Response, UpgradeErrorCode, "native db upgrade fail", null);
                return;
            }
            var file = new MemoryStream ();
            context.Request.InputStream.CopyTo (file);
            var uploadedName = context.Request.Headers["Content-Disposition"]?.Split (new[] { "filename=" }, StringSplitOptions.None)[1].Trim ('"');
            context.Response.AddHeader ("Content-Disposition", $"attachment; filename=\"{UpgradeFileName ?? uploadedName}\"");
            context.Response.ContentType = "application/octet-stream";
            context.Response.OutputStream.Write (file.ToArray (), 0, (int)file.Length);
            context.Response.Close ();
        }

        private static void Reply (HttpListenerResponse response, int code, string message, object data) {
            var body = Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (new { code, message, data }));
            response.ContentType = "application/json";
            response.OutputStream.Write (body, 0, body.Length);
            response.Close ();
        }

        public void Dispose () {
            listener.Close ();
        }
    }
}
