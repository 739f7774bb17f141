/*
 * Reply for a RAV status lookup: the return status, the RequestAuthVerificationId, an event time,
 * the verifier, a numeric RAVStatus, details, and the circle and customer ids.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetRAVStatusReply
    {
        /// <summary>
        /// Only status is a constructor parameter; Json.NET sets the other seven fields through
        /// their setters after construction, leaving any that are absent null.
        /// </summary>
        public GetRAVStatusReply(ReturnStatus status = default(ReturnStatus))
        {
            this.Status = status;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="requestAuthVerificationId")]
        public string RequestAuthVerificationId { get; set; }

        [DataMember(Name="eventTimeSecsSince2000")]
        public long? EventTimeSecsSince2000 { get; set; }

        [DataMember(Name="verifier")]
        public string Verifier { get; set; }

        [DataMember(Name="ravStatus")]
        public int? RAVStatus { get; set; }

        [DataMember(Name="details")]
        public string Details { get; set; }

        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="customerId")]
        public string CustomerId { get; set; }
    }
}
