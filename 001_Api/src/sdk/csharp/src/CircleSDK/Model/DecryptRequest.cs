/*
 * Request body to decrypt the ToDecrypt string, scoped by circle id and topic id; all three are
 * plain strings.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DecryptRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        [DataMember(Name="toDecrypt")]
        public string ToDecrypt { get; set; }
    }
}
