/*
 * Request body to create a topic inside a circle.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CreateTopicRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicName")]
        public string TopicName { get; set; }

        [DataMember(Name="topicDescription")]
        public string TopicDescription { get; set; }

        /// <summary>
        /// Nullable: left unset, it is sent as JSON null, not false.
        /// </summary>
        [DataMember(Name="isPrivate")]
        public bool? IsPrivate { get; set; }
    }
}
