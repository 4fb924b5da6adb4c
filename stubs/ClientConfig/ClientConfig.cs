// Stand-in for the client's config library (ClientConfig): the environment is
// client-config.json in the root folder.
using System.IO;
using Newtonsoft.Json;
using OddishClientLib;

namespace ClientConfig {
    public class ServerUrlConfig {
        public string MewApiUrl { get; set; }
    }

    public class UpdaterConfig {
        public bool IsEnableUpdateWhenStartup { get; set; }
    }

    public class EnvironmentConfig {
        public ServerUrlConfig ServerUrl { get; set; }
        public UpdaterConfig Updater { get; set; }
    }

    public static class ClientConfig {
        public static EnvironmentConfig Environment { get; private set; }

        /// <summary>
        /// A missing or broken file throws.
        /// </summary>
        public static void Init (OddishPath rootDir) {
            var text = File.ReadAllText (rootDir.Join ("client-config.json").ToString ());
            Environment = JsonConvert.DeserializeObject<EnvironmentConfig> (text);
        }
    }
}
