// Stand-in for the maker's client library (OddishClientLib.Database.Sqlcipher): SQLCipher files
// through SQLite3 Multiple Ciphers.
using System;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace OddishClientLib.Database.Sqlcipher {
    public class SqlcipherConnection : IDisposable {
        private readonly SqliteConnection connection;

        static SqlcipherConnection () {
            Batteries_V2.Init ();
        }

        private SqlcipherConnection (SqliteConnection connection) {
            this.connection = connection;
        }

        /// <summary>
        /// Opens a SQLCipher 4 file with its key.
        /// </summary>
        public static SqlcipherConnection Open (OddishPath file, string key) {
            return new SqlcipherConnection (Connect (file, key, Encryptor.EncryptionType.Sqlcipher4));
        }

        /// <summary>
        /// The scheme goes in the file name and the key is set first; a plain file takes no key.
        /// </summary>
        internal static SqliteConnection Connect (OddishPath file, string key, Encryptor.EncryptionType type) {
            var builder = new SqliteConnectionStringBuilder { DataSource = file.ToString (), Pooling = false };
            if (type != Encryptor.EncryptionType.None) {
                builder.DataSource = $"file:{file}?cipher=sqlcipher&legacy={(type == Encryptor.EncryptionType.Sqlcipher3 ? 3 : 4)}";
            }
            var connection = new SqliteConnection (builder.ToString ());
            connection.Open ();
            if (type != Encryptor.EncryptionType.None && !string.IsNullOrEmpty (key)) {
                SetKey (connection, false, key);
            }
            return connection;
        }

        /// <summary>
        /// Sets the key of a connection just opened, or with rekey changes the file's key ("" makes it plain).
        /// </summary>
        internal static void SetKey (SqliteConnection connection, bool rekey, string key) {
            var bytes = Encoding.UTF8.GetBytes (key);
            var result = rekey ? raw.sqlite3_rekey (connection.Handle, bytes) : raw.sqlite3_key (connection.Handle, bytes);
            SqliteException.ThrowExceptionForRC (result, connection.Handle);
        }

        internal static object Execute (SqliteConnection connection, string sql) {
            using (var command = connection.CreateCommand ()) {
                command.CommandText = sql;
                return command.ExecuteScalar ();
            }
        }

        public long QueryVersion () {
            return (long)Execute (connection, "PRAGMA user_version");
        }

        public void Dispose () {
            connection.Dispose ();
        }
    }
}
