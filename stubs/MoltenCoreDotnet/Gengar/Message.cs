// Stand-in for the maker's named-pipe request library (MoltenCoreDotnet.Gengar): the message that
// crosses the pipe, one JSON line each.
namespace MoltenCoreDotnet.Gengar {
    public enum MethodEnum { MethodGet, MethodPost, MethodPut, MethodDelete }

    public class Message {
        public Message () {
        }

        public Message (Error error, string body) {
            Error = error;
            Body = body;
        }

        /// <summary>
        /// A reply carries the Id of its request.
        /// </summary>
        public int Id { get; set; }
        public bool IsReply { get; set; }
        public MethodEnum Method { get; set; }
        public string Api { get; set; }
        public Error Error { get; set; }
        public string Body { get; set; }
    }

    public class Error {
        public Error (int code, string message) {
            Code = code;
            Message = message;
        }

        public int Code { get; set; }
        public string Message { get; set; }

        public static Error Zero () {
            return new Error (0, "");
        }
    }

    public class SingleEntity<T> {
        public T Entity { get; set; }
    }
}
