/*
 * Request body for leaving topics in a circle.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class LeaveTopicRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        /// <summary>
        /// A list: topicId is sent as a JSON array of ids.
        /// </summary>
        [DataMember(Name="topicId")]
        public List<string> TopicId { get; set; }
    }
}
