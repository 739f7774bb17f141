/*
 * Reply listing the ProfileInfo entries for the members of a topic, with a return status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumTopicMembersReply
    {
        public EnumTopicMembersReply(ReturnStatus status = default(ReturnStatus), List<ProfileInfo> profiles = default(List<ProfileInfo>))
        {
            this.Status = status;
            // Stored as given, so an omitted profiles field leaves Profiles null.
            this.Profiles = profiles;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="profiles")]
        public List<ProfileInfo> Profiles { get; set; }
    }
}
