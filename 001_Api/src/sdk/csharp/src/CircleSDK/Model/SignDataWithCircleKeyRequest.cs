/*
 * Request body carrying a circle id and the data string to sign with that circle's key.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class SignDataWithCircleKeyRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="data")]
        public string Data { get; set; }
    }
}
