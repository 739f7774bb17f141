// Stand-in for Plugin.Firebase.Functions (not served here): callable functions run by FirebaseBackend.
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Firebase.Core;

namespace Plugin.Firebase.Functions
{
    public static class CrossFirebaseFunctions
    {
        public static FirebaseFunctions Current { get; } = new FirebaseFunctions();
    }

    public class FirebaseFunctions
    {
        public HttpsCallable GetHttpsCallable(string name)
        {
            return new HttpsCallable(name);
        }
    }

    public class HttpsCallable
    {
        readonly string Name;

        internal HttpsCallable(string name)
        {
            Name = name;
        }

        public async Task<T> CallAsync<T>(string dataJson)
        {
            return (await Backend.SendAsync(HttpMethod.Post, "functions/" + Name, dataJson))["result"].ToObject<T>();
        }
    }
}
