/*
 * Request body deleting the message with MessageId from the given circle.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeleteMessageRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="messageId")]
        public string MessageId { get; set; }
    }
}
