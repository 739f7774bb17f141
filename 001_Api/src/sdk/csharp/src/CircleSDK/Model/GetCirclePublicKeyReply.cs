/*
 * Reply carrying a circle's public key as a string with the return status; the key is not parsed
 * or checked here.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetCirclePublicKeyReply
    {
        public GetCirclePublicKeyReply(ReturnStatus status = default(ReturnStatus), string publicKey = default(string))
        {
            this.Status = status;
            this.PublicKey = publicKey;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="publicKey")]
        public string PublicKey { get; set; }
    }
}
