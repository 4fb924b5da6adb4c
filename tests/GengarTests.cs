using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using MewCommon.GengarEntity;
using MoltenCoreDotnet.Gengar;
using Newtonsoft.Json;
using OddishClientUpdater.Gengar.ServerApi;
using Xunit;

namespace OddishClientUpdater.Tests {
    public class GengarTests {
        private static int connectedCount;

        static GengarTests () {
            Gengar.Gengar.Instance.Init (() => connectedCount++);
        }

        /// <summary>
        /// Connects to the updater's pipe as the downloader does.
        /// </summary>
        private static Connection ConnectDownloader (Router router) {
            var pipe = new NamedPipeClientStream (".", Gengar.Gengar.PipeName, PipeDirection.InOut);
            pipe.Connect (5000);
            return new Connection (pipe, router);
        }

        private static Error Wait<T> (Action<Util.EntityHandler<T>> send) {
            var reply = new TaskCompletionSource<Error> ();
            send ((error, entity) => reply.SetResult (error));
            Assert.True (reply.Task.Wait (5000));
            return reply.Task.Result;
        }

        private static Error Identify (Connection downloader, string appId) {
            return Wait<Identity> (callback => downloader.Create ("/identity", new Identity { AppId = appId }, callback, null));
        }

        [Fact]
        public void OnlyTheDownloadersIdentityIsKeptAndRequestsReachIt () {
            var router = new Router ();
            DownloadTask received = null;
            router.Register ("/download-task", MethodEnum.MethodPost, (connection, request) => {
                received = JsonConvert.DeserializeObject<SingleEntity<DownloadTask>> (request.Body).Entity;
                return new Message (Error.Zero (), request.Body);
            });
            var downloader = ConnectDownloader (router);

            Assert.Equal (0, Identify (downloader, "2").Code);
            Assert.Equal (0, connectedCount);
            Assert.Null (Gengar.Gengar.Instance.GengarConnection);
            Assert.Equal (400, Identify (downloader, "").Code);
            Assert.Equal (400, Identify (downloader, null).Code);

            Assert.Equal (0, Identify (downloader, "1").Code);
            Assert.Equal (1, connectedCount);
            Assert.NotNull (Gengar.Gengar.Instance.GengarConnection);

            var reply = new TaskCompletionSource<DownloadTask> ();
            Gengar.RequestToClient.DownloadTaskService.Create (Gengar.Gengar.Instance.GengarConnection,
                new DownloadTask { BuildId = "42" }, (error, entity) => reply.SetResult (entity));
            Assert.True (reply.Task.Wait (5000));
            Assert.Equal ("42", received.BuildId);
            Assert.Equal ("42", reply.Task.Result.BuildId);
        }

        [Fact]
        public void DownloadTaskUpdatesRaiseTheirEvents () {
            var downloader = ConnectDownloader (new Router ());
            var ended = 0;
            DownloadTaskFailTypeEnum? failType = null;
            DownloadTaskService.StageEventHandler onEnded = () => ended++;
            DownloadTaskService.TaskFailEventHandler onFail = type => failType = type;
            DownloadTaskService.DownloadEnded += onEnded;
            DownloadTaskService.DownloadTaskFail += onFail;
            try {
                Error Update (DownloadTask task) =>
                    Wait<DownloadTask> (callback => downloader.Update ("/download-task", "5", task, callback, null));

                Assert.Equal (0, Update (new DownloadTask { Stage = DownloadStageEnum.DOWNLOAD_END }).Code);
                Assert.Equal (1, ended);
                Assert.Null (failType);

                Update (new DownloadTask { FailType = DownloadTaskFailTypeEnum.NETWORK });
                Assert.Equal (DownloadTaskFailTypeEnum.NETWORK, failType);

                Assert.Equal (400, Update (null).Code);
                Assert.Equal (400, Wait<object> (callback => downloader.Update<object> ("/download-task", "5", new { Stage = "bogus" }, callback, null)).Code);
                Assert.Equal (1, ended);
                Assert.Equal (404, Wait<DownloadTask> (callback => downloader.GetOne ("/download-task", "5", callback, null)).Code);
            } finally {
                DownloadTaskService.DownloadEnded -= onEnded;
                DownloadTaskService.DownloadTaskFail -= onFail;
            }
        }
    }
}
