/*
 * Reply to topic creation carrying the return status and the topic id; Json.NET fills both through
 * the constructor, since no parameterless one exists.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CreateTopicReply
    {
        public CreateTopicReply(ReturnStatus status = default(ReturnStatus), string topicId = default(string))
        {
            this.Status = status;
            this.TopicId = topicId;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }
    }
}
