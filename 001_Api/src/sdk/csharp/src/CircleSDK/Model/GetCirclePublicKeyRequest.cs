/*
 * Request body naming the circle whose public key is wanted.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetCirclePublicKeyRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
