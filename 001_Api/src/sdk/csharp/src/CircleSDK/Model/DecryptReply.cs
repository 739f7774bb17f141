/*
 * Reply to a decrypt call: status, decrypted data as a string, and the topic id; all three are
 * filled through the constructor, whose parameters Json.NET matches to the status, decryptedData
 * and topicId fields.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DecryptReply
    {
        public DecryptReply(ReturnStatus status = default(ReturnStatus), string decryptedData = default(string), string topicId = default(string))
        {
            this.Status = status;
            this.DecryptedData = decryptedData;
            this.TopicId = topicId;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="decryptedData")]
        public string DecryptedData { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }
    }
}
