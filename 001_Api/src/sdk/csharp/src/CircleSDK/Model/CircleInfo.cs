/*
 * One circle's id, name and description, as listed in EnumCirclesReply.CircleMeta; each field
 * stays null when absent from the JSON.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CircleInfo
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="circleName")]
        public string CircleName { get; set; }

        [DataMember(Name="circleDescription")]
        public string CircleDescription { get; set; }
    }
}
