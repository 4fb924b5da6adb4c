/*
 * Upgrades every local native database file to the version the server reports for a build. Each
 * .db file found recursively under the data directories is copied into a temp folder, converted to
 * SQLCipher 4 encryption, and its version read. Files already at the target version are either
 * left alone or only replaced by the re-encrypted copy, while older ones are posted to the server
 * and replaced by the returned file. Work runs sequentially and blocks on each network task
 * through Result, so a failed upload throws and stops the remaining files.
 */
using OddishClientLib;
using OddishClientLib.Database.Sqlcipher;
using OddishClientLib.Database;
using System;
using System.IO;
using System.Text;
using OddishClientUpdater.Network;
using OddishClientLib.Http;

namespace OddishClientUpdater.NativeDBUpgrade {
    class UpgradeWorker {
        OddishPath tempDirToSaveUpgradedDbFile;//Save Target files. Download and make a backup
        public UpgradeWorker () {
            var tempDir = Path.GetTempPath();
            // All copies share one folder keyed only by file name, so same-named files from
            // different directories reuse the same temp path in turn.
            tempDirToSaveUpgradedDbFile = new OddishPath(tempDir).Join("OddishTemp/native-db");
            tempDirToSaveUpgradedDbFile.CreateDir();
        }
        public void Upgrade (string buildId) {
            var targetDbVersion = GetNativeDbVersion (buildId);
            UpgradeDbFilesInDirList (buildId, targetDbVersion);
        }
        private long GetNativeDbVersion (string buildId) {
            // A null result gives target version 0, which any file with a non-negative version
            // already meets, so no file is uploaded.
            Network.NativeDB nativeDB = Network.NativeDBService.Load (buildId).Result;
            if (nativeDB == null) {
                return 0;
            }
            return nativeDB.Version;
        }
        private void UpgradeDbFilesInDirList (string buildId, long targetDbVersion) {
            var dataDirList = OddishClientLib.Database.Dir.All;
            foreach (var dataDir in dataDirList) {
                UpgradeDbFilesInFolder (buildId, targetDbVersion, dataDir);
            }
        }
        private void UpgradeDbFilesInFolder (string buildId, long targetDbVersion, OddishPath dbDir) {
            var dbFiles = dbDir.SearchFiles ("*.db", true);
            foreach (var file in dbFiles) {
                UpgradeDbFile (buildId, targetDbVersion, file);
            }
        }
        private void UpgradeDbFile (string buildId, long targetDbVersion, OddishPath file) {
            // Conversion and version reading happen on the temp copy only; the original changes
            // only when a later step replaces it.
            var localFile = tempDirToSaveUpgradedDbFile.Join(file.Filename());
            file.CopyTo(localFile, true);
            var tmpPassBase64 = Encoding.UTF8.GetBytes("REPLACEWITHDBKEYBASE64==");
            var tmpPass = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(tmpPassBase64)));

            // The same passphrase is used to open the copy in both the Encryptor and the
            // SqlcipherConnection.
            Encryptor encryptor = new Encryptor(localFile, tmpPass);
            // Captured before conversion so the checks below can tell whether re-encryption
            // changed the file.
            var originalEncryptionType = encryptor.GetEncryptionType();
            encryptor.ConvertEncryptionType(Encryptor.EncryptionType.Sqlcipher4);

            long originalDbVersion;
            using (var sqlcipherConnection = SqlcipherConnection.Open(localFile, tmpPass)) {
                originalDbVersion = sqlcipherConnection.QueryVersion ();
            }

            // Already SQLCipher 4 and current: the copy is discarded and the original is left
            // untouched.
            if (originalEncryptionType == Encryptor.EncryptionType.Sqlcipher4 && originalDbVersion >= targetDbVersion) {
                OddishFile.TryDelete(localFile);
                return;
            }
            
            // Current but stored in another encryption type, for example target 5 and file version
            // 5, so the converted copy replaces the original without contacting the server.
            if (originalDbVersion >= targetDbVersion) {
                MoveDatabaseFile (localFile, file);
                return;
            }
            // Keeps a .upload copy of the file being sent beside the temp file; nothing here
            // removes it.
            localFile.CopyTo (localFile.Dir().Join(localFile.Filename()+".upload"), true);
            FileResponse httpFile = NativeDBService.PostUpgrade (buildId, localFile).Result;
            if (httpFile.Code != 0) {
                Console.WriteLine("[NativeDb.UpgradeWorker.Error] post upgrade fail, code [{0}], message [{1}]", httpFile.Code, httpFile.Message);
                throw new Exception("native db post upgrade fail");
            }
            // The temp copy is deleted before the response is written, which frees its name when
            // the server returns the same file name.
            localFile.Delete();
            var resultDatabaseFileName = httpFile.FileName;
            // The server's name is reduced to its last path segment, and "." or ".." is dropped,
            // so the download always lands inside the temp folder; an empty name falls back to the
            // local file name.
            if (!String.IsNullOrEmpty(resultDatabaseFileName)) {
                resultDatabaseFileName = Path.GetFileName(resultDatabaseFileName);
                if (resultDatabaseFileName == "." || resultDatabaseFileName == "..") {
                    resultDatabaseFileName = null;
                }
            }
            if (String.IsNullOrEmpty(resultDatabaseFileName)) {
                resultDatabaseFileName = localFile.Filename();
            }
            var fileToUpdate = tempDirToSaveUpgradedDbFile.Join(resultDatabaseFileName);
            OddishFile.TryDelete(fileToUpdate);
            using (FileStream fileStream = new FileStream(fileToUpdate.ToString(), FileMode.Create, FileAccess.Write)) {
                httpFile.FileStream.CopyTo(fileStream);
                httpFile.FileStream.Close();
            }
            // A .upgrade copy of the downloaded file is kept beside it, in the same way as the
            // .upload copy.
            fileToUpdate.CopyTo(fileToUpdate.Dir().Join(fileToUpdate.Filename()+".upgrade"), true);

            // A different returned name means the new file is placed in the original directory
            // under that name, and the old file is deleted along with its -shm and -wal
            // companions.
            if (fileToUpdate.Filename()==file.Filename()) {
                MoveDatabaseFile (fileToUpdate, file);
                return;
            }
            MoveDatabaseFile (fileToUpdate, file.Dir().Join(resultDatabaseFileName));
            TryDeleteDatabaseFile (file);
        }
        /// <summary>
        /// Removing the -shm and -wal files after replacement stops SQLite from pairing stale
        /// shared-memory and write-ahead files with the new database.
        /// </summary>
        private void MoveDatabaseFile (OddishPath sourceFile, OddishPath destinationFile) {
            sourceFile.Replace(destinationFile);
            OddishFile.TryDelete (destinationFile.Dir().Join(destinationFile.Filename()+"-shm"));
            OddishFile.TryDelete (destinationFile.Dir().Join(destinationFile.Filename()+"-wal"));
        }
        private void TryDeleteDatabaseFile (OddishPath databaseFile) {
            OddishFile.TryDelete (databaseFile);
            OddishFile.TryDelete (databaseFile.Dir().Join(databaseFile.Filename()+"-shm"));
            OddishFile.TryDelete (databaseFile.Dir().Join(databaseFile.Filename()+"-wal"));
        }
    }
}
