/*
 * Reply with a return status and token; with no parameterless constructor, Json.NET fills the
 * constructor's parameters from the status and token fields.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class AppAuthorizationReply
    {
        public AppAuthorizationReply(ReturnStatus status = default(ReturnStatus), string token = default(string))
        {
            this.Status = status;
            this.Token = token;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="token")]
        public string Token { get; set; }
    }
}
