/*
 * Reply listing circles as CircleInfo entries under circleMeta, with a return status;
 * EnumCirclesAsync resolves to it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumCirclesReply
    {
        public EnumCirclesReply(ReturnStatus status = default(ReturnStatus), List<CircleInfo> circleMeta = default(List<CircleInfo>))
        {
            this.Status = status;
            // Stored as passed; unlike EnumKeysReply, a null list stays null.
            this.CircleMeta = circleMeta;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="circleMeta")]
        public List<CircleInfo> CircleMeta { get; set; }
    }
}
