/*
 * Handles identity create messages: the body names an AppId, and the AddClient event hands that
 * AppId together with the sending connection to subscribers before the body is echoed back.
 */
using MewCommon.GengarEntity;
using MoltenCoreDotnet.Gengar;
using Newtonsoft.Json;

namespace OddishClientUpdater.Gengar.ServerApi {
    public static class IdentityService {
        public const string EntityUrl = "/identity";
        public delegate void AddClientEventHandler (string appId, Connection conn);
        public static event AddClientEventHandler AddClient;

        /// <summary>
        /// Registers the sending connection under the given AppId. A null or empty AppId is rejected.
        /// </summary>
        public static Message Create (Connection connection, Message request) {
            // Unlike the download-task handler, this has no try/catch, so malformed JSON in the
            // body throws out of Create instead of returning 400.
            var entity = JsonConvert.DeserializeObject<SingleEntity<Identity>>(request.Body);
            if (entity == null || entity.Entity == null || string.IsNullOrEmpty (entity.Entity.AppId)) {
                return new Message (new Error (400, "invaild entity"), "");
            }
            AddClient?.Invoke (entity.Entity.AppId, connection);
            return new Message (Error.Zero (), request.Body);
        }

    }
}
