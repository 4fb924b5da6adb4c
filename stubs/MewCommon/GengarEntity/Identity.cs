// Stand-in for the downloader's shared entities (MewCommon.GengarEntity): who speaks on a connection.
namespace MewCommon.GengarEntity {
    public class Identity {
        public string AppId { get; set; }
    }
}
