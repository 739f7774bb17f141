/*
 * Request body naming a circle and the invite in it to revoke.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class RevokeInviteRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="inviteId")]
        public string InviteId { get; set; }
    }
}
