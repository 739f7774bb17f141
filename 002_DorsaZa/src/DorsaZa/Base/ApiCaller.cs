/*
 * Wraps server operations as async methods that each call a Firebase callable function through
 * CallFirebaseFunctions, reached through the lazily created Instance. CallFirebaseFunctions makes
 * sure a user exists, merges the caller's parameters into a dictionary that already holds
 * returnType=json, sends that as one JSON string and reads the reply back as the requested type.
 * Most wrappers first send an anonymous or missing user to login and return null, often load the
 * current device description, and turn any exception into a logged error and a null result. Login,
 * import and key calls exchange EncryptedObject payloads, and those that need the server to hold
 * this device's public key upload it first when ApiSettings says it is missing.
 * CallGetLoginDetails and CallAuthorizeUserLogin rethrow errors with a shortened message instead
 * of returning null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Firebase.Auth;
using Plugin.Firebase.Functions;
using Newtonsoft.Json;

using WelraTix.DorsaZa.Models;
using WelraTix.DorsaZa.GlobalModels;
using System.Linq;
using EmbedIO;
using Plugin.Firebase.Core.Exceptions;

namespace WelraTix.DorsaZa.Base
{
    public class ApiCaller
    {
        // Constants
        public const string CHANNEL_NAME = "mainNotification";
        public const string CALL_SECURITY = "callSecurityScreen";
        public const string CALL_WIPE_DEVICE = "callWipeDevice";
        public const string CALL_PROCESS_IMPORT = "callProcessImport";
        public const string CALL_INITIAL_SCREEN = "callInitialScreen";

        public const string DEFAULT_URL = "https://auth.example/";
        public const string DEFAULT_CIRCLE_SECURITY_URL = "https://access.security.example/";
        public const string DEFAULT_CIRCLE_SECURITY_URL_2 = "https://auth.security.example/";
        public const string LOGIN_URL = "https://auth.example/login/";
        public const string TWOFACTOR_URL = "https://auth.example/2fa/";
        public const string DEFAULT_IMPORT = "import";

        private static ApiCaller _instace;

        /// <summary>
        /// Creates one shared ApiCaller on first read; every later read returns that same object,
        /// and since the class has no instance fields, all call state lives in the method
        /// arguments.
        /// </summary>
        public static ApiCaller Instance
        {
            get
            {
                if (_instace == null)
                {
                    _instace = new ApiCaller();
                }

                return _instace;
            }
        }

        /// <summary>
        /// The merged parameters go to the function as a single JSON string rather than as a
        /// structured object, and the plugin's CallAsync converts the reply into TResponse;
        /// exceptions from the plugin are not caught here but in the calling wrapper's catch block.
        /// </summary>
        public async Task<TResponse> CallFirebaseFunctions<TResponse>(string functionName, Dictionary<string, object> dicParams = null)
        {
            // Only a null user triggers CheckCurrentUser here; an anonymous user passes straight
            // through, which is why most wrappers add their own anonymous-or-null guard.
            if (DorsaZaSupport.IsNullUser())
            {
                await DorsaZa.CheckCurrentUser();
            }

            // The caller's entries are added after the fixed returnType entry; for example
            // dicParams {email: "a@b"} becomes {"returnType":"json","email":"a@b"}, and nested
            // objects such as AuthDeviceInfo are written out using their property names.
            Dictionary<string, object> dicTotalParams = new Dictionary<string, object>() { { "returnType", "json" } };
            if (dicParams != null)
            {
                dicTotalParams.AddRange(dicParams);
            }

            string jsonParams = JsonConvert.SerializeObject(dicTotalParams);

            return await CrossFirebaseFunctions.Current.GetHttpsCallable(functionName).CallAsync<TResponse>(jsonParams);
        }

        /// <summary>
        /// Uses only the null-user test, so an anonymous user may call setupUserForFirstUsage,
        /// unlike most methods below.
        /// </summary>
        public async Task<DorsaZaUser> CallSetupUserForUsage()
        {
            try
            {
                if (DorsaZaSupport.IsNullUser())
                {
                    await DorsaZa.CheckCurrentUser();
                }

                DorsaZaUser result = await CallFirebaseFunctions<DorsaZaUser>("setupUserForFirstUsage");
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is swallowed and the method falls
                // through to return null, so callers cannot tell a server error from an empty
                // reply.
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends tempUser's login and anonID with freshly loaded device info; a null tempUser
        /// throws inside the try and so ends as a logged error and a null result.
        /// </summary>
        public async Task<DorsaZaUser> CallGetDeviceForUser(DorsaZaUser tempUser)
        {
            try
            {
                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();

                var url_params = new Dictionary<string, object>
                {
                    { "login", tempUser.login },
                    { "anonID", tempUser.anonID },
                    { "deviceInfo", deviceInfo }
                };

                DorsaZaUser result = await CallFirebaseFunctions<DorsaZaUser>("getDeviceForUser", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<DorsaZaUserInfo> CallGetUserDetails()
        {
            try
            {
                // Anonymous or missing users are sent to login and get null at once without any
                // server call; this guard opens every method below except CallHandShake, so their
                // null can mean either "login started" or "failed".
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                DorsaZaUserInfo result = await CallFirebaseFunctions<DorsaZaUserInfo>("getUserDetails");
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The ResponseEmailObject returned here is the type that CallVerifyEmailCode,
        /// CallAddRecoveryEmail, CallDeleteEmail and CallRecoverFromUserEmail take as input.
        /// </summary>
        public async Task<ResponseEmailObject> CallSendConfirmationEmail(string email)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "email", email }
                };

                ResponseEmailObject result = await CallFirebaseFunctions<ResponseEmailObject>("sendConfirmationEmail", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<StandardResponse> CallVerifyEmailCode(ResponseEmailObject emailObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "emailObject", emailObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("verifyEmailCode", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<StandardResponse> CallAddRecoveryEmail(ResponseEmailObject emailObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "emailObject", emailObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("addRecoveryEmail", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<StandardResponse> CallDeleteEmail(ResponseEmailObject emailObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "emailObject", emailObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("deleteUserEmail", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The ResponsePhoneObject returned here is the type that CallVerifySMSCode and
        /// CallDeletePhone take as input.
        /// </summary>
        public async Task<ResponsePhoneObject> CallSendConfirmationSMS(string phone)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "phone", phone }
                };

                ResponsePhoneObject result = await CallFirebaseFunctions<ResponsePhoneObject>("sendConfirmationSMS", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<StandardResponse> CallVerifySMSCode(ResponsePhoneObject phoneObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "phoneObject", phoneObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("verifySMSCode", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<StandardResponse> CallDeletePhone(ResponsePhoneObject phoneObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "phoneObject", phoneObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("deleteUserPhone", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends the device info supplied by the caller rather than loading the current device,
        /// unlike the import, login and key methods below.
        /// </summary>
        public async Task<StandardResponse> CallDeleteDevice(AuthDeviceInfo deviceInfo)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("deleteUserDevice", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends the current device's info as deviceObject and returns the server's import details
        /// (expiry, import key and device ID) or null.
        /// </summary>
        public async Task<ResponseImportObject> CallCreateDeviceCodeForImport()
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("callCreateDeviceCodeForImport deviceInfo=null");
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo }
                };

                ResponseImportObject result = await CallFirebaseFunctions<ResponseImportObject>("createDeviceCodeForImport", url_params);
                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        public async Task<DorsaZaUser> CallGetImportLoginDetails()
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallGetImportLoginDetails deviceInfo=null");
                    return null;
                }

                // Uploads the public key through SaveUserPubKey before requesting the encrypted
                // reply below, whenever ApiSettings records that the server does not have it yet.
                if (!ApiSettings.UserHasPublicKeyOnTheServer)
                {
                    await DorsaZaUtils.SaveUserPubKey();
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo }
                };

                EncryptedObject result = await CallFirebaseFunctions<EncryptedObject>("getImportLoginDetails", url_params);
                if (result == null) return null;
                // The reply arrives as an EncryptedObject (encryptedPass plus encryptedObj), and
                // GetDecryptedObject turns it into a DorsaZaUser locally.
                DorsaZaUser decryptedObject = await DorsaZaUtils.GetDecryptedObject<DorsaZaUser>(result);
                if (string.IsNullOrEmpty(decryptedObject.ToString()))
                {
                    return null;
                }

                return decryptedObject;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Runs two server calls in a fixed order: first the encrypted private key is saved, and
        /// only then is the import code sent.
        /// </summary>
        public async Task<StandardResponse> CallSendImportDetails(string importCode)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallGetImportLoginDetails deviceInfo=null");
                    return null;
                }

                // The private key is read from the secure store under RSAPrivateXMLKey; a missing
                // or empty value returns null before anything is sent.
                string privateKey = await DorsaZaUtils.GetFromSecureStore("RSAPrivateXMLKey");
                if (string.IsNullOrEmpty(privateKey))
                {
                    DorsaZaUtils.log.Debug("CallGetImportLoginDetails pvtKey=null");
                    return null;
                }

                // The key is passed through EncryptText before upload; sendImportDetails runs only
                // when saveUserPvtKey replies with processed set to true, and a null reply or
                // processed false returns null.
                string encryptedPrivateKey = await DorsaZaUtils.EncryptText(privateKey);
                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo },
                    { "encryptedPvtKey", encryptedPrivateKey }
                };

                StandardResponse saveResult = await CallFirebaseFunctions<StandardResponse>("saveUserPvtKey", url_params);
                if (saveResult == null || !saveResult.processed) return null;

                // A new dictionary replaces the first one, so the second call carries the device
                // info and import code but not the encrypted key.
                url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo },
                    { "importCode", importCode }
                };
                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("sendImportDetails", url_params);

                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Errors leave this method as exceptions rather than null; the catch block logs them and
        /// usually shortens the message before rethrowing.
        /// </summary>
        public async Task<AuthorizationObject> CallGetLoginDetails(RequestAuthObject requestAuthObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallGetLoginDetails deviceInfo=null");
                    return null;
                }

                if (!ApiSettings.UserHasPublicKeyOnTheServer)
                {
                    await DorsaZaUtils.SaveUserPubKey();
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceInfo", deviceInfo },
                    { "url", requestAuthObject.url },
                    { "isMobile", requestAuthObject.isMobile },
                    { "denyAuthorize", requestAuthObject.denyAuthorize }
                };

                EncryptedObject result = await CallFirebaseFunctions<EncryptedObject>("getLoginDetails", url_params);
                if (result == null) return null;
                AuthorizationObject decryptedObject = await DorsaZaUtils.GetDecryptedObject<AuthorizationObject>(result);
                // A decrypted object without an application name is rejected here, and the catch
                // below rethrows that exception unchanged because its message contains no UserInfo
                // marker.
                if (string.IsNullOrEmpty(decryptedObject.application))
                {
                    throw new Exception("Application seems to be invalid");
                }

                return decryptedObject;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
                // Keeps the text before "UserInfo" and then the part between its first two quotes;
                // for example Error "App not found" UserInfo={...} splits into ["Error ", "App not
                // found", " "], so the new exception says App not found. With no quote, the whole
                // prefix is used.
                string[] firstpart = ex.Message.Split("UserInfo");
                if (firstpart.Length > 1)
                {
                    firstpart = firstpart[0].Split("\"");
                    if (firstpart.Length > 1)
                        throw new Exception(firstpart[1]);
                    else
                        throw new Exception(firstpart[0]);
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as CallGetLoginDetails but calls authorizeUserLogin and decrypts
        /// a ResponseAuthObject; its catch shortens messages the same way but does not log them.
        /// </summary>
        public async Task<ResponseAuthObject> CallAuthorizeUserLogin(RequestAuthObject requestAuthObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallAuthorizeUserLogin deviceInfo=null");
                    return null;
                }

                if (!ApiSettings.UserHasPublicKeyOnTheServer)
                {
                    await DorsaZaUtils.SaveUserPubKey();
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceInfo", deviceInfo },
                    { "url", requestAuthObject.url },
                    { "isMobile", requestAuthObject.isMobile },
                    { "denyAuthorize", requestAuthObject.denyAuthorize }
                };

                EncryptedObject result = await CallFirebaseFunctions<EncryptedObject>("authorizeUserLogin", url_params);
                if (result == null) return null;
                ResponseAuthObject decryptedObject = await DorsaZaUtils.GetDecryptedObject<ResponseAuthObject>(result);
                if (string.IsNullOrEmpty(decryptedObject.ToString()))
                {
                    return null;
                }

                return decryptedObject;
            }
            catch (Exception ex)
            {
                string[] firstpart = ex.Message.Split("UserInfo");
                if (firstpart.Length > 1)
                {
                    firstpart = firstpart[0].Split("\"");
                    if (firstpart.Length > 1)
                        throw new Exception(firstpart[1]);
                    else
                        throw new Exception(firstpart[0]);
                }
                else
                    throw ex;
            }
        }

        public async Task<StandardResponse> CallRecoverFromUserEmail(ResponseEmailObject emailObject)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallRecoverFromUserEmail deviceInfo=null");
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo },
                    { "emailObject", emailObject }
                };

                StandardResponse result = await CallFirebaseFunctions<StandardResponse>("recoverFromUserEmail", url_params);

                if (result == null) return null;
                return result;
            }
            catch (Exception ex)
            {
                // Shows the text between the first and last double quotes; for example Failed:
                // "Email not registered" displays Email not registered. With no quote, start and
                // end are -1, so Substring(0, 0) gives an empty message, and Math.Max stops a
                // single quote from producing a negative length.
                int start = ex.Message.IndexOf("\"");
                int end = ex.Message.LastIndexOf("\"");
                DorsaZaUtils.ShowError("Whoops", ex.Message.Substring(start + 1, Math.Max(0, end - start - 1)));
            }

            return null;
        }

        /// <summary>
        /// Has no guard beyond the null-user check in CallFirebaseFunctions; ApiState.HandShake is
        /// replaced only when a non-null reply arrives.
        /// </summary>
        public async Task<HandShakeObject> CallHandShake()
        {
            try
            {
                HandShakeObject result = await CallFirebaseFunctions<HandShakeObject>("handShake");

                if (result == null) return null;
                ApiState.HandShake = result;
                return result;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Sends the public key encrypted with a one-off password: the JSON of device info and key
        /// is AES-encrypted with a random password, and that password is itself encrypted with
        /// RSAServerEncryptText, so both parts travel together.
        /// </summary>
        public async Task<StandardResponse> CallSaveUserPubKey(string keyID, string pubKey)
        {
            try
            {
                if (DorsaZaSupport.IsAnonymousOrNullUser())
                {
                    await DorsaZaUtils.CallLogin();
                    return null;
                }

                AuthDeviceInfo deviceInfo = await AuthDeviceInfo.LoadInfoAsync();
                if (deviceInfo == null)
                {
                    DorsaZaUtils.log.Debug("CallSaveUserPubKey deviceInfo=null");
                    return null;
                }

                var objectParams = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo },
                    { "pubKey", pubKey }
                };
                string serializedObject = JsonConvert.SerializeObject(objectParams);
                string encryptedPassword = DorsaZaUtils.GetRandomAlpha(64);
                // Each character becomes its code in two uppercase hex digits; an ASCII letter
                // such as 'a' (97) becomes "61", so 64 letters give a 128-digit hex password.
                encryptedPassword = string.Join("", encryptedPassword.Select(c => ((int)c).ToString("X2")));
                // AES must run before the next line, because the next line overwrites
                // encryptedPassword with its RSA-encrypted form.
                string encryptedObject = DorsaZaUtils.AESEncryptText(serializedObject, encryptedPassword);
                encryptedPassword = DorsaZaUtils.RSAServerEncryptText(encryptedPassword);

                // If either encryption step returns null, nothing is sent.
                if (encryptedObject == null || encryptedPassword == null)
                {
                    DorsaZaUtils.log.Debug("CallSaveUserPubKey encryptedObj = null or encryptedPass = null");
                    return null;
                }

                var url_params = new Dictionary<string, object>
                {
                    { "deviceObject", deviceInfo },
                    { "keyID", keyID },
                    { "encryptedPass", encryptedPassword },
                    { "encryptedObj", encryptedObject }
                };

                // The server answers in the same two-part encrypted form, which GetDecryptedObject
                // turns into a StandardResponse.
                EncryptedObject result = await CallFirebaseFunctions<EncryptedObject>("saveUserPubKey", url_params);

                if (result == null) return null;
                StandardResponse decryptedObject = await DorsaZaUtils.GetDecryptedObject<StandardResponse>(result);
                if (string.IsNullOrEmpty(decryptedObject.ToString()))
                {
                    return null;
                }

                return decryptedObject;
            }
            catch (Exception ex)
            {
                DorsaZaUtils.log.Error(ex.Message);
            }

            return null;
        }
    }
}
