/*
 * Request body fetching the messages of one topic in a circle.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetMessagesRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        /// <summary>
        /// Each element is int?, so a null entry serializes as JSON null; the list itself is null
        /// when unset.
        /// </summary>
        [DataMember(Name="msgTypeFilters")]
        public List<int?> MsgTypeFilters { get; set; }
    }
}
