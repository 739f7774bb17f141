/*
 * Request body naming a circle and the device in it to revoke.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class RevokeDeviceRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="deviceId")]
        public string DeviceId { get; set; }
    }
}
