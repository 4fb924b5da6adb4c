// Stand-in for the single-instance guard (ApplicationInstanceManager): a named mutex keeps the first
// process of the machine, and a named event tells it of each later one.
using System;
using System.Threading;

namespace ApplicationInstanceManager {
    public class InstanceCallbackEventArgs : EventArgs {
    }

    public static class ApplicationInstanceManager {
        private static Mutex mutex;

        /// <summary>
        /// True for the first process under this name, whose callback then runs at each later launch;
        /// a later process signals the first and gets false.
        /// </summary>
        public static bool IsFirstInstance (string name, EventHandler<InstanceCallbackEventArgs> callback) {
            mutex = new Mutex (true, @"Global\" + name, out var isFirst);
            var laterInstanceStarted = new EventWaitHandle (false, EventResetMode.AutoReset, @"Global\" + name + ".started");
            if (!isFirst) {
                laterInstanceStarted.Set ();
                return false;
            }
            ThreadPool.RegisterWaitForSingleObject (laterInstanceStarted,
                (state, timedOut) => callback (null, new InstanceCallbackEventArgs ()), null, Timeout.Infinite, false);
            return true;
        }
    }
}
