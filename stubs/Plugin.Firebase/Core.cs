// Stand-in for Plugin.Firebase (core, not served here): the HTTP link to FirebaseBackend and this phone's saved state.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Auth;

namespace Plugin.Firebase.Core.Exceptions
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }
}

namespace Plugin.Firebase.Core
{
    using Plugin.Firebase.Core.Exceptions;

    internal static class Backend
    {
        static readonly HttpClient Http = new HttpClient();

        static string BaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("FIREBASE_BACKEND_URL");
                url = string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080/" : url;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        static string DataFile(string name)
        {
            string folder = Environment.GetEnvironmentVariable("WELRATIX_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelraTix");
            }
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Firebase Auth keeps the signed-in user itself, but here the user lives in
        /// firebase-user.json in the data folder, and each request reads it afresh.
        /// </summary>
        internal static FirebaseUser LoadUser()
        {
            string file = DataFile("firebase-user.json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)).ToObject<FirebaseUser>() : null;
        }

        internal static void SaveUser(JToken user)
        {
            string file = DataFile("firebase-user.json");
            if (user == null)
            {
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, user.ToString());
            }
        }

        /// <summary>
        /// Firebase issues the messaging token, but this stub makes up a random one on first use
        /// and keeps it in a file.
        /// </summary>
        internal static string Token()
        {
            string file = DataFile("firebase-fcm-token.txt");
            if (!File.Exists(file))
            {
                File.WriteAllText(file, "fcm-" + Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(file).Trim();
        }

        internal static async Task<JToken> SendAsync(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            FirebaseUser user = LoadUser();
            if (user != null)
            {
                request.Headers.Add("Authorization", "Bearer " + user.IdToken);
            }
            request.Headers.Add("Firebase-Instance-ID-Token", Token());
            HttpResponseMessage response = await Http.SendAsync(request);
            JToken reply = JToken.Parse(await response.Content.ReadAsStringAsync());
            if (response.IsSuccessStatusCode)
            {
                return reply;
            }
            if ((string)reply["error"]["status"] == "UNAUTHENTICATED")
            {
                SaveUser(null);
            }
            throw new FirebaseException($"Error Domain=com.firebase.functions Code={(int)response.StatusCode} \"{reply["error"]["message"]}\" UserInfo={{}}");
        }
    }
}
