// Stand-in for the maker's client library (OddishClientLib.Http): a failed HTTP call.
using System;
using System.IO;

namespace OddishClientLib.Http {
    public class HttpException : Exception {
        public HttpException (string message, Exception innerException = null) : base (message, innerException) {
        }
    }

    /// <summary>
    /// The reply to an upload: a nonzero Code with its Message, or the file that came back.
    /// </summary>
    public class FileResponse {
        public int Code { get; set; }
        public string Message { get; set; }
        public string FileName { get; set; }
        public Stream FileStream { get; set; }
    }
}
