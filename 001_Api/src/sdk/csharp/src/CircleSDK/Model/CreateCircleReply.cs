/*
 * Reply to circle creation holding the return status and the circle id; Json.NET sets both through
 * this constructor's optional parameters.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class CreateCircleReply
    {
        public CreateCircleReply(ReturnStatus status = default(ReturnStatus), string circleId = default(string))
        {
            this.Status = status;
            this.CircleId = circleId;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
