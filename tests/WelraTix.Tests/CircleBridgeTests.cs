using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelraTix.DorsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xunit;
using static WelraTix.Tests.CircleBridge;

namespace WelraTix.Tests
{
    public class CircleBridgeTests : PhoneFixture
    {
        [Fact]
        public async Task CirclesTopicsInvitesAndMembers()
        {
            await Browse();
            await Circles();
            await Topics();
            await Invites();
            await Members();
        }

        [Fact]
        public async Task FilesMessagesAndCrypto()
        {
            await Browse();
            await Files();
            await Messages();
            await Crypto();
        }

        [Fact]
        public async Task KeyValuesAndServices()
        {
            await Browse();
            await KeyValues();
            await Services();
        }

        [Fact]
        public async Task ErrorPaths()
        {
            await Browse();
            var (circle, topic) = await NewTopicAsync();
            // An unknown circle comes back as result False with errorCode 2; an unknown topic
            // below comes back with errorCode 3.
            var noCircle = (await CallAsync("enumTopics", new { circleId = "no-such-circle" }))["status"];
            Assert.Equal("False|2|Circle not found", $"{noCircle["result"]}|{noCircle["errorCode"]}|{noCircle["message"]}");
            var noTopic = (await CallAsync("enumFiles", new { circleId = circle, topicId = "no-such-topic" }))["status"];
            Assert.Equal("False|3|Topic not found.", $"{noTopic["result"]}|{noTopic["errorCode"]}|{noTopic["message"]}");
            // An action the browser does not handle lets the navigation go on, so NavigateAsync
            // returns null and no promise is resolved.
            Assert.Null(await CallAsync("noSuchAction", new { circleId = circle }));
            var browser = await UI(() => (CircleBrowser)ConsolePhone.CurrentPage);
            // The URLs here lack the promise id, or the id and the JSON part, and HandleAction is
            // expected to return false for both.
            Assert.False(browser.HandleAction("circle://enumCircles"));
            Assert.False(browser.HandleAction("circle://enumCircles/p1"));
            // This token's gender claim is not an RSA key in XML form, so lockUser cannot encrypt
            // unlock codes with it.
            var badKey = "bearer " + new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("unique_name", "c"), new Claim("gender", "AAAA") }));
            var locked = (await CallAsync("lockUser", new { circleId = circle, numberOfCodes = 1 }, badKey))["status"];
            Assert.Equal("False|Invalid public key.  Unable to encrypt.", $"{locked["result"]}|{locked["message"]}");
            // Truncated JSON is answered through the error argument of resolveCallbackPromise,
            // which NavigateAsync turns into an "error" property.
            Assert.StartsWith("Error: ", (string)(await NavigateAsync("enumTopics", "{\"headers\":{"))["error"]);
        }

        /// <summary>
        /// Every test starts from the fixture's StartFresh and then opens the browser, so web and
        /// ConsolePhone.JavaScript are set before any call.
        /// </summary>
        private async Task Browse()
        {
            await StartFresh();
            await OpenAsync();
        }

        private static async Task Circles()
        {
            var (circle, _) = await NewTopicAsync("Family");
            var listed = (await OkAsync("enumCircles", new { }))["circleMeta"].Single(c => (string)c["circleId"] == circle);
            Assert.Equal("Family", (string)listed["circleName"]);
            // A token for a different customer id sees no circles, so circles are listed by the
            // unique_name claim.
            Assert.Empty((await OkAsync("enumCircles", new { }, MakeToken("someone-else")))["circleMeta"]);

            Assert.Equal("Circle moved to the foreground.", (string)(await OkAsync("foreground", new { circleId = circle }))["status"]["message"]);
            // After foreground the circle's syncPriority is 4, and after background it is 0.
            Assert.Equal(4, (int)(await OkAsync("getSyncStatus", new { circleId = circle }))["syncPriority"]);
            await OkAsync("background", new { circleId = circle });
            Assert.Equal(0, (int)(await OkAsync("getSyncStatus", new { circleId = circle }))["syncPriority"]);

            Assert.Equal("Circles loading complete...", (string)(await OkAsync("serviceStatus", new { }))["status"]["message"]);
            Assert.True((bool)(await CallAsync("isServiceRunning", new { }))["isRunning"]);
            Assert.Equal("app-token", (string)(await OkAsync("authorize", new { token = "app-token" }))["token"]);

            await OkAsync("deleteCircle", new { circleId = circle });
            Assert.DoesNotContain((await OkAsync("enumCircles", new { }))["circleMeta"], c => (string)c["circleId"] == circle);
        }

        private static async Task Topics()
        {
            var (circle, topic) = await NewTopicAsync();
            var secret = (string)(await OkAsync("createTopic", new { circleId = circle, topicName = "secret", isPrivate = true }))["topicId"];
            await OkAsync("updateTopic", new { circleId = circle, topicId = topic, name = "news", description = "what is new" });
            // leaveTopic takes an array of topic ids, not a single id.
            await OkAsync("leaveTopic", new { circleId = circle, topicId = new[] { topic } });
            var topics = (await OkAsync("enumTopics", new { circleId = circle }))["topics"];
            // The Where/Join form yields an empty string, and so fails the assertion, if the topic
            // is missing from the list.
            Assert.Equal("news|what is new|False|False", string.Join("|", topics.Where(t => (string)t["topicId"] == topic).Select(t => $"{t["topicName"]}|{t["topicDescription"]}|{t["isJoined"]}|{t["isPrivate"]}")));
            Assert.True((bool)topics.Single(t => (string)t["topicId"] == secret)["isPrivate"]);
            await OkAsync("joinTopic", new { circleId = circle, topicId = topic });
            Assert.True((bool)(await OkAsync("enumTopics", new { circleId = circle }))["topics"].Single(t => (string)t["topicId"] == topic)["isJoined"]);

            await InviteMemberAsync(circle);
            var me = (string)(await OkAsync("whoAmI", new { circleId = circle }))["memberId"];
            // After the invite the circle has two profiles, and the one that is not the caller's
            // is the new member.
            var member = (string)(await OkAsync("enumCircleMembers", new { circleId = circle }))["profiles"].Single(p => (string)p["profileId"] != me)["profileId"];
            await OkAsync("addMemberToTopic", new { circleId = circle, topicId = secret, memberId = member });
            // Two profiles: the circle's creator and the member just added.
            Assert.Equal(2, (await OkAsync("enumTopicMembers", new { circleId = circle, topicId = secret }))["profiles"].Count());
            await OkAsync("removeMemberFromTopic", new { circleId = circle, topicId = secret, memberId = member });
            Assert.Equal(me, (string)(await OkAsync("enumTopicMembers", new { circleId = circle, topicId = secret }))["profiles"].Single()["profileId"]);
        }

        private static async Task Invites()
        {
            var (circle, _) = await NewTopicAsync();
            var invite = (await OkAsync("genInvite", new { circleId = circle }))["invite"];
            Assert.Equal((string)invite["authCode"], (string)(await OkAsync("enumInvites", new { circleId = circle }))["invites"].Single()["authCode"]);
            // A wrong auth code must fail without using up the invite, since the right code is
            // accepted just below.
            Assert.False((bool)(await CallAsync("processInvite", new { inviteId = invite["inviteId"], authCode = "WRONG123" }))["status"]["result"]);

            // Processing with the right code gives a request-auth-verification id, whose status is
            // then expected to be 1 and to name this circle.
            var rav = (string)(await OkAsync("processInvite", new { inviteId = invite["inviteId"], authCode = invite["authCode"], wait20Second = true }))["requestAuthVerificationId"];
            var status = await OkAsync("getRAVStatus", new { requestAuthVerificationId = rav });
            Assert.Equal(1, (int)status["ravStatus"]);
            Assert.Equal(circle, (string)status["circleId"]);
            Assert.Equal(2, (await OkAsync("enumCircleMembers", new { circleId = circle }))["profiles"].Count());
            // The processed invite is no longer listed, and the circle now holds two members.
            Assert.Empty((await OkAsync("enumInvites", new { circleId = circle }))["invites"]);

            var revoked = (string)(await OkAsync("genInvite", new { circleId = circle }))["invite"]["inviteId"];
            await OkAsync("revokeInvite", new { circleId = circle, inviteId = revoked });
            Assert.Empty((await OkAsync("enumInvites", new { circleId = circle }))["invites"]);
        }

        private static async Task Files()
        {
            var (circle, topic) = await NewTopicAsync();
            // PageFiles must hold the bytes before uploadFile, because the app fetches them
            // through Circle.getUploadedFileData, which Answer serves.
            PageFiles["notes.txt"] = Encoding.UTF8.GetBytes("first");
            await OkAsync("uploadFile", new { circleId = circle, topicId = topic, fileName = "notes.txt", description = "notes" });
            PageFiles["notes.txt"] = Encoding.UTF8.GetBytes("second revision");
            await OkAsync("uploadFile", new { circleId = circle, topicId = topic, fileName = "notes.txt" });
            var file = (await OkAsync("enumFiles", new { circleId = circle, topicId = topic }))["files"].Single();
            // "second revision" is 15 UTF-8 bytes, and the second upload under the same name
            // becomes revision 2 of one file, not a second file.
            Assert.Equal("notes.txt|15|2", $"{file["fileName"]}|{file["fileSize"]}|{file["revisionNumber"]}");
            var fmap = (string)file["fmapId"];
            // Revisions are listed oldest first: "first" is 5 bytes, then 15.
            Assert.Equal(new[] { 5, 15 }, (await OkAsync("enumRevisions", new { circleId = circle, fmapId = fmap }))["files"].Select(f => (int)f["fileSize"]));

            await OkAsync("renameFile", new { circleId = circle, fmapId = fmap, newFilename = "minutes.txt" });
            var download = await OkAsync("downloadFile", new { circleId = circle, fmapId = fmap });
            // A successful download is expected to report errorCode 9 in its status, together with
            // the new name.
            Assert.Equal("minutes.txt|9", $"{download["fileInfo"]["fileName"]}|{download["status"]["errorCode"]}");
            await OkAsync("deleteFile", new { circleId = circle, fmapId = fmap });
            Assert.Empty((await OkAsync("enumFiles", new { circleId = circle, topicId = topic }))["files"]);
        }

        private static async Task Messages()
        {
            var (circle, topic) = await NewTopicAsync();
            var hello = (string)(await OkAsync("addMessage", new { circleId = circle, topicId = topic, messageType = 1, messageSubType = 0, message = "hello", context = "ctx" }))["message"]["messageId"];
            // A messageType 2 message makes the app run Circle.onEventReceived with this circle's
            // id and messageType ControlMessage, which Answer stores in Events.
            await OkAsync("addMessage", new { circleId = circle, topicId = topic, messageType = 2, messageSubType = 0, message = "refresh" });
            Assert.Contains(Events, e => e.Contains("Circle.onEventReceived({\"circleId\":\"" + circle + "\",\"messageType\":\"ControlMessage\"})"));

            // Filtering on type 1 leaves out the type 2 message, so only "hello" is returned.
            var text = (await OkAsync("getMessges", new { circleId = circle, topicId = topic, msgTypeFilters = new[] { 1 } }))["messages"].Single();
            Assert.Equal("hello|ctx", $"{text["message"]}|{text["context"]}");
            await OkAsync("deleteMessage", new { circleId = circle, messageId = hello });
            Assert.Empty((await OkAsync("getMessges", new { circleId = circle, topicId = topic, msgTypeFilters = new[] { 1 } }))["messages"]);
        }

        private static async Task Members()
        {
            var (circle, _) = await NewTopicAsync();
            await InviteMemberAsync(circle);
            var whoAmI = await OkAsync("whoAmI", new { circleId = circle });
            // Only one device is listed for the caller, and it is flagged as the current device.
            Assert.True((bool)whoAmI["devices"].Single()["isCurrentDevice"]);
            var member = (string)(await OkAsync("enumCircleMembers", new { circleId = circle }))["profiles"].Single(p => (string)p["profileId"] != (string)whoAmI["memberId"])["profileId"];
            var device = (string)(await OkAsync("enumDevices", new { circleId = circle, profileId = member }))["devices"].Single()["deviceId"];
            // Revoking the new member's only device leaves that member with no devices, and
            // removing the member leaves one profile.
            await OkAsync("revokeDevice", new { circleId = circle, deviceId = device });
            Assert.Empty((await OkAsync("enumDevices", new { circleId = circle, profileId = member }))["devices"]);
            await OkAsync("removeMember", new { circleId = circle, memberId = member });
            Assert.Single((await OkAsync("enumCircleMembers", new { circleId = circle }))["profiles"]);

            // Unlock codes come back encrypted with the public key taken from the token's gender
            // claim, so the private UserKey decrypts them with OAEP and SHA-1.
            var codes = (await OkAsync("lockUser", new { circleId = circle, numberOfCodes = 3 }))["encryptedUnlockCodes"]
                .Select(c => Encoding.UTF8.GetString(UserKey.Decrypt(Convert.FromBase64String((string)c), RSAEncryptionPadding.OaepSHA1))).ToList();
            Assert.Equal(3, codes.Count);
            Assert.True((bool)(await OkAsync("whoAmI", new { circleId = circle }))["locked"]);
            // One wrong code among three is enough to make unlockUser fail and keep the user
            // locked.
            Assert.False((bool)(await CallAsync("unlockUser", new { circleId = circle, unlockCodes = new[] { codes[0], codes[1], "WRONG" } }))["status"]["result"]);
            await OkAsync("unlockUser", new { circleId = circle, unlockCodes = codes });
            Assert.False((bool)(await OkAsync("whoAmI", new { circleId = circle }))["locked"]);
        }

        private static async Task Crypto()
        {
            var (circle, topic) = await NewTopicAsync();
            // Plaintext for encrypt is passed as base64, and decrypt must return that same base64
            // string.
            var secret = Convert.ToBase64String(Encoding.UTF8.GetBytes("meet at noon"));
            var encrypted = (string)(await OkAsync("encrypt", new { circleId = circle, topicId = topic, toEncrypt = secret }))["encryptedData"];
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, (string)(await OkAsync("decrypt", new { circleId = circle, topicId = topic, toDecrypt = encrypted }))["decryptedData"]);

            // Both the circle key and the user key must produce signatures over "contract" that
            // check against the public keys the bridge reports.
            Verify((await OkAsync("getCirclePublicKey", new { circleId = circle }))["publicKey"], await OkAsync("signDataWithCircleKey", new { circleId = circle, data = "contract" }));
            Verify((await OkAsync("getUserPublicKey", new { }))["publicKey"], await OkAsync("signDataWithUserKey", new { data = "contract" }));
        }

        private static async Task KeyValues()
        {
            var (circle, topic) = await NewTopicAsync();
            // A null topicId stores the value at circle level, and the topic id stores it at topic
            // level, so the same steps cover both.
            foreach (var level in new[] { null, topic })
            {
                await OkAsync("addValue", new { circleId = circle, topicId = level, keyName = "color", value = "blue" });
                Assert.Equal("blue", (string)(await OkAsync("getValue", new { circleId = circle, topicId = level, keyName = "color" }))["value"]);
                Assert.Contains("color", (await OkAsync("enumKeys", new { circleId = circle, topicId = level }))["keys"].Select(k => (string)k));
                await OkAsync("deleteKey", new { circleId = circle, topicId = level, keyName = "color" });
                Assert.Equal("Value not found", (string)(await CallAsync("getValue", new { circleId = circle, topicId = level, keyName = "color" }))["status"]["message"]);
            }
            // Once "color" is deleted, the circle-level keys are expected to be exactly "AppKey".
            Assert.Equal(new[] { "AppKey" }, (await OkAsync("enumKeys", new { circleId = circle }))["keys"].Select(k => (string)k));
        }

        private static async Task Services()
        {
            var (circle, _) = await NewTopicAsync();
            var seen = new List<JObject>();
            var port = FreePort();
            using (var endpoint = new HttpListener())
            {
                endpoint.Prefixes.Add($"http://127.0.0.1:{port}/");
                endpoint.Start();
                // Serves the token endpoint in the background while the using block keeps the
                // listener open.
                _ = ServeTokensAsync(endpoint, seen);

                // The service configuration points token_endpoint at the local listener, so
                // logintoService posts its refresh requests there.
                var config = JsonConvert.SerializeObject(new { client_id = "welratix", domain = "auth.test", token_endpoint = $"http://127.0.0.1:{port}/oauth/token" });
                await OkAsync("configureService", new { circleId = circle, serviceId = 0, instanceName = "tenant", serviceConfigurationJson = config });
                await OkAsync("storeToken", new { circleId = circle, serviceId = 0, tokenName = "refresh", tokenJson = "rt-1" });
                var login = new { circleId = circle, serviceId = 0, instanceName = "tenant", tokenName = "refresh" };
                // The first login swaps rt-1 for rt-2 and id-2. The second login gets id-3, which
                // works only if the app kept rt-2 as the new refresh token.
                Assert.Equal("id-2", (string)(await OkAsync("logintoService", login))["serviceReturn"]);
                Assert.Equal("id-3", (string)(await OkAsync("logintoService", login))["serviceReturn"]);
                // The first request carries the client id from the configuration, the stored
                // refresh token and the scope.
                Assert.Equal("welratix|refresh_token|rt-1|openid offline_access", $"{seen[0]["client_id"]}|{seen[0]["grant_type"]}|{seen[0]["refresh_token"]}|{seen[0]["scope"]}");

                await OkAsync("storeToken", new { circleId = circle, serviceId = 0, tokenName = "refresh", tokenJson = "expired" });
                // The endpoint answers a stored "expired" token with invalid_grant, which the app
                // reports as this message.
                Assert.Equal("Token seems to be invalid or expired, please login again", (string)(await CallAsync("logintoService", login))["status"]["message"]);
            }
            // Only serviceId 0 is configured here, and serviceId 7 is expected to be refused as
            // unsupported.
            Assert.Equal("Support for service not implemented.", (string)(await CallAsync("configureService", new { circleId = circle, serviceId = 7, instanceName = "x" }))["status"]["message"]);
        }

        /// <summary>
        /// Checks an RSA signature with SHA-512 and PKCS#1 v1.5 over "contract", using a public key
        /// in .NET XML form.
        /// </summary>
        private static void Verify(JToken publicKey, JObject signed)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString((string)publicKey);
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("contract"), Convert.FromBase64String((string)signed["signature"]), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        //NOTE: an Auth0-like token endpoint: each refresh token is good once and is replaced by the next
        private static async Task ServeTokensAsync(HttpListener endpoint, List<JObject> seen)
        {
            // The endpoint holds a single valid refresh token, rt-<valid>, starting at rt-1.
            var valid = 1;
            while (endpoint.IsListening)
            {
                var context = await endpoint.GetContextAsync();
                var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                seen.Add(request);
                // A match increments valid before both strings are built, so rt-1 gets rt-2 and
                // id-2, then rt-2 gets rt-3 and id-3. Any other token gets invalid_grant.
                var reply = (string)request["refresh_token"] == "rt-" + valid ? (object)new { refresh_token = "rt-" + ++valid, id_token = "id-" + valid } : new { error = "invalid_grant" };
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }

    // The page's side of the Circle bridge: navigates CircleBrowser's web view to circle://<action>/<promiseId>/<json> and reads the scripts it answers with.
    public static class CircleBridge
    {
        /// <summary>
        /// Each pending call is keyed by its promise id until Answer removes and completes it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<string>> promises = new ConcurrentDictionary<string, TaskCompletionSource<string>>();

        public static readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
        public static readonly ConcurrentDictionary<string, byte[]> PageFiles = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// UserKey is one 2048-bit key for the whole run, and its public half goes into every
        /// token's gender claim.
        /// </summary>
        public static readonly RSA UserKey = RSA.Create(2048);
        /// <summary>
        /// A random customer id per run gives the default token circles that no other customer id
        /// can list.
        /// </summary>
        public static readonly string Token = MakeToken("customer-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set by OpenAsync, and NavigateAsync needs it, so OpenAsync must run first.
        /// </summary>
        private static WebView web;

        //NOTE: unsigned, as the app only reads the claims: unique_name (customer id), authorizationdecision (customer token), gender (public key for lockUser)
        public static string MakeToken(string customerId)
        {
            var jwt = new JwtSecurityToken(claims: new[]
            {
                new Claim("unique_name", customerId),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/authorizationdecision", "customer-token"),
                new Claim("gender", UserKey.ToXmlString(false))
            });
            return "bearer " + new JwtSecurityTokenHandler().WriteToken(jwt);
        }

        //NOTE: Browser tab > Start Browsing, as the person does
        public static async Task<CircleBrowser> OpenAsync()
        {
            // Answer is installed before the browser opens, so no script the page runs is missed.
            ConsolePhone.JavaScript = Answer;
            var browser = Assert.IsType<CircleBrowser>(await Device.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync("//BrowserTab");
                ConsolePhone.CurrentPage.FindByName<Button>("startBrowsingButton").SendClicked();
                return ConsolePhone.CurrentPage;
            }));
            web = browser.FindByName<WebView>("wViewCircle");
            return browser;
        }

        public static Task<JObject> CallAsync(string action, object body, string token = null)
        {
            // The JSON carries headers (app key and token) and the body, and is escaped so it fits
            // into one URL path segment; a null token means the default Token.
            var json = JsonConvert.SerializeObject(new { headers = new { appKey = "tests", token = token ?? Token }, body });
            return NavigateAsync(action, Uri.EscapeDataString(json));
        }

        //NOTE: null when CircleBrowser lets the navigation go on (not a bridge action)
        public static async Task<JObject> NavigateAsync(string action, string data)
        {
            var id = Guid.NewGuid().ToString("N");
            // The promise is registered before browsing, so an answer that comes back during
            // Browse finds it. RunContinuationsAsynchronously keeps SetResult in Answer from
            // running the test's continuation inline.
            var done = promises[id] = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (await Device.InvokeOnMainThreadAsync(() => web.Browse($"circle://{action}/{id}/{data}")))
            {
                return null;
            }
            // The script has the form Circle.resolveCallbackPromise('id','data', null) or
            // ('id',null, 'error'). Group 2 is escaped JSON on success, and group 3 is an escaped
            // error text. WaitAsync throws if no answer comes within 20 seconds.
            var match = Regex.Match(await done.Task.WaitAsync(TimeSpan.FromSeconds(20)), @"^Circle\.resolveCallbackPromise\('(\w+)',(?:null|'([^']*)'), (?:null|'([^']*)')\)$");
            Assert.True(match.Success);
            return match.Groups[2].Success ? JObject.Parse(Uri.UnescapeDataString(match.Groups[2].Value)) : new JObject { ["error"] = Uri.UnescapeDataString(match.Groups[3].Value) };
        }

        public static async Task<JObject> OkAsync(string action, object body, string token = null)
        {
            var reply = await CallAsync(action, body, token);
            // On failure the message includes the action and the whole reply.
            Assert.True((bool)reply["status"]["result"], action + ": " + reply);
            return reply;
        }

        public static async Task<(string Circle, string Topic)> NewTopicAsync(string name = "circle")
        {
            var circle = (string)(await OkAsync("createCircle", new { circleName = name, circleDescription = name + " description" }))["circleId"];
            var topic = (string)(await OkAsync("createTopic", new { circleId = circle, topicName = "general" }))["topicId"];
            return (circle, topic);
        }

        //NOTE: an invite processed by its auth code brings a new member with one device into the circle
        public static async Task InviteMemberAsync(string circle)
        {
            var invite = (await OkAsync("genInvite", new { circleId = circle }))["invite"];
            await OkAsync("processInvite", new { inviteId = invite["inviteId"], authCode = invite["authCode"], wait20Second = true });
        }

        private static string Answer(string script)
        {
            // Splitting on single quotes puts the first quoted argument in quoted[1], for example
            // the promise id, or "notes.txt" for Circle.getUploadedFileData('notes.txt').
            var quoted = script.Split('\'');
            // A resolve whose id is not pending fails TryRemove, falls through both tests and is
            // queued in Events.
            if (script.StartsWith("Circle.resolveCallbackPromise(") && promises.TryRemove(quoted[1], out var done))
            {
                done.SetResult(script);
            }
            else if (script.StartsWith("Circle.getUploadedFileData("))
            {
                // The file name arrives URL-escaped. The returned base64 text is the script's
                // result, and every other branch returns null.
                return Convert.ToBase64String(PageFiles[Uri.UnescapeDataString(quoted[1])]);
            }
            else
            {
                Events.Enqueue(script);
            }
            return null;
        }
    }
}
