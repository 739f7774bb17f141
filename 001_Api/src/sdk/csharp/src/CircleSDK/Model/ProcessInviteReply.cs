/*
 * Reply to processing an invite: the return status and a RequestAuthVerificationId, the same field
 * name GetRAVStatusRequest sends, both set through the constructor.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ProcessInviteReply
    {
        public ProcessInviteReply(ReturnStatus status = default(ReturnStatus), string requestAuthVerificationId = default(string))
        {
            this.Status = status;
            this.RequestAuthVerificationId = requestAuthVerificationId;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="requestAuthVerificationId")]
        public string RequestAuthVerificationId { get; set; }
    }
}
