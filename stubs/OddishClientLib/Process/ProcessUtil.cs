// Stand-in for the maker's client library (OddishClientLib.Process).
namespace OddishClientLib.Process {
    public static class ProcessUtil {
        public static bool IsProcessRunning (string name) {
            return System.Diagnostics.Process.GetProcessesByName (name).Length > 0;
        }
    }
}
