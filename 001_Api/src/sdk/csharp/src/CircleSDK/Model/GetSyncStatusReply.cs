/*
 * Sync progress reply: priority and state codes, details of the file being downloaded, and peer
 * byte and file counters.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetSyncStatusReply
    {
        /// <summary>
        /// With no declared constructor, Json.NET uses the parameterless one and sets every field
        /// through its setter.
        /// </summary>
        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="syncPriority")]
        public int? SyncPriority { get; set; }

        [DataMember(Name="syncState")]
        public int? SyncState { get; set; }

        [DataMember(Name="currentDownloadFileName")]
        public string CurrentDownloadFileName { get; set; }

        [DataMember(Name="currentDownloadFmapID")]
        public string CurrentDownloadFmapID { get; set; }

        [DataMember(Name="currentDownloadFileSize")]
        public long? CurrentDownloadFileSize { get; set; }

        /// <summary>
        /// The start time stays the raw string from the JSON; parse it before using it as a date.
        /// </summary>
        [DataMember(Name="currentDownloadStartedUtc")]
        public string CurrentDownloadStartedUtc { get; set; }

        [DataMember(Name="peerBytesTotal")]
        public long? PeerBytesTotal { get; set; }

        /// <summary>
        /// Each counter is long? and is null when the reply omits it; check HasValue before
        /// arithmetic, because lifted operators turn null + 1 into null.
        /// </summary>
        [DataMember(Name="peerBytesDownloaded")]
        public long? PeerBytesDownloaded { get; set; }

        [DataMember(Name="peerFileCountTotal")]
        public long? PeerFileCountTotal { get; set; }

        [DataMember(Name="peerFileCountDownloaded")]
        public long? PeerFileCountDownloaded { get; set; }

        [DataMember(Name="peerNonUserAttachmentFileCountTotal")]
        public long? PeerNonUserAttachmentFileCountTotal { get; set; }
    }
}
