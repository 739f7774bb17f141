/*
 * Request body deleting the key named KeyName under a circle and topic; the name travels as
 * keyName.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeleteKeyRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="keyName")]
        public string KeyName { get; set; }
    }
}
