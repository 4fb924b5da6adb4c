// Stand-in for the maker's client library (OddishClientLib.Env).
using System.Diagnostics;

namespace OddishClientLib.Env {
    public static class VS {
        /// <summary>
        /// True when started from the IDE, with a debugger attached.
        /// </summary>
        public static bool IsRunInVS () {
            return Debugger.IsAttached;
        }
    }
}
