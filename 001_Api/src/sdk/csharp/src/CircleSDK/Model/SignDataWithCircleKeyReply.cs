/*
 * Reply that pairs a ReturnStatus with a signature string; both constructor arguments are optional
 * and default to null, so new SignDataWithCircleKeyReply() leaves both unset.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class SignDataWithCircleKeyReply
    {
        public SignDataWithCircleKeyReply(ReturnStatus status = default(ReturnStatus), string signature = default(string))
        {
            this.Status = status;
            this.Signature = signature;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="signature")]
        public string Signature { get; set; }
    }
}
