// Stand-in for the Circle desktop service (the maker's, not to be had): the five POST /v1 calls of CircleSDK's CircleApi, one seeded circle in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CircleSDK;
using CircleSDK.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FileInfo = CircleSDK.Model.FileInfo;

namespace CircleService
{
    public class CircleServer
    {
        public const string TopicId = "topic-1";
        public const string FmapId = "fmap-1";

        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _topicKey = RandomNumberGenerator.GetBytes(32);
        private readonly byte[] _fileData;
        private int _deniedInvokes;

        public CircleServer(int port, string circleName)
        {
            CircleId = Guid.NewGuid().ToString("N");
            CircleName = circleName;
            Member = new ProfileInfo { ProfileId = Guid.NewGuid().ToString("N"), UserName = Environment.UserName, DisplayName = Environment.UserName };
            _fileData = Encoding.UTF8.GetBytes("Welcome to " + circleName + ".");
            File = new FileInfo { FileName = "welcome.txt", FileSize = _fileData.Length, FmapId = FmapId, OwnerId = Member.ProfileId, RevisionNumber = 1, Uploaded = true };
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public string CircleId { get; private set; }

        public string CircleName { get; private set; }

        public ProfileInfo Member { get; private set; }

        public FileInfo File { get; private set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        private void Handle(HttpListenerContext context)
        {
            var status = 200;
            object reply;
            if (string.IsNullOrEmpty(context.Request.Headers["Authorization"]) || string.IsNullOrEmpty(context.Request.Headers["x-circle-appkey"]))
            {
                reply = Fail(ref status, 401, null, "Authorization and x-circle-appkey headers are required");
            }
            else
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                reply = Answer(context.Request.Url.AbsolutePath, body, ref status);
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Answer(string path, string body, ref int status)
        {
            if (path == "/v1/enumCircles")
            {
                var circle = new CircleInfo { CircleId = CircleId, CircleName = CircleName, CircleDescription = "Seeded circle of " + Member.UserName };
                return new EnumCirclesReply(Ok("Success."), new List<CircleInfo> { circle });
            }
            if (JObject.Parse(body).Value<string>("circleId") != CircleId)
            {
                return Fail(ref status, 404, SdkErrorCode.CircleNotFound, "Circle not found");
            }
            switch (path)
            {
                case "/v1/enumCircleMembers":
                    return new EnumCircleMembersReply(Ok("Success."), new List<ProfileInfo> { Member });

                case "/v1/encrypt":
                    var encrypt = JsonConvert.DeserializeObject<EncryptRequest>(body);
                    if (encrypt.TopicId != TopicId)
                    {
                        return Fail(ref status, 404, SdkErrorCode.TopicNotFound, "Topic not found.");
                    }
                    using (var aes = Aes.Create())
                    {
                        aes.Key = _topicKey;
                        var cipher = aes.EncryptCbc(Convert.FromBase64String(encrypt.ToEncrypt), aes.IV);
                        return new EncryptReply(Ok("Encrypted."), Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()));
                    }

                case "/v1/downloadFile":
                    if (JsonConvert.DeserializeObject<DownloadFileRequest>(body).FmapId != FmapId)
                    {
                        return Fail(ref status, 404, SdkErrorCode.FileNotFound, "Circle file not found.");
                    }
                    return new DownloadFileReply(Ok("File downloaded"), File, Convert.ToBase64String(_fileData));

                case "/v1/denyCoTInvoke":
                    var denied = Interlocked.Increment(ref _deniedInvokes);
                    return new DenyCoTInvokeReply { Status = Ok("CoT invoke denied for circle " + CircleName + " (" + denied + " so far).") };
            }
            return Fail(ref status, 404, null, "Unknown call " + path);
        }

        private static ReturnStatus Ok(string message)
        {
            return new ReturnStatus { Result = true, ErrorCode = (int)SdkErrorCode.Success, Message = message };
        }

        private static object Fail(ref int status, int httpStatus, SdkErrorCode? code, string message)
        {
            status = httpStatus;
            return new { status = new ReturnStatus { Result = false, ErrorCode = (int?)code, Message = message } };
        }
    }
}
