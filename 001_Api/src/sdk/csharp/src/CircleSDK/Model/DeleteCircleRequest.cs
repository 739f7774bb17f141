/*
 * Request body naming the circle to delete by its id.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DeleteCircleRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
