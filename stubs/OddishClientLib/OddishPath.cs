// Stand-in for the maker's client library (OddishClientLib): a full path, kept with '/' inside.
using System.IO;
using System.Linq;
using System.Reflection;

namespace OddishClientLib {
    public class OddishPath {
        private readonly string path;

        public OddishPath (string path) {
            this.path = Path.GetFullPath (path).Replace ('\\', '/');
        }

        public static OddishPath ExePath () {
            return new OddishPath (Assembly.GetEntryAssembly ().Location);
        }

        public static OddishPath ExeDir () {
            return ExePath ().Dir ();
        }

        /// <summary>
        /// ".." steps up from this path, so from the exe file "../.." is two levels above it.
        /// </summary>
        public OddishPath Join (params string[] parts) {
            return new OddishPath (path + "/" + string.Join ("/", parts));
        }

        public OddishPath Parent () {
            return new OddishPath (Path.GetDirectoryName (path));
        }

        /// <summary>
        /// The folder that holds this file.
        /// </summary>
        public OddishPath Dir () {
            return Parent ();
        }

        public override string ToString () {
            return path;
        }

        /// <summary>
        /// True gives the platform's separators.
        /// </summary>
        public string ToString (bool native) {
            return native ? path.Replace ('/', Path.DirectorySeparatorChar) : path;
        }

        public bool IsFile () {
            return File.Exists (path);
        }

        public void CreateDir () {
            Directory.CreateDirectory (path);
        }

        /// <summary>
        /// A folder that does not exist holds no files.
        /// </summary>
        public OddishPath[] SearchFiles (string pattern, bool recursive) {
            if (!Directory.Exists (path)) {
                return new OddishPath[0];
            }
            var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return Directory.GetFiles (path, pattern, option).Select (file => new OddishPath (file)).ToArray ();
        }

        public string Filename () {
            return Path.GetFileName (path);
        }

        public void CopyTo (OddishPath destination, bool overwrite) {
            File.Copy (path, destination.path, overwrite);
        }

        public void Delete () {
            File.Delete (path);
        }

        /// <summary>
        /// Moves this file over the destination.
        /// </summary>
        public void Replace (OddishPath destination) {
            File.Delete (destination.path);
            File.Move (path, destination.path);
        }
    }

    public static class OddishFile {
        public static void TryDelete (OddishPath file) {
            try {
                file.Delete ();
            } catch {
            }
        }
    }
}
