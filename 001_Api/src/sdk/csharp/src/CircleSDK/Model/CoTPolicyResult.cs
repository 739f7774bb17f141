/*
 * One entry of LockUserReply.CoTResults: an id, an address and a nullable success flag that stays
 * null when unreported.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CoTPolicyResult
    {
        [DataMember(Name="id")]
        public string Id { get; set; }

        [DataMember(Name="success")]
        public bool? Success { get; set; }

        [DataMember(Name="address")]
        public string Address { get; set; }
    }
}
