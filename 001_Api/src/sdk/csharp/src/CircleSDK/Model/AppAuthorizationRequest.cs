/*
 * Request body carrying a single token for app authorization.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class AppAuthorizationRequest
    {
        [DataMember(Name="token")]
        public string Token { get; set; }
    }
}
