/*
 * One device entry in EnumDevicesReply: id, name, a numeric platform code and a current-device
 * flag.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeviceInfo
    {
        [DataMember(Name="deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name="deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name="platform")]
        public int? Platform { get; set; }

        /// <summary>
        /// Nullable: null when the reply leaves it out.
        /// </summary>
        [DataMember(Name="isCurrentDevice")]
        public bool? IsCurrentDevice { get; set; }
    }
}
