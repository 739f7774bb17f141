/*
 * Request body for DenyCoTInvoke, carrying only the circle id.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DenyCoTInvokeRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }
    }
}
