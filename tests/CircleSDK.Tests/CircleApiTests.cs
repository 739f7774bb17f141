/*
 * Runs CircleApi calls against a CircleServer that the static constructor starts on a loopback
 * port, and checks the replies and the ApiException error codes. The port, BasePath and Server are
 * set once for the class, before any test instance exists, and each test instance builds its own
 * CircleApi on that BasePath. The tests expect the server to hold one circle named "Test Circle",
 * with a topic and a file whose ids the server class exposes. Failure tests build a client that
 * points at an unused port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CircleSDK.Api;
using CircleSDK.Client;
using CircleSDK.Model;
using CircleService;
using Xunit;

namespace CircleSDK.Tests
{
    public class CircleApiTests
    {
        private const string Token = "Bearer test-token";
        private const string AppKey = "test-app-key";
        private static readonly CircleServer Server;
        private static readonly string BasePath;
        /// <summary>
        /// Field initializers run after the static constructor, so BasePath is already set when
        /// each test instance builds its client.
        /// </summary>
        private readonly CircleApi _api = new CircleApi(BasePath);

        static CircleApiTests()
        {
            BasePath = "http://127.0.0.1:" + FreePort();
            // The port is read back out of BasePath, so the server listens on the same port the
            // client calls.
            Server = new CircleServer(new Uri(BasePath).Port, "Test Circle");
            Server.Start();
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port; the listener is stopped at once so
        /// the server can bind that number.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task EnumCirclesListsTheSeededCircle()
        {
            var reply = await _api.EnumCirclesAsync(new EnumCirclesRequest(), Token, AppKey);

            Assert.True(reply.Status.Result);
            var circle = Assert.Single(reply.CircleMeta);
            // The seeded circle's id comes from the running server, so the test does not hard-code
            // it.
            Assert.Equal(Server.CircleId, circle.CircleId);
            Assert.Equal("Test Circle", circle.CircleName);
        }

        [Fact]
        public async Task EnumCircleMembersListsTheLocalMember()
        {
            var reply = await _api.EnumCircleMembersAsync(new EnumCircleMembersRequest { CircleId = Server.CircleId }, Token, AppKey);

            // The single member listed is expected to carry the name of the OS user running the
            // tests.
            Assert.Equal(Environment.UserName, Assert.Single(reply.Profiles).UserName);
        }

        [Fact]
        public async Task EncryptReturnsTheEncryptedData()
        {
            // The plaintext is 20 zero bytes, sent as base64.
            var request = new EncryptRequest { CircleId = Server.CircleId, TopicId = CircleServer.TopicId, ToEncrypt = Convert.ToBase64String(new byte[20]) };

            var reply = await _api.EncryptAsync(request, Token, AppKey);

            Assert.True(reply.Status.Result);
            // The test only requires the ciphertext to differ from the input string and to decode
            // to at least one byte.
            Assert.NotEqual(request.ToEncrypt, reply.EncryptedData);
            Assert.NotEmpty(Convert.FromBase64String(reply.EncryptedData));
        }

        [Fact]
        public async Task DownloadFileReturnsTheFile()
        {
            var reply = await _api.DownloadFileAsync(new DownloadFileRequest { CircleId = Server.CircleId, FmapId = CircleServer.FmapId }, Token, AppKey);

            Assert.Equal("welcome.txt", reply.FileInfo.FileName);
            Assert.Equal("Welcome to Test Circle.", Encoding.UTF8.GetString(Convert.FromBase64String(reply.FileData)));
        }

        [Fact]
        public async Task DenyCoTInvokeDeniesForTheCircle()
        {
            // The WithHttpInfo variant returns the HTTP status code together with the parsed body.
            var response = await _api.DenyCoTInvokeAsyncWithHttpInfo(new DenyCoTInvokeRequest { CircleId = Server.CircleId }, Token, AppKey);

            Assert.Equal(200, response.StatusCode);
            Assert.True(response.Data.Status.Result);
            Assert.Contains("Test Circle", response.Data.Status.Message);
        }

        [Fact]
        public async Task MissingRequiredParametersThrow400()
        {
            // Each call leaves out one required input (the request, the token or the app key), and
            // each must throw an ApiException with ErrorCode 400.
            var calls = new Func<Task>[]
            {
                () => _api.EnumCirclesAsync(null, Token, AppKey),
                () => _api.EnumCircleMembersAsync(new EnumCircleMembersRequest(), null, AppKey),
                () => _api.DownloadFileAsync(new DownloadFileRequest(), Token, null),
                () => _api.DenyCoTInvokeAsyncWithHttpInfo(null, Token, AppKey),
            };
            foreach (var call in calls)
            {
                Assert.Equal(400, (await Assert.ThrowsAsync<ApiException>(call)).ErrorCode);
            }
        }

        [Fact]
        public async Task RefusedRequestsThrowThroughExceptionFactory()
        {
            var unknownFile = await Assert.ThrowsAsync<ApiException>(() => _api.DownloadFileAsync(new DownloadFileRequest { CircleId = Server.CircleId, FmapId = "nope" }, Token, AppKey));
            // A client pointed at a fresh free port reaches no listener, so no HTTP response comes
            // back.
            var noService = await Assert.ThrowsAsync<ApiException>(() => new CircleApi("http://127.0.0.1:" + FreePort()).EnumCirclesAsync(new EnumCirclesRequest(), Token, AppKey));

            Assert.Equal(404, unknownFile.ErrorCode);
            Assert.Contains("Circle file not found.", unknownFile.Message);
            // With no response there is no HTTP status, and the exception's ErrorCode is expected
            // to be 0.
            Assert.Equal(0, noService.ErrorCode);
        }
    }
}
