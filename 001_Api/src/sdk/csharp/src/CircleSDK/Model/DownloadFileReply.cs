/*
 * Reply to a file download carrying a return status, file metadata and the file data as a string.
 */
using System.Runtime.Serialization;

namespace CircleSDK.Model
{
    [DataContract]
    public partial class DownloadFileReply
    {
        public DownloadFileReply(ReturnStatus status = default(ReturnStatus), FileInfo fileInfo = default(FileInfo), string fileData = default(string))
        {
            this.Status = status;
            this.FileInfo = fileInfo;
            this.FileData = fileData;
        }

        [DataMember(Name="status")]
        public ReturnStatus Status { get; set; }

        /// <summary>
        /// Resolves to CircleSDK.Model.FileInfo, not System.IO.FileInfo, since this file imports no
        /// System.IO.
        /// </summary>
        [DataMember(Name="fileInfo")]
        public FileInfo FileInfo { get; set; }

        [DataMember(Name="fileData")]
        public string FileData { get; set; }
    }
}
