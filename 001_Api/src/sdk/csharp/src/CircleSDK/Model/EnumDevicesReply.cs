/*
 * Reply listing DeviceInfo entries with a return status, built through the constructor Json.NET
 * uses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumDevicesReply
    {
        public EnumDevicesReply(ReturnStatus status = default(ReturnStatus), List<DeviceInfo> devices = default(List<DeviceInfo>))
        {
            this.Status = status;
            // A null or missing devices list stays null; check it before iterating.
            this.Devices = devices;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="devices")]
        public List<DeviceInfo> Devices { get; set; }
    }
}
