using System.Threading.Tasks;
using MewCommon;
using OddishClientLib;
using OddishClientLib.Http;

namespace OddishClientUpdater.Network
{
    class NativeDB
    {
        public long Version { get; set; }
    }

    /// <summary>
    /// The Mew API's native databases of a build, at the host that Config.SetMewApiHost set.
    /// </summary>
    static class NativeDBService
    {
        /// <summary>
        /// Gives null when the server holds no record for the build.
        /// </summary>
        public static Task<NativeDB> Load(string buildId)
        {
            return OddishNetworkService.Instance.GetJson<NativeDB>($"{Config.MewApiHost}/native-db/{buildId}");
        }

        public static Task<FileResponse> PostUpgrade(string buildId, OddishPath file)
        {
            return OddishNetworkService.Instance.PostFile($"{Config.MewApiHost}/native-db/{buildId}/upgrade", file);
        }
    }
}
