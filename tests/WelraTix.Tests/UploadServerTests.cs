/*
 * Sends a multipart upload to the locally running upload endpoint, then checks the reply status
 * and that the posted files show up in the topic's file listing.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelraTix.Tests.CircleBridge;

namespace WelraTix.Tests
{
    public class UploadServerTests : PhoneFixture
    {
        [Fact]
        public async Task MultipartPostAddsFilesToTheTopic()
        {
            await StartFresh();
            await OpenAsync();
            var (circle, topic) = await NewTopicAsync();

            // PostAsync flattens the reply to result|message, so success here carries an empty
            // message.
            Assert.Equal("True|", await PostAsync(circle, topic));
            var files = "";
            // Files may appear only after the reply, so the listing is polled up to 50 times at
            // 100 ms, about five seconds, until the joined text reaches 15 characters, the length
            // of the expected a.txt:5,b.bin:3.
            for (var i = 0; i < 50 && files.Length < 15; i++)
            {
                await Task.Delay(100);
                // Entries are sorted so the check ignores listing order; sizes are 5 for the text
                // hello and 3 for the three bytes.
                files = string.Join(",", (await OkAsync("enumFiles", new { circleId = circle, topicId = topic }))["files"].Select(f => $"{f["fileName"]}:{f["fileSize"]}").OrderBy(f => f));
            }
            Assert.Equal("a.txt:5,b.bin:3", files);
            Assert.Equal("False|Circle not found", await PostAsync("no-such-circle", topic));
        }

        //NOTE: as a page would post it: appKey, token, request (UploadFileRequest JSON) and the files
        private static async Task<string> PostAsync(string circle, string topic)
        {
            using (var http = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent("tests"), "appKey");
                form.Add(new StringContent(Token), "token");
                form.Add(new StringContent(JsonConvert.SerializeObject(new { circleId = circle, topicId = topic, description = "upload" })), "request");
                // Both file parts share the field name files and differ only in file name and
                // content type.
                form.Add(new StringContent("hello"), "files", "a.txt");
                form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "files", "b.bin");
                var reply = await http.PostAsync("http://127.0.0.1:31415/api/file/upload", form);
                var status = JObject.Parse(await reply.Content.ReadAsStringAsync())["status"];
                return $"{status["result"]}|{status["message"]}";
            }
        }
    }
}
