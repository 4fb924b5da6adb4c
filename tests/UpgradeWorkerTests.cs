using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using OddishClientLib;
using OddishClientUpdater.NativeDBUpgrade;
using Xunit;

namespace OddishClientUpdater.Tests {
    public class UpgradeWorkerTests : IDisposable {
        private readonly MewApiServer.MewApiServer server;
        private readonly string dataDir = Path.Combine (Path.GetTempPath (), "oddish-test-" + Guid.NewGuid ().ToString ("N"));

        public UpgradeWorkerTests () {
            var listener = new TcpListener (IPAddress.Loopback, 0);
            listener.Start ();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop ();
            server = new MewApiServer.MewApiServer (port);
            server.Versions["b1"] = 3;
            MewCommon.Config.SetMewApiHost ($"http://127.0.0.1:{port}");
            Directory.CreateDirectory (dataDir);
            OddishClientLib.Database.Dir.All = new System.Collections.Generic.List<OddishPath> { new OddishPath (dataDir) };
            SQLitePCL.Batteries_V2.Init ();
        }

        public void Dispose () {
            server.Dispose ();
            Directory.Delete (dataDir, true);
        }

        /// <summary>
        /// A plain SQLite file at the given user_version.
        /// </summary>
        private string CreateDb (string name, long version) {
            var file = Path.Combine (dataDir, name);
            using (var connection = new SqliteConnection ($"Data Source={file};Pooling=False")) {
                connection.Open ();
                var command = connection.CreateCommand ();
                command.CommandText = $"CREATE TABLE t (x); PRAGMA user_version = {version}";
                command.ExecuteNonQuery ();
            }
            return file;
        }

        private static bool IsPlain (string file) {
            return Encoding.ASCII.GetString (File.ReadAllBytes (file), 0, 16) == "SQLite format 3\0";
        }

        [Fact]
        public void CurrentFileIsEncryptedInPlaceAndOlderFileIsReplacedByTheServersReply () {
            var current = CreateDb ("current.db", 3);
            var older = CreateDb ("older.db", 1);
            File.WriteAllText (older + "-wal", "");
            File.WriteAllText (older + "-shm", "");

            new UpgradeWorker ().Upgrade ("b1");

            Assert.Equal (1, server.UploadCount);
            Assert.False (IsPlain (current));
            Assert.False (IsPlain (older));
            Assert.False (File.Exists (older + "-wal"));
            Assert.False (File.Exists (older + "-shm"));
        }

        [Fact]
        public void ServerNameLandsBesideTheOldFile () {
            var older = CreateDb ("older.db", 1);
            server.UpgradeFileName = "a/b/new.db";

            new UpgradeWorker ().Upgrade ("b1");

            Assert.False (File.Exists (older));
            Assert.False (IsPlain (Path.Combine (dataDir, "new.db")));
        }

        [Fact]
        public void NoRecordUploadsNothingAndAnErrorCodeThrows () {
            CreateDb ("older.db", 1);

            new UpgradeWorker ().Upgrade ("unknown");
            Assert.Equal (0, server.UploadCount);

            server.UpgradeErrorCode = 7;
            Assert.ThrowsAny<Exception> (() => new UpgradeWorker ().Upgrade ("b1"));
            Assert.Equal (1, server.UploadCount);
        }
    }
}
