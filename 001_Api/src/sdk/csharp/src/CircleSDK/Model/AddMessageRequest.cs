/*
 * Request body for adding a message to a topic in a circle; under DataContract, Json.NET writes
 * each property under its DataMember name.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class AddMessageRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="topicId")]
        public string TopicId { get; set; }

        /// <summary>
        /// Nullable, so an unset type is serialized as JSON null rather than 0.
        /// </summary>
        [DataMember(Name="messageType")]
        public int? MessageType { get; set; }

        [DataMember(Name="messageSubType")]
        public int? MessageSubType { get; set; }

        [DataMember(Name="message")]
        public string Message { get; set; }

        [DataMember(Name="context")]
        public string Context { get; set; }

        [DataMember(Name="objectPath")]
        public string ObjectPath { get; set; }

        /// <summary>
        /// Binary payload carried as Base64 text inside the JSON body.
        /// </summary>
        [DataMember(Name="base64Data")]
        public string Base64Data { get; set; }

        /// <summary>
        /// Extra JSON passed as a nested string, escaped on serialization.
        /// </summary>
        [DataMember(Name="additionalJson")]
        public string AdditionalJson { get; set; }
    }
}
