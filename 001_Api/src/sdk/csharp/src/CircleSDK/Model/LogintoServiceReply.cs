/*
 * Reply to a service login with a return status and the service's return as a string.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class LogintoServiceReply
    {
        /// <summary>
        /// ServiceReturn is set by its setter, not here.
        /// </summary>
        public LogintoServiceReply(ReturnStatus status = default(ReturnStatus))
        {
            this.Status = status;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="serviceReturn")]
        public string ServiceReturn { get; set; }
    }
}
