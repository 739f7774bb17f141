/*
 * Reply listing MessageInfo entries with a return status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetMessagesReply
    {
        public GetMessagesReply(ReturnStatus status = default(ReturnStatus), List<MessageInfo> messages = default(List<MessageInfo>))
        {
            this.Status = status;
            // Kept as given: a reply without messages leaves Messages null, not an empty list.
            this.Messages = messages;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="messages")]
        public List<MessageInfo> Messages { get; set; }
    }
}
