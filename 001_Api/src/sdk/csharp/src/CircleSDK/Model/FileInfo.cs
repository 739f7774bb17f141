/*
 * Metadata for one stored file, used by file listings, revision listings and download replies.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class FileInfo
    {
        [DataMember(Name="fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// long? holds sizes beyond the int range and stays null when absent.
        /// </summary>
        [DataMember(Name="fileSize")]
        public long? FileSize { get; set; }

        [DataMember(Name="fmapId")]
        public string FmapId { get; set; }

        [DataMember(Name="ownerId")]
        public string OwnerId { get; set; }

        [DataMember(Name="revisionNumber")]
        public long? RevisionNumber { get; set; }

        /// <summary>
        /// Nullable flag; null when the reply omits it.
        /// </summary>
        [DataMember(Name="uploaded")]
        public bool? Uploaded { get; set; }
    }
}
