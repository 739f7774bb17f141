/*
 * Holds the data shapes that ApiCaller sends to and reads from the server functions, as plain
 * property bags whose property names serve as the JSON keys, so renaming a property changes what
 * goes over the wire. AuthDeviceInfo.LoadInfoAsync builds the current device's description from
 * Xamarin.Essentials DeviceInfo plus a device key read from the secure store. Email and phone
 * entries carry only encrypted values and decrypt them on request through DorsaZaUtils.
 * EncryptedObject is the two-part envelope used for encrypted replies.
 */
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Collections.Generic;
using WelraTix.DorsaZa.Base;

namespace WelraTix.DorsaZa.Models
{
    [Serializable]
    public class DorsaZaUser
    {
        /// <summary>
        /// This is the only constructor, and its parameter names match the property names, which
        /// lets a JSON serializer such as Newtonsoft fill in all five values through it.
        /// </summary>
        public DorsaZaUser(string login, string password, string deviceID, string anonID, string encryptedPvtKey)
        {
            this.login = login;
            this.password = password;
            this.deviceID = deviceID;
            this.anonID = anonID;
            this.encryptedPvtKey = encryptedPvtKey;
        }

        public string login
        {
            get; set;
        }
        public string password
        {
            get; set;
        }
        public string deviceID
        {
            get; set;
        }
        public string anonID
        {
            get; set;
        }
        public string encryptedPvtKey
        {
            get; set;
        }
    }

    [Serializable]
    public class DorsaZaUserInfo
    {
        public DorsaZaUserInfo() { }

        public string userID { get; set; }
        public string notificationToken { get; set; }

        public List<AuthDeviceInfo> devices { get; set; }
        public List<EmailInfo> emails { get; set; }
        public List<PhoneInfo> phones { get; set; }
    }

    public class AuthDeviceInfo
    {
        public AuthDeviceInfo()
        {
        }

        public string model { get; set; }
        public string name { get; set; }
        public string version { get; set; }
        public string deviceID { get; set; }

        /// <summary>
        /// Builds a new object on each call rather than caching one; deviceID comes from the secure
        /// store under deviceKey, not from DeviceInfo.
        /// </summary>
        public static async Task<AuthDeviceInfo> LoadInfoAsync()
        {
            AuthDeviceInfo deviceInfo = new AuthDeviceInfo
            {
                model = DeviceInfo.Model,
                name = DeviceInfo.Name,
                version = DeviceInfo.VersionString,
                isPhysicalDevice = DeviceInfo.DeviceType == DeviceType.Physical
            };

            deviceInfo.deviceID = await DorsaZaUtils.GetFromSecureStore("deviceKey");

            return deviceInfo;
        }

        /// <summary>
        /// Stays true only for objects made another way, for example deserialized without this key;
        /// LoadInfoAsync always sets it from DeviceInfo.DeviceType.
        /// </summary>
        public bool isPhysicalDevice { get; set; } = true;
    }

    public class EmailInfo
    {
        public bool isRecovery
        {
            get; set;
        }

        public string encryptedEmail
        {
            get; set;
        }

        /// <summary>
        /// Decrypts on every call and keeps nothing, so the plain address never becomes a property
        /// of this object.
        /// </summary>
        public async Task<string> getDecryptedEmail()
        {
            return await DorsaZaUtils.DecryptText(encryptedEmail);
        }
    }

    public class PhoneInfo
    {
        public bool isRecovery
        {
            get; set;
        }

        public string encryptedPhone
        {
            get; set;
        }
        public async Task<string> getDecryptedPhone()
        {
            return await DorsaZaUtils.DecryptText(encryptedPhone);
        }
    }

    /// <summary>
    /// CallSendConfirmationEmail returns this object, and the verify, add-recovery, delete and
    /// recover calls in ApiCaller send it back to the server under the emailObject key.
    /// </summary>
    public class ResponseEmailObject
    {
        public ResponseEmailObject()
        {
        }
        public string expire
        {
            get; set;
        }

        public string checkKey
        {
            get; set;
        }

        public string code
        {
            get; set;
        }

        public string encryptedMail
        {
            get; set;
        }

        public string hashedEmail
        {
            get; set;
        }
    }

    /// <summary>
    /// Plays the same round-trip role for SMS confirmation, sent back under phoneObject.
    /// </summary>
    public class ResponsePhoneObject
    {
        public ResponsePhoneObject() { }

        public string expire
        {
            get; set;
        }

        public string checkKey
        {
            get; set;
        }

        public string code
        {
            get; set;
        }

        public string encryptedPhone
        {
            get; set;
        }

        public string hashedPhone
        {
            get; set;
        }
    }

    /// <summary>
    /// ApiCaller's login calls send only url, isMobile and denyAuthorize from this object, and pair
    /// them with freshly loaded device info instead of the deviceInfo property.
    /// </summary>
    public class RequestAuthObject
    {
        public RequestAuthObject()
        {
        }

        public string url { get; set; }

        public AuthDeviceInfo deviceInfo { get; set; }

        public bool isMobile { get; set; }

        public bool denyAuthorize { get; set; }
    }

    public class ResponseAuthObject
    {
        public ResponseAuthObject()
        {
        }

        public string mobileRedirUrl { get; set; }
        public bool authorized { get; set; }
        public bool denyAuthorization { get; set; }
    }

    public class StandardResponse
    {
        public StandardResponse()
        {
        }
        /// <summary>
        /// CallSendImportDetails moves on to its second server call only when this is true.
        /// </summary>
        public bool processed { get; set; }
        public string error { get; set; }
    }

    public class ResponseImportObject
    {
        public ResponseImportObject()
        {
        }

        public string expireAt
        {
            get; set;
        }

        public string importKey
        {
            get; set;
        }

        public string deviceID
        {
            get; set;
        }
    }

    public class AuthorizationObject
    {
        public AuthorizationObject() { }

        public string authID { get; set; }
        public string userID { get; set; }
        public string appUserID { get; set; }
        public AuthTypes type { get; set; }
        public string application { get; set; }
        public string imgUrl { get; set; }
        public string customID { get; set; }
        public string question { get; set; }
        public string sessionID { get; set; }

        public bool isAuthorized { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public AuthStates state { get; set; }
        public List<string> emails { get; set; }
        public List<string> phones { get; set; }
        /// <summary>
        /// Nullable, so a timestamp missing from the reply stays null instead of becoming 0.
        /// </summary>
        public long? creationMiliUnixTime { get; set; }
        public long? lastUpdateMiliUnixTime { get; set; }

    }

    public class ImportModelObserver
    {
        public string mili { get; set; }
    }

    public class HandShakeObject
    {
        public HandShakeObject() { }

        public string selectedKey { get; set; }
        public string selectedPubKey { get; set; }
        public string PvtKeyID { get; set; }
    }

    /// <summary>
    /// The property names match the encryptedPass and encryptedObj keys that CallSaveUserPubKey
    /// sends, so requests and replies use one envelope shape.
    /// </summary>
    public class EncryptedObject
    {
        public EncryptedObject()
        {
        }

        public string encryptedPass { get; set; }
        public string encryptedObj { get; set; }
    }

}
