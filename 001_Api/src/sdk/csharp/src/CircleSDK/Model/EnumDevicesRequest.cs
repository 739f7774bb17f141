/*
 * Request body listing devices for a profile within a circle, both given by id.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumDevicesRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="profileId")]
        public string ProfileId { get; set; }
    }
}
