/*
 * Reply carrying a user's public key as a string, the profile id it belongs to and the return
 * status, all three set through the constructor Json.NET calls with matching field names.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetUserPublicKeyReply
    {
        public GetUserPublicKeyReply(ReturnStatus status = default(ReturnStatus), string publicKey = default(string), string profileId = default(string))
        {
            this.Status = status;
            this.PublicKey = publicKey;
            this.ProfileId = profileId;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="publicKey")]
        public string PublicKey { get; set; }

        [DataMember(Name="profileId")]
        public string ProfileId { get; set; }
    }
}
