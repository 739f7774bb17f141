/*
 * Reply to a message deletion: return status plus a MessageInfo for the message, both set through
 * the constructor Json.NET uses.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeleteMessageReply
    {
        public DeleteMessageReply(ReturnStatus status = default(ReturnStatus), MessageInfo message = default(MessageInfo))
        {
            this.Status = status;
            this.Message = message;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="message")]
        public MessageInfo Message { get; set; }
    }
}
