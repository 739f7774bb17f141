/*
 * Reply to a lock-user call: the return status, a list of encrypted unlock codes and a list of
 * CoTPolicyResult entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class LockUserReply
    {
        public LockUserReply(ReturnStatus status = default(ReturnStatus), List<string> encryptedUnlockCodes = default(List<string>), List<CoTPolicyResult> coTResults = default(List<CoTPolicyResult>))
        {
            this.Status = status;
            // Both lists are stored as passed, so each is null when the reply omits it rather than
            // an empty list.
            this.EncryptedUnlockCodes = encryptedUnlockCodes;
            this.CoTResults = coTResults;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="encryptedUnlockCodes")]
        public List<string> EncryptedUnlockCodes { get; set; }

        [DataMember(Name="coTResults")]
        public List<CoTPolicyResult> CoTResults { get; set; }
    }
}
