/*
 * Topic record with id, name and description strings plus nullable IsJoined and IsPrivate flags;
 * the flags stay null when the serialized data leaves them out.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class TopicInfo
    {
        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="topicName")]
        public string TopicName { get; set; }

        [DataMember(Name="topicDescription")]
        public string TopicDescription { get; set; }

        [DataMember(Name="isJoined")]
        public bool? IsJoined { get; set; }

        [DataMember(Name="isPrivate")]
        public bool? IsPrivate { get; set; }
    }
}
