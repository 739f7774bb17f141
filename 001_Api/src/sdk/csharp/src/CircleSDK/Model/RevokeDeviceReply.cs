/*
 * Reply holding only a ReturnStatus; when the constructor is called without an argument, Status is
 * left null.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class RevokeDeviceReply
    {
        public RevokeDeviceReply(ReturnStatus status = default(ReturnStatus))
        {
            this.Status = status;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }
    }
}
