/*
 * Reply to an encrypt call holding the return status and the encrypted data as a string;
 * EncryptAsync in ICircleApi resolves to this type.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class EncryptReply
    {
        public EncryptReply(ReturnStatus status = default(ReturnStatus), string encryptedData = default(string))
        {
            this.Status = status;
            this.EncryptedData = encryptedData;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        [DataMember(Name="encryptedData")]
        public string EncryptedData { get; set; }
    }
}
