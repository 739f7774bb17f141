/*
 * Request body to create a circle, giving its name and description plus the customer id and token
 * sent with it.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CreateCircleRequest
    {
        [DataMember(Name="circleName")]
        public string CircleName { get; set; }

        [DataMember(Name="circleDescription")]
        public string CircleDescription { get; set; }

        [DataMember(Name="customerId")]
        public string CustomerId { get; set; }

        [DataMember(Name="customerToken")]
        public string CustomerToken { get; set; }
    }
}
