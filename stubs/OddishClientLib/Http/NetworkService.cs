// Stand-in for the maker's client library (OddishClientLib.Http): HTTP calls whose replies are JSON
// {code, message, data}, or a file.
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace OddishClientLib.Http {
    public abstract class NetworkService {
        private readonly HttpClient client = new HttpClient ();

        protected abstract void ProcessBeforeSendingRequest (HttpRequestMessage request);

        protected abstract void ProcessAfterReceivedResponse (HttpResponseMessage response, byte[] responseBody);

        /// <summary>
        /// GETs the url and gives the reply's data; an HTTP failure or a nonzero code throws HttpException.
        /// </summary>
        public async Task<T> GetJson<T> (string url) {
            var (response, body) = await Send (new HttpRequestMessage (HttpMethod.Get, url)).ConfigureAwait (false);
            if (!response.IsSuccessStatusCode) {
                throw new HttpException ($"GET {url} failed: {(int)response.StatusCode}");
            }
            var reply = ParseReply (body);
            if (reply.Value<int> ("code") != 0) {
                throw new HttpException (reply.Value<string> ("message"));
            }
            var data = reply["data"];
            return data == null || data.Type == JTokenType.Null ? default (T) : data.ToObject<T> ();
        }

        /// <summary>
        /// POSTs the file as the body, its name in Content-Disposition. A JSON reply gives its code and
        /// message; any other reply is the file that came back, named by its Content-Disposition.
        /// </summary>
        public async Task<FileResponse> PostFile (string url, OddishPath file) {
            var content = new ByteArrayContent (File.ReadAllBytes (file.ToString ()));
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue ("attachment") { FileName = file.Filename () };
            var (response, body) = await Send (new HttpRequestMessage (HttpMethod.Post, url) { Content = content }).ConfigureAwait (false);
            if (response.Content.Headers.ContentType?.MediaType == "application/json") {
                var reply = ParseReply (body);
                return new FileResponse { Code = reply.Value<int> ("code"), Message = reply.Value<string> ("message") };
            }
            if (!response.IsSuccessStatusCode) {
                throw new HttpException ($"POST {url} failed: {(int)response.StatusCode}");
            }
            return new FileResponse {
                FileName = response.Content.Headers.ContentDisposition?.FileName?.Trim ('"'),
                FileStream = new MemoryStream (body)
            };
        }

        private static JObject ParseReply (byte[] body) {
            return JObject.Parse (System.Text.Encoding.UTF8.GetString (body));
        }

        private async Task<(HttpResponseMessage, byte[])> Send (HttpRequestMessage request) {
            ProcessBeforeSendingRequest (request);
            HttpResponseMessage response;
            try {
                response = await client.SendAsync (request).ConfigureAwait (false);
            } catch (HttpRequestException e) {
                throw new HttpException (e.Message, e);
            }
            var body = await response.Content.ReadAsByteArrayAsync ().ConfigureAwait (false);
            ProcessAfterReceivedResponse (response, body);
            return (response, body);
        }
    }
}
