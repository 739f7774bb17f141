// Stand-in for HttpMultipartParser (not served here): MultipartFormDataParser, handing the parsing to ASP.NET Core's MultipartReader.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;

namespace HttpMultipartParser
{
    public class MultipartFormDataParser
    {
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        public List<FilePart> Files { get; } = new List<FilePart>();

        public IEnumerable<string> GetParameterValues(string name)
        {
            return parameters.Where(p => p.Key == name).Select(p => p.Value);
        }

        public static async Task<MultipartFormDataParser> ParseAsync(Stream stream)
        {
            var body = new MemoryStream();
            await stream.CopyToAsync(body);
            body.Position = 0;
            var boundary = new StreamReader(body).ReadLine().Substring(2);
            body.Position = 0;

            var parser = new MultipartFormDataParser();
            var reader = new MultipartReader(boundary, body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                var fileSection = section.AsFileSection();
                if (fileSection != null)
                {
                    var data = new MemoryStream();
                    await fileSection.FileStream.CopyToAsync(data);
                    data.Position = 0;
                    parser.Files.Add(new FilePart(fileSection.FileName, data));
                }
                else
                {
                    var formSection = section.AsFormDataSection();
                    parser.parameters.Add(new KeyValuePair<string, string>(formSection.Name, await formSection.GetValueAsync()));
                }
            }

            return parser;
        }
    }
}
