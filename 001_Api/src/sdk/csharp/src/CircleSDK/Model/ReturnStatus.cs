/*
 * Status block carried inside replies; Result and ErrorCode are nullable, so a field the data
 * leaves out stays null rather than false or zero.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ReturnStatus
    {
        [DataMember(Name="result")]
        public bool? Result { get; set; }

        [DataMember(Name="errorCode")]
        public int? ErrorCode { get; set; }

        [DataMember(Name="message")]
        public string Message { get; set; }
    }
}
