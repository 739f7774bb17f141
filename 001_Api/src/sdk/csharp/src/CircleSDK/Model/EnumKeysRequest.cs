/*
 * Request body listing keys under a circle and topic.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumKeysRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset sends null rather than false.
        /// </summary>
        [DataMember(Name="multiDeviceSupport")]
        public bool? MultiDeviceSupport { get; set; }
    }
}
