/*
 * Holds process-wide storage in static properties; Init must run before StartArgsStorage is read,
 * because it first creates the storage object and then calls its Init.
 */
using OddishClientLib;
using OddishClientUpdater.Env;

namespace OddishClientUpdater.DataContext {
    class DataContext {

        public static StartArgsStorage StartArgsStorage { get; set; }
        public static void Init () {
            CreateStorages();
            InitStorage();
        }

        /// <summary>
        /// Replaces any earlier instance, so a second Init call discards previously stored start
        /// args.
        /// </summary>
        private static void CreateStorages () {
            StartArgsStorage = new StartArgsStorage();
        }

        private static void InitStorage () {
            StartArgsStorage.Init();
        }
    }

    class StartArgsStorage {
        public string [] StartArgs { get; set; }
        public void Init () {
        }
    }
}
