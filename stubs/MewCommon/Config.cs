// Stand-in for the downloader's shared library (MewCommon): where the Mew API server is.
namespace MewCommon {
    public static class Config {
        public static string MewApiHost { get; private set; }

        public static void SetMewApiHost (string host) {
            MewApiHost = host;
        }
    }
}
