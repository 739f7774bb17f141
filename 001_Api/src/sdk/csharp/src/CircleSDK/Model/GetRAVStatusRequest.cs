/*
 * Request body looking up status by RequestAuthVerificationId, the same field ProcessInviteReply
 * carries.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetRAVStatusRequest
    {
        [DataMember(Name="requestAuthVerificationId")]
        public string RequestAuthVerificationId { get; set; }
    }
}
