// Stand-in for the downloader's shared entities (MewCommon.GengarEntity): a download task and the
// stages and failures that the downloader reports for it.
namespace MewCommon.GengarEntity {
    public enum DownloadStageEnum {
        PREPROCESS_START,
        PREPROCESS_END,
        DOWNLOAD_START,
        DOWNLOAD_END,
        POSTPROCESS_START,
        POSTPROCESS_END,
        SUCCEED
    }

    public enum DownloadTaskFailTypeEnum {
        NETWORK,
        DISK_SPACE,
        FILE_CHECK,
        UNKNOWN
    }

    public class DownloadTask {
        public string EntityId { get; set; }
        public string AppId { get; set; }
        public string BuildId { get; set; }
        public string TargetPath { get; set; }
        public DownloadStageEnum? Stage { get; set; }
        public DownloadTaskFailTypeEnum? FailType { get; set; }
    }
}
