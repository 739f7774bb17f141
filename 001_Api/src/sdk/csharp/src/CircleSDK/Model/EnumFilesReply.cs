/*
 * Reply listing files as FileInfo entries with a return status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumFilesReply
    {
        public EnumFilesReply(ReturnStatus status = default(ReturnStatus), List<FileInfo> files = default(List<FileInfo>))
        {
            this.Status = status;
            // No null substitution here: an absent files field leaves Files null, so check it
            // before iterating.
            this.Files = files;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="files")]
        public List<FileInfo> Files { get; set; }
    }
}
