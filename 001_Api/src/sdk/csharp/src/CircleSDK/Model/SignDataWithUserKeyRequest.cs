/*
 * Request body whose only field is the data string.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class SignDataWithUserKeyRequest
    {
        [DataMember(Name="data")]
        public string Data { get; set; }
    }
}
