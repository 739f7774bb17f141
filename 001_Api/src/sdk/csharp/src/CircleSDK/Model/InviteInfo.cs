/*
 * One invite: its id, an auth code and two long? time counts, appearing in GenInviteReply and
 * EnumInvitesReply.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class InviteInfo
    {
        [DataMember(Name="inviteId")]
        public string InviteId { get; set; }

        [DataMember(Name="authCode")]
        public string AuthCode { get; set; }

        [DataMember(Name="createdSecsSince2000")]
        public long? CreatedSecsSince2000 { get; set; }

        /// <summary>
        /// Null when the reply omits it.
        /// </summary>
        [DataMember(Name="expiresSecsSince2000")]
        public long? ExpiresSecsSince2000 { get; set; }
    }
}
