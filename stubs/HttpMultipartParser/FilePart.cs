// Stand-in for HttpMultipartParser (not served here): one uploaded file of a multipart/form-data body.
using System.IO;

namespace HttpMultipartParser
{
    public class FilePart
    {
        public FilePart(string fileName, Stream data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; }

        public Stream Data { get; }
    }
}
