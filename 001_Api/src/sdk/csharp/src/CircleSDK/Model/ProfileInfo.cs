/*
 * Profile record holding an id, a user name and a display name, each serialized under the
 * camel-case key in its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class ProfileInfo
    {
        [DataMember(Name="profileId")]
        public string ProfileId { get; set; }

        [DataMember(Name="userName")]
        public string UserName { get; set; }

        [DataMember(Name="displayName")]
        public string DisplayName { get; set; }
    }
}
