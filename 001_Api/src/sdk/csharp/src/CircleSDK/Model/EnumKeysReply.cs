/*
 * Reply listing key names with a return status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EnumKeysReply
    {
        public EnumKeysReply(ReturnStatus status = default(ReturnStatus), List<string> keys = default(List<string>))
        {
            this.Status = status;
            // Null becomes an empty list, so new EnumKeysReply(status) has Keys.Count == 0; the
            // Keys setter can still assign null later.
            this.Keys = keys ?? new List<string>();
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="keys")]
        public List<string> Keys { get; set; }
    }
}
