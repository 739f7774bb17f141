/*
 * Request body listing the members of the circle named by CircleId.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumCircleMembersRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
