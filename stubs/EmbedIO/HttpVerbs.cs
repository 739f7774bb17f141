// Stand-in for EmbedIO (not served here): the HTTP methods a route answers.
namespace EmbedIO
{
    public enum HttpVerbs
    {
        Get,
        Post,
        Put,
        Delete
    }
}
