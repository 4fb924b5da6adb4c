/*
 * Runs a named-pipe server that routes two request paths and reacts when the client with app id
 * "1" identifies itself. Init registers the routes, subscribes the caller's callback and the
 * identity event, then creates the server on the fixed pipe name. A single lazily created instance
 * holds this state.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using OddishClientLib.Log;
using MoltenCoreDotnet.Gengar;
using Newtonsoft.Json;
using OddishClientUpdater.Gengar.ServerApi;

namespace OddishClientUpdater.Gengar
{
    public class Gengar
    {
        public Gengar()
        {
        }

        private static Gengar instance = null;
        public static Gengar Instance
        {
            get
            {
                // Created on first access; later accesses return the same object.
                if (instance == null)
                {
                    instance = new Gengar();
                }
                return instance;
            }
        }

        private ConcurrentDictionary<string, Connection> appIdToConnMap = new ConcurrentDictionary<string, Connection>();

        private Server gengarServer;

        private Router router = new Router();

        public delegate void EventHandler();

        public void Init(EventHandler OnMewDownloaderConnected)
        {
            // Routes are registered before the server is built, so the router already holds both
            // when it is handed to the server.
            RegisterServerApi();

            MewDownloaderConnected += OnMewDownloaderConnected;

            IdentityService.AddClient += OnAddClient;

            gengarServer = new Server(Gengar.PipeName, router, null);
            gengarServer.ConnectionDisconnected += OnConnectionDisconnected;

            Console.WriteLine("GengarServer init, pipeName is {0}", PipeName);
        }

        public void RegisterServerApi()
        {
            // 这里的/download-task只接受PUT, 表示更新下载任务
            router.Register("/download-task/[0-9]+", MethodEnum.MethodPut, DownloadTaskService.Update);

            // 这里的/identity只接受POST，用于鉴权
            router.Register("/identity", MethodEnum.MethodPost, IdentityService.Create);
        }

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public Server GengarServer
        {
            get
            {
                return gengarServer;
            }
        }

        public Connection GengarConnection;

        private void OnConnectionDisconnected(Connection conn)
        {
            Console.WriteLine("OnConnectionDisconnected");
        }


        private event EventHandler MewDownloaderConnected;

        private const string multiDownloaderAppid = "1";
        private void OnAddClient(string appId, Connection conn)
        {
            // Other app ids are ignored here; a later client with id "1" replaces the stored
            // connection and fires the callback again.
            if (multiDownloaderAppid == appId)
            {
                // Stored before the callback runs, so the callback can read GengarConnection.
                GengarConnection = conn;
                MewDownloaderConnected?.Invoke();
            }
        }

        public const string PipeName = "oddish_updater_pipe";
    }
}
