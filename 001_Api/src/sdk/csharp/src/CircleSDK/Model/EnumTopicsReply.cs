/*
 * Reply listing TopicInfo entries with a return status, both filled through the constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumTopicsReply
    {
        public EnumTopicsReply(ReturnStatus status = default(ReturnStatus), List<TopicInfo> topics = default(List<TopicInfo>))
        {
            this.Status = status;
            // Null stays null here; among these replies only EnumKeysReply swaps in an empty list.
            this.Topics = topics;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="topics")]
        public List<TopicInfo> Topics { get; set; }
    }
}
