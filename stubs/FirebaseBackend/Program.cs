// Stand-in for the app's server https://auth.example/ (Firebase sign-in, callable functions, cloud messaging; cannot be had): HTTP, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseBackend
{
    class User
    {
        public string Uid, Email, Password, Key, AnonID, EncryptedPvtKey;
        public bool IsAnonymous;
        public List<Device> Devices = new List<Device>();
        public List<Contact> Emails = new List<Contact>();
        public List<Contact> Phones = new List<Contact>();
    }

    class Device
    {
        public string ID, PubKey, Token;
        public JObject Info;
        public User Owner;
    }

    class Contact
    {
        public string Hash, Encrypted;
        public bool IsRecovery;
    }

    class Code
    {
        public string Value, Target;
        public DateTime Expire;
        public User User;
    }

    class Import
    {
        public User PrevUser, Account;
        public string PubKey;
    }

    class AuthRequest
    {
        public string Id, Type, Application, Question, Email, Phone, ContractId, ImgUrl, State, AppUserID;
        public DateTime Created, Updated;
        public string Url => $"https://login.sample-one.example/{(Type == "twoFactor" ? "2fa" : Type)}/{Id}";
    }

    class Failure : Exception
    {
        public int Status;
        public string Code;

        public Failure(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }
    }

    static partial class Server
    {
        static readonly object Lock = new object();
        static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        static readonly Dictionary<string, User> Tokens = new Dictionary<string, User>();
        static readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        static readonly Dictionary<string, Code> Codes = new Dictionary<string, Code>();
        static readonly Dictionary<string, Code> ImportCodes = new Dictionary<string, Code>();
        static readonly Dictionary<string, Import> Pending = new Dictionary<string, Import>();
        static readonly Dictionary<string, AuthRequest> Requests = new Dictionary<string, AuthRequest>();
        static readonly Dictionary<string, List<JObject>> Inbox = new Dictionary<string, List<JObject>>();
        static readonly RSACryptoServiceProvider ServerKey = new RSACryptoServiceProvider(2048);
        static readonly string KeyId = "key-" + Hex(8);

        static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--port");
            string port = index >= 0 && index + 1 < args.Length ? args[index + 1] : "5080";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"FirebaseBackend listening on http://127.0.0.1:{port}/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            int status = 200;
            JToken reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Lock)
                {
                    reply = Route(context.Request, body.Trim().Length > 0 ? JObject.Parse(body) : new JObject());
                }
            }
            catch (Exception ex)
            {
                var failure = ex as Failure ?? new Failure(500, "INTERNAL", ex.Message.Replace('"', '\''));
                status = failure.Status;
                reply = new JObject { ["error"] = new JObject { ["status"] = failure.Code, ["message"] = failure.Message } };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static JToken Route(HttpListenerRequest request, JObject body)
        {
            string path = request.Url.AbsolutePath.Trim('/');
            if (path == "auth/anonymous")
            {
                return SignedIn(NewUser(true));
            }
            if (path == "auth/signin")
            {
                User user = Users.Values.FirstOrDefault(u => !u.IsAnonymous && string.Equals(u.Email, (string)body["email"], StringComparison.OrdinalIgnoreCase));
                if (user == null || user.Password != (string)body["password"])
                {
                    throw Fail(400, "INVALID_ARGUMENT", "The password is invalid or the user does not exist");
                }
                return SignedIn(user);
            }
            if (path.StartsWith("functions/"))
            {
                User user = null;
                string auth = request.Headers["Authorization"];
                if (auth == null || !Tokens.TryGetValue(auth.Substring("Bearer ".Length), out user))
                {
                    throw Fail(401, "UNAUTHENTICATED", "You are not signed in");
                }
                return new JObject { ["result"] = Call(path.Substring("functions/".Length), body, user, request.Headers["Firebase-Instance-ID-Token"]) };
            }
            if (path == "messages")
            {
                string token = request.QueryString["token"] ?? "";
                JArray messages = new JArray(Inbox.GetValueOrDefault(token, new List<JObject>()));
                Inbox.Remove(token);
                return messages;
            }
            if (path == "rp/request" && request.HttpMethod == "POST")
            {
                return CreateRequest(body);
            }
            if (path.StartsWith("rp/request/") && Requests.TryGetValue(path.Substring("rp/request/".Length), out AuthRequest r))
            {
                return new JObject { ["id"] = r.Id, ["type"] = r.Type, ["application"] = r.Application, ["state"] = r.State, ["appUserID"] = r.AppUserID, ["url"] = r.Url };
            }
            throw Fail(404, "NOT_FOUND", "Not found: " + path);
        }

        static JObject CreateRequest(JObject body)
        {
            string type = (string)body["type"] switch
            {
                "login" => "login",
                "2fa" or "twoFactor" => "twoFactor",
                "authorization" => "authorization",
                _ => null
            };
            var r = new AuthRequest
            {
                Id = Random(20),
                Type = type,
                Application = (string)body["application"],
                Question = (string)body["question"],
                Email = ((string)body["email"])?.ToLowerInvariant(),
                Phone = (string)body["phone"],
                ContractId = (string)body["contractId"],
                ImgUrl = (string)body["imgUrl"] ?? "https://login.sample-one.example/logo.png",
                State = "pending",
                Created = DateTime.UtcNow,
                Updated = DateTime.UtcNow
            };
            if (type == null || string.IsNullOrEmpty(r.Application))
            {
                throw Fail(400, "INVALID_ARGUMENT", "type (login, 2fa or authorization) and application are needed");
            }
            if (type == "twoFactor" && r.Email == null && r.Phone == null)
            {
                throw Fail(400, "INVALID_ARGUMENT", "A 2fa request needs an email or a phone");
            }
            Requests[r.Id] = r;
            Console.WriteLine($"RP REQUEST {type}: {r.Url}");
            return new JObject { ["id"] = r.Id, ["url"] = r.Url, ["state"] = r.State };
        }

        static User NewUser(bool anonymous)
        {
            var user = new User { Uid = Random(28), IsAnonymous = anonymous, Key = Hex(32) };
            Users[user.Uid] = user;
            return user;
        }

        static JObject SignedIn(User user)
        {
            // The idToken is a random hex string kept in memory and never expires, whereas a
            // Firebase ID token is a signed JWT that expires after an hour.
            string token = Hex(24);
            Tokens[token] = user;
            return new JObject { ["uid"] = user.Uid, ["idToken"] = token, ["isAnonymous"] = user.IsAnonymous, ["email"] = user.Email };
        }

        /// <summary>
        /// Push only queues the notification in memory under the device token, where the client
        /// must fetch it through the messages path, whereas Firebase Cloud Messaging delivers it to
        /// the device itself.
        /// </summary>
        static void Push(Device device, string action, string body)
        {
            Console.WriteLine($"PUSH {action} to device {device.ID}");
            if (device.Token != null)
            {
                Inbox.TryAdd(device.Token, new List<JObject>());
                Inbox[device.Token].Add(new JObject { ["title"] = "WelraTix", ["body"] = body, ["data"] = new JObject { ["action"] = action } });
            }
        }

        static Failure Fail(int status, string code, string message)
        {
            return new Failure(status, code, message);
        }

        static string Random(int length)
        {
            return RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length);
        }

        static string Hex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? ""))).ToLowerInvariant();
        }

        static Aes NewAes(string password)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
            return aes;
        }

        static string AesEncrypt(string password, string text)
        {
            using Aes aes = NewAes(password);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)).ToArray());
        }

        static string AesDecrypt(string password, string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using Aes aes = NewAes(password);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        static JObject Encrypted(Device device, JObject reply)
        {
            if (device.PubKey == null)
            {
                throw Fail(400, "FAILED_PRECONDITION", "No public key saved for this device");
            }
            string password = Hex(16);
            using var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(device.PubKey);
            return new JObject
            {
                ["encryptedPass"] = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), true)),
                ["encryptedObj"] = AesEncrypt(password, reply.ToString(Formatting.None))
            };
        }
    }
}
