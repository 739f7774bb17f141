/*
 * Reply to invite generation holding a return status and one InviteInfo, set together through the
 * constructor Json.NET uses.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GenInviteReply
    {
        public GenInviteReply(ReturnStatus status = default(ReturnStatus), InviteInfo invite = default(InviteInfo))
        {
            this.Status = status;
            this.Invite = invite;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="invite")]
        public InviteInfo Invite { get; set; }
    }
}
