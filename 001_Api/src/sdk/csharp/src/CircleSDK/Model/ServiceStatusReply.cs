/*
 * Service status reply: a ReturnStatus plus the uptime in seconds, which is null when absent.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ServiceStatusReply
    {
        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="upTimeSeconds")]
        public int? UpTimeSeconds { get; set; }
    }
}
