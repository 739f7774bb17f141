// Stand-in for Plugin.Firebase.Auth (not served here): sign-in against FirebaseBackend, the signed-in user kept in the phone's data folder.
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Core;

namespace Plugin.Firebase.Auth
{
    public static class CrossFirebaseAuth
    {
        public static FirebaseAuth Current { get; } = new FirebaseAuth();
    }

    public class FirebaseUser
    {
        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("isAnonymous")]
        public bool IsAnonymous { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("idToken")]
        internal string IdToken { get; set; }
    }

    public class FirebaseAuth
    {
        public FirebaseUser CurrentUser => Backend.LoadUser();

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            return SignInAsync("auth/anonymous", "{}");
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return SignInAsync("auth/signin", new JObject { ["email"] = email, ["password"] = password }.ToString());
        }

        public Task SignOutAsync()
        {
            Backend.SaveUser(null);
            return Task.CompletedTask;
        }

        async Task<FirebaseUser> SignInAsync(string path, string json)
        {
            JToken user = await Backend.SendAsync(HttpMethod.Post, path, json);
            Backend.SaveUser(user);
            return CurrentUser;
        }
    }
}
