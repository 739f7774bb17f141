using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class GetUserPublicKeyRequest
    {
    }
}
