// Stand-in for the app's server https://auth.example/ (cannot be had): the callable functions that ApiCaller calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace FirebaseBackend
{
    static partial class Server
    {
        static JToken Call(string name, JObject p, User user, string token)
        {
            switch (name)
            {
                case "handShake":
                    return new JObject { ["selectedKey"] = user.Key, ["selectedPubKey"] = ServerKey.ToXmlString(false), ["PvtKeyID"] = KeyId };
                case "setupUserForFirstUsage":
                    User account = NewUser(false);
                    account.Email = Random(16).ToLowerInvariant() + "@users.auth.example";
                    account.Password = Random(24);
                    account.AnonID = user.Uid;
                    return DorsaZaUser(account, null, account.Password, null);
                case "getDeviceForUser":
                    return GetDeviceForUser(p, user, token);
            }
            if (user.IsAnonymous)
            {
                throw Fail(403, "PERMISSION_DENIED", "This needs an account: sign in first");
            }
            JToken email = p["emailObject"], phone = p["phoneObject"];
            switch (name)
            {
                case "saveUserPubKey":
                    return SaveUserPubKey(p, user, token);
                case "getUserDetails":
                    return new JObject
                    {
                        ["userID"] = user.Uid,
                        ["notificationToken"] = token,
                        ["devices"] = new JArray(user.Devices.Select(d => d.Info)),
                        ["emails"] = new JArray(user.Emails.Select(e => new JObject { ["isRecovery"] = e.IsRecovery, ["encryptedEmail"] = e.Encrypted })),
                        ["phones"] = new JArray(user.Phones.Select(e => new JObject { ["isRecovery"] = e.IsRecovery, ["encryptedPhone"] = e.Encrypted }))
                    };
                case "sendConfirmationEmail":
                    return SendCode(user, (string)p["email"], Regex.IsMatch((string)p["email"] ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), "EMAIL", "Email");
                case "verifyEmailCode":
                    return AddContact(user, email, user.Emails, "hashedEmail", (string)email?["encryptedMail"], "This email is already registered");
                case "addRecoveryEmail":
                    if (!user.Emails.Any(e => e.Hash == (string)email?["hashedEmail"]))
                    {
                        return Result("Email not found");
                    }
                    user.Emails.ForEach(e => e.IsRecovery = e.Hash == (string)email["hashedEmail"]);
                    return Result(null);
                case "deleteUserEmail":
                    return Result(user.Emails.RemoveAll(e => e.Hash == (string)email?["hashedEmail"]) > 0 ? null : "Email not found");
                case "sendConfirmationSMS":
                    string number = (string)p["phone"] ?? "";
                    return SendCode(user, number, Regex.IsMatch(number, @"^\+?[\d\s()-]+$") && number.Count(char.IsDigit) >= 7, "SMS", "Phone");
                case "verifySMSCode":
                    if (user.Phones.Count > 0)
                    {
                        return Result("You can only have one phone #. Delete the current one first");
                    }
                    return AddContact(user, phone, user.Phones, "hashedPhone", (string)phone?["encryptedPhone"], null);
                case "deleteUserPhone":
                    return Result(user.Phones.RemoveAll(e => e.Hash == (string)phone?["hashedPhone"]) > 0 ? null : "Phone # not found");
                case "deleteUserDevice":
                    Device other = Devices.GetValueOrDefault((string)p["deviceObject"]?["deviceID"] ?? "");
                    if (other == null || other.Owner != user)
                    {
                        return Result("Device not found");
                    }
                    user.Devices.Remove(other);
                    Devices.Remove(other.ID);
                    Push(other, "callWipeDevice", "This device was removed from its account");
                    return Result(null);
                case "createDeviceCodeForImport":
                    Device device = Own(user, p["deviceObject"], token);
                    var code = new Code { Value = "import" + Random(24), Target = device.ID, Expire = DateTime.UtcNow.AddSeconds(60), User = user };
                    ImportCodes[code.Value] = code;
                    return new JObject { ["expireAt"] = code.Expire.ToString("o"), ["importKey"] = code.Value, ["deviceID"] = device.ID };
                case "saveUserPvtKey":
                    Own(user, p["deviceObject"], token);
                    user.EncryptedPvtKey = (string)p["encryptedPvtKey"];
                    return Result(null);
                case "sendImportDetails":
                    return SendImportDetails(p, user, token);
                case "getImportLoginDetails":
                    return GetImportLoginDetails(p, user, token);
                case "recoverFromUserEmail":
                    return RecoverFromUserEmail(p, user, token);
                case "getLoginDetails":
                    return GetLoginDetails(p, user, token);
                case "authorizeUserLogin":
                    return AuthorizeUserLogin(p, user, token);
            }
            throw Fail(404, "NOT_FOUND", "Unknown function " + name);
        }

        static JObject Result(string error)
        {
            return new JObject { ["processed"] = error == null, ["error"] = error };
        }

        static JObject DorsaZaUser(User account, string deviceID, string password, string encryptedPvtKey)
        {
            return new JObject { ["login"] = account.Email, ["password"] = password, ["deviceID"] = deviceID, ["anonID"] = account.AnonID, ["encryptedPvtKey"] = encryptedPvtKey };
        }

        static Device Own(User user, JToken info, string token)
        {
            string id = (string)info?["deviceID"] ?? "";
            Device device = Devices.GetValueOrDefault(id);
            if (device == null || (device.Owner != user && Pending.GetValueOrDefault(id)?.PrevUser != user))
            {
                throw Fail(404, "NOT_FOUND", "Unknown device");
            }
            device.Token = token;
            return device;
        }

        static void Move(Device device, User account)
        {
            device.Owner?.Devices.Remove(device);
            device.Owner = account;
            account.Devices.Add(device);
        }

        static JObject GetDeviceForUser(JObject p, User user, string token)
        {
            User account = Users.Values.FirstOrDefault(u => !u.IsAnonymous && u.Email == (string)p["login"]);
            var info = p["deviceInfo"] as JObject ?? new JObject();
            string id = (string)info["deviceID"];
            Device device = Devices.GetValueOrDefault(id ?? "");
            if (account == null || (account != user && account.AnonID != user.Uid && device?.Owner != account))
            {
                throw Fail(403, "PERMISSION_DENIED", "This login does not belong to you");
            }
            if (device == null)
            {
                device = new Device { ID = string.IsNullOrEmpty(id) ? "dev-" + Random(20) : id };
                Devices[device.ID] = device;
            }
            info["deviceID"] = device.ID;
            device.Info = info;
            device.Token = token;
            if (device.Owner != account)
            {
                Move(device, account);
            }
            return DorsaZaUser(account, device.ID, null, null);
        }

        static JObject SaveUserPubKey(JObject p, User user, string token)
        {
            Device device = Own(user, p["deviceObject"], token);
            if ((string)p["keyID"] != KeyId)
            {
                throw Fail(400, "INVALID_ARGUMENT", "Unknown server key");
            }
            string password = Encoding.UTF8.GetString(ServerKey.Decrypt(Convert.FromBase64String((string)p["encryptedPass"]), true));
            JObject inner = JObject.Parse(AesDecrypt(password, (string)p["encryptedObj"]));
            if ((string)inner["deviceObject"]?["deviceID"] != device.ID)
            {
                throw Fail(400, "INVALID_ARGUMENT", "The key does not belong to this device");
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString((string)inner["pubKey"]);
            }
            device.PubKey = (string)inner["pubKey"];
            return Encrypted(device, Result(null));
        }

        static JObject SendCode(User user, string target, bool valid, string kind, string field)
        {
            if (!valid)
            {
                throw Fail(400, "INVALID_ARGUMENT", $"Invalid {field.ToLowerInvariant()}: {target}");
            }
            var code = new Code { Value = RandomNumberGenerator.GetInt32(1000000).ToString("D6"), Target = target, Expire = DateTime.UtcNow.AddMinutes(10), User = user };
            string checkKey = Random(20);
            Codes[checkKey] = code;
            Console.WriteLine($"{kind} CODE for {target}: {code.Value}");
            return new JObject { ["expire"] = code.Expire.ToString("o"), ["checkKey"] = checkKey, ["code"] = null, ["hashed" + field] = Hash(target) };
        }

        static string CheckCode(User user, JToken sent, string hashField)
        {
            Code code = Codes.GetValueOrDefault((string)sent?["checkKey"] ?? "");
            if (code == null || code.User != user || code.Value != (string)sent["code"] || Hash(code.Target) != (string)sent[hashField])
            {
                return "Invalid code";
            }
            return DateTime.UtcNow > code.Expire ? "The code has expired" : null;
        }

        static JObject AddContact(User user, JToken sent, List<Contact> list, string hashField, string encrypted, string duplicate)
        {
            string error = CheckCode(user, sent, hashField);
            if (error == null && list.Any(c => c.Hash == (string)sent[hashField]))
            {
                error = duplicate;
            }
            if (error != null)
            {
                return Result(error);
            }
            Codes.Remove((string)sent["checkKey"]);
            list.Add(new Contact { Hash = (string)sent[hashField], Encrypted = encrypted });
            return Result(null);
        }

        static JObject SendImportDetails(JObject p, User user, string token)
        {
            Device own = Own(user, p["deviceObject"], token);
            string[] parts = ((string)p["importCode"] ?? "").Split('|');
            Code code = ImportCodes.GetValueOrDefault(parts[0]);
            Device device = code == null ? null : Devices.GetValueOrDefault(code.Target);
            if (device == null || DateTime.UtcNow > code.Expire || parts.Length < 2 || parts[1] != code.Target || device.Owner != code.User)
            {
                return Result("The code is invalid or has expired");
            }
            if (device.Owner == user)
            {
                return Result("This device is already in your account");
            }
            ImportCodes.Remove(parts[0]);
            Pending[device.ID] = new Import { PrevUser = device.Owner, Account = user, PubKey = own.PubKey };
            Move(device, user);
            Push(device, "callProcessImport", "Your account is ready to be imported");
            return Result(null);
        }

        static JObject GetImportLoginDetails(JObject p, User user, string token)
        {
            string id = (string)p["deviceObject"]?["deviceID"] ?? "";
            Import import = Pending.GetValueOrDefault(id);
            if (import == null || (import.PrevUser != user && import.Account != user))
            {
                throw Fail(404, "NOT_FOUND", "No import is pending for this device");
            }
            Device device = Devices[id];
            device.Token = token;
            JObject reply = Encrypted(device, DorsaZaUser(import.Account, id, import.Account.Password, import.PubKey == null ? null : import.Account.EncryptedPvtKey));
            device.PubKey = import.PubKey ?? device.PubKey;
            Pending.Remove(id);
            return reply;
        }

        static JObject RecoverFromUserEmail(JObject p, User user, string token)
        {
            Device device = Own(user, p["deviceObject"], token);
            JToken sent = p["emailObject"];
            string error = CheckCode(user, sent, "hashedEmail");
            if (error != null)
            {
                throw Fail(400, "INVALID_ARGUMENT", error);
            }
            User account = Users.Values.FirstOrDefault(u => u != user && u.Emails.Any(e => e.IsRecovery && e.Hash == (string)sent["hashedEmail"]));
            if (account == null)
            {
                throw Fail(404, "NOT_FOUND", "No account uses this email for recovery");
            }
            Codes.Remove((string)sent["checkKey"]);
            Pending[device.ID] = new Import { PrevUser = device.Owner, Account = account };
            Move(device, account);
            Push(device, "callProcessImport", "Your account was recovered");
            return Result(null);
        }

        static AuthRequest FindRequest(JObject p)
        {
            string url = ((string)p["url"] ?? "").Split('?', '#')[0].TrimEnd('/');
            AuthRequest request = Requests.GetValueOrDefault(url.Substring(url.LastIndexOf('/') + 1));
            if (request == null || (request.Type != "authorization" && DateTime.UtcNow > request.Created.AddMinutes(10)))
            {
                throw Fail(404, "NOT_FOUND", "This code is not valid or has expired");
            }
            return request;
        }

        static JObject GetLoginDetails(JObject p, User user, string token)
        {
            Device device = Own(user, p["deviceInfo"], token);
            AuthRequest r = FindRequest(p);
            bool contract = r.Type == "authorization";
            return Encrypted(device, new JObject
            {
                ["authID"] = r.ContractId ?? r.Id,
                ["userID"] = user.Uid,
                ["appUserID"] = Hash(user.Uid + r.Application),
                ["type"] = r.Type,
                ["application"] = r.Application,
                ["imgUrl"] = r.ImgUrl,
                ["customID"] = r.Id,
                ["question"] = r.Question,
                ["isAuthorized"] = r.State == "fullfilled",
                ["email"] = r.Email,
                ["phone"] = r.Phone,
                ["state"] = r.State,
                ["emails"] = contract && r.Email != null ? new JArray(r.Email) : null,
                ["phones"] = contract && r.Phone != null ? new JArray(r.Phone) : null,
                ["creationMiliUnixTime"] = new DateTimeOffset(r.Created).ToUnixTimeMilliseconds(),
                ["lastUpdateMiliUnixTime"] = new DateTimeOffset(r.Updated).ToUnixTimeMilliseconds()
            });
        }

        static JObject AuthorizeUserLogin(JObject p, User user, string token)
        {
            Device device = Own(user, p["deviceInfo"], token);
            AuthRequest r = FindRequest(p);
            if (r.State != "pending")
            {
                throw Fail(400, "FAILED_PRECONDITION", "This request was already " + (r.State == "denied" ? "denied" : "fulfilled"));
            }
            bool deny = (bool?)p["denyAuthorize"] ?? false;
            bool emailOk = r.Email == null || user.Emails.Any(e => e.Hash == Hash(r.Email));
            bool phoneOk = r.Phone == null || user.Phones.Any(e => e.Hash == Hash(r.Phone));
            if (!deny && r.Type != "login" && (!emailOk || !phoneOk))
            {
                throw Fail(403, "PERMISSION_DENIED", "No authorized email or phone # was found for this request");
            }
            r.State = deny ? "denied" : "fullfilled";
            r.Updated = DateTime.UtcNow;
            r.AppUserID = Hash(user.Uid + r.Application);
            Console.WriteLine($"RP REQUEST {r.Id} {r.State} by {r.AppUserID}");
            bool mobile = (bool?)p["isMobile"] ?? false;
            return Encrypted(device, new JObject
            {
                ["authorized"] = !deny,
                ["denyAuthorization"] = deny,
                ["mobileRedirUrl"] = !deny && mobile ? "https://login.sample-one.example/done/" + r.Id : null
            });
        }
    }
}
