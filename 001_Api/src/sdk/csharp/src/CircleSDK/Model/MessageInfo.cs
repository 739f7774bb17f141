/*
 * One message as returned in GetMessagesReply and DeleteMessageReply; it shares
 * AddMessageRequest's message fields but has no circle or topic id, and it adds an id, a time
 * offset and a user id.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class MessageInfo
    {
        [DataMember(Name="messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// The time offset arrives as a string, not a number; convert it before comparing.
        /// </summary>
        [DataMember(Name="messageTimeOffset")]
        public string MessageTimeOffset { get; set; }

        [DataMember(Name="userId")]
        public string UserId { get; set; }

        [DataMember(Name="message")]
        public string Message { get; set; }

        [DataMember(Name="messageType")]
        public int? MessageType { get; set; }

        [DataMember(Name="messageSubType")]
        public int? MessageSubType { get; set; }

        [DataMember(Name="context")]
        public string Context { get; set; }

        [DataMember(Name="objectPath")]
        public string ObjectPath { get; set; }

        [DataMember(Name="base64Data")]
        public string Base64Data { get; set; }

        /// <summary>
        /// Extra JSON carried as a nested string; deserializing MessageInfo does not parse it.
        /// </summary>
        [DataMember(Name="additionalJson")]
        public string AdditionalJson { get; set; }
    }
}
