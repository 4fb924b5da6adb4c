/*
 * Resolves base directories relative to the running executable's path: RootDir returns the
 * solution directory, six levels up, when VS.IsRunInVS reports true, and otherwise the install
 * directory, two levels up.
 */
using OddishClientLib;
using OddishClientLib.Env;

namespace OddishClientUpdater.Env {
    class Directory {
        public static OddishPath SolutionDir () {
            return OddishPath.ExePath().Join("../../../../../..");
        }
        public static OddishPath InstallDir () {
            return OddishPath.ExePath().Join("../..");
        }
        public static OddishPath RootDir () {
            if (VS.IsRunInVS())
            {
                return SolutionDir();
            }
            else
            {
                return InstallDir();
            }
        }
    }
}
