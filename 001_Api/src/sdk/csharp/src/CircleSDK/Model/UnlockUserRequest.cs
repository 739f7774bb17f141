/*
 * Request body carrying a circle id and a list of unlock code strings, serialized under
 * unlockCodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class UnlockUserRequest
    {
        [DataMember(Name="circleId")]
        public string CircleId { get; set; }

        [DataMember(Name="unlockCodes")]
        public List<string> UnlockCodes { get; set; }
    }
}
