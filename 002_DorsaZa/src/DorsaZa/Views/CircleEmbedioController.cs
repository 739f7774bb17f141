/*
 * Serves an EmbedIO endpoint that takes a multipart upload, writes each attached file to a
 * temporary path inside the requested circle, and starts a CircleBrowser upload for it without
 * waiting. The reply is returned before those uploads end, so its status covers only parsing,
 * circle lookup and staging.
 */
using CircleSDK.Model;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using HttpMultipartParser;
using Newtonsoft.Json;
using PAClientShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Views
{
    public class CircleEmbedioController : WebApiController
    {
        private static IPALog m_log;
        /// <summary>
        /// Created on first access and shared across instances through the static field.
        /// </summary>
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        public CircleEmbedioController()
        { }

        [Route(HttpVerbs.Post, "/api/file/upload")]
        public async Task<object> PostUploadJsFiles()
        {
            var ret = new UploadFileReply()
            {
                Status = new ReturnStatus()
                {
                    Result = true,
                },
            };

            try
            {
                // The body must be multipart form data with appKey, token and a request field
                // holding UploadFileRequest JSON.
                var parser = await MultipartFormDataParser.ParseAsync(Request.InputStream);
                var appKey = parser.GetParameterValues("appKey").FirstOrDefault();
                var token = parser.GetParameterValues("token").FirstOrDefault();
                var optionsText = parser.GetParameterValues("request").FirstOrDefault();
                // A missing request field leaves optionsText null, so DeserializeObject throws and
                // the catch reports failure.
                var options = JsonConvert.DeserializeObject<UploadFileRequest>(optionsText);
                var circleId = options.CircleId;
                var topicId = options.TopicId;
                var description = options.Description;

                ReturnStatus status;
                var app = CircleBrowser.FindCircle(circleId, out status);
                // An unknown circle returns FindCircle's status unchanged and no files are
                // written.
                if (app == null)
                {
                    ret.Status = status;
                    return ret;
                }

                foreach (var file in parser.Files)
                {
                    var toEncypt = app.GetCircleInternalTempForFileName(file.FileName);

                    using (FileStream fileStream = File.Create(toEncypt))
                    {
                        file.Data.CopyTo(fileStream);
                    }                    

                    options.FileName = file.FileName;

                    // Not awaited; the continuation removes the staged file only when the upload
                    // reports failure.
                    CircleBrowser.UploadFileAndDelete(options, toEncypt).ContinueWith(rsTask => {
                        if (rsTask.Result.Status.Result == false)
                        {
                            Paths.SafeDelete(toEncypt);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse or write errors, sets the status false and
                // returns its message.
                ret.Status.Result = false;
                ret.Status.Message = ex.Message;
            }
            return ret;
        }
    }
}
