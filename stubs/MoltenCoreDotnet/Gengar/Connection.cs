// Stand-in for the maker's named-pipe request library (MoltenCoreDotnet.Gengar): one connection
// carries requests both ways, one JSON line per message.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using static MoltenCoreDotnet.Gengar.Util;

namespace MoltenCoreDotnet.Gengar {
    public class Connection {
        private readonly StreamReader reader;
        private readonly StreamWriter writer;
        private readonly Router router;
        private readonly Action<Connection> closed;
        private readonly ConcurrentDictionary<int, Action<Message>> replyHandlers = new ConcurrentDictionary<int, Action<Message>> ();
        private int lastId;

        /// <summary>
        /// Starts reading the open stream at once: requests go through the router and are answered
        /// on the stream, replies go to the callback of their request.
        /// </summary>
        public Connection (Stream stream, Router router, Action<Connection> closed = null) {
            reader = new StreamReader (stream, new UTF8Encoding (false));
            writer = new StreamWriter (stream, new UTF8Encoding (false)) { AutoFlush = true };
            this.router = router;
            this.closed = closed;
            new Thread (Read) { IsBackground = true }.Start ();
        }

        public void GetOne<T> (string url, string id, EntityHandler<T> callback, object options) {
            Send (MethodEnum.MethodGet, url + "/" + id, null, callback);
        }

        public void Create<T> (string url, T entity, EntityHandler<T> callback, object options) {
            Send (MethodEnum.MethodPost, url, new SingleEntity<T> { Entity = entity }, callback);
        }

        public void Update<T> (string url, string id, T entity, EntityHandler<T> callback, object options) {
            Send (MethodEnum.MethodPut, url + "/" + id, new SingleEntity<T> { Entity = entity }, callback);
        }

        public void Delete<T> (string url, string id, EntityHandler<T> callback, object options) {
            Send (MethodEnum.MethodDelete, url + "/" + id, null, callback);
        }

        private void Send<T> (MethodEnum method, string api, SingleEntity<T> body, EntityHandler<T> callback) {
            var request = new Message (null, body == null ? "" : JsonConvert.SerializeObject (body)) {
                Id = Interlocked.Increment (ref lastId), Method = method, Api = api
            };
            if (callback != null) {
                replyHandlers[request.Id] = reply => callback (reply.Error, string.IsNullOrEmpty (reply.Body)
                    ? default (T) : JsonConvert.DeserializeObject<SingleEntity<T>> (reply.Body).Entity);
            }
            Write (request);
        }

        private void Write (Message message) {
            lock (writer) {
                writer.WriteLine (JsonConvert.SerializeObject (message));
            }
        }

        private void Read () {
            try {
                string line;
                while ((line = reader.ReadLine ()) != null) {
                    var message = JsonConvert.DeserializeObject<Message> (line);
                    if (message.IsReply) {
                        if (replyHandlers.TryRemove (message.Id, out var handler)) {
                            handler (message);
                        }
                        continue;
                    }
                    Message reply;
                    try {
                        reply = router.Handle (this, message);
                    } catch (Exception e) {
                        reply = new Message (new Error (500, e.Message), "");
                    }
                    reply.Id = message.Id;
                    reply.IsReply = true;
                    Write (reply);
                }
            } catch (IOException) {
            }
            closed?.Invoke (this);
        }
    }
}
