/*
 * Request body that renames the file given by circle id and FmapId to NewFilename; the DataMember
 * names set the keys.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class RenameFileRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="fmapId")]
        public string FmapId { get; set; }

        [DataMember(Name="newFilename")]
        public string NewFilename { get; set; }
    }
}
