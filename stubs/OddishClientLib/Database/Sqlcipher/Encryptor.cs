// Stand-in for the maker's client library (OddishClientLib.Database.Sqlcipher): tells and changes the
// encryption of a database file.
using System.IO;
using Microsoft.Data.Sqlite;

namespace OddishClientLib.Database.Sqlcipher {
    public class Encryptor {
        public enum EncryptionType { None, Sqlcipher3, Sqlcipher4 }

        private readonly OddishPath file;
        private readonly string key;

        public Encryptor (OddishPath file, string key) {
            this.file = file;
            this.key = key;
        }

        /// <summary>
        /// The first type under which the file reads; a file that reads under none throws.
        /// </summary>
        public EncryptionType GetEncryptionType () {
            foreach (var type in new[] { EncryptionType.None, EncryptionType.Sqlcipher4, EncryptionType.Sqlcipher3 }) {
                try {
                    using (var connection = SqlcipherConnection.Connect (file, key, type)) {
                        SqlcipherConnection.Execute (connection, "SELECT count(*) FROM sqlite_master");
                        return type;
                    }
                } catch (SqliteException) {
                }
            }
            throw new InvalidDataException ($"{file} is not a database that this key opens");
        }

        /// <summary>
        /// Makes the file plain, then, for an encrypted target, sets the target's page size and the key
        /// under its scheme.
        /// </summary>
        public void ConvertEncryptionType (EncryptionType target) {
            var current = GetEncryptionType ();
            if (current == target) {
                return;
            }
            if (current != EncryptionType.None) {
                using (var connection = SqlcipherConnection.Connect (file, key, current)) {
                    SqlcipherConnection.SetKey (connection, true, "");
                }
            }
            if (target != EncryptionType.None) {
                using (var connection = SqlcipherConnection.Connect (file, "", target)) {
                    SqlcipherConnection.Execute (connection, $"PRAGMA page_size={(target == EncryptionType.Sqlcipher3 ? 1024 : 4096)}; VACUUM;");
                    SqlcipherConnection.SetKey (connection, true, key);
                }
            }
        }
    }
}
