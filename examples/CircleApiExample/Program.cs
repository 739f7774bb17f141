/*
 * Calls five CircleApi endpoints in turn against one service and prints each reply as JSON. Every
 * call after enumeration uses the first circle's id, so the program stops when there are no
 * circles.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using CircleSDK.Api;
using CircleSDK.Model;
using Newtonsoft.Json;

namespace CircleApiExample
{
    public static class Program
    {
        /// <summary>
        /// Fixed sample credentials, sent with every call as the bearer token and the app key.
        /// </summary>
        private const string Token = "Bearer example-token";
        private const string AppKey = "example-app-key";

        public static async Task Main(string[] args)
        {
            // The base URL comes from the first argument, or else a local default on port 5090.
            var api = new CircleApi(args.Length > 0 ? args[0] : "http://127.0.0.1:5090");

            var circles = await api.EnumCirclesAsync(new EnumCirclesRequest(), Token, AppKey);
            Print("enumCircles", circles);
            if (circles.CircleMeta == null || circles.CircleMeta.Count == 0)
            {
                Console.WriteLine("No circles: the other calls need a circle id.");
                return;
            }
            var circleId = circles.CircleMeta[0].CircleId;

            Print("enumCircleMembers", await api.EnumCircleMembersAsync(new EnumCircleMembersRequest { CircleId = circleId }, Token, AppKey));
            // The plaintext is sent as Base64 of its UTF-8 bytes.
            var data = Convert.ToBase64String(Encoding.UTF8.GetBytes("Hello from CircleApiExample"));
            Print("encrypt", await api.EncryptAsync(new EncryptRequest { CircleId = circleId, TopicId = "topic-1", ToEncrypt = data }, Token, AppKey));
            Print("downloadFile", await api.DownloadFileAsync(new DownloadFileRequest { CircleId = circleId, FmapId = "fmap-1" }, Token, AppKey));
            // The WithHttpInfo variant returns the HTTP status code alongside the reply in Data.
            var deny = await api.DenyCoTInvokeAsyncWithHttpInfo(new DenyCoTInvokeRequest { CircleId = circleId }, Token, AppKey);
            Print("denyCoTInvoke (HTTP " + deny.StatusCode + ")", deny.Data);
        }

        private static void Print(string call, object reply)
        {
            Console.WriteLine(call + ": " + JsonConvert.SerializeObject(reply));
        }
    }
}
