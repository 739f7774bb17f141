/*
 * Reply listing file revisions as FileInfo entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumRevisionsReply
    {
        /// <summary>
        /// Only status goes through the constructor; Json.NET sets Files afterwards through its
        /// setter, and Files stays null when absent.
        /// </summary>
        public EnumRevisionsReply(ReturnStatus status = default(ReturnStatus))
        {
            this.Status = status;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="files")]
        public List<FileInfo> Files { get; set; }
    }
}
