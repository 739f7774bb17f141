/*
 * Request body whose only field is the id of the circle to query.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class WhoAmIRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
