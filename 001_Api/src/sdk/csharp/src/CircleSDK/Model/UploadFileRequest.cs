/*
 * Request body that uploads a file into a circle's topic, with a file name, a description and the
 * whole file content carried as one string in FileData.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class UploadFileRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="fileName")]
        public string FileName { get; set; }

        [DataMember(Name="description")]
        public string Description { get; set; }

        [DataMember(Name="fileData")]
        public string FileData { get; set; }
    }
}
