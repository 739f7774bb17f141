/*
 * Device identity, Firebase sign-in and encryption helpers built on SecureStorage, which holds an
 * RSA key pair, the device key, the login, the password and the handshake's selectedKey.
 * WipeUserDevice rebuilds all of these in a set order. Local text is encrypted with AES-CBC under
 * the SHA-256 of selectedKey and kept as base64 of the IV followed by the ciphertext. Text going
 * to the server is RSA-encrypted with the handshake's public key. Objects from the server arrive
 * as an RSA-wrapped password plus AES-wrapped JSON.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PAClientShared;
using Plugin.Firebase.Auth;
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Base
{
    public static class DorsaZaUtils
    {
        public static readonly IPALog log = Logging.GetClassLogger("DorsaZaUtils");

        public static double ScreenWidth
        {
            get { return DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density; }
        }

        public static bool IsAndroid
        {
            get { return Device.RuntimePlatform == Device.Android; }
        }

        public static void ShowError(string title, string message)
        {
            // Dispatches to the UI thread, so callers on any thread may use it; the caller neither
            // waits for nor sees the alert's outcome.
            Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(title, message, "OK"));
        }

        public static Task<string> GetFromSecureStore(string key)
        {
            return SecureStorage.GetAsync(key);
        }

        public static async Task GetUpdatedDorsaZaUser()
        {
            DorsaZaUserInfo userInfo = await ApiCaller.Instance.CallGetUserDetails();
            if (userInfo != null)
            {
                ApiState.CurrentAuthUserInfo = userInfo;
            }
        }

        public static async Task CallLogin()
        {
            await DorsaZa.CheckCurrentUser();
            // No real user after the check means no login was stored, so a message on CHANNEL_NAME
            // asks for the initial screen.
            if (DorsaZaSupport.IsAnonymousOrNullUser())
            {
                MessagingCenter.Send(ApiCaller.CALL_INITIAL_SCREEN, ApiCaller.CHANNEL_NAME);
            }
        }

        public static async Task WipeUserDevice()
        {
            await CrossFirebaseAuth.Current.SignOutAsync();
            // Removes every stored key and credential of the old identity before the new ones are
            // written.
            SecureStorage.RemoveAll();
            ApiState.CurrentAuthUserInfo = null;
            ApiSettings.UserHasPublicKeyOnTheServer = false;
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                await SecureStorage.SetAsync("RSAPrivateXMLKey", rsa.ToXmlString(true));
                await SecureStorage.SetAsync("RSAPublicXMLKey", rsa.ToXmlString(false));
            }

            // There is no stored login and no user at this point, so this signs in anonymously;
            // the setup calls that follow run under that session.
            await DorsaZa.CheckCurrentUser();
            DorsaZaUser user = await ApiCaller.Instance.CallSetupUserForUsage();
            DorsaZaUser device = await ApiCaller.Instance.CallGetDeviceForUser(user);
            await SecureStorage.SetAsync("deviceKey", device.deviceID);
            await SecureStorage.SetAsync("login", user.login);
            await SecureStorage.SetAsync("password", user.password);
            // The login is now stored and the signed-in user is anonymous, so this second check
            // signs in with the new email and password.
            await DorsaZa.CheckCurrentUser();
            // Runs before SaveUserPubKey, which otherwise makes its own handshake call whenever
            // ApiState.HandShake is null.
            await ApiCaller.Instance.CallHandShake();
            await SaveUserPubKey();
            await GetUpdatedDorsaZaUser();
        }

        public static async Task SaveUserPubKey()
        {
            if (ApiState.HandShake == null)
            {
                await ApiCaller.Instance.CallHandShake();
            }

            StandardResponse response = await ApiCaller.Instance.CallSaveUserPubKey(ApiState.HandShake?.PvtKeyID, await GetFromSecureStore("RSAPublicXMLKey"));
            // Set to true only when the response is non-null and has processed set; a null
            // response stores false.
            ApiSettings.UserHasPublicKeyOnTheServer = response != null && response.processed;
        }

        public static async Task<string> EncryptText(string text)
        {
            return AESEncryptText(text, await GetFromSecureStore("selectedKey"));
        }

        public static async Task<string> DecryptText(string text)
        {
            return AESDecryptText(text, await GetFromSecureStore("selectedKey"));
        }

        public static string HashText(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        /// <summary>
        /// Aes.Create makes a fresh random IV on each call, so the same input gives different
        /// output each time; the default PKCS7 padding applies.
        /// </summary>
        public static string AESEncryptText(string text, string password)
        {
            using (Aes aes = Aes.Create())
            {
                // The key is the 32-byte SHA-256 of the password, so AES-256 is used whatever the
                // password's length.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(encrypted).ToArray());
            }
        }

        private static string AESDecryptText(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                // Fails if the decoded data is shorter than the 16-byte IV; a wrong key or altered
                // data gives a padding exception or, rarely, garbled text.
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }

        public static string RSAServerEncryptText(string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                // Throws if HandShake is unset; the true flag selects OAEP padding, and RSA caps
                // the input length, so only short text fits.
                rsa.FromXmlString(ApiState.HandShake.selectedPubKey);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
            }
        }

        public static string GetRandomAlpha(int length)
        {
            const string letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return new string(Enumerable.Range(0, length).Select(i => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
        }

        public static async Task<T> GetDecryptedObject<T>(EncryptedObject encryptedObject)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(await GetFromSecureStore("RSAPrivateXMLKey"));
                // The password is RSA-OAEP decrypted with the stored private key; the object is
                // JSON encrypted by the AESEncryptText scheme under that password.
                string password = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encryptedObject.encryptedPass), true));
                return JsonConvert.DeserializeObject<T>(AESDecryptText(encryptedObject.encryptedObj, password));
            }
        }
    }
}
