/*
 * Request body that names a topic by its circle and topic ids and supplies the topic's new name
 * and description.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class UpdateTopicRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="name")]
        public string Name { get; set; }

        [DataMember(Name="description")]
        public string Description { get; set; }
    }
}
