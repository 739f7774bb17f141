/*
 * Request body that stores a named token for a circle: a nullable numeric ServiceId, the token
 * name, and the token's JSON held as a plain string.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class StoreTokenRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="serviceId")]
        public int? ServiceId { get; set; }

        [DataMember(Name="tokenName")]
        public string TokenName { get; set; }

        [DataMember(Name="tokenJson")]
        public string TokenJson { get; set; }
    }
}
