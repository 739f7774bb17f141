/*
 * Request body for processing an invite; the DataMember names set the serialized keys, and
 * Wait20Second is a nullable flag.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ProcessInviteRequest
    {
        [DataMember(Name="inviteId")]
        public string InviteId { get; set; }

        [DataMember(Name="authCode")]
        public string AuthCode { get; set; }

        [DataMember(Name="wait20Second")]
        public bool? Wait20Second { get; set; }
    }
}
