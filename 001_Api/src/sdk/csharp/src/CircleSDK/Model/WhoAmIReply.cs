/*
 * Reply describing the caller: a status, a member id, a list of DeviceInfo and a nullable Locked
 * flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class WhoAmIReply
    {
        /// <summary>
        /// Every parameter defaults to null, so new WhoAmIReply() leaves all four properties null;
        /// the devices list is kept by reference, not copied.
        /// </summary>
        public WhoAmIReply(ReturnStatus status = default(ReturnStatus), string memberId = default(string), List<DeviceInfo> devices = default(List<DeviceInfo>), bool? locked = default(bool?))
        {
            this.Status = status;
            this.MemberId = memberId;
            this.Devices = devices;
            this.Locked = locked;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="memberId")]
        public string MemberId { get; set; }

        [DataMember(Name="devices")]
        public List<DeviceInfo> Devices { get; set; }

        [DataMember(Name="locked")]
        public bool? Locked { get; set; }
    }
}
