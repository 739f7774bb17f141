/*
 * Reply listing InviteInfo entries with a return status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumInvitesReply
    {
        public EnumInvitesReply(ReturnStatus status = default(ReturnStatus), List<InviteInfo> invites = default(List<InviteInfo>))
        {
            this.Status = status;
            // Assigned as given, so a reply without invites leaves Invites null rather than empty.
            this.Invites = invites;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="invites")]
        public List<InviteInfo> Invites { get; set; }
    }
}
