/*
 * Request body generating an invite for a circle; IsAddDevice is sent as null when unset.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GenInviteRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="isAddDevice")]
        public bool? IsAddDevice { get; set; }
    }
}
