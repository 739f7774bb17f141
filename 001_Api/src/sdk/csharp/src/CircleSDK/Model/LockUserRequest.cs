/*
 * Request body for locking a user in a circle, asking for NumberOfCodes codes; sent as null if
 * unset.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class LockUserRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="numberOfCodes")]
        public int? NumberOfCodes { get; set; }
    }
}
