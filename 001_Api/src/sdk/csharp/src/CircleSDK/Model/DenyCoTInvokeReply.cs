/*
 * Reply holding only a return status; it has the implicit parameterless constructor.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DenyCoTInvokeReply
    {
        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }
    }
}
