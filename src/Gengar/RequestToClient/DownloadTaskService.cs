/*
 * Thin wrappers that send get, create, update and delete requests for download-task entities over
 * a Connection to the "/download-task" URL, passing the caller's callback straight through.
 */
using System;
using MewCommon.GengarEntity;
using MoltenCoreDotnet.Gengar;
using static MoltenCoreDotnet.Gengar.Util;

namespace OddishClientUpdater.Gengar.RequestToClient {
    public static class DownloadTaskService {
        private const string entityUrl = "/download-task";
        public static void GetOne (Connection connection, string entityId, EntityHandler<DownloadTask> callback) {
            // Only GetOne catches exceptions, and it only logs the message to the console;
            // exceptions from Create, Update and Delete reach the caller.
            try {
                connection.GetOne<DownloadTask> (entityUrl, entityId, callback, null);
            } catch (Exception e) {
                Console.WriteLine ("DownloadService Get err: {0}", e.Message);
            }
        }

        public static void Create (Connection connection, DownloadTask entity, EntityHandler<DownloadTask> callback = null) {
            connection.Create<DownloadTask> (entityUrl, entity, callback, null);
        }

        public static void Update (Connection connection, DownloadTask entity, EntityHandler<DownloadTask> callback = null) {
            // The entity's own EntityId selects which record is updated, so it must be set before
            // calling.
            connection.Update<DownloadTask> (entityUrl, entity.EntityId, entity, callback, null);
        }

        /// <summary>
        /// The callback defaults to null, so callers may fire and forget.
        /// </summary>
        public static void Delete (Connection connection, string entityId, EntityHandler<DownloadTask> callback = null) {
            connection.Delete<DownloadTask> (entityUrl, entityId, callback, null);
        }

    }
}
