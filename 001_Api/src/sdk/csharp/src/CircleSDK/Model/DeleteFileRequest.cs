/*
 * Request body deleting a file, identified by its fmapId, from the given circle.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeleteFileRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="fmapId")]
        public string FmapId { get; set; }
    }
}
