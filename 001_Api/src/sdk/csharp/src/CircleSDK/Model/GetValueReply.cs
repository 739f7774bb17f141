/*
 * Reply returning a string value with a return status.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetValueReply
    {
        /// <summary>
        /// Value is not a constructor parameter; its setter fills it, and it stays null if absent.
        /// </summary>
        public GetValueReply(ReturnStatus status = default(ReturnStatus))
        {
            this.Status = status;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="value")]
        public string Value { get; set; }
    }
}
