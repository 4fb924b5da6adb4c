/*
 * Handles incoming update messages for download tasks and turns the reported stage and failure
 * type into static events that other code subscribes to. Update deserializes the body as a
 * SingleEntity<DownloadTask>, raises at most one stage event and possibly DownloadTaskFail, and on
 * success echoes the request body back with a zero error. Subscribers must attach before messages
 * arrive, because events with no handlers are skipped silently. Handlers run synchronously inside
 * the try block, so an exception thrown by a subscriber is caught and answered with the same 400
 * reply as a bad body.
 */
using System;
using Newtonsoft.Json;
using MewCommon.GengarEntity;
using MoltenCoreDotnet.Gengar;

namespace OddishClientUpdater.Gengar.ServerApi {
    public static class DownloadTaskService {
        public const string EntityUrl = "/download-task";

        /// <summary>
        /// Stage events carry no data; only the failure event passes the fail type to its handlers.
        /// </summary>
        public delegate void StageEventHandler ();
        public delegate void TaskFailEventHandler (DownloadTaskFailTypeEnum failType);

        public static event StageEventHandler DownloadPreprocessStarted;
        public static event StageEventHandler DownloadPreprocessEnded;

        public static event StageEventHandler DownloadStarted;
        public static event StageEventHandler DownloadEnded;

        public static event StageEventHandler DownloadPostprocessStarted;
        public static event StageEventHandler DownloadPostprocessEnded;

        public static event StageEventHandler DownloadTaskSucceed;
        public static event TaskFailEventHandler DownloadTaskFail;

        /// <summary>
        /// Stage and FailType are checked independently, so one message can raise both a stage
        /// event and DownloadTaskFail. A null entity or a body that fails to deserialize gets a 400 reply.
        /// </summary>
        public static Message Update (Connection connection, Message request) {
            try {
                var entity = JsonConvert.DeserializeObject<SingleEntity<DownloadTask>>(request.Body);
                if (entity == null || entity.Entity == null) {
                    return new Message (new Error (400, "invaild entity"), "");
                }
                // The returned id is not used here, but the call still runs inside the try, so an
                // exception from it produces a 400 reply.
                Util.GetEntityIdFromApi (request.Api);
                if (entity.Entity.Stage.HasValue) {
                    // A stage value that matches no case raises no event, and the message still
                    // gets a success reply.
                    switch (entity.Entity.Stage.Value) {
                        case DownloadStageEnum.PREPROCESS_START:
                            DownloadPreprocessStarted?.Invoke ();
                            break;
                        case DownloadStageEnum.PREPROCESS_END:
                            DownloadPreprocessEnded?.Invoke ();
                            break;
                        case DownloadStageEnum.DOWNLOAD_START:
                            DownloadStarted?.Invoke ();
                            break;
                        case DownloadStageEnum.DOWNLOAD_END:
                            DownloadEnded?.Invoke ();
                            break;
                        case DownloadStageEnum.POSTPROCESS_START:
                            DownloadPostprocessStarted?.Invoke ();
                            break;
                        case DownloadStageEnum.POSTPROCESS_END:
                            DownloadPostprocessEnded?.Invoke ();
                            break;
                        case DownloadStageEnum.SUCCEED:
                            DownloadTaskSucceed?.Invoke ();
                            break;
                    }
                }
                // This check runs whether or not a stage was present, so a message carrying both
                // SUCCEED and a fail type raises both DownloadTaskSucceed and DownloadTaskFail.
                if (entity.Entity.FailType.HasValue) {
                    DownloadTaskFail?.Invoke (entity.Entity.FailType.Value);
                }
            } catch (Exception e) {
                // Exceptions are only logged to the console; the caller sees a generic
                // invalid-entity error without the exception text.
                System.Console.WriteLine ("[DownloadTaskService] Update err: {0}", e.Message);
                return new Message (new Error (400, "invaild entity"), "");
            }
            // The success reply returns the original body unchanged rather than a re-serialized
            // entity.
            return new Message (Error.Zero (), request.Body);
        }

    }
}
