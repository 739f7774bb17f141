/*
 * Request body naming a circle, a topic in it and a member; the DataMember names fix the
 * serialized keys.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class RemoveMemberFromTopicRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="memberId")]
        public string MemberId { get; set; }
    }
}
